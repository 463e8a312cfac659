/*
 * Puts a transparent button that accepts drops over the top-right corner of each new image viewer.
 * When text is dropped on it, the code works out which tile of the view holds that viewer and
 * sends the text through the definition's send2Ls. The constructor subscribes to the client's
 * new-viewer event. Each button is kept in two dictionaries, viewer to button and button to
 * viewer, so the drop handler can find its viewer and the resize handler its button. Close events
 * remove both entries, shutdown stops listening for new viewers, and global flags gate each step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using DALTEDOR.Global;
using MessageBox = System.Windows.MessageBox;


namespace DALTEDOR
{
    public class DragAndDrop
    {
#pragma warning disable CA1416
        readonly List<object> _messageRegistrationObjects = new List<object>();
        public int n_buttons = 0;
        DALTEDORDefinition m_pDef = null;
        public static List<string> button_ViewList = new List<string>();
        public static List<VideoOS.Platform.Item> button_ViewList_item = new List<VideoOS.Platform.Item>();
        public static string StartDir = "";
        public static System.Collections.ArrayList button_init = new System.Collections.ArrayList();
        /// <summary>
        /// Set by shutdown; once true, resize events stop changing button sizes.
        /// </summary>
        bool m_bShutdown = false;
        /// <summary>
        /// Maps each viewer to its overlay button. It is filled when a viewer is created, read by
        /// the resize handler and emptied on close, and writes are made under a lock on this
        /// dictionary itself.
        /// </summary>
        private System.Collections.Generic.Dictionary<VideoOS.Platform.Client.ImageViewerAddOn, System.Windows.Controls.Button> _imageViewerAddOnButtons = new System.Collections.Generic.Dictionary<VideoOS.Platform.Client.ImageViewerAddOn, System.Windows.Controls.Button>();
        /// <summary>
        /// Reverse map, button to viewer, which prButtonDrop needs because the drop event only
        /// gives the button as sender; it must be kept in step with the map above.
        /// </summary>
        Dictionary<System.Windows.Controls.Button, VideoOS.Platform.Client.ImageViewerAddOn> m_mButtons2ImageViewerAddOn = new Dictionary<System.Windows.Controls.Button, VideoOS.Platform.Client.ImageViewerAddOn>();

        /// <summary>
        /// Stores the definition used later to send drops, then subscribes; only viewers created
        /// after this call get a button.
        /// </summary>
        public DragAndDrop(DALTEDORDefinition pDef)
        {
            m_pDef = pDef;
            VideoOS.Platform.ClientControl.Instance.NewImageViewerControlEvent += NewImageViewerControlEvent;
        }



        /// <summary>
        /// Hooks close and resize so the button can be resized and later removed from both maps;
        /// UnregisterEvents must detach the same pair.
        /// </summary>
        void RegisterEvents(VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn)
        {
            imageViewerAddOn.CloseEvent += ImageViewerAddOn_CloseEvent;
            imageViewerAddOn.UserControlSizeOrLocationChangedEvent += ImageViewerAddOn_UserControlSizeOrLocationChangedEvent;
        }
        void UnregisterEvents(VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn)
        {
            imageViewerAddOn.CloseEvent -= ImageViewerAddOn_CloseEvent;
            imageViewerAddOn.UserControlSizeOrLocationChangedEvent -= ImageViewerAddOn_UserControlSizeOrLocationChangedEvent;
        }

        /// <summary>
        /// No button is made for alarm popups, or when the global enable flag or the drag-and-drop
        /// flag is off at creation time; turning a flag on later adds no buttons to existing
        /// viewers.
        /// </summary>
        void NewImageViewerControlEvent(VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn)
        {
            if (!global.Instance.bLsEnabled) return;
            if (imageViewerAddOn.ImageViewerType == VideoOS.Platform.Client.ImageViewerType.Alarm) return; //no button for popups
            if (!global.Instance.bDragnDropEnabled) return;
            imageViewerAddOn.ShowMetadataOverlay = false;
            System.Windows.Controls.Button overlayButton = null;
            // Starts at a quarter of the paint size, e.g. a 640×480 paint area gives a 160×120
            // button at the top right with a 1 px margin; the resize handler recomputes this.
            overlayButton = new System.Windows.Controls.Button
            {
                Content = "",
                Width = imageViewerAddOn.PaintSize.Width / 4,
                Height = imageViewerAddOn.PaintSize.Height / 4,
                Background = System.Windows.Media.Brushes.Transparent,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new System.Windows.Thickness(0,1,1,0)
             ,
                AllowDrop = true
             ,
                Name = "Superbutton"
            };
          
            // Drop is the only input handled, and it fires only because AllowDrop is set above.
            overlayButton.Drop += new System.Windows.DragEventHandler(prButtonDrop);
            // The returned overlay handle is kept only in this local.
            Guid overlayHandle = imageViewerAddOn.ActiveElementsOverlayAdd(new List<System.Windows.FrameworkElement>() { overlayButton }, new VideoOS.Platform.Client.ActiveElementsOverlayRenderParameters() { ShowAlways = true, ZOrder = 1, FollowDigitalZoom = false });


            RegisterEvents(imageViewerAddOn);
            // Indexer assignment replaces an earlier button for the same viewer instead of
            // throwing on a duplicate key.
            lock (_imageViewerAddOnButtons)
            {
                _imageViewerAddOnButtons[imageViewerAddOn] = overlayButton;
            }

            lock (m_mButtons2ImageViewerAddOn)
            {
                m_mButtons2ImageViewerAddOn[overlayButton] = imageViewerAddOn;
            }


        }
        /// <summary>
        /// Removes the reverse entry before the forward one because finding the button needs the
        /// forward entry to still be present.
        /// </summary>
        void ImageViewerAddOn_CloseEvent(object sender, EventArgs e)
        {
            VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn = sender as VideoOS.Platform.Client.ImageViewerAddOn;
            if (imageViewerAddOn != null)
            {
                UnregisterEvents(imageViewerAddOn);

                lock (m_mButtons2ImageViewerAddOn)
                {

                    m_mButtons2ImageViewerAddOn.Remove(_imageViewerAddOnButtons[imageViewerAddOn]);
                }
                lock (_imageViewerAddOnButtons)
                {


                    _imageViewerAddOnButtons.Remove(imageViewerAddOn);
                }

            }
        }
        /// <summary>
        /// Keeps the button sized to the paint area: a quarter of each side normally, or the whole
        /// area when the camera's object id matches m_sDarkCamera. E.g. 800×600 gives 200×150, or
        /// 800×600 for that camera.
        /// </summary>
        void ImageViewerAddOn_UserControlSizeOrLocationChangedEvent(object sender, EventArgs e)
        {
            if (m_bShutdown) return;
            if (!global.Instance.bLsEnabled) return;

            VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn = sender as VideoOS.Platform.Client.ImageViewerAddOn;

            if (imageViewerAddOn != null)
            {
                double darkFactor = 0.25;
                if (imageViewerAddOn.CameraFQID != null)
                {
                    // Compared as the string form of the object id Guid.
                    if (imageViewerAddOn.CameraFQID.ObjectId.ToString() == global.Instance.m_sDarkCamera) darkFactor = 1.0;
                }
                _imageViewerAddOnButtons[imageViewerAddOn].Width = imageViewerAddOn.PaintSize.Width * darkFactor;
                _imageViewerAddOnButtons[imageViewerAddOn].Height = imageViewerAddOn.PaintSize.Height * darkFactor;
            }
        }

        /// <summary>
        /// Ratio of the primary screen's pixel bounds to WPF's device-independent size, e.g. 2880 /
        /// 1920 = 1.5 per axis at 150 % scaling.
        /// </summary>
        public static (double dpiScalingX, double dpiScalingY) GetDpiScaling()
        {
            return (Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth, Screen.PrimaryScreen.Bounds.Height / SystemParameters.PrimaryScreenHeight);
        }

        /// <summary>
        /// Returns -1 when reading ViewItemIndex throws, so the caller falls back to the geometry
        /// estimate.
        /// </summary>
        private int getViewItemIndex(ImageViewerAddOn imageViewerAddOn)
        {
            try
            {
                return imageViewerAddOn.ViewItemIndex;
            }
            catch (Exception)
            {
                return -1;

            }
        }

        /// <summary>
        /// Works out the 1-based tile (iTile) that the target button sits on and sends the dropped
        /// text with it; any exception is shown in a message box.
        /// </summary>
        void prButtonDrop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {


                if (!global.Instance.bLsEnabled) return;

                // Only Unicode text is accepted; any other payload gives null and the drop is
                // ignored.
                string sData = (string)e.Data.GetData(System.Windows.DataFormats.UnicodeText);
                if (sData == null) return;
                System.Windows.Controls.Button button = (System.Windows.Controls.Button)sender;
                // Throws if a close event already removed this button; the outer catch then shows
                // the error.
                VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn = m_mButtons2ImageViewerAddOn[button];

                System.Windows.WindowState ws;

                int iMajor = 0, iMinor = 0;
                string productString = VideoOS.Platform.EnvironmentManager.Instance.EnvironmentProduct;
                // Takes a two-digit major and one-digit minor from the product string; "XProtect
                // Smart Client 2023.1" gives no match because of the four-digit year, so iMajor and
                // iMinor stay 0.
                Regex r = new Regex("^(.*)([0-9][0-9])\\.([0-9])(.*)$");
                Match m = r.Match(productString);
                if (m.Success)
                {
                    iMajor = int.Parse(m.Groups[2].Value);
                    iMinor = int.Parse(m.Groups[3].Value);
                }
                int viewItemId = -1;
                // Example: "23.1" gives iMajor=23, iMinor=1 and the client's own index is used; "23.0"
                // or no match falls through to the geometry estimate.
                if ((iMajor > 22) && (iMinor > 0))
                {
                    try
                    {
                        viewItemId = getViewItemIndex(imageViewerAddOn);
                    }
                    catch (Exception) { viewItemId = -1; }
                }
                int iTile = 0;
                // Turns the 0-based view item index into the 1-based tile; iTile 0 means geometry
                // must decide.
                if (viewItemId > -1) iTile = viewItemId + 1;



                // Stays 1.0 unless the 22.3 branch below changes it; the border estimate further
                // down also uses it.
                double dDpiScale = 1.0;

                // Geometry fallback: compares the viewer's screen location and size with the
                // view's layout rectangles to find the entry that holds it.
                if (iTile < 1)
                {
                    int locX = imageViewerAddOn.Location.X;
                    int locY = imageViewerAddOn.Location.Y;


                    int sizeX = imageViewerAddOn.Size.Width;//Viewdimensions

                    int sizeY = imageViewerAddOn.Size.Height;



                    Trace.WriteLine("imageViewerAddOn: LocX " + locX.ToString() + " locY " + locY.ToString() + " SizeX " + sizeX.ToString() + " SizeY " + sizeY.ToString());
                    // Only for product version 22.3. The viewer's window is looked up among the
                    // configured windows, and location and size are scaled by the DPI ratio when
                    // no matching window name contains "floating" and the parent id string starts
                    // with "0000".
                    if ((iMajor == 22) && (iMinor == 3)) //fullscreen handling
                    {

                        bool bNotFloating = true;
                        foreach (var it in Configuration.Instance.GetItemsByKind(Kind.Window))
                        {
                            if (imageViewerAddOn.WindowInformation.Window.FQID == it.FQID)
                            {

                                ws = VideoOS.Platform.ClientControl.Instance.GetWindowState(it.FQID);
                                // ToLower makes the "floating" test case-insensitive.
                                if (it.Name.ToLower().Contains("floating")) bNotFloating = false;
                            }

                        }
                        if (bNotFloating) //no floating
                        {

                            if (imageViewerAddOn.WindowInformation.Window.FQID.ParentId.ToString().StartsWith("0000"))
                            {
                                // The horizontal ratio is used for both axes.
                                dDpiScale = Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth;
                                locX = (int)((double)(locX) * (dDpiScale));
                                locY = (int)((double)(locY) * (dDpiScale));

                                sizeX = (int)((double)(sizeX) * (dDpiScale));//Viewdimensions

                                sizeY = (int)((double)(sizeY) * (dDpiScale));

                            }
                        }
                    }

                    {
                        int w2, h2;
                        int xSize = 0, ySize = 0;

                        int minX = 0, minY = 0;
                        int tileColumns = 0, tileRows = 0;
                        bool rtex = false, rtey = false, sx = false;

                        int left1 = 0, top1 = 0;



                        int layoutsCount = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout.Count();
                        int j = 0;

                        // Lowers layoutsCount by the number of entries with zero or negative width
                        // or height, e.g. 5 entries with one empty gives 4; later loops only index
                        // entries 0 to layoutsCount-1.
                        for (int i = 0; i < layoutsCount; i++) //get tile and item count
                        {
                            if (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].Size.Height <= 0 || (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].Size.Width <= 0))
                            {
                                j--;
                            }
                        }
                        layoutsCount += j;

                        // Derives grid columns and rows from the order of positions. For a 2×2
                        // grid with X 0,w,0,w and Y 0,0,h,h, entries 0 and 1 each add a column.
                        // Entry 2's X drops back, so rtex stops column counting, and its larger Y
                        // adds a row. Entry 3's Y equals minY, so rtey is set and a second row is
                        // added, giving 2×2.
                        for (int i = 0; i < layoutsCount; i++)
                        {
                            sx = false;
                            if (minX > (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].X) && !rtex && tileColumns > 0)
                            {
                                rtex = true;
                            }
                            if (minX <= (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].X) && !rtex)
                            {
                                sx = true;
                                minX = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].X;
                                tileColumns++;
                            }
                            if (minY >= (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].Y) && !rtey && tileRows > 0 && !sx)
                            {
                                rtey = true;
                                tileRows++;
                            }
                            if (minY < (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].Y) && !sx)
                            {
                                minY = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].Y;
                                tileRows++;
                            }
                        }
                        //View Aspect
                        bool isKartesian = true;
                        // The view counts as a uniform grid only when each consecutive pair among
                        // the first layoutsCount entries has equal width and height.
                        for (int i = 0; i < layoutsCount - 1; i++)
                        {
                            if (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].Size.Height != imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i + 1].Size.Height
                                || (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i].Size.Width != imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i + 1].Size.Width))
                            {
                                isKartesian = false;
                            }
                        }
                        if (isKartesian)
                        {
                            // Estimated pixel size of the whole grid: one tile's size times the
                            // column and row counts.
                            xSize = sizeX * tileColumns;
                            ySize = sizeY * tileRows;


                            int SizeWidth = 0, SizeHeight = 0;
                            // The window size comes from its Size.Width and Size.Height
                            // properties; Int16.Parse throws on values above 32767 or non-numbers,
                            // which ends in the outer catch.
                            foreach (System.Collections.Generic.KeyValuePair<System.String, System.String> KP in imageViewerAddOn.WindowInformation.Window.Properties)
                            {
                                if (KP.Key == "Size.Width") SizeWidth = Int16.Parse(KP.Value);
                                if (KP.Key == "Size.Height") SizeHeight = Int16.Parse(KP.Value);
                            }


                            // Window space left after the tiles and assumed gaps of 2 px per row
                            // and 3 px per column; the probe point below is shifted back by it.
                            h2 = SizeHeight - ySize - tileRows * 2;
                            w2 = SizeWidth - xSize - tileColumns * 3;

                            //get X and Y of tile
                            int mxx = locX - w2 + (imageViewerAddOn.PaintLocation.X / 2 + sizeX / 16);//Corr Position in Tile
                            int myy = locY - h2 + (imageViewerAddOn.PaintLocation.Y / 2 + sizeY / 18);

                            // Walks the entries in order, moving the probe 3 px further right per
                            // step within a row. After rIt+1 steps it resets X and moves down by 2
                            // px times the row count, then scales the probe from viewer pixels to
                            // layout units and tests it against each entry's rectangle.
                            int rs = 0;
                            int rowCount = 0;
                            int rc = mxx;
                            int rIt = tileColumns;
                            for (int r2 = 0; r2 < layoutsCount; r2++)
                            {
                                mxx += rs * 3;
                                if (rs < rIt)
                                {
                                    rs++;
                                }
                                else { rs = 0; mxx = rc; rowCount++; myy += 2 * rowCount; }
                                left1 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[r2].X;//Position of Tile
                                int right1 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[r2].X + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[r2].Width;
                                top1 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[r2].Y;
                                int bottom1 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[r2].Y + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[r2].Height;
                                int xc = mxx * (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[r2].Width) / sizeX;
                                int yc = myy * imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[r2].Height / sizeY;
                                if ((xc >= left1 && xc <= right1) && (yc >= top1 && yc <= bottom1))
                                {
                                    iTile = r2 + 1;
                                    break;
                                }
                            }

                            // Takes 6 px per tile, scaled by dDpiScale, as frame size when estimating
                            // the outer border.
                            int tilesWidth = sizeX * tileColumns + (int)(tileColumns * 6 * dDpiScale);
                            int tilesHeight = sizeY * tileRows + (int)(tileRows * 6 * dDpiScale);
                            // Second estimate: the viewer's centre, minus the border, is scaled
                            // from pixels into layout units by the layout's full extent over the
                            // tile area. E.g. maxRight 1000, tilesWidth 1000 and centerX 300 give
                            // layoutX 300; a match here replaces any tile the first loop found.
                            int borderX = SizeWidth - tilesWidth;
                            int borderY = SizeHeight - tilesHeight;
                            int centerX = locX + sizeX / 2 - borderX;
                            int centerY = locY + sizeY / 2 - borderY;
                            int maxRight = 0, maxBottom = 0;
                            // Uses the full layout count, including entries with no size.
                            for (int k = 0; k < Enumerable.Count(imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout); k++)
                            {
                                int right2 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].X + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].Width;
                                if (maxRight < right2) maxRight = right2;
                                int bottom2 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].Y + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].Height;
                                if (maxBottom < bottom2) maxBottom = bottom2;
                            }
                            int layoutX = (int)((double)maxRight / (double)tilesWidth * centerX);
                            int layoutY = (int)((double)maxBottom / (double)tilesHeight * centerY);
                            for (int k = 0; k < Enumerable.Count(imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout); k++)
                            {
                                int left2 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].X;
                                int right2 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].X + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].Width;
                                int top2 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].Y;
                                int bottom2 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].Y + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[k].Height;
                                if ((layoutX >= left2 && layoutX <= right2) && (layoutY >= top2 && layoutY <= bottom2))
                                {
                                    iTile = k + 1;
                                    break;
                                }
                            }

                        }
                        else
                        {
                            // Non-uniform layouts scale the viewer's top-left corner, not its
                            // centre, by each entry's size over the viewer's pixel size and take
                            // the first entry containing that point; a zero sizeX or sizeY throws
                            // into the outer catch.
                            int xc, yc;

                            int Itemcount = Enumerable.Count(imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout);
                            for (int d = 0; d < Itemcount; d++)
                            {
                                left1 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[d].X;
                                int right1 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[d].X + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[d].Width;
                                top1 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[d].Y;
                                int bottom1 = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[d].Y + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[d].Height;
                                xc = (locX * (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[d].Width) / sizeX) ;
                                yc = (locY * imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[d].Height / sizeY) ;
                                if ((xc >= left1 && xc <= right1) && (yc >= top1 && yc <= bottom1))
                                {
                                    iTile = d + 1;
                                    break;
                                }
                            }
                        }
                    }
                }



                // Kachel means tile; iTile stays 0 when no tile matched.
                Trace.WriteLine("Dropping: " + sData + "-> View:" + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.FQID.ObjectId.ToString() + " Kachel:" + iTile.ToString());

                // Base64 of the UTF-8 bytes keeps any '^' in the dropped text from being read as a
                // field separator.
                byte[] bytearray = System.Text.Encoding.UTF8.GetBytes(sData);
                String base64data = Convert.ToBase64String(bytearray);

                // Fields in order: the "?MAP" tag, the encoded text, "window(view)", the tile
                // number (0 when unknown) and the view's object id.
                bool b_send = m_pDef.send2Ls("?MAP" + "^" + base64data + "^" + imageViewerAddOn.WindowInformation.Window.Name + "(" + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Name + ")" + "^" + iTile.ToString() + "^" + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.FQID.ObjectId.ToString());
                // A false return from send2Ls is only reported; nothing is retried.
                if (!b_send) System.Windows.MessageBox.Show("No Gateway available");
            }
            catch (Exception e2)
            {
                // Any failure in lookup, parsing or geometry is shown with its full exception text
                // instead of reaching the client.
                System.Windows.MessageBox.Show("Error in ButtonDrop   " + e2.ToString());
            }
        }
        /// <summary>
        /// Runs shutdown when the object is finalized, so the global camera values are cleared then
        /// as well.
        /// </summary>
        ~DragAndDrop()
        {
            shutdown();
        }

        /// <summary>
        /// Clears the global current-camera values, stops resize handling and unsubscribes from new
        /// viewers; existing buttons and their close and resize handlers stay attached.
        /// </summary>
        public void shutdown()
        {
            global.Instance.m_sCurrentCamera = "";
            global.Instance.m_pCurrentCamera = null;
            m_bShutdown = true;
            VideoOS.Platform.ClientControl.Instance.NewImageViewerControlEvent -= NewImageViewerControlEvent;
        }
    }
#pragma warning restore CA1416
}
