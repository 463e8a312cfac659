/*
 * Turns text commands into the client's video windows and views, and keeps the on-screen geometry
 * of alarm windows by name. checkView splits a semicolon-separated command and looks through every
 * configured window for a child view matching the given name or object id. If it finds one, it
 * replaces that view's layout by way of a temporary view. Otherwise it records geometry for a
 * Recherche or alarm window, or opens a new floating or full-screen window on a screen picked by
 * index or by largest overlap. Quad-alarm and alarm-cams objects are stored by name, while the
 * alarm viewer is driven only by messages sent through Global's MessageComm. Camera ids and alarm
 * ids that arrive before their window is registered are held and replayed by the matching add
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using VideoOS.Platform.Config;
using VideoOS.Platform.Data;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Login;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform;
using VideoOS.Platform.Client;

using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Message = VideoOS.Platform.Messaging.Message;


namespace DALTEDOR
{
    /// <summary>
    /// Single shared manager, created on first access to Instance; the constructor also publishes
    /// it as Global.global.Instance.WVM, so both routes lead to the same object.
    /// </summary>
    public class windowAndViewManager
    {
        #region singleton
        static windowAndViewManager instance;
        public static windowAndViewManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new windowAndViewManager();
                }
                return instance;
            }
        }
        #endregion singleton

        /// <summary>
        /// Serializable holder that carries an alarm id, an alarm definition object id and a third
        /// field, all as plain strings.
        /// </summary>
        [Serializable]
        public class AlarmViewData
        {
            public string sAlarmid;
            public string sAlarmDefinitionObjectid;
            public string sShowAlertCam;
        }

        static int _viewCounter;

        PlaybackWpfUserControl _playbackWpfUserControl;
        ImageViewerWpfControl _imageViewerControl;
        AudioPlayerControl _audioPlayerControl;
        FQID _playbackFQID;

        /// <summary>
        /// Created only when the first Recherche command with geometry arrives, and then used to
        /// write the alarm view rectangle to the ini file.
        /// </summary>
        private IniFile m_pIniMibeTo = null;

        /// <summary>
        /// Camera ids received by buildAlarmCamsWindows while no alarm-cams window is registered;
        /// addAlarmCamsWindow replays them once and then resets this to an empty array.
        /// </summary>
        private string[] m_saLastAlarmCameraIds = new string[] { };
        /// <summary>
        /// Geometry per window name, filled by setWindowRect and the add methods. The build and
        /// close loops read it with the indexer, so every name in the quad and cams dictionaries
        /// must also be here; the add methods store both together.
        /// </summary>
        private Dictionary<string, Rectangle> m_mWindowsRects = new Dictionary<string, Rectangle>();
        private Dictionary<string, alarmCams> m_dAlarmCamsViews = new Dictionary<string, alarmCams>();
        private Dictionary<string, quadAlarm> m_dQuadAlarmViews = new Dictionary<string, quadAlarm>();
        /// <summary>
        /// Alarm id held by the three-argument buildAlarmViewWindow while the alarm view geometry
        /// is not yet set; an empty string means nothing is pending.
        /// </summary>
        private string m_sLastAlarmId = "";

        /// <summary>
        /// View items that checkView created for newly opened windows, keyed by view name; a later
        /// command with the same name overwrites the entry.
        /// </summary>
        private Dictionary<string, ViewAndLayoutItem> m_mViewAndLayoutItems = new Dictionary<string, ViewAndLayoutItem>();
        /// <summary>
        /// Window FQID returned by the open-window command, keyed by view name; reopening a name
        /// replaces it.
        /// </summary>
        private Dictionary<string, FQID> m_dNameWindowFQID = new Dictionary<string, FQID>();
        /// <summary>
        /// Screen FQID each opened window was placed on, keyed by the window's FQID.
        /// </summary>
        private Dictionary<FQID, FQID> m_dWindowFQIDscreenFQID = new Dictionary<FQID, FQID>();
        /// <summary>
        /// Layout type last applied to each view name. checkView compares the incoming type with
        /// this value to decide whether an existing view needs a new layout.
        /// </summary>
        private Dictionary<string, string> m_dNameLayout = new Dictionary<string, string>();

        private windowAndViewManager()
        {
            // Add our instance to the common singleton repository, for easy access from all
            Global.global.Instance.WVM = this;
        }

        ~windowAndViewManager()
        {

        }

        /// <summary>
        /// Sends a platform message from inside ClientControl.CallOnUiThread and returns the
        /// responses collected there; checkView reads the first response as the FQID of a newly
        /// opened window.
        /// </summary>
        private Collection<object> SendMessageOnUiThread(Message message)
        {
            Collection<object> result = null;
            ClientControl.Instance.CallOnUiThread(() =>
                {
                    result = EnvironmentManager.Instance.SendMessage(message);
                }
            );
            return result;
        }

        /// <summary>
        /// Unknown names give an empty, all-zero Rectangle instead of throwing.
        /// </summary>
        public Rectangle getWindowRect(string name)
        {
            if (m_mWindowsRects.ContainsKey(name)) return m_mWindowsRects[name];
            return new Rectangle();
        }

        /// <summary>
        /// Only alarm-cams windows report a minimized flag; quad-alarm names and unknown names both
        /// give false.
        /// </summary>
        public bool isMinimized(string name)
        {
            if (m_dQuadAlarmViews.ContainsKey(name))
            {
            }
            else
                if (m_dAlarmCamsViews.ContainsKey(name))
                {
                return m_dAlarmCamsViews[name].m_bViewMinimized;
                }
            return false;
        }

        /// <summary>
        /// Adds the rectangle or overwrites an existing one, and always returns true.
        /// </summary>
        public bool setWindowRect(string name, Rectangle rect)
        {
            m_mWindowsRects[name] = rect;
            return true;
        }

        /// <summary>
        /// Closes the quad-alarm windows first, then the alarm-cams windows, then sends the alarm
        /// viewer its close message.
        /// </summary>
        public void closeAlarmWindows()
        {
            closeQuadAlarmWindows();
            closeAlarmCamsWindows();
            closeAlarmViewWindows();
        }

        /// <summary>
        /// Unescapes repeatedly until a pass changes nothing, so text encoded several times comes
        /// back fully. For example, "a%2520b" becomes "a%20b", then "a b", and the third pass
        /// leaves it as it is, which ends the loop.
        /// </summary>
        private static string DecodeUrlString(string url)
        {
            string newUrl;
            while ((newUrl = Uri.UnescapeDataString(url)) != url)
                url = newUrl;
            return newUrl;
        }

        #region QuadAlarm windows
        /// <summary>
        /// A quadAlarm object is created only the first time a name is seen; adding the same name
        /// again just updates its rectangle.
        /// </summary>
        public void addQuadAlarmWindow(string name, Rectangle rect)
        {
            if (!m_dQuadAlarmViews.ContainsKey(name))
                m_dQuadAlarmViews[name] = new quadAlarm(this);
            m_mWindowsRects[name] = rect;
        }

        /// <summary>
        /// Each registered quad view gets empty camera and timestamp arguments together with the
        /// default 10 and 30 seconds; each view handles the closing itself.
        /// </summary>
        public void closeQuadAlarmWindows()
        {
            foreach (string key in m_dQuadAlarmViews.Keys)
            {
                m_dQuadAlarmViews[key].closeWindow("", new string[] { }, "", new Rectangle(), 10, 30);
            }
        }

        /// <summary>
        /// Passes the camera list, timestamp and start flag to every registered quad view along
        /// with that view's stored rectangle; preSeconds and postSeconds default to 10 and 30.
        /// </summary>
        public void buildQuadAlarmWindows(string[] sCameraIdList, string sTimeStamp, bool bStart, int preSeconds = 10, int postSeconds = 30)
        {
            foreach (string key in m_dQuadAlarmViews.Keys)
            {
                m_dQuadAlarmViews[key].buildWindow(key, sCameraIdList, sTimeStamp, bStart, m_mWindowsRects[key], preSeconds, postSeconds);
            }
        }
        #endregion QuadAlarm

        #region AlarmCams windows
        /// <summary>
        /// While no alarm-cams view exists, the list is only stored so addAlarmCamsWindow can
        /// replay it, and a newer list replaces an older one. Once views exist, every view is
        /// rebuilt with its own rectangle.
        /// </summary>
        public void buildAlarmCamsWindows(string[] sCameraIdList)
        {
            if (m_dAlarmCamsViews.Count == 0)
            {
                m_saLastAlarmCameraIds = sCameraIdList;
            }
            else
            {
                foreach (string key in m_dAlarmCamsViews.Keys)
                {
                    m_dAlarmCamsViews[key].buildWindow(sCameraIdList, m_mWindowsRects[key], key);
                }
            }
        }

        /// <summary>
        /// After registering, any pending camera list is replayed to all alarm-cams views and then
        /// cleared, so a stored list is shown at most once.
        /// </summary>
        public void addAlarmCamsWindow(string name, Rectangle rect)
        {
            if (!m_dAlarmCamsViews.ContainsKey(name))
                m_dAlarmCamsViews[name] = new alarmCams(this);
            m_mWindowsRects[name] = rect;
            if (m_saLastAlarmCameraIds.Count() > 0)
                buildAlarmCamsWindows(m_saLastAlarmCameraIds);
            m_saLastAlarmCameraIds = new string[] { };
        }

        /// <summary>
        /// With no views registered, closing simply discards the pending ids, so a window added
        /// later does not show an old alarm.
        /// </summary>
        public void closeAlarmCamsWindows()
        {
            if (m_dAlarmCamsViews.Count == 0)
            {
                m_saLastAlarmCameraIds = new string[] { };
            }
            else
            {
                foreach (string key in m_dAlarmCamsViews.Keys)
                {
                    m_dAlarmCamsViews[key].closeWindow(new string[] { }, m_mWindowsRects[key], key);
                }
            }
        }
        #endregion AlarmCams

        #region AlarmView windows
        /// <summary>
        /// Stores only geometry, since the alarm viewer has no object of its own here. A held alarm
        /// id is replayed once and then cleared.
        /// </summary>
        public void addAlarmViewWindow(string name, Rectangle rect)
        {
            m_mWindowsRects[name] = rect;
            if (m_sLastAlarmId != "")
                buildAlarmViewWindow(m_sLastAlarmId);
            m_sLastAlarmId = "";
        }

        /// <summary>
        /// Stores the id when needed, then hands it to the one-argument overload; the definition
        /// object id appears only in the trace text, and exceptions are logged rather than thrown.
        /// </summary>
        public void buildAlarmViewWindow(string sAlarmId, string sAlarmDefinitionObjectid, int iShowAlertCam)
        {
            try
            {
                // Before the first Recherche view gave the alarm viewer its place, the id is kept
                // for addAlarmViewWindow to replay.
                if (!Global.global.Instance.bAlarmViewGeometrySet)
                    m_sLastAlarmId = sAlarmId;
                buildAlarmViewWindow(sAlarmId);
            }
            catch (Exception exc)
            {
                string errorString = "";
                if (exc.InnerException != null)
                {
                    if (exc.InnerException.Message != null)
                        errorString = " (" + exc.InnerException.Message + ")";
                }
                Trace.WriteLine("ERROR buildAlarmViewWindow(" + sAlarmId + "(sAlarmId) " + sAlarmDefinitionObjectid + "(sAlarmDefinitionObjectid) " + exc.Message);
            }
        }

        /// <summary>
        /// An empty id sends a newly constructed Alarm. Any other id is parsed as a Guid and
        /// fetched from the master site's alarm client. An id that is not a valid Guid, or a failed
        /// lookup, ends in the catch, and then no message is sent.
        /// </summary>
        public void buildAlarmViewWindow(string sAlarmId)
        {
            try
            {
                Alarm alarm = new Alarm();
                if (sAlarmId != "")
                {
                    AlarmClientManager alarmClientManager = new AlarmClientManager();
                    IAlarmClient alarmClient = alarmClientManager.GetAlarmClient(EnvironmentManager.Instance.MasterSite.ServerId);
                    alarm = alarmClient.Get(new Guid(sAlarmId));
                }

                // Every alarm viewer method sends the same "DaltedorLSalarmViewerMessage" id; only
                // the data varies: a fetched Alarm, a new empty Alarm, or a Rectangle.
                Global.global.Instance.MessageComm.TransmitMessage(new Message("DaltedorLSalarmViewerMessage", alarm), null, null, null);
            }
            catch (Exception exc)
            {
                string errorString = "";
                if (exc.InnerException != null)
                {
                    if (exc.InnerException.Message != null)
                        errorString = " (" + exc.InnerException.Message + ")";
                }
                Trace.WriteLine("ERROR buildAlarmViewWindow(String sAlarmId '" + sAlarmId + "' \n " + exc.Message + "\n" + errorString);
            }
        }

        public void buildAlarmViewWindow()
        {
            // send empty alarm to clear alarm windows
            buildAlarmViewWindow("");
        }

        public void clearAlarmViewWindow()
        {
            // send empty alarm to clear alarm windows
            Global.global.Instance.MessageComm.TransmitMessage(new Message("DaltedorLSalarmViewerMessage", new Alarm()), null, null, null);
        }

        /// <summary>
        /// Sends an Alarm object the caller already holds, with no lookup and no exception
        /// handling.
        /// </summary>
        public void buildAlarmViewWindow(Alarm alarm)
        {
            Global.global.Instance.MessageComm.TransmitMessage(new Message("DaltedorLSalarmViewerMessage", alarm), null, null, null);
        }

        /// <summary>
        /// Uses an empty Rectangle as the data instead of an Alarm, on the same message id as the
        /// show and clear calls.
        /// </summary>
        public void closeAlarmViewWindows()
        {
            Global.global.Instance.MessageComm.TransmitMessage(new Message("DaltedorLSalarmViewerMessage", new Rectangle()), null, null, null);
        }
        #endregion AlarmView windows

        /// <summary>
        /// Field 0 is the view name or object id, URL-encoded possibly several times. Field 1 is
        /// the layout type or window kind. Fields 2 to 6 are screen, X, Y, width and height. For
        /// example, "Cam%201;2x2;1;100;50;640;480" gives name "Cam 1", type "2x2", screen 1 (which
        /// requests full screen) and a 640x480 window at 100,50.
        /// </summary>
        public void checkView(string msg)
        {
            #region temporaire group item pour cree une vue
            // The temporary group and its "active" child are created once and kept in Global;
            // every view this method creates or replaces sits under m_ciGroupItemNew.
            if (Global.global.Instance.m_ciTempGroupItem == null)
                Global.global.Instance.m_ciTempGroupItem = ClientControl.Instance.CreateTemporaryGroupItem("DALTEDOR Temporär");

            if (Global.global.Instance.m_ciGroupItemNew == null)
                Global.global.Instance.m_ciGroupItemNew = Global.global.Instance.m_ciTempGroupItem.AddChild("active", Kind.View, FolderType.UserDefined);
            #endregion temporaire group item pour cree une vue

            Item ScreenItem = null;
            Item WindowItem = null;

            bool bfullscreen = false;
            bool bwindowcreated = false;

            try
            {
                // With fewer than two fields, title, name and type stay empty. data[1] is still
                // read below, so a command with no ';' ends up in the catch.
                var data = msg.Split(';');
                string title = "";
                string name = "";
                string type = "";
                int iScreen = -1, iX = -1, iY = -1, iWidth = -1, iHeight = -1;
                bool allescreen = true;
                if (data.Count() > 1)
                {
                    title = DecodeUrlString(data[0]);
                    name = DecodeUrlString(data[0]);
                    type = data[1].ToLower();
                }
                // Seven or more fields mean geometry is present and clear allescreen. Non-numeric
                // values throw into the catch, and any screen number above zero requests a
                // full-screen window.
                if (data.Count() > 6)
                {
                    iScreen = Convert.ToInt32(data[2]);
                    iX = Convert.ToInt32(data[3]);
                    iY = Convert.ToInt32(data[4]);
                    iWidth = Convert.ToInt32(data[5]);
                    iHeight = Convert.ToInt32(data[6]);
                    if (iScreen > 0)
                        bfullscreen = true;
                    allescreen = false;
                }

                // This test compares the decoded field 1 case-sensitively, while the branches
                // below use the lower-cased type. s_recherche_tx keeps field 0 still encoded.
                if (DecodeUrlString(data[1]) == "Recherche")
                {
                    Global.global.Instance.s_recherche_tx = data[0];

                    // The geometry is taken from the first Recherche command that has it: data[3..6]
                    // hold X, Y, W, H. It is written as "X,Y,W,H", for example "100,50,640,480".
                    if (!Global.global.Instance.bAlarmViewGeometrySet && data.Count() > 6)
                    {
                        int AlarmviewX = Convert.ToInt32(data[3]);
                        int AlarmviewY = Convert.ToInt32(data[4]);
                        int AlarmviewW = Convert.ToInt32(data[5]);
                        int AlarmviewH = Convert.ToInt32(data[6]);
                        Global.global.Instance.bAlarmViewGeometrySet = true;

                        // MibeTo/daltedor.ini
                        m_pIniMibeTo = new IniFile("MibeTo\\daltedor.ini");
                        string value = AlarmviewX.ToString() + "," + AlarmviewY.ToString() + "," + AlarmviewW.ToString() + "," + AlarmviewH.ToString();
                        m_pIniMibeTo.Write("Geometry", value, "AlarmView");
                    }

                }
                #region update existant
                Item foundView = null;
                Item foundWindow = null;
                bool viewFound = false;

                // Scans every configured window. The main window, matched by its German or English
                // name, is noted even after a match is found, while child matching stops at the
                // first hit.
                var windows = Configuration.Instance.GetItemsByKind(Kind.Window);
                foreach (Item window in windows)
                {

                    Rectangle rect = new Rectangle();
                    if (window.Properties.ContainsKey("Location.X"))
                    {
                        if (window.Properties.ContainsKey("Location.Y"))
                        {
                            if (window.Properties.ContainsKey("Size.Width"))
                            {
                                if (window.Properties.ContainsKey("Size.Height"))
                                {
                                    var LocX = int.Parse(window.Properties["Location.X"]);
                                    var LocY = int.Parse(window.Properties["Location.Y"]);
                                    var SizeW = int.Parse(window.Properties["Size.Width"]);
                                    var SizeH = int.Parse(window.Properties["Size.Height"]);
                                    rect = new Rectangle(new Point(LocX, LocY), new Size(SizeW, SizeH));
                                }
                            }
                        }
                    }

                    if (window.Name == "Hauptfenster" || window.Name == "Main window")
                    {
                        ScreenItem = window;
                    }
                    if (viewFound)
                    {
                        continue;
                    }
                    if (window.HasChildren == global::VideoOS.Platform.HasChildren.No)
                    {
                        continue;
                    }

                    var children = window.GetChildren();
                    foreach (var child in children)
                    {
                        if (viewFound)
                        {
                            continue;
                        }
                        // A child matches in one of three cases: when the alarm view is enabled,
                        // its name starts with the alarm-view prefix and the title is
                        // "((recherche))" in any case; when its object id string equals the title;
                        // or when its name equals the title ignoring case.
                        if ((Global.global.Instance.AlarmViewEnabled == true && child.Name.ToLower().StartsWith("alarm-ansicht mit") && title.ToLower() == "((recherche))") ||
                            (child.FQID.ObjectId.ToString() == title) ||
                            (child.Name.ToLower() == title.ToLower()))
                        {
                            viewFound = true;
                            foundView = child;
                            foundWindow = window;
                            break;
                        }
                    }
                }
                // A found view is changed only when this manager has already recorded a layout for
                // the name and that layout differs from the new type; views it never recorded are
                // left as they are.
                if (viewFound)
                {
                    // Vue deja existante
                    if (m_dNameLayout.ContainsKey(name))
                    {
                        if (m_dNameLayout[name] != type)
                        {
                            #region create window, view, layout
                            var properties = foundView.Properties;

                            var dataS = new MultiWindowCommandData();
                            dataS.MultiWindowCommand = "SetViewInWindow";
                            dataS.Window = foundWindow.FQID;

                            // The layout is replaced in two passes. First a view named "temp" with
                            // the new layout is put into the window and the old view named name is
                            // removed. Then a new view named name is created, put into the window,
                            // and "temp" is removed. This way the window holds temp while the
                            // named view is deleted and recreated.
                            var viewAndLayoutItemNew = Global.global.Instance.m_ciGroupItemNew.AddChild("temp", Kind.View, FolderType.No) as ViewAndLayoutItem;
                            // "1x1" is the fallback layout, so m_dLayouts must contain it,
                            // otherwise the lookup throws into the outer catch. A known type then
                            // overrides it.
                            viewAndLayoutItemNew.Layout = Global.global.Instance.m_dLayouts["1x1"];
                            if (Global.global.Instance.m_dLayouts.ContainsKey(type))
                                viewAndLayoutItemNew.Layout = Global.global.Instance.m_dLayouts[type];
                            m_dNameLayout[name] = type;
                            ClientControl.Instance.CallOnUiThread(() => viewAndLayoutItemNew.Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());
                            // The saved view is looked up again by name to get its FQID; if it is
                            // not found, the FQID access throws into the outer catch.
                            Item viewInGroup = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals("temp"));
                            dataS.View = viewInGroup.FQID;
                            var result = SendMessageOnUiThread(new Message("SmartClient.MultiWindowCommand", dataS));
                            try
                            {
                                // Errors while removing the old view are only traced, and the swap
                                // goes on.
                                var viewAndLayoutItem = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(name));
                                if (viewAndLayoutItem != null)
                                    Global.global.Instance.m_ciGroupItemNew.RemoveChild(viewAndLayoutItem);
                            }
                            catch (Exception exc)
                            {
                                Trace.WriteLine(exc.ToString());
                            }
                            ClientControl.Instance.CallOnUiThread(() => viewAndLayoutItemNew.Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());
                            // Recreates the view under its real name with the same layout rule, so
                            // later commands still find it by name.
                            viewAndLayoutItemNew = Global.global.Instance.m_ciGroupItemNew.AddChild(name, Kind.View, FolderType.No) as ViewAndLayoutItem;
                            viewAndLayoutItemNew.Layout = Global.global.Instance.m_dLayouts["1x1"];
                            if (Global.global.Instance.m_dLayouts.ContainsKey(type))
                                viewAndLayoutItemNew.Layout = Global.global.Instance.m_dLayouts[type];
                            m_dNameLayout[name] = type;
                            ClientControl.Instance.CallOnUiThread(() => viewAndLayoutItemNew.Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());

                            viewInGroup = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(name));
                            dataS.View = viewInGroup.FQID;
                            result = SendMessageOnUiThread(new Message("SmartClient.MultiWindowCommand", dataS));
                            try
                            {
                                var viewAndLayoutItem = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals("temp"));
                                if (viewAndLayoutItem != null)
                                    Global.global.Instance.m_ciGroupItemNew.RemoveChild(viewAndLayoutItem);
                            }
                            catch (Exception exc)
                            {
                                Trace.WriteLine(exc.ToString());
                            }
                            ClientControl.Instance.CallOnUiThread(() => viewAndLayoutItemNew.Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());
                            #endregion create window, view, layout
                        }
                    }
                }
                else
                if ((!allescreen) && (type == "recherche"))
                {
                    // Recherche geometry goes either to the alarm viewer or to the quad-alarm
                    // registry, depending on AlarmViewEnabled.
                    if (Global.global.Instance.AlarmViewEnabled == true)
                        Instance.addAlarmViewWindow(name, new Rectangle(new Point(iX, iY), new Size(iWidth, iHeight)));
                    else
                        Instance.addQuadAlarmWindow(name, new Rectangle(new Point(iX, iY), new Size(iWidth, iHeight)));
                }
                else
                if ((!allescreen) && (type == "alarm"))
                {
                    // Alarm geometry registers an alarm-cams window and replays any camera ids
                    // held for it.
                    Instance.addAlarmCamsWindow(name, new Rectangle(new Point(iX, iY), new Size(iWidth, iHeight)));
                }
                else
                if ((!allescreen) && (type != "recherche") && (type != "alarm"))
                {
                    // Any other type opens a normal view. The single-camera window of that name is
                    // closed on the LS side with zero geometry, and an existing view with the same
                    // name is removed, so the lookup by name below finds only the new one.
                    Global.global.Instance.DALTEDOR.send2Ls("M^^" + EncodeStringUrl(name) + "^0^0^0^0");    // close single camera window on Alarm form
                    try
                    {
                        var existingView = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(name));
                        if (existingView != null)
                            Global.global.Instance.m_ciGroupItemNew.RemoveChild(existingView);
                    }
                    catch (Exception exc)
                    {
                        Trace.WriteLine(exc.ToString());
                    }
                    #region create window, view, layout

                    // manage floating windows on multiple screens
                    Item ScreenItemSelected = null;
                    // Screens 1 to 8 pick the configured screen at that position; a number beyond
                    // the configured count is turned into 9. Screen 9 picks the monitor with the
                    // largest overlap. Zero, negative values, values above 9 and unresolved cases
                    // fall back to the first screen.
                    var items = Configuration.Instance.GetItemsByKind(Kind.Screen);
                    if (iScreen > 0 && iScreen < 9)
                    {
                        if (iScreen <= items.Count())
                            ScreenItemSelected = items[iScreen - 1];
                        else
                            iScreen = 9;
                    }
                    if (iScreen == 9)
                    {
                        int iArea_maxi = 0;
                        int iScreen_maxi = -1;
                        // Clamps the window's corners into each monitor's working area and
                        // measures what is left. For example, a window at 1800,100 sized 400x300,
                        // on monitors spanning 0–1920 and 1920–3840 with heights of 1040, gives
                        // 120*300 = 36000 on the first and 280*300 = 84000 on the second, so
                        // screen 2 is chosen.
                        for (int i1 = 0; i1 < Screen.AllScreens.Count(); i1++)
                        {
                            int ax_temp = iX;
                            int ay_temp = iY;
                            int ax2_temp = iX + iWidth;
                            int ay2_temp = iY + iHeight;
                            Screen item_temp = Screen.AllScreens[i1];
                            int x3_temp = item_temp.WorkingArea.X;
                            int y3_temp = item_temp.WorkingArea.Y;
                            int x4_temp = item_temp.WorkingArea.X + item_temp.WorkingArea.Width;
                            int y4_temp = item_temp.WorkingArea.Y + item_temp.WorkingArea.Height;

                            // clamp
                            if (ax_temp > x4_temp)
                                ax_temp = x4_temp;
                            if (ax_temp < x3_temp)
                                ax_temp = x3_temp;
                            if (ay_temp > y4_temp)
                                ay_temp = y4_temp;
                            if (ay_temp < y3_temp)
                                ay_temp = y3_temp;
                            if (ax2_temp > x4_temp)
                                ax2_temp = x4_temp;
                            if (ax2_temp < x3_temp)
                                ax2_temp = x3_temp;
                            if (ay2_temp > y4_temp)
                                ay2_temp = y4_temp;
                            if (ay2_temp < y3_temp)
                                ay2_temp = y3_temp;
                            // area
                            int iArea_temp = (ax2_temp - ax_temp) * (ay2_temp - ay_temp);
                            // The comparison is strict, so on a tie the earlier monitor wins, and
                            // a monitor with zero overlap is never chosen.
                            if (iArea_temp > iArea_maxi)
                            {
                                iScreen_maxi = i1 + 1;
                                iArea_maxi = iArea_temp;
                            }
                        }
                        // The Windows screen index is used directly in the configured screen list,
                        // so both lists are taken to be in the same order. A monitor beyond that
                        // list, or no overlap at all, falls back to the first screen below.
                        if (iScreen_maxi > -1)
                            iScreen = iScreen_maxi;  // Set the proper screen by order, matching by Area
                        if (iScreen > 0 && iScreen <= items.Count())
                            ScreenItemSelected = items[iScreen - 1];
                    }

                    // Covers screen 0, negative numbers, numbers above 9 and a failed selection.
                    if (iScreen == 0 || ScreenItemSelected == null)
                    {
                        ScreenItemSelected = Configuration.Instance.GetItemsByKind(Kind.Screen).FirstOrDefault();                   // select windows by number
                    }

                    // The new view gets the same layout rule as the swap path, and its type is
                    // recorded so a later command can detect a layout change.
                    var newViewAndLayoutItem = Global.global.Instance.m_ciGroupItemNew.AddChild(name, Kind.View, FolderType.No) as ViewAndLayoutItem;
                    m_mViewAndLayoutItems[name] = newViewAndLayoutItem;
                    newViewAndLayoutItem.Layout = Global.global.Instance.m_dLayouts["1x1"];
                    if (Global.global.Instance.m_dLayouts.ContainsKey(type))
                        newViewAndLayoutItem.Layout = Global.global.Instance.m_dLayouts[type];
                    m_dNameLayout[name] = type;
                    ClientControl.Instance.CallOnUiThread(() => newViewAndLayoutItem.Save());
                    ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());
                    // The command carries the first configured window together with the new view,
                    // its position and size; the first response is taken as the FQID of the window
                    // that opened.
                    Item FirstWindowItem = Configuration.Instance.GetItemsByKind(Kind.Window).FirstOrDefault();
                    Item viewAndLayoutItem = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(name));

                    Global.global.Instance.m_View_Camera.Clear();
                    var windowData = new MultiWindowCommandData();
                    if (ScreenItemSelected != null)
                        windowData.Screen = ScreenItemSelected.FQID;
                    windowData.Window = FirstWindowItem.FQID;
                    windowData.View = viewAndLayoutItem.FQID;
                    windowData.X = iX;
                    windowData.Y = iY;
                    windowData.Height = iHeight;
                    windowData.Width = iWidth;
                    if (bfullscreen)
                        windowData.MultiWindowCommand = "OpenFullScreenWindow";
                    else
                        windowData.MultiWindowCommand = "OpenFloatingWindow";
                    windowData.PlaybackSupportedInFloatingWindow = false;

                    Collection<object> result = SendMessageOnUiThread(new Message("SmartClient.MultiWindowCommand", windowData));
                    // The screen and name associations are recorded only when the command returned
                    // at least one response.
                    if (result.Count() > 0)
                    {
                        bwindowcreated = true;
                        var fqid = result[0] as FQID;

                        #region record association scree FQID - window FQID
                        // Ici la fenetre est ouverte et on sauve dans window dialog l'association window FQID <--> Screen FQID
                        if (ScreenItemSelected != null)
                            m_dWindowFQIDscreenFQID[fqid] = ScreenItemSelected.FQID;
                        #endregion

                        m_dNameWindowFQID[name] = fqid;
                    }
                    #endregion create window, view, layout
                }
                #endregion update existant
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.ToString());
            }
        }
        /// <summary>
        /// Escapes once, the inverse of a single DecodeUrlString pass; "Cam 1" becomes "Cam%201".
        /// </summary>
        static private string EncodeStringUrl(string url)
        {
            return Uri.EscapeDataString(url);
        }

    }
}
