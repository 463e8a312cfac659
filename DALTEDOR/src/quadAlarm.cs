/*
 * Opens or restores a two-by-two grid of floating Smart Client windows for one camera, each
 * showing one of four single-cell views kept under a temporary group. The first three tiles play
 * recorded video around an alarm timestamp. The fourth is left in its default mode. buildWindow
 * dispatches to showAlarmWindow or closeWindow, and both share m_aFQIDs: open replies fill it,
 * later calls restore or minimize those windows, and closeWindow drops entries whose windows have
 * left the configuration. Platform calls are marshalled through ClientControl.CallOnUiThread.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;


namespace DALTEDOR
{
    public class quadAlarm
    {
        private static quadAlarm instance;
        Dictionary<String, FQID> m_dNameWindowFQID;
        bool m_bMyMessageInProgress;
        
        FQID m_fMyWindowFQID2 = null;

        /// <summary>
        /// Window id per tile, index i for tile i; null until an open command returns one.
        /// </summary>
        VideoOS.Platform.FQID[] m_aFQIDs = new VideoOS.Platform.FQID[4];

        /// <summary>
        /// Camera array and timestamp of the last show call; the array is compared by reference, so
        /// a new array with the same ids counts as different.
        /// </summary>
        String[] m_saCameraIdListActual = new string[0];
        String m_sTimeStampActual = "";
        bool m_bStartLast;

        int preSecondsActual = 0;
        int postSecondsActual = 0;

        VideoOS.Platform.Messaging.MultiWindowCommandData m_RechercheDataActual;

        ConfigItem m_ciGroupItem = null;
        static int m_iViewCounter = 0;

        ConfigItem m_ciGroupItemNew = null;
        public static ConfigItem tempQUADgroup = null;

        ViewAndLayoutItem[] m_aViewAndLayoutItems = new ViewAndLayoutItem[] { };
        /// <summary>
        /// Last outer rectangle split into tiles. It starts empty, so a first call with an empty
        /// rectangle matches it and leaves all four tiles at zero size.
        /// </summary>
        Rectangle m_rectViews = new Rectangle { };
        /// <summary>
        /// Tile rectangles in order top-left, top-right, bottom-left, bottom-right; tile i uses
        /// view i and window i.
        /// </summary>
        Rectangle[] m_aViews = new Rectangle[4];

        String[] m_aViewNames = new string[] { "Voralarm", "Alarmbild", "Nachalarm", "Livebild" };

        bool m_bViewBuild = false;


        private windowAndViewManager m_pParent;

        public quadAlarm(windowAndViewManager pParent )
        {
            m_pParent = pParent;
            m_dNameWindowFQID = new Dictionary<string, FQID>();
            m_bMyMessageInProgress = false;
        }



        ~quadAlarm()
        {

        }

        /// <summary>
        /// Returns the FQID of the first item whose kind matches, or null when the list is null or
        /// holds no match.
        /// </summary>
        FQID GetFirstOfKind(List<Item> items, Guid kind)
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

        public void preBuildWindows(Rectangle rectAll)
        {
            
        }

        /// <summary>
        /// bStart picks between opening or restoring the grid and minimizing it; preSeconds and
        /// postSeconds default to 10 and 30.
        /// </summary>
        public void buildWindow(String sViewName, String[] sCameraIdList, String sTimeStamp, bool bStart, Rectangle rect, int preSeconds = 10, int postSeconds = 30)
        {
            if (bStart)
            {
                showAlarmWindow(sViewName, sCameraIdList, sTimeStamp, rect, preSeconds, postSeconds);

            }
            else
            {
                closeWindow(sViewName, sCameraIdList, sTimeStamp, rect, preSeconds, postSeconds);
            }
        }

        public void closeWindow(String sViewName, String[] sCameraIdList, String sTimeStamp = "", Rectangle rect = new Rectangle(), int preSeconds = 10, int postSeconds = 30)
        {

            // Clearing the remembered camera list and timestamp makes the next show call insert
            // cameras again and treat its timestamp as new.
            m_bStartLast = false;
            m_saCameraIdListActual = null;
            m_sTimeStampActual = "";

            MultiWindowCommandData closeData = new MultiWindowCommandData { MultiWindowCommand = "MinimizeWindow" };

            for (int i = 0; i < m_aFQIDs.Count(); i++)
            {

                if (m_aFQIDs[i] != null)
                {

                    // Only windows still present in the configuration get the minimize command;
                    // stale ids are dropped so the next show opens a fresh window for that tile.
                    if (Configuration.Instance.GetItem(m_aFQIDs[i].ObjectId, Kind.Window) != null)
                    {
                        closeData.Window = m_aFQIDs[i];
                        Message message = new Message("SmartClient.MultiWindowCommand", closeData);

                        var ret = SendMessageOnUiThread(message);
                    }
                    else
                    {
                        m_aFQIDs[i] = null;
                    }


                }
            }
        }


        public void showAlarmWindow(String sViewName, String[] sCameraIdList, String sTimeStamp, Rectangle rechRect, int preSeconds = 10, int postSeconds = 30)
        {
            try
            {
                // An empty camera list or an unparsable timestamp throws here and ends in the
                // catch below, before any state changes.
                Trace.WriteLine(sCameraIdList[0] + " " + sTimeStamp);

                DateTime dtTimestamp = DateTime.Parse(sTimeStamp);

                bool bSmartClientOnly = false;

                // When the same array instance is passed again, the windows are only restored and
                // re-positioned in time, without inserting the camera into the views again.
                if (sCameraIdList == m_saCameraIdListActual)
                    bSmartClientOnly = true;

                m_saCameraIdListActual = sCameraIdList;
                m_bStartLast = true;
                bool bHidden = false;


                foreach (String sCamId in sCameraIdList)
                {
                    // bHidden is set after the first camera's tiles are handled, so only
                    // sCameraIdList[0] is ever shown; later ids return here.
                    if (bHidden)
                        return;

                    MultiWindowCommandData multiWindowCommandData;

                    // The temporary group is shared through the global instance and created on
                    // first use; the "alarm" folder below is created once per instance.
                    if (Global.@global.Instance.m_ciTempGroupItem == null)
                        Global.@global.Instance.m_ciTempGroupItem = ClientControl.Instance.CreateTemporaryGroupItem("DALTEDOR Temporär");


                    if (m_ciGroupItemNew == null)
                        m_ciGroupItemNew = Global.@global.Instance.m_ciTempGroupItem.AddChild("alarm", Kind.View, FolderType.UserDefined);

                    // Tiles are recomputed only when the rectangle changes. Example:
                    // (0,0,1920,1080) gives 960x540 tiles at (0,0), (960,0), (0,540) and
                    // (960,540); integer halving drops an odd pixel.
                    if (m_rectViews != rechRect)
                    {
                        int iX = rechRect.X;
                        int iY = rechRect.Y;

                        int iHeight = rechRect.Height;
                        int iWidth = rechRect.Width;

                        m_aViews[0] = new Rectangle(new Point(iX, iY), new Size(iWidth / 2, iHeight / 2));
                        m_aViews[1] = new Rectangle(new Point(iX + iWidth / 2, iY), new Size(iWidth / 2, iHeight / 2));
                        m_aViews[2] = new Rectangle(new Point(iX, iY + iHeight / 2), new Size(iWidth / 2, iHeight / 2));
                        m_aViews[3] = new Rectangle(new Point(iX + iWidth / 2, iY + iHeight / 2), new Size(iWidth / 2, iHeight / 2));

                        m_rectViews = rechRect;
                    }
                    

                    // The array starts empty, so the first call creates all four views, each with
                    // one cell, and saves them; later calls reuse them.
                    if (m_aViewAndLayoutItems.Count() < 4)
                    {

                        Rectangle[] rectViewLayout = new Rectangle[] { new Rectangle(0, 0, 999, 999) };
                        m_aViewAndLayoutItems = new ViewAndLayoutItem[4];

                        for (int i = 0; i < m_aViewAndLayoutItems.Count(); i++)
                        {
                            m_aViewAndLayoutItems[i] = (ViewAndLayoutItem)m_ciGroupItemNew.AddChild(m_aViewNames[i], Kind.View, FolderType.No);


                            m_aViewAndLayoutItems[i].Layout = rectViewLayout;
                            ClientControl.Instance.CallOnUiThread(delegate { m_aViewAndLayoutItems[i].Save(); });
                        }

                        ClientControl.Instance.CallOnUiThread(delegate { Global.@global.Instance.m_ciTempGroupItem.PropertiesModified(); });
                    }

                    multiWindowCommandData = new MultiWindowCommandData { };

                    List<Item> windowItems = Configuration.Instance.GetItemsByKind(Kind.Window);
                    // This window is the target only of the first tile's open command; each tile then
                    // overwrites Window with its own window, and a tile restores its own.
                    multiWindowCommandData.Window = GetFirstOfKind(windowItems, Kind.Window);
                    multiWindowCommandData.PlaybackSupportedInFloatingWindow = true;

                    List<Item> screenItems = Configuration.Instance.GetItemsByKind(Kind.Screen);
                    FQID screenId = GetFirstOfKind(screenItems, Kind.Screen);

                    
                    // One pass per tile: open or restore the window, insert the camera, then set
                    // the tile's playback position.
                    for (int i = 0; i < m_aViewAndLayoutItems.Count(); i++)
                    {
                        String sCommand = "";

                        bool bKonfig = false;

                        // A stored id counts only if that window still exists in the
                        // configuration; otherwise the tile is reopened at its rectangle.
                        if (m_aFQIDs[i] != null)
                        {
                            if (Configuration.Instance.GetItem(m_aFQIDs[i].ObjectId, Kind.Window) != null)
                                bKonfig = true;
                        }

                        if (bKonfig)
                        {
                            multiWindowCommandData.Window = m_aFQIDs[i];
                            multiWindowCommandData.MultiWindowCommand = "RestoreWindow";
                        }
                        else
                        {
                            multiWindowCommandData.X = m_aViews[i].Location.X;
                            multiWindowCommandData.Y = m_aViews[i].Location.Y;

                            multiWindowCommandData.Height = m_aViews[i].Size.Height;
                            multiWindowCommandData.Width = m_aViews[i].Size.Width;
                            multiWindowCommandData.View = m_aViewAndLayoutItems[i].FQID;

                            multiWindowCommandData.MultiWindowCommand = "OpenFloatingWindow";
                        }
                        
                        if (!bSmartClientOnly)
                        {
                            var cameraViewItemProperties = new Dictionary<string, string> { { "CameraId", sCamId } };
                            ClientControl.Instance.CallOnUiThread(delegate { m_aViewAndLayoutItems[i].InsertBuiltinViewItem(0, ViewAndLayoutItem.CameraBuiltinId, cameraViewItemProperties); });
                        }
                        var ret = SendMessageOnUiThread(new Message("SmartClient.MultiWindowCommand", multiWindowCommandData));

                        // The first reply element becomes the tile's window id; a non-FQID reply
                        // yields null through the as cast.
                        if (ret != null && ret.Count > 0)
                            m_aFQIDs[i] = ret[0] as FQID;
                       
                        multiWindowCommandData.Window = m_aFQIDs[i];

                        // A restored window is selected only when the timestamp differs from the
                        // last call; the fourth tile is always selected. Both operands are bool,
                        // so & gives the same result as &&.
                        if( (m_sTimeStampActual != sTimeStamp & bKonfig) || (i == 3))
                        {
                            multiWindowCommandData.MultiWindowCommand = "SelectWindow";
                            ClientControl.Instance.CallOnUiThread(delegate { EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", multiWindowCommandData)); });
                        }
                        multiWindowCommandData.MultiWindowCommand = "RestoreWindow";
                        ClientControl.Instance.CallOnUiThread(delegate { EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message("SmartClient.MultiWindowCommand", multiWindowCommandData)); });
                        
                        // Tile 0 starts preSeconds before the alarm and tiles 1 and 2 at the alarm
                        // itself. Example: alarm 12:00:10 with preSeconds 10 puts tile 0 at
                        // 12:00:00 and tiles 1 and 2 at 12:00:10.
                        if (i == 0)
                        {
                            dtTimestamp = dtTimestamp.AddSeconds(preSeconds * -1);
                        }

                        if (i == 1 || i == 2)
                        {
                            dtTimestamp = DateTime.Parse(sTimeStamp);
                        }

                        Trace.WriteLine(sCameraIdList[0] + " " + i.ToString() + " " + dtTimestamp.ToString());


                        // Newly opened windows are first switched with a mode-change command;
                        // every playback tile then gets Goto followed by PlayForward.
                        if (i == 0 || i == 1 || i == 2)
                        {
                            if (!bKonfig)
                            {
                                ClientControl.Instance.CallOnUiThread(delegate {
                                    EnvironmentManager.Instance.PostMessage(new Message("SmartClient.ChangeModeCommand") { Data = (Mode)3 }, multiWindowCommandData.Window);
                                });
                            }

                            sCommand = "Goto";
                            ClientControl.Instance.CallOnUiThread(delegate {
                                EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = sCommand, DateTime = dtTimestamp, Speed = 1.0 }));
                            });
                            Trace.WriteLine(sCamId + " " + sCommand + " " + sTimeStamp);


                            sCommand = "PlayForward";
                            ClientControl.Instance.CallOnUiThread(delegate {
                                EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = sCommand, DateTime = dtTimestamp, Speed = 1.0 }));
                            });

                        }


                      

                        // Tile 1 receives PlayStop right after PlayForward, so it ends up stopped
                        // instead of playing on.
                        if (i == 1)
                        {
                            sCommand = "PlayStop";
                            ClientControl.Instance.CallOnUiThread(delegate {
                                EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = sCommand, DateTime = dtTimestamp, Speed = 1.0 }));
                            });
                        }

                        bHidden = true;
                    }

                    // Stores the last command data, camera array and timestamp, which the next
                    // call compares against to skip camera insertion and window selection.
                    m_RechercheDataActual = multiWindowCommandData;
                    m_saCameraIdListActual = sCameraIdList;
                    m_sTimeStampActual = sTimeStamp;
                }
               
            }
            catch (Exception ex)
            {
                
                // The failure is written to trace output and swallowed; windows already opened in
                // this call stay open and the stored state keeps whatever was set before the
                // throw.
                Trace.WriteLine("buildQuadAlarmWindow(string[] sCameraIdList, String sTimeStamp, int preSeconds = 10, int postSeconds = 30)\n " + ex.ToString());
               
            }

            
        }

        /// <summary>
        /// result is read after CallOnUiThread returns, so it carries SendMessage's reply only when
        /// the delegate has run by then; otherwise null is returned.
        /// </summary>
        Collection<object> SendMessageOnUiThread(VideoOS.Platform.Messaging.Message message)
        {
            Collection<object> result = null;
            ClientControl.Instance.CallOnUiThread(delegate {
                result = EnvironmentManager.Instance.SendMessage(message);
            });

            return result;
        }
    }

}
