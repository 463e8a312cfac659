/*
 * Holds process-wide plugin state behind a lazily created singleton: the two logs, camera, event,
 * alarm and PTZ lookup tables, layout geometry, keypad mapping, and flags and properties exposed
 * as public members. init must run first to set m_sPluginPath, because the LogFile instances that
 * globalLog creates build their folder from it. Static flags such as b_background_close are
 * reachable without the instance, and the LogFile writer polls that flag to stop. shutdown stops
 * both log writers and also runs from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.Remoting.Channels;
using System.Net.Sockets;
using System.IO;
using VideoOS.Platform.Messaging;
using VideoOS.Platform;
using ConfigAPIClient;
using System.Reflection;

namespace DALTEDOR.Global
{
    public class global
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so Instance is the
        /// only way to get the object.
        /// </summary>
        private static global instance;

        public ConfigApiClient _configApiClient;

        public VideoOS.Platform.ConfigItem m_ciTempGroupItem = null;
        public VideoOS.Platform.ConfigItem m_ciGroupItemNew = null;
        public VideoOS.Platform.ConfigItem m_ciGroupItemNotify = null;

        UdpClient m_udpWatcher = new UdpClient();

        /// <summary>
        /// Stay null until globalLog runs, and until then addToLog and addToErrorLog drop their
        /// messages.
        /// </summary>
        LogFile m_pLogFile = null;
        LogFile m_pErrorLog = null;
        /// <summary>
        /// Static, so MessageComm reads and writes one value shared by every global instance.
        /// </summary>
        static MessageCommunication m_pMessageCommunication = null;

        /// <summary>
        /// Static flags reachable without Instance. This bAlarmViewEnabled is a different field
        /// from the static m_bAlarmViewEnabled behind AlarmViewEnabled, which starts true.
        /// </summary>
        static public bool bAlarmViewEnabled = false;
        static public bool bAlarmViewFollows = false;
        static public string sRectAlarmViewWin = "";
        static public bool bIst_ein_SUT50 = false;
        static public bool bSutEnabled = false;
        static public bool bAlarm_Reset_Enabled = true;

        public MessageCommunication MessageComm { 
            set { m_pMessageCommunication = value;}
            get { return m_pMessageCommunication;}
        }

        public Dictionary<string, Rectangle[]> m_dLayouts = new Dictionary<string, Rectangle[]>();
        /// <summary>
        /// Maps button codes to keypad values 0 to 11, and getNumFromNumBlock reads this table. For
        /// example, button 26 gives 0 and button 25 gives 10.
        /// </summary>
        private Dictionary<int, int> m_mNumBlockTel = new Dictionary<int, int>()
        {
            {1,1},{2,2},{3,3},
            {9,4},{10,5},{11,6},
            {17,7},{18,8},{19,9},
            {25,10},{26,0},{27,11}
        };
        /// <summary>
        /// Has the same keys as m_mNumBlockTel, with the 1-3 and 7-9 rows swapped and 10 and 11
        /// exchanged, so button 1 gives 7 here but 1 in the other table.
        /// </summary>
        private Dictionary<int, int> m_mNumBlockPC = new Dictionary<int, int>()
        {
            {1,7},{2,8},{3,9},
            {9,4},{10,5},{11,6},
            {17,1},{18,2},{19,3},
            {25,11},{26,0},{27,10}
        };
        /// <summary>
        /// Points at whichever table getNumFromNumBlock last selected; it is reassigned on each
        /// call, not filled.
        /// </summary>
        private Dictionary<int, int> m_mNumBlock = new Dictionary<int, int>();

        private double m_dScale = 1.0;

        public windowAndViewManager m_pWVM = null;
        public DALTEDORDefinition m_pDALTEDOR = null;
        public LsTcpServer m_pLS = null;

        public string m_sCurrentCamera = "";
        public Dictionary<string, Item> m_mCameraList = new Dictionary<string, Item>();
        public Dictionary<string, Item> m_mGlobalCameraList = new Dictionary<string, Item>();
        public Dictionary<string, FQID> m_mEventFQIDs = new Dictionary<string, FQID>();
        public Dictionary<string, Item> m_mEventList = new Dictionary<string, Item>();
        public Dictionary<string, VideoOS.ConfigurationAPI.ConfigurationItem> m_mConfigEventList = new Dictionary<string, VideoOS.ConfigurationAPI.ConfigurationItem>();
        public Dictionary<string, Item> m_mAlertList = new Dictionary<string, Item>();
        public Dictionary<string, VideoOS.Platform.ConfigurationItems.AlarmDefinition> m_mAlertDefConfDict = new Dictionary<string, VideoOS.Platform.ConfigurationItems.AlarmDefinition>();
        public Dictionary<string, int> m_mGlobalDragDropList = new Dictionary<string, int>();
        
        public Item m_pCurrentCamera = null;

        public Dictionary<string, bool> m_mPtzList = new Dictionary<string, bool>();
        public Dictionary<string, int> m_mPtzPosMaxList = new Dictionary<string, int>();
        public Dictionary<string, Item> m_mPtzPosList = new Dictionary<string, Item>();
        public Dictionary<string, Item> m_mPosList = new Dictionary<string, Item>();

        /// <summary>
        /// m_iDefMaxSpeed and m_iMaxSpeed both start at 7 but are separate values, exposed as
        /// DefinedMaxSpeed and MaxSpeed.
        /// </summary>
        public int m_iDefMaxSpeed = 7;
        private int m_iMaxSpeed = 7;
        public bool m_bTiltInverse = false;

        private int m_iDefinedCamera_left = 0;
        private int m_iDefinedCamera_right = 0;

        private string m_sLicenseKey = null;
        private string m_sMacAdress = null;

        private Item m_pActiveWindow = null;
        private Item m_ActiveLayout = null;
        private Item m_ActiveField = null;

        string m_sIp = "";

        /// <summary>
        /// Builds the square layout table once, when Instance first creates the object.
        /// </summary>
        private global()
        {
            buildLayouts();
        }

        static bool m_bAlarmViewEnabled = true;

        /// <summary>
        /// Static flag that every LogFile writer thread polls on each pass; setting it true makes
        /// each writer shut itself down.
        /// </summary>
        static public bool b_background_close = false;
        static public bool b_init_ok = false;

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

        /// <summary>
        /// Stops both log writers when the singleton is finalized.
        /// </summary>
        ~global()
        {
            shutdown();
        }

        public void init()
        {
            // The logs folder sits beside the plugin assembly, and LogFile later builds the same
            // path from m_sPluginPath.
            m_sPluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sLogPath = m_sPluginPath + "\\" + "logs";

            if (!Directory.Exists(sLogPath))
                Directory.CreateDirectory(sLogPath);
        }

        /// <summary>
        /// Both names already end in ".log", so LogFile keeps them as they are. size is the
        /// rotation limit in megabytes and count is the number of archives kept for each log.
        /// </summary>
        public void globalLog(int size, int count)
        {
            //DALTEDOR error log
            m_pErrorLog = new LogFile("sdcerrors.log", size, count);

            //DALTEDOR log
            m_pLogFile = new LogFile("sdcglobal.log", size, count);
        }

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


        public int getNumFromNumBlock(int iButton)
        {
            // Always selects the m_mNumBlockTel table before the lookup.
            m_mNumBlock = m_mNumBlockTel;

            // Unknown buttons give -1. isNumBlock turns that into false, while
            // getStringFromNumBlockButton passes it on as "-1".
            if (m_mNumBlock.ContainsKey(iButton))
                return m_mNumBlock[iButton];
            else
                return -1;
        }


        public bool AlarmViewEnabled
        {
            get { return m_bAlarmViewEnabled; }
            set { m_bAlarmViewEnabled = value; }
        }

        public double Scale
        {
            get { return m_dScale; }
            set { m_dScale = value; }
        }

        /// <summary>
        /// Picks the smallest square grid with at least iMons cells, named like the m_dLayouts
        /// keys: 5 gives "3x3", 16 gives "4x4" and 17 gives "5x5". Values of 1, 0 or below give
        /// "1x1", and anything above 81 gives "10x10".
        /// </summary>
        public string getSymLayout(int iMons)
        {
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

        /// <summary>
        /// WVM, DALTEDOR and LS wrap public fields, so writing through either the field or the
        /// property changes the same value.
        /// </summary>
        public windowAndViewManager WVM
        {
            get { return m_pWVM; }
            set { m_pWVM = value; }
        }

        public DALTEDORDefinition DALTEDOR
        {
            get { return m_pDALTEDOR; }
            set { m_pDALTEDOR = value; }
        }

        public LsTcpServer LS
        {
            get { return m_pLS; }
            set { m_pLS = value; }
        }
        /// <summary>
        /// Writes the same field as the DALTEDOR setter.
        /// </summary>
        public void setDALTEDOR(DALTEDORDefinition value)
        {
            m_pDALTEDOR = value;
        }

        /// <summary>
        /// Adds the keys "0x0" to "10x10". Each array has i*i+1 slots: the first i*i are filled row
        /// by row with 100-unit squares, and the last is left as an empty Rectangle.
        /// </summary>
        private void buildLayouts()
        {
            try
            {
                int iMaxMons = 10;
                for (int i = 0; i < iMaxMons + 1; i++)
                {
                    Rectangle[] rList = new Rectangle[i * i + 1];
                    int index = 0;
                    for (int y = 0; y < i; y++)
                    {
                        for (int x = 0; x < i; x++)
                        {
                            // For "2x2", indexes 0 to 3 get (0,0), (100,0), (0,100) and (100,100),
                            // each 100 wide and 100 high.
                            rList[index] = new Rectangle(x * 100, y * 100, 100, 100);
                            index++;
                        }
                    }
                    m_dLayouts.Add(i.ToString() + "x" + i.ToString(), rList);
                }

            }
            catch (Exception e)
            {
                // A failure leaves m_dLayouts with only the keys added so far and is written only
                // to Trace.
                Trace.WriteLine(e.ToString());
            }
        }

        public bool isNumBlock(int iButton)
        {
            if (getNumFromNumBlock(iButton) > -1)
                return true;
            else return false;
        }

        public string getStringFromNumBlockButton(int iButton)
        {
            string res = "";
            int ires = getNumFromNumBlock(iButton);
            // Values 10 and 11 become "S" and "C", so button 25 yields "S" and button 9 yields
            // "4".
            if (ires == 10) res = "S";
            else if (ires == 11) res = "C";
            else res = ires.ToString();
            return res;
        }

        public int DefinedMaxSpeed
        {
            get { return m_iDefMaxSpeed; }
            set { m_iDefMaxSpeed = value; }
        }

        public int MaxSpeed
        {
            get { return m_iMaxSpeed; }
            set { m_iMaxSpeed = value; }
        }

        /// <summary>
        /// Wraps the public m_bTiltInverse, so the field and the property always agree.
        /// </summary>
        public bool DefinedTiltInverse
        {
            get { return m_bTiltInverse; }
            set { m_bTiltInverse = value; }
        }

        public int DefinedCamera_left
        {
            get { return m_iDefinedCamera_left; }
            set { m_iDefinedCamera_left = value; }
        }

        public int DefinedCamera_right
        {
            get { return m_iDefinedCamera_right; }
            set { m_iDefinedCamera_right = value; }
        }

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

        public Item ActiveWindow
        {
            get { return m_pActiveWindow; }
            set { m_pActiveWindow = value; }
        }

        public Item ActiveLayout
        {
            get { return m_ActiveLayout; }
            set { m_ActiveLayout = value; }
        }

        public Item ActiveField
        {
            get { return m_ActiveField; }
            set { m_ActiveField = value; }
        }

        public string sIp
        {
            get { return m_sIp; }
            set { m_sIp = value; }
        }

        public bool m_bListeneriszu = false;

        public int iDark = 0;
        public string m_sDarkCamera = "leer";
        public bool bDark = false;

        public string m_sDarkTX = "";
        public bool bAlarmViewGeometrySet = false;

        public bool bLsEnabled = false;
        public bool bDragnDropEnabled = false;
        public bool bLsSetSelectedViewItem = true;

        private FQID m_fqidMatrixEvent = null;
        private string m_sMatrixEventObjectId = "";
        private bool m_bMatrixActive = false;

        public FQID fqidMatrixEvent
        {
            get { return m_fqidMatrixEvent;}
            set { m_fqidMatrixEvent = value; }
        }

        public string sMatrixEventObjectId
        {
            get { return m_sMatrixEventObjectId; }
            set { m_sMatrixEventObjectId = value; }
        }

        public bool MatrixActive
        {
            get { return m_bMatrixActive; }
            set { m_bMatrixActive = value; }
        }

        public Dictionary<string, string> m_View_Camera = new Dictionary<string, string>();

        public bool bStartMatrix = false;

        public string s_recherche_tx = "";

        public bool bFocus_Kachel = false;

        private int m_ActiveFieldIndex = 0;

        public int ActiveFieldIndex
        {
            get { return m_ActiveFieldIndex; }
            set { m_ActiveFieldIndex = value; }
        }
        /// <summary>
        /// Set by init to the plugin assembly's directory and empty until then; the LogFile
        /// constructor reads it.
        /// </summary>
        public string m_sPluginPath = "";
    }
}
