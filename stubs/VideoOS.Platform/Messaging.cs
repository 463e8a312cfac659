// Stand-in for the messaging part of the VideoOS.Platform SDK that the host client provides:
// messages, their ids and data classes, filters, and the message communication between plug-ins.
// Only the members that the two plug-ins use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VideoOS.Platform
{
    public delegate object MessageReceiver(Messaging.Message message, FQID destination, FQID sender);
}

namespace VideoOS.Platform.Messaging
{
    public class Message
    {
        public Message(string messageId) { MessageId = messageId; }
        public Message(string messageId, object data) : this(messageId) { Data = data; }
        public string MessageId { get; set; }
        public object Data { get; set; }
        public FQID RelatedFQID { get; set; }
        public override string ToString() { return MessageId; }
    }

    public static class MessageId
    {
        public static class SmartClient
        {
            public const string MultiWindowCommand = "SmartClient.MultiWindowCommand";
            public const string ShownWorkSpaceChangedIndication = "SmartClient.ShownWorkSpaceChangedIndication";
            public const string ReloadConfigurationCommand = "SmartClient.ReloadConfigurationCommand";
            public const string ViewItemControlCommand = "SmartClient.ViewItemControlCommand";
            public const string SelectedViewItemChangedIndication = "SmartClient.SelectedViewItemChangedIndication";
        }
        public static class Control
        {
            public const string TriggerCommand = "Control.TriggerCommand";
            public const string PTZMoveCommand = "Control.PTZMoveCommand";
            public const string PTZMoveStartCommand = "Control.PTZMoveStartCommand";
            public const string PTZMoveStopCommand = "Control.PTZMoveStopCommand";
        }
        public static class Server
        {
            public const string ConfigurationChangedIndication = "Server.ConfigurationChangedIndication";
        }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public class CommunicationIdFilter : MessageIdFilter
    {
        public CommunicationIdFilter(string messageId) : base(messageId) { }
    }

    public class MultiWindowCommandData
    {
        public string MultiWindowCommand { get; set; }
        public FQID Screen { get; set; }
        public FQID Window { get; set; }
        public FQID View { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool PlaybackSupportedInFloatingWindow { get; set; }
    }

    public class SetSelectedViewItemData
    {
        public int LayoutIndex { get; set; }
        public string MoveCommand { get; set; }
    }

    public class PlaybackCommandData
    {
        public string Command { get; set; }
        public DateTime DateTime { get; set; }
        public double Speed { get; set; }
    }

    public enum Mode { ClientSetup = 1, ClientLive = 2, ClientPlayback = 3 }

    public class PTZMoveStartCommandData2
    {
        public double Pan, Tilt, Zoom, PanSpeed, TiltSpeed, ZoomSpeed;
        public override string ToString() { return "Pan " + Pan + " (" + PanSpeed + "), Tilt " + Tilt + " (" + TiltSpeed + "), Zoom " + Zoom + " (" + ZoomSpeed + ")"; }
    }

    /// <summary>Registered receivers and communication filters, shared by every plug-in of the process.</summary>
    internal class Registration
    {
        internal static readonly List<Registration> All = new List<Registration>();
        internal MessageReceiver Receiver;
        internal string MessageId;
        internal bool Communication;

        internal static object Add(MessageReceiver receiver, MessageIdFilter filter, bool communication)
        {
            var r = new Registration { Receiver = receiver, MessageId = filter.MessageId, Communication = communication };
            lock (All) All.Add(r);
            return r;
        }

        internal static void Remove(object registration) { lock (All) All.Remove(registration as Registration); }

        /// <summary>Hands the message to every match; host indications reach receivers and filters alike.</summary>
        internal static Collection<object> Deliver(Message message, FQID destination, FQID sender, bool communicationOnly)
        {
            List<Registration> matches;
            lock (All) matches = All.Where(r => r.MessageId == message.MessageId && (r.Communication || !communicationOnly)).ToList();
            var result = new Collection<object>();
            foreach (Registration r in matches)
            {
                object answer = r.Receiver(message, destination, sender);
                if (answer != null)
                    result.Add(answer);
            }
            return result;
        }
    }

    public class MessageCommunication
    {
        public object RegisterCommunicationFilter(MessageReceiver receiver, CommunicationIdFilter filter) { return Registration.Add(receiver, filter, true); }
        public void UnRegisterCommunicationFilter(object registration) { Registration.Remove(registration); }

        /// <summary>
        /// In this stub a transmitted message reaches only receivers registered in this same
        /// process, called one after another on the sending thread before TransmitMessage returns,
        /// whereas the SDK passes the message through the event server.
        /// </summary>
        public void TransmitMessage(Message message, FQID destination, FQID relatedFQID, FQID sender)
        {
            EnvironmentManager.Instance.Log("TransmitMessage", message.MessageId + (message.Data != null ? " " + message.Data.GetType().Name : ""));
            Registration.Deliver(message, destination, sender, true);
        }
    }

    public static class MessageCommunicationManager
    {
        private static readonly Dictionary<Guid, MessageCommunication> started = new Dictionary<Guid, MessageCommunication>();

        public static void Start(ServerId serverId)
        {
            lock (started)
                if (!started.ContainsKey(serverId.Id))
                    started[serverId.Id] = new MessageCommunication();
        }

        public static MessageCommunication Get(ServerId serverId) { lock (started) return started.ContainsKey(serverId.Id) ? started[serverId.Id] : null; }
    }
}
