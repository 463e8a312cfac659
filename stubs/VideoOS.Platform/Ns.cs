// Part of the VideoOS.Platform stand-in: SDK namespaces that the plug-ins import but take nothing from.
namespace VideoOS.Platform.Util { internal class NamespacePlaceholder { } }
namespace VideoOS.Platform.PTZ { internal class NamespacePlaceholder { } }
namespace VideoOS.Platform.Login { internal class NamespacePlaceholder { } }
namespace VideoOS.Platform.Config { internal class NamespacePlaceholder { } }
