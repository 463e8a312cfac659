namespace MibeTo.Properties
{
    /// <summary>
    /// Typed access to the images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MibeTo.src.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap DummyItem
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("DummyItem"); }
        }

        internal static global::System.Drawing.Bitmap Server
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Server"); }
        }
    }
}
