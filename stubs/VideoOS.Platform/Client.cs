// Part of the VideoOS.Platform stand-in: the client's video controls and add-ons as the plug-ins
// use them. They are members only: no video is decoded or shown here (see README).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VideoOS.Platform
{
    public partial class Item
    {
        /// <summary>
        /// Always an empty list in this stub, whereas the SDK's Item.GetRelated gives the item's
        /// related items, such as the microphones and speakers of a camera.
        /// </summary>
        public List<Item> GetRelated() { return new List<Item>(); }
    }
}

namespace VideoOS.Platform.Client
{
    public enum ImageViewerType { Normal, Alarm }

    public class WindowInformation
    {
        public Guid WindowId { get { return Window != null ? Window.FQID.ObjectId : Guid.Empty; } }
        public Item Window { get; set; }
        public ViewAndLayoutItem ViewAndLayoutItem { get; set; }
    }

    public class ActiveElementsOverlayRenderParameters
    {
        public bool ShowAlways { get; set; }
        public int ZOrder { get; set; }
        public bool FollowDigitalZoom { get; set; }
    }

    public class ImageViewerAddOn
    {
        public event EventHandler CloseEvent;
        public event EventHandler UserControlSizeOrLocationChangedEvent;
        public ImageViewerType ImageViewerType { get; set; }
        public bool ShowMetadataOverlay { get; set; }
        public FQID CameraFQID { get; set; }
        public Size PaintSize { get; set; }
        public Point PaintLocation { get; set; }
        public Size Size { get; set; }
        public Point Location { get; set; }
        public int ViewItemIndex { get; set; }
        public WindowInformation WindowInformation { get; set; }
        /// <summary>
        /// Only hands back a fresh id and draws nothing, while the SDK places the elements as an
        /// overlay on the image viewer.
        /// </summary>
        public Guid ActiveElementsOverlayAdd(List<System.Windows.FrameworkElement> elements, ActiveElementsOverlayRenderParameters parameters) { return Guid.NewGuid(); }
    }

    public class ImageDisplayedEventArgs : EventArgs { public DateTime DateTime { get; set; } }
    public class RecordedImageReceivedEventArgs : EventArgs { public DateTime DateTime { get; set; } }

    public class ImageViewerWpfControl : System.Windows.Controls.UserControl
    {
        public ImageViewerWpfControl(WindowInformation windowInformation) { }
        /// <summary>
        /// ImageDisplayed and RecordedImageReceived are never raised in this stub, whereas the
        /// SDK's control raises them as images are shown and received.
        /// </summary>
        public event EventHandler<ImageDisplayedEventArgs> ImageDisplayed;
        public event EventHandler<RecordedImageReceivedEventArgs> RecordedImageReceived;
        public FQID CameraFQID { get; set; }
        public FQID PlaybackControllerFQID { get; set; }
        public bool Selected { get; set; }
        public bool EnableDigitalZoom { get; set; }
        public bool EnableMouseControlledPtz { get; set; }
        public bool EnableVisibleCameraName { get; set; }
        public bool EnableVisibleTimestamp { get; set; }
        public void Initialize() { }
        public void Connect() { }
        public void Disconnect() { }
        public void StartLive() { }
        public void Close() { }
    }

    public class PlaybackWpfUserControl : System.Windows.Controls.UserControl
    {
        public DateTime SelectionFromTime { get; set; }
        public DateTime SelectionToTime { get; set; }
        public TimeSpan TimeSpan { get; set; }
        public void Init(FQID playbackController) { }
        public void SetCameras(List<FQID> cameras) { }
        public void SetEnabled(bool enabled) { }
        public void SetSequence(DateTime from, DateTime to) { }
        public void Close() { }
    }

    public class AudioPlayerControl : System.Windows.Forms.UserControl
    {
        public FQID MicrophoneFQID { get; set; }
        public FQID PlaybackControllerFQID { get; set; }
        public void Initialize() { }
        public void Connect() { }
        public void Disconnect() { }
        public void Close() { }
    }

    public class PlaybackController
    {
        public enum PlaybackModeType { Stop, Forward, Reverse }

        public class TimeEventArgs : EventArgs { public DateTime Time { get; set; } }

        public event EventHandler<TimeEventArgs> PlaybackTimeChangedEvent;
        public PlaybackModeType PlaybackMode { get; set; }
        public double PlaybackSpeed { get; set; }
        public bool SkipGaps { get; set; }
        public void SetSequence(DateTime from, DateTime to) { }
    }
}
