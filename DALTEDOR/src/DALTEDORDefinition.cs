/*
 * Serves as the plugin entry point the VideoOS platform loads, and keeps shared state in the
 * global instance that other classes read. startup reads daltedor.ini, writing any missing key
 * back with its default, opens the log and decides which optional parts run: logic server link,
 * drag and drop, SUT controller and alarm view. Init then connects the configuration API and
 * builds the event, camera, PTZ preset and camera-order tables from the server configuration,
 * cameras.ini and presets.ini. It also registers the message receivers and fills the plugin lists
 * that the overridden properties hand to the platform. The receivers keep the active window,
 * layout, field and current camera in global up to date, pass camera changes to the logic server
 * and SUT controller, and keep the three newest events and alarms. Close undoes Init's
 * registrations and lists, while shutdown, also reached from the finalizer, closes the ini and log
 * files and clears the init flag so startup can run again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Background;

using System.ServiceModel;

using System.Threading;

using System.Collections.ObjectModel;



using DALTEDOR.Admin;
using DALTEDOR.Client;
using DALTEDOR.Background;
using DALTEDOR.Global;

namespace DALTEDOR
{
    /// <summary>
    /// Plugin definition that registers the DALTEDOR plugins and the message handlers.
    /// </summary>
    public class DALTEDORDefinition : PluginDefinition
    {
        /// <summary>
        /// Fixed identifiers kept as static fields; their values must not change, because other
        /// code compares against these exact Guids.
        /// </summary>
        internal static Guid SDCalarmPluginId = new Guid("eb558fc4-5971-4a95-91d8-d9123e85659a");
        internal static Guid SDCalarmKind = new Guid("0d13d106-0960-4fbf-8d64-37841b25b7c5");

        /// <summary>
        /// Loaded once from the resources; Init uses it for both images of the item node, and other
        /// classes reach it through TreeNodeImage.
        /// </summary>
        private static System.Drawing.Image _treeNodeImage = DALTEDOR.Properties.Resources.DummyItem;

        /// <summary>
        /// Returned by the Icon property as the top-level tree image.
        /// </summary>
        private static System.Drawing.Image _topTreeNodeImage = DALTEDOR.Properties.Resources.Server;

        /// <summary>
        /// Returned by the Id property, so the environment recognises the plugin by this value.
        /// </summary>
        internal static Guid DALTEDORPluginId = new Guid("eee68526-9b5e-4941-b878-946394d3eecf");

        /// <summary>
        /// Kind of the single item node registered in Init; the same Guid is handed to
        /// DALTEDORItemManager.
        /// </summary>
        internal static Guid DALTEDORKind = new Guid("642f5459-a8ba-4356-941e-199e78573777");

        internal static Guid DALTEDORSidePanel = new Guid("c138cfb0-564b-41b4-a2b2-ceaf5d676e17");

        internal static Guid DALTEDORViewItemPlugin = new Guid("cc87d1aa-4d67-4b91-8179-0d72d2f4b8d0");

        internal static Guid DALTEDORSettingsPanel = new Guid("e16a845f-a8cd-4d8e-85b2-bd39f8497e19");

        internal static Guid DALTEDORBackgroundPlugin = new Guid("ad2abd0d-d522-42aa-80b5-bc945b69bcc2");

        /// <summary>
        /// Id associated with the WorkSpacePlugin.
        /// </summary>
        internal static Guid DALTEDORWorkSpacePluginId = new Guid("2387ca73-2dcb-4232-9772-09b88ef19ae4");
        internal static Guid DALTEDORWorkSpaceViewItemPluginId = new Guid("0cda931b-6e8d-4478-93e8-08865a87dcf2");
        /// <summary>
        /// Id associated with the TabPlugin.
        /// </summary>
        internal static Guid DALTEDORTabPluginId = new Guid("9f7bef93-3d84-4047-90a1-1ca7a54c23cd");

        /// <summary>
        /// Id associated with the ViewLayout.
        /// </summary>
        internal static Guid DALTEDORViewLayoutId = new Guid("d8e3a41a-bac4-4767-bef6-782a988ee02f");

        /// <summary>
        /// Id associated with the ToolbarPlugin.
        /// </summary>
        internal static Guid DALTEDORWorkSpaceToolbarPluginId = new Guid("b36d0b62-f9da-4f84-8142-b60eebdd6496");

        internal static Guid DALTEDORViewItemToolbarPluginId = new Guid("b935ec6d-e5a7-4a5c-a6d6-dc832c2de2a4");
        /// <summary>
        /// Id associated with the ToolsOptionDialogPlugin.
        /// </summary>
        internal static Guid DALTEDORToolsOptionDialogPluginId = new Guid("2a227685-953b-4e14-9304-5b6ae6f29806");

        /// <summary>
        /// Separate from _viewItemPlugin, which is the list ViewItemPlugins returns; this list is
        /// only emptied in shutdown.
        /// </summary>
        private System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemPlugin> _viewItemPlugins = new System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemPlugin>();
        /// <summary>
        /// Maps a name to the token of a registered communication filter; Close unregisters every
        /// non-null token and then empties the map.
        /// </summary>
        private Dictionary<string, object> m_dRegisteredCommunicationFilters = new Dictionary<string, object>();
        /// <summary>
        /// Init stores each receiver token under a fixed name; Dictionary.Add throws on a name that
        /// is already present, so Close must empty this map before Init runs again.
        /// </summary>
        private Dictionary<string, object> m_dRegisteredReceivers = new Dictionary<string, object>();

        private System.Collections.Generic.List<VideoOS.Platform.Background.BackgroundPlugin> _backgroundPlugins = new System.Collections.Generic.List<VideoOS.Platform.Background.BackgroundPlugin>();
        private System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemPlugin> _ViewItemPlugin = new System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemPlugin>();
        private System.Collections.ObjectModel.Collection<VideoOS.Platform.Client.SettingsPanelPlugin> _settingsPanelPlugins = new System.Collections.ObjectModel.Collection<VideoOS.Platform.Client.SettingsPanelPlugin>();

        /// <summary>
        /// Returned by ViewItemPlugins; Init fills it only in the Normal environment and Close
        /// empties it.
        /// </summary>
        private System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemPlugin> _viewItemPlugin = new System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemPlugin>();
        /// <summary>
        /// Init appends one node per call and Close clears the list, so Init/Close cycles do not
        /// pile up duplicate nodes.
        /// </summary>
        private System.Collections.Generic.List<VideoOS.Platform.Admin.ItemNode> _itemNodes = new System.Collections.Generic.List<VideoOS.Platform.Admin.ItemNode>();
        private System.Collections.Generic.List<VideoOS.Platform.Client.SidePanelPlugin> _sidePanelPlugins = new System.Collections.Generic.List<VideoOS.Platform.Client.SidePanelPlugin>();
        /// <summary>
        /// Stays empty here, so the plugin declares no message ids of its own.
        /// </summary>
        private System.Collections.Generic.List<string> _messageIdStrings = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Returned by SecurityActions; its setter discards any value, so the list stays empty.
        /// </summary>
        private System.Collections.Generic.List<VideoOS.Platform.Admin.SecurityAction> _securityActions = new System.Collections.Generic.List<VideoOS.Platform.Admin.SecurityAction>();
        private System.Collections.Generic.List<VideoOS.Platform.Client.WorkSpacePlugin> _workSpacePlugins = new System.Collections.Generic.List<VideoOS.Platform.Client.WorkSpacePlugin>();
        private System.Collections.Generic.List<VideoOS.Platform.Admin.TabPlugin> _tabPlugins = new System.Collections.Generic.List<VideoOS.Platform.Admin.TabPlugin>();

        private System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemToolbarPlugin> _viewItemToolbarPlugins = new System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemToolbarPlugin>();

        private System.Collections.Generic.List<VideoOS.Platform.Client.WorkSpaceToolbarPlugin> _workSpaceToolbarPlugins = new System.Collections.Generic.List<VideoOS.Platform.Client.WorkSpaceToolbarPlugin>();
        /// <summary>
        /// The list starts with one DALTEDORViewLayout, so the layout is offered from the moment the
        /// plugin loads.
        /// </summary>
        private System.Collections.Generic.List<VideoOS.Platform.Client.ViewLayout> _viewLayouts = new System.Collections.Generic.List<VideoOS.Platform.Client.ViewLayout>() { new DALTEDORViewLayout() };
        /// <summary>
        /// Never filled here, so no tools-options page is offered.
        /// </summary>
        private System.Collections.Generic.List<VideoOS.Platform.Admin.ToolsOptionsDialogPlugin> _toolsOptionsDialogPlugins = new System.Collections.Generic.List<VideoOS.Platform.Admin.ToolsOptionsDialogPlugin>();
        /// <summary>
        /// Replaced by a new HelpPage on each GenerateUserControl call.
        /// </summary>
        private UserControl _treeNodeInfoUserControl = null;
        /// <summary>
        /// Public so other classes can assign it; SelectedViewChangedHandler walks its children
        /// only while it is non-null.
        /// </summary>
        public ViewAndLayoutItem _viewAndLayoutItem = null;
        /// <summary>
        /// Created in Init only when the logic server is enabled and its port is above zero;
        /// otherwise it stays null, and callers check for null before using it.
        /// </summary>
        public LsTcpServer m_pLsTcpServer = null;
        /// <summary>
        /// Created in startup only when drag and drop is switched on, which in turn requires the
        /// logic server to be enabled.
        /// </summary>
        public DragAndDrop m_pDragAndDrop = null;
        /// <summary>
        /// Created in Init only when global.bSutEnabled is true after the SUT section has been
        /// read.
        /// </summary>
        public SutController m_pSutController = null;
        /// <summary>
        /// Three-slot histories where index 0 is the newest entry: each new item shifts slot 1 to 2
        /// and slot 0 to 1, drops the old slot 2 and then fills slot 0.
        /// </summary>
        private static String[] _AnalyticsEventObjectString = { "", "", "" };
        private static FQID[] _AnalyticsEventCameraFQID = new FQID[3];
        /// <summary>
        /// Plain-event history filled by NewEventIndicationMessageHandler as "&lt;event name&gt;
        /// &lt;source name&gt;".
        /// </summary>
        private static String[] _EventName = { "", "", "" };
        private static FQID[] _EventCameraFQID = new FQID[3];
        /// <summary>
        /// Alarm history filled by NewAlarmMessageHandler, with the source FQID kept at the same
        /// index in the paired array.
        /// </summary>
        private static String[] _AlarmObjectString = { "", "", "" };
        private static FQID[] _AlarmCameraFQID = new FQID[3];
        /// <summary>
        /// Opened in startup; Init, writeDaltedorIniEntry and readConfiguration's callers rely on
        /// it, and shutdown closes it.
        /// </summary>
        private IniFile m_pIniDaltedor = null;
        /// <summary>
        /// Stays null while logging is disabled, and addToLog then does nothing.
        /// </summary>
        private LogFile m_pLogFile = null;


        private System.Threading.Timer _reloadTimer;

        /// <summary>
        /// Filled by CheckChildren(Item, string) and keyed by folder path plus "^", so views in one
        /// folder share a key and only the last one is kept.
        /// </summary>
        private Dictionary<String, Item> m_mViewList = new Dictionary<String, Item>();
        private Dictionary<String, bool> m_mPtzList = new Dictionary<String, bool>();
        /// <summary>
        /// Receives every view found by CheckChildren(Item, string), including views whose path key
        /// collides in m_mViewList.
        /// </summary>
        private List<Item> m_mAllViewList = new List<Item>();

        private bool m_bShutdown = false;

        private System.Collections.Generic.List<FQID> _serversToLoad = new System.Collections.Generic.List<FQID>();
        private bool _firstTime = true;

        /// <summary>
        /// Finalizer that runs shutdown, so the ini and log files get closed even without an
        /// explicit call; the catch keeps exceptions from leaving the finalizer thread.
        /// </summary>
        ~DALTEDORDefinition()
        {
            try
            {
                shutdown();
            }
            catch(Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("~", ex); 
            }
        }

        /// <summary>
        /// Runs once per load cycle: the static global.b_init_ok flag makes later calls return at
        /// once until shutdown clears it. The order matters, because the ini file is opened before
        /// the log so the log size and count can come from it, and feature flags are read only
        /// after logging is up so their decisions get logged.
        /// </summary>
        public void startup()
        {
            // Also reached from Init, so whichever of the two runs first performs the setup.
            if (global.b_init_ok)
                return;


            // The definition is stored in the shared global instance before its init runs, so
            // global already has this reference when it initialises.
            global.Instance.DALTEDOR = this;
            global.Instance.init();


            //*******************
            //read Configuration
            //*******************

            bool bLogging = true;
            // Defaults used, and written back to the ini, when the Logging keys are missing: nine
            // files of 99 MB each.
            int iFileCount = 9;
            int iSizeInMB = 99;

            //LogFile
            m_pIniDaltedor = new IniFile("daltedor.ini");

            if (m_pIniDaltedor != null)
            {
                // A missing key is written back with its default value, so a fresh daltedor.ini gets
                // all entries on the first start.
                if (m_pIniDaltedor.KeyExists("Enabled", "Logging"))
                    bLogging = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled", "Logging"));
                else
                    m_pIniDaltedor.Write("Enabled", bLogging.ToString(), "Logging");

                // Convert.ToInt16 throws for non-numeric text or values above 32767, and startup
                // has no catch, so a bad SizeMB or FileCount stops startup before b_init_ok is
                // set.
                if (m_pIniDaltedor.KeyExists("SizeMB", "Logging"))
                    iSizeInMB = Convert.ToInt16(m_pIniDaltedor.Read("SizeMB", "Logging"));
                else
                    m_pIniDaltedor.Write("SizeMB", Convert.ToString(iSizeInMB), "Logging");

                if (m_pIniDaltedor.KeyExists("FileCount", "Logging"))
                    iFileCount = Convert.ToInt16(m_pIniDaltedor.Read("FileCount", "Logging"));
                else
                    m_pIniDaltedor.Write("FileCount", Convert.ToString(iFileCount), "Logging");
            }

            // The global log receives the same size and count as the plugin log, so both rotate
            // alike.
            if (bLogging)
            {
                m_pLogFile = new LogFile("sdcplugin.log", iSizeInMB, iFileCount);

                global.Instance.globalLog(iSizeInMB, iFileCount);


            }

            // These lines reach the file only while logging is enabled, since addToLog ignores
            // messages while m_pLogFile is null.
            addToLog("###########");
            addToLog("# STARTUP #");
            addToLog("###########");

            // With the defaults this logs "Logging enabled, max 9 Files with 99 MB".
            addToLog("Logging enabled, max " + iFileCount.ToString() + " Files with " + iSizeInMB.ToString() + " MB");



            // Stays 0 when the logic server is disabled, and in that case no port is written.
            int iLsPort = 0;

            // The AlarmView and LogicServer flags follow the same pattern: read when present,
            // otherwise written with the current global default. Convert.ToBoolean accepts only
            // "True" or "False" in any case.
            if (m_pIniDaltedor != null)
            {

                //AlarmView
                if (m_pIniDaltedor.KeyExists("Enabled", "AlarmView"))
                    global.Instance.AlarmViewEnabled = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled", "AlarmView"));
                else
                    m_pIniDaltedor.Write("Enabled", global.Instance.AlarmViewEnabled.ToString(), "AlarmView");
                //End AlarmView


                //********
                // LS
                //********

                if (m_pIniDaltedor.KeyExists("Enabled", "LogicServer"))
                    global.Instance.bLsEnabled = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled", "LogicServer"));
                else
                    m_pIniDaltedor.Write("Enabled", global.Instance.bLsEnabled.ToString(), "LogicServer");

                // Forced off first, so drag and drop is on only when the logic server is enabled
                // and DragnDrop reads true; the DragnDrop key is never created while the logic
                // server is off.
                global.Instance.bDragnDropEnabled = false;
                if (global.Instance.bLsEnabled)
                {
                    if (m_pIniDaltedor.KeyExists("DragnDrop", "LogicServer"))
                        global.Instance.bDragnDropEnabled = Convert.ToBoolean(m_pIniDaltedor.Read("DragnDrop", "LogicServer"));
                    else
                        m_pIniDaltedor.Write("DragnDrop", global.Instance.bDragnDropEnabled.ToString(), "LogicServer");
                }

                if (global.Instance.bDragnDropEnabled)
                {
                    addToLog("Drag & Drop enabled");
                    // DragAndDrop receives this definition, so it can call back into members such
                    // as send2Ls.
                    m_pDragAndDrop = new DragAndDrop(this);
                }
                else
                    addToLog("Drag&Drop disabled");

                if (global.Instance.bLsEnabled)
                {
                    // A configured ListeningPort is kept; a missing or invalid one is written as
                    // 22082, and Init reads that value back.
                    if (m_pIniDaltedor.KeyExists("ListeningPort", "LogicServer"))
                        Int32.TryParse(m_pIniDaltedor.Read("ListeningPort", "LogicServer"), out iLsPort);
                    // Example: a missing key, "abc" (TryParse fails and leaves 0), "0" or "-5" all
                    // end up as port 22082.
                    if (iLsPort < 1)
                        iLsPort = 22082;

                    // Written back on every start, so the file always holds the port that Init
                    // will read.
                    m_pIniDaltedor.Write("ListeningPort", Convert.ToString(iLsPort), "LogicServer");
                }


                // Only read, never created with a default; Int16.Parse throws on non-numeric text.
                // The number is matched against the position keys of m_mGlobalCameraList in Init.
                if (m_pIniDaltedor.KeyExists("Dark", "Matrix"))
                    global.Instance.iDark = Int16.Parse(m_pIniDaltedor.Read("Dark", "Matrix"));



            } //BIG IF
            // Set last, so a startup that throws keeps the flag false and the next Init tries
            // startup again.
            global.b_init_ok = true;
        } // startup

        /// <summary>
        /// Gives other classes the same image used for the item node.
        /// </summary>
        internal static System.Drawing.Image TreeNodeImage
        {
            get { return _treeNodeImage; }
        }

        /// <summary>
        /// Closes what startup opened. The STOPPED banner is written after the ini is closed but
        /// before the log is, because the log file must still be open to take those lines.
        /// </summary>
        public void shutdown()
        {
            try
            {
                _viewItemPlugins.Clear();

                if (m_pIniDaltedor != null)
                    m_pIniDaltedor.shutdown();


                addToLog("###########");
                addToLog("# STOPPED #");
                addToLog("###########");


                if (m_pLogFile != null)
                    m_pLogFile.shutdown();

                // Null-checked so shutdown still completes when the global instance is already
                // gone.
                if (global.Instance != null)
                    global.Instance.shutdown();

            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("shutdown", ex);
            }

            // Outside the try, so the flag is cleared even when a step above throws, and startup
            // will run again on the next Init.
            global.b_init_ok = false;
        }

        /// <summary>
        /// Rebuilds the alarm view window on every workspace change that carries data, but only
        /// while AlarmView is enabled; both nested conditions must hold.
        /// </summary>
        private object ShownWorkSpaceChangedIndication(VideoOS.Platform.Messaging.Message message, FQID destination, FQID sender)
        {
            if (global.Instance.AlarmViewEnabled)
            if (message.Data != null)
            {
                windowAndViewManager.Instance.buildAlarmViewWindow();
            }

            return null;
        }

        #region DG

        /// <summary>
        /// Receiver for SmartClient.SelectedViewChangedIndication. It writes sender, destination,
        /// message and message data to the trace output, each only when it is not null, and always
        /// returns null.
        /// </summary>
        private object SelectedViewChangedHandler(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID destination, VideoOS.Platform.FQID sender)
        {

            //Construct a list of view items (for example videos in a 3x3 layout)
            if (_viewAndLayoutItem != null)
                if (_viewAndLayoutItem.HasChildren != HasChildren.No)
                {
                    List<Item> items = _viewAndLayoutItem.GetChildren();
                    //Find the index of the list that correspond to the video item that was changed, e.g. 0, 1 ...
                    int cameraIndex = items.FindIndex(f => f.FQID.ObjectId == message.RelatedFQID.ObjectId);
                }

            if (sender != null)
                System.Diagnostics.Trace.WriteLine("sender: " + sender.ToString());
            if (destination != null)
                System.Diagnostics.Trace.WriteLine("destination: " + destination.ToString());
            if (message != null)
            {
                System.Diagnostics.Trace.WriteLine("message: " + message.ToString());
                if (message.Data != null)
                    System.Diagnostics.Trace.WriteLine("data: " + message.Data.ToString());
            }

            return null;
        }

        #endregion


        /// <summary>
        /// Called by the platform when the plugin loads. The configuration API client must be
        /// initialised before readConfiguration, which queries it, and the dark-camera lookup must
        /// follow readConfiguration because it needs m_mGlobalCameraList. Receivers are registered
        /// next and plugin lists filled last; Close reverses this order.
        /// </summary>
        public override void Init()
        {
            if (!global.b_init_ok)
                startup();

            // Bound to the master site's server id; readConfiguration uses this client for its
            // GetItem and GetChildItems calls.
            global.Instance._configApiClient = new ConfigAPIClient.ConfigApiClient();
            global.Instance._configApiClient.ServerId = EnvironmentManager.Instance.MasterSite.ServerId;
            global.Instance._configApiClient.Initialize();
            readConfiguration();


            //***************
            // Dunkelschaltung
            //****************
            if (global.Instance.iDark > 0)
            {
                // Example: with iDark = 3, the entry keyed "3" (cameras.ini position 3) sets
                // m_sDarkCamera to that camera's ObjectId string; if no key matches, m_sDarkCamera
                // keeps its earlier value.
                foreach (KeyValuePair<string, Item> tmpKeyValue in global.Instance.m_mGlobalCameraList)
                {
                    if (tmpKeyValue.Key == global.Instance.iDark.ToString())
                    {
                        global.Instance.m_sDarkCamera = tmpKeyValue.Value.FQID.ObjectId.ToString();
                    }
                }
            }

            // If no camera was found, m_sDarkCamera still holds the literal "leer" and iDark is
            // reset to 0, which turns the dark-camera step off.
            if (global.Instance.m_sDarkCamera == "leer")
                global.Instance.iDark = 0;


            // Cleared so the selected-view handlers act on messages again, since they return early
            // while this flag is true.
            global.b_background_close = false;
            // Communication for the master site is started before Get is called for the same
            // server id.
            VideoOS.Platform.Messaging.MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);

            // Fetched only when missing; Close sets it back to null, so each Init after a Close
            // fetches it again.
            if (global.Instance.MessageComm == null)
                global.Instance.MessageComm = VideoOS.Platform.Messaging.MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);

            // Each receiver token is stored under a fixed name so Close can unregister it; a
            // second Init without a Close in between throws here on the duplicate name.
            m_dRegisteredReceivers.Add("NewEventIndication", EnvironmentManager.Instance.RegisterReceiver(
                new MessageReceiver(NewEventIndicationMessageHandler),
                new MessageIdFilter("Server.NewEventIndication")));

            m_dRegisteredReceivers.Add("NewAlarmIndication", EnvironmentManager.Instance.RegisterReceiver(
                new MessageReceiver(NewAlarmMessageHandler),
                new MessageIdFilter("Server.NewAlarmIndication")));

            m_dRegisteredReceivers.Add("ConfigurationChangedIndication", EnvironmentManager.Instance.RegisterReceiver(
                new MessageReceiver(ConfigurationChangedIndicationMessageHandler),
                new MessageIdFilter("Server.ConfigurationChangedIndication")));


            // SelectedViewItemChangedHandler does the active-field and current-camera tracking for
            // this message.
            m_dRegisteredReceivers.Add("SelectedViewItemChangedIndication", EnvironmentManager.Instance.RegisterReceiver(new VideoOS.Platform.MessageReceiver(SelectedViewItemChangedHandler), new VideoOS.Platform.Messaging.MessageIdFilter("SmartClient.SelectedViewItemChangedIndication")));

            // This message goes to SelectedViewChangedHandler, which only traces;
            // SelectedViewChangedIndicationHandler is not registered here.
            m_dRegisteredReceivers.Add("SelectedViewChangedIndication", EnvironmentManager.Instance.RegisterReceiver(new VideoOS.Platform.MessageReceiver(SelectedViewChangedHandler), new VideoOS.Platform.Messaging.MessageIdFilter("SmartClient.SelectedViewChangedIndication")));

            m_dRegisteredReceivers.Add("ShownWorkSpaceChangedIndication", EnvironmentManager.Instance.RegisterReceiver(
              new MessageReceiver(ShownWorkSpaceChangedIndication),
            new MessageIdFilter(MessageId.SmartClient.ShownWorkSpaceChangedIndication)));



            // Emptied on every Init, so its contents never carry over from an earlier load.
            global.Instance.m_View_Camera.Clear();


            // Read back from the ini that startup normalised; the key is absent, and ls_port stays
            // 0, whenever the logic server was disabled at startup.
            int ls_port = 0;


            // bool.Parse accepts only "True" or "False" in any case and throws otherwise; a
            // missing key keeps the current global value.
            if (m_pIniDaltedor.KeyExists("SetSelectedViewItem", "LogicServer"))
                global.Instance.bLsSetSelectedViewItem = bool.Parse( m_pIniDaltedor.Read("SetSelectedViewItem", "LogicServer") );

            // Int32.Parse throws on text that is not a number; startup has already replaced
            // invalid values with 22082.
            if (m_pIniDaltedor.KeyExists("ListeningPort", "LogicServer"))
                ls_port = Int32.Parse(m_pIniDaltedor.Read("ListeningPort", "LogicServer"));

            // Both conditions are needed, so an enabled logic server without a port still counts
            // as disabled and leaves m_pLsTcpServer null.
            if (global.Instance.bLsEnabled && ls_port > 0)
            {
                addToLog("LogicServer on Port " + Convert.ToString(ls_port) + " enabled");

                // The server gets this definition and the port; Close shuts it down but keeps the
                // reference.
                m_pLsTcpServer = new LsTcpServer(this, ls_port);
            }
            else
                addToLog("LogicServer disabled");
            //End TCP-Connect

            if (m_pIniDaltedor != null)
            {
                // Read or created with the current global.bSutEnabled as default, as with the
                // other ini flags.
                if (m_pIniDaltedor.KeyExists("Enabled", "SUT"))
                    global.bSutEnabled = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled", "SUT"));
                else
                    m_pIniDaltedor.Write("Enabled", global.bSutEnabled.ToString(), "SUT");
            }

            if (global.bSutEnabled)
            {
                addToLog("SUT enabled");
                // The controller gets this definition; SelectedViewItemChangedHandler later passes
                // it the current camera id, or "0" when there is none.
                m_pSutController = new SutController(this);
            }
            else
                addToLog("SUT disabled");


            //**************************
            //  Register Tree Nodes
            //**************************
            _itemNodes.Add(
                new ItemNode(
                    DALTEDORKind,
                    System.Guid.Empty,
                    "DALTEDOR",
                    _treeNodeImage,
                    "SDCs",
                    _treeNodeImage,
                    VideoOS.Platform.Admin.Category.None,
                    true,
                    VideoOS.Platform.Admin.ItemsAllowed.Single,
                    new DALTEDOR.Admin.DALTEDORItemManager(DALTEDORKind),
                    null)
                );

            // Load...
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Normal)
            {
                // Only one of the SUT and LS side panels is added: SUT takes precedence, and the
                // logic server panel is used only when SUT is off.
                if (global.bSutEnabled)
                {
                    // With SUT on, LsSidePanelPlugin is not added even when the logic server is
                    // enabled.
                    _sidePanelPlugins.Add(new SutSidePanelPlugin());
                }
                else
                    if (global.Instance.bLsEnabled)
                {
                    _sidePanelPlugins.Add(new LsSidePanelPlugin());
                }
                // The remaining plugins are added only in the Normal environment; in any other
                // environment type only the item node is registered.
                _sidePanelPlugins.Add(new DALTEDORSidePanelPlugin());
                _viewItemPlugin.Add(new DALTEDORViewItemPlugin());
                _settingsPanelPlugins.Add(new DALTEDORSettingsPanelPlugin());

                _backgroundPlugins.Add(new DALTEDOR.Background.DALTEDORBackgroundPlugin());
                _viewItemToolbarPlugins.Add(new DALTEDORViewItemToolbarPlugin());
            }

            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClientOffline)
            {
            }

        } // void Init()


        /// <summary>
        /// The group comes first here, while IniFile.Write takes key, value, section. Example:
        /// ("LogicServer", "ListeningPort", "22083") stores ListeningPort=22083 in the LogicServer
        /// section. Returns false only while the ini is not open, that is, before startup.
        /// </summary>
        public bool writeDaltedorIniEntry(string sGroup, string sKeys, string sValue)
        {
            if (m_pIniDaltedor != null)
            {
                m_pIniDaltedor.Write(sKeys, sValue, sGroup);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the logic server is disabled, or when it is enabled but no server was
        /// created because the port was 0; only the second case is logged. True means the text was
        /// handed to send, not that it was delivered.
        /// </summary>
        public bool send2Ls(String msg)
        {
            if (!global.Instance.bLsEnabled)
                return false;

            if (m_pLsTcpServer != null)
            {
               m_pLsTcpServer.send(msg);
                return true;
            }
            else
                addToLog("LogicServer disabled");

            return false;
        }

        /// <summary>
        /// Rebuilds the lookup tables in global: trigger events, cameras, PTZ flags, camera order
        /// and PTZ positions. It writes cameras.ini and presets.ini only when their OK marker is
        /// missing. It always returns true; an exception is logged and shown, and the tables may
        /// then stay partly filled.
        /// </summary>
        public bool readConfiguration()
        {
            try
            {
                VideoOS.ConfigurationAPI.ConfigurationItem tmpConfigRoot = global.Instance._configApiClient.GetItem("/");


                //#######################
                //Read User Defined Events
                //#######################
                VideoOS.ConfigurationAPI.ConfigurationItem[] tmpConfigUserEvents = global.Instance._configApiClient.GetChildItems("/UserDefinedEventFolder");

                //initialize
                global.Instance.m_mEventList.Clear();
                // Event tables are cleared before the configuration event map is filled, and again
                // before the trigger events are collected.
                global.Instance.m_mEventFQIDs.Clear();
                // Keyed by the string form of the item's "Id" property; m_mConfigEventList is not
                // cleared, so entries are only overwritten. An item without an Id property makes
                // FirstOrDefault return null, and the ToString call then throws into the catch
                // below.
                foreach (VideoOS.ConfigurationAPI.ConfigurationItem cCfgEvent in tmpConfigUserEvents)
                    global.Instance.m_mConfigEventList[cCfgEvent.Properties.FirstOrDefault(p => p.Key == "Id").ToString()] = cCfgEvent;

                Dictionary<string, Item> tmpItemDictionary = new Dictionary<string, Item>();
                List<Item> tmpItemsAll = Configuration.Instance.GetItems();
                List<Item> tmpItemsUserDefined = Configuration.Instance.GetItems(ItemHierarchy.UserDefined);

                global.Instance.m_mEventList.Clear();
                global.Instance.m_mEventFQIDs.Clear();

                //alle Events
                List<Item> tmpEventAll = Configuration.Instance.GetItemsByKind(Kind.TriggerEvent);
                // CheckEventChildren descends each trigger event item and stores the non-folder
                // trigger events it finds.
                foreach (Item triggerEvent in tmpEventAll)
                    CheckEventChildren(triggerEvent);


                //*********
                //CameraName und PTZ?
                //**********
                global.Instance.m_mCameraList.Clear();
                // m_mCameraList was cleared just above, so CheckChildren fills it fresh, keyed by
                // camera ObjectId string; a camera reached twice overwrites its own entry.
                List<Item> tmpCameraAll = Configuration.Instance.GetItemsByKind(Kind.Camera);
                foreach (Item camera in tmpCameraAll)
                    CheckChildren(camera);


                //*************************************************
                //Used, if no Windows-Camera-Order.ini
                //*************************************************
                int iCount = 0;
                bool any;


                iCount = 0;
                any = false;


                foreach (KeyValuePair<string, Item> tmpKeyValue in global.Instance.m_mCameraList)
                {
                    any = false;
                    // KeyValuePair.ToString writes each entry as "[key, value]".
                    addToLog(tmpKeyValue.ToString());

                    foreach (KeyValuePair<string, string> tmpKeyItem in tmpKeyValue.Value.Properties)
                    {

                        // Any property whose name contains "PTZ", in any case, decides the PTZ
                        // flag, and only the value "yes", in any case, means true. The flag any
                        // makes sure a camera with several matching properties is counted once in
                        // iCount, while the dictionary entry is simply overwritten.
                        if (tmpKeyItem.Key.ToUpper().Contains("PTZ"))
                        {

                            if (tmpKeyItem.Value.ToLower() == "yes")
                            {
                                // Keyed like m_mCameraList by ObjectId string; any other value for
                                // a PTZ property stores false, and a later matching property
                                // overwrites an earlier one.
                                global.Instance.m_mPtzList[tmpKeyValue.Value.FQID.ObjectId.ToString()] = true;

                                if (!any)
                                {
                                    iCount++;
                                    any = true;
                                }
                            }
                            else
                                global.Instance.m_mPtzList[tmpKeyValue.Value.FQID.ObjectId.ToString()] = false;
                        }
                    }


                }

                // iCount counts cameras with at least one PTZ property set to "yes".
                addToLog("" + iCount.ToString() + " PTZ Cameras found");

                // iCount is reused here as the next position to write, starting at 1.
                iCount = 1;
                IniFile iniFileCam = new IniFile("cameras.ini");

                // The file is written only when the OK marker is missing, so once it exists the
                // order is never rewritten here, and cameras added later get no position unless
                // the file is edited.
                if (!iniFileCam.KeyExists("OK", "Cameras"))
                {
                    iniFileCam.Write("OK", "true", "Cameras");


                    foreach (KeyValuePair<string, Item> tmpKeyValue in global.Instance.m_mCameraList)
                    {

                        // Camera entries are numbered from 1 in the order of m_mCameraList, using
                        // the same "<ObjectId>_<Name>" format that the reading loop splits on '_'.
                        iniFileCam.Write(iCount.ToString(), tmpKeyValue.Key + "_" + tmpKeyValue.Value.Name, "Cameras");

                        // Example: three cameras give keys 1, 2 and 3 in m_mCameraList enumeration
                        // order.
                        iCount++;


                    }
                }//iniFileCam


                // Counts every camera found, whether or not it has a position in cameras.ini.
                addToLog("" + global.Instance.m_mCameraList.Count.ToString() + " Cameras found");


                string sCamera = "";

                //Create GlobalCameraList, so that Camera-Order in Dropdown is always the Order we want

                global.Instance.m_mGlobalCameraList.Clear();


                // Every number from 1 to 9999 is probed with KeyExists, so gaps are allowed.
                // Example: entries 1 and 3 produce keys "1" and "3" in m_mGlobalCameraList.
                for (int iPosition = 1; iPosition <= 9999; iPosition++)
                {

                    if (iniFileCam.KeyExists("" + iPosition.ToString(), "Cameras"))
                    {
                        // Only the text before the first '_' is used; Guid strings use hyphens,
                        // not underscores, so the id stays whole even when the camera name
                        // contains '_'.
                        string[] keysArray = iniFileCam.Read(iPosition.ToString(), "Cameras").Split('_');

                        // Split returns at least one element, so sCamera always takes this entry's
                        // id.
                        if (keysArray.Length > 0)
                            sCamera = keysArray[0];

                        // Linear search by ObjectId string; an id that matches no known camera
                        // adds nothing for that position.
                        foreach (KeyValuePair<string, Item> iter in global.Instance.m_mCameraList)
                        {
                            if (iter.Value.FQID.ObjectId.ToString() == sCamera)
                            {
                                // Position keys are unique within a run because the list was
                                // cleared above, but one camera listed at two positions appears
                                // twice.
                                global.Instance.m_mGlobalCameraList.Add(iPosition.ToString(), iter.Value);

                                //Post Position if no Ini File exists
                                //**************************************

                                //Position from dictionary m_mPosList: add to m_mPtzPosList
                                if (!global.Instance.m_mPtzPosList.ContainsKey( iter.Value.FQID.ObjectId.ToString() + "_1" ))
                                {
                                  // A camera without children gets no PTZ positions.
                                  List<Item> fldChildren = iter.Value.GetChildren();

                                  if (fldChildren == null || fldChildren.Count == 0)
                                  {

                                  }
                                  else
                                  {
                                    int ipos = 1;
                                        //PTZ camera
                                        foreach (Item child in fldChildren)
                                        {
                                            // Presets are numbered from 1 in GetChildren order; a
                                            // camera with children Home and Door gets "<id>_1" for
                                            // Home and "<id>_2" for Door.
                                            global.Instance.m_mPtzPosList.Add(iter.Value.FQID.ObjectId.ToString() + "_" + ipos.ToString(), child);

                                            // Second index keyed by the preset's own ObjectId, so
                                            // a preset can be looked up without knowing its
                                            // camera.
                                            global.Instance.m_mPosList.Add(child.FQID.ObjectId.ToString(), child);


                                            ipos++;
                                        }
                                    } //fldChildren == null

                                } //ContainsKey
                            }//Same ObjID
                        }//foreach m_mCameraList

                    }

                }


                //Region: Create Positions
                //**********************************************

                //*******************************
                //Evaluate Ini-File inside DALTEDOR
                //presets.ini from cameras.ini:
                //get Camera_ID, find Position in m_mPtzPosList, add to Header in presets.ini
                //
                IniFile iniFilePresets = new IniFile("presets.ini");
                // Written once, guarded by its own OK marker. Each position n gets a section
                // "Kamera<n>" whose keys count from 1 and whose values are "<preset name>_<camera
                // id>_<number>"; position 2 with presets Home and Door gives 1=Home_<id>_1 and
                // 2=Door_<id>_2.
                if (!iniFilePresets.KeyExists("OK", "Positions"))
                {
                    iniFilePresets.Write("OK", "true", "Positions");
                    for (int iPosition = 1; iPosition <= 9999; iPosition++)
                    {

                        // Walks cameras.ini again to get the camera id for every position.
                        if (iniFileCam.KeyExists("" + iPosition.ToString(), "Cameras"))
                        {
                            string sCameraId = "";
                            string[] keysArray = iniFileCam.Read(iPosition.ToString(), "Cameras").Split('_');
                            if (keysArray.Length > 0)
                                sCameraId = keysArray[0];

                            int iPreset = 1;
                            foreach (KeyValuePair<string, Item> tmpKeyValue in global.Instance.m_mPtzPosList)
                            {
                                // The part before the first '_' of "<camera id>_<number>" is the
                                // camera id.
                                string[] presetKeyArray = tmpKeyValue.Key.Split('_');
                                string sPresetCameraId = "";
                                if (presetKeyArray.Length > 0)
                                    sPresetCameraId = presetKeyArray[0];

                                // Only the presets of this position's camera are written, in
                                // m_mPtzPosList enumeration order.
                                if (sPresetCameraId == sCameraId)
                                {
                                    iniFilePresets.Write(iPreset.ToString(), tmpKeyValue.Value.Name + "_" + tmpKeyValue.Key, "Kamera" + iPosition.ToString());

                                    iPreset++;
                                }

                            }
                        }

                    }
                }//Key not exists



            }
            catch (Exception ex)
            {
                // Logged with the full exception text and also shown in a dialog.
                addToLog(" Exception Read Configuration" + ex);

                EnvironmentManager.Instance.ExceptionDialog("DALTEDOR Pos. Definition:", ex);
            }

            // The result is true even after an exception, so callers cannot detect a failed read
            // from it.
            return true;
        } //readConfiguration


        /// <summary>
        /// Called when the plugin is closed: unregisters the receivers and communication filters
        /// and stops the logic server and the SUT controller.
        /// </summary>
        public override void Close()
        {
            // Close does not call shutdown: the ini file, the log and b_init_ok stay as they are,
            // so an Init after Close skips startup and reuses them.
            try
            {
                // The client is closed and set to null; Init creates a fresh one before
                // readConfiguration runs again.
                global.Instance._configApiClient.Close();
                global.Instance._configApiClient = null;
                System.Diagnostics.Trace.WriteLine("DALTEDORDefinition::close() called.");

                // The keys are copied first so the loop can set values to null without enumerating
                // the dictionary it is changing.
                List<string> messageIdKeys = new List<string>();
                foreach (string messageIdKey in m_dRegisteredReceivers.Keys)
                {
                    messageIdKeys.Add(messageIdKey);
                }
                foreach (string messageIdKey in messageIdKeys)
                {
                    if (m_dRegisteredReceivers[messageIdKey] != null)
                    {
                        EnvironmentManager.Instance.UnRegisterReceiver(m_dRegisteredReceivers[messageIdKey]);
                        m_dRegisteredReceivers[messageIdKey] = null;
                    }
                }
                // Emptied so Init can register the same names again without Add throwing.
                m_dRegisteredReceivers.Clear();

                // Filters are unregistered only while MessageComm exists, and the map is cleared
                // in either case.
                if (global.Instance.MessageComm != null)
                {
                    List<string> filterKeys = new List<string>();
                    foreach (string key in m_dRegisteredCommunicationFilters.Keys)
                    {
                        filterKeys.Add(key);
                    }
                    foreach (string filterKey in filterKeys)
                    {
                        if (m_dRegisteredCommunicationFilters[filterKey] != null)
                        {
                            global.Instance.MessageComm.UnRegisterCommunicationFilter(m_dRegisteredCommunicationFilters[filterKey]);
                            m_dRegisteredCommunicationFilters[filterKey] = null;
                        }
                    }
                    global.Instance.MessageComm = null;
                }
                m_dRegisteredCommunicationFilters.Clear();
                // Init adds them again
                _itemNodes.Clear();
                _sidePanelPlugins.Clear();
                _viewItemPlugin.Clear();
                _settingsPanelPlugins.Clear();
                _backgroundPlugins.Clear();
                _viewItemToolbarPlugins.Clear();

                // Both helpers are stopped, but their references stay set until Init replaces
                // them.
                if (m_pLsTcpServer != null)
                    m_pLsTcpServer.shutdown();

                if (m_pSutController != null)
                    m_pSutController.shutdown();

                System.Diagnostics.Trace.WriteLine("DALTEDORDefinition::shutdown() called.");

            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("shutdown", ex);
            }
        }

        /// <summary>
        /// Gets the list of message Ids the plugin would like to send onto the environment.
        /// </summary>
        /// <value>List of message Ids.</value>
        public override System.Collections.Generic.List<string> PluginDefinedMessageIds
        {
            get
            {
                // Always the empty list created with the field.
                return _messageIdStrings;
            }
        }

        /// <summary>
        /// The setter has an empty body, so assigned values are dropped.
        /// </summary>
        public override System.Collections.Generic.List<SecurityAction> SecurityActions
        {
            get
            {
                return _securityActions;
            }

            set
            {
            }
        }

        /// <summary>
        /// The constant Guid the environment uses to identify this plugin.
        /// </summary>
        public override System.Guid Id
        {
            get
            {
                return DALTEDORPluginId;
            }
        }

        /// <summary>
        /// Guid.Empty here means the plugin declares no shared node.
        /// </summary>
        public override System.Guid SharedNodeId
        {
            get
            {
                return Guid.Empty;
            }
        }

        public override string Name
        {
            get
            {
                return "DALTEDOR"; // Group Name
            }
        }

        public override string Manufacturer
        {
            get
            {
                return "Contoso Imaging Ltd";
            }
        }

        /// <summary>
        /// A fixed string, not read from the assembly.
        /// </summary>
        public override string VersionString
        {
            get
            {
                return "1.2.33";
            }
        }

        #region version 1.2.19

        /// <summary>
        /// The server image loaded once at class load.
        /// </summary>
        public override System.Drawing.Image Icon
        {
            get
            {
                return _topTreeNodeImage; // Use a 16x16 icon for the tree
            }
        }
        /// <summary>
        /// The live list filled in Init and cleared in Close, so its content depends on when it is
        /// read.
        /// </summary>
        public override System.Collections.Generic.List<ItemNode> ItemNodes
        {
            get { return _itemNodes; }
        }

        /// <summary>
        /// Never filled here, so no admin tabs are offered.
        /// </summary>
        public override System.Collections.Generic.ICollection<TabPlugin> TabPlugins
        {
            get
            {
                return _tabPlugins;
            }
        }

        public override System.Collections.Generic.List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins
        {
            get
            {
                return _toolsOptionsDialogPlugins;
            }
        }

        /// <summary>
        /// Create the user control to be used for information or when there are no children
        /// </summary>
        /// <returns>User control</returns>
        public override UserControl GenerateUserControl()
        {
            // Each call creates a new HelpPage and overwrites the stored reference.
            _treeNodeInfoUserControl = new HelpPage(); // Let's use the same for both parent and child info
            return _treeNodeInfoUserControl;
        }

        public override bool UserControlFillEntirePanel
        {
            get
            {
                return false; // If set to false - user control will fill entire panel except Top Panel  
            }
        }


        #endregion




        /// <summary>
        /// Returns _viewItemPlugin, not _viewItemPlugins or _ViewItemPlugin.
        /// </summary>
        public override System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemPlugin> ViewItemPlugins
        {
            get
            {
                return _viewItemPlugin;
            }
        }


        /// <summary>
        /// Like the other plugin properties, returns the live collection Init fills; it is empty
        /// outside the Normal environment.
        /// </summary>
        public override System.Collections.ObjectModel.Collection<VideoOS.Platform.Client.SettingsPanelPlugin> SettingsPanelPlugins
        {
            get
            {
                return _settingsPanelPlugins;
            }
        }

        public override System.Collections.Generic.List<VideoOS.Platform.Client.SidePanelPlugin> SidePanelPlugins
        {
            get
            {
                return _sidePanelPlugins;
            }
        }

        /// <summary>
        /// Never filled here, so no workspace plugin is offered.
        /// </summary>
        public override System.Collections.Generic.List<VideoOS.Platform.Client.WorkSpacePlugin> WorkSpacePlugins
        {
            get
            {
                return _workSpacePlugins;
            }
        }

        public override System.Collections.Generic.List<VideoOS.Platform.Client.ViewItemToolbarPlugin> ViewItemToolbarPlugins
        {
            get
            {
                return _viewItemToolbarPlugins;
            }
        }

        public override System.Collections.Generic.List<VideoOS.Platform.Client.WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins
        {
            get
            {
                return _workSpaceToolbarPlugins;
            }
        }

        /// <summary>
        /// Holds the one DALTEDORViewLayout from the field initialiser; Close does not clear it.
        /// </summary>
        public override System.Collections.Generic.List<VideoOS.Platform.Client.ViewLayout> ViewLayouts
        {
            get
            {
                return _viewLayouts;
            }
        }

        /// <summary>
        /// Holds the single background plugin Init adds in the Normal environment.
        /// </summary>
        public override System.Collections.Generic.List<VideoOS.Platform.Background.BackgroundPlugin> BackgroundPlugins
        {
            get
            {
                return _backgroundPlugins;
            }
        }


        private object ViewItemControlCommandHandler(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID dest, VideoOS.Platform.FQID source)
        {
            try
            {
            }
            catch(Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SelectedCameraChangedIndicationHandler", ex); 
            }


            return null;
        }

        /// <summary>
        /// Returns null without reading any of its arguments.
        /// </summary>
        private object SelectedCameraChangedIndicationHandler(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID dest, VideoOS.Platform.FQID source)
        {
            return null;
        }


        /// <summary>
        /// Searches windows, then their layouts, then their views for the view whose ObjectId
        /// matches RelatedFQID and records the active window, layout and field in global; a later
        /// match overwrites an earlier one. It does nothing while global.b_background_close is set.
        /// </summary>
        private object SelectedViewChangedIndicationHandler(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID dest, VideoOS.Platform.FQID source)
        {
            if (global.b_background_close)
                return null;

            try
            {
                // The window items are the top of a three-level tree: window, layout, view.
                List<VideoOS.Platform.Item> tmpWindow = Configuration.Instance.GetItemsByKind(VideoOS.Platform.Kind.Window);

                foreach (VideoOS.Platform.Item tmpWin in tmpWindow)
                {
                    if (!(tmpWin.HasChildren == HasChildren.No))
                    {
                        //View
                        List<Item> windowLayouts = tmpWin.GetChildren();
                        foreach (Item childLayout in windowLayouts)
                        {
                            List<Item> views = childLayout.GetChildren();
                            //View
                            foreach (VideoOS.Platform.Item childView in views)
                            {
                                if (message != null)
                                {
                                    if (message.RelatedFQID != null)
                                    {
                                        if (childView.FQID.ObjectId == message.RelatedFQID.ObjectId)
                                        {
                                            global.Instance.ActiveWindow = tmpWin;
                                            global.Instance.ActiveLayout = childLayout;
                                            global.Instance.ActiveField = childView;
                                        }
                                        else
                                        {
                                        }
                                    }
                                    else
                                    {
                                    }
                                }
                                else
                                {
                                }

                            }//forView
                        }//forLayout
                    }
                }//forWindow

            }
            catch(Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SelectedViewChangedIndicationHandler", ex); 
            }

            return null;
        }
        /// <summary>
        /// Main selection tracker. It logs the message, source and destination, even when the
        /// background is closed, then finds the selected view item in the window tree. It records
        /// the active window, layout, field and index, sets MatrixActive, and for view item
        /// instances passes the current camera to the logic server and SUT controller.
        /// </summary>
        private object SelectedViewItemChangedHandler(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID dest, VideoOS.Platform.FQID source)
        {
            global.Instance.addToLog("SelectedViewItemChangedHandler!");

            if (message != null)
                global.Instance.addToLog(  "Message:" + message.ToString() );

            if (source != null)
            global.Instance.addToLog(  "Source" + source.ToString() );

            if (dest != null)
            global.Instance.addToLog(  "Dest:" + dest.ToString() );

            if (global.b_background_close)
            {
                global.Instance.addToLog("Background is closed, returning");
                return null;
            }

            try
            {
            // Same window, layout and view walk as in SelectedViewChangedIndicationHandler.
            List<VideoOS.Platform.Item> tmpWindow = Configuration.Instance.GetItemsByKind(VideoOS.Platform.Kind.Window);


                foreach (VideoOS.Platform.Item tmpWin in tmpWindow)
                {
                    if (!(tmpWin.HasChildren == HasChildren.No))
                    {
                        //View
                        List<Item> windowLayouts = tmpWin.GetChildren();
                        foreach ( Item childLayout in windowLayouts ) 
                        {
                            List<Item> views = childLayout.GetChildren();
                            foreach (VideoOS.Platform.Item tmpViewItem in views)
                            {
                                // A message without RelatedFQID throws here; the catch below shows
                                // the error dialog and the handler returns null.
                                if (tmpViewItem.FQID.ObjectId == message.RelatedFQID.ObjectId)
                                {
                                    global.Instance.ActiveWindow = tmpWin;
                                    global.Instance.ActiveLayout = childLayout;
                                    global.Instance.ActiveField = tmpViewItem;
                                    // Position of the field within its layout; with views [a, b,
                                    // c] and b selected the index is 1.
                                    global.Instance.ActiveFieldIndex = views.FindIndex(f => f.FQID.ObjectId == tmpViewItem.FQID.ObjectId);

                                    // Called once per matching field, before MatrixActive is
                                    // recomputed.
                                    if (m_pLsTcpServer != null)
                                        m_pLsTcpServer.CurrentMonitor();

                                    // Reset on every match, so only a field whose ViewItemId
                                    // equals the matrix built-in id turns it on.
                                    global.Instance.MatrixActive = false;

                                    string key = "ViewItemId";

                                    if (global.Instance.ActiveField.Properties.ContainsKey(key))
                                    {
                                        if (global.Instance.ActiveField.Properties[key] == VideoOS.Platform.Client.ViewAndLayoutItem.MatrixBuiltinId.ToString())
                                        {
                                            global.Instance.MatrixActive = true;
                                            //Matrix
                                        }

                                    }
                                    Trace.WriteLine(" MATRIX: " + global.Instance.MatrixActive);
                                }
                                else
                                {
                                    //no info
                                }

                            }//forView
                        }//forLayout
                    }
                }//forWindow

                
                // Only view item instances are looked up for a CurrentCameraId property; other
                // kinds stop after the active-field update.
                if (message.RelatedFQID.Kind == VideoOS.Platform.Kind.ViewItemInstance)
                {
                VideoOS.Platform.Item vItem = VideoOS.Platform.Configuration.Instance.GetItem(message.RelatedFQID);

                if (vItem == null)
                    return null;

                String name = vItem.Name;

                String current = "";


                if (vItem.Properties.ContainsKey("CurrentCameraId"))
                    current = vItem.Properties["CurrentCameraId"];


                // An empty id means no camera: m_pCurrentCamera is cleared and "0" is sent to both
                // helpers, while m_sCurrentCamera keeps its previous value.
                if (current != "")
                    {
                        global.Instance.m_sCurrentCamera = current;

                        // m_mCameraList is keyed by ObjectId string, so a camera that
                        // readConfiguration did not collect gives null here.
                        if (global.Instance.m_mCameraList.ContainsKey(current))
                            global.Instance.m_pCurrentCamera = global.Instance.m_mCameraList[current];
                        else
                            global.Instance.m_pCurrentCamera = null;

                        if (m_pLsTcpServer != null)
                            m_pLsTcpServer.CurrentCamera(current);

                        if (m_pSutController != null)
                            m_pSutController.CurrentCamera(current);


                    }
                    else
                    {
                        global.Instance.m_pCurrentCamera = null;


                        if (m_pSutController != null)
                            m_pSutController.CurrentCamera("0");

                        if (m_pLsTcpServer != null)
                            m_pLsTcpServer.CurrentCamera("0");

                    }


                    // Runs whenever the logic server flag is set, also when current is empty, and
                    // relies on m_pLsTcpServer having been created.
                    if (global.Instance.bLsEnabled)
                        m_pLsTcpServer.CurrentMonitor(current);


                // name is the view item's name, while the id in braces is the camera's.
                global.Instance.addToLog("Current Camera: " + name + " {" + current + "} ");
            }

            }
            catch(Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SelectedViewItemChangedIndicationHandler", ex); 
            }

            return null;
        }
        /// <summary>
        /// Keeps the three newest alarms. Example: after alarms A, B, C and D the slots hold D, C,
        /// B. Message data that is not an Alarm is ignored.
        /// </summary>
        private object NewAlarmMessageHandler(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID dest, VideoOS.Platform.FQID source)
        {
            try
            {
                VideoOS.Platform.Data.Alarm tmpAlarm = message.Data as VideoOS.Platform.Data.Alarm;
                if (tmpAlarm != null)
                {
                    for (int i = 2; i > 0; i--)
                    {
                        _AlarmObjectString[i] = _AlarmObjectString[i - 1];
                        _AlarmCameraFQID[i] = _AlarmCameraFQID[i - 1];
                    }

                    _AlarmCameraFQID[0] = tmpAlarm.EventHeader.Source.FQID;
                    string sDesc = "";
                    // With a null Description the text starts with a space. Line breaks are turned
                    // into spaces so the stored text stays on one line.
                    if (tmpAlarm.Description != null)
                        sDesc = tmpAlarm.Description.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

                    // Description, header message and custom tag are joined with single spaces;
                    // analytics object values are then appended, each after a space.
                    _AlarmObjectString[0] = sDesc + " " +
                      tmpAlarm.EventHeader.Message + " " +
                      tmpAlarm.EventHeader.CustomTag;

                    if (tmpAlarm.ObjectList != null)
                    {
                        foreach (AnalyticsObject analyticsObject in (System.Collections.Generic.List<AnalyticsObject>)tmpAlarm.ObjectList)
                        {
                            if (analyticsObject != null)
                            {
                                _AlarmObjectString[0] += " " + analyticsObject.Value;
                            }

                        } // foreach
                    } // if
                } // if
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("MessageHandler", ex);
            } // try/catch

            return null;
        } // NewAlarmMessageHandler

        /// <summary>
        /// Reruns readConfiguration on every configuration change; cameras.ini and presets.ini are
        /// left alone because their OK markers already exist.
        /// </summary>
        private object ConfigurationChangedIndicationMessageHandler(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID dest, VideoOS.Platform.FQID source)
        {
            readConfiguration();

            return null;
        }


        /// <summary>
        /// Analytics events are checked first, so they go only to the analytics history and never
        /// to the plain event history; data that is neither type changes nothing.
        /// </summary>
        private object NewEventIndicationMessageHandler(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID dest, VideoOS.Platform.FQID source)
        {
            try
            {
                VideoOS.Platform.Data.BaseEvent tmpBaseEvent = message.Data as VideoOS.Platform.Data.BaseEvent;
                VideoOS.Platform.Data.AnalyticsEvent tmpAnalyticsEvent = message.Data as VideoOS.Platform.Data.AnalyticsEvent;
                if (tmpAnalyticsEvent != null)
                {
                    for (int i = 2; i > 0; i--)
                    {
                        _AnalyticsEventObjectString[i] = _AnalyticsEventObjectString[i - 1];
                        _AnalyticsEventCameraFQID[i] = _AnalyticsEventCameraFQID[i - 1];
                    }

                    // The source FQID and the text are stored at the same index, so slot i of both
                    // arrays describes one event.
                    _AnalyticsEventCameraFQID[0] = tmpBaseEvent.EventHeader.Source.FQID;
                    _AnalyticsEventObjectString[0] = tmpBaseEvent.EventHeader.Message + " " +
                      tmpBaseEvent.EventHeader.CustomTag;
                    if (tmpAnalyticsEvent.ObjectList != null)
                    {
                        foreach (AnalyticsObject analyticsObject in (System.Collections.Generic.List<AnalyticsObject>)tmpAnalyticsEvent.ObjectList)
                        {
                            if (analyticsObject != null)
                            {
                                _AnalyticsEventObjectString[0] += " " + analyticsObject.Value;
                            }

                        } // foreach
                    } // if
                } // if
                else
                {
                    if (tmpBaseEvent != null)
                    {
                        for (int i = 2; i > 0; i--)
                        {
                            _EventName[i] = _EventName [i - 1];
                            _EventCameraFQID[i] = _EventCameraFQID[i - 1];
                        }

                        _EventCameraFQID[0] = tmpBaseEvent.EventHeader.Source.FQID;
                        // Example: an event named "Motion" from a source named "Cam1" is stored as
                        // "Motion Cam1".
                        _EventName[0] = tmpBaseEvent.EventHeader.Name + " " + tmpBaseEvent.EventHeader.Source.Name;
                    }
                } // if else
            }
            catch(Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("MessageHandler", ex); 
            }

            return null;
        }

        /// <summary>
        /// Recursive walk that stores each non-folder trigger event by ObjectId string in
        /// m_mEventList and by the item's string form in m_mEventFQIDs. Any other item that has
        /// children is searched further. Each level has its own catch, so a failing subtree is only
        /// traced and the parent continues with the next sibling.
        /// </summary>
        public void CheckEventChildren(Item parent)
        {
            try
            {

                List<Item> children = parent.GetChildren();
                if (children != null)
                {
                    foreach (Item child in children)
                    {
                        if (child.FQID.Kind == Kind.TriggerEvent &&
                          child.FQID.FolderType == FolderType.No)
                        {
                            global.Instance.m_mEventList[child.FQID.ObjectId.ToString()] = child;
                            global.Instance.m_mEventFQIDs[child.ToString()] = child.FQID;

                        }
                        else
                        {

                            if (child.HasChildren != HasChildren.No)
                                CheckEventChildren(child);
                        }

                    }

                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error in CheckChildren(item) " + ex.ToString());
            }
        }

        /// <summary>
        /// Generic form of the walk: it clears the target dictionary only when bClear is true, and
        /// recursive calls pass false, so the whole tree collects into one dictionary.
        /// </summary>
        private void CheckChildren(Item parent, Guid kindGuid, Dictionary<String, Item> dic, bool bClear)
        {
            try
            {
                if (bClear)
                    dic.Clear();

                List<Item> children = parent.GetChildren();
                if (children != null)
                {
                    foreach (Item child in children)
                    {
                        if (child.FQID.Kind == kindGuid &&
                          child.FQID.FolderType == FolderType.No)
                        {
                            dic[child.FQID.ObjectId.ToString()] = child;
                        }
                        else
                        {

                            if (child.HasChildren != HasChildren.No)
                                CheckChildren(child, kindGuid, dic, false);
                        }

                    }

                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error in CheckChildren(item) " + ex.ToString());
            }
        }



        /// <summary>
        /// Camera variant of the walk; it adds to global m_mCameraList without clearing it, so
        /// readConfiguration clears the list before the first call.
        /// </summary>
        private void CheckChildren(Item parent)
        {
              try
              {
                List<Item> children = parent.GetChildren();
                if (children != null)
                {
                    foreach (Item child in children)
                    {
                        if (child.FQID.Kind == Kind.Camera &&
                          child.FQID.FolderType == FolderType.No)
                        {
                            global.Instance.m_mCameraList[child.FQID.ObjectId.ToString()] = child;
                        }
                        else
                        {

                            if (child.HasChildren != HasChildren.No)
                                CheckChildren(child);
                        }

                    }

                }
              }
              catch(Exception ex)
              {
                Trace.WriteLine("Error in CheckChildren(item) " + ex.ToString());
              }
        }


        // Write a message to the log file
        public void addToLog(String sMessage)
        {
            // Messages are dropped while logging is disabled, because the log object was then
            // never created.
            if (m_pLogFile != null)
                m_pLogFile.addToLog(sMessage);
        }


        /// <summary>
        /// View variant of the walk: path grows by "^" plus each folder name on the way down.
        /// Example: starting from "", a view inside folders A and then B is stored under "^A^B^".
        /// </summary>
        private void CheckChildren(Item parent, string path)
        {
            try
            {
                List<Item> children = parent.GetChildren();
                if (children != null)
                {
                    foreach (Item child in children)
                    {
                        if (child.FQID.Kind == Kind.View &&
                          child.FQID.FolderType == FolderType.No)
                        {
                            // Views in the same folder share this key, so m_mViewList keeps only
                            // the last one, while m_mAllViewList keeps every view.
                            m_mViewList[path + "^"] = child;
                            m_mAllViewList.Add(child);
                        }
                        else
                        {

                            if (child.HasChildren != HasChildren.No)
                                CheckChildren(child, path + "^" + child.Name);
                        }

                    }

                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error in CheckChildren(item,String) " + ex.ToString());
            }
        }
    }
}
