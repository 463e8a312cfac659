/*
 * Drives one Smart Client floating window that shows a set of cameras. showWindow picks or creates
 * a view whose layout fits the camera count, fills its slots with camera items, and then either
 * opens a floating window or switches and restores the one it already holds. With bHideWindow set,
 * as it starts, closeWindow swaps that window to a blank view and minimizes it instead of closing
 * it. Both methods share the current window, the current view, the last camera list and rectangle,
 * and a per-layout cache of views. showWindow must therefore run first, to create the temporary
 * groups and the window that closeWindow relies on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace DALTEDOR
{
    public class alarmCams
    {
        windowAndViewManager m_pParent;
        /// <summary>
        /// Selects hiding (blank view plus minimize) or closing; it decides closeWindow's branch
        /// and whether showWindow closes the window first.
        /// </summary>
        bool bHideWindow = true;
        /// <summary>
        /// Window currently showing the cameras, taken from the reply to the view command in
        /// showWindow; before reuse it is checked against the configuration, and if it is null or
        /// gone a new window is opened.
        /// </summary>
        FQID m_FQIDwindowActual = null;
        public bool m_bViewMinimized = false;
        /// <summary>
        /// Camera ids last shown. closeWindow nulls its entries but keeps its length, so the next
        /// list never matches it; for example, {"a","b"} becomes {null,null}, which SequenceEqual
        /// rejects against {"a","b"}.
        /// </summary>
        string[] m_saCameraIdListActual = new string[0];
        /// <summary>
        /// One view per layout key, created once under the shared "show" group and reused
        /// afterwards; the key "0x0" holds the blank view used for hiding.
        /// </summary>
        Dictionary<string, ViewAndLayoutItem> m_dLayoutViewAndLayoutItem = new Dictionary < string, ViewAndLayoutItem>();
        ViewAndLayoutItem m_ViewAndLayoutItemActual = null;
        /// <summary>
        /// Window passed with OpenFloatingWindow when no valid window is held.
        /// </summary>
        FQID m_FirstWindowFQID = null;              
        FQID m_FirstScreenFQID = null;
        /// <summary>
        /// Rectangle of the last showWindow call; a repeat with the same rectangle and cameras
        /// skips rebuilding the view.
        /// </summary>
        Rectangle m_rectWindow = new Rectangle();

        public alarmCams(windowAndViewManager pParent)
        {
            m_pParent = pParent;

            // get always the first windows and screens
            List<Item> lWindow = Configuration.Instance.GetItemsByKind(Kind.Window);
            m_FirstWindowFQID = GetFirstOfKind(lWindow, Kind.Window);
            List<Item> lScreen = Configuration.Instance.GetItemsByKind(Kind.Screen);
            m_FirstScreenFQID = GetFirstOfKind(lScreen, Kind.Screen);
        }
        ~alarmCams()
        {}

        /// <summary>
        /// Runs SendMessage inside CallOnUiThread and returns its reply; the result stays null
        /// unless the lambda has run by the time CallOnUiThread returns.
        /// </summary>
        private System.Collections.ObjectModel.Collection<object> SendMessageOnUiThread(Message message)
        {
            System.Collections.ObjectModel.Collection<object> cResult = null;
            ClientControl.Instance.CallOnUiThread(() =>
            {
                cResult = EnvironmentManager.Instance.SendMessage(message);
            });
            return cResult;
        }

        // returns FQID of the first Kind element of a List<Item>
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
                // Nothing happens until showWindow has set a window, which also means the
                // temporary groups this branch adds views to already exist.
                if (m_FQIDwindowActual != null)
                {
                    // The length is read before the list is cleared below.
                    int iNumber = m_saCameraIdListActual.Count();
                    MultiWindowCommandData multiWindowCommandData = new MultiWindowCommandData
                    {
                        Window = m_FQIDwindowActual
                    };

                    if (bHideWindow)
                    {
                        string sLayout = "0x0";

                        // if new layout dict ones needed
                        if (!m_dLayoutViewAndLayoutItem.ContainsKey(sLayout))
                        {
                            // The blank view gets the 1x1 layout and is then saved and announced
                            // on the UI thread, like the camera views in showWindow.
                            m_dLayoutViewAndLayoutItem[sLayout] = (ViewAndLayoutItem)Global.global.Instance.m_ciGroupItemNew.AddChild(sViewName, Kind.View, FolderType.No);
                            m_dLayoutViewAndLayoutItem[sLayout].Layout = Global.global.Instance.m_dLayouts["1x1"];
                            ClientControl.Instance.CallOnUiThread(() => m_dLayoutViewAndLayoutItem[sLayout].Save());
                            ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());
                        }

                        // The view is switched only when the window does not already show the
                        // blank view; the last showWindow rectangle is sent along with it.
                        if (m_ViewAndLayoutItemActual != m_dLayoutViewAndLayoutItem[sLayout])
                        {
                            multiWindowCommandData.X = m_rectWindow.Location.X;
                            multiWindowCommandData.Y = m_rectWindow.Location.Y;
                            multiWindowCommandData.Height = m_rectWindow.Size.Height;
                            multiWindowCommandData.Width = m_rectWindow.Size.Width;
                            m_ViewAndLayoutItemActual = m_dLayoutViewAndLayoutItem[sLayout];
                            multiWindowCommandData.View = m_ViewAndLayoutItemActual.FQID;
                            multiWindowCommandData.MultiWindowCommand = "SetViewInWindow";
                            SendMessageOnUiThread(new Message("SmartClient.MultiWindowCommand", multiWindowCommandData));                            

                            // Hide (BuiltinId) all elements
                            Dictionary<string, string> dProperties = new Dictionary<string, string>();
                            // Slot 0 of the single-slot view receives the empty built-in item, so
                            // no camera stays visible in the minimized window.
                            ClientControl.Instance.CallOnUiThread(() => m_dLayoutViewAndLayoutItem[sLayout].InsertBuiltinViewItem(0, ViewAndLayoutItem.EmptyBuiltinId, dProperties));
                        }

                        multiWindowCommandData.MultiWindowCommand = "MinimizeWindow";
                        SendMessageOnUiThread(new Message("SmartClient.MultiWindowCommand", multiWindowCommandData));
                        m_bViewMinimized = true;
                    }
                    else
                    {
                        // Closing drops the window and view references, so the next showWindow
                        // opens a new floating window.
                        multiWindowCommandData.MultiWindowCommand = "CloseSelectedWindow";
                        m_ViewAndLayoutItemActual = null;
                        m_FQIDwindowActual = null;
                    }
                    Array.Clear(m_saCameraIdListActual, 0, iNumber);

                    // Sends the command set last: MinimizeWindow a second time in the hide branch,
                    // CloseSelectedWindow otherwise.
                    ClientControl.Instance.CallOnUiThread(() => EnvironmentManager.Instance.SendMessage(new Message("SmartClient.MultiWindowCommand", multiWindowCommandData)));
                }
            }
            catch (System.Exception ex)
            { 
                System.Diagnostics.Trace.WriteLine("AlarmCams::closeWindow " + ex.ToString());
            }
        }  //closeWindow

        /// <summary>
        /// Forwards to showWindow unchanged.
        /// </summary>
        public void buildWindow(string[] sCameraIdList, Rectangle rect, string sViewName)
        {
            showWindow(sCameraIdList, rect, sViewName);
            return;

        }

        public void showWindow(string[] saCameraIdList, Rectangle viewRect, string sViewName)
        {
            try
            {
                // init temporary group:
                if (Global.global.Instance.m_ciTempGroupItem == null)
                    Global.global.Instance.m_ciTempGroupItem = ClientControl.Instance.CreateTemporaryGroupItem("DALTEDOR Temporär");
                // The temporary group and its "show" child live in global state and are created
                // once; every cached view is added under that child.
                if (Global.global.Instance.m_ciGroupItemNew == null)
                    Global.global.Instance.m_ciGroupItemNew = Global.global.Instance.m_ciTempGroupItem.AddChild("show", Kind.View, FolderType.UserDefined);
                //init end.                

                bool bSameCameraIdAsPreviously = false;
                // Compares element by element with the stored list; a changed list is cloned, so
                // later edits by the caller cannot alter the next comparison.
                if (saCameraIdList.SequenceEqual(m_saCameraIdListActual))
                    bSameCameraIdAsPreviously = true;
                else
                    m_saCameraIdListActual = (string[])saCameraIdList.Clone(); // closeWindow clears it

                bool bSameWindowAsPreviously = false;
                // Rectangle equality covers location and size; the new rectangle is stored in
                // either case.
                if (m_rectWindow == viewRect)
                    bSameWindowAsPreviously = true;
                m_rectWindow = viewRect;

                // When not hiding, the old window is closed before anything is reopened.
                if (!bHideWindow)
                    closeWindow(saCameraIdList, viewRect, sViewName);

                MultiWindowCommandData multiWindowCommandData = new MultiWindowCommandData 
                {
                    PlaybackSupportedInFloatingWindow = false
                };

                // reuse existing floating window
                bool bWindowValid = false;
                if (m_FQIDwindowActual != null)
                {
                    // A held window is reused only while the configuration still lists it as a
                    // Window.
                    if (Configuration.Instance.GetItem(m_FQIDwindowActual.ObjectId, Kind.Window) != null)
                        bWindowValid = true;
                }

                bool bChangeView = true;
                if (bWindowValid)
                {
                    // With the same cameras and rectangle as the last call, the view is left as it
                    // is and only RestoreWindow is sent below; SetViewInWindow here carries no
                    // position or size, so the window keeps its placement.
                    multiWindowCommandData.Window = m_FQIDwindowActual;
                    if (bSameCameraIdAsPreviously && bSameWindowAsPreviously)
                        bChangeView = false; //no change - then not to be changed!
                    else
                        multiWindowCommandData.MultiWindowCommand = "SetViewInWindow";
                }
                else
                {
                    // With no usable window, a floating one opens at the requested rectangle.
                    multiWindowCommandData.MultiWindowCommand = "OpenFloatingWindow";
                    multiWindowCommandData.Window = m_FirstWindowFQID;                                      

                    multiWindowCommandData.X = viewRect.Location.X;
                    multiWindowCommandData.Y = viewRect.Location.Y;
                    multiWindowCommandData.Height = viewRect.Size.Height;
                    multiWindowCommandData.Width = viewRect.Size.Width;                    
                }

                if (bChangeView)
                {
                    // get layout for number of cameras
                    int iNumber = saCameraIdList.Count();
                    // An empty list returns before RestoreWindow and leaves the window as it is,
                    // although the empty list has already been stored.
                    if (iNumber < 1) //nothing to switch
                        return;
                    // The layout key comes from the camera count. An unknown key falls back to 1x1
                    // with only the first camera: if 5 cameras map to a key missing from
                    // m_dLayouts, iNumber becomes 1 and only saCameraIdList[0] is placed.
                    string sLayout = Global.global.Instance.getSymLayout(iNumber);
                    Rectangle[] asLayout = new Rectangle[1];
                    if (Global.global.Instance.m_dLayouts.ContainsKey(sLayout))
                    {
                        asLayout = Global.global.Instance.m_dLayouts[sLayout];
                    }
                    else
                    {
                        asLayout = Global.global.Instance.m_dLayouts["1x1"];
                        iNumber = 1;
                    }

                    // get ViewAndLayoutItem for Layout:
                    if (!m_dLayoutViewAndLayoutItem.ContainsKey(sLayout))
                    {
                        // Views are named "[key] name" and cached under the key, even when the 1x1
                        // fallback was used; saving and PropertiesModified run on the UI thread.
                        m_dLayoutViewAndLayoutItem[sLayout] = (ViewAndLayoutItem)Global.global.Instance.m_ciGroupItemNew.AddChild("[" + sLayout + "] " + sViewName, Kind.View, FolderType.No);
                        m_dLayoutViewAndLayoutItem[sLayout].Layout = asLayout;
                        ClientControl.Instance.CallOnUiThread(() => m_dLayoutViewAndLayoutItem[sLayout].Save());
                        ClientControl.Instance.CallOnUiThread(() => Global.global.Instance.m_ciTempGroupItem.PropertiesModified());
                    }
                    m_ViewAndLayoutItemActual = m_dLayoutViewAndLayoutItem[sLayout];

                    Dictionary<string, string> properties = new Dictionary<string, string>();

                    for (int i = 0; i < iNumber; i++)
                    {
                        properties.Clear();
                        // Slot i receives camera i as a camera built-in item with a single
                        // CameraId property.
                        properties.Add("CameraId", saCameraIdList[i]);
                        try
                        {
                            ClientControl.Instance.CallOnUiThread(() => m_ViewAndLayoutItemActual.InsertBuiltinViewItem(i, ViewAndLayoutItem.CameraBuiltinId, properties));
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("AlarmCams::buldWindows()InsertBuiltinViewItem Exception" + ex.ToString());
                            // A failed insert stops here, so neither the view command nor
                            // RestoreWindow is sent.
                            return;
                        }
                    }                    

                    multiWindowCommandData.View = m_ViewAndLayoutItemActual.FQID;
                    var result = SendMessageOnUiThread(new Message("SmartClient.MultiWindowCommand", multiWindowCommandData));
                    // The first reply item, cast to FQID, becomes the held window, and a non-FQID
                    // item leaves it null so the next call opens a new window; an empty or null
                    // reply keeps the previous value.
                    if ((result != null) && (result.Count > 0))
                        m_FQIDwindowActual = (result[0] as FQID);
                }

                // RestoreWindow reuses the same data, including its Window, and is sent even when
                // the view was left unchanged.
                multiWindowCommandData.MultiWindowCommand = "RestoreWindow";
                SendMessageOnUiThread(new Message("SmartClient.MultiWindowCommand", multiWindowCommandData));
                m_bViewMinimized = false;

            }
            catch (Exception ex)
            {
                Trace.WriteLine("AlarmCams::buildWindow(string[] sCameraIdList, String sTimeStamp, int preSeconds = 10, int postSeconds = 30)\n " + ex.ToString());
            }
        } //showWindow
    }
}
