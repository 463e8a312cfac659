/*
 * Checks what the two plug-in starts in PluginHost left behind: the ini files and logs written on
 * empty config folders, the camera and preset lists built from the sample site, and the plug-ins
 * each definition offers the host. The ini texts were read right after the first Init, before the
 * fixture switched SUT and the logic server on, so they show the defaults. CR is dropped from
 * them, so the checks hold for either line end.
 */
using System.IO;
using System.Linq;
using VideoOS.Platform.Background;
using Xunit;

namespace PluginTests
{
    [Collection("Plugins")]
    public class StartTests
    {
        private readonly PluginHost host;
        public StartTests(PluginHost host) { this.host = host; }

        [Fact]
        public void DaltedorInitWritesDefaultsLogsAndTheSiteCameraOrder()
        {
            Assert.Contains("[Logging]\nEnabled=True\nSizeMB=99\nFileCount=9", host.FirstDaltedorIni.Replace("\r", ""));
            Assert.Contains("[AlarmView]\nEnabled=True", host.FirstDaltedorIni.Replace("\r", ""));
            // Both switches read False here, although the fixture turns them on before the second
            // start.
            Assert.Contains("[LogicServer]\nEnabled=False", host.FirstDaltedorIni.Replace("\r", ""));
            Assert.Contains("[SUT]\nEnabled=False", host.FirstDaltedorIni.Replace("\r", ""));
            // The first start creates these three log files in DALTEDOR's logs folder.
            foreach (string log in new[] { "sdcplugin.log", "sdcglobal.log", "sdcerrors.log" })
                Assert.True(File.Exists(Path.Combine(PluginHost.DaltedorDir, "logs", log)), log);

            // cameras.ini numbers the site's cameras from 1 in their order; presets.ini lists the presets per position
            string[] cameras = host.FirstCamerasIni.Replace("\r", "").Split('\n');
            // The first six lines are the header, the OK flag and one line per camera,
            // number=id_name, numbered from 1 in site order.
            Assert.Equal(new[] { "[Cameras]", "OK=true", "1=00000000-0000-0000-0000-000000000101_Einfahrt", "2=00000000-0000-0000-0000-000000000102_Parkplatz",
                "3=00000000-0000-0000-0000-000000000103_Halle", "4=00000000-0000-0000-0000-000000000104_Lager" }, cameras.Take(6));
            // Presets of camera 1 are listed by position as name_cameraid_position.
            Assert.Contains("[Kamera1]\n1=Tor_00000000-0000-0000-0000-000000000101_1\n2=Schranke_00000000-0000-0000-0000-000000000101_2", host.FirstPresetsIni.Replace("\r", ""));
            Assert.Equal("Einfahrt", DALTEDOR.Global.global.Instance.m_mGlobalCameraList["1"].Name);
            // The PTZ flags are keyed by camera id: the Parkplatz camera has PTZ, the Halle camera
            // has none.
            Assert.True(DALTEDOR.Global.global.Instance.m_mPtzList["00000000-0000-0000-0000-000000000102"]);
            Assert.False(DALTEDOR.Global.global.Instance.m_mPtzList["00000000-0000-0000-0000-000000000103"]);
        }

        [Fact]
        public void DaltedorInitOffersItsPlugins()
        {
            Assert.IsType<DALTEDOR.Admin.DALTEDORItemManager>(host.Daltedor.ItemNodes.Single().ItemManager);
            Assert.IsType<DALTEDOR.HelpPage>(host.Daltedor.GenerateUserControl());
            Assert.IsType<DALTEDOR.DALTEDORViewLayout>(host.Daltedor.ViewLayouts.Single());
            Assert.Single(host.Daltedor.ViewItemToolbarPlugins);
            Assert.IsType<DALTEDOR.Background.DALTEDORBackgroundPlugin>(host.Daltedor.BackgroundPlugins.Single());
            // Side panels come in a fixed order: the SUT panel first, then the client panel.
            Assert.IsType<DALTEDOR.SutSidePanelPlugin>(host.Daltedor.SidePanelPlugins.First());
            Assert.IsType<DALTEDOR.Client.DALTEDORSidePanelPlugin>(host.Daltedor.SidePanelPlugins.Skip(1).Single());
            Assert.IsType<DALTEDOR.Client.DALTEDORViewItemPlugin>(host.Daltedor.ViewItemPlugins.Single());
            Assert.IsType<DALTEDOR.Client.DALTEDORSettingsPanelPlugin>(host.Daltedor.SettingsPanelPlugins.Single());
            // The running definition is the second start, made after SUT and the logic server were
            // switched on.
            Assert.NotNull(host.Daltedor.m_pLsTcpServer);
            Assert.NotNull(host.Daltedor.m_pSutController);
        }

        [Fact]
        public void MibeToInitWritesItsDefaultsAndOffersItsPlugins()
        {
            string ini = host.FirstMibeToIni.Replace("\r", "");
            Assert.Contains("[Logging]\nEnabled=True\nSizeMB=99\nFileCount=9", ini);
            // MibeTo's ini file is also named daltedor.ini; its AlarmView defaults are followed
            // directly by a logic server that is on.
            Assert.Contains("[AlarmView]\nEnabled=True\nFollows=True\nGeometry=50,50,600,400\nViews=4\nPreDuration=5\nPostDuration=5\n[LogicServer]\nEnabled=True", ini);
            Assert.True(File.Exists(Path.Combine(PluginHost.MibeToDir, "logs", "daltedor.log")));
            Assert.Single(host.MibeTo.ItemNodes);
            Assert.IsType<MibeTo.Client.MibeToalarmViewItemPlugin>(host.MibeTo.ViewItemPlugins.Single());
            Assert.IsType<MibeTo.Background.MibeToBackgroundPlugin>(host.MibeTo.BackgroundPlugins.Single());

            // the host closes and starts it again (a new login): its plug-ins are offered once
            host.MibeTo.Close();
            host.MibeTo.Init();
            Assert.Single(host.MibeTo.ItemNodes);
            Assert.Single(host.MibeTo.ViewItemPlugins);
            Assert.Single(host.MibeTo.BackgroundPlugins);
        }
    }
}
