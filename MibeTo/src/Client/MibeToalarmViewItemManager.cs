/*
 * Keeps the persisted settings of one alarm view item and hands itself to the WPF view and
 * properties controls it creates. PropertiesLoaded copies every stored property into a public
 * dictionary, fetches the plugin's item configurations and restores the selection saved under
 * "SelectedGUID". Setting SelectedId or SelectedCamera writes the value back as a property and
 * saves at once. PropertiesLoaded has to run first, because SelectedId can only find a name once
 * the configuration list is filled.
 */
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
        private Guid _selectedId;
        private string _selectedName;
        private Item _selectedCamera;
        private List<Item> _config;

        /// <summary>
        /// Filled by PropertiesLoaded; later SetProperty calls from the setters do not update it.
        /// </summary>
        public Dictionary<string, string> properties = new Dictionary<string, string>();

        public MibeToalarmViewItemManager()
            : base("MibeToalarmViewItemManager")
        {
        }

        public override void PropertiesLoaded()
        {
            System.Collections.ICollection keys = GetPropertyKeys();

            foreach (string key in keys)
            {
                properties[key] = GetProperty(key);
            }

            string selectedGuid = GetProperty("SelectedGUID");

            _config = Configuration.Instance.GetItemConfigurations(MibeToDefinition.MibeToalarmPluginId, null, MibeToDefinition.MibeToalarmKind);

            // Without item configurations the stored GUID is not restored and SelectedId stays
            // Guid.Empty.
            if (selectedGuid != null && _config != null)
            {
                // Restoring goes through the SelectedId setter, so the property is saved again and
                // SelectedName is looked up; a string that is not a GUID makes the Guid
                // constructor throw.
                SelectedId = new Guid(selectedGuid);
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
                // The camera is saved as the XML form of its FQID under "SelectedFQID", so value
                // must not be null.
                SetProperty("SelectedFQID", _selectedCamera.FQID.ToXmlNode().OuterXml);
                SaveProperties();
            }
        }

        public Guid SelectedId
        {
            get { return _selectedId; }
            set
            {
                _selectedId = value;
                SetProperty("SelectedGUID", _selectedId.ToString());
                if (_config != null)
                {
                    foreach (Item item in _config)
                    {
                        if (item.FQID.ObjectId == _selectedId)
                        {
                            // SelectedName changes only when a configured item matches and keeps
                            // its old value otherwise; when several items match, the last one
                            // wins.
                            SelectedName = item.Name;
                        }
                    }
                }
                SaveProperties();
            }
        }

        public string SelectedName
        {
            get { return _selectedName; }
            set { _selectedName = value; }
        }
    }
}
