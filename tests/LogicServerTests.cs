/*
 * Plays the logic server's gateway over TCP on PluginHost.LsPort. Each test connects a Gateway,
 * sends caret-separated command lines such as V, A, Q, R and X, and checks the windows, tiles and
 * message log the plug-ins produce, or the lines the plug-in sends back. Gateway reads the socket
 * on a background thread into a blocking queue, so Next can wait for a matching line with a
 * timeout while unmatched lines are dropped. Results appear after a send returns, so window checks
 * are polled with PluginHost.Until. Dispose closes the floating windows after every test, so
 * window names are free for the next one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DALTEDOR;
using DALTEDOR.Global;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Xunit;
using Message = VideoOS.Platform.Messaging.Message;

namespace PluginTests
{
    /// <summary>Jobs D3, D8, D9, D12 and M2: a TCP client on the logic server port plays the gateway.</summary>
    [Collection("Plugins")]
    public class LogicServerTests : IDisposable
    {
        private readonly PluginHost host;
        public LogicServerTests(PluginHost host) { this.host = host; }

        /// <summary>The operator closes the floating windows a test opened.</summary>
        public void Dispose()
        {
            // Windows carrying a Floating property are those the commands opened; each is closed
            // with the MultiWindowCommand the client itself handles.
            foreach (Item window in Host.Windows.Where(w => w.Properties.ContainsKey("Floating")))
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand, new MultiWindowCommandData { MultiWindowCommand = "CloseSelectedWindow", Window = window.FQID }));
        }

        /// <summary>
        /// Camera ids of the sample site; cameras.ini numbers them 1, 2 and 4.
        /// </summary>
        private const string Einfahrt = "00000000-0000-0000-0000-000000000101", Parkplatz = "00000000-0000-0000-0000-000000000102", Lager = "00000000-0000-0000-0000-000000000104";
        /// <summary>
        /// Window name under which MibeTo's alarm viewer is looked up.
        /// </summary>
        private const string Viewer = "Alarm-Ansicht mit Sequenzen (4)";

        /// <summary>The gateway, connected once the plug-in's lines reach it.</summary>
        private sealed class Gateway : IDisposable
        {
            private readonly TcpClient client = new TcpClient();
            private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

            public Gateway(DALTEDORDefinition daltedor)
            {
                // the port set in daltedor.ini before the start
                client.Connect("127.0.0.1", PluginHost.LsPort);
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                // Background thread, so it never keeps the process alive; the catch ends it
                // quietly once Dispose closes the socket under the reader.
                new Thread(() => { try { for (string line; (line = reader.ReadLine()) != null;) lines.Add(line); } catch (Exception) { } }) { IsBackground = true }.Start();
                // Retries until a hello sent by the plug-in comes back on this client within 100
                // ms, proving the server has accepted this connection; Until gives up after 4
                // seconds.
                Assert.True(PluginHost.Until(() => daltedor.send2Ls("hello") && Next(l => l == "hello", 100) != null), "gateway connected");
            }

            /// <summary>
            /// Send appends CR LF; SendRaw writes the text as is, so a test can split one line
            /// across two writes.
            /// </summary>
            public void Send(string line) { SendRaw(line + "\r\n"); }
            public void SendRaw(string text) { client.GetStream().Write(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text)); }

            /// <summary>The next line that matches, within the time given.</summary>
            public string Next(Func<string, bool> match, int ms = 3000)
            {
                string line;
                // Unmatched lines are taken and discarded, so a later Next only sees newer lines.
                // The timeout restarts with each line, so a stream of non-matching lines can keep
                // Next waiting longer than ms; null once a wait of ms passes with no line.
                while (lines.TryTake(out line, ms))
                    if (match(line)) return line;
                return null;
            }

            public void Dispose() { client.Close(); }
        }

        /// <summary>
        /// Null when no window has that name, which lets tests poll for a window to open or close.
        /// </summary>
        private static Item Window(string name) { return Host.Windows.FirstOrDefault(w => w.Name == name); }
        private static Item MainWindow { get { return Host.Windows.First(w => w.Name == "Main window"); } }
        /// <summary>
        /// Joins position and size, e.g. "100,50,800,600" for X 100, Y 50, 800 wide and 600 high.
        /// </summary>
        private static string Place(Item window) { return string.Join(",", new[] { "Location.X", "Location.Y", "Size.Width", "Size.Height" }.Select(p => window.Properties[p])); }
        /// <summary>
        /// Empty when the window has no State property yet.
        /// </summary>
        private static string State(Item window) { string state; return window.Properties.TryGetValue("State", out state) ? state : ""; }
        /// <summary>
        /// Tiles of all views of the window, in order.
        /// </summary>
        private static List<Item> Tiles(Item window) { return window.GetChildren().SelectMany(v => v.GetChildren()).ToList(); }
        /// <summary>
        /// Copies the log under its lock so the caller can enumerate it freely.
        /// </summary>
        private static List<string> Log() { lock (EnvironmentManager.Instance.MessageLog) return EnvironmentManager.Instance.MessageLog.ToList(); }

        [Fact]
        public void SelectingATileReportsCameraAndMonitorToTheGateway()
        {
            using (var gateway = new Gateway(host.Daltedor))
            {
                Host.SelectTile(MainWindow, 1);
                // Tile index 1 is reported as number 2: window name, view name and tile, first
                // without a camera.
                Assert.Equal("F^Main window^Uebersicht^2", gateway.Next(l => l.StartsWith("F^")));
                Assert.Equal("K^" + Parkplatz, gateway.Next(l => l.StartsWith("K^")));
                // The same report follows again with the tile's camera id appended.
                Assert.Equal("F^Main window^Uebersicht^2^" + Parkplatz, gateway.Next(l => l.StartsWith("F^")));
                Assert.Equal(Parkplatz, global.Instance.m_sCurrentCamera);
            }
        }

        [Fact]
        public void ViewCommandOpensAFloatingWindowAndASecondLayoutChangesIt()
        {
            using (var gateway = new Gateway(host.Daltedor))
            {
                // unknown and broken lines are passed over; a line split across reads arrives whole
                gateway.SendRaw("Z^unbekannt\r\nQ^kaputt\r\nV^Cam%201;2x2;0;100;50;80");
                // The pause lets the first part arrive as its own read.
                Thread.Sleep(100);
                gateway.SendRaw("0;600\r\n");
                // The plug-in answers the new window with an M line carrying the still-encoded
                // name and four zeros.
                Assert.Equal("M^^Cam%201^0^0^0^0", gateway.Next(l => l.StartsWith("M^^")));
                Assert.True(PluginHost.Until(() => Window("Cam 1") != null));
                Item window = Window("Cam 1");
                Assert.Equal("100,50,800,600", Place(window));
                // A 2x2 layout gives 4 tiles.
                Assert.Equal(4, Tiles(window).Count);

                // A V line with an existing name relays that window: 3x3 gives 9 tiles and the
                // name stays.
                gateway.Send("V^Cam%201;3x3");
                Assert.True(PluginHost.Until(() => Tiles(window).Count == 9 && window.Name == "Cam 1"));

                // screen 9 picks the monitor that the place overlaps most; with none, the first screen
                gateway.Send("V^Fern;1x1;9;-5000;-5000;320;240");
                Assert.True(PluginHost.Until(() => Window("Fern") != null));
            }
        }

        [Fact]
        public void AlarmCommandFillsTheRegisteredAlarmCameraWindowAndXHidesIt()
        {
            using (var gateway = new Gateway(host.Daltedor))
            {
                // The layout "alarm" registers this window for A commands; its name then gains the
                // "[2x2]" prefix.
                gateway.Send("V^Kameras;alarm;0;10;20;640;480");
                gateway.Send("A^" + Einfahrt + "," + Parkplatz);
                Assert.True(PluginHost.Until(() => Window("[2x2] Kameras") != null));
                Item window = Window("[2x2] Kameras");
                // The two cameras of the A line fill the first two of the four tiles in their
                // given order; the rest stay empty.
                Assert.Equal(new[] { Einfahrt, Parkplatz, "", "" }, Tiles(window).Select(t => t.Properties["CurrentCameraId"]));
                Assert.Equal("10,20,640,480", Place(window));

                gateway.Send("X");
                Assert.True(PluginHost.Until(() => State(window) == "Minimized"));
                // X minimizes the window and leaves a single empty tile.
                Assert.Equal(new[] { "" }, Tiles(window).Select(t => t.Properties["CurrentCameraId"]));
            }
        }

        [Fact]
        public void WithoutAlarmViewARechercheViewAndQOpenTheFourQuadWindows()
        {
            bool alarmView = global.Instance.AlarmViewEnabled;
            // The alarm view is switched off so Q opens the four windows; the finally block
            // restores the setting.
            global.Instance.AlarmViewEnabled = false;
            try
            {
                using (var gateway = new Gateway(host.Daltedor))
                {
                    int start = Log().Count;
                    gateway.Send("V^Suche;recherche;0;0;0;1600;1200");
                    // Q names camera, time and three numbers; the log below shows playback going
                    // to 10 s before the time and stopping at the time itself.
                    gateway.Send("Q^" + Parkplatz + "^2024-05-06T09:30:00^1^10^30");
                    string[] names = { "Voralarm", "Alarmbild", "Nachalarm", "Livebild" };
                    Assert.True(PluginHost.Until(() => names.All(n => Window(n) != null)));
                    Assert.All(names, n => Assert.Equal(Parkplatz, Tiles(Window(n)).Single().Properties["CurrentCameraId"]));
                    // Livebild takes the lower right quarter of the 1600x1200 place: at 800,600
                    // and 800 by 600.
                    Assert.Equal("800,600,800,600", Place(Window("Livebild")));
                    List<string> log = Log().Skip(start).ToList();
                    // Exactly three mode changes are logged for this Q.
                    Assert.Equal(3, log.Count(l => l.Contains("SmartClient.ChangeModeCommand")));
                    Assert.Contains(log, l => l.Contains("PlaybackCommand Goto 2024-05-06 09:29:50"));
                    Assert.Contains(log, l => l.Contains("PlaybackCommand PlayStop 2024-05-06 09:30:00"));

                    gateway.Send("X");
                    Assert.True(PluginHost.Until(() => names.All(n => State(Window(n)) == "Minimized")));
                }
            }
            finally
            {
                global.Instance.AlarmViewEnabled = alarmView;
            }
        }

        [Fact]
        public void RMakesMibeToShowTheAlarmAndXClosesIt()
        {
            using (var gateway = new Gateway(host.Daltedor))
            {
                // the first Recherche view gives MibeTo the alarm viewer's geometry
                gateway.Send("V^((Recherche));Recherche;0;200;100;900;700");
                gateway.Send("R^00000000-0000-0000-0000-000000000502^00000000-0000-0000-0000-000000000999^1");
                // Waits until every tile has its Stop time, the last property the viewer fills.
                Assert.True(PluginHost.Until(() => Window(Viewer) != null && Tiles(Window(Viewer)).All(t => t.Properties.ContainsKey("Stop"))));
                Assert.Equal("200,100,900,700", Place(Window(Viewer)));
                List<Item> tiles = Tiles(Window(Viewer));
                Assert.Equal(new[] { "Header", "Live", "Alarmbild", "VorAlarm(Loop)", "NachAlarm(Loop)", "Footer" }, tiles.Select(t => t.Properties["Caption"]));
                Assert.All(tiles, t => Assert.Equal(Lager, t.Properties["CurrentCameraId"]));
                // 09:30:00 UTC is converted to local time, so the check holds in any time zone;
                // each tile plays from 10 s before to 30 s after it.
                DateTime time = new DateTime(2024, 5, 6, 9, 30, 0, DateTimeKind.Utc).ToLocalTime();
                Assert.Equal(time.AddSeconds(-10).ToString(), tiles[0].Properties["Start"]);
                Assert.Equal(time.AddSeconds(30).ToString(), tiles[0].Properties["Stop"]);

                gateway.Send("X");
                // Unlike DALTEDOR's windows, which X minimizes, the viewer is closed completely.
                Assert.True(PluginHost.Until(() => Window(Viewer) == null));
            }
        }

        [Fact]
        public void MibeToOpensTheAlarmViewerOnAnEmptyAlarmAndARectangleClosesIt()
        {
            MessageCommunication communication = MessageCommunicationManager.Get(Site.ServerFQID.ServerId);
            // An empty alarm opens the viewer at once: the check follows without polling.
            communication.TransmitMessage(new Message("DaltedorLSalarmViewerMessage", new VideoOS.Platform.Data.Alarm()), null, null, null);
            Assert.NotNull(Window(Viewer));
            // A Rectangle payload on the same message closes it.
            communication.TransmitMessage(new Message("DaltedorLSalarmViewerMessage", new System.Drawing.Rectangle()), null, null, null);
            Assert.Null(Window(Viewer));
        }

        [Fact]
        public void ShownWorkspaceChangeOpensTheAlarmViewerThroughBothPlugins()
        {
            bool alarmView = global.Instance.AlarmViewEnabled;
            try
            {
                int start = Log().Count;
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ShownWorkSpaceChangedIndication));
                // A workspace change without data opens nothing.
                Assert.Null(Window(Viewer));
                // with data, MibeTo sends itself an empty alarm, and so does DALTEDOR while its alarm view is on
                foreach (bool daltedor in new[] { false, true })
                {
                    global.Instance.AlarmViewEnabled = daltedor;
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ShownWorkSpaceChangedIndication, ClientControl.PlaybackBuildInWorkSpaceId));
                    Assert.NotNull(Window(Viewer));
                    // Counts are cumulative since start: the first pass logs 1 (MibeTo alone), the
                    // second adds MibeTo's and DALTEDOR's, giving 3.
                    Assert.Equal(daltedor ? 3 : 1, Log().Skip(start).Count(l => l.Contains("TransmitMessage: DaltedorLSalarmViewerMessage Alarm")));
                }
            }
            finally
            {
                global.Instance.AlarmViewEnabled = alarmView;
            }
        }

        [Fact]
        public void SidePanelButtonSendsTheFloatingWindowPositions()
        {
            using (var gateway = new Gateway(host.Daltedor))
            using (var panel = new LsSidePanelUserControl())
            using (var answer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // The panel shows the configured port and all its check boxes on.
                Assert.Equal(PluginHost.LsPort.ToString(), panel.Controls.OfType<TextBox>().Single().Text);
                Assert.All(panel.Controls.OfType<CheckBox>(), c => Assert.True(c.Checked, c.Name));
                gateway.Send("V^Panel;1x1;0;30;40;320;240");
                Assert.True(PluginHost.Until(() => Window("Panel") != null));
                // the operator answers both message boxes with their first button (Yes, then OK)
                answer.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) box.DialogResult = DialogResult.Yes; };
                answer.Start();
                panel.Controls.OfType<Button>().Single().PerformClick();
                // The prefix with X 30 skips any earlier M line for this window and picks the one
                // with its real place.
                Assert.Equal("M^^Panel^30^40^320^240", gateway.Next(l => l.StartsWith("M^^Panel^3")));
            }
        }

        [Fact]
        public void Send2LsDeliversALineOnlyWhileTheLogicServerIsOn()
        {
            using (var gateway = new Gateway(host.Daltedor))
            {
                global.Instance.bLsEnabled = false;
                // The switch is turned back on before any assert, so a failing check cannot leave
                // the logic server off for later tests.
                bool sentWhileOff = host.Daltedor.send2Ls("T^off");
                global.Instance.bLsEnabled = true;
                Assert.False(sentWhileOff);
                Assert.True(host.Daltedor.send2Ls("T^on"));
                Assert.Equal("T^on", gateway.Next(l => l.StartsWith("T^")));
            }
        }

        [Fact]
        public void ACameraKeyOnAMatrixTileTriggersTheSutMatrixEvent()
        {
            var view = (ViewAndLayoutItem)MainWindow.GetChildren().Single();
            // the local address comes from a probe towards sut.ini's ProbeIp, a loopback address here
            string matrixEvent = "SUTmatrix" + Regex.Match(PluginHost.Config(PluginHost.DaltedorDir, "sut.ini"), @"ProbeIp=([\d.]+)").Groups[1].Value;
            Assert.Contains(new VideoOS.Platform.ConfigurationItems.UserDefinedEventFolder().UserDefinedEvents, e => e.Name == matrixEvent);
            // Tile 3 of the main view becomes a matrix tile for this test; the finally block puts
            // camera Lager back and reselects it.
            view.InsertBuiltinViewItem(3, ViewAndLayoutItem.MatrixBuiltinId, new Dictionary<string, string>());
            try
            {
                Host.SelectTile(MainWindow, 3);
                int start = Log().Count;
                // Camera number 1, Einfahrt in cameras.ini, is keyed on the selected matrix tile.
                host.Daltedor.m_pSutController.showCamera(1, true);
                Assert.Contains(Log().Skip(start), l => l.Contains("Control.TriggerCommand 'Einfahrt' -> '" + matrixEvent + "'"));
                Assert.Equal("Matrix", Tiles(MainWindow)[3].Name);
            }
            finally
            {
                view.InsertBuiltinViewItem(3, ViewAndLayoutItem.CameraBuiltinId, new Dictionary<string, string> { { "CameraId", Lager } });
                Host.SelectTile(MainWindow, 3);
            }
        }
    }
}
