/*
 * Holds process-wide state for the plugin in one lazily created instance: lookup tables for
 * cameras, events, alarms and PTZ positions, alarm-viewer settings, the active window, layout and
 * field, and licence data. Creating the instance builds square grid layouts keyed "0x0" to
 * "10x10", whose names getSymLayout returns. init resolves the plugin folder and makes its logs
 * subfolder, and globalLog opens the two log files that addToLog and addToErrorLog write to;
 * shutdown, also run by the finalizer, closes them. Two alarm-viewer setters write their value
 * back through the assigned MibeToDefinition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using System.Windows;
using VideoOS.Platform.ConfigurationItems;

namespace MibeTo.Global
{
    public class global
    {
        #region Variablen
        public ConfigItem m_ciTempGroupItem = null;
        public ConfigItem m_ciGroupItemNew = null;

        private LogFile m_pLogFile = null;
        private LogFile m_pErrorLog = null;

        public string  m_sPluginPath = "";
        public bool bLsEnabled=true;
        /// <summary>
        /// Filled once by buildLayouts from the constructor; each "cxc" key maps to c*c cells of
        /// 100×100 units plus one trailing empty rectangle.
        /// </summary>
        public Dictionary<string, System.Drawing.Rectangle[]> m_dLayouts = new Dictionary<string, System.Drawing.Rectangle[]>();
        // key = career+positio,  Value=Camera  z.B S10  oder D15
        public Dictionary<string, string> m_View_Camera = new Dictionary<string, string>();


        public bool bFocus_Kachel = false;
        //Numblock Taste -> Bedeutung
        private Dictionary<int, int> m_mNumBlockTel = new System.Collections.Generic.Dictionary<int, int>() {
            {1,1},{2,2},{3,3},
            {9,4},{10,5},{11,6},
            { 17, 7 }, { 18, 8 }, { 19, 9 }, { 25, 10 }, { 26, 0 }, { 27, 11 } };

        /// <summary>
        /// Alternative key map: keys 1-3 give 7-9 and keys 17-19 give 1-3, the reverse row order of
        /// m_mNumBlockTel, and keys 25 and 27 give 11 and 10, the two codes swapped.
        /// </summary>
        private Dictionary<int, int> m_mNumBlockPC = new System.Collections.Generic.Dictionary<int, int>() {
            {1,7},{2,8},{3,9},
            {9,4},{10,5},{11,6},
            { 17, 1 }, { 18, 2 }, { 19, 3 }, { 25, 11 }, { 26, 0 }, { 27, 10 } };

        /// <summary>
        /// Holds whichever table getNumFromNumBlock last used; it starts as an empty map and is
        /// replaced on every call.
        /// </summary>
        private Dictionary<int, int> m_mNumBlock = new System.Collections.Generic.Dictionary<int, int>() ;

        /// <summary>
        /// Multiplier applied only when AlarmViewRect writes its geometry to the ini file; 1.0
        /// leaves the values unchanged.
        /// </summary>
        private double m_dScale = 1.0;
        /// <summary>
        /// Static, so the value set through MessageComm is shared for the whole process.
        /// </summary>
        private static MessageCommunication m_pMessageCommunication = null;
        #region public property

        public MessageCommunication MessageComm
        {
            get { return m_pMessageCommunication; }
            set { m_pMessageCommunication = value; }
        }

        // Nummerntasten [0-9] -> int zurückgeben
        public int getNumFromNumBlock(int iButton)
        {
            // The telephone-style table is selected on every call, so lookups always follow it:
            // button 9 gives 4, 26 gives 0, 25 gives 10, and any key not in the table, such as 4,
            // yields -1.
            m_mNumBlock = m_mNumBlockTel;

            if (m_mNumBlock.ContainsKey(iButton))
                return m_mNumBlock[iButton];
            else
                return -1;
        }

        /// <summary>
        /// True for every mapped key, including 25 and 27, which map to 10 and 11 rather than to a
        /// digit.
        /// </summary>
        public bool isNumBlock(int iButton)
        {
            if (getNumFromNumBlock(iButton) > -1)
                return true;
            else
                return false;
        }

        public string getStringFromNumBlockButton(int iButton)
        {
            string sValue = "";
            int iNum = getNumFromNumBlock(iButton);

            // 10 and 11 become the letters S and C; other results print as numbers, so an unmapped
            // button gives the string "-1".
            if (iNum == 10)
                sValue = "S";
            else if (iNum == 11)
                sValue = "C";
            else
                sValue = iNum.ToString();

            return sValue;
        }

        //Alarmviedwer: Umschalten auf 1 oder 4 bilder
        public static bool bSutEnabled = false;
        public static bool bIst_ein_SUT50 = false;

        public static bool bAlarm_Reset_Enabled = true;

        /// <summary>
        /// These alarm-viewer settings are static fields behind instance properties, so they keep
        /// one value for the process; they start at 4 views, 5 for both post and pre duration, and
        /// enabled and follows both true.
        /// </summary>
        private static int m_iAlarmViewViews = 4;
        private static int m_iAlarmViewPostDuration = 5;
        private static int m_iAlarmViewPreDuration = 5;
        private static bool m_bAlarmViewEnabled = true;
        private static bool m_bAlarmViewFollows = true;
        public static System.Drawing.Rectangle m_rectAlarmViewWin = default(System.Drawing.Rectangle);

        public int AlarmViewViews
        {
            get { return m_iAlarmViewViews; }
            set { m_iAlarmViewViews = value; }
        }

        //Alarmviedwer: Länge der Postaufnahme
        public int AlarmViewPostDuration
        {
            get { return m_iAlarmViewPostDuration; }
            set { m_iAlarmViewPostDuration = value; }
        }

        //Alarmviedwer: Länge der Preaufnahme
        public int AlarmViewPreDuration
        {
            get { return m_iAlarmViewPreDuration; }
            set { m_iAlarmViewPreDuration = value; }
        }

        //Alarmviewer nur mit Tastendruck
        public bool AlarmViewEnabled
        {
            get { return m_bAlarmViewEnabled; }
            set { m_bAlarmViewEnabled = value; }
        }
       
        
        //Alarmviewer ist nur hinten im background wenn nicht gesetzt
        public bool AlarmViewFollows
        {
            get { return m_bAlarmViewFollows; }
            set
            {
                m_bAlarmViewFollows = value;

                // The value is written to the ini file only once a MibeTo definition is
                // assigned; before that the change lasts only while the process runs.
                if (Instance.MibeTo != null)
                    Instance.MibeTo.writeDaltedorIniEntry("AlarmView", "Follows", value.ToString());
            }
        }

        //Alarmviewer Fenstergrösse und position
        public System.Drawing.Rectangle AlarmViewRect
        {
            get { return m_rectAlarmViewWin; }
            // Stores the unscaled rectangle, so the getter returns exactly what was set, while the
            // ini file receives the scaled values.
            set
            {
                m_rectAlarmViewWin = value;

                // Without a MibeTo definition, the new geometry stays in memory and is not
                // written to the ini file.
                if (Instance.MibeTo != null)
                {
                    // Each coordinate is multiplied by Scale and rounded to a whole number before
                    // formatting: with Scale 1.5, a rectangle at 10,20 sized 100×50 is written as
                    // "15,30,150,75".
                    Instance.MibeTo.writeDaltedorIniEntry("AlarmView", "Geometry",
                        string.Format("{0},{1},{2},{3}", Math.Round(value.X * m_dScale, 0),
                        Math.Round(value.Y * m_dScale, 0), Math.Round(value.Width * m_dScale, 0), Math.Round(value.Height * m_dScale, 0)));
                }
            }
        }

        // für DALTEDOR background Scaling wenn Hd Hex
        public double Scale
        {
            // Changing Scale does not rewrite a stored geometry; it affects only the next
            // assignment to AlarmViewRect.
            get { return m_dScale; }
            set { m_dScale = value; }
        }

        public static bool b_background_close = false;


        /// <summary>
        /// Public fields backing WVM and MibeTo, so they can be set without the properties; a
        /// non-null m_pMibeTo is what enables the ini writes in AlarmViewFollows and AlarmViewRect.
        /// </summary>
        public windowAndViewManager m_pWVM = null;
        public MibeToDefinition m_pMibeTo = null;

        public windowAndViewManager WVM
        {
            get { return m_pWVM; }
            set { m_pWVM = value; }
        }
        public MibeToDefinition MibeTo
        {
            get { return m_pMibeTo; }
            set { m_pMibeTo = value; }
        }
        /// <summary>
        /// This has the same effect as the MibeTo setter.
        /// </summary>
        public void setMibeTo(MibeToDefinition value)
        {
            m_pMibeTo = value;
        }

        //Aktuell Kamera letzte Postion
        public string m_sCurrentCamera = "";

        // Hashtable mit allen camera, name, item
        public Dictionary<string, VideoOS.Platform.Item> m_mCameraList = new System.Collections.Generic.Dictionary<string, VideoOS.Platform.Item>();

        // group mit allen Cameras insgesamt
        public Dictionary<string, VideoOS.Platform.Item> m_mGlobalCameraList = new System.Collections.Generic.Dictionary<string, VideoOS.Platform.Item>(); 

        // Hashtable mit allen event Nachrichten, name, item
        public Dictionary<string, VideoOS.Platform.Item> m_mEventList = new System.Collections.Generic.Dictionary<string, VideoOS.Platform.Item>();

        // Hashtable mit allen alarm Definitionen, name, item
        public Dictionary<string, VideoOS.Platform.Item> m_mAlertList = new System.Collections.Generic.Dictionary<string, VideoOS.Platform.Item>();

        // Hashtable mit allen alarm Definition configs, name, item
        public Dictionary<string, VideoOS.Platform.ConfigurationItems.AlarmDefinition> m_mAlertDefConfDict = new Dictionary<string, AlarmDefinition>();

        public Dictionary<string, int> m_mGlobalDragDropList = new System.Collections.Generic.Dictionary<string, int>();

        // current item , mindestens nachdem gclickt wurde...NICHT unbedingt mit fokus
        public VideoOS.Platform.Item m_pCurrentCamera = null;

        public Dictionary<string, bool> m_mPtzList = new System.Collections.Generic.Dictionary<string, bool>(); // hashtable mit PTZ x
        public Dictionary<string, int> m_mPtzPosMaxList = new System.Collections.Generic.Dictionary<string, int>(); // hashtable mit PTZ max
        public Dictionary<string, VideoOS.Platform.Item> m_mPtzPosList = new System.Collections.Generic.Dictionary<string, VideoOS.Platform.Item>(); // hashtable mit PTZ Pos
        public Dictionary<string, VideoOS.Platform.Item> m_mPosList = new System.Collections.Generic.Dictionary<string, VideoOS.Platform.Item>(); // hashtable mit PTZ Pos

        // TiltMax Eigenschaft der aktiven Kamera
        public int m_iDefMaxSpeed = 7;

        // Definierter Increment für PTZ-Steuerung
        public int MaxSpeed
        {
            // Kept separate from DefinedMaxSpeed: both start at 7, but setting one does not change
            // the other.
            get { return m_iMaxSpeed; }
            set { m_iMaxSpeed = value; }
        }

        private int m_iMaxSpeed = 7;
        public int DefinedMaxSpeed
        {
            get { return m_iDefMaxSpeed; }
            set { m_iDefMaxSpeed = value; }
        }

        // Eigenschaft der aktiven Kamera tilt-up tilt-down umkehrung
        public bool m_bTiltInverse = false;

        public bool DefinedTiltInverse
        {
            get { return m_bTiltInverse; }
            set { m_bTiltInverse = value; }
        }

        private int m_iDefinedCamera_left = 0;
        public int DefinedCamera_left
        {
            get { return m_iDefinedCamera_left; }
            set { m_iDefinedCamera_left = value; }
        }

        private int m_iDefinedCamera_right = 0;

        public int DefinedCamera_right
        {
            get { return m_iDefinedCamera_right; }
            set { m_iDefinedCamera_right = value; }
        }



        private String m_sLicenseKey = null;
        private string m_sMacAdress = null;

        public string LicenseKey
        {
            get { return m_sLicenseKey; }
            set { m_sLicenseKey = value; }
        }

        public string MacAddress
        {
            get { return m_sMacAdress; }
            set { m_sMacAdress = value; }
        }



        private VideoOS.Platform.Item m_pActiveWindow = null;
        public VideoOS.Platform.Item ActiveWindow
        {
            get { return m_pActiveWindow; }
            set { m_pActiveWindow = value; }
        }


        private VideoOS.Platform.Item m_ActiveLayout = null;
        public VideoOS.Platform.Item ActiveLayout
        {
            get { return m_ActiveLayout; }
            set { m_ActiveLayout = value; }
        }

        private VideoOS.Platform.Item m_ActiveField = null;
        public VideoOS.Platform.Item ActiveField
        {
            get { return m_ActiveField; }
            set { m_ActiveField = value; }
        }

        private int m_ActiveFieldIndex = 0;
        public int ActiveFieldIndex
        {
            get { return m_ActiveFieldIndex; }
            set { m_ActiveFieldIndex = value; }
        }
        #endregion
        #endregion

        #region Konstruktor/Destruktor

        private static global instance;
        /// <summary>
        /// Private, so the only instance comes from Instance; the layout tables exist before any
        /// caller receives the object.
        /// </summary>
        private global()
        {
            buildLayouts();
        }

        /// <summary>
        /// Closes the log files just as an explicit shutdown call would; because the static field
        /// keeps the instance reachable, it is not collected while the process runs.
        /// </summary>
        ~global()
        {
            shutdown();
        }


        /// <summary>
        /// Creates the instance on first access and returns the same object on every later access.
        /// </summary>
        public static global Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new global();
                }
                return instance;
            }
        }

        #endregion


        /// <summary>
        /// Sets m_sPluginPath to the folder holding this assembly and creates its logs subfolder if
        /// it is missing.
        /// </summary>
        public void init()
        {
            m_sPluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string path = m_sPluginPath + @"\" + "logs";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }


        /// <summary>
        /// Replaces both log objects with new ones using the same size and count limits; until this
        /// runs, addToLog and addToErrorLog drop every message.
        /// </summary>
        public void globalLog(int size, int count)
        {
            m_pErrorLog = new LogFile("sdcerrors.log", size, count);
            m_pLogFile = new LogFile("sdcglobal.log", size, count);
        }

        /// <summary>
        /// Each log is closed only if it was created, so calling this before globalLog does
        /// nothing; the fields keep their objects afterwards.
        /// </summary>
        public void shutdown()
        {
            if (m_pLogFile != null)
                m_pLogFile.shutdown();
            if (m_pErrorLog != null)
                m_pErrorLog.shutdown();
        }

        public void addToLog(string sMessage)
        {
            if (m_pLogFile != null)
                m_pLogFile.addToLog(sMessage);
        }

        public void addToErrorLog(string sMessage)
        {
            if (m_pErrorLog != null)
                m_pErrorLog.addToLog(sMessage);
        }

        // Wieviele Fenster aktive camera POSITION
        public string getSymLayout(int iMons)
        {
            // Picks the smallest square grid whose cell count covers iMons: 4 stays 2x2, 5 becomes
            // 3x3, 17 becomes 5x5. Zero, negative values and 1 give 1x1, and anything above 81,
            // even beyond 100, gives 10x10. The result matches the keys built by buildLayouts.
            string sLayout = "1x1";


            if (iMons > 81)
                sLayout = "10x10";
            else if (iMons > 64)
                sLayout = "9x9";
            else if (iMons > 49)
                sLayout = "8x8";
            else if (iMons > 36)
                sLayout = "7x7";
            else if (iMons > 25)
                sLayout = "6x6";
            else if (iMons > 16)
                sLayout = "5x5";
            else if (iMons > 9)
                sLayout = "4x4";
            else if (iMons > 4)
                sLayout = "3x3";
            else if (iMons > 1)
                sLayout = "2x2";

            return sLayout;
        }

        private void buildLayouts()
        {
            try
            {
                // Grids from 0x0 up to 10x10 are built, eleven entries in all.
                int iMax = 10;

                //1x1 ....10x10 erstellen
                for (int c = 0; c < (iMax + 1); c++)
                {
                    // One slot more than the grid needs; the loops fill only the first c*c, so the
                    // last entry stays an empty rectangle. For c = 2 the array has 5 entries:
                    // cells at (0,0), (100,0), (0,100) and (100,100), then the empty one.
                    System.Drawing.Rectangle[] layout = new System.Drawing.Rectangle[c * c + 1];

                    int count = 0;
                    for (int y = 0; y < c; y++)
                    {
                        for (int x = 0; x < c; x++)
                        {
                            // Cells are numbered row by row, left to right, on a fixed 100-unit
                            // grid, so a cell's index is y*c + x.
                            layout[count] = new System.Drawing.Rectangle(x * 100, y * 100, 100, 100);
                            count++;
                        }
                    }
                    // Add throws on a duplicate key; the constructor is the only caller, so each
                    // key is added once.
                    m_dLayouts.Add(c + "x" + c, layout);
                }
            }
            catch (Exception exc)
            {
                // A failure is only traced, so the instance is still created, possibly with fewer
                // layouts than the loop intended.
                Trace.WriteLine(exc.ToString());
            }
        }

        public static bool b_init_ok = false;
    }
}
