/*
 * Shows one alarm pane in a client view. The pane is a caption strip, a header with a follow-alarm
 * checkbox, a footer with position and clear buttons, or a video pane for live or recorded
 * playback, and the caption text picks which. Init reads the view item manager's properties, such
 * as camera, caption, color and start/event/stop times, then builds a private playback controller
 * that links the image viewer, the audio player and a hidden playback toolbar. It then limits
 * playback to a time window chosen by the caption prefix. Mouse handlers show or hide the toolbar
 * and reset playback to that window. Playback time changes outside the window hide the video
 * behind a label that a double click clears. Close releases the controller and unhooks the
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Linq;
using System.Diagnostics;

using VideoOS.Platform;
using VideoOS.Platform.Client;
using System.Drawing;

namespace MibeTo.Client
{
    /// <summary>
    /// Interaction logic for MibeToalarmViewItemWpfUserControl.xaml
    /// </summary>
    public partial class MibeToalarmViewItemWpfUserControl : ViewItemWpfUserControl
    {
        /// <summary>
        /// Holds the pane's properties and the selected camera; raising its PropertyChangedEvent
        /// reconnects the viewer to SelectedCamera.
        /// </summary>
        private MibeToalarmViewItemManager _viewItemManager;
        /// <summary>
        /// Playback toolbar; stays collapsed until a left click on the video shows it.
        /// </summary>
        private PlaybackWpfUserControl _playbackWpfUserControl;
        private ImageViewerWpfControl _imageViewerControl;
        private AudioPlayerControl _audioPlayerControl;
        /// <summary>
        /// Id of the playback controller made in Init; Close hands it back to ClientControl, even
        /// in live mode.
        /// </summary>
        private FQID _playbackFQID;

        /// <summary>
        /// Controller for _playbackFQID; in live mode it is set to null, and the click handlers
        /// test for that null to skip all playback work.
        /// </summary>
        PlaybackController m_pPc = null;
        /// <summary>
        /// Start of the allowed playback window, set in Init from the caption prefix; right click
        /// and double click return playback to it.
        /// </summary>
        DateTime m_dtVon = new DateTime();
        /// <summary>
        /// End of the allowed playback window; for the alarm picture pane it equals the start, so
        /// only the event moment is shown.
        /// </summary>
        DateTime m_dtBis = new DateTime();
        /// <summary>
        /// Read by the ShowToolbar override; left click sets it true, right click sets it false.
        /// </summary>
        Boolean m_bShowToolBar = false;
        /// <summary>
        /// True only for captions starting with "alarmbild"; it turns off the toolbar clicks and
        /// changes how recorded frames are awaited.
        /// </summary>
        Boolean m_bAlarmPicturePlayer=false;
        DateTime m_dtJetzt = DateTime.Now;
        Boolean m_bCheckTime = false;
        String m_sCaption = "";
        /// <summary>
        /// Set by a double click on the out-of-window label so the label stays hidden while
        /// playback jumps back; cleared once a frame or time inside the window arrives.
        /// </summary>
        Boolean m_bResetting = false;

        /// <summary>
        /// Create a MibeToalarmViewItemWpfUserControl
        /// </summary>
        /// <param name="viewItemManager">MibeToalarmViewItemManager that contains needed settings</param>
        public MibeToalarmViewItemWpfUserControl (MibeToalarmViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            InitializeComponent();
        }

        /// <summary>
        /// Needs _imageViewerControl to exist, so it is called only from Init after the viewer is
        /// built.
        /// </summary>
        void SetUpApplicationEventListeners ()
        {
            // Camera changes from the manager reconnect the viewer and audio through this handler.
            _viewItemManager.PropertyChangedEvent += ViewItemManagerPropertyChangedEvent;
            _imageViewerControl.MouseLeftButtonDown += _imageViewerControl_LeftClickEvent;
            _imageViewerControl.MouseRightButtonDown += _imageViewerControl_RightClickEvent;
            textblockOFview.MouseRightButtonDown -= _imageViewerControl_RightClickEvent;
            _imageViewerControl.MouseDoubleClick += _imageViewerControl_DoubleClickEvent;
            _imageViewerControl.AllowDrop = false;
            // The handler reads a list of device ids from the drag data and uses only the first
            // one as the camera.
            _imageViewerControl.Drop += _imageViewerControl_Drop;
        }

        void RemoveApplicationEventListeners ()
        {
            // Unsubscribes from the manager first because that subscription does not depend on the
            // viewer.
            _viewItemManager.PropertyChangedEvent -= ViewItemManagerPropertyChangedEvent;
            // The viewer is created only in Init, so this guard covers a Close before Init ever
            // ran.
            if (_imageViewerControl != null)
            {
                _imageViewerControl.MouseLeftButtonDown -= _imageViewerControl_LeftClickEvent;
                _imageViewerControl.MouseRightButtonDown -= _imageViewerControl_RightClickEvent;
                textblockOFview.MouseRightButtonDown -= _imageViewerControl_RightClickEvent;
                _imageViewerControl.MouseDoubleClick -= _imageViewerControl_DoubleClickEvent;
                _imageViewerControl.AllowDrop = false;
                _imageViewerControl.Drop -= _imageViewerControl_Drop;
            }
        }

        /// <summary>
        /// Maximizable property tells the system that this ViewItem can be shown maximized in a separate window.
        /// </summary>
        public override bool Maximizable { get { return true; } }

        /// <summary>
        /// Selectable property tells the system that a camera can be selected just by selecting in this view item.
        /// </summary>
        public override bool Selectable { get { return true; } }

        /// <summary>
        /// ShowToolbar property tells the system that the view item wants to have a view item toolbar visible for this item. In this case the toolbar is hidden by default. It can be set anyway.
        /// </summary>
        public override bool ShowToolbar { get { return m_bShowToolBar; } }

        /// <summary>
        /// Convert Points (Typo) into Pixels (GUI Control)
        /// </summary>
        /// <param name="points">Value in Points</param>
        /// <returns>Value in Pixels</returns>
        public static double PointsToPixels(double points)
        {
            // 96 screen pixels and 72 points per inch, so 12 points become 16 pixels.
            return points * 96.0 / 72.0;
        }

        /// <summary>
        /// Initialization of the ViewItem. Occurs when a configuration change requires a new creation of the ViewItem (restart, changed item, new item, ...)
        /// </summary>
        public override void Init()
        {
            // The out-of-window label stays hidden until a playback time outside the window
            // arrives.
            canvasLabel.Visibility = Visibility.Hidden;
            canvasLabel.MouseDoubleClick += _canvasLabelMouseDoubleClickEvent;

            // Opaque black as a default background; the color property later replaces it only for
            // the caption text block.
            System.Drawing.Color sysColor = System.Drawing.Color.FromArgb(Convert.ToInt32("0xFF000000", 16));
            System.Windows.Media.Color mediaColor = System.Windows.Media.Color.FromArgb(sysColor.A, sysColor.R, sysColor.G, sysColor.B);

            // The toolbar, audio player and image viewer are built and placed before the playback
            // controller exists, and are linked to it below.
            _playbackWpfUserControl = new PlaybackWpfUserControl();
            canvasPlaybackControl.Children.Add(_playbackWpfUserControl);

            _audioPlayerControl = ClientControl.Instance.GenerateAudioPlayerControl(WindowInformation);
            _audioPlayerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            _audioPlayerControlHost.Child = _audioPlayerControl;

            _imageViewerControl = new ImageViewerWpfControl(WindowInformation);
            _imageViewerControl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            _imageViewerControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _imageViewerControl.EnableMouseControlledPtz = false;
            _imageViewerControl.Selected = false;
            _imageViewerControl.Background = new System.Windows.Media.SolidColorBrush(mediaColor);
            this.Background = new System.Windows.Media.SolidColorBrush(mediaColor);
            canvasVideo.Background = new System.Windows.Media.SolidColorBrush(mediaColor);
            canvasPlaybackControl.Background = new System.Windows.Media.SolidColorBrush(mediaColor);
            canvasVideo.Children.Add(_imageViewerControl);

            // define the playback controller instance that interconnects all elements.
            _playbackFQID = ClientControl.Instance.GeneratePlaybackController();

            // hand a pointer to the interconnect structure to all involved elements.
            _playbackWpfUserControl.Init(_playbackFQID);
            // Playback options are set on the controller object itself, which the viewer, toolbar
            // and audio player share through _playbackFQID.
            m_pPc = ClientControl.Instance.GetPlaybackController(_playbackFQID);
            m_pPc.SkipGaps = false;
            m_pPc.PlaybackSpeed = 1.0;
            // The toolbar is enabled here so that it starts up linked to the controller, and it is
            // collapsed again after the caption branch runs.
            _playbackWpfUserControl.SetEnabled(true);
            _playbackWpfUserControl.IsEnabled = true;
            _playbackWpfUserControl.Visibility = Visibility.Visible;

            _audioPlayerControl.PlaybackControllerFQID = _playbackFQID;
            _imageViewerControl.PlaybackControllerFQID = _playbackFQID;

            String[] mindPlayBack = new String[0];

            String sCaption = "";
            String sAlarm = "";
            String sAlarmMsg = "";
            String sColor = "Black";
            String sCameraName = "";

            // Default times when properties are missing: start 10 seconds before now, event 5
            // seconds before, stop now. The string round trip drops the fractions of a second.
            DateTime dtJetzt = DateTime.Now;
            DateTime dtEreigniss= dtJetzt.AddSeconds(-5);
            DateTime vonzeit= dtJetzt.AddSeconds(-5);
            DateTime biszeit= dtJetzt;
            String svonzeit = dtJetzt.AddSeconds(-10).ToString();
            String sEreigniss = dtJetzt.AddSeconds(-5).ToString();
            String sbiszeit = dtJetzt.AddSeconds(0).ToString();

            double d1, d2;

            TimeSpan tsSequence;

            // ######################################################
            // Eigenschaften der Voransicht.

            // Kamera
            if (_viewItemManager.properties.ContainsKey("CameraId"))
            {
                // new Guid throws if CameraId is not a valid Guid string, and that exception
                // leaves Init.
                var item = Configuration.Instance.GetItem(new Guid(_viewItemManager.properties["CameraId"]), Kind.Camera);

                int stop = 0;
                if (item == null) stop = 1;
                _viewItemManager.SelectedCamera = item;
            }

            if (_viewItemManager.properties.ContainsKey("CameraName")) sCameraName = _viewItemManager.properties["CameraName"];

            if (_viewItemManager.properties.ContainsKey("Caption")) sCaption = _viewItemManager.properties["Caption"];
            if (_viewItemManager.properties.ContainsKey("Color")) sColor = _viewItemManager.properties["Color"];

            // The times are strings in the properties and are parsed in the current culture below.
            if (_viewItemManager.properties.ContainsKey("Start")) svonzeit = _viewItemManager.properties["Start"];
            if (_viewItemManager.properties.ContainsKey("Event")) sEreigniss = _viewItemManager.properties["Event"];
            if (_viewItemManager.properties.ContainsKey("Stop")) sbiszeit = _viewItemManager.properties["Stop"];

            if (_viewItemManager.properties.ContainsKey("AlarmName")) sAlarm = _viewItemManager.properties["AlarmName"];
            if (_viewItemManager.properties.ContainsKey("AlarmMsg")) sAlarmMsg = _viewItemManager.properties["AlarmMsg"];

            // If a parse throws, the values parsed before it are kept and the rest keep their
            // defaults; for example, a bad Event string keeps the parsed start but leaves event at
            // now−5s and stop at now.
            try
            {
                vonzeit=DateTime.Parse(svonzeit);
                dtEreigniss = DateTime.Parse(sEreigniss);
                biszeit = DateTime.Parse(sbiszeit);
            }
            catch (Exception e) { }
            // Normalizes the color to an 0xAARRGGBB string: "Black" (5 chars) becomes
            // "0xFF000000", and "00FF00" becomes "0x00FF00" and then "0xFF00FF00" with full alpha
            // added. Convert.ToInt32 with base 16 accepts the 0x prefix and reads the 32 bits as
            // two's complement.
            if (sColor.Count() < 6) sColor = "0xFF000000";
            if (!sColor.ToLower().StartsWith("0x")) sColor = "0x" + sColor;
            if (sColor.Count() < 10) sColor = "0xFF" + sColor.Substring(sColor.Length-6);
            sysColor = System.Drawing.Color.FromArgb(Convert.ToInt32(sColor, 16));
            mediaColor = System.Windows.Media.Color.FromArgb(sysColor.A, sysColor.R, sysColor.G, sysColor.B);

            textblockOFview.Background = new System.Windows.Media.SolidColorBrush(mediaColor);
            textblockOFview.Text = sCaption;

            _imageViewerControl.EnableVisibleTimestamp = false;
            _imageViewerControl.EnableVisibleCameraName = false;
            // The video stays hidden until the first recorded frame or the first live image
            // arrives, so no blank or stale frame is shown.
            _imageViewerControl.Visibility = Visibility.Hidden;

            // Header and footer panes are text only: all video, audio and playback parts are
            // collapsed and the caption is centered in white.
            if (sCaption.ToLower().StartsWith("footer") || sCaption.ToLower().StartsWith("header"))
            {
                textblockOFview.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                textblockOFview.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                textblockOFview.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                _imageViewerControl.Visibility = Visibility.Collapsed;
                _audioPlayerControlHost.Visibility = Visibility.Collapsed;
                canvasVideo.Visibility = Visibility.Collapsed;
                canvasPlaybackControl.Visibility = Visibility.Collapsed;
                m_bShowToolBar = false;
            }
            else {
                // Every video pane waits for a recorded frame before it shows the viewer; the live
                // branch below swaps this for ImageDisplayed.
                _imageViewerControl.RecordedImageReceived += new EventHandler<RecordedImageReceivedEventArgs>(RecordedImageReceivedEvent);
            }

            // The pixel height left for the caption above the video is turned into points. For
            // example, 40 px gives 30 pt and 22.5 pt for the smaller controls, and any result
            // under 6 pt falls back to 12.
            d1 = textblockOFview.ActualHeight - canvasVideo.ActualHeight;
            d2 = d1 / 96 * 72;
            System.Diagnostics.Trace.WriteLine("Höhe " + Math.Round(d1, 0) + " (" + Math.Round(d2) + ") " + sCaption);

            if (d2 < 6)
                d2 = 12;
            textblockOFview.FontSize = d2;
            alarmCheck.FontSize = d2*0.75;
            position.FontSize = d2*0.75;
            clear.FontSize = d2*0.75;

            // The prefixes are tested in order, so "alarmbild" and "voralarm" must stay ahead of
            // "alarm": "alarmbild" also starts with "alarm" and would otherwise get the full alarm
            // window.
            if (sCaption.ToLower().StartsWith("header"))
            {
                // The header shows the alarm name and the event time string, or stays empty when
                // no alarm name is set.
                if (sAlarm != "") textblockOFview.Text = sAlarm+" ("+sEreigniss+")"; else textblockOFview.Text = "";
                alarmCheck.Visibility = Visibility.Visible;
                // IsChecked is set before the handlers are attached, so loading the global value
                // does not write it back.
                alarmCheck.IsChecked = MibeTo.Global.global.Instance.AlarmViewFollows;
                alarmCheck.Checked += CheckboxAlarmFollowCheckedEvent;
                alarmCheck.Unchecked += CheckboxAlarmFollowUnCheckedEvent;
            }
            else
            if (sCaption.ToLower().StartsWith("alarmbild"))
            {
                // The alarm picture pane uses a window of zero length at the event time, so it
                // shows a single still frame.
                m_bAlarmPicturePlayer = true;
                m_dtVon = dtEreigniss;
                m_dtBis = dtEreigniss;
                m_pPc.SetSequence(m_dtVon, m_dtBis);
                m_pPc.PlaybackMode = PlaybackController.PlaybackModeType.Stop;
                _imageViewerControl.MouseLeftButtonDown -= ImageViewerControlClickEvent;
                _imageViewerControl.MouseRightButtonDown -= _imageViewerControl_RightClickEvent;
            }
            else
            if (sCaption.ToLower().StartsWith("voralarm"))
            {
                // Pre-alarm window runs from the start time to the event time. With start 10:15:00
                // and event 10:15:05, the caption becomes "Voralarm 10:15:00-10:15:05".
                m_dtVon = vonzeit;
                m_dtBis = dtEreigniss;
                m_pPc.SetSequence(m_dtVon, m_dtBis);
                m_pPc.PlaybackMode = PlaybackController.PlaybackModeType.Stop;
                textblockOFview.Text = textblockOFview.Text+" "+ m_dtVon.ToString("HH:mm:ss") + "-" + m_dtBis.ToString("HH:mm:ss");
                // Time changes are watched so that scrubbing outside the window hides the video
                // and shows the label.
                m_pPc.PlaybackTimeChangedEvent += PlaybackControllerPlaybackTimeChangedEvent;
            }
            else
            if (sCaption.ToLower().StartsWith("alarm"))
            {
                // Full alarm window runs from the start time to the stop time.
                m_dtVon = vonzeit;
                m_dtBis = biszeit;
                m_pPc.SetSequence(m_dtVon, m_dtBis);
                m_pPc.PlaybackMode = PlaybackController.PlaybackModeType.Stop;
                textblockOFview.Text = textblockOFview.Text + " " +  m_dtVon.ToString("HH:mm:ss") + "-" + m_dtBis.ToString("HH:mm:ss");
                m_pPc.PlaybackTimeChangedEvent += PlaybackControllerPlaybackTimeChangedEvent;
            }
            else
            if (sCaption.ToLower().StartsWith("nachalarm"))
            {
                // Post-alarm window runs from the event time to the stop time.
                m_dtVon = dtEreigniss;
                m_dtBis = biszeit;
                m_pPc.SetSequence(m_dtVon, m_dtBis);
                m_pPc.PlaybackMode = PlaybackController.PlaybackModeType.Stop;
                textblockOFview.Text = textblockOFview.Text + " " + m_dtVon.ToString("HH:mm:ss") + "-" + m_dtBis.ToString("HH:mm:ss");
                m_pPc.PlaybackTimeChangedEvent += PlaybackControllerPlaybackTimeChangedEvent;
            }
            else
            if (sCaption.ToLower().StartsWith("live"))
            {
                // A new delegate for the same method and target removes the earlier subscription,
                // because delegates compare equal on method and target.
                _imageViewerControl.RecordedImageReceived -= new EventHandler<RecordedImageReceivedEventArgs>(RecordedImageReceivedEvent);
                _imageViewerControl.ImageDisplayed += ImageDisplayedEvent;
                // Without a controller, the click handlers skip all toolbar and window logic, and
                // the viewer shows live video with mouse PTZ.
                m_pPc = null;
                _imageViewerControl.EnableMouseControlledPtz = true;
                
                _audioPlayerControl.PlaybackControllerFQID = null;
                _imageViewerControl.PlaybackControllerFQID = null;
                _imageViewerControl.EnableVisibleTimestamp = false;
                _imageViewerControl.EnableVisibleCameraName = false;
                _imageViewerControl.StartLive();
                _imageViewerControl.MouseLeftButtonDown -= ImageViewerControlClickEvent;
                _imageViewerControl.MouseRightButtonDown -= _imageViewerControl_RightClickEvent;
            }
            else
            if (sCaption.ToLower().StartsWith("footer"))
            {
                // The footer shows the alarm message and gets the two buttons that save the window
                // position and clear the alarm view.
                textblockOFview.Text = sAlarmMsg;
                position.Visibility = Visibility.Visible;
                position.Click += PositionButtonPressedEvent;
                clear.Visibility = Visibility.Visible;
                clear.Click += ClearButtonPressedEvent;
            }

            // The toolbar is collapsed in every mode; a left click on a playback pane shows it
            // again.
            _playbackWpfUserControl.SetEnabled(false);
            _playbackWpfUserControl.IsEnabled = false;
            _playbackWpfUserControl.Visibility = Visibility.Collapsed;
            // The toolbar's range and selection match the controller's window; for the alarm
            // picture pane the span is zero.
            tsSequence = m_dtBis - m_dtVon;
            _playbackWpfUserControl.SetSequence(m_dtVon, m_dtBis);
            _playbackWpfUserControl.SelectionFromTime = m_dtVon;
            _playbackWpfUserControl.SelectionToTime = m_dtBis;
            _playbackWpfUserControl.TimeSpan = tsSequence;

            // Register event listeners
            SetUpApplicationEventListeners();

            // The viewer is initialized even with no camera; with a camera, the property-changed
            // handler sets the camera, initializes again and connects.
            _imageViewerControl.Initialize();
            if (_viewItemManager.SelectedCamera != null)
                ViewItemManagerPropertyChangedEvent(this, null);
        }
        /// <summary>
        /// Closing of the ViewItem. Occurs when a configuration change requires a new creation of the ViewItem (restart, changed item, new item, ...) or if the configuration for the visible View is changed
        /// </summary>
        public override void Close()
        {
            // Controls are closed before the controller is released, and listeners are removed
            // last.
            if (_playbackWpfUserControl != null)
                _playbackWpfUserControl.Close();
            if (_imageViewerControl != null)
            {
                _imageViewerControl.Disconnect();
                _imageViewerControl.Close();
            }
            if (_audioPlayerControl != null)
            {
                _audioPlayerControl.Disconnect();
                _audioPlayerControl.Close();
            }
            ClientControl.Instance.ReleasePlaybackController(_playbackFQID);

            RemoveApplicationEventListeners();
        }


        /// <summary>
        /// Writes straight to the shared global setting, so every pane that reads AlarmViewFollows
        /// sees the change.
        /// </summary>
        private void CheckboxAlarmFollowCheckedEvent(object sender, System.Windows.RoutedEventArgs e)
        {
            MibeTo.Global.global.Instance.AlarmViewFollows = true;
        }

        private void CheckboxAlarmFollowUnCheckedEvent(object sender, System.Windows.RoutedEventArgs e)
        {
            MibeTo.Global.global.Instance.AlarmViewFollows = false;
        }

        /// <summary>
        /// One-shot handler for live mode: it unhooks itself and shows the viewer on the first
        /// image.
        /// </summary>
        private void ImageDisplayedEvent(object sender, ImageDisplayedEventArgs e)
        {
            _imageViewerControl.ImageDisplayed -= new EventHandler<ImageDisplayedEventArgs>(ImageDisplayedEvent);
            _imageViewerControl.Visibility = Visibility.Visible; // Sichtbar machen.
        }

        /// <summary>
        /// Frames before m_dtBis keep the handler in place for the alarm picture pane. The first
        /// frame at or after the event time switches playback to forward and ends the wait. Other
        /// panes unhook on their first frame.
        /// </summary>
        private void RecordedImageReceivedEvent(object sender, RecordedImageReceivedEventArgs e)
        {
            bool bok = true;
            if (m_bAlarmPicturePlayer)
            {
                // Frame times are compared in local time because the window bounds come from
                // locally parsed strings.
                if (e.DateTime.ToLocalTime() >= m_dtBis)
                {
                    m_pPc.PlaybackMode = PlaybackController.PlaybackModeType.Forward;
                    bok = true;
                }
                else bok = false;
            }
            if (bok) {
                _imageViewerControl.RecordedImageReceived -= new EventHandler<RecordedImageReceivedEventArgs>(RecordedImageReceivedEvent);
            }
            _imageViewerControl.Visibility = Visibility.Visible; // Sichtbar machen.
            // A frame has arrived, so any reset started by a label double click is finished.
            m_bResetting = false;
        }

        /// <summary>
        /// Runs the normal left-click behavior, then raises the click event and marks the viewer
        /// selected again.
        /// </summary>
        private void ImageViewerControlClickEvent(object sender, EventArgs e)
        {
            _imageViewerControl_LeftClickEvent(sender, e);
            FireClickEvent();
            _imageViewerControl.Selected = true;
        }

        private void _imageViewerControl_DoubleClickEvent(object sender, EventArgs e)
        {
            FireDoubleClickEvent();
        }

        private void ClearButtonPressedEvent(object sender, EventArgs e)
        {
            MibeTo.Global.global.Instance.WVM.clearAlarmViewWindow();
        }

        /// <summary>
        /// Reads this window's location and size from its configuration item and stores them in the
        /// global alarm view rectangle. If WVM is set, the rectangle is also passed to it under the
        /// "((AlarmView))" key. Int32.Parse throws if a stored value is not an integer.
        /// </summary>
        private void PositionButtonPressedEvent(object sender, EventArgs e)
        {
            List<Item> windowItems = Configuration.Instance.GetItemsByKind(Kind.Window);

            Item aktuell = Configuration.Instance.GetItem(WindowInformation.WindowId, Kind.Window);
            // All four properties must exist; otherwise the button does nothing.
            if (aktuell.Properties.ContainsKey("Location.X") && aktuell.Properties.ContainsKey("Location.Y") &&
                aktuell.Properties.ContainsKey("Size.Width") && aktuell.Properties.ContainsKey("Size.Height"))
            {
                int xx = Int32.Parse(aktuell.Properties["Location.X"]);
                int yy = Int32.Parse(aktuell.Properties["Location.Y"]);
                int ww = Int32.Parse(aktuell.Properties["Size.Width"]);
                int hh = Int32.Parse(aktuell.Properties["Size.Height"]);

                MibeTo.Global.global.Instance.AlarmViewRect = new Rectangle(xx, yy, ww, hh);
                if (MibeTo.Global.global.Instance.WVM != null)
                {
                    MibeTo.Global.global.Instance.WVM.setWindowRect("((AlarmView))", MibeTo.Global.global.Instance.AlarmViewRect );
                }
            }
        }


        /// <summary>
        /// Clears and hides the out-of-window label, then runs the right-click reset to return
        /// playback to the window. The resetting flag stops the label from coming back while the
        /// controller moves back.
        /// </summary>
        private void _canvasLabelMouseDoubleClickEvent(object sender, EventArgs e)
        {
            m_bResetting = true;
            canvasLabel.Content = "";
            canvasLabel.UpdateLayout();
            canvasLabel.Visibility = Visibility.Hidden;
            canvasVideo.UpdateLayout();
            _imageViewerControl_RightClickEvent(sender, e);
        }

        /// <summary>
        /// Hides the toolbar and the timestamp, resets the controller to the alarm window and stops
        /// it. Live and alarm picture panes are left alone.
        /// </summary>
        private void _imageViewerControl_RightClickEvent(object sender, EventArgs e)
        {

            if (m_pPc != null)
            if (m_bAlarmPicturePlayer == false)
            {
                _playbackWpfUserControl.SetEnabled(false);
                _playbackWpfUserControl.IsEnabled = false;
                _playbackWpfUserControl.Visibility = Visibility.Collapsed;
                m_bShowToolBar = false;

                m_pPc.SetSequence(m_dtVon, m_dtBis);
                m_pPc.PlaybackMode = PlaybackController.PlaybackModeType.Stop;

                _imageViewerControl.EnableVisibleTimestamp = false;
            }
        }

        /// <summary>
        /// Shows the toolbar, timestamp and digital zoom on playback panes. The click event and
        /// selection apply to every pane, live ones included.
        /// </summary>
        private void _imageViewerControl_LeftClickEvent(object sender, EventArgs e)
        {
            if (m_pPc != null)
            if (m_bAlarmPicturePlayer==false)
            {

                _playbackWpfUserControl.SetEnabled(true);
                _playbackWpfUserControl.IsEnabled = true;
                _playbackWpfUserControl.Visibility = Visibility.Visible;
                m_bShowToolBar = true;
                _imageViewerControl.EnableVisibleTimestamp = true;
                _imageViewerControl.EnableDigitalZoom = true;
            }
            FireClickEvent();
            _imageViewerControl.Selected = true;
        }

        /// <summary>
        /// Outside [m_dtVon, m_dtBis], the video is hidden and the label tells the user to double
        /// click it; inside, the label clears and the video is shown again. With a window of
        /// 10:15:00 to 10:15:05, a time of 10:15:07 hides the video.
        /// </summary>
        private void PlaybackControllerPlaybackTimeChangedEvent(object sender, PlaybackController.TimeEventArgs e)
        {
            if (e.Time.ToLocalTime() < m_dtVon || e.Time.ToLocalTime() > m_dtBis)
            {
                _imageViewerControl.Visibility = Visibility.Hidden;
                if (!m_bResetting) canvasLabel.Visibility = Visibility.Visible;
                canvasLabel.Content = "Zeit außerhalb des Alarm-Ereignis\n\n- Zurück HIER per Doppelklick -";
            }
            else
            {
                // Returning inside the window ends a reset started by the label.
                m_bResetting = false;
                canvasLabel.Visibility = Visibility.Hidden;
                canvasLabel.Content = "";
                _imageViewerControl.Visibility = Visibility.Visible; // Sichtbar machen.
            }
        }

        /// <summary>
        /// Needs SelectedCamera to be non-null, because it reads its FQID without checking. Init
        /// calls it only when a camera is set.
        /// </summary>
        void ViewItemManagerPropertyChangedEvent(object sender, EventArgs e)
        {
            // The old camera is disconnected before the FQID is replaced, so no connection is left
            // open on the previous camera.
            if (_imageViewerControl.CameraFQID != null)
            {
                _imageViewerControl.Disconnect();
            }
            _imageViewerControl.CameraFQID = _viewItemManager.SelectedCamera.FQID;
            _imageViewerControl.Initialize();
            _imageViewerControl.Connect();

            _playbackWpfUserControl.SetCameras(new List<FQID>() { _viewItemManager.SelectedCamera.FQID });

            var cameraItem = Configuration.Instance.GetItem(_viewItemManager.SelectedCamera.FQID);
            Item microphoneItem = null;
            // If the camera has several related microphones, the last one found is used.
            foreach (var relatedDevice in cameraItem.GetRelated())
            {
                if (relatedDevice.FQID.Kind == Kind.Microphone)
                    microphoneItem = relatedDevice;
            }
            // Audio is disconnected before any new connect. If the camera has no microphone, audio
            // stays disconnected.
            if (_audioPlayerControl.MicrophoneFQID != null)
                _audioPlayerControl.Disconnect();
            if (microphoneItem != null)
            {
                _audioPlayerControl.MicrophoneFQID = microphoneItem.FQID;
                _audioPlayerControl.Initialize();
                _audioPlayerControl.Connect();
            }
        }

        void showCamera (Dictionary<string,string> dicProp)
        {
            if (dicProp.ContainsKey("CameraId")) {
                _viewItemManager.SelectedCamera = Configuration.Instance.GetItem(new Guid(dicProp["CameraId"]), Kind.Camera);
                ViewItemManagerPropertyChangedEvent(null, null);
                }
            else
            {
                MessageBox.Show("no camera");
            }
        }

        private void _imageViewerControl_Drop(object sender, DragEventArgs e)
        {
            // Reads the device id list that the client puts in drag data under this format name.
            var droppedIds = e.Data.GetData("VideoOS.RemoteClient.Application.DragDrop.DraggedDeviceIdList") as List<Guid>;
            if (droppedIds != null && droppedIds.Any())
            {
                // Only the first dropped id is used, and it is looked up as a camera.
                _viewItemManager.SelectedCamera = Configuration.Instance.GetItem(droppedIds[0], Kind.Camera);
                ViewItemManagerPropertyChangedEvent(null, null);
                e.Handled = true;
            }
            else
            {
                MessageBox.Show("DragDrop: the only supported dragged content for this plugin is a camera");
                e.Handled = false;
            }
        }

        /// <summary>
        /// Print property tells the system that this ViewItem wants to be printed by sending the image in the ViewItem.
        /// </summary>
        /// Print method details see <see cref="ViewItemUserControl.Print()"/>
        public override void Print()
        {
            // Adds the camera name to the print when a camera is selected.
            if (_viewItemManager.SelectedCamera != null)
                base.Print("MyName", "Some Information", _viewItemManager.SelectedCamera.Name);
            else
                base.Print("MyName", "Some Information");
        }

        /// <summary>
        /// Selected property indicates that the view item has been selected and at the same time tell the view items to update the border.
        /// </summary>
        public override bool Selected
        {
            get { return base.Selected; }
            set
            {
                // The viewer is forwarded the selection before the base updates the border; before
                // Init there is no viewer, so only the base is set.
                if (_imageViewerControl != null)
                {
                    _imageViewerControl.Selected = value;
                }
                base.Selected = value;
            }
        }
    }
}
