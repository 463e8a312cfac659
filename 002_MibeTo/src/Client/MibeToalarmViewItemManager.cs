using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using System.Windows.Forms;
using VideoOS.Platform.Util;

namespace MibeTo.Client
{
    public class MibeToalarmViewItemManager : VideoOS.Platform.Client.ViewItemManager
    {
        private Guid _someid;
        private string _someName;
        private Item _selectedCamera;
        private List<Item> _config;

        public Dictionary<string, string> properties = new Dictionary<string, string>();

        public MibeToalarmViewItemManager()
            : base("MibeToalarmViewItemManager")
        {
        }

        /// <summary>
        /// Copies every stored property into the public dictionary before restoring the selection,
        /// so the view control can read raw values.
        /// </summary>
        public override void PropertiesLoaded()
        {
            System.Collections.ICollection keys = GetPropertyKeys();

            foreach (string key in keys)
            {
                properties[key] = GetProperty(key);
            }

            string tempString = GetProperty("SelectedGUID");

            _config = Configuration.Instance.GetItemConfigurations(MibeToDefinition.MibeToalarmPluginId, null, MibeToDefinition.MibeToalarmKind);

            // Without item configurations the stored GUID is not restored and SomeId stays
            // Guid.Empty.
            if (tempString != null && _config != null)
            {
                // The setter also writes the property back and saves, so loading triggers a save.
                SomeId = new Guid(tempString);
            }
        }

        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            return new MibeToalarmViewItemWpfUserControl(this);
        }

        public override PropertiesWpfUserControl GeneratePropertiesWpfUserControl()
        {
            return new MibeToPropertiesWpfUserControl(this);
        }

        public List<Item> ConfigItems
        {
            get { return _config; }
        }

        public Item SelectedCamera
        {
            get { return _selectedCamera; }
            set 
            {
                _selectedCamera = value;
                // The FQID is stored as XML so it can be rebuilt later; a null value throws here.
                SetProperty("SelectedFQID", _selectedCamera.FQID.ToXmlNode().OuterXml);
                SaveProperties();
            }
        }

        public Guid SomeId
        {
            get { return _someid; }
            set
            {
                _someid = value;
                SetProperty("SelectedGUID", _someid.ToString());
                if (_config != null)
                {
                    foreach (Item item in _config)
                    {
                        // When several items share the id, the last match sets the name; with no
                        // match the previous name remains.
                        if (item.FQID.ObjectId == _someid)
                        {
                            SomeName = item.Name;
                        }
                    }
                }
                SaveProperties();
            }
        }

        public string SomeName
        {
            get { return _someName; }
            set { _someName = value; }
        }
    }
}
