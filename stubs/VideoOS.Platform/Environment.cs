// Stand-in for the environment of the VideoOS.Platform SDK, i.e. the host client itself as the
// plug-ins see it: message sending with the host's own commands carried out on the site's
// windows and views, the UI thread, and the message log that the host stand-in shows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public enum EnvironmentType { SmartClient = 0, Normal = 0, SmartClientOffline = 1, Administration = 2, Service = 3 }

    public class EnvironmentManager
    {
        private static EnvironmentManager instance;
        public static EnvironmentManager Instance { get { return instance ?? (instance = new EnvironmentManager()); } }

        /// <summary>Every message a plug-in sends or transmits and what the host did with it.</summary>
        public readonly List<string> MessageLog = new List<string>();
        public event Action<string> MessageLogged;
        public string MessageLogFile { get; set; }

        /// <summary>The running client is both: DALTEDOR asks for Normal, MibeTo for SmartClient.</summary>
        public EnvironmentType EnvironmentType { get { return EnvironmentType.Normal; } }
        public string EnvironmentProduct { get { return "Smart Client"; } }
        public Item MasterSite { get { return Site.SiteItem; } }
        public FQID CurrentSite { get { return Site.SiteItem.FQID; } }

        public void Log(string what, string text)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + what + ": " + text;
            lock (MessageLog) MessageLog.Add(line);
            if (MessageLogFile != null)
                lock (MessageLog) File.AppendAllText(MessageLogFile, line + Environment.NewLine);
            MessageLogged?.Invoke(line);
        }

        /// <summary>
        /// Only logs the title and message in this stub, whereas the SDK shows the exception in a
        /// dialog.
        /// </summary>
        public void ExceptionDialog(string title, Exception ex) { Log("ExceptionDialog", title + ": " + ex.Message); }

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter) { return Registration.Add(receiver, filter, false); }
        public void UnRegisterReceiver(object registration) { Registration.Remove(registration); }

        public Collection<object> SendMessage(Message message) { return SendMessage(message, null, null); }
        public Collection<object> SendMessage(Message message, FQID destination) { return SendMessage(message, destination, null); }

        public Collection<object> SendMessage(Message message, FQID destination, FQID sender)
        {
            Log("SendMessage", Describe(message, destination));
            Collection<object> result = Host.Carry(message, destination);
            foreach (object answer in Registration.Deliver(message, destination, sender, false))
                result.Add(answer);
            return result;
        }

        /// <summary>
        /// Runs synchronously through SendMessage and drops its answers, whereas the SDK's
        /// PostMessage queues the message and returns at once.
        /// </summary>
        public void PostMessage(Message message) { SendMessage(message, null, null); }
        public void PostMessage(Message message, FQID destination) { SendMessage(message, destination, null); }

        private static string Describe(Message message, FQID destination)
        {
            string text = message.MessageId;
            if (message.Data is MultiWindowCommandData w)
                text += " " + w.MultiWindowCommand + Host.NameOf(" view ", w.View) + Host.NameOf(" window ", w.Window)
                    + (w.Width > 0 ? " at " + w.X + "," + w.Y + " " + w.Width + "x" + w.Height : "");
            else if (message.Data is SetSelectedViewItemData s)
                text += " " + s.MoveCommand + " " + s.LayoutIndex;
            else if (message.Data is PlaybackCommandData p)
                text += " " + p.Command + " " + p.DateTime.ToString("yyyy-MM-dd HH:mm:ss");
            else if (message.Data is List<FQID> l)
                text += " " + string.Join(",", l.Select(f => Host.NameOf("", f)));
            else if (message.Data != null)
                text += " " + message.Data;
            return text + Host.NameOf(" -> ", destination);
        }
    }

    public class ClientControl
    {
        public static readonly Guid LiveBuildInWorkSpaceId = new Guid("6f1ab4a4-3a4e-4b55-9d4a-7e0f2c9b0001");
        public static readonly Guid PlaybackBuildInWorkSpaceId = new Guid("6f1ab4a4-3a4e-4b55-9d4a-7e0f2c9b0002");

        private static ClientControl instance;
        public static ClientControl Instance { get { return instance ?? (instance = new ClientControl()); } }

        /// <summary>Set by the host to its main form; without one, calls run on the caller's thread.</summary>
        public static System.Windows.Forms.Control UiControl { get; set; }

        public event Action<ImageViewerAddOn> NewImageViewerControlEvent;

        public void CallOnUiThread(Action action)
        {
            if (UiControl != null && UiControl.IsHandleCreated && UiControl.InvokeRequired)
                UiControl.Invoke(action);
            else
                action();
        }

        public ConfigItem CreateTemporaryGroupItem(string name)
        {
            var group = new ConfigItem(new FQID(Site.ServerFQID.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.UserDefined, Kind.View), name);
            lock (Configuration.Instance.Roots) Configuration.Instance.Roots.Add(group);
            return group;
        }

        public System.Windows.WindowState GetWindowState(FQID window)
        {
            Item item = Configuration.Instance.GetItem(window);
            return item != null && item.Properties.ContainsKey("State") && item.Properties["State"] == "Minimized" ? System.Windows.WindowState.Minimized : System.Windows.WindowState.Normal;
        }

        public FQID GeneratePlaybackController() { return new FQID(Site.ServerFQID.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.No, Guid.Empty); }
        /// <summary>
        /// Each call gives a new controller in this stub, so settings made on one are not seen
        /// through the next, unlike the SDK, which gives the controller that belongs to the id.
        /// </summary>
        public PlaybackController GetPlaybackController(FQID fqid) { return new PlaybackController(); }
        public void ReleasePlaybackController(FQID fqid) { }
        public AudioPlayerControl GenerateAudioPlayerControl(WindowInformation windowInformation) { return new AudioPlayerControl(); }
    }

    /// <summary>
    /// The host client's own behaviour behind the messages: floating windows, the selected window and
    /// tile, the shown workspace. Public members are for the host stand-in program and tests.
    /// </summary>
    public static class Host
    {
        public static Item SelectedWindow { get; set; }
        public static int SelectedIndex { get; private set; } = -1;
        public static Guid ShownWorkSpace { get; private set; } = ClientControl.LiveBuildInWorkSpaceId;
        public static event Action Changed;

        public static List<Item> Windows { get { return Configuration.Instance.GetItemsByKind(Kind.Window); } }

        internal static string NameOf(string prefix, FQID fqid)
        {
            if (fqid == null) return "";
            Item item = Configuration.Instance.GetItem(fqid);
            return prefix + (item != null ? "'" + item.Name + "'" : fqid.ObjectId.ToString());
        }

        /// <summary>Shows a built-in workspace (ClientControl's ids) and tells the plug-ins, with it as the data.</summary>
        public static void ShowWorkSpace(Guid workSpaceId)
        {
            ShownWorkSpace = workSpaceId;
            EnvironmentManager.Instance.Log("Host", "shows workspace " + (workSpaceId == ClientControl.PlaybackBuildInWorkSpaceId ? "Playback" : "Live"));
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ShownWorkSpaceChangedIndication, workSpaceId));
            Changed?.Invoke();
        }

        /// <summary>Selects a tile of a window as a user's click does, and tells the plug-ins.</summary>
        public static void SelectTile(Item window, int index)
        {
            SelectedWindow = window;
            List<Item> tiles = window.GetChildren().SelectMany(v => v.GetChildren()).ToList();
            if (index < 0 || index >= tiles.Count)
                return;
            SelectedIndex = index;
            EnvironmentManager.Instance.Log("Host", "selected tile " + index + " of '" + window.Name + "'");
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SelectedViewItemChangedIndication) { RelatedFQID = tiles[index].FQID });
            Changed?.Invoke();
        }

        internal static Collection<object> Carry(Message message, FQID destination)
        {
            var result = new Collection<object>();
            if (message.MessageId == MessageId.SmartClient.MultiWindowCommand && message.Data is MultiWindowCommandData data)
            {
                FQID answer = MultiWindow(data);
                if (answer != null)
                    result.Add(answer);
            }
            else if (message.MessageId == "SmartClient.SetSelectedViewItemCommand" && message.Data is SetSelectedViewItemData select)
            {
                SelectTile(SelectedWindow ?? Windows.FirstOrDefault(), select.LayoutIndex);
                return result;
            }
            else if (message.MessageId == MessageId.SmartClient.ReloadConfigurationCommand)
            {
                // The client reloads its configuration (the site's items are current) and tells the plug-ins.
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.ConfigurationChangedIndication));
                return result;
            }
            Changed?.Invoke();
            return result;
        }

        private static FQID MultiWindow(MultiWindowCommandData data)
        {
            Item window = Configuration.Instance.GetItem(data.Window);
            Item view = Configuration.Instance.GetItem(data.View);
            switch (data.MultiWindowCommand)
            {
                case "OpenFloatingWindow":
                case "OpenFullScreenWindow":
                    var opened = new Item(new FQID(Site.ServerFQID.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Window), view != null ? view.Name : "Fenster");
                    opened.Properties["Floating"] = "yes";
                    opened.Properties["FullScreen"] = data.MultiWindowCommand == "OpenFullScreenWindow" ? "yes" : "no";
                    opened.Properties["Screen"] = data.Screen != null ? data.Screen.ObjectId.ToString() : "";
                    SetLocation(opened, data);
                    if (view != null)
                        opened.Children.Add(view);
                    lock (Configuration.Instance.Roots) Configuration.Instance.Roots.Add(opened);
                    EnvironmentManager.Instance.Log("Host", "opened window '" + opened.Name + "'");
                    return opened.FQID;
                case "SetViewInWindow":
                    if (window != null && view != null)
                    {
                        window.Children.Clear();
                        window.Children.Add(view);
                        if (window.Properties.ContainsKey("Floating"))
                            window.Name = view.Name;
                    }
                    break;
                case "SetWindowLocation":
                    if (window != null)
                        SetLocation(window, data);
                    break;
                case "SelectWindow":
                    if (window != null)
                        SelectedWindow = window;
                    break;
                case "MinimizeWindow":
                case "RestoreWindow":
                    if (window != null)
                        window.Properties["State"] = data.MultiWindowCommand == "MinimizeWindow" ? "Minimized" : "Normal";
                    break;
                case "CloseSelectedWindow":
                    Item closing = data.Window != null ? window : SelectedWindow;
                    if (closing != null && closing.Properties.ContainsKey("Floating"))
                    {
                        lock (Configuration.Instance.Roots) Configuration.Instance.Roots.Remove(closing);
                        if (SelectedWindow == closing)
                            SelectedWindow = null;
                        EnvironmentManager.Instance.Log("Host", "closed window '" + closing.Name + "'");
                    }
                    break;
            }
            return null;
        }

        private static void SetLocation(Item window, MultiWindowCommandData data)
        {
            window.Properties["Location.X"] = data.X.ToString();
            window.Properties["Location.Y"] = data.Y.ToString();
            window.Properties["Size.Width"] = data.Width.ToString();
            window.Properties["Size.Height"] = data.Height.ToString();
        }
    }
}
