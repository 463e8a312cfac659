using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DALTEDOR;
using DALTEDOR.Global;
using VideoOS.Platform;
using VideoOS.Platform.Proxy.AlarmClient;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// D5-D7: the SUT50 keyboard (a fake one on 127.0.0.2 display and licence ports that collects the
    /// display texts and answers the licence query with a MAC) and the SUT side panel. Keys from
    /// tests/sut.ini: 1 Parkplatz (PTZ), 2 Halle, 3 a lost preset, 4 event "Licht an". Tile 1 of the main window is
    /// the one switched; it ends on Parkplatz as in the site.
    /// </summary>
    [Collection("Plugins")]
    public class SutTests : IDisposable
    {
        // keyboard codes of the keys 1, 2, 4, 3, 25 (S), 30 (N), 28, 29 (SutTranslator table)
        const byte K1 = 17, K2 = 18, K4 = 20, K3 = 19, KS = 38, KN = 45, K28 = 41, K29 = 32;

        private readonly PluginHost host;
        private readonly SutController sut;
        /// <summary>
        /// The plug-in answers whatever address sends its keys, so the display texts come back to
        /// this socket and are collected in texts.
        /// </summary>
        private readonly UdpClient display = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 7000));
        private readonly UdpClient licence = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 9000));
        /// <summary>
        /// Filled by the display receive thread and read by Shown, always under a lock on the list
        /// itself.
        /// </summary>
        private readonly List<string> texts = new List<string>();
        private readonly System.Threading.Timer keepAlive;
        private readonly Item main = Configuration.Instance.GetItem(new Guid("00000000-0000-0000-0000-000000000401"), Kind.Window);

        public SutTests(PluginHost host)
        {
            this.host = host;
            sut = host.Daltedor.m_pSutController;
            // Each display datagram loses its first three bytes and any trailing spaces and '|',
            // so Shown can compare it with plain text.
            new Thread(() => Receive(display, (b, from) => { lock (texts) texts.Add(Encoding.UTF8.GetString(b, 3, b.Length - 3).TrimEnd(' ', '|')); })) { IsBackground = true }.Start();
            new Thread(() => Receive(licence, (b, from) =>
            {
                // The answer is 50 bytes: "SUT50" at offset 0 and six bytes at offset 44, which
                // MacAnswerWithoutMatchingKeyLeavesTheLicenceOff expects back as the MAC
                // 02:53:55:54:35:30.
                byte[] answer = new byte[50];
                Encoding.ASCII.GetBytes("SUT50").CopyTo(answer, 0);
                new byte[] { 0x02, 0x53, 0x55, 0x54, 0x35, 0x30 }.CopyTo(answer, 44);
                licence.Send(answer, answer.Length, from);
            })) { IsBackground = true }.Start();
            // the plug-in restarts its listener after 10 s without datagrams: wait out a restart, keep it alive
            keepAlive = new System.Threading.Timer(_ => { try { Send(7000, (byte)'?'); } catch (ObjectDisposedException) { } }, null, 0, 1000);
            // Waits up to 6 s until there is no receive timeout, the listener is not marked closed
            // and the receive timer reads 1.
            Assert.True(PluginHost.Until(() => !sut.m_bSUT_RX_Timeout_aktiv && !global.Instance.m_bListeneriszu && sut.m_iSUT_RX_Timer == 1, 6000));
            Host.SelectTile(main, 1);
        }

        public void Dispose()
        {
            // The keep-alive is stopped before the sockets close; a tick that races the close is
            // caught in its callback.
            keepAlive.Dispose();
            // forget the keyboard, or the plug-in's display texts reach its own listener as keys
            sut.SutIp = "";
            display.Close();
            licence.Close();
        }

        /// <summary>
        /// Loops until the socket is closed in Dispose, when Receive throws and the catch ends the
        /// background thread.
        /// </summary>
        private static void Receive(UdpClient socket, Action<byte[], IPEndPoint> handle)
        {
            try
            {
                IPEndPoint from = null;
                while (true)
                    handle(socket.Receive(ref from), from);
            }
            catch (Exception) { }
        }

        private void Send(int port, params byte[] bytes) { display.Send(bytes, bytes.Length, "127.0.0.1", port); }

        private void Keys(int port, params byte[] codes)
        {
            foreach (byte code in codes)
            {
                // Each key is two datagrams: 0x81 with the key code, then 0x81 with 0x00.
                Send(port, 0x81, code);
                Send(port, 0x81, 0x00);
            }
        }

        private static int LogCount { get { return LogSince(0).Length; } }

        /// <summary>
        /// The message log is read under its own lock and copied, so the lines can be scanned while
        /// the plug-in keeps logging.
        /// </summary>
        private static string[] LogSince(int from) { lock (EnvironmentManager.Instance.MessageLog) return EnvironmentManager.Instance.MessageLog.Skip(from).ToArray(); }

        /// <summary>The parts appear in this order, each in a later line of the message log.</summary>
        private static bool Logged(int from, params string[] parts)
        {
            // The fold moves to the next expected part only when a line contains it. For parts A,
            // B and lines "A", "x", "B" the count goes 1, 1, 2, which equals the length, so the
            // check passes; lines "B", "A" only reach 1.
            return PluginHost.Until(() => LogSince(from).Aggregate(0, (i, line) => i < parts.Length && line.Contains(parts[i]) ? i + 1 : i) == parts.Length);
        }

        private bool Shown(string text) { return PluginHost.Until(() => { lock (texts) return texts.Contains(text); }); }

        [Fact]
        public void CameraKeySwitchesTheSelectedTileAndEventKeyTriggersTheEvent()
        {
            // The log position is taken before any key, so lines from earlier tests cannot satisfy
            // Logged.
            int log = LogCount;
            // Halle comes before Parkplatz so that the tile ends on Parkplatz.
            Keys(7000, K2, K1, K4, K3);
            Assert.True(Logged(log, "Uebersicht[1] = Halle", "Uebersicht[1] = Parkplatz", "SendMessage: Control.TriggerCommand -> 'Licht an'"));
            Assert.True(Shown("Parkplatz"));
            Assert.True(Shown("! Licht an"));
            // key 3: a preset position that the camera no longer has
            Assert.True(Shown("No Pos. List !"));
            // Camera id ...102 is the Parkplatz camera, as the sut.ini line checked in the side
            // panel test shows.
            Assert.Equal("00000000-0000-0000-0000-000000000102", main.GetChildren()[0].GetChildren()[1].Properties["CurrentCameraId"]);
        }

        [Fact]
        public void NumericEntrySelectsTheCameraByItsCamerasIniPosition()
        {
            int log = LogCount;
            try
            {
                // After N, the entries 3, 12 and 2 are each ended by S. The test expects Halle and
                // then Parkplatz to be selected, and 12 to be refused on the display.
                Keys(7000, KN, K3, KS, K1, K2, KS, K2, KS);
                Assert.True(Logged(log, "Uebersicht[1] = Halle", "Uebersicht[1] = Parkplatz"));
                Assert.True(Shown("12 ungueltig!"));
            }
            finally
            {
                // A second N leaves numeric mode, so the following tests get camera keys again,
                // even when an assertion above failed.
                Keys(7000, KN);
                Assert.True(PluginHost.Until(() => !sut.m_bNumBlock));
            }
        }

        [Fact]
        public void JoystickMovesPtzCamerasWithScaledSpeedsAndStops()
        {
            Keys(7000, K2);
            Assert.True(PluginHost.Until(() => global.Instance.m_pCurrentCamera?.Name == "Halle"));
            // 0xC1 0x5B is the joystick deflection and 0xC1 0x00 the rest position; on Halle,
            // which is not PTZ, only the display message follows.
            Send(7000, 0xC1, 0x5B);
            Assert.True(Shown("Keine PTZ Kamera"));
            Send(7000, 0xC1, 0x00);

            Keys(7000, K1);
            Assert.True(PluginHost.Until(() => global.Instance.m_pCurrentCamera?.Name == "Parkplatz"));
            int log = LogCount;
            // variable speed up-right, pan level 5 (capped at MaxSpeed 4) and tilt level 3 of 7
            Send(7000, 0xC1, 0x5B);
            Send(7000, 0xC1, 0x00);
            // The expected text concatenates doubles with the current culture's formatting, as the
            // plug-in's log line is expected to.
            double pan = 4.0 / 7, tilt = 3.0 / 7;
            Assert.True(Logged(log, "Control.PTZMoveStartCommand Pan " + pan + " (" + pan + "), Tilt " + tilt + " (" + tilt + "), Zoom 0 (0) -> 'Parkplatz'",
                "Control.PTZMoveStopCommand -> 'Parkplatz'"));
        }

        [Fact]
        public void AlarmKeysCloseTheOldestAndTheNewestOpenAlarm()
        {
            IAlarmClient alarms = new AlarmClientManager().GetAlarmClient(Configuration.Instance.ServerFQID.ServerId);
            Guid oldest = new Guid("00000000-0000-0000-0000-000000000501"), newest = new Guid("00000000-0000-0000-0000-000000000502");
            try
            {
                Keys(7000, K29);
                // State 11 is the closed state the test waits for, while the newest alarm must
                // still have state 1.
                Assert.True(PluginHost.Until(() => alarms.Get(oldest).State == 11));
                Assert.Equal(1, alarms.Get(newest).State);
                Keys(7000, K28);
                Assert.True(PluginHost.Until(() => alarms.Get(newest).State == 11));
            }
            finally
            {
                // Both alarms go back to state 1, so the next run finds them open again.
                foreach (Guid id in new[] { oldest, newest })
                    alarms.UpdateAlarm(id, "", 1, 1, DateTime.UtcNow, "");
            }
        }

        [Fact]
        public void MacAnswerWithoutMatchingKeyLeavesTheLicenceOff()
        {
            // Up to 12 s are allowed here, longer than the usual wait in the other tests.
            Assert.True(PluginHost.Until(() => global.Instance.MacAddress == "02:53:55:54:35:30", 12000));
            Assert.False(sut.LicOk);
            // The last good licence time must lie at least 59 minutes in the past.
            Assert.True(sut.LastLicOk < DateTime.Now.AddMinutes(-59));
        }

        [Fact]
        public void DemoEndsAfterDemoSecondsAndKeysDoNothing()
        {
            // a second controller, as Init makes it, on ports of its own (above 32767) and with a 3 s demo
            string ini = Path.Combine(PluginHost.DaltedorDir, "config", "sut.ini");
            string saved = File.ReadAllText(ini);
            // Group 2 keeps only the first digit, so ListeningPort=7000 becomes 47001 and
            // LicensePort=9000 becomes 49001, while DemoSecs becomes 3.
            File.WriteAllText(ini, Regex.Replace(saved, @"(DemoSecs|ListeningPort|LicensePort)=(\d)\d*", m => m.Groups[1].Value + "=" + (m.Groups[1].Value == "DemoSecs" ? "3" : "4" + m.Groups[2].Value + "001")));
            SutController demo = new SutController(host.Daltedor);
            // The file is restored right after the constructor, so only this second controller
            // sees the changed values.
            File.WriteAllText(ini, saved);
            try
            {
                int log = LogCount;
                Keys(47001, K2);
                Assert.True(Logged(log, "Uebersicht[1] = Halle"));
                Assert.True(Shown("! DEMO BEENDET !"));
                log = LogCount;
                Keys(47001, K1);
                // There is nothing to wait for in a negative check, so a fixed half second gives
                // the key time to act before the log is read.
                Thread.Sleep(500);
                Assert.DoesNotContain(LogSince(log), line => line.Contains("InsertBuiltinViewItem"));
            }
            finally
            {
                // Puts tile 1 back on Parkplatz through the first controller.
                Keys(7000, K1);
                demo.shutdown();
                // Keeps the runtime from running the finalizer of the controller that was already
                // shut down.
                GC.SuppressFinalize(demo);
                // its stopped listener flags a listener restart, which the first controller carries out
                Thread.Sleep(200);
                Assert.True(PluginHost.Until(() => !sut.m_bSUT_RX_Timeout_aktiv && !global.Instance.m_bListeneriszu, 6000));
            }
        }

        [Fact]
        public void SidePanelAssignsACameraToAKeyAndClearsAll()
        {
            string ini = Path.Combine(PluginHost.DaltedorDir, "config", "sut.ini");
            string saved = File.ReadAllText(ini);
            // The panel is put on a shown form, so its buttons are live when PerformClick is
            // called.
            var panel = (SutSidePanelUserControl)host.Daltedor.SidePanelPlugins.OfType<SutSidePanelPlugin>().Single().GenerateUserControl();
            var form = new Form();
            form.Controls.Add(panel);
            form.Show();
            try
            {
                Assert.Equal("E", panel.m_mButtonList[4].Text);
                // The timer is started before the click, because the dialogs it answers are opened
                // by that click; the using stops it afterwards.
                using (Answer(new[] { "Kameras" }, new[] { "Parkplatz", "OK" }))
                    panel.m_mButtonList[5].PerformClick();
                Assert.Equal("K", panel.m_mButtonList[5].Text);
                Assert.Contains("\n5=K_00000000-0000-0000-0000-000000000102_Parkplatz", File.ReadAllText(ini).Replace("\r", ""));

                using (Answer(new[] { "Yes" }))
                    panel.Controls.OfType<Button>().Single(b => b.Text == "Clear All").PerformClick();
                Assert.Equal("", panel.m_mButtonList[5].Text);
                Assert.Equal(" 1", panel.m_mButtonList[1].Text);
                // Only the text after the last [Buttons] header is checked, and no "number=" line
                // may remain there.
                Assert.DoesNotMatch(@"\n\d+=", File.ReadAllText(ini).Replace("\r", "").Split(new[] { "[Buttons]" }, StringSplitOptions.None).Last());
            }
            finally
            {
                form.Close();
                File.WriteAllText(ini, saved);
            }
        }

        /// <summary>Answers the next modal dialogs in turn as a user would: picks the list entries and clicks the buttons named.</summary>
        private static System.Windows.Forms.Timer Answer(params string[][] dialogs)
        {
            var steps = new Queue<string[]>(dialogs);
            Form last = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The newest visible modal form is taken as the current dialog.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                // Skipping the dialog answered last keeps one step from being used twice while
                // that dialog is still closing.
                if (dialog == null || dialog == last || steps.Count == 0)
                    return;
                last = dialog;
                // For { "Parkplatz", "OK" } the list entry Parkplatz is selected first and then OK
                // is clicked; the controls are copied, since a click can change the collection.
                foreach (string text in steps.Dequeue())
                    foreach (Control control in dialog.Controls.Cast<Control>().ToList())
                        if (control is ListBox list && list.FindStringExact(text) >= 0)
                            list.SelectedIndex = list.FindStringExact(text);
                        else if (control is Button button && button.Text.Replace("&", "") == text)
                            button.PerformClick();
            };
            timer.Start();
            return timer;
        }
    }
}
