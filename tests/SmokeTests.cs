using System.IO;
using Xunit;

namespace PluginTests
{
    // Temporary: shows that the plug-in is loaded from its own folder under MIPPlugins.
    public class SmokeTests
    {
        [Fact]
        public void DaltedorLoadsFromItsPluginFolder()
        {
            string location = typeof(DALTEDOR.DALTEDORDefinition).Assembly.Location;
            Assert.EndsWith(Path.Combine("MIPPlugins", "DALTEDOR", "DALTEDOR.dll"), location);
        }
    }
}
