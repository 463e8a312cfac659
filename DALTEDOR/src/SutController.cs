/*
 * Drives a keypad with a 16-character text display (the "SUT") that talks over UDP. It turns the
 * keypad's button numbers into camera, PTZ, preset, event, alarm and window commands for the video
 * platform, and echoes feedback to the display. The constructor reads and rewrites settings in
 * sut.ini, creates the UDP server, translator and license server, starts the license, demo and
 * receive-watchdog timers, and makes sure the per-host matrix event exists. Incoming buttons go
 * through buttonPressed, which dispatches to showButton, showCamera, the PTZ methods, the alarm
 * reset code or the navigation methods. Nearly every action is gated on LicOk or a remaining demo
 * counter, which checkMac, onLicUpdateTimer and onDemoUpdateTimer maintain. Display output goes
 * through send2sut, and entry state (m_iEingabe, m_bNumBlock, m_bEingabe_mode) plus the global
 * singleton are shared across all these calls without locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text; 
using VideoOS.Platform;
using VideoOS.Platform.Util; 
using VideoOS.Platform.Messaging;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform.Proxy.Alarm;
using System.Net;
using System.Net.Sockets;

namespace DALTEDOR
{
    /// <summary>
    /// Timer callbacks run on thread-pool threads, so these handlers can run at the same time as
    /// one another. Most view commands are wrapped in ClientControl.Instance.CallOnUiThread, while
    /// preset and event triggers are sent straight from the calling thread.
    /// </summary>
    public class SutController
    {
        /// <summary>
        /// Protocol bytes for the display. send2sut starts every frame with ADRESSE and uses
        /// DISP_CLEAR plus SCHIEB_VOLL to clear the full line. It uses SCHIEB_3 after texts sent in
        /// the short three-character form.
        /// </summary>
        public static byte ADRESSE = 0x81;
        public static byte LED_CHG = 0x00;
        public static byte PIEP_ON = 0x1E;
        public static byte LED_OFF = 0x1F;
        public static byte JOY_ANALOG = 0x5C;
        public static byte JOY_DIGITAL = 0x7B;
        public static byte SCHIEB_3 = 0x7C;
        public static byte SCHIEB_VOLL = 0x7D;
        public static byte ADR_OFF = 0x7E;
        public static byte DISP_CLEAR = 0x7F;

        private DALTEDORDefinition dalteDorDefinition;

        /// <summary>
        /// UDP endpoint for display frames. send2sut transmits through it, and onSUT_RX_Timer
        /// closes and restarts its listener.
        /// </summary>
        public SutServer m_pSutServer = null;
        /// <summary>
        /// Handles license traffic; check4License and the 10-second license callback send the
        /// "(CF:?)" query through it to m_iSutLicPort.
        /// </summary>
        public SutLicServer m_pLicServer = null;
        public SutTranslator m_pSutTranslator;
        /// <summary>
        /// PTZ camera that last received a move start. prPtz(data) stops it first when the current
        /// camera has changed, and the stop overload clears it so the next move re-seeds it from
        /// the current camera.
        /// </summary>
        private VideoOS.Platform.Item m_pLastCamera = null;
        /// <summary>
        /// Opened once in the constructor for the [SUT] section. showButton and showCamera open
        /// their own IniFile on each call to read [Buttons].
        /// </summary>
        private IniFile m_pIniSut = null;

        /// <summary>
        /// Set by shutdown; most handlers and the watchdog return at once when it is true.
        /// </summary>
        private bool m_bShutdown = false;
        /// <summary>
        /// True after prPtz(data) has started a move. The stop overload uses it to restore the
        /// display once and then clears it.
        /// </summary>
        private bool m_bPtz = false;

        /// <summary>
        /// Tracks the maximize state this class last requested so the MAX button can toggle. Only
        /// the code in this class updates it.
        /// </summary>
        private bool m_bIsMaximized = false;

        /// <summary>
        /// Destination ports on the device. License queries go to m_iSutLicPort, which comes from
        /// LicensePort in sut.ini. Display frames go to m_iSutListenPort, which the constructor
        /// does not read from the ini.
        /// </summary>
        public int m_iSutLicPort = 9000;
        public int m_iSutListenPort = 7000;


        // Udp client for window switch notifications
        private UdpClient m_pUdpNotifier = new UdpClient();


        // diagnostic only
        private System.Threading.Timer m_tDebug = null;
        private string m_sDebug = DateTime.Now.ToString("HHmmss");

        /// <summary>
        /// Set once the server reports the matrix event's creation task with state 0. After that,
        /// triggerMatrixEvent does not try to add the event again while its FQID is still unknown.
        /// </summary>
        private bool m_bEventCreated = false;

        //Sut display timer 
        private string m_sDisplayTimer = "";
        /// <summary>
        /// One-shot timer armed by sendTemp2sut. While it is pending, bWaitForDisplay suppresses
        /// non-forced send2sut calls so the temporary text stays visible.
        /// </summary>
        private System.Threading.Timer m_pDisplayTimer = null;
        private TimerCallback m_fDisplayTimerFunction = null;

        private bool bWaitForDisplay = false;


        //Sut position timer 
        private string m_sPosTimer = "";
        /// <summary>
        /// One-shot 500 ms timer started by the first P press. If it fires before a second press,
        /// onPosTimer sets bForceHomePos and re-enters prPtzPos to move home.
        /// </summary>
        private System.Threading.Timer m_pPosTimer = null;
        private TimerCallback m_fPosTimerFunction = null;

        /// <summary>
        /// bWaitForPos marks that the 500 ms window is open. bForceHomePos makes the next prPtzPos
        /// call skip that window and go straight to the move.
        /// </summary>
        private bool bWaitForPos = false;
        private bool bForceHomePos = false;

        // for alarms ...
        Dictionary<string, VideoOS.Platform.Data.Alarm> m_hId2Alarm = new Dictionary<string, VideoOS.Platform.Data.Alarm>();

        /// <summary>
        /// Source of _alarmCommandClient; OpenAlarmCommandClient asks it for a client bound to the
        /// current server.
        /// </summary>
        private AlarmClientManager _alarmClientManager = new AlarmClientManager();



        private delegate void OnAlarmsReceived();
        private delegate void OnStatsReceived();

        /// <summary>
        /// Result of OpenAlarmCommandClient in the constructor; it is false when the client could
        /// not be obtained.
        /// </summary>
        private bool b_alclient_ok = false;
        /// <summary>
        /// _filter and _orderBy are rebuilt by ConfigureFilter before each GetAlarmData call.
        /// </summary>
        AlarmFilter _filter = new AlarmFilter();
        OrderBy _orderBy = new OrderBy();
        DateTime _lastUsedTimestamp = DateTime.Now.ToUniversalTime();
        Random _rand = new Random();

        bool _exit = false;

        private IAlarmClient _alarmCommandClient;

        /// <summary>
        /// Holds the last raw query result. new_alarms keeps only the lines whose State is not 11,
        /// in the order the server returned them, and the reset loops index into it.
        /// </summary>
        AlarmLine[] _alarms = null;

        List<AlarmLine> new_alarms = new List<AlarmLine>();

        private OnAlarmsReceived _onAlarmsReceived;
        private OnStatsReceived _onStatsReceived;

        /// <summary>
        /// Receive watchdog counter. It only advances while it is above zero, once per second, and
        /// past m_iSUT_RX_Timeout it flags the listener as closed.
        /// </summary>
        private System.Threading.Timer m_pSUT_RX_Timer = null;
        private TimerCallback m_fSUT_RX_TimerFunction = null;
        public int m_iSUT_RX_Timer = 0;
        public int m_iSUT_RX_Timeout = 10;

        /// <summary>
        /// Guards the restart in onSUT_RX_Timer, which sleeps two seconds and so outlasts the
        /// one-second timer period. Overlapping callbacks return early while it is set.
        /// </summary>
        public bool m_bSUT_RX_Timeout_aktiv = false;

        // License request timer need only once after program start ...
        private System.Threading.Timer m_pLicTimer = null;
        /// <summary>
        /// Calls onLicUpdateTimer(Object) every 10 seconds. onLicUpdateTimer() also checks whether
        /// this timer exists to decide whether to show the unlicensed notice.
        /// </summary>
        private TimerCallback m_fLicTimerFunction = null;

        // for the 30 secs. demo ...
        private System.Threading.Timer m_pDemoTimer = null;
        /// <summary>
        /// Counts m_iDemoSeconds down once per second. m_iSutDemoSecs is the starting value, taken
        /// from DemoSecs in sut.ini and capped at 3600.
        /// </summary>
        private TimerCallback m_fDemoTimerFunction = null;
        private int m_iSutDemoSecs = 30;

        // addresses from sut.ini: window switch notice (keys 51/52), local ip lookup (matrix event)
        private string m_sNotifyIp = "192.168.0.104";
        /// <summary>
        /// The first is the destination for the window switch notices of buttons 51 and 52 (UDP
        /// port 1234). The second is the address used to find the local interface in
        /// triggerMatrixEvent. sut.ini can replace both.
        /// </summary>
        private string m_sProbeIp = "8.8.8.8";

        /// <summary>
        /// Remaining demo seconds. Handlers run when LicOk is true or this is above zero, so a
        /// value of zero or less without a license blocks them.
        /// </summary>
        private int m_iDemoSeconds = 0;

        private bool m_bDemoActive = true;


        /// <summary>
        /// Resting display text that onDisplayTimer and onLicUpdateTimer re-send after temporary
        /// messages. CurrentCamera and the dark-mode path overwrite it.
        /// </summary>
        private string m_sLastDisplay = "!! WILLKOMMEN !!";
        /// <summary>
        /// Last text actually sent; send2sut drops any call whose text equals it.
        /// </summary>
        private string m_sLastSendDisplay = ""; // still here to avoid sending same information
        /// <summary>
        /// Name of the current camera last seen by onLicUpdateTimer; when the name changes, it
        /// re-sends m_sLastDisplay.
        /// </summary>
        private string m_sLastCamera = "";



        private bool m_bLicOk = false;

        /// <summary>
        /// Number-entry mode, toggled by button 30 and switched on by a double P press. When set,
        /// number-pad buttons build m_iEingabe instead of running their [Buttons] entry.
        /// </summary>
        public bool m_bNumBlock = false;
        /// <summary>
        /// Number being typed, at most three digits. ENTER uses it as a global camera number or one
        /// of the 988–999 codes; the PTZ and alarm code read it as a preset number or an alarm
        /// count.
        /// </summary>
        public int m_iEingabe = 0;

        /// <summary>
        /// m_bEingabe_mode marks that the "Eingabe:" prompt is shown. m_bEingabe_pos must be false
        /// for prPtzPos to move, and a home or preset move sets it true.
        /// </summary>
        public bool m_bEingabe_mode = false;
        public bool m_bEingabe_pos = false;

        /// <summary>
        /// Time of the last matching license check. Starting an hour back makes onLicUpdateTimer
        /// treat the controller as unlicensed until checkMac succeeds.
        /// </summary>
        public DateTime m_dtLastLicOk = DateTime.Now.AddMinutes(-60);

        /// <summary>
        /// Creates no ini, servers or timers; only the field initialisers run. With m_pSutServer
        /// null, send2sut transmits nothing for such an instance.
        /// </summary>
        public SutController()
        {
        }


        /// <summary>
        /// On failure it shows a blocking message box and returns false; the constructor stores the
        /// result in b_alclient_ok.
        /// </summary>
        private bool OpenAlarmCommandClient()
        {
            try
            {
                _alarmCommandClient = _alarmClientManager.GetAlarmClient(Configuration.Instance.ServerFQID.ServerId);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Exception in open alarmclient");
                return false;
            }
            return true;

        }

        /// <summary>
        /// Replaces the filter's condition and order arrays on every call, so repeated calls do not
        /// pile up conditions. It sets one condition built from fixed enum codes and one descending
        /// order.
        /// </summary>
        private void ConfigureFilter()
        {
            List<Condition> conditions = new List<Condition>();

            Condition tsCondition = new Condition();
            tsCondition.Operator = (Operator)4;
            tsCondition.Target = (Target)11;
            tsCondition.Value = "";
            conditions.Add(tsCondition);
            _filter.Conditions = conditions.ToArray();

            _orderBy.Order = Order.Descending;
            _orderBy.Target = (Target)4;
            _filter.Orders = new OrderBy[] { _orderBy };

        }




        //////////////////////////////////////// get alarm data ///////////////////////////////////////////////////////////////
        //
        // return number of found alarms

        private int GetAlarmData()
        {
            // Reads up to 99999 alarm lines through the filter and copies those with a State other
            // than 11 into new_alarms, returning their count. Any exception shows a message box
            // and yields -1, which callers treat like no alarms because they test for a count
            // above zero.
            try
            {
                _alarms = _alarmCommandClient.GetAlarmLines(0, 99999, _filter);



                new_alarms.Clear();
                foreach (AlarmLine item in _alarms)
                {
                    // 11 is the same state value the reset calls below write, so alarms closed
                    // from the keypad drop out of the next count.
                    if (item.State != 11) new_alarms.Add(item);
                }
                return new_alarms.Count();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Exception");
                return -1;
            }
        }

        ////////////////////////////////////// get/write lic ok /////////////////////////////////////////////////////////////

        public bool LicOk
        {
            get { return m_bLicOk; }
            set
            {
                // Only a real change acts. Going from licensed to unlicensed sets the demo counter
                // to 3600 and disposes the demo timer; going from unlicensed to licensed just
                // stores the flag.
                if (m_bLicOk != value)
                {
                    if (m_bLicOk)
                    {
                        m_iDemoSeconds = 3600;
                        if (m_pDemoTimer != null)
                        {
                            m_pDemoTimer.Dispose();
                            m_pDemoTimer = null;
                        }

                    }
                } // if (m_bLicOk != value)

                m_bLicOk = value;
            }
        } // LicOk ...


        // this shows the last lic exchange in the sut - used for lic handling
        public DateTime LastLicOk
        {
            get { return m_dtLastLicOk; }
            set
            {
                m_dtLastLicOk = value;
            }
        }



        //////////////////////////////////////////////////// get sut ip ///////////////////////////////////////////////////////////////

        public string m_sSutIp = "";
        /// <summary>
        /// Setting a different, non-empty address sends a license query to it at once. Setting the
        /// same value or an empty string does nothing more.
        /// </summary>
        public string SutIp
        {
            get { return m_sSutIp; }
            set
            {
                if (value != m_sSutIp)
                {
                    m_sSutIp = value;
                    if (m_sSutIp != "") check4License(m_sSutIp);
                } // if != 
            }
        } // SutIp ...


        /// <summary>
        /// Sends nothing when the address is empty or the license server has not been created yet.
        /// </summary>
        public void check4License(string SutIp)
        {

            if (SutIp != "" && m_pLicServer != null)
                m_pLicServer.send("(CF:?)", SutIp, m_iSutLicPort);
        }


        /////////////////////////////////////////////////// check mac address ... /////////////////////////////////////////

        public void checkMac(string sMac)
        {
            // Derives the expected license key from the MAC text and compares it with the
            // configured LicenseKey. On a match the last-OK time becomes now, otherwise an hour
            // ago, and onLicUpdateTimer re-evaluates at once.
            DALTEDOR.Global.global.Instance.MacAddress = sMac;

            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] byteHash;
            byte[] bytes;


            // Value to be Hashed
            bytes = System.Text.Encoding.Default.GetBytes(sMac);

            // Compute Hash
            byteHash = md5.ComputeHash(bytes);


            // BitConverter gives upper-case hex pairs joined by dashes; removing the dashes leaves
            // 32 hex digits.
            string sLicenseCalc = System.BitConverter.ToString(byteHash);
            sLicenseCalc = sLicenseCalc.Replace("-", "");

            string sLic16 = "";
            // Takes hex characters 1 to 16, skipping the first, and adds a dash after every
            // fourth. For digits starting 0123456789ABCDEF0, the characters taken are
            // 123456789ABCDEF0, giving 1234-5678-9ABC-DEF0- before the trailing dash is cut.
            for (int i = 1; i < 17; i++)
            {
                sLic16 += sLicenseCalc[i];
                if (i % 4 == 0) sLic16 += "-";

            }
            sLic16 = sLic16.Substring(0, sLic16.Length - 1);

            // Exact, case-sensitive string compare, so a key stored in lower case does not match.
            if (DALTEDOR.Global.global.Instance.LicenseKey == sLic16)
            {
                m_dtLastLicOk = DateTime.Now;
                onLicUpdateTimer();
            }
            else
            {
                m_dtLastLicOk = DateTime.Now.AddMinutes(-60);
                onLicUpdateTimer();
            }

        }

        /// <summary>
        /// License timer callback, every 10 s. It re-evaluates the license age, then asks the
        /// device for a new license answer if the device address is known.
        /// </summary>
        public void onLicUpdateTimer(Object stateInfo)
        {
            onLicUpdateTimer();

            if (SutIp != "")
                m_pLicServer.send("(CF:?)", SutIp, m_iSutLicPort);
        }


        ////////////////////////////////////////// sut rx timer //////////////////////////////////
        //
        // restarts the listener after a receive timeout

        public void onSUT_RX_Timer(Object stateInfo)
        {
            if (m_bShutdown) return;

            if (m_bSUT_RX_Timeout_aktiv) return;

            // The counter only advances once something has set it above zero. Starting from 1 it
            // exceeds 10 on the tenth tick, flags the listener closed, and drops back to 1 so the
            // next warning comes ten ticks later.
            if (m_iSUT_RX_Timer > 0)
            {
                m_iSUT_RX_Timer++;
                if (m_iSUT_RX_Timer > m_iSUT_RX_Timeout)
                {
                    DALTEDOR.Global.global.Instance.m_bListeneriszu = true;
                    DALTEDOR.Global.global.Instance.addToErrorLog("SUT UDP RX Timeout !");

                    // this prevents double warnings ...
                    m_iSUT_RX_Timer = 1;
                }
            }

            // Restarts the listener whenever the global flag is set, whether by the count above or
            // elsewhere. The two-second pause between close and start runs on the timer thread.
            if (DALTEDOR.Global.global.Instance.m_bListeneriszu)
            {
                m_bSUT_RX_Timeout_aktiv = true;
                m_pSutServer.closeListener();
                System.Threading.Thread.Sleep(2000);
                m_pSutServer.startNetworkListener();

                DALTEDOR.Global.global.Instance.addToErrorLog("Start SUT RX Listener !");
                DALTEDOR.Global.global.Instance.m_bListeneriszu = false;
                m_bSUT_RX_Timeout_aktiv = false;
            }

            // A background-close request in the global state shuts the controller down from inside
            // this callback.
            if (DALTEDOR.Global.global.b_background_close) shutdown();

        }




        //////////////////////////////////////// managing 30secs demo //////////////////////////////////////////////////

        public void onDemoUpdateTimer(Object stateInfo)
        {

            // Runs once per second. It counts down, stops itself and shows the end text at zero,
            // and while unlicensed shows the remaining time every 10 seconds.
            if (m_iDemoSeconds > 0)
                m_iDemoSeconds--;

            if (!(m_iDemoSeconds > 0))
            {
                // timer abschalten ...
                m_pDemoTimer.Dispose();
                m_pDemoTimer = null;
                send2sut("! DEMO BEENDET !");
            }
            else if (!LicOk)
            {
                // continue demo - show always ...
                if (m_iDemoSeconds % 10 == 0)
                {
                    // Pads so the text fills all 16 positions. "DEMO MODE  " is 11 characters: 30
                    // gets two more spaces giving "DEMO MODE    30s", 120 gets one, and 1000 to
                    // 3600 get none.
                    string s = "DEMO MODE  ";
                    if (m_iDemoSeconds < 10) s += "   ";
                    else if (m_iDemoSeconds < 100) s += "  ";
                    else if (m_iDemoSeconds < 1000) s += " ";

                    // Shown for 1.5 s; onDisplayTimer then restores the resting text.
                    sendTemp2sut(s + Convert.ToString(m_iDemoSeconds) + "s", 1500);
                }

            }
        }

        /// <summary>
        /// A license check counts as current for 60 seconds, about six 10-second license ticks.
        /// Once it is older, the controller becomes unlicensed and the display says why.
        /// </summary>
        public void onLicUpdateTimer()
        {
            if (m_dtLastLicOk < DateTime.Now.AddSeconds(-60))
            {
                LicOk = false;

                // With no demo time left, the end text becomes the resting display, so later
                // restores keep showing it.
                if (!(m_iDemoSeconds > 0))
                {

                    // demo ended before ...
                    m_sLastDisplay = "! DEMO BEENDET !";
                    send2sut(m_sLastDisplay);
                }
                else
                {
                    // The unlicensed notice appears only while the license timer does not exist:
                    // before the constructor creates it, or after shutdown has disposed it.
                    if (m_pLicTimer == null)
                        send2sut("! UNLIZENSIERT !");
                }
            }
            else
            {
                // Licensed case: a changed camera name re-sends the resting display. With no
                // current camera, the first licensed evaluation briefly shows the unlock text.
                if (DALTEDOR.Global.global.Instance.m_pCurrentCamera != null)
                {
                    if (m_sLastCamera != DALTEDOR.Global.global.Instance.m_pCurrentCamera.Name.ToString())
                    {
                        m_sLastCamera = DALTEDOR.Global.global.Instance.m_pCurrentCamera.Name.ToString();
                        send2sut(m_sLastDisplay);
                    }
                }
                else
                {
                    if (!LicOk)
                        sendTemp2sut("!FREIGESCHALTET!", 1500);
                }

                // LicOk is set after the checks above so that the !LicOk test can detect the
                // transition. The demo timer is then stopped.
                LicOk = true;

                // stop demo ...
                if (m_pDemoTimer != null)
                {
                    m_pDemoTimer.Dispose();
                    m_pDemoTimer = null;
                }
            }
        }

        /// <summary>
        /// Reads each [SUT] setting from sut.ini, uses a default when a setting is missing or out
        /// of range, and writes the effective value back. It then creates the UDP server,
        /// translator and license server, starts the three timers, opens the alarm client and
        /// ensures the matrix event exists. Numeric keys go through Convert.ToInt32, Int32.Parse or
        /// long.Parse, so non-numeric text throws out of the constructor; only DemoSecs is parsed
        /// inside a try.
        /// </summary>
        public SutController(DALTEDORDefinition dalteDorDefinition)
        {
            this.dalteDorDefinition = dalteDorDefinition;

            // sUT ini file ...
            m_pIniSut = new IniFile("sut.ini");

            if (m_pIniSut.KeyExists("Licensekey", "SUT"))
                DALTEDOR.Global.global.Instance.LicenseKey = m_pIniSut.Read("Licensekey", "SUT");

            // only if ini...
            // MaxSpeed ...
            int iDefMaxSpeed = DALTEDOR.Global.global.Instance.DefinedMaxSpeed;

            int iMaxSpeed = iDefMaxSpeed;

            if (m_pIniSut.KeyExists("MaxSpeed", "SUT"))
                iMaxSpeed = Convert.ToInt32(m_pIniSut.Read("MaxSpeed", "SUT"));

            // Positive values are capped at the defined maximum: defined 100 with an ini value of
            // 150 gives 100. Zero or negative values pass through unchanged and are written back
            // as they are.
            if (iMaxSpeed > 0)
            {
                if (iMaxSpeed > iDefMaxSpeed) iMaxSpeed = iDefMaxSpeed;
            }

            DALTEDOR.Global.global.Instance.MaxSpeed = iMaxSpeed;
            m_pIniSut.Write("MaxSpeed", Convert.ToString(iMaxSpeed), "SUT");


            // TiltInverse

            bool bDefTiltInverse = DALTEDOR.Global.global.Instance.DefinedTiltInverse;

            // The value written when the key is missing is false.
            bool bTilt = false;

            if (m_pIniSut.KeyExists("TiltInverse", "SUT"))
                bTilt = Convert.ToBoolean(m_pIniSut.Read("TiltInverse", "SUT"));
            else
                m_pIniSut.Write("TiltInverse", bTilt.ToString(), "SUT");

            DALTEDOR.Global.global.Instance.m_bTiltInverse = bTilt;

            // Camera_Button_left

            int iDefCamera_left = DALTEDOR.Global.global.Instance.DefinedCamera_left;
            // The ini value, or the global default when the key is missing, is written back into
            // both the global default and the file.
            int iCamera_left = iDefCamera_left;
            if (m_pIniSut.KeyExists("Camera_Button_left", "SUT"))
                iCamera_left = Convert.ToInt32(m_pIniSut.Read("Camera_Button_left", "SUT"));

            iDefCamera_left = iCamera_left;
            DALTEDOR.Global.global.Instance.DefinedCamera_left = iCamera_left;
            m_pIniSut.Write("Camera_Button_left", Convert.ToString(iCamera_left), "SUT");

            // Camera_Button_right

            int iDefCamera_right = DALTEDOR.Global.global.Instance.DefinedCamera_right;
            int iCamera_right = iDefCamera_right;
            if (m_pIniSut.KeyExists("Camera_Button_right", "SUT"))
                iCamera_right = Convert.ToInt32(m_pIniSut.Read("Camera_Button_right", "SUT"));

            iDefCamera_right = iCamera_right;
            DALTEDOR.Global.global.Instance.DefinedCamera_right = iCamera_right;
            m_pIniSut.Write("Camera_Button_right", Convert.ToString(iCamera_right), "SUT");

            // NotifyIp, ProbeIp

            if (m_pIniSut.KeyExists("NotifyIp", "SUT"))
                m_sNotifyIp = m_pIniSut.Read("NotifyIp", "SUT");
            else
                m_pIniSut.Write("NotifyIp", m_sNotifyIp, "SUT");

            if (m_pIniSut.KeyExists("ProbeIp", "SUT"))
                m_sProbeIp = m_pIniSut.Read("ProbeIp", "SUT");
            else
                m_pIniSut.Write("ProbeIp", m_sProbeIp, "SUT");

            // This key is only read, never written back. When it is absent the global flag keeps
            // its prior value, and if that is false, buttons 28 and 29 fall through to showButton.
            if (m_pIniSut.KeyExists("Alarm_Reset_active", "SUT"))
                DALTEDOR.Global.global.bAlarm_Reset_Enabled
                    = Convert.ToBoolean(m_pIniSut.Read("Alarm_Reset_active", "SUT"));


            //############ Listening port
            int iListeningPort = 0;

            if (m_pIniSut != null)
            {
                if (m_pIniSut.KeyExists("ListeningPort", "SUT"))
                    iListeningPort = Int32.Parse(m_pIniSut.Read("ListeningPort", "SUT"));

                // A missing key or a value below 1 gives port 7000, which is then passed to
                // SutServer as its listening port.
                if (iListeningPort < 1) iListeningPort = 7000;

                m_pIniSut.Write("ListeningPort", Convert.ToString(iListeningPort), "SUT");
            }


            //############# Create SutServer (TX) ##############
            m_pSutServer = new SutServer(this, iListeningPort);


            //############ create SutTranslator #################
            m_pSutTranslator = new SutTranslator(this);


            // sut lic port ...
            if (m_pIniSut != null)
            {
                if (m_pIniSut.KeyExists("LicensePort", "SUT"))
                {
                    string s = m_pIniSut.Read("LicensePort", "SUT");
                    // Parsed as long and cast to int; any result below 1 falls back to 9000.
                    m_iSutLicPort = (int)long.Parse(m_pIniSut.Read("LicensePort", "SUT"));
                }

                if (m_iSutLicPort < 1) m_iSutLicPort = 9000;
                m_pIniSut.Write("LicensePort", Convert.ToString(m_iSutLicPort), "SUT");




                if (m_pIniSut.KeyExists("DemoSecs", "SUT"))
                {
                    string s = m_pIniSut.Read("DemoSecs", "SUT");
                    // Only the first four characters are parsed, so "12345" becomes 1234. Values
                    // over 3600 are capped, unparsable text gives 3600, and zero or negative
                    // values leave no demo time.
                    if (s.Length > 4) s = s.Substring(0, 4);
                    try
                    {
                        m_iSutDemoSecs = short.Parse(s);
                        if (m_iSutDemoSecs > 3600) m_iSutDemoSecs = 3600;
                    }
                    catch
                    {
                        m_iSutDemoSecs = 3600;
                    }
                }

                m_pIniSut.Write("DemoSecs", Convert.ToString(m_iSutDemoSecs), "SUT");

            } // if( m_pIniSut != null)

            m_pLicServer = new SutLicServer(this, m_iSutLicPort);

            // The first license evaluation runs 10 seconds after construction and then every 10
            // seconds.
            m_fLicTimerFunction = new TimerCallback(onLicUpdateTimer);

            // every 10 seconds
            m_pLicTimer = new System.Threading.Timer(m_fLicTimerFunction, new AutoResetEvent(false), 10000, 10000);


            ////////// demo timer /////////

            m_iDemoSeconds = m_iSutDemoSecs;

            m_fDemoTimerFunction = new TimerCallback(onDemoUpdateTimer);
            // The demo countdown starts one second after construction, so the keypad works during
            // the demo period before any license answer arrives.
            m_pDemoTimer = new System.Threading.Timer(m_fDemoTimerFunction, new AutoResetEvent(false), 1000, 1000);

            ///////// do SUT RX checking every second

            m_fSUT_RX_TimerFunction = new TimerCallback(onSUT_RX_Timer);

            // creates once a second 
            m_pSUT_RX_Timer = new System.Threading.Timer(m_fSUT_RX_TimerFunction, new AutoResetEvent(false), 1000, 1000);



            //################ Alarm Stuff ##################
            //

            b_alclient_ok = OpenAlarmCommandClient();



            // base event always create ... to use operators ...
            triggerMatrixEvent("check_only");



        } // constr. ...


        /// <summary>
        /// Runs shutdown on the finalizer thread, including its two-second sleep. The null checks
        /// on the timers let shutdown run again after an earlier explicit call.
        /// </summary>
        ~SutController()
        {
            shutdown();
        }

        /// <summary>
        /// The flag is set before the timers are disposed so handlers entered afterwards return
        /// early. The farewell is sent before the servers shut down because send2sut needs
        /// m_pSutServer.
        /// </summary>
        public void shutdown()
        {
            DALTEDOR.Global.global.Instance.m_sCurrentCamera = "";
            DALTEDOR.Global.global.Instance.m_pCurrentCamera = null;

            m_bShutdown = true;

            // shutdown listener handling

            if (m_pDemoTimer != null)
            {
                m_pDemoTimer.Dispose();
                m_pDemoTimer = null;
            }

            if (m_pLicTimer != null)
            {
                m_pLicTimer.Dispose();
                m_pLicTimer = null;
            }
            if (m_pSUT_RX_Timer != null)
            {
                m_pSUT_RX_Timer.Dispose();
                m_pSUT_RX_Timer = null;
            }

            if (m_pDisplayTimer != null)
            {
                m_pDisplayTimer.Dispose();
                m_pDisplayTimer = null;
            }
            if (m_pPosTimer != null)
            {
                m_pPosTimer.Dispose();
                m_pPosTimer = null;
            }


            /// display zurücksetzen
            m_sLastDisplay = "";
            // Shows the farewell for two seconds, then an empty text, which send2sut pads to 16
            // spaces to blank the display.
            send2sut("AUF WIEDERSEHEN!");
            Thread.Sleep(2000);
            send2sut("");


            if (m_pSutServer != null) m_pSutServer.shutdown();
            if (m_pLicServer != null) m_pLicServer.shutdown();
            m_pUdpNotifier.Close();



        } // shudown()



        //########################################################################

        ////////////////////////////// ueber presetposition anfahren //////////////////////////////////
        //
        // vorher in die Kachel wechseln ....


        public void prPtzPos()
        {
            // needed for responce - if no responce no reinit on the sut 

            if (m_bShutdown) return;

            // Same license-or-demo gate as the other handlers.
            if (!LicOk && !(m_iDemoSeconds > 0)) return;

            // Second P press within 500 ms. It cancels the pending home move and switches to
            // number entry with the prompt, so the next digits and P choose a preset.
            if (bWaitForPos)
            {
                m_bNumBlock = true;

                bWaitForPos = false;
                if (m_pPosTimer != null)
                {
                    m_pPosTimer.Dispose();
                    m_pPosTimer = null;
                }
                m_iEingabe = 0;
                send2sut("Eingabe:    ", true, false, true);
            }
            else
            {
                // First P press with nothing typed opens a 500 ms window. onPosTimer closes it and
                // calls back here with bForceHomePos set.
                if (m_iEingabe == 0 && !bForceHomePos)
                {
                    bWaitForPos = true;
                    m_pPosTimer = new System.Threading.Timer(_ =>
                       onPosTimer(), null,
                          500,
                    Timeout.Infinite);


                }
                else
                {
                    // Move path, reached with a typed number or from onPosTimer. Only a PTZ camera
                    // (m_mPtzList true for its object id) with m_bEingabe_pos false moves; every
                    // other case shows "Keine PTZ Kamera".
                    bForceHomePos = false;

                    bool bGotPos = false;
                    VideoOS.Platform.Item pCurrentCamera = DALTEDOR.Global.global.Instance.m_pCurrentCamera;

                    if (pCurrentCamera != null && !m_bEingabe_pos)
                    {

                        if (DALTEDOR.Global.global.Instance.m_mPtzList.ContainsKey(pCurrentCamera.FQID.ObjectId.ToString()))
                        {
                            if (DALTEDOR.Global.global.Instance.m_mPtzList[pCurrentCamera.FQID.ObjectId.ToString()])
                            {
                                // No typed number means the Home move command goes straight to the
                                // camera.
                                if (m_iEingabe == 0)
                                {
                                    sendTemp2sut(" HEIMATPOSITION", 1200, false, true);

                                    bGotPos = true;

                                    m_bEingabe_pos = true;



                                    // für Home position ! ////////////////////

                                    EnvironmentManager.Instance.SendMessage(
                                        new Message(MessageId.Control.PTZMoveCommand, "Home"),
                                     pCurrentCamera.FQID);

                                } // Home-Position
                                else
                                {
                                    // Presets are keyed as camera object id, underscore, number:
                                    // number 3 on object id X looks up "X_3". An unknown number
                                    // shows "Keine Pos.: 3".
                                    if (DALTEDOR.Global.global.Instance.m_mPtzPosList.ContainsKey(pCurrentCamera.FQID.ObjectId + "_" + m_iEingabe.ToString()))
                                    {
                                        Item pPreset = DALTEDOR.Global.global.Instance.m_mPtzPosList[pCurrentCamera.FQID.ObjectId + "_" + m_iEingabe.ToString()];

                                        Message message = new Message(MessageId.Control.TriggerCommand);
                                        EnvironmentManager.Instance.SendMessage(message, pPreset.FQID);

                                        bGotPos = true;

                                        m_bEingabe_pos = true;

                                        sendTemp2sut(pPreset.Name, 1000, false, true);
                                        m_iEingabe = 0;
                                    }
                                    else
                                    {
                                        sendTemp2sut("Keine Pos.: " + m_iEingabe.ToString(), 1000, false, true);
                                        m_iEingabe = 0;
                                        bGotPos = true;
                                    }



                                }

                            } // camera is ptz ?
                        } // ptz everywhere ?
                    } // current cam valid ?

                    if (!bGotPos) sendTemp2sut("Keine PTZ Kamera", 500);

                    // Entry state is cleared after every move-path outcome.
                    m_bEingabe_mode = false;
                    m_iEingabe = 0;
                }
            }

        } // prPtzPos(...)




        /////////////////////// ueber PTZ-Zurueck ///////////////////////

        public void prPtz()
        {
            // Ending a move first restores the display that "<<< STEUERUNG >>" replaced. This
            // happens before the license gate, so it runs even when the checks below return.
            if (m_bPtz)
            {
                m_bPtz = false;
                // display timer !!!

                onDisplayTimer();
            }


            if (m_bShutdown) return;

            if (!LicOk && !(m_iDemoSeconds > 0)) return;

            try
            {
                VideoOS.Platform.Item pCurrentCamera = DALTEDOR.Global.global.Instance.m_pCurrentCamera;
                if (pCurrentCamera != null)
                {
                    if (DALTEDOR.Global.global.Instance.m_mPtzList.ContainsKey(pCurrentCamera.FQID.ObjectId.ToString()))
                    {
                        if (DALTEDOR.Global.global.Instance.m_mPtzList[pCurrentCamera.FQID.ObjectId.ToString()])
                        {
                            // Clearing m_pLastCamera makes the next move start re-seed it from the
                            // current camera.
                            m_pLastCamera = null;
                            try
                            {
                                // The stop command is marshalled to the UI thread. A
                                // ThreadAbortException is reset so the calling thread keeps
                                // running.
                                ClientControl.Instance.CallOnUiThread((Action)(() =>
                                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.PTZMoveStopCommand), pCurrentCamera.FQID)));
                            }
                            catch (ThreadAbortException te)
                            {
                                System.Diagnostics.Trace.WriteLine("SutController::prPTZ() ThreadAbortException" + te.ToString());
                                Thread.ResetAbort();
                                return;
                            }
                            catch (Exception ne)
                            {
                                Trace.WriteLine("SutController::prPTZ() Exception" + ne.ToString());
                                return;
                            }
                            finally
                            {
                            }
                        } // camera is ptz ? 
                    } // ptz everywhere? 
                } // currentcamera valid ?
            }
            catch (Exception e0)
            {
                Trace.WriteLine("SutController::prPTZ() " + e0);
            }

        } // prPtz()... Stop


        public void prPtz(PTZMoveStartCommandData2 data)
        {
            if (m_bShutdown) return;

            if (!LicOk && !(m_iDemoSeconds > 0)) return;

            bool bCamFound = false;
            VideoOS.Platform.Item pCurrentCamera = DALTEDOR.Global.global.Instance.m_pCurrentCamera;

            DALTEDOR.Global.global.Instance.addToLog("prPtz -> Akt. Kamera: " + DALTEDOR.Global.global.Instance.m_pCurrentCamera?.ToString()
                 + "->H - Speed:" + data.PanSpeed.ToString()
                 + " V - Speed:" + data.TiltSpeed.ToString()
                 );

            if (pCurrentCamera != null)
            {
                // The first move seeds m_pLastCamera. If the selection changed since the last move
                // and the previous camera is PTZ, that camera gets a stop before the new one
                // starts, so both do not keep moving.
                if (m_pLastCamera == null) m_pLastCamera = pCurrentCamera;
                if (m_pLastCamera != pCurrentCamera)
                {
                    // if camera was changed during usage ...
                    if (DALTEDOR.Global.global.Instance.m_mPtzList.ContainsKey(m_pLastCamera.FQID.ObjectId.ToString()))
                    {
                        if (DALTEDOR.Global.global.Instance.m_mPtzList[m_pLastCamera.FQID.ObjectId.ToString()])
                        {

                            try
                            {

                                DALTEDOR.Global.global.Instance.addToLog("prPtz -> Stopp Kamera: " + m_pLastCamera?.ToString());

                                ClientControl.Instance.CallOnUiThread((Action)(() =>
                                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.PTZMoveStopCommand), m_pLastCamera.FQID)));

                            }
                            catch (ThreadAbortException te)
                            {
                                DALTEDOR.Global.global.Instance.addToLog("SutController::prPTZ() ThreadAbortException" + te.ToString());
                                System.Diagnostics.Trace.WriteLine("SutController::prPTZ() ThreadAbortException" + te.ToString());
                                Thread.ResetAbort();
                                return;
                            }
                            catch (Exception ne)
                            {
                                DALTEDOR.Global.global.Instance.addToLog("SutController::prPTZ() Exception" + ne.ToString());
                                System.Diagnostics.Trace.WriteLine("SutController::prPTZ() Exception" + ne.ToString());
                                return;
                            }
                            finally
                            {
                            }
                        } // camera is ptz ? 
                    } // ptz everywhere? 

                } // if ( m_pLastCamera != m_pCurrentCamera ...

                if (DALTEDOR.Global.global.Instance.m_mPtzList.ContainsKey(pCurrentCamera.FQID.ObjectId.ToString()))
                {
                    if (DALTEDOR.Global.global.Instance.m_mPtzList[pCurrentCamera.FQID.ObjectId.ToString()])
                    {

                        /// /only  if current camera is ptz ...

                        bCamFound = true;
                        // m_bPtz lets the stop overload restore the display afterwards. The forced
                        // send gets past a pending temporary message.
                        m_bPtz = true;

                        send2sut("<<< STEUERUNG >>", false, false, true);
                        m_pLastCamera = pCurrentCamera;


                        DALTEDOR.Global.global.Instance.addToLog("prPtz Data -> Akt. Kamera: " + pCurrentCamera?.ToString());

                        try
                        {
                            // The pan and tilt speeds in data go unchanged to the camera as a
                            // start-move command.
                            ClientControl.Instance.CallOnUiThread((Action)(() =>
                                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.PTZMoveStartCommand, data), pCurrentCamera.FQID)));

                        }
                        catch (ThreadAbortException te)
                        {
                            DALTEDOR.Global.global.Instance.addToLog("SutController::prPTZ() ThreadAbortException" + te.ToString());
                            System.Diagnostics.Trace.WriteLine("SutController::prPTZ() ThreadAbortException" + te.ToString());
                            Thread.ResetAbort();
                            return;
                        }
                        catch (Exception ne)
                        {
                            DALTEDOR.Global.global.Instance.addToLog("SutController::prPTZ() Exception" + ne.ToString());
                            System.Diagnostics.Trace.WriteLine("SutController::prPTZ() Exception" + ne.ToString());
                            return;
                        }
                        finally
                        {
                        }
                    } // camera is ptz ? currentcamera
                } // ptz everywhere? 
            } // currentcamera != null

            // A missing or non-PTZ current camera is reported on the display and in the log.
            if (!bCamFound) 
            { 
                sendTemp2sut("Keine PTZ Kamera", 500);
                DALTEDOR.Global.global.Instance.addToLog("Keine PTZ Kamera");
            }

        } // prPtz()... Move


        /// <summary>
        /// Shows the given camera's name as the new resting display, and "0" shows a dashed
        /// placeholder. Unknown ids change nothing, and dark mode suppresses the update.
        /// </summary>
        public void CurrentCamera(string sCurrentCamera)
        {
            if (m_bShutdown) return;

            if (!LicOk && !(m_iDemoSeconds > 0)) return;


            ////////////////////////////////  show name ////////////////////////////////

            //site section 
            if (DALTEDOR.Global.global.Instance.bDark) return;

            if (sCurrentCamera != "0")
            {
                if (DALTEDOR.Global.global.Instance.m_mCameraList.ContainsKey(sCurrentCamera))
                {
                    m_sLastDisplay = DALTEDOR.Global.global.Instance.m_mCameraList[sCurrentCamera].Name;

                    send2sut(m_sLastDisplay, false, false, true);
                }
            }
            else
            {
                m_sLastDisplay = "   -   -   -    ";
                send2sut(m_sLastDisplay);
            }
        }


        /// <summary>
        /// Maps a button number to an action. Numbers below 28, and 28 or 29 when alarm reset is
        /// disabled, go to showButton; 33 to 50 and anything above 54 do nothing.
        /// </summary>
        public void buttonPressed(int iButton)
        {
            // showCamera(0) selects the configured dark camera (iDark) or, without one, empties
            // the active view item.
            if (iButton == 32)       // x Mitte links
            {
                // select current camera again ... 
                showCamera(0);
            }
            else if (iButton == 31) // P rechts Mitte links
            {
                prPtzPos();
            }
            else if (iButton == 30) // Pfeil alt rechts
            {
                // Toggling number entry also discards any partly typed number.
                m_iEingabe = 0;
                m_bEingabe_mode = false;
                m_bNumBlock = !m_bNumBlock;

                if (m_bNumBlock) sendTemp2sut("Nummernanwahl", 2000);
                else sendTemp2sut("Direktanwahl", 2000);
            }

            // ################# ALARM QUITTIEREN ###################
            //
			else if ((iButton == 28 || iButton == 29)
                && DALTEDOR.Global.global.bAlarm_Reset_Enabled)
            {

                // The alarm list is queried again on each press, so the count is current.
                ConfigureFilter();
                int iAnzAl = GetAlarmData();

                if (iAnzAl > 0)
                {
                    // Without a typed number, 28 closes the first alarm in the descending list and
                    // 29 the last.
                    if (m_iEingabe == 0)
                    {
                        // reset 1 alarm ...
                        if (iButton == 28)
                            _alarmCommandClient.UpdateAlarm(new_alarms.First().Id, "Kais Super Reset", (byte)11, (byte)1, DateTime.UtcNow, "");
                        if (iButton == 29)
                            _alarmCommandClient.UpdateAlarm(new_alarms[iAnzAl - 1].Id, "Kais Super Reset", (byte)11, (byte)1, DateTime.UtcNow, "");
                        sendTemp2sut("Close alarm !", 2000);
                    }
                    else
                    {
                        // reset more alarms ...
                        if (m_iEingabe > iAnzAl) m_iEingabe = iAnzAl;

                        if (new_alarms.Any() )
                        {
                            if (iButton == 29)
                            {
                                // With a typed count, 29 closes from the end and 28 from the
                                // start, clamped to the number found. Example: 5 alarms, 2 typed,
                                // button 29 — i runs 4 then 3 and stops once i < 5 - 2.
                                for (int i = new_alarms.Count - 1; !(i < new_alarms.Count - m_iEingabe); i--)
                                    _alarmCommandClient.UpdateAlarm(new_alarms[i].Id, "Kais Super Reset", (byte)11, (byte)1, DateTime.UtcNow, "");
                            }
                            else
                            {
                                for (int i = 0; i < m_iEingabe; i++)
                                    _alarmCommandClient.UpdateAlarm(new_alarms[i].Id, "Kais Super Reset", (byte)11, (byte)1, DateTime.UtcNow, "");
                            }

                            sendTemp2sut("Close " + m_iEingabe.ToString() + " alarms !", 2000);
                        }

                    }

                }
                else
                    sendTemp2sut("No new alarm !", 2000);


                // The typed count is consumed whatever the outcome.
                m_iEingabe = 0;
            }
            else if (iButton < 30) // die normalen buttons
                showButton(iButton);

            else if (iButton == 51)
            {
                // After the switch, a fixed ASCII notice goes by UDP to the notify address on port
                // 1234. It is sent even when switchWindow returned early at its shutdown or
                // license checks.
                switchWindow(false);
                byte[] sendBytes = Encoding.ASCII.GetBytes("SUT50OK");
                m_pUdpNotifier.Send(sendBytes, sendBytes.Length, m_sNotifyIp, 1234);
            }

            else if (iButton == 52)
            {
                switchWindow(true);
                byte[] sendBytes = Encoding.ASCII.GetBytes("SUT50DEF");
                m_pUdpNotifier.Send(sendBytes, sendBytes.Length, m_sNotifyIp, 1234);
            }


            else if (iButton == 53)
                switchViewItem(false);
            else if (iButton == 54)
                switchViewItem(true);
        }

        /// <summary>
        /// Handles buttons below 30. In number-entry mode, number-pad buttons edit m_iEingabe or
        /// act on ENTER. All other presses look up the button's [Buttons] entry in sut.ini and run
        /// it as an event (E), a camera or maximize command (K), or a preset (P).
        /// </summary>
        public void showButton(int iButton)
        {
            if (m_bShutdown) return;

            if (!LicOk && !(m_iDemoSeconds > 0)) return;

            bool bZifferIstImNumblock = false;


            // getNumFromNumBlock returns 10 for ENTER, 11 for C, and otherwise the digit.
            if (m_bNumBlock && DALTEDOR.Global.global.Instance.isNumBlock(iButton))
            {

                if (DALTEDOR.Global.global.Instance.getNumFromNumBlock(iButton) == 10)
                {
                    // ENTER
                    String kommando = "";

                    // Codes 988 to 999 are commands, not camera numbers. 988 and 989 maximize or
                    // restore the selected view item, 991 and 992 close alarms, 993 to 997 send
                    // application control commands, 998 reloads configuration and 999 asks the
                    // application to close.
                    if (m_iEingabe == 988)
                    {
                        VideoOS.Platform.ClientControl.Instance.CallOnUiThread((Action)(() =>
                            VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                new VideoOS.Platform.Messaging.Message("SmartClient.ViewItemControlCommand")
                                { Data = "MaximizeSelectedViewItem" }))
                            );
                        m_bIsMaximized = true;
                        m_iEingabe = 0;
                        return;
                    }
                    else if (m_iEingabe == 989)
                    {
                        VideoOS.Platform.ClientControl.Instance.CallOnUiThread((Action)(() =>
                           VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                               new VideoOS.Platform.Messaging.Message("SmartClient.ViewItemControlCommand")
                               { Data = "RestoreSelectedViewItem" }))
                           );
                        m_bIsMaximized = false;
                        m_iEingabe = 0;
                        return;
                    }

                    // 991-992 manage alarm
                    else if (m_iEingabe == 992 || m_iEingabe == 991)
                    {
                        // Closes up to 100 of the listed alarms, from the start for 991 and from
                        // the end for 992; 150 found closes 100. When none are found the code is
                        // not consumed and falls through to the camera lookup below.
                        ConfigureFilter();
                        int iAnzAl = GetAlarmData();

                        if (iAnzAl > 0)
                        {
                            if (iAnzAl > 100) iAnzAl = 100;
                            if (new_alarms.Any())
                            {
                                if (m_iEingabe == 992)
                                {

                                    for (int i = new_alarms.Count - 1; !(i < new_alarms.Count - iAnzAl); i--)
                                        _alarmCommandClient.UpdateAlarm(new_alarms[i].Id, "Kais Super Reset", (byte)11, (byte)1, DateTime.UtcNow, "");
                                }
                                else
                                {
                                    for (int i = 0; i < iAnzAl; i++)
                                        _alarmCommandClient.UpdateAlarm(new_alarms[i].Id, "Kais Super Reset", (byte)11, (byte)1, DateTime.UtcNow, "");

                                }
                            }

                            m_iEingabe = 0;
                            return;
                        }
                    }
                    // 993-999 smart client stuff ...
                    else if (m_iEingabe == 993) kommando = "ShowSidePanel";
                    else if (m_iEingabe == 994) kommando = "HideSidePanel";
                    else if (m_iEingabe == 995) kommando = "EnterFullScreenMode";
                    else if (m_iEingabe == 996) kommando = "ExitFullScreenMode";

                    else if (m_iEingabe == 997) kommando = "ToggleFullScreenMode";

                    // ganz was anderes ... 
                    else if (m_iEingabe == 998)
                    {
                        kommando = "SmartClient.ReloadConfigurationCommand";
                        VideoOS.Platform.ClientControl.Instance.CallOnUiThread((Action)(() =>
                                VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                    new VideoOS.Platform.Messaging.Message("SmartClient.ReloadConfigurationCommand", kommando),
                                     null, null))
                                 );
                        m_iEingabe = 0;
                        return;
                    }
                    else if (m_iEingabe == 999)
                    {
                        VideoOS.Platform.ClientControl.Instance.CallOnUiThread((Action)(() =>
                            VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                new VideoOS.Platform.Messaging.Message("SmartClient.ApplicationControlCommand", "Close"), null, null))
                            );
                    }

                    if (kommando != "")
                    {
                        VideoOS.Platform.ClientControl.Instance.CallOnUiThread((Action)(() =>
                        VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                new VideoOS.Platform.Messaging.Message("SmartClient.ApplicationControlCommand", kommando), null, null))
                        );
                        m_iEingabe = 0;
                        return;
                    }
                    else
                    {
                        // Any other number is a global camera number; the flag routes it to
                        // showCamera(m_iEingabe, true) below.
                        m_bEingabe_mode = false;
                        bZifferIstImNumblock = true;
                    }
                }
                else // mit ENTER no eingabe
                {
                    // C clears the number and blanks the three-character field.
                    if (DALTEDOR.Global.global.Instance.getNumFromNumBlock(iButton) == 11)
                    {
                        // C
                        m_iEingabe = 0;
                        send2sut("   ", false, true);
                        return;

                    }

                    int iNum = DALTEDOR.Global.global.Instance.getNumFromNumBlock(iButton);

                    // At most three digits: after 123, a 4 starts a new number, 4. Otherwise
                    // digits append, so 1 then 2 gives 12, shown as " 12" in the short field.
                    if (m_iEingabe >= 100)
                    {
                        m_iEingabe = iNum;
                        send2sut("  " + m_iEingabe.ToString(), false, true, true);
                    }
                    else if (m_iEingabe > 0)
                    {
                        String sDisplay = "";
                        m_iEingabe = m_iEingabe * 10 + iNum;
                        if (m_iEingabe < 10)
                            sDisplay = "  ";
                        else if (m_iEingabe < 100)
                            sDisplay = " ";

                        sDisplay = sDisplay + m_iEingabe.ToString();
                        send2sut(sDisplay, false, true, true);


                    }
                    else
                    {
                        // The first digit opens the prompt if needed. A 0 typed first leaves
                        // m_iEingabe at 0, so leading zeros are dropped.
                        if (m_bEingabe_mode == false)
                        {
                            m_bEingabe_mode = true;
                            send2sut("Eingabe:    ", true, false, true);
                        }

                        m_iEingabe = iNum;
                        send2sut( m_iEingabe.ToString(), false, true,true);
                    }
                    // Every digit or C press ends here; only ENTER reaches the code below.
                    return;
                } // Chars .... 
            }

            if (iButton > 0)
            {
                if (!bZifferIstImNumblock)
                {
                    string sButtonType = "";

                    string sButtonId = "";

                    string sCameraId = "";

                    string sSutNumber = "";


                    // sut.ini is read again on every press, so [Buttons] edits take effect without
                    // a restart.
                    IniFile pIniSut = new IniFile("sut.ini");

                    if (pIniSut != null)
                    {
                        if (pIniSut.KeyExists(Convert.ToString(iButton), "Buttons"))
                            sButtonId = pIniSut.Read(Convert.ToString(iButton), "Buttons");
                        else
                            sendTemp2sut("# " + Convert.ToString(iButton) + " unbelegt !",800);
                    }




                    if (sButtonId != "") // button in sut bekannt am Server bekannt ?
                    {
                        // Entries split on '_' into type_id_number_camera, type_id_number or
                        // type_id. Any other part count leaves the type empty so nothing runs;
                        // "K_abc_5", for example, gives type K and id abc.
                        string[] aButtonId = sButtonId.Split('_');
                        if (aButtonId.Length == 4)
                        {
                            sButtonType = aButtonId[0];
                            sButtonId = aButtonId[1];
                            sSutNumber  = aButtonId[2];
                            sCameraId = aButtonId[3];
                        }
                        else if (aButtonId.Length == 3)
                        {
                            sButtonType = aButtonId[0];
                            sButtonId = aButtonId[1];
                            sSutNumber = aButtonId[2];
                        } else if (aButtonId.Length == 2)
                        {
                            sButtonType = aButtonId[0];
                            sButtonId = aButtonId[1];
                        } else
                        {
                            sButtonType = "";
                        }

                        
                    }

                    if (sButtonId != "")
                    {
                        // Event auslösen ...
                        if (sButtonType.ToUpper() == "E")
                        {
                            callEvent(sButtonId);
                        }
                        // Kamera wechseln ...
                        else if (sButtonType.ToUpper() == "K")
                        {

                            // MAX toggles between maximize and restore using m_bIsMaximized; MIN
                            // always restores.
                            if (sButtonId.ToUpper() == "MAX")
                            {
                                // show current maximized ...

                                if (m_bIsMaximized)
                                {
                                    VideoOS.Platform.ClientControl.Instance.CallOnUiThread((Action)(() =>
VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
        new VideoOS.Platform.Messaging.Message("SmartClient.ViewItemControlCommand")
        { Data = "RestoreSelectedViewItem" }))
 );

                                    m_bIsMaximized = false;
                                }
                                else
                                {
                                    VideoOS.Platform.ClientControl.Instance.CallOnUiThread((Action)(() =>
                                        VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                            new VideoOS.Platform.Messaging.Message("SmartClient.ViewItemControlCommand")
                                            { Data = "MaximizeSelectedViewItem" }))
                                        );
                                    m_bIsMaximized = true;
                                }


                            }
                            else if (sButtonId.ToUpper() == "MIN")
                            {
                                VideoOS.Platform.ClientControl.Instance.CallOnUiThread((Action)(() =>
                                    VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                        new VideoOS.Platform.Messaging.Message("SmartClient.ViewItemControlCommand")
                                        { Data = "RestoreSelectedViewItem" }))
                                    );
                                m_bIsMaximized = false;
                            }
                            else
                            {
                                // showCamera with globalId false reads the same [Buttons] key
                                // itself and takes its middle part. So only three-part entries
                                // select a camera this way.
                                showCamera(iButton, false, sButtonId);
                            }
                        }
                        // Verweise auf presets ...
                        else if (sButtonType.ToUpper() == "P")
                        {
                            // Triggers the preset, then puts the entry's fourth part (the camera
                            // id, empty for shorter entries) into the active view field and
                            // selects that field, as showCamera does.
                            if (DALTEDOR.Global.global.Instance.m_mPosList.ContainsKey(sButtonId))
                            {
                                {
                                    Item pPreset = DALTEDOR.Global.global.Instance.m_mPosList[sButtonId];
                                    Message message = new Message(MessageId.Control.TriggerCommand);
                                    EnvironmentManager.Instance.SendMessage(message, pPreset.FQID);


                                    int iViewField = 0; // aktiven View im Layout ermitteln
                                    List<Item> children = new List<Item>();
                                    if (DALTEDOR.Global.global.Instance.ActiveLayout != null)
                                    {
                                        children = DALTEDOR.Global.global.Instance.ActiveLayout.GetChildren();
                                    }
                                    else
                                    {
                                        DALTEDOR.Global.global.Instance.addToErrorLog("No valid layout, check server status!");
                                        return;
                                    }
                                    if (children.Count > 0)
                                        iViewField = children.FindIndex(f => f.FQID.ObjectId == DALTEDOR.Global.global.Instance.ActiveField.FQID.ObjectId);

                                    // FindIndex gives -1 when the active field is not in the
                                    // layout, and the first field is used then.
                                    if (iViewField < 0) iViewField = 0;

                                    ViewAndLayoutItem pViewAndLayout = null;

                                    var properties = new System.Collections.Generic.Dictionary<string, string>();

                                    pViewAndLayout = (ViewAndLayoutItem)DALTEDOR.Global.global.Instance.ActiveLayout;
                                    DALTEDOR.Global.global.Instance.addToLog("Layout: " + DALTEDOR.Global.global.Instance.ActiveLayout.Name);
                                    DALTEDOR.Global.global.Instance.bDark = false;
                                    properties.Add("CameraId", sCameraId);

                                    ClientControl.Instance.CallOnUiThread((Action)(() =>
                                                 pViewAndLayout.InsertBuiltinViewItem(iViewField, (ViewAndLayoutItem.CameraBuiltinId), properties)));

                                    {
                                        Message message2 = new Message("SmartClient.SetSelectedViewItemCommand", new SetSelectedViewItemData()
                                        {
                                            LayoutIndex = iViewField,
                                            MoveCommand = "Index"
                                        });

                                        if (message2 != null)
                                            ClientControl.Instance.CallOnUiThread((Action)(() =>
                                                VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                                            new Message("SmartClient.SetSelectedViewItemCommand", new SetSelectedViewItemData()
                                                            {
                                                                LayoutIndex = iViewField,
                                                                MoveCommand = "Index"
                                                            }))
                                             
                                            ));
                                    }



                                }
                            }
                            else
                            {
                                send2sut("No Pos. List !", false, true,true);
                            }


                        } // manupolation der PostionsLIste


                    } // sutbutton....
                } // ZifferIstImNumblock
                else
                {
                    // ENTER with an ordinary number selects that camera from the global list, then
                    // clears the entry.
                    showCamera(m_iEingabe, true);
                    m_iEingabe = 0;
                }
            }

        }// showButton ...

        /// <summary>
        /// Triggers the event with the given object id from m_mEventList and shows its name.
        /// Unknown ids show a notice and exceptions are only traced. The trigger is posted rather
        /// than sent.
        /// </summary>
        public void callEvent(string sObjectId)
        {
            try
            {
                if (DALTEDOR.Global.global.Instance.m_mEventList.ContainsKey(sObjectId))
                {
                    Message message = new Message(MessageId.Control.TriggerCommand);
                    EnvironmentManager.Instance.PostMessage(message,
                        DALTEDOR.Global.global.Instance.m_mEventList[sObjectId].FQID);

                    sendTemp2sut("! " + DALTEDOR.Global.global.Instance.m_mEventList[sObjectId].Name, 1500);
                }
                else
                {
                    sendTemp2sut("kein Event ...", 1500);
                }



            }
            catch (Exception ne)
            {
                System.Diagnostics.Trace.WriteLine("SutController::callEvent() Exception" + ne.ToString());
            }


        }


        /// <summary>
        /// Puts a camera into the active view item of the active layout and selects that item, or
        /// passes the choice to triggerMatrixEvent when matrix mode is on. iCamera is a [Buttons]
        /// number in sut.ini when globalId is false, or a global camera number when it is true. 0
        /// means the dark camera or an empty view item.
        /// </summary>
        public void showCamera(int iCamera, bool globalId = false, string sCameraObjectId = "")
        {
            if (m_bShutdown) return;

            int iViewField = 0; // aktiven View im Layout ermitteln
            List<Item> children = new List<Item>();

            // Without an active layout, nothing happens apart from an error log entry.
            if ( DALTEDOR.Global.global.Instance.ActiveLayout != null )
            {
                children = DALTEDOR.Global.global.Instance.ActiveLayout.GetChildren();
            }
            else
            {
                DALTEDOR.Global.global.Instance.addToErrorLog("No valid layout, check server status!");
                return;
            }

            if (children.Count > 0)
                iViewField = children.FindIndex(f => f.FQID.ObjectId == DALTEDOR.Global.global.Instance.ActiveField.FQID.ObjectId);

            for( int i = 0; i < children.Count; i++)
                DALTEDOR.Global.global.Instance.addToLog(i.ToString() + ". Kachel:" + children[i].FQID.ObjectId.ToString());


            if (iViewField < 0) iViewField = 0;

            ViewAndLayoutItem pViewAndLayout = null;

            var properties = new System.Collections.Generic.Dictionary<string, string>();

            pViewAndLayout = (ViewAndLayoutItem)DALTEDOR.Global.global.Instance.ActiveLayout;
            DALTEDOR.Global.global.Instance.addToLog("Layout: " + DALTEDOR.Global.global.Instance.ActiveLayout.Name);

            // no more dark modus ...
            DALTEDOR.Global.global.Instance.bDark = false;



            // dunkel ...

            if (iCamera == 0 && DALTEDOR.Global.global.Instance.iDark > 0)
            {
                // Dark mode: 0 with a configured dark camera becomes that global camera number,
                // and the dark text becomes the resting display.
                sendTemp2sut(" DUNKELSTEUERUNG",1200);
                m_sLastDisplay = " DUNKELSTEUERUNG";

                globalId = true;
                iCamera = DALTEDOR.Global.global.Instance.iDark;
                DALTEDOR.Global.global.Instance.bDark = true;
            }



            // Still below 1, meaning no dark camera: the view item is emptied, or in matrix mode
            // the matrix event is triggered with no camera. The view item is still selected
            // afterwards.
            if (iCamera < 1)
            {
                sendTemp2sut(" DUNKELSTEUERUNG", 1200);
                
                //Dunkel, immer leer
                try
                {
                    if (DALTEDOR.Global.global.Instance.MatrixActive)
                    {
                        triggerMatrixEvent("");
                    }
                    else
                    {
                        ClientControl.Instance.CallOnUiThread((Action)(() =>
                                    pViewAndLayout.InsertBuiltinViewItem(iViewField, (ViewAndLayoutItem.EmptyBuiltinId), properties))
                        );
                    }
                }
                catch (ThreadAbortException te)
                {
                    System.Diagnostics.Trace.WriteLine("SutController::showCamera()dark ThreadAbortException" + te.ToString());
                    Thread.ResetAbort();
                    return;
                }
                catch (Exception ne)
                {
                    System.Diagnostics.Trace.WriteLine("SutController::showCamera()dark Exception" + ne.ToString());
                    return;
                }
            }
            else
            {
                if (!globalId)
                { // items were saved by server items ( ini files ...)
                    // Nummer muss bekannt sein und in ini enthalten sein =========================

                    IniFile iniFile = new IniFile("sut.ini");


                    if (iniFile != null)
                    {
                        if (iniFile.KeyExists(Convert.ToString(iCamera), "Buttons"))
                        {
                            sCameraObjectId = iniFile.Read(Convert.ToString(iCamera), "Buttons");

                            // In number-entry mode the typed number is consumed whether or not the
                            // key exists.
                            if (m_bNumBlock)
                            {
                                m_iEingabe = 0;
                                m_bEingabe_mode = false;
                            }
                        }
                        else
                        {
                            sendTemp2sut("# " + Convert.ToString(iCamera) + " unbelegt !",1000);
                            if (m_bNumBlock)
                            {
                                m_iEingabe = 0;
                                m_bEingabe_mode = false;
                            }
                        }
                    }

                    if (sCameraObjectId != "")
                    {
                        string[] aCameraId = sCameraObjectId.Split('_');
                        // The entry must have exactly three '_' parts, and the middle one is the
                        // camera object id. Any other shape clears the id, so no camera is
                        // inserted.
                        if (aCameraId.Length == 3)
                            sCameraObjectId = aCameraId[1];
                        else
                            sCameraObjectId = "";

                    }
                }
                else // IDs and instruments are from items by position in the smartclient .. dynamicly
                {
                    // Nummer muß bekannt sein, aber nicht in ini enthalten sein =========================
                    // 1..99 beliebig gültig, Liste bei startUP erstellt ....

                    sCameraObjectId = "";
                    // Global numbers come from m_mGlobalCameraList. The stored id is then cut at
                    // its first '_' to drop the server part.
                    if (DALTEDOR.Global.global.Instance.m_mGlobalCameraList.ContainsKey(iCamera.ToString()))
                    {
                        sCameraObjectId = DALTEDOR.Global.global.Instance.m_mGlobalCameraList[iCamera.ToString()].FQID.ObjectId.ToString();
                    }
                    else
                    {
                        sendTemp2sut(Convert.ToString(iCamera) + " ungueltig!", 2000);
                    }

                    // ENTER ist gedrückt worden ..
                    // nach auswahl ... wieder zurück auf character eingabe ....
                    m_bEingabe_mode = false;


                    // remove server name ... because Item-ID is without server name ...

                    if (sCameraObjectId != "")
                    {
                        string[] aCameraId = sCameraObjectId.Split('_');
                        if (aCameraId.Length > 0)
                            sCameraObjectId = aCameraId[0];
                        else
                            sCameraObjectId = "";

                    }
                }


                //////

                DALTEDOR.Global.global.Instance.addToLog("Camera-Object Id:" + sCameraObjectId);
            }


            if (sCameraObjectId != "")
            {
                // Matrix mode sends the choice to the matrix event instead of changing the local
                // view.
                if (DALTEDOR.Global.global.Instance.MatrixActive)
                {
                    triggerMatrixEvent(sCameraObjectId);
                }
                else
                {
                    properties.Add("CameraId", sCameraObjectId);

                    try
                    {
                        DALTEDOR.Global.global.Instance.addToLog("-> View Id:" + pViewAndLayout.FQID.ToString());

                        // InsertBuiltinViewItem runs on the UI thread with CameraId set. An
                        // exception returns before the selection step.
                        ClientControl.Instance.CallOnUiThread((Action)(() =>
                                pViewAndLayout.InsertBuiltinViewItem(iViewField, (ViewAndLayoutItem.CameraBuiltinId), properties))
                        );
                    }
                    catch (ThreadAbortException te)
                    {
                        System.Diagnostics.Trace.WriteLine("SutController::showCamera() ThreadAbortException" + te.ToString());

                        Thread.ResetAbort();
                        return;
                    }
                    catch (Exception ne)
                    {
                        System.Diagnostics.Trace.WriteLine("SutController::showCamera() Exception" + ne.ToString());

                        return;
                    }
                    finally
                    {
                    }
                }
            } // valid id ....===================================

            // selektieren der  view field item ..

            try
            {
                // Selecting by LayoutIndex makes the filled field the active one.
                Message message2 = new Message("SmartClient.SetSelectedViewItemCommand", new SetSelectedViewItemData()
                {
                    LayoutIndex = iViewField,
                    MoveCommand = "Index"
                });

                if (message2 != null)
                {
                    DALTEDOR.Global.global.Instance.addToLog("-> Index:" + iViewField.ToString());


                    ClientControl.Instance.CallOnUiThread((Action)(() =>
                            EnvironmentManager.Instance.SendMessage(
                                        new Message("SmartClient.SetSelectedViewItemCommand", new SetSelectedViewItemData()
                                        {
                                            LayoutIndex = iViewField,
                                            MoveCommand = "Index"
                                        }))

                        ));
                }

            }
            catch (ThreadAbortException te)
            {
                Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + te.ToString());
                Thread.ResetAbort();

                return;
            }
            catch (Exception ne)
            {
                Trace.WriteLine("SutController::showCamera()select Exception" + ne.ToString());

                return;
            }
            finally
            {
            }
        }


        ////////////////////////////////////////////////////////// alarm matrix stuff ...////////////////////////////////////////////////////////

        public void triggerMatrixEvent(string sCameraObjectId)
        {
            // Finds or creates a user-defined event named "SUTmatrix" plus this host's IP text,
            // and triggers it with the chosen camera's FQID list as data. "check_only" only makes
            // sure the event exists, and an empty id triggers it with an empty list.
            string sMatrixEvent;

            List<FQID> liste = new List<FQID>();

            // das wäre die kamera die  funktionieren soll, -> als data an filter übergeben
            if (sCameraObjectId != "")
            {
                if (DALTEDOR.Global.global.Instance.m_mCameraList.ContainsKey(sCameraObjectId))
                    liste.Add(DALTEDOR.Global.global.Instance.m_mCameraList[sCameraObjectId].FQID);
            }

            // get local IP address
            if (DALTEDOR.Global.global.Instance.sIp == "")
            {
                // Connecting a UDP socket sends nothing but makes the OS pick the local address
                // that routes to the probe address. The result is cached in sIp, so this lookup
                // runs once.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    socket.Connect(m_sProbeIp, 65530);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    DALTEDOR.Global.global.Instance.sIp = endPoint.Address.ToString();
                    socket.Close();
                }

            }

            if (DALTEDOR.Global.global.Instance.sIp == "")
            {
                sendTemp2sut("! NO LOCAL IP !", 1500);
            }
            else
            {

                ///////////////// matrix handling////////////////



                sMatrixEvent = "SUTmatrix" + DALTEDOR.Global.global.Instance.sIp;

                ///// Event/instrument existiert ...?

                // wenn schon einmal aufgetaucht im system
                if (DALTEDOR.Global.global.Instance.fqidMatrixEvent == null)
                {
                    // Looks the event up by name among the known event FQIDs; the last match wins.
                    foreach (KeyValuePair<string, FQID> item in DALTEDOR.Global.global.Instance.m_mEventFQIDs)
                    {
                        if (item.Key == sMatrixEvent)
                        {
                            DALTEDOR.Global.global.Instance.fqidMatrixEvent = item.Value;
                        }
                    }
                }

                // wenn nicht : anlegen und neuladen der configuration ...
                if (DALTEDOR.Global.global.Instance.fqidMatrixEvent == null && !m_bEventCreated)
                {

                    // Creates the event through the management server. The loop polls the task
                    // every 100 ms and blocks this thread until its state is 0 or 1; state 0 marks
                    // creation as done so it is not repeated.
                    ManagementServer managementServer = new ManagementServer(EnvironmentManager.Instance.CurrentSite);
                    UserDefinedEventFolder eventFolder = managementServer.UserDefinedEventFolder;

                    ServerTask serverTask = eventFolder.AddUserDefinedEvent(sMatrixEvent);

                    while (serverTask.State != (StateEnum)1 && (uint)serverTask.State != 0)
                    {
                        System.Threading.Thread.Sleep(100);
                        serverTask.UpdateState();
                    }

                    if (serverTask.State == (StateEnum)0) m_bEventCreated = true;

                    // Looks the new event up by name. If found, its FQID is built as a trigger
                    // event and stored under the item's ToString() key, and the client
                    // configuration is reloaded either way.
                    var myitem = eventFolder.UserDefinedEvents.FirstOrDefault(x => x.Name == sMatrixEvent);


                    {
                        // not listed yet: found among the events after the configuration reload
                        FQID fqid = myitem == null ? null : new FQID(myitem.ServerId, System.Guid.Empty, System.Guid.Parse(myitem.Id), FolderType.No, Kind.TriggerEvent);

                        if (fqid != null)
                        {
                            DALTEDOR.Global.global.Instance.m_mEventFQIDs[myitem.ToString()] = fqid;
                            DALTEDOR.Global.global.Instance.fqidMatrixEvent = fqid;
                        }

                        ClientControl.Instance.CallOnUiThread((Action)(() =>
                               EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ReloadConfigurationCommand,
                                     "SmartClient.ReloadConfigurationCommand"), null, null))
                         );
                    }


                }

                // matrix only something happend at saftey events ...
                if (sCameraObjectId != "check_only")
                {
                    // Without a known event the display reports that none exists; otherwise the
                    // trigger is posted.
                    if (DALTEDOR.Global.global.Instance.fqidMatrixEvent != null)
                    {

                        Message message = new Message(MessageId.Control.TriggerCommand);
                        message.Data = liste;
                        EnvironmentManager.Instance.PostMessage(message, DALTEDOR.Global.global.Instance.fqidMatrixEvent);
                        sendTemp2sut("! MATRIX EVENT !", 1500);
                    }
                    else
                    {
                        sendTemp2sut("NO MATRIX EVENT!", 1500);
                    }
                }
            } // iP Adress ...


        }

        // Navigation

        public void switchViewItem(bool bForward)
        {
            // Moves the selection to the next or previous view item, wrapping around. With 4
            // items, forward from 3 goes to 0 and back from 0 goes to 3. An active field not in
            // the layout (-1) goes to 0 forward or to the last item backward.
            if (m_bShutdown) return;

            if (!LicOk && !(m_iDemoSeconds > 0)) return;

            if (DALTEDOR.Global.global.Instance.ActiveLayout != null)
            {
                List<Item> children = DALTEDOR.Global.global.Instance.ActiveLayout.GetChildren();

                int iViewField = children.FindIndex(f => f.FQID.ObjectId == DALTEDOR.Global.global.Instance.ActiveField.FQID.ObjectId);

                int iMaxField = (children.Count - 1);
                int iNext = 0;

                if (bForward)
                {
                    iNext = iViewField + 1;
                    if (iNext > iMaxField) iNext = 0;
                }
                else
                {
                    iNext = iViewField - 1;
                    if (iNext < 0)
                        iNext = iMaxField;
                }


                DALTEDOR.Global.global.Instance.addToLog("Kachelwechsel -> Layout Index:" + iNext.ToString());

                try
                {
                    ClientControl.Instance.CallOnUiThread((Action)(() =>
                               EnvironmentManager.Instance.SendMessage(
                                       new Message("SmartClient.SetSelectedViewItemCommand", new SetSelectedViewItemData()
                                       {
                                           LayoutIndex = iNext,
                                           MoveCommand = "Index"
                                       }))

                      ));

                }
                catch (ThreadAbortException te)
                {
                    System.Diagnostics.Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + te.ToString());
                    DALTEDOR.Global.global.Instance.addToLog("SutController::showCamera()select ThreadAbortException" + te.ToString());
                    Thread.ResetAbort();

                    return;
                }
                catch (Exception ne)
                {
                    System.Diagnostics.Trace.WriteLine("SutController::showCamera()select Exception" + ne.ToString());
                    DALTEDOR.Global.global.Instance.addToLog("SutController::showCamera()select Exception" + ne.ToString());

                    return;
                }

                // The direction text appears only after the command was queued without an
                // exception.
                if (bForward) sendTemp2sut("  Kachel > > > ", 900);
                else sendTemp2sut(" < < < Kachel  ", 900);

            } // if( aktivelayout != null
        }

        /// <summary>
        /// Finds the window whose layouts contain the active field and selects the next or previous
        /// window in the platform's window list, wrapping at both ends. It then selects that
        /// window's first view item.
        /// </summary>
        public void switchWindow(bool bForward)
        {
            if (m_bShutdown) return;

            if (!LicOk && !(m_iDemoSeconds > 0)) return;

            int iViewField = -1;

            List<Item> liste = VideoOS.Platform.Configuration.Instance.GetItemsByKind(Kind.Window);

            int iLayout = -1;

            for (int i = 0; i < liste.Count; i++)
            {
                Item item = liste[i]; // window item so far ...

                if (item.HasChildren != HasChildren.No) // children are layouts of the window 
                {
                    List<Item> layouts = item.GetChildren();

                    // layouts are folders of the window ....

                    foreach (Item layout in layouts)
                    {
                        List<Item> l = layout.GetChildren();

                        foreach (Item view in l)
                        {
                            if (DALTEDOR.Global.global.Instance.ActiveField != null)
                            {
                                if (view.FQID.ObjectId == DALTEDOR.Global.global.Instance.ActiveField.FQID.ObjectId)
                                {
                                    // richitg erkannt

                                    iViewField = l.FindIndex(f => f.FQID.ObjectId == DALTEDOR.Global.global.Instance.ActiveField.FQID.ObjectId);
                                    // iLayout holds the window's index in liste, not a layout
                                    // index; the last match wins.
                                    iLayout = i;
                                }

                            }
                        }
                    }

                }


            }


            if (iLayout > -1)
            {
                MultiWindowCommandData data;
                {


                    int iNext = 0;
                    if (bForward)
                    {
                        iNext = iLayout + 1;
                        // Wraps around: with 3 windows, forward from 2 gives 0 and back from 0
                        // gives 2.
                        if (iNext >= liste.Count) iNext = 0;
                    }
                    else
                    {
                        iNext = iLayout - 1;
                        if (iNext < 0)
                            iNext = liste.Count - 1;
                    }

                    data = new MultiWindowCommandData();
                    data.Screen = null;
                    data.Window = liste[iNext].FQID;
                    data.View = null;

                    Trace.WriteLine(liste);


                    foreach (var item in liste)
                    {
                        Trace.WriteLine(item.Name + item?.ToString() + " / " + item.FQID.ToString());


                    }
                    Trace.WriteLine(" now ");
                    Trace.WriteLine(" ALT: " + liste[iLayout].Name + liste[iLayout]?.ToString() + " / " + liste[iLayout].FQID.ToString());
                    Trace.WriteLine(" NEU: " + liste[iNext].Name + liste[iNext]?.ToString() + " / " + liste[iNext].FQID.ToString());



                    data.MultiWindowCommand = "SelectWindow";
                    data.PlaybackSupportedInFloatingWindow = true;

                }

                try
                {
                    ClientControl.Instance.CallOnUiThread((Action)(()
                          => VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                          new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", data), null, null))
                        );
                }
                catch (ThreadAbortException te)
                {
                    Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + te.ToString());

                    Thread.ResetAbort();

                    return;
                }
                catch (Exception ne)
                {
                    Trace.WriteLine("SutController::showCamera()select Exception" + ne.ToString());

                    return;
                }

                // erstes feld im layout via index ansprechen ...

                try
                {
                    // After the window switch, the first view item (index 0) is selected.
                    ClientControl.Instance.CallOnUiThread((Action)(() =>
                            VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                    new VideoOS.Platform.Messaging.Message("SmartClient.SetSelectedViewItemCommand", new VideoOS.Platform.Messaging.SetSelectedViewItemData()
                                    {
                                        LayoutIndex = 0,
                                        MoveCommand = "Index"
                                    }))

                    ));

                }
                catch (ThreadAbortException te)
                {
                    Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + te.ToString());
                    Thread.ResetAbort();

                    return;
                }
                catch (Exception ne)
                {
                    Trace.WriteLine("SutController::showCamera()select Exception" + ne.ToString());

                    return;
                }

            } //if( i > -1...

            // The direction text is shown even when no window containing the active field was
            // found.
            if (bForward) sendTemp2sut(" Fenster > > > ", 900);
            else sendTemp2sut(" < < < Fenster ", 900);
        } // switchWindow(BOOL)


        /// <summary>
        /// Shows a message for delay ms. Any pending display timer is replaced, the text is sent
        /// with the wait flag cleared, and the flag is then set so normal sends stay blocked until
        /// onDisplayTimer restores the display. Example: sendTemp2sut("Close alarm !", 2000) keeps
        /// that text for 2 s.
        /// </summary>
        public void sendTemp2sut(string sSutDisplay, int delay, bool bRight = false,bool force_tx=false)
        {
            if (m_pDisplayTimer != null)
            {
                m_pDisplayTimer.Dispose();
                m_pDisplayTimer = null;
            }

            m_pDisplayTimer = new System.Threading.Timer(_ =>
               onDisplayTimer(), null,
                  delay,
            Timeout.Infinite);

            bWaitForDisplay = false; // can send now ...

            send2sut(sSutDisplay, bRight,false,force_tx);

            // Set after sending so the temporary text itself is not blocked. Later calls that pass
            // force_tx or send_fast still get through.
            bWaitForDisplay = true; // must wait for timer !
        }


        /// <summary>
        /// Ends a temporary message; prPtz also calls it directly when a move stops. It clears dark
        /// mode and drops the timer, then either resets number entry and shows its prompt or
        /// re-sends the resting text.
        /// </summary>
        public void onDisplayTimer()
        {
            try
            {
                DALTEDOR.Global.global.Instance.bDark = false;

                if (m_pDisplayTimer != null)
                {
                    m_pDisplayTimer.Dispose();
                    m_pDisplayTimer = null;
                }

                bWaitForDisplay = false; // can send now ...
                if (m_bNumBlock)
                {
                    m_bEingabe_mode = true;
                    m_iEingabe = 0;
                    send2sut("Eingabe:    ", true, true);
                }
                else
                    send2sut(m_sLastDisplay);
            }
            catch (ThreadAbortException te0)
            {
                System.Diagnostics.Trace.WriteLine("SutController:onDisplayTimer " + te0.ToString());
                Thread.ResetAbort();
            }
        }


        /// <summary>
        /// Closes the P-press window and re-enters prPtzPos with bForceHomePos set, which leads to
        /// the home move.
        /// </summary>
        public void onPosTimer()
        {
            if (m_pPosTimer != null)
            {
                m_pPosTimer.Dispose();
                m_pPosTimer = null;
                bWaitForPos = false;
            }

            bForceHomePos = true;

            prPtzPos();
        }
        ///////////////////////////////////////// sut 3 digit display output functions ///////////////////////////////////////////

        public void send2sut(string sSutDisplay, bool bRight = false, bool schieb_3 = false, bool send_fast=false)
        {

            // Sut Timer gültig ?
            try
            {
                // Non-forced sends are dropped while a temporary message is showing. Nothing is
                // sent when the device address is the loopback address.
                if (bWaitForDisplay && !send_fast) return;

                if (SutIp == "127.0.0.1") return;

                // Texts are cut to the 16-character display width.
                if (sSutDisplay.Length > 16) sSutDisplay = sSutDisplay.Substring(0, 16);

                // Duplicate texts are dropped. The text is recorded before sending, so a failed
                // send is not retried with the same text.
                if (m_sLastSendDisplay == sSutDisplay)
                {
                    Trace.WriteLine("SEND2SUT: " + sSutDisplay + " -> Double, ignored!");
                    return;
                }
                else
                    m_sLastSendDisplay = sSutDisplay;

                Trace.WriteLine("SEND2SUT: " + sSutDisplay);

                // display vor dem senden löschen ...

                byte[] display = System.Text.Encoding.UTF8.GetBytes(sSutDisplay);
                int displaylaenge = display.Length;


                // The header is three bytes: address, clear and full shift. With schieb_3, texts
                // of 3 characters or fewer keep only the address, followed by two zero bytes.
                byte[] clear = new byte[3];

                if (!schieb_3)
                {
                    clear[0] = SutController.ADRESSE;
                    clear[1] = SutController.DISP_CLEAR;
                    clear[2] = SutController.SCHIEB_VOLL;
                }
                else if (sSutDisplay.Length > 3)
                {
                    clear[0] = SutController.ADRESSE;
                    clear[1] = SutController.DISP_CLEAR;
                    clear[2] = SutController.SCHIEB_VOLL;
                }
                else if (sSutDisplay.Length <= 3 & schieb_3)
                {
                    clear[0] = SutController.ADRESSE;
                }

                int clearlaenge = clear.Length;

                // Padding fills to 16 characters with spaces, or uses one space when bRight; with
                // schieb_3, the single byte after the text is SCHIEB_3. Padding counts characters
                // while the text is copied as UTF-8 bytes. Examples: "HELLO" gives 3 + 5 + 11 = 19
                // bytes, and "12" with schieb_3 gives 3 + 2 + 1 = 6.
                int auffuellen = 16 - sSutDisplay.Length;

                if (bRight) auffuellen = 1;

                byte[] space = new byte[auffuellen];

                for (int i = 0; i < auffuellen; i++)
                {
                    space[i] = System.Convert.ToByte(' ');
                }


                if (schieb_3)
                {
                    space[0] = SutController.SCHIEB_3;
                    auffuellen = 1;
                }

                int vollstaendigelaenge = clearlaenge + displaylaenge + auffuellen;
                byte[] vollstaendighex = new byte[vollstaendigelaenge];

                Array.Copy(clear, 0, vollstaendighex, 0, clearlaenge);
                Array.Copy(display, 0, vollstaendighex, clearlaenge, displaylaenge);
                Array.Copy(space, 0, vollstaendighex, clearlaenge + displaylaenge, auffuellen);


                // via UDP
                if ( m_pSutServer != null) m_pSutServer.send(vollstaendighex, vollstaendighex.Length, SutIp, m_iSutListenPort);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers never see an exception from
                // sending.
                DALTEDOR.Global.global.Instance.addToErrorLog("Exception: " + ex.ToString());
                System.Diagnostics.Trace.WriteLine("Exception: " + ex.ToString());
            }


        } // send2sut

    } // class SutController ...
}
