// Stand-in for the item model of the VideoOS.Platform SDK that the host client hands its plug-ins:
// items, FQIDs, kinds and the configuration tree, read from a site file (see Site.cs). Only the
// members that the two plug-ins use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace VideoOS.Platform
{
    public enum FolderType { No, SystemDefined, UserDefined }
    public enum HasChildren { Yes = 0, No = 1, Maybe = 2 }
    public enum ItemHierarchy { SystemDefined, UserDefined, Both }

    public static class Kind
    {
        public static readonly Guid Camera = new Guid("5135BA21-F1DC-4321-806A-6CE2017343C0");
        public static readonly Guid Microphone = new Guid("4c9b4d4c-1b2e-4a4c-9e0d-7d7f5c3e0a01");
        public static readonly Guid Preset = new Guid("4c9b4d4c-1b2e-4a4c-9e0d-7d7f5c3e0a02");
        public static readonly Guid TriggerEvent = new Guid("4c9b4d4c-1b2e-4a4c-9e0d-7d7f5c3e0a03");
        public static readonly Guid Screen = new Guid("4c9b4d4c-1b2e-4a4c-9e0d-7d7f5c3e0a04");
        public static readonly Guid Window = new Guid("4c9b4d4c-1b2e-4a4c-9e0d-7d7f5c3e0a05");
        public static readonly Guid View = new Guid("4c9b4d4c-1b2e-4a4c-9e0d-7d7f5c3e0a06");
        public static readonly Guid ViewItemInstance = new Guid("4c9b4d4c-1b2e-4a4c-9e0d-7d7f5c3e0a07");
        public static readonly Guid Server = new Guid("4c9b4d4c-1b2e-4a4c-9e0d-7d7f5c3e0a08");

        public static Guid FromName(string name)
        {
            var field = typeof(Kind).GetField(name);
            return field != null ? (Guid)field.GetValue(null) : new Guid(name);
        }
    }

    public class ServerId
    {
        public ServerId(Guid id) { Id = id; }
        public Guid Id { get; }
        public override string ToString() { return Id.ToString(); }
    }

    public class FQID
    {
        public FQID() { }
        public FQID(ServerId serverId, Guid parentId, Guid objectId, FolderType folderType, Guid kind)
        {
            ServerId = serverId; ParentId = parentId; ObjectId = objectId; FolderType = folderType; Kind = kind;
        }
        public ServerId ServerId { get; set; }
        public Guid ParentId { get; set; }
        public Guid ObjectId { get; set; }
        public FolderType FolderType { get; set; }
        public Guid Kind { get; set; }

        /// <summary>
        /// This stub's XML holds only the ObjectId and Kind attributes, so a node made here keeps
        /// no ServerId, ParentId or FolderType, unlike the SDK's FQID XML, which carries the whole
        /// identity.
        /// </summary>
        public XmlNode ToXmlNode()
        {
            var doc = new XmlDocument();
            var node = doc.CreateElement("FQID");
            node.SetAttribute("ObjectId", ObjectId.ToString());
            node.SetAttribute("Kind", Kind.ToString());
            return node;
        }

        public override string ToString() { return "FQID(" + ObjectId + ", kind " + Kind + ")"; }
    }

    public partial class Item
    {
        internal List<Item> Children = new List<Item>();

        public Item() { Properties = new Dictionary<string, string>(); }
        public Item(FQID fqid, string name) : this() { FQID = fqid; Name = name; }

        public FQID FQID { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public Item Parent { get; internal set; }
        public ServerId ServerId { get { return FQID.ServerId; } }
        public HasChildren HasChildren { get { return Children.Count > 0 ? HasChildren.Yes : HasChildren.No; } }

        public virtual List<Item> GetChildren() { return new List<Item>(Children); }

        internal void Add(Item child) { child.Parent = this; Children.Add(child); }

        internal IEnumerable<Item> Descendants()
        {
            foreach (Item child in Children)
            {
                yield return child;
                foreach (Item d in child.Descendants())
                    yield return d;
            }
        }

        public override string ToString() { return Name; }
    }

    /// <summary>A changeable item, such as the temporary group the plug-ins build their views in.</summary>
    public class ConfigItem : Item
    {
        public ConfigItem(FQID fqid, string name) : base(fqid, name) { }

        public ConfigItem AddChild(string name, Guid kind, FolderType folderType)
        {
            var fqid = new FQID(FQID.ServerId, FQID.ObjectId, Guid.NewGuid(), folderType, kind);
            ConfigItem child = kind == Kind.View && folderType == FolderType.No ? new Client.ViewAndLayoutItem(fqid, name) : new ConfigItem(fqid, name);
            Add(child);
            return child;
        }

        public void RemoveChild(Item child) { Children.Remove(child); }
        /// <summary>
        /// PropertiesModified and Save do nothing in this stub: changes to a ConfigItem live only
        /// in memory for the current process, whereas the SDK's ConfigItem writes them to the
        /// server configuration.
        /// </summary>
        public void PropertiesModified() { }
        public void Save() { }
    }

    public class Configuration
    {
        private static Configuration instance;
        public static Configuration Instance { get { return instance ?? (instance = new Configuration()); } }

        /// <summary>Top-level items: the site file's folders, screens and windows, plus the temporary groups and floating windows made while running.</summary>
        internal List<Item> Roots = new List<Item>();

        public FQID ServerFQID { get { return Site.ServerFQID; } }

        public List<Item> GetItems() { return new List<Item>(Roots); }
        /// <summary>
        /// The hierarchy argument is ignored here and every root is returned, unlike the SDK, which
        /// returns the system-defined tree, the user-defined tree or both as asked.
        /// </summary>
        public List<Item> GetItems(ItemHierarchy hierarchy) { return GetItems(); }
        public List<Item> GetItemsByKind(Guid kind) { return Roots.Where(i => i.FQID.Kind == kind).ToList(); }
        /// <summary>
        /// This stub always gives an empty list, whatever plug-in, parent or kind is passed, while
        /// the SDK returns the item configurations the plug-in has stored on the server.
        /// </summary>
        public List<Item> GetItemConfigurations(Guid pluginId, Item parent, Guid kind) { return new List<Item>(); }

        internal IEnumerable<Item> AllItems() { return Roots.Concat(Roots.SelectMany(r => r.Descendants())); }

        public Item GetItem(Guid objectId, Guid kind) { return AllItems().FirstOrDefault(i => i.FQID.ObjectId == objectId && i.FQID.Kind == kind); }
        public Item GetItem(FQID fqid) { return fqid == null ? null : AllItems().FirstOrDefault(i => i.FQID.ObjectId == fqid.ObjectId); }
    }
}

namespace VideoOS.Platform.Client
{
    /// <summary>A view: its layout rectangles and one view-item instance child per tile.</summary>
    public class ViewAndLayoutItem : ConfigItem
    {
        public static readonly Guid CameraBuiltinId = new Guid("8e0c4a7d-6f3a-4a5e-9b1e-000000000001");
        public static readonly Guid EmptyBuiltinId = new Guid("8e0c4a7d-6f3a-4a5e-9b1e-000000000002");
        public static readonly Guid MatrixBuiltinId = new Guid("8e0c4a7d-6f3a-4a5e-9b1e-000000000003");

        private Rectangle[] layout = new Rectangle[0];

        public ViewAndLayoutItem(FQID fqid, string name) : base(fqid, name) { }

        /// <summary>Setting the layout makes one empty view item per tile; zero-sized rectangles are no tile.</summary>
        public Rectangle[] Layout
        {
            get { return layout; }
            set
            {
                layout = value;
                Children.Clear();
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i].Width <= 0 || value[i].Height <= 0)
                        continue;
                    var tile = new Item(new FQID(FQID.ServerId, FQID.ObjectId, Guid.NewGuid(), FolderType.No, Kind.ViewItemInstance), "Leer");
                    tile.Properties["ViewItemId"] = EmptyBuiltinId.ToString();
                    tile.Properties["CurrentCameraId"] = "";
                    tile.Properties["Index"] = (Children.Count).ToString();
                    Add(tile);
                }
            }
        }

        public void InsertBuiltinViewItem(int index, Guid builtinId, Dictionary<string, string> properties)
        {
            Item tile = Children[index];
            tile.Properties.Clear();
            foreach (var p in properties ?? new Dictionary<string, string>())
                tile.Properties[p.Key] = p.Value;
            tile.Properties["ViewItemId"] = builtinId.ToString();
            tile.Properties["Index"] = index.ToString();
            string camera = builtinId == CameraBuiltinId && properties != null && properties.ContainsKey("CameraId") ? properties["CameraId"] : "";
            tile.Properties["CurrentCameraId"] = camera;
            Item cameraItem = camera == "" ? null : Configuration.Instance.GetItem(new Guid(camera), Kind.Camera);
            tile.Name = cameraItem != null ? cameraItem.Name : builtinId == MatrixBuiltinId ? "Matrix" : builtinId == CameraBuiltinId ? "Kamera" : "Leer";
            EnvironmentManager.Instance.Log("InsertBuiltinViewItem", Name + "[" + index + "] = " + tile.Name);
        }

        public void InsertViewItemPlugin(int index, ViewItemPlugin plugin, Dictionary<string, string> properties)
        {
            Item tile = Children[index];
            tile.Properties.Clear();
            foreach (var p in properties ?? new Dictionary<string, string>())
                tile.Properties[p.Key] = p.Value;
            tile.Properties["ViewItemId"] = plugin.Id.ToString();
            tile.Properties["Index"] = index.ToString();
            tile.Properties["CurrentCameraId"] = properties != null && properties.ContainsKey("CameraId") ? properties["CameraId"] : "";
            tile.Name = plugin.Name + (properties != null && properties.ContainsKey("Caption") ? ": " + properties["Caption"] : "");
            EnvironmentManager.Instance.Log("InsertViewItemPlugin", Name + "[" + index + "] = " + tile.Name);
        }
    }
}
