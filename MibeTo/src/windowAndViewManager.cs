/*
 * Keeps alarm view windows and their rectangles in one shared instance, and turns
 * semicolon-separated text commands into view changes in the VideoOS.Platform client. Alarm views
 * are registered by name with a rectangle through addAlarmViewWindow. The build, clear and close
 * methods then run across every registered alarmView, and each method except close first registers
 * a default view under "((AlarmView))" if none exists. checkView parses a command and looks for a
 * matching view among the configured windows. It then gives that view a new layout, registers an
 * alarm view, or creates a view and opens it in a floating window. Views it creates live under a
 * temporary group item held in Global.global.Instance, and saves and messages are passed through
 * ClientControl.Instance.CallOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform.UI;

namespace MibeTo
{
    /// <summary>
    /// Singleton that is reached through Instance; the constructor also publishes the object as
    /// Global.global.Instance.WVM, so the first Instance access sets that field.
    /// </summary>
    public class windowAndViewManager
    {
        private static windowAndViewManager instance = null;

        /// <summary>
        /// Camera ids of the last alarm; closeAlarmViewWindow resets this to empty when no alarm
        /// view is registered.
        /// </summary>
        private string[] m_saLastAlarmCameraIds = new string[0];
        /// <summary>
        /// Rectangles keyed by view or window name; the "((AlarmView))" key is the one the build,
        /// clear and close methods read for every alarm view.
        /// </summary>
        private Dictionary<string, System.Drawing.Rectangle> m_mWindowsRects = new Dictionary<string, System.Drawing.Rectangle>();

        /// <summary>
        /// Registered alarm views keyed by name; all the build, clear and close calls are applied
        /// to each entry in turn.
        /// </summary>
        Dictionary<string, alarmView> m_dAlarmViewViews = new Dictionary<string, alarmView>();
        /// <summary>
        /// Alarm id that addAlarmViewWindow builds once a view exists, then resets to empty; an
        /// empty string means nothing is pending.
        /// </summary>
        private string m_sLastAlarmId = "";
        /// <summary>
        /// Views created for floating windows by checkView, keyed by the window name taken from the
        /// command.
        /// </summary>
        private Dictionary<string, ViewAndLayoutItem> m_mViewAndLayoutItems = new Dictionary<string, ViewAndLayoutItem>();
        /// <summary>
        /// Floating window FQIDs returned by OpenFloatingWindow, keyed by the window name from the
        /// command.
        /// </summary>
        Dictionary<string, FQID> m_dNameWindowFQID = new Dictionary<string, FQID>();
        Dictionary<FQID, FQID> m_dWindowFQIDscreenFQID = new Dictionary<FQID, FQID>();

        /// <summary>
        /// Last layout key applied per window name; checkView only rebuilds a found view when its
        /// name is here with a different layout.
        /// </summary>
        Dictionary<string, string> m_dNameLayout = new Dictionary<string, string>();

        private windowAndViewManager()
        {
            Global.global.Instance.WVM = this;
        }

        /// <summary>
        /// Created lazily on first access with a plain null check and no locking.
        /// </summary>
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

        ~windowAndViewManager()
        {
        }

        /// <summary>
        /// Runs SendMessage inside CallOnUiThread and hands back whatever the lambda stored in
        /// response, which stays null if the lambda has not run by the time CallOnUiThread returns.
        /// </summary>
        private Collection<object> SendMessageOnUiThread(Message message)
        {
            Collection<object> response = null;

            ClientControl.Instance.CallOnUiThread(
                () => { response = EnvironmentManager.Instance.SendMessage(message); });
            return response;
        }

        /// <summary>
        /// An unknown name yields an empty Rectangle, with all of X, Y, Width and Height equal to
        /// 0, rather than an exception.
        /// </summary>
        public System.Drawing.Rectangle getWindowRect(string name)
        {
            if (m_mWindowsRects.ContainsKey(name)) return m_mWindowsRects[name];

            return new System.Drawing.Rectangle();
        }

        /// <summary>
        /// Reads the minimized flag of the registered alarmView; a name with no alarm view counts
        /// as not minimized.
        /// </summary>
        public bool isMinimized(string name)
        {
            if (m_dAlarmViewViews.ContainsKey(name))
            {
                return m_dAlarmViewViews[name].m_bViewMinimized;
            }
            return false;
        }

        /// <summary>
        /// Adds or overwrites the entry for the name; the result is always true.
        /// </summary>
        public bool setWindowRect(string name, System.Drawing.Rectangle rect)
        {
            m_mWindowsRects[name] = rect;

            return true;
        }




        public void closeAlarmWindow()
        {
            closeAlarmViewWindow();
        }



        /// <summary>
        /// Unescapes repeatedly until the text stops changing, so multiply encoded input is fully
        /// decoded, for example "%2541" becomes "%41" and then "A".
        /// </summary>
        private static string DecodeUrlString(string url)
        {
            string newUrl;
            while ((newUrl = Uri.UnescapeDataString(url)) != url)
                url = newUrl;
            return newUrl;
        }

        /// <summary>
        /// Registers an alarm view under the name if it is new, and always replaces that name's
        /// rectangle.
        /// </summary>
        public void addAlarmViewWindow(string name, System.Drawing.Rectangle rect)
        {
            Trace.WriteLine(">>>>>>>>>>>> addAlarmViewWindow(name,rect) " + Thread.CurrentThread.ManagedThreadId);
            if (!m_dAlarmViewViews.ContainsKey(name))
            {
                m_dAlarmViewViews[name] = new alarmView(this);
            }
            m_mWindowsRects[name] = rect;
            // The views are built with the rectangle under the default key, so a view registered
            // under its own name leaves the configured alarm view rectangle there.
            if (!m_mWindowsRects.ContainsKey("((AlarmView))")) m_mWindowsRects["((AlarmView))"] = Global.global.Instance.AlarmViewRect;
            // Builds the pending alarm now that a view exists, and clears the id so it is built
            // only once.
            if (m_sLastAlarmId != "") buildAlarmViewWindow(m_sLastAlarmId);
            m_sLastAlarmId = "";
        }


        



        /// <summary>
        /// Wraps the string overload with logging. That overload catches its own exceptions, so
        /// this catch only sees errors raised outside it.
        /// </summary>
        public void buildAlarmViewWindow(string sAlarmId, 
                                         string sAlarmDefinitionObjectid,  
                                         Int32 iShowAlertCam)
        {
            Trace.WriteLine(">>>>>>>>>>>> clearAlarmViewWindow(id,def,cam) " + Thread.CurrentThread.ManagedThreadId);

            try
            {
                buildAlarmViewWindow(sAlarmId);
            }
            catch (Exception e)
            {
                string s = "";
                if (e.InnerException != null)
                {
                    if (e.InnerException.Message != null) s = " (" + e.InnerException.Message.ToString() + ")";
                }
                Trace.WriteLine("ERROR buildAlarmViewWindow(" + sAlarmId + "(sAlarmId) " + sAlarmDefinitionObjectid + "(sAlarmDefinitionObjectid) " +  e.Message.ToString());

                return;
            }
        }



        /// <summary>
        /// Loads the alarm through an alarm client for the master site's server. An id that is not
        /// in GUID format throws in new Guid, and that error is logged here rather than raised.
        /// </summary>
        public void buildAlarmViewWindow(string sAlarmId)
        {
            Trace.WriteLine(">>>>>>>>>>>> clearAlarmViewWindow(sAlarmId) " + Thread.CurrentThread.ManagedThreadId);
            try
            {
                AlarmClientManager alarmClientManager = new AlarmClientManager();
                IAlarmClient alarmClient = alarmClientManager.GetAlarmClient(EnvironmentManager.Instance.MasterSite.ServerId);
                Alarm al = alarmClient.Get(new Guid(sAlarmId));
                // A lookup that yields no alarm is only logged, and no window is built.
                if (al != null) buildAlarmViewWindow(al);
                else Trace.WriteLine("ERROR finding Alarm for sAlarmId" + sAlarmId);
            }
            catch (Exception e)
            {
                string s = "";
                if (e.InnerException != null)
                {
                    if (e.InnerException.Message != null) s = " (" + e.InnerException.Message.ToString() + ")";
                }
                Trace.WriteLine("ERROR buildAlarmViewWindow(String sAlarmId '" + sAlarmId + "' \n " + e.Message.ToString() + "\n" + s);
                return;
            }

        }



        /// <summary>
        /// Builds every registered view without alarm data, with a 5,5 argument pair. If none
        /// exists, a default one is first registered with the configured AlarmViewRect.
        /// </summary>
        public void buildAlarmViewWindow()
        {
            Trace.WriteLine(">>>>>>>>>>>> buildAlarmViewWindow() " + Thread.CurrentThread.ManagedThreadId);
            string kName = "((AlarmView))";
            if (m_dAlarmViewViews.Count == 0) addAlarmViewWindow(kName, Global.global.Instance.AlarmViewRect); 
            foreach (string sName in m_dAlarmViewViews.Keys)
            {
                // Every registered view is built with the rectangle stored under kName, not under
                // its own name; addAlarmViewWindow puts one there.
                m_dAlarmViewViews[sName].buildWindow(m_mWindowsRects[kName], "Alarm-Ansicht mit Sequenzen", 5, 5);
            }
        }


        /// <summary>
        /// Same fan-out as the parameterless build, but calls clearWindow on each view with the
        /// kName rectangle.
        /// </summary>
        public void clearAlarmViewWindow()
        {
            Trace.WriteLine(">>>>>>>>>>>> clearAlarmViewWindow() " + Thread.CurrentThread.ManagedThreadId);
            string kName = "((AlarmView))";
            if (m_dAlarmViewViews.Count == 0) addAlarmViewWindow(kName, Global.global.Instance.AlarmViewRect); 
                foreach (string sName in m_dAlarmViewViews.Keys)
                    m_dAlarmViewViews[sName].clearWindow(m_mWindowsRects[kName], "Alarm-Ansicht mit Sequenzen", 5, 5);
        }


        /// <summary>
        /// A null alarm falls back to the parameterless build. Otherwise each view is built with
        /// the alarm and a 0,0 argument pair instead of 5,5.
        /// </summary>
        public void buildAlarmViewWindow(VideoOS.Platform.Data.Alarm alarm)
        {
            Trace.WriteLine(">>>>>>>>>>>> buildAlarmViewWindow(alarm) " + Thread.CurrentThread.ManagedThreadId);
            if (alarm == null)
            {
                buildAlarmViewWindow();
            }
            else
            {
                string kName = "((AlarmView))";
                if (m_dAlarmViewViews.Count == 0) addAlarmViewWindow(kName, Global.global.Instance.AlarmViewRect);
                foreach (string sName in m_dAlarmViewViews.Keys)
                {
                    m_dAlarmViewViews[sName].buildWindow(alarm, m_mWindowsRects[kName], "Alarm-Ansicht mit Sequenzen", 0, 0);
                }
            }
        }


        /// <summary>
        /// Unlike build and clear, this does not register a default view. With no views it only
        /// resets the stored camera ids, otherwise each view is closed with no camera ids and an
        /// empty title.
        /// </summary>
        public void closeAlarmViewWindow()
        {
            Trace.WriteLine(">>>>>>>>>>>> closeAlarmViewWindow() " + Thread.CurrentThread.ManagedThreadId);
            string kName = "((AlarmView))";
            if (m_dAlarmViewViews.Count == 0) m_saLastAlarmCameraIds = new string[0]; 
            else
            {
                foreach (string sName in m_dAlarmViewViews.Keys)
                    m_dAlarmViewViews[sName].closeWindow(new string[0], m_mWindowsRects[kName], ""); 
            }
        }








        /// <summary>
        /// Lazily creates the temporary group item and its "active" child folder, which hold every
        /// view created below.
        /// </summary>
        public void checkView(string msg)
        {
            if (Global.global.Instance.m_ciTempGroupItem == null) Global.global.Instance.m_ciTempGroupItem = ClientControl.Instance.CreateTemporaryGroupItem("MibeTo Temporär");
            if (Global.global.Instance.m_ciGroupItemNew == null) Global.global.Instance.m_ciGroupItemNew = Global.global.Instance.m_ciTempGroupItem.AddChild("active", Kind.View, FolderType.UserDefined);

            // Set to the window named "Hauptfenster" or "Main Window" if one is seen while
            // scanning.
            Item hauptFensterItem = null;
            try
            {
                // Message format: name;layout[;index;x;y;width;height]. Name is URL-decoded and
                // layout lowercased. Seven or more fields mark a floating-window command
                // (isSetView false). A non-numeric number field throws and the outer catch logs
                // it.
                string[] saMsg = msg.Split(new char[] { ';' });
                string s_MessageName = "";
                string s_WindowName = "";
                string s_WindowLayout = "";
                int iMf_xpos = -1;
                int iMf_ypos = -1;
                int iMf_width = -1;
                int iMf_height = -1;
                int iVw_index = -1;
                bool isSetView = true;
                // With a single field, name and layout stay empty.
                if (saMsg.Count() > 1)
                {
                    s_MessageName = DecodeUrlString(saMsg[0]);
                    s_WindowName = DecodeUrlString(saMsg[0]);
                    s_WindowLayout = saMsg[1].ToLower();
                }

                if (saMsg.Count() > 6)
                {
                    iVw_index = Convert.ToInt32(saMsg[2]);
                    iMf_xpos = Convert.ToInt32(saMsg[3]);
                    iMf_ypos = Convert.ToInt32(saMsg[4]);
                    iMf_width = Convert.ToInt32(saMsg[5]);
                    iMf_height = Convert.ToInt32(saMsg[6]);
                    isSetView = false;
                }

                Item viewItem = null;
                Item windowItem = null;
                bool bfoundView = false;

                // Scans every configured window for the first view matching the command; later
                // windows are still visited only to record the main window.
                List<Item> windows = Configuration.Instance.GetItemsByKind(Kind.Window);
                foreach (Item window in windows)
                {
                    System.Drawing.Rectangle windowRect = new System.Drawing.Rectangle();
                    if (window.Properties.ContainsKey("Location.X")
                        && window.Properties.ContainsKey("Location.Y")
                        && window.Properties.ContainsKey("Size.Width")
                        && window.Properties.ContainsKey("Size.Height"))
                    {
                        // Int32.Parse throws on non-numeric property text, which aborts the whole
                        // command through the outer catch.
                        int x = Int32.Parse(window.Properties["Location.X"]);
                        int y = Int32.Parse(window.Properties["Location.Y"]);
                        int w = Int32.Parse(window.Properties["Size.Width"]);
                        int h = Int32.Parse(window.Properties["Size.Height"]);
                        windowRect = new System.Drawing.Rectangle(new System.Drawing.Point(x, y), new System.Drawing.Size(w, h));
                    }

                    if ((window.Name == "Hauptfenster" || window.Name == "Main Window"))
                    {
                        hauptFensterItem = window;
                    }

                    if (bfoundView) continue;

                    if (window.HasChildren == HasChildren.No) continue;

                    List<Item> views = window.GetChildren();

                    foreach (Item view in views)
                    {
                        if (bfoundView) continue;

                        // The empty branch falls through into the block after the else-if, so both
                        // cases mark the view as found. Either the alarm view is enabled, the view
                        // name starts with "alarm-ansicht mit" and the name is "((recherche))", or
                        // the view's ObjectId or case-insensitive name equals the name.
                        if (Global.global.Instance.AlarmViewEnabled && view.Name.ToLower().StartsWith("alarm-ansicht mit") && s_MessageName.ToLower() == "((recherche))")
                        {

                        }
                        else if (!(view.FQID.ObjectId.ToString() == s_MessageName) && view.Name.ToLower() != s_MessageName.ToLower()) continue;
                        {
                            bfoundView = true;

                            viewItem = view;
                            windowItem = window;
                        }
                    }
                }

                // A found view is only reworked when its name already has a recorded layout that
                // differs from the requested one. Example: "Cam%20Wall;2x2" with "1x1" recorded
                // for "Cam Wall" triggers the rebuild, while a first-time or same-layout request
                // does nothing.
                if (bfoundView)
                {
                    if (m_dNameLayout.ContainsKey(s_WindowName))
                    {
                        if (m_dNameLayout[s_WindowName] != s_WindowLayout)
                        {
                            Dictionary<string, string> screen_properties = viewItem.Properties;

                            MultiWindowCommandData data;

                            data = new MultiWindowCommandData();
                            data.MultiWindowCommand = "SetViewInWindow";
                            data.Window = windowItem.FQID;


                            // An interim view named "temp" is put into the window first, so the
                            // view under the window name can be removed and recreated with the new
                            // layout while the window still shows a view.
                            ViewAndLayoutItem viewToTrade = Global.global.Instance.m_ciGroupItemNew.AddChild("temp", Kind.View, FolderType.No) as ViewAndLayoutItem;
                            // The "1x1" key must exist in m_dLayouts; an unknown layout key keeps
                            // this default.
                            viewToTrade.Layout = Global.global.Instance.m_dLayouts["1x1"];

                            if (Global.global.Instance.m_dLayouts.ContainsKey(s_WindowLayout)) viewToTrade.Layout = Global.global.Instance.m_dLayouts[s_WindowLayout];

                            m_dNameLayout[s_WindowName] = s_WindowLayout;

                            ClientControl.Instance.CallOnUiThread(() => viewToTrade.Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());

                            // The view is looked up again by name after saving, and its FQID is
                            // what SetViewInWindow receives.
                            Item itemTemp = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals("temp"));

                            data.View = itemTemp.FQID;
                            Collection<object> responses1 = SendMessageOnUiThread
                            (new Message(MessageId.SmartClient.MultiWindowCommand, data));

                           try
                             {
                             // Removes the old view carrying the window name; a failure here is
                             // logged and the rebuild continues.
                             itemTemp = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(s_WindowName));
                             if (itemTemp != null) Global.global.Instance.m_ciGroupItemNew.RemoveChild(itemTemp);
                             }
                             catch (Exception ex)
                             {
                                 Trace.WriteLine(ex.ToString());
                             }

                            ClientControl.Instance.CallOnUiThread(() => viewToTrade.Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());

                            // create new view - right layout
                            viewToTrade = Global.global.Instance.m_ciGroupItemNew.AddChild(s_WindowName, Kind.View, FolderType.No) as ViewAndLayoutItem;

                            viewToTrade.Layout = Global.global.Instance.m_dLayouts["1x1"];
                            if (Global.global.Instance.m_dLayouts.ContainsKey(s_WindowLayout)) viewToTrade.Layout = Global.global.Instance.m_dLayouts[s_WindowLayout];

                            m_dNameLayout[s_WindowName] = s_WindowLayout;

                            ClientControl.Instance.CallOnUiThread(() => viewToTrade.Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());

                            itemTemp = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(s_WindowName));

                            data.View = itemTemp.FQID;
                            responses1 = SendMessageOnUiThread
                            (new Message(MessageId.SmartClient.MultiWindowCommand, data));

                            try
                            {
                                // The interim "temp" view is no longer shown and is removed.
                                itemTemp = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals("temp"));
                                if (itemTemp != null) Global.global.Instance.m_ciGroupItemNew.RemoveChild(itemTemp);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.ToString());
                            }

                            ClientControl.Instance.CallOnUiThread(() => viewToTrade.Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());
                        }
                    }
                }
                else if (!isSetView && s_WindowLayout == "recherche")
                {
                    if (Global.global.Instance.AlarmViewEnabled) Instance.addAlarmViewWindow(s_WindowName, new System.Drawing.Rectangle(new System.Drawing.Point(iMf_xpos, iMf_ypos), new System.Drawing.Size(iMf_width, iMf_height)));
                }
                else if (!isSetView && s_WindowLayout != "recherche" && s_WindowLayout != "alarm")
                {
                    // remove old and create new
                    try
                    {
                        Item itemTemp = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(s_WindowName));
                        if (itemTemp != null) Global.global.Instance.m_ciGroupItemNew.RemoveChild(itemTemp);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }

                    // The floating window goes on the first configured screen; if there is none,
                    // data.Screen is left unset.
                    Item screenItem = Configuration.Instance.GetItemsByKind(Kind.Screen).FirstOrDefault();

                    // create new view - right layout
                    ViewAndLayoutItem viewToTrade = Global.global.Instance.m_ciGroupItemNew.AddChild(s_WindowName, Kind.View, FolderType.No) as ViewAndLayoutItem;
                    // Recording the view and its layout here lets a later command with the same
                    // name and a different layout take the rebuild branch above.
                    m_mViewAndLayoutItems[s_WindowName] = viewToTrade;

                    viewToTrade.Layout = Global.global.Instance.m_dLayouts["1x1"];
                    if (Global.global.Instance.m_dLayouts.ContainsKey(s_WindowLayout)) viewToTrade.Layout = Global.global.Instance.m_dLayouts[s_WindowLayout];

                    m_dNameLayout[s_WindowName] = s_WindowLayout;

                    ClientControl.Instance.CallOnUiThread(() => viewToTrade.Save());
                    ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());

                    // The first configured window is used as the window for the OpenFloatingWindow
                    // command.
                    Item firstWindowItem = Configuration.Instance.GetItemsByKind(Kind.Window).FirstOrDefault();
                    Item newViewItem = Global.global.Instance.m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(s_WindowName));


                    // Clears the shared view-to-camera map held in Global.global.Instance before
                    // the new window opens.
                    Global.global.Instance.m_View_Camera.Clear();





                    MultiWindowCommandData data = new MultiWindowCommandData();
                    if (screenItem != null) data.Screen = screenItem.FQID;
                    data.Window = firstWindowItem.FQID;
                    data.View = newViewItem.FQID;
                    data.X = iMf_xpos;
                    data.Y = iMf_ypos;
                    data.Height = iMf_height;
                    data.Width = iMf_width;
                    data.MultiWindowCommand = "OpenFloatingWindow";
                    // Position and size come straight from the command fields.
                    data.PlaybackSupportedInFloatingWindow = false;

                    Collection<object> responses = SendMessageOnUiThread
                    (new Message(MessageId.SmartClient.MultiWindowCommand, data));

                    // The first response is taken as the new window's FQID and stored by name and,
                    // when a screen was found, mapped to that screen.
                    if (responses.Count() > 0)
                    {
                        FQID floatingWindowFQID = responses[0] as FQID;
                        if (screenItem != null) m_dWindowFQIDscreenFQID[floatingWindowFQID] = screenItem.FQID;
                        m_dNameWindowFQID[s_WindowName] = floatingWindowFQID;
                    }


                }				
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Single-level escape, the counterpart of one DecodeUrlString pass.
        /// </summary>
        private static string EncodeStringUrl(string url)
        {
            return Uri.EscapeDataString(url);
        }
    }
}
