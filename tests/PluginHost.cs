using System;
using System.IO;
using DALTEDOR;
using MibeTo;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// Starts both plug-ins once for all tests, as the host does, on the sample site, on empty config
    /// folders (their files are kept for the start tests). DALTEDOR is then closed, its SUT and logic
    /// server (on port LsPort) switched on through its own ini entries, and started again (MibeTo's
    /// logic server is on by default). sut.ini is seeded from tests/sut.ini when that file exists.
    /// </summary>
    public class PluginHost : IDisposable
    {
        public static readonly string Build = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string DaltedorDir = Path.Combine(Build, "MIPPlugins", "DALTEDOR");
        public static readonly string MibeToDir = Path.Combine(Build, "MIPPlugins", "MibeTo");
        public const int LsPort = 22083;

        public readonly string FirstDaltedorIni, FirstMibeToIni, FirstCamerasIni, FirstPresetsIni;
        public DALTEDORDefinition Daltedor;
        public MibeToDefinition MibeTo;

        public PluginHost()
        {
            foreach (string dir in new[] { DaltedorDir, MibeToDir })
                foreach (string sub in new[] { "config", "logs" })
                    if (Directory.Exists(Path.Combine(dir, sub)))
                        Directory.Delete(Path.Combine(dir, sub), true);
            Site.Load(Path.Combine(Build, "site.xml"));

            var daltedor = new DALTEDORDefinition();
            daltedor.Init();
            MibeTo = new MibeToDefinition();
            MibeTo.Init();
            FirstDaltedorIni = Config(DaltedorDir, "daltedor.ini");
            FirstMibeToIni = Config(MibeToDir, "daltedor.ini");
            FirstCamerasIni = Config(DaltedorDir, "cameras.ini");
            FirstPresetsIni = Config(DaltedorDir, "presets.ini");
            daltedor.writeDaltedorIniEntry("SUT", "Enabled", "True");
            daltedor.writeDaltedorIniEntry("LogicServer", "Enabled", "True");
            daltedor.writeDaltedorIniEntry("LogicServer", "ListeningPort", LsPort.ToString());
            daltedor.Close();
            daltedor.shutdown();
            string sut = Path.Combine(Build, "..", "tests", "sut.ini");
            if (File.Exists(sut))
                File.Copy(sut, Path.Combine(DaltedorDir, "config", "sut.ini"), true);
            Daltedor = new DALTEDORDefinition();
            Daltedor.Init();
            foreach (BackgroundPlugin background in Daltedor.BackgroundPlugins)
                background.Init();
            foreach (BackgroundPlugin background in MibeTo.BackgroundPlugins)
                background.Init();
        }

        /// <summary>Waits until the condition holds, at most ms milliseconds.</summary>
        public static bool Until(Func<bool> condition, int ms = 4000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !condition(); System.Threading.Thread.Sleep(20))
                if (DateTime.Now > end)
                    return false;
            return true;
        }

        public static string Config(string pluginDir, string file)
        {
            return File.ReadAllText(Path.Combine(pluginDir, "config", file));
        }

        public void Dispose()
        {
            foreach (BackgroundPlugin background in Daltedor.BackgroundPlugins)
                background.Close();
            foreach (BackgroundPlugin background in MibeTo.BackgroundPlugins)
                background.Close();
            Daltedor.Close();
            MibeTo.Close();
            // closes the log files before the finalizers run, which would close them after their streams
            Daltedor.shutdown();
            MibeTo.shutdown();
        }
    }

    [CollectionDefinition("Plugins")]
    public class PluginsCollection : ICollectionFixture<PluginHost> { }
}
