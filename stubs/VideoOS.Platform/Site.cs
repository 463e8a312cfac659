// Part of the VideoOS.Platform stand-in: reads the site file that takes the place of the video
// management server (cameras with presets, events, screens, windows with their views, alarms).
// Format (XML): <site name= id=> with <folder kind= name=> and <item kind= id= name=> elements,
// nested as the server's tree, <property name= value=/> inside items, <window id= name= x= y=
// width= height=><view id= name= layout="2x2"><tile camera=/></view></window>, and
// <alarm id= camera= time= message= state=/>. Ids are GUIDs; time is ISO 8601 (UTC).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;

namespace VideoOS.Platform
{
    public static class Site
    {
        public static Item SiteItem { get; private set; } = new Item(new FQID(new ServerId(Guid.Empty), Guid.Empty, Guid.Empty, FolderType.No, Kind.Server), "Site");
        public static FQID ServerFQID { get { return SiteItem.FQID; } }
        internal static readonly List<Alarm> Alarms = new List<Alarm>();

        /// <summary>Replaces the configuration by the content of a site file.</summary>
        public static void Load(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            var serverId = new ServerId(Guid.Parse(root.GetAttribute("id")));
            SiteItem = new Item(new FQID(serverId, Guid.Empty, serverId.Id, FolderType.No, Kind.Server), root.GetAttribute("name"));
            Configuration.Instance.Roots.Clear();
            Alarms.Clear();
            Host.SelectedWindow = null;
            foreach (XmlElement e in root.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "alarm"))
                Configuration.Instance.Roots.Add(ReadItem(e, Guid.Empty));
            foreach (XmlElement e in root.GetElementsByTagName("alarm"))
                Alarms.Add(ReadAlarm(e));
        }

        private static Item ReadItem(XmlElement e, Guid parentId)
        {
            Guid id = e.HasAttribute("id") ? Guid.Parse(e.GetAttribute("id")) : Guid.NewGuid();
            Guid kind = e.Name == "window" ? Kind.Window : e.Name == "view" ? Kind.View : Kind.FromName(e.GetAttribute("kind"));
            var fqid = new FQID(ServerFQID.ServerId, parentId, id, e.Name == "folder" ? FolderType.SystemDefined : FolderType.No, kind);
            if (e.Name == "view")
            {
                var view = new ViewAndLayoutItem(fqid, e.GetAttribute("name"));
                view.Layout = Grid(e.GetAttribute("layout"));
                int index = 0;
                foreach (XmlElement tile in e.GetElementsByTagName("tile"))
                {
                    string camera = tile.GetAttribute("camera");
                    if (camera != "")
                        view.InsertBuiltinViewItem(index, ViewAndLayoutItem.CameraBuiltinId, new Dictionary<string, string> { { "CameraId", camera } });
                    else if (tile.GetAttribute("type") == "matrix")
                        view.InsertBuiltinViewItem(index, ViewAndLayoutItem.MatrixBuiltinId, new Dictionary<string, string>());
                    index++;
                }
                return view;
            }
            // Folders can change while running (e.g. a camera added to the site).
            Item item = e.Name == "folder" ? new ConfigItem(fqid, e.GetAttribute("name")) : new Item(fqid, e.GetAttribute("name"));
            if (e.Name == "window")
                foreach (string a in new[] { "x:Location.X", "y:Location.Y", "width:Size.Width", "height:Size.Height" })
                    item.Properties[a.Split(':')[1]] = e.GetAttribute(a.Split(':')[0]);
            foreach (XmlElement child in e.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "property")
                    item.Properties[child.GetAttribute("name")] = child.GetAttribute("value");
                else
                    item.Add(ReadItem(child, id));
            }
            return item;
        }

        /// <summary>"NxM": N columns and M rows of 100x100 tiles, row by row.</summary>
        internal static Rectangle[] Grid(string layout)
        {
            string[] parts = (layout == "" ? "1x1" : layout).Split('x');
            int columns = int.Parse(parts[0]), rows = int.Parse(parts[1]);
            var rects = new List<Rectangle>();
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < columns; x++)
                    rects.Add(new Rectangle(x * 100, y * 100, 100, 100));
            return rects.ToArray();
        }

        private static Alarm ReadAlarm(XmlElement e)
        {
            Item camera = Configuration.Instance.GetItem(Guid.Parse(e.GetAttribute("camera")), Kind.Camera);
            DateTime time = DateTime.Parse(e.GetAttribute("time"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            var alarm = new Alarm
            {
                EventHeader = new EventHeader
                {
                    ID = Guid.Parse(e.GetAttribute("id")),
                    Name = e.GetAttribute("message"),
                    Message = e.GetAttribute("message"),
                    Timestamp = time,
                    Source = new EventSource { FQID = camera.FQID, Name = camera.Name },
                },
                StartTime = time.AddSeconds(-10),
                EndTime = time.AddSeconds(30),
                State = e.HasAttribute("state") ? int.Parse(e.GetAttribute("state")) : 1,
            };
            alarm.ReferenceList.Add(new Reference { FQID = camera.FQID });
            return alarm;
        }
    }
}
