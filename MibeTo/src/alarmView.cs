/*
 * Builds and drives one floating Smart Client window that shows an alarm as a grid of cells: a
 * header, a live cell, an alarm image cell, two or three loop cells and a footer. buildView
 * creates that layout once per name as a temporary view and caches it, and buildWindow opens a
 * floating window for it or restores the one already open. showWindow fills every cell with a
 * plugin carrying the alarm's camera, texts and time span, then puts the view into the window. The
 * current view and window references are shared by every method; each public entry point calls
 * buildView or buildWindow first when its reference is still null, and closeWindow clears both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace MibeTo
{
    public class alarmView
    {
        /// <summary>
        /// Kept from the constructor argument; nothing in this class reads it again.
        /// </summary>
        windowAndViewManager m_pParent;
        /// <summary>
        /// FQID of the floating window opened by buildWindow, or null before the first open and
        /// after closeWindow.
        /// </summary>
        FQID m_FQIDwindowActual = null;
        string[] m_saCameraIdListActual = new string[] { };
        /// <summary>
        /// Cache of created views keyed by the full view name with its cell-count suffix, such as
        /// "Alarm (4)", plus one shared "leer" entry for the matching empty view.
        /// </summary>
        Dictionary<string, ViewAndLayoutItem> m_dLayoutViewAndLayoutItem = new Dictionary<string, ViewAndLayoutItem>();
        /// <summary>
        /// Public flag that showWindow resets to false after restoring the window.
        /// </summary>
        public bool m_bViewMinimized = false;

        /// <summary>
        /// View currently shown or about to be shown; buildView sets it, and closeWindow clears it
        /// so the next call looks it up in the cache again.
        /// </summary>
        ViewAndLayoutItem m_ViewAndLayoutItemActual = null;
        /// <summary>
        /// First item of kind Window; it is the target window when a new floating window is opened.
        /// </summary>
        FQID m_FirstWindowFQID = null;
        FQID m_FirstScreenFQID = null;

        /// <summary>
        /// Per-cell captions and colours that buildView sets for the chosen layout; showWindow uses
        /// them only when both lengths equal the view's cell count.
        /// </summary>
        private string[] m_saCaption = new string[] { };
        private string[] m_saColor = new string[] { };

        /// <summary>
        /// Plugin instances that showWindow reuses for every alarm as long as the cell count stays
        /// the same.
        /// </summary>
        Client.MibeToalarmViewItemPlugin[] m_arMibeToalarmViewItemPlugins = null;

        public alarmView(windowAndViewManager pParent)
        {
            m_pParent = pParent;
            // Both lookups happen once, so windows or screens added later are not seen by this
            // instance.
            List<Item> allWindows = Configuration.Instance.GetItemsByKind(Kind.Window);
            m_FirstWindowFQID = this.GetFirstOfKind(allWindows, Kind.Window);
            List<Item> allScreens = Configuration.Instance.GetItemsByKind(Kind.Screen);
            m_FirstScreenFQID = this.GetFirstOfKind(allScreens, Kind.Screen);
        }

        ~alarmView()
        {
        }

        private System.Collections.ObjectModel.Collection<object> SendMessageOnUiThread(VideoOS.Platform.Messaging.Message message)
        {
            System.Collections.ObjectModel.Collection<object> objects = null;
            // The result is read right after CallOnUiThread returns, so objects stays null unless
            // the delegate has run by then.
            ClientControl.Instance.CallOnUiThread(delegate { objects = EnvironmentManager.Instance.SendMessage(message); });
            return objects;
        }

        /// <summary>
        /// Returns the FQID of the first item whose kind matches, or null for a null list or no
        /// match.
        /// </summary>
        private FQID GetFirstOfKind(List<Item> items, Guid kind)
        {
            if (items != null)
            {
                foreach (Item item in items)
                {
                    if (item.FQID.Kind == kind)
                        return item.FQID;
                }
            }
            return null;
        }

        public void closeWindow(string[] sCameraIdList, Rectangle rect = new Rectangle(), string sViewName = "")
        {
            try
            {
                // Without an open window there is nothing to close, so the call does nothing; the
                // parameters are not read.
                if (m_FQIDwindowActual != null)
                {
                    MultiWindowCommandData commandData = new MultiWindowCommandData();
                    commandData.View = m_ViewAndLayoutItemActual.FQID;
                    commandData.Window = m_FQIDwindowActual;
                    commandData.MultiWindowCommand = "CloseSelectedWindow";
                    EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", commandData));
                    // Clearing both references makes the next buildWindow open a fresh floating
                    // window instead of restoring the closed one.
                    m_ViewAndLayoutItemActual = null;
                    m_FQIDwindowActual = null;
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("alarmView::closeWindow " + ex.ToString());
            }
        }

        public void buildView(Rectangle windowsRect, String sViewNameIn, int preSeconds = 5, int postSeconds = 5)
        {
            int iMultiWindowViews =Global.global.Instance.AlarmViewViews;
            // Any setting other than 4 or 5 falls back to 4; with 5 and sViewNameIn "Alarm" the
            // cached view is named "Alarm (5)".
            if( iMultiWindowViews != 5 && iMultiWindowViews != 4) iMultiWindowViews = 4;
            string sViewName = sViewNameIn + " ("+ iMultiWindowViews +")";
            if (Global.global.Instance.m_ciTempGroupItem == null)
                Global.global.Instance.m_ciTempGroupItem = ClientControl.Instance.CreateTemporaryGroupItem("MibeTo Temporär");
            if (Global.global.Instance.m_ciGroupItemNew == null)
                Global.global.Instance.m_ciGroupItemNew = Global.global.Instance.m_ciTempGroupItem.AddChild("alarm", Kind.View, FolderType.SystemDefined);
            // The layout is built and saved only the first time a name is seen; later calls just
            // select the cached view.
            if (!m_dLayoutViewAndLayoutItem.ContainsKey(sViewName))
            {
                m_dLayoutViewAndLayoutItem[sViewName] = (ViewAndLayoutItem)Global.global.Instance.m_ciGroupItemNew.AddChild(sViewName, Kind.View, FolderType.No);
                m_dLayoutViewAndLayoutItem["leer"] = (ViewAndLayoutItem)Global.global.Instance.m_ciGroupItemNew.AddChild(sViewName + " leer", Kind.View, FolderType.No);

                // Two extra cells hold the header and footer, so 4 loop-style cells give 6
                // rectangles and 5 give 7.
                Rectangle[] rectangles = new Rectangle[iMultiWindowViews + 2];

                // Coordinates use an 800-wide frame: a 25-high header, then live and alarm cells
                // of 400x300 side by side starting at y 25.
                rectangles[0] = new Rectangle(0, 0, 800,25); //header
                rectangles[1] = new Rectangle(0, 25, 400, 300); //live
                rectangles[2] = new Rectangle(400, 25, 400, 300); //alarm

                // Five cells put three 200-high loop cells at y 325, 267+266+267 = 800 wide, and
                // the footer at y 525.
                if( iMultiWindowViews == 5)
                {
                    rectangles[3] = new Rectangle(0, 325, 267, 200); //back
                    rectangles[4] = new Rectangle(267, 325, 266, 200); //back
                    rectangles[5] = new Rectangle(533, 325, 267, 200); //back
                    rectangles[iMultiWindowViews + 2 - 1] = new Rectangle(0, 525, 800, 25); //trailer
                    m_dLayoutViewAndLayoutItem[sViewName].Layout = rectangles;
                    m_dLayoutViewAndLayoutItem["leer"].Layout = rectangles;
                    // Captions and colours have one entry per rectangle, 7 here, so showWindow's
                    // length check passes for this layout.
                    m_saCaption = new string[] { "Header", "Live", "Alarmbild", "VorAlarm(Loop)", "Alarm(Loop)", "NachAlarm(Loop)", "Footer" };
                    m_saColor = new string[] { "0xFF000000", "0xFF00FF00", "0xFFFF0000", "0xFF0000FF", "0xFFFFFF00", "0xFFFFFFFF", "0xFF000000" };
                }
                else if( iMultiWindowViews == 4)
                {
                    // Four cells put two 400x300 loop cells at y 325 and the footer at y 625;
                    // captions and colours then have 6 entries.
                    rectangles[3] = new Rectangle(0, 325, 400, 300); //back
                    rectangles[4] = new Rectangle(400, 325, 400, 300); //back
                    rectangles[iMultiWindowViews + 2 - 1] = new Rectangle(0, 625, 800, 25); //trailer

                    m_dLayoutViewAndLayoutItem[sViewName].Layout = rectangles;
                    m_dLayoutViewAndLayoutItem["leer"].Layout = rectangles;
                    m_saCaption = new string[] { "Header", "Live", "Alarmbild", "VorAlarm(Loop)", "NachAlarm(Loop)", "Footer" };
                    m_saColor = new string[] { "0xFF000000", "0xFF00FF00", "0xFFFF0000", "0xFFFFFF00", "0xFFFFFFFF", "0xFF000000" };
                }
                // Saving the views and marking the temporary group as modified is done on the UI
                // thread.
                ClientControl.Instance.CallOnUiThread(delegate { m_dLayoutViewAndLayoutItem[sViewName].Save(); });
                ClientControl.Instance.CallOnUiThread(delegate { m_dLayoutViewAndLayoutItem["leer"].Save(); });
                ClientControl.Instance.CallOnUiThread(delegate { Global.global.Instance.m_ciTempGroupItem.PropertiesModified(); });
            }
            m_ViewAndLayoutItemActual = m_dLayoutViewAndLayoutItem[sViewName];

            // The chosen layout is also published in the global layout table under a fixed key,
            // replacing any earlier entry.
            Global.global.Instance.m_dLayouts["((AlarmView))"] = m_ViewAndLayoutItemActual.Layout;

        }
        public void buildWindow(Rectangle windowsRect, string sViewName, int preSeconds = 5, int postSeconds = 5)
        {
            Trace.WriteLine(">>>>>>>>>>>>>>>> Alarmview buildWindow() " + Thread.CurrentThread.ManagedThreadId );
            if (m_ViewAndLayoutItemActual == null)
                this.buildView(windowsRect, sViewName, preSeconds, postSeconds);

            MultiWindowCommandData commandData = new MultiWindowCommandData();
            commandData.View = m_ViewAndLayoutItemActual.FQID;


            bool bFQIDfloatingWindow = false;
            // The stored window is reused only while the configuration still lists it as a Window
            // item; otherwise a new floating window is opened.
            if (m_FQIDwindowActual != null)
            {
                if( VideoOS.Platform.Configuration.Instance.GetItem(m_FQIDwindowActual.ObjectId, Kind.Window) != null)
                bFQIDfloatingWindow = true;
            }
            if (bFQIDfloatingWindow)
            {
                commandData.Window = m_FQIDwindowActual;
                commandData.MultiWindowCommand = "RestoreWindow";
                // Restoring an existing window does not move or resize it; windowsRect is used
                // only when a window is opened.
                this.SendMessageOnUiThread(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", commandData));
            }
            else { 
                Global.global.Instance.addToLog("OpenFloatingWindow " + sViewName + windowsRect);
                commandData.PlaybackSupportedInFloatingWindow = false;
                commandData.MultiWindowCommand = "OpenFloatingWindow";
                // The new floating window is opened against the first known window, with position
                // and size taken from windowsRect.
                commandData.Window = m_FirstWindowFQID;
                commandData.X = windowsRect.Location.X;
                commandData.Y = windowsRect.Location.Y;
                commandData.Height = windowsRect.Size.Height;
                commandData.Width = windowsRect.Size.Width;

                System.Collections.ObjectModel.Collection<object> obj = this.SendMessageOnUiThread(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", commandData));
                // The first object of the reply is taken as the new window's FQID; when there is
                // no reply, the reference stays as it was.
                if (obj != null && obj.Count > 0)
                    m_FQIDwindowActual = obj[0] as FQID;

                if (m_FQIDwindowActual != null)
                {
                    // set window location
                    commandData.Window = m_FQIDwindowActual;
                    // The same command data is reused, so SetWindowLocation sends the X, Y, Width
                    // and Height set above to the new window.
                    commandData.MultiWindowCommand = "SetWindowLocation";
                    this.SendMessageOnUiThread(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", commandData));
                }

            }
        }

        /// <summary>
        /// Fills every cell with a plugin carrying only a caption, so the window shows the layout
        /// without alarm data.
        /// </summary>
        public void clearWindow(Rectangle windowsRect, String sViewName, int preSeconds = 5, int postSeconds = 5)
        {
            // Building the window first also builds the view when none is selected yet, so the
            // second check normally finds it set.
            if (m_FQIDwindowActual == null)
                this.buildWindow(windowsRect, sViewName, preSeconds, postSeconds);
            if (m_ViewAndLayoutItemActual == null)
                this.buildView(windowsRect, sViewName, preSeconds, postSeconds);

            MultiWindowCommandData commandData2 = new MultiWindowCommandData();
            commandData2.PlaybackSupportedInFloatingWindow = false;
            commandData2.Window = m_FQIDwindowActual;

            commandData2.MultiWindowCommand = "SetViewInWindow";

            int noOfViewItems = m_ViewAndLayoutItemActual.Layout.Count();
                       
            string[] saViewItemCaption = new string[noOfViewItems];

            // Only the first and last cells get captions; the cells between them get a null
            // caption.
            saViewItemCaption[0] = "header";
            saViewItemCaption[noOfViewItems - 1] = "footer";

            string[] saColor = new string[noOfViewItems ];
            for (int i = 0; i < noOfViewItems; i++)
            {
                m_ViewAndLayoutItemActual.InsertViewItemPlugin(i, new Client.MibeToalarmViewItemPlugin(), new Dictionary<String, String > { { "Caption", saViewItemCaption[i] } });
            }
            
            commandData2.View = m_ViewAndLayoutItemActual.FQID;
            this.SendMessageOnUiThread(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", commandData2));
        }
        public void buildWindow(VideoOS.Platform.Data.Alarm alarm, Rectangle windowsRect, String sViewName, int preSeconds = 0, int postSeconds = 0)
        {
            this.buildWindow(windowsRect, sViewName, preSeconds, postSeconds);
            this.showWindow(alarm, windowsRect, sViewName, preSeconds, postSeconds);
        }
        public void showWindow(VideoOS.Platform.Data.Alarm alarm, Rectangle windowsRect, String sViewName, int preSeconds, int postSeconds)
        {
            // Zero for both durations means "use the configured defaults", which is how the alarm
            // overload of buildWindow reaches this method.
            if (preSeconds == 0 && postSeconds == 0)
            {
                preSeconds = Global.global.Instance.AlarmViewPreDuration;
                postSeconds = Global.global.Instance.AlarmViewPostDuration;
            }

            if (m_FQIDwindowActual == null)
                this.buildWindow(windowsRect, sViewName, preSeconds, postSeconds);
            if (m_ViewAndLayoutItemActual == null)
                this.buildView(windowsRect, sViewName, preSeconds, postSeconds);

            try
            {
                // Send message to set new view in window
                MultiWindowCommandData commandData2 = new MultiWindowCommandData();
                commandData2.PlaybackSupportedInFloatingWindow = false;
                commandData2.Window = m_FQIDwindowActual;
                commandData2.MultiWindowCommand = "SetViewInWindow";

                int noOfViewItems = m_ViewAndLayoutItemActual.Layout.Count();

                string sCameraId = "";
                string sCameraName = "";
                Guid kind = alarm.EventHeader.Source.FQID.Kind;

                // A camera source is used directly; for any other source the first reference of
                // the alarm is taken, and its name stays empty when the configuration does not
                // know it.
                if (kind == Kind.Camera)
                {
                    sCameraId = alarm.EventHeader.Source.FQID.ObjectId.ToString();
                    sCameraName = alarm.EventHeader.Source.Name;
                }
                else
                {
                    VideoOS.Platform.Data.ReferenceList refL = alarm.ReferenceList;
                    if (refL.Count > 0)
                    {
                        VideoOS.Platform.FQID fQID = refL[0].FQID;
                        sCameraId = fQID.ObjectId.ToString();
                        VideoOS.Platform.Item item = VideoOS.Platform.Configuration.Instance.GetItem(fQID);
                        if (item != null)
                            sCameraName = item.Name;
                    }
                }

                // Without a camera id nothing is inserted or shown, and the window keeps whatever
                // view it had.
                if (sCameraId == "")
                     { Trace.WriteLine("alarmView::showWindow(alarm,windowsRect,sViewName,preSeconds,postSeconds) not Cameras to display found! ");return; }


                String sTimeStamp = alarm.EventHeader.Timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                String sMessage = alarm.EventHeader.Message;

                String sEventName = alarm.EventHeader.Name;
                String sEventMessage = alarm.EventHeader.Message;

                int dwState = alarm.State;

                System.DateTime dtStartTimestamp = alarm.StartTime.ToLocalTime();
                DateTime dtEventTimestamp = alarm.EventHeader.Timestamp.ToLocalTime();
                DateTime dtStopTimestamp = alarm.EndTime.ToLocalTime();
                int preSecondsLocal = preSeconds;
                int postSecondsLocal = postSeconds;

                // A year after 2000 marks a timestamp as set; for example an event at 12:00:10
                // with start 12:00:00 and stop 12:00:40 gives pre 10 and post 30 seconds,
                // replacing the passed durations.
                if (dtEventTimestamp.Year > 2000)
                {
                    if (dtStartTimestamp.Year > 2000)
                        preSecondsLocal = (int)dtEventTimestamp.Subtract(dtStartTimestamp).TotalSeconds;
                    if (dtStopTimestamp.Year > 2000)
                        postSecondsLocal = (int)dtStopTimestamp.Subtract(dtEventTimestamp).TotalSeconds;
                    
                }
                // A missing start or stop time is derived from the event time, so with 5
                // pre-seconds a missing start becomes event minus 5 seconds; a year of exactly
                // 2000 matches neither test and is kept as is.
                if (dtStartTimestamp.Year < 2000)
                    dtStartTimestamp = dtEventTimestamp.AddSeconds(preSecondsLocal * -1);

                if (dtStopTimestamp.Year < 2000)
                    dtStopTimestamp = dtEventTimestamp.AddSeconds(postSecondsLocal);

                // These strings use the current culture's default date format, not the fixed
                // format of sTimeStamp.
                string sStartTimestamp = dtStartTimestamp.ToString();
                string sEventTimestamp = dtEventTimestamp.ToString();
                string sStopTimestamp = dtStopTimestamp.ToString();

                // The plugin instances are created once per cell count and reused for every later
                // alarm.
                if ( m_arMibeToalarmViewItemPlugins == null || m_arMibeToalarmViewItemPlugins.Length != noOfViewItems)
                {
                    m_arMibeToalarmViewItemPlugins = new Client.MibeToalarmViewItemPlugin[noOfViewItems];
                    for (int i = 0; i < noOfViewItems; i++)
                    m_arMibeToalarmViewItemPlugins[i] = new Client.MibeToalarmViewItemPlugin();
                }

                // When the caption and colour arrays do not match the cell count, no cell gets new
                // properties, but the view is still put into the window below.
                if (m_saColor.Count() == noOfViewItems && m_saCaption.Count() == noOfViewItems)
                {
                    for (int i = 0; i < noOfViewItems; i++)
                    {
                        Trace.WriteLine(">>>>>>>>>>>>>>>> showWindow() " + Thread.CurrentThread.ManagedThreadId);

                        // Each cell gets the same alarm data plus its own colour, caption and a
                        // Field value such as "2_7" for the alarm cell of a seven-cell layout.
                        m_ViewAndLayoutItemActual.InsertViewItemPlugin(i, m_arMibeToalarmViewItemPlugins[i],
                            new Dictionary<String, String> { { "CameraId", sCameraId }, { "CameraName", sCameraName }, { "AlarmName", sEventName }, { "AlarmMsg", sEventMessage }, { "Start", sStartTimestamp }, { "Event", sEventTimestamp }, { "Stop", sStopTimestamp }, { "Color", m_saColor[i] }, { "Caption", m_saCaption[i] }, { "Field", i.ToString()+"_"+  noOfViewItems } });
                    }
                }
                    commandData2.View = m_ViewAndLayoutItemActual.FQID;
                commandData2.MultiWindowCommand = "SetViewInWindow";

                // These sends run on the calling thread, unlike buildWindow, which sends through
                // the UI-thread helper.
                EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", commandData2));

                // Restore window just in case
                commandData2.MultiWindowCommand = "RestoreWindow";
                EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", commandData2));
                // Any exception above is only logged, so a failed alarm display leaves the window
                // as it was.
                m_bViewMinimized = false;

            }
            catch (Exception ex)
            {
                Trace.WriteLine("alarmView::showWindow(string[] sCameraIdList, String sTimeStamp, int preSeconds = 10, int postSeconds = 30)\n " + ex.ToString());
            }
        }
    }
}
