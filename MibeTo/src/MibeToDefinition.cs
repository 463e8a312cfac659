/*
 * Registers the plugin with the VideoOS platform host and wires up its settings, logging and
 * alarm-view messaging. On the first Init, startup reads the daltedor.ini settings into the shared
 * Global.global instance, or writes defaults where keys are missing, opens the rotating log and
 * adds an alarm view item plugin. Init then starts message communication for the master site,
 * registers two message filters whose tokens are kept in m_dObj, and adds the item node, plus the
 * view item and background plugins in the Smart Client only. Close unregisters those filters and
 * empties the lists Init fills, so Init can run again. The message handlers pass alarm-view open
 * and close requests to windowAndViewManager on the UI thread, and the CheckChildren helpers walk
 * item trees to collect cameras, events, views or items of a given kind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.UI;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.PTZ;
using VideoOS.Platform.Util;

using System.Windows.Controls;
using System.Windows;

using MibeTo.Admin;
using MibeTo.Client;
using MibeTo.Global;
using MibeTo.Background;

namespace MibeTo 
{
	/// <summary>
	/// Plugin entry point; the host reads its override properties for identity and for the lists of
	/// UI and background plugins, and calls Init and Close around its use.
	/// </summary>
	public class MibeToDefinition : PluginDefinition
	{
		/// <summary>
		/// The same string is used to register the alarm-viewer filter in Init and to send the open
		/// request in ShownWorkSpaceChangedIndication, so both sides depend on this exact value.
		/// </summary>
		internal static string DaltedorLSalarmViewerMessage = "DaltedorLSalarmViewerMessage";

		internal static Guid MibeToalarmPluginId        = new Guid("eb558fc4-5971-4a95-91d8-d9123a85659a");

		internal static Guid MibeToalarmKind            = new Guid("0d13d106-0960-4fbf-8b64-37841b25b7c5");

		
		/// <summary>
		/// Loaded once from resources; _treeNodeImage serves as both the single and plural node
		/// icon in Init and through TreeNodeImage, while _topTreeNodeImage is returned as the
		/// plugin Icon.
		/// </summary>
		private static System.Drawing.Image _treeNodeImage = MibeTo.Properties.Resources.DummyItem;
		private static System.Drawing.Image _topTreeNodeImage = MibeTo.Properties.Resources.Server;
		
		//--- Definition ----------------------------------------------------
		internal static System.Guid MibeToPluginId                  = new System.Guid("eee68526-9b5e-5941-b878-946394d3eecf");
		/// <summary>
		/// Passed both to the ItemNode and to its MibeToItemManager in Init, so the node and its
		/// manager agree on the kind.
		/// </summary>
		internal static System.Guid MibeToKind                      = new System.Guid("642f5459-a8ba-4356-951e-199e78573777");
		
		internal static System.Guid MibeToSidePanel                 = new System.Guid("c138cfb0-564b-51b4-a2b2-ceaf5d676e17");
		internal static System.Guid MibeToViewItemPlugin            = new System.Guid("cc87d1aa-5d67-4b91-8179-0d72d2f4b8d0");
		internal static System.Guid MibeToSettingsPanel             = new System.Guid("e16a845f-a8cd-5d8e-85b2-bd39f8497e19");
		internal static System.Guid MibeToBackgroundPlugin          = new System.Guid("ad2abd0d-d522-52aa-80b5-bc945b69bcc2");
		internal static System.Guid MibeToWorkSpacePluginId         = new System.Guid("2387ca73-2dcb-5232-9772-09b88ef19ae4");
		internal static System.Guid MibeToWorkSpaceViewItemPluginId = new System.Guid("0cda931b-6e8d-5478-93e8-08865a87dcf2");
		internal static System.Guid MibeToTabPluginId               = new System.Guid("9f7bef93-3d84-5047-90a1-1ca7a54c23cd");
		internal static System.Guid MibeToViewLayoutId              = new System.Guid("d8e3a51a-bac4-5767-bef6-782a988ee02f");
		internal static System.Guid MibeToWorkSpaceToolbarPluginId  = new System.Guid("b36d0b62-f9da-5f85-8142-b60eebdd6496");
		internal static System.Guid MibeToToolsOptionDialogPluginId = new System.Guid("2a227685-953b-5e15-9304-5b6ae6f29806");
        //-------------------------------------------------------------------
        
        //--- Events --------------------------------------------------------
        private static string[] _AnalyticsEventObjectString = new string[] { "", "", "" };
        /// <summary>
        /// Three-slot arrays paired by index with the string arrays beside them; FQID slots start
        /// as null while the string slots start as empty strings.
        /// </summary>
        private static FQID[] _AnalyticsEventCameraFQID = new FQID[3];
        private static string[] _EventName = new string[] { "", "", "" };
        private static FQID[] _EventCameraFQID = new FQID[3];
		private static string[] _AlarmObjectString = new string[] { "", "", "" };
		private static FQID[] _AlarmCameraFQID = new FQID[3];
        //-------------------------------------------------------------------
		public static MessageCommunication _messageCommunication = null;

		/// <summary>
		/// Filled by startup and cleared by shutdown; the host does not see this list, because
		/// ViewItemPlugins returns _viewItemPlugin instead.
		/// </summary>
		private List<ViewItemPlugin>          _viewItemPlugins          = new List<ViewItemPlugin>();
        /// <summary>
        /// Filter registration tokens keyed by name. Init adds them with Dictionary.Add, which
        /// throws on a key already present, so Close must empty this before Init runs again.
        /// </summary>
        private Dictionary<string, object>    m_dObj                    = new Dictionary<string, object>();
		/// <summary>
		/// Gets one MibeToBackgroundPlugin from Init in the Smart Client only and is emptied by
		/// Close.
		/// </summary>
		private List<BackgroundPlugin>        _backgroundPlugins        = new List<BackgroundPlugin>();
        private List<ViewItemPlugin>          _ViewItemPlugin           = new List<ViewItemPlugin>();
		private System.Collections.ObjectModel.Collection<SettingsPanelPlugin> _settingsPanelPlugins = new System.Collections.ObjectModel.Collection<SettingsPanelPlugin>();
		/// <summary>
		/// The list the host sees through ViewItemPlugins; Init adds the alarm view item plugin
		/// only in the Smart Client, and Close empties it.
		/// </summary>
		private List<ViewItemPlugin>          _viewItemPlugin           = new List<ViewItemPlugin>();
		/// <summary>
		/// Holds the single item node added by Init; Close empties it so the next Init does not add
		/// a second copy.
		/// </summary>
		private List<ItemNode>                _itemNodes                = new List<ItemNode>();
		private List<SidePanelPlugin>         _sidePanelPlugins         = new List<SidePanelPlugin>();
		private List<string>                  _messageIdStrings         = new List<string>();
		private List<SecurityAction>          _securityActions          = new List<SecurityAction>();
		private List<WorkSpacePlugin>         _workSpacePlugins         = new List<WorkSpacePlugin>();
		private List<TabPlugin>               _tabPlugins               = new List<TabPlugin>();
		private List<ViewItemToolbarPlugin>   _viewItemToolbarPlugins   = new List<ViewItemToolbarPlugin>();
		private List<WorkSpaceToolbarPlugin>  _workSpaceToolbarPlugins  = new List<WorkSpaceToolbarPlugin>();
		/// <summary>
		/// The only plugin list filled at construction, with one MibeToViewLayout that ViewLayouts
		/// returns.
		/// </summary>
		private List<ViewLayout>              _viewLayouts              = new List<ViewLayout>() {new MibeToViewLayout()};
		private List<ToolsOptionsDialogPlugin> _toolsOptionsDialogPlugins = new List<ToolsOptionsDialogPlugin>();
		
		public ViewAndLayoutItem              _viewAndLayoutItem = null;
		
        /// <summary>
        /// Marked Serializable so its three string fields can go through .NET serialization as one
        /// object.
        /// </summary>
        [Serializable] public class AlarmViewData
        {
            public string sAlarmid;
            public string sAlarmDefinitionObjectid;
            public string sShowAlertCam;
        }

        /// <summary>
        /// Holds the HelpPage made by GenerateUserControl; each call replaces it with a new
        /// instance.
        /// </summary>
        private System.Windows.Forms.UserControl _treeNodeInfoUserControl;
		
        /// <summary>
        /// Runs shutdown when the object is finalized; any exception goes to the platform's
        /// exception dialog instead of escaping the finalizer.
        /// </summary>
        ~MibeToDefinition() 
        {
            try
            {
                shutdown();
            }
            catch (Exception ex1)
            {
                EnvironmentManager.Instance.ExceptionDialog("~", ex1);
            }
		}
		/// <summary>
		/// Created by startup; until then it is null and writeDaltedorIniEntry returns false.
		/// </summary>
		private IniFile m_pIniDaltedor = null;
		/// <summary>
		/// Stays null when logging is disabled in the ini, which turns every addToLog call into a
		/// no-op.
		/// </summary>
		private LogFile m_pLogFile = null;


        /// <summary>
        /// View items keyed by their folder path, filled by CheckChildren(Item, string); a later
        /// view with the same path replaces an earlier one.
        /// </summary>
        private Dictionary<string, Item> m_mViewList   = new Dictionary<string, Item>();
        private Dictionary<string, bool> m_mPtzList    = new Dictionary<string, bool>();
        /// <summary>
        /// Gets every view that CheckChildren(Item, string) finds, including those whose path key
        /// collides in m_mViewList.
        /// </summary>
        private List<Item>               m_mAllViewList = new List<Item>();
        
        
        #region PluginDefinition override properties
        /// <summary>
        /// One-time setup that Init calls while Global.global.b_init_ok is false. The global
        /// instance is pointed at this definition before its init runs. For each setting, an
        /// existing key is read and a missing key is written with the current default, so after the
        /// first run the ini holds every setting.
        /// </summary>
        public void startup()
		{		
			Global.global.Instance.MibeTo = this;
			Global.global.Instance.init();
			
        	m_pIniDaltedor = new IniFile("daltedor.ini");
			bool bLogging = true;
			// Defaults used when the ini lacks the keys: logging on, at most 9 files of 99 MB
			// each.
			int  iMaxFiles = 9;
			int  iFileSize = 99;
        	if(m_pIniDaltedor != null)
			{
				if(m_pIniDaltedor.KeyExists("Enabled","Logging"))     bLogging   = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled","Logging"));     else m_pIniDaltedor.Write("Enabled",bLogging.ToString(),"Logging");
				// Convert.ToInt16 throws on text that is not a number or lies outside
				// -32768..32767, and startup does not catch it.
				if(m_pIniDaltedor.KeyExists("SizeMB","Logging"))      iFileSize  = Convert.ToInt16(m_pIniDaltedor.Read("SizeMB","Logging"));       else m_pIniDaltedor.Write("SizeMB",Convert.ToString(iFileSize),"Logging");
				if(m_pIniDaltedor.KeyExists("FileCount","Logging"))   iMaxFiles  = Convert.ToInt16(m_pIniDaltedor.Read("FileCount","Logging"));     else m_pIniDaltedor.Write("FileCount",Convert.ToString(iMaxFiles),"Logging");
			}
			
			if( bLogging )
			{
				// The file logger and the global logger get the same size and file-count limits.
				m_pLogFile = new LogFile( "daltedor.log", iFileSize, iMaxFiles);
				Global.global.Instance.globalLog(iFileSize, iMaxFiles);
			}
			
			// Banner lines reach the file only if m_pLogFile was created above; otherwise addToLog
			// drops them.
			addToLog("###########");
			addToLog("# STARTUP #");
			addToLog("###########");
			addToLog("Logging enabled, max " + iMaxFiles + " Files with " + iFileSize + " MB");

			if(m_pIniDaltedor != null)
			{
		        // The stored Enabled value is read, or written if missing, but the next line sets
		        // the flag to true either way.
		        if(m_pIniDaltedor.KeyExists("Enabled","AlarmView"))      Global.global.Instance.AlarmViewEnabled = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled","AlarmView")); else m_pIniDaltedor.Write("Enabled",Global.global.Instance.AlarmViewEnabled.ToString(),"AlarmView");
		        Global.global.Instance.AlarmViewEnabled = true; // now allays active
		        // Follows is written from the global value on every startup and is not read back
		        // here.
		        m_pIniDaltedor.Write("Follows", Global.global.Instance.AlarmViewFollows.ToString(), "AlarmView");
		        string	sGeometryDefault = "50,50,600,400";	// default width and height
		        // The default string is parsed with the same shape of pattern, so ARect starts as
		        // X=50, Y=50, width 600, height 400.
		        System.Text.RegularExpressions.Match m	= System.Text.RegularExpressions.Regex.Match(sGeometryDefault, @"(\d+),\s*(\d+),\s*(\d+),(\d+)");
		        System.Drawing.Rectangle	ARect = new Rectangle(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value) );
		        string	sGeometry	= sGeometryDefault;
		        if(m_pIniDaltedor.KeyExists("Geometry","AlarmView"))  sGeometry = m_pIniDaltedor.Read("Geometry","AlarmView"); else m_pIniDaltedor.Write("Geometry", sGeometry, "AlarmView");
		        // The stored pattern allows a minus sign on each number, so "-1200,80,600,400"
		        // gives X=-1200; spaces may follow the first two commas but not the third.
		        m	= System.Text.RegularExpressions.Regex.Match(sGeometry, @"(-?\d+),\s*(-?\d+),\s*(-?\d+),(-?\d+)");
		        // On a match, X, Y, width and height come from groups 1 to 4 in that order.
		        if(m.Groups.Count > 4)	ARect = new Rectangle(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value) ); else m_pIniDaltedor.Write("Geometry", sGeometryDefault, "AlarmView");
		        // This rectangle is the global alarm view geometry until
		        // DaltedorLSalarmViewerMessageHandler reads the ini again.
		        Global.global.Instance.AlarmViewRect = ARect;
    		    if(m_pIniDaltedor.KeyExists("Views","AlarmView"))  Global.global.Instance.AlarmViewViews = Convert.ToInt32(m_pIniDaltedor.Read("Views","AlarmView")); else m_pIniDaltedor.Write("Views", Global.global.Instance.AlarmViewViews.ToString(), "AlarmView");
		        // Convert.ToInt32 throws on text that is not a number, which would end startup
		        // before b_init_ok is set.
		        if(m_pIniDaltedor.KeyExists("PreDuration","AlarmView")) Global.global.Instance.AlarmViewPreDuration = Convert.ToInt32(m_pIniDaltedor.Read("PreDuration","AlarmView")); else m_pIniDaltedor.Write("PreDuration", Global.global.Instance.AlarmViewPreDuration.ToString(), "AlarmView");
		        if(m_pIniDaltedor.KeyExists("PostDuration","AlarmView")) Global.global.Instance.AlarmViewPostDuration = Convert.ToInt32(m_pIniDaltedor.Read("PostDuration","AlarmView")); else m_pIniDaltedor.Write("PostDuration", Global.global.Instance.AlarmViewPostDuration.ToString(), "AlarmView");
		        // bLsEnabled gates DaltedorLSalarmViewerMessageHandler, which returns at once when
		        // it is false.
		        if(m_pIniDaltedor.KeyExists("Enabled","LogicServer"))  Global.global.Instance.bLsEnabled = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled","LogicServer")); else m_pIniDaltedor.Write("Enabled",Global.global.Instance.bLsEnabled.ToString(),"LogicServer");
			}
			_viewItemPlugins.Add(new MibeToalarmViewItemPlugin());
			
			// set up is ok
			Global.global.b_init_ok = true;

        }

		internal static System.Drawing.Image TreeNodeImage
        {
			get { return _treeNodeImage; }
		}
        /// <summary>
        /// The STOPPED banner is written after the ini shuts down but before the log file does, so
        /// it still reaches the log; the global instance shuts down last. Errors are traced and
        /// shown in the exception dialog.
        /// </summary>
        public void shutdown()
        {
            try
            {
				_viewItemPlugins.Clear();

		        if(m_pIniDaltedor != null)  m_pIniDaltedor.shutdown();
				addToLog("###########");
				addToLog("# STOPPED #");
				addToLog("###########");

		        if(m_pLogFile != null)  m_pLogFile.shutdown();
		        if(Global.global.Instance != null) Global.global.Instance.shutdown();
            }
            catch (Exception ex1)
            {
                System.Diagnostics.Trace.WriteLine("shutdown" + ex1.ToString());
                EnvironmentManager.Instance.ExceptionDialog("shutdown", ex1);
			}
		}
		
        /// <summary>
        /// Because b_init_ok is set only at the end of startup, a startup that threw partway is
        /// tried again on the next Init.
        /// </summary>
        public override void Init()
		{
			if(Global.global.b_init_ok == false)  
				startup();

			Global.global.b_background_close = false;

			// Communication is started for the master site's server, and an existing shared
			// MessageComm is reused instead of being fetched again.
			MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);

			if(Global.global.Instance.MessageComm == null)
				Global.global.Instance.MessageComm = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);

			// Each token is stored under a fixed name so Close can unregister it; a second Init
			// without a Close in between would throw on the duplicate key.
			m_dObj.Add("ShownWorkSpaceChangedIndication", Global.global.Instance.MessageComm.RegisterCommunicationFilter(
				new MessageReceiver(ShownWorkSpaceChangedIndication),
				new CommunicationIdFilter(VideoOS.Platform.Messaging.MessageId.SmartClient.ShownWorkSpaceChangedIndication)));
				
			m_dObj.Add("DaltedorLSalarmViewerMessage", Global.global.Instance.MessageComm.RegisterCommunicationFilter(
				new MessageReceiver(DaltedorLSalarmViewerMessageHandler),
				new CommunicationIdFilter(DaltedorLSalarmViewerMessage)));
				
			// The node has kind MibeToKind, no parent kind (Guid.Empty), single and plural display
			// names, Text category and ItemsAllowed.Many, and MibeToItemManager manages its items.
			_itemNodes.Add(new ItemNode(MibeToKind, Guid.Empty, "MibeTo", _treeNodeImage, "MibeTos", 
			                            _treeNodeImage, Category.Text, true, 
			                            ItemsAllowed.Many, new MibeToItemManager(MibeToKind), null));

            // Other environment types get no view item or background plugin from this definition,
            // so those lists stay empty there.
            if(EnvironmentManager.Instance.EnvironmentType == VideoOS.Platform.EnvironmentType.SmartClient)
            {
				_viewItemPlugin.Add(new MibeToalarmViewItemPlugin());
				_backgroundPlugins.Add(new MibeToBackgroundPlugin());
            }
        }

		/// <summary>
		/// The ini Write takes key, value, section, so sGroup is the section and sKeys the key; the
		/// call returns false only while startup has not yet created the ini.
		/// </summary>
		public bool writeDaltedorIniEntry(string sGroup, string sKeys, string sValue)
		{
	        if(m_pIniDaltedor != null)
			{
				m_pIniDaltedor.Write(sKeys,sValue,sGroup);
				return true;
			}

			return false;
		}
        /// <summary>
        /// Unregisters each stored filter, then drops the shared MessageComm so the next Init
        /// fetches it again. Exceptions go to the exception dialog.
        /// </summary>
        public override void Close()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("MibeToDefinition::close() called.");

				string sKey = "";      // for debugging

				if(Global.global.Instance.MessageComm != null)
				{
					List<string> _keyList = new List<string>();
					
		            foreach (string s in m_dObj.Keys)
		            {
						_keyList.Add(s);   // cannot modify keylist in fireach statement
					}
					
					foreach ( string sKeyActual in _keyList)
					{
						sKey = sKeyActual;
						// Entries already set to null are skipped, so no token is unregistered
						// twice.
						if(m_dObj[sKeyActual] != null)
		                {
		                    Global.global.Instance.MessageComm.UnRegisterCommunicationFilter(m_dObj[sKeyActual]);
							m_dObj[sKeyActual] = null;
		                }
					}
					
                    Global.global.Instance.MessageComm = null;
                }
                // Emptied even when MessageComm was already null, so the Add calls in the next
                // Init meet no existing keys.
                m_dObj.Clear();
                // Init adds them again
                _itemNodes.Clear();
                // Init adds these two lists again in the Smart Client, so they are cleared here to
                // avoid duplicates.
                _viewItemPlugin.Clear();
                _backgroundPlugins.Clear();
				
                System.Diagnostics.Trace.WriteLine("MibeToDefinition::shutdown() called.");
            }
            catch (Exception ex1)
            {
                EnvironmentManager.Instance.ExceptionDialog("shutdown", ex1);
			}
		}

		public override List<string> PluginDefinedMessageIds
        {
			get { return _messageIdStrings; }
		}
		public override List<SecurityAction> SecurityActions
        {
			// Values assigned by the host are ignored; the getter always returns the same empty
			// list.
			set { }
			get { return _securityActions; }
		}
        public override Guid Id
        {
            get { return MibeToPluginId; }
        }
        public override Guid SharedNodeId
        {
            get { return Guid.Empty; }
        }
        public override string Name
        {
            get { return "DALTEDOR"; }
        }
        public override string Manufacturer
        {
            get { return "Northwind Surveillance Ltd"; }
        }
        public override string VersionString
        {
            get { return "0.9.9.1"; }
        }
        public override System.Drawing.Image Icon
        {
            get { return _topTreeNodeImage; }
        }
        public override List<ItemNode> ItemNodes
        {
            get { return _itemNodes; }
        }
        public override ICollection<TabPlugin> TabPlugins
        {
            get { return _tabPlugins; }
        }
		public override List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins
		{
			get { return _toolsOptionsDialogPlugins; }
		}
		
		/// <summary>
		/// Each call creates a new HelpPage and keeps a reference to it.
		/// </summary>
		public override System.Windows.Forms.UserControl GenerateUserControl()
        {
			_treeNodeInfoUserControl = new HelpPage();
			return _treeNodeInfoUserControl;
        }

		public override bool UserControlFillEntirePanel
        {
            get { return false; }
        }
        #endregion
		
        #region ClientPluginDefinition override properties
		/// <summary>
		/// Returns _viewItemPlugin, which Init fills, not the _viewItemPlugins list that startup
		/// fills.
		/// </summary>
		public override List<ViewItemPlugin> ViewItemPlugins
        {
			get { return _viewItemPlugin; }
		}
		public override System.Collections.ObjectModel.Collection<SettingsPanelPlugin> SettingsPanelPlugins
        {
			get { return _settingsPanelPlugins; }
		}
		public override List<SidePanelPlugin> SidePanelPlugins
        {
			get { return _sidePanelPlugins; }
		}
		public override List<WorkSpacePlugin> WorkSpacePlugins
        {
			get { return _workSpacePlugins; }
		}
		public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins
        {
			get { return _viewItemToolbarPlugins; }
		}
		public override List<WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins
        {
			get { return _workSpaceToolbarPlugins; }
		}
		public override List<ViewLayout> ViewLayouts
        {
			get { return _viewLayouts; }
		}
		public override List<BackgroundPlugin> BackgroundPlugins
        {
			get { return _backgroundPlugins; }
		}
		#endregion
		
	 	/// <summary>
	 	/// A message without data, or one that arrives after Close has cleared MessageComm, sends
	 	/// nothing.
	 	/// </summary>
	 	object ShownWorkSpaceChangedIndication(VideoOS.Platform.Messaging.Message message, FQID destination, FQID sender)
		{
			if(message.Data != null)
			{
				if(Global.global.Instance.MessageComm != null)
				{
					// Whenever the shown workspace changes, the client sends itself an empty
					// Alarm, which DaltedorLSalarmViewerMessageHandler treats as a request to open the
					// alarm view.
					Global.global.Instance.MessageComm.TransmitMessage(new VideoOS.Platform.Messaging.Message(DaltedorLSalarmViewerMessage, new VideoOS.Platform.Data.Alarm()), null, null, null);
				}
			}

			return null;
		}
        
        /// <summary>
        /// Does nothing while bLsEnabled is false. Otherwise it dispatches on the exact runtime
        /// type of message.Data: null opens the alarm view without an alarm, an Alarm updates the
        /// geometry and opens the view for that alarm, and a Rectangle closes the view. Any other
        /// type falls through to return null. Window work is posted to the UI thread through
        /// CallOnUiThread.
        /// </summary>
        object DaltedorLSalarmViewerMessageHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
        {	// test values for window
        	string	sGeometryDefault = "50,50,600,400";	// default width and height
	        System.Text.RegularExpressions.Match m	= System.Text.RegularExpressions.Regex.Match(sGeometryDefault, @"(\d+),\s*(\d+),\s*(\d+),(\d+)");

        	if(!Global.global.Instance.bLsEnabled )  return null;

		    try
		    {
           		if(dest != null)
				{
                    System.Diagnostics.Trace.WriteLine("DaltedorLSalarmViewerMessageHandler Destination " + dest.ToString());
				}
           		if(source != null)
				{
                    System.Diagnostics.Trace.WriteLine("DaltedorLSalarmViewerMessageHandler Source " + source.ToString());
				}

           		// A message with no data opens the alarm view window without passing an alarm.
           		if(message.Data == null)
				{
                    System.Diagnostics.Trace.WriteLine("DaltedorLSalarmViewerMessageHandler alarm empty");
					VideoOS.Platform.ClientControl.Instance.CallOnUiThread(() => windowAndViewManager.Instance.buildAlarmViewWindow());
 				}
				else if(message.Data.GetType() == typeof(VideoOS.Platform.Data.Alarm))
				{
					// The geometry is read again on every alarm, so values written with
					// writeDaltedorIniEntry take effect without a restart; if the key is missing,
					// the previous rectangle stays.
					if(m_pIniDaltedor.KeyExists("Geometry","AlarmView")) 
					{
						string	sGeometry	= m_pIniDaltedor.Read("Geometry","AlarmView");
				        m	= System.Text.RegularExpressions.Regex.Match(sGeometry, @"(-?\d+),\s*(-?\d+),\s*(-?\d+),(-?\d+)");
				        if(m.Groups.Count > 4)
						{
							int p_x = Int32.Parse(m.Groups[1].Value);
							int p_y = Int32.Parse(m.Groups[2].Value);
							int p_w = Int32.Parse(m.Groups[3].Value);
							int p_h = Int32.Parse(m.Groups[4].Value);
					        Global.global.Instance.AlarmViewRect = new Rectangle(p_x, p_y, p_w, p_h);
						}
				    }
					if(Global.global.Instance.WVM != null)
					{
						// The window named "((AlarmView))" is resized to the current geometry
						// before the view is built.
						Global.global.Instance.WVM.setWindowRect("((AlarmView))", Global.global.Instance.AlarmViewRect);
					}
					        		
           			System.Diagnostics.Trace.WriteLine("DaltedorLSalarmViewerMessageHandler alarm " + message.Data.ToString());

					// The lambda captures the message and passes Data cast to Alarm.
					VideoOS.Platform.ClientControl.Instance.CallOnUiThread(() => windowAndViewManager.Instance.buildAlarmViewWindow(message.Data as VideoOS.Platform.Data.Alarm));

	        		return null;
				}
				else if(message.Data.GetType() == typeof(System.Drawing.Rectangle))
				{
           			System.Diagnostics.Trace.WriteLine("DaltedorLSalarmViewerMessageHandler close " + message.Data.ToString());

					VideoOS.Platform.ClientControl.Instance.CallOnUiThread(() => windowAndViewManager.Instance.closeAlarmViewWindow());

	        		return null;
				}
			}
	 	    catch (Exception ex1)
	 	    {
                // The exception is traced and shown, and the handler still returns null.
                System.Diagnostics.Trace.WriteLine("DaltedorLSalarmViewerMessageHandler " + ex1.ToString());
                EnvironmentManager.Instance.ExceptionDialog("DaltedorLSalarmViewerMessageHandler", ex1);
        	}

            return null;
        }
		
	 	object ViewItemControlCommandHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
		{
			try
			{
			}
            catch (Exception ex1)
            {
                EnvironmentManager.Instance.ExceptionDialog("SelectedCameraChangedIndicationHandler", ex1);
			}

            return null;
            
		}

        /// <summary>
        /// Depth-first walk that stores every non-folder TriggerEvent item in the global event
        /// list, keyed by its ObjectId string, and descends only into items that are not such
        /// events. An exception in a nested call is caught there, so the parent level keeps going.
        /// </summary>
        private void CheckEventChildren(Item parent)
        {
            try
            {
                List<Item> collection = parent.GetChildren();
                if(collection != null)
                {
                    foreach(Item item in collection)
                    {
						if(item.FQID.Kind == Kind.TriggerEvent && item.FQID.FolderType == VideoOS.Platform.FolderType.No)
		                {
		    				Global.global.Instance.m_mEventList[item.FQID.ObjectId.ToString()] = item;
						}
						else
						{
                        	if(item.HasChildren != HasChildren.No)	 CheckEventChildren(item);
						}
                    }
                }
            }
            catch (Exception ex1)
            {
                System.Diagnostics.Trace.WriteLine("Error in CheckChildren(item) " + ex1.ToString());
			}
		}
        /// <summary>
        /// bClear is honoured only on the top call, because recursion passes false. For example,
        /// CheckChildren(root, Kind.Camera, d, true) clears d once and then collects matching items
        /// from every level into it; a duplicate ObjectId keeps the last item found.
        /// </summary>
        private void CheckChildren(Item parent, Guid kindGuid, Dictionary<string, Item> dic, bool bClear)
        {
            try
            {
				if(bClear)	dic.Clear();
                List<Item> collection = parent.GetChildren();
                if(collection != null)
                {
                    foreach(Item item in collection)
                    {
						if(item.FQID.Kind == kindGuid && item.FQID.FolderType == VideoOS.Platform.FolderType.No)
		                {
		    				dic[item.FQID.ObjectId.ToString()] = item;
						}
						else
						{
                        	if(item.HasChildren != HasChildren.No)	 CheckChildren(item, kindGuid, dic, false);
						}
                    }
                }
            }
            catch (Exception ex1)
            {
                System.Diagnostics.Trace.WriteLine("Error in CheckChildren(item) " + ex1.ToString());
			}
		}
        /// <summary>
        /// Collects non-folder cameras from every level into the global camera list keyed by
        /// ObjectId string; the list is not cleared first, so entries from earlier walks remain.
        /// </summary>
        private void CheckChildren(Item parent)
        {
            try
            {
                List<Item> collection = parent.GetChildren();
                if(collection != null)
                {
                    foreach(Item item in collection)
                    {
						if(item.FQID.Kind == Kind.Camera && item.FQID.FolderType == VideoOS.Platform.FolderType.No)
		                {
		    				Global.global.Instance.m_mCameraList[item.FQID.ObjectId.ToString()] = item;
						}
						else
						{
                        	if(item.HasChildren != HasChildren.No)	 CheckChildren(item);
						}
                    }
                }
            }
            catch (Exception ex1)
            {
                System.Diagnostics.Trace.WriteLine("Error in CheckChildren(item) " + ex1.ToString());
			}
		}
		
		/// <summary>
		/// Safe to call before startup or with logging disabled, because a null m_pLogFile makes it
		/// do nothing.
		/// </summary>
		public void addToLog(string sMessage)
		{
			if(m_pLogFile != null)
			{
				m_pLogFile.addToLog(sMessage);
			}
		}
        /// <summary>
        /// The key is the chain of folder names, each preceded by '^', plus a trailing '^'.
        /// Starting with path "" and a view inside folders A then B gives key "^A^B^". Views in the
        /// same folder share one key, so m_mViewList keeps only the last, while m_mAllViewList
        /// keeps them all.
        /// </summary>
        private void CheckChildren(Item parent, string path)
        {
            try
            {
                List<Item> collection = parent.GetChildren();
                if(collection != null)
                {
                    foreach(Item item in collection)
                    {
						if(item.FQID.Kind == Kind.View && item.FQID.FolderType == VideoOS.Platform.FolderType.No)
		                {
							m_mViewList[path + "^"] = item;

							m_mAllViewList.Add(item);
						}
						else
						{
                        	if(item.HasChildren != HasChildren.No)	 CheckChildren(item, path + "^" + item.Name);
						}
                    }
                }
            }
            catch (Exception ex1)
            {
                System.Diagnostics.Trace.WriteLine("Error in CheckChildren(item,String) " + ex1.ToString());
			}
		}
	}
}
