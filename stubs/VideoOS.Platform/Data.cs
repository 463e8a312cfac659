// Part of the VideoOS.Platform stand-in: events and alarms, and the alarm client that the event
// server would answer. Alarms come from the site file; only the members that the plug-ins use.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.Data;

namespace VideoOS.Platform.Data
{
    public class EventSource
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
    }

    public class EventHeader
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public string CustomTag { get; set; }
        public DateTime Timestamp { get; set; }
        public EventSource Source { get; set; }
    }

    public class AnalyticsObject
    {
        public string Value { get; set; }
    }

    public class BaseEvent
    {
        public EventHeader EventHeader { get; set; }
    }

    public class AnalyticsEvent : BaseEvent
    {
        public List<AnalyticsObject> ObjectList { get; set; }
    }

    public class Reference
    {
        public FQID FQID { get; set; }
    }

    public class ReferenceList : List<Reference> { }

    public class Alarm
    {
        public EventHeader EventHeader { get; set; }
        public string Description { get; set; }
        public List<AnalyticsObject> ObjectList { get; set; }
        public ReferenceList ReferenceList { get; set; } = new ReferenceList();
        public int State { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}

namespace VideoOS.Platform.Proxy.Alarm
{
    public enum Operator { Equals = 0, NotEquals = 1, LessThan = 2, GreaterThan = 3, Contains = 4 }
    public enum Target { Id = 0, Name = 1, Message = 2, Priority = 3, Timestamp = 4, State = 11 }
    public enum Order { Ascending, Descending }

    public class Condition
    {
        public Operator Operator { get; set; }
        public Target Target { get; set; }
        public object Value { get; set; }
    }

    public class OrderBy
    {
        public Order Order { get; set; }
        public Target Target { get; set; }
    }

    public class AlarmFilter
    {
        public Condition[] Conditions { get; set; }
        public OrderBy[] Orders { get; set; }
    }

    public class AlarmLine
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime Timestamp { get; set; }
        public int State { get; set; }
    }
}

namespace VideoOS.Platform.Proxy.AlarmClient
{
    using VideoOS.Platform.Proxy.Alarm;

    public interface IAlarmClient
    {
        Data.Alarm Get(Guid id);
        AlarmLine[] GetAlarmLines(int from, int count, AlarmFilter filter);
        void UpdateAlarm(Guid id, string text, int state, int priority, DateTime time, string assignedTo);
    }

    public class AlarmClientManager
    {
        public IAlarmClient GetAlarmClient(ServerId serverId) { return new SiteAlarmClient(); }

        /// <summary>Answers from the site file's alarms.</summary>
        private class SiteAlarmClient : IAlarmClient
        {
            public Data.Alarm Get(Guid id) { return Site.Alarms.First(a => a.EventHeader.ID == id); }

            public AlarmLine[] GetAlarmLines(int from, int count, AlarmFilter filter)
            {
                IEnumerable<AlarmLine> lines = Site.Alarms.Select(a => new AlarmLine { Id = a.EventHeader.ID, Name = a.EventHeader.Name, Timestamp = a.EventHeader.Timestamp, State = a.State });
                // Only the orders are applied; filter.Conditions is ignored, whereas the SDK's
                // alarm client returns just the lines that match them. Because OrderBy is stable,
                // applying the orders from last to first makes the first order the main key.
                foreach (OrderBy order in (filter.Orders ?? new OrderBy[0]).Reverse())
                {
                    Func<AlarmLine, object> key = order.Target == Target.Timestamp ? (Func<AlarmLine, object>)(l => l.Timestamp) : order.Target == Target.State ? l => l.State : l => l.Name;
                    lines = order.Order == Order.Descending ? lines.OrderByDescending(key) : lines.OrderBy(key);
                }
                return lines.Skip(from).Take(count).ToArray();
            }

            public void UpdateAlarm(Guid id, string text, int state, int priority, DateTime time, string assignedTo)
            {
                // Only the state changes in this stub: priority, time and assignedTo are dropped,
                // and the text only goes to the log, unlike the SDK, where the call updates the
                // alarm with them.
                Get(id).State = state;
                EnvironmentManager.Instance.Log("UpdateAlarm", "'" + Get(id).EventHeader.Name + "' state " + state + " (" + text + ")");
            }
        }
    }
}
