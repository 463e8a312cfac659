// Part of the VideoOS.Platform stand-in: the configuration API client and the management server's
// user-defined events, answered from the site file's trigger events.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;

namespace VideoOS.ConfigurationAPI
{
    public class Property
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public override string ToString() { return Value; }
    }

    public class ConfigurationItem
    {
        public string Path { get; set; }
        public string DisplayName { get; set; }
        public Property[] Properties { get; set; } = new Property[0];
    }
}

namespace ConfigAPIClient
{
    using VideoOS.ConfigurationAPI;

    public class ConfigApiClient
    {
        public ServerId ServerId { get; set; }
        public void Initialize() { }
        public void Close() { }

        /// <summary>
        /// Any path gives an item with the site's name and no properties in this stub, while the
        /// SDK's client reads the item at that path from the management server.
        /// </summary>
        public ConfigurationItem GetItem(string path) { return new ConfigurationItem { Path = path, DisplayName = Site.SiteItem.Name }; }

        /// <summary>"/UserDefinedEventFolder" gives the site's trigger events, each with its Id property.</summary>
        public ConfigurationItem[] GetChildItems(string path)
        {
            if (path != "/UserDefinedEventFolder")
                return new ConfigurationItem[0];
            return VideoOS.Platform.ConfigurationItems.UserDefinedEventFolder.Events().Select(e => new ConfigurationItem
            {
                Path = "UserDefinedEvent[" + e.FQID.ObjectId + "]",
                DisplayName = e.Name,
                Properties = new[] { new Property { Key = "Id", Value = e.FQID.ObjectId.ToString() }, new Property { Key = "Name", Value = e.Name } },
            }).ToArray();
        }
    }
}

namespace VideoOS.Platform.ConfigurationItems
{
    public enum StateEnum { Success = 0, Error = 1, InProgress = 2 }

    public class ServerTask
    {
        public StateEnum State { get; set; }
        /// <summary>
        /// Empty in this stub, so State stays as it was set; in the SDK, UpdateState asks the
        /// server for the task's current state.
        /// </summary>
        public void UpdateState() { }
    }

    public class AlarmDefinition
    {
        public string Name { get; set; }
    }

    public class UserDefinedEvent
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public ServerId ServerId { get; set; }
        public override string ToString() { return Name; }
    }

    public class UserDefinedEventFolder
    {
        internal static IEnumerable<Item> Events()
        {
            return Configuration.Instance.GetItemsByKind(Kind.TriggerEvent).SelectMany(f => f.Descendants()).Where(i => i.FQID.FolderType == FolderType.No);
        }

        public List<UserDefinedEvent> UserDefinedEvents
        {
            get { return Events().Select(e => new UserDefinedEvent { Name = e.Name, Id = e.FQID.ObjectId.ToString(), ServerId = e.FQID.ServerId }).ToList(); }
        }

        /// <summary>Adds a trigger event to the site's first event folder.</summary>
        public ServerTask AddUserDefinedEvent(string name)
        {
            Item folder = Configuration.Instance.GetItemsByKind(Kind.TriggerEvent).First();
            folder.Add(new Item(new FQID(Site.ServerFQID.ServerId, folder.FQID.ObjectId, Guid.NewGuid(), FolderType.No, Kind.TriggerEvent), name));
            EnvironmentManager.Instance.Log("AddUserDefinedEvent", name);
            return new ServerTask { State = StateEnum.Success };
        }
    }

    public class ManagementServer
    {
        /// <summary>
        /// The site is ignored in this stub; the SDK's constructor works against that site's
        /// management server.
        /// </summary>
        public ManagementServer(FQID site) { }
        public UserDefinedEventFolder UserDefinedEventFolder { get; } = new UserDefinedEventFolder();
    }
}
