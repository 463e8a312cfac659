/*
 * Keeps the configuration item chosen for one view item. When properties load, it fetches the
 * plug-in's configured items of its kind and restores the chosen id from the stored property
 * SelectedGUID. Setting SelectedId writes that property back and saves it at once. The WPF
 * properties control gets this manager, so it can read ConfigItems and set the choice.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR.Client
{
    /// <summary>
    /// One manager per view item. The chosen item is kept as property SelectedGUID.
    /// </summary>
    public class DALTEDORViewItemManager : ViewItemManager
    {
        private Guid _selectedId;
        private List<Item> _configItems;

        public DALTEDORViewItemManager()
            : base("DALTEDORViewItemManager")
        {
        }

        public override void PropertiesLoaded()
        {
            _configItems = Configuration.Instance.GetItemConfigurations(DALTEDORDefinition.DALTEDORPluginId, null, DALTEDORDefinition.DALTEDORKind);

            string tempString = GetProperty("SelectedGUID");
            // A missing property leaves the id at Guid.Empty, while stored text that is not a Guid
            // makes new Guid throw.
            if (tempString != null)
                _selectedId = new Guid(tempString);
        }

        public override PropertiesWpfUserControl GeneratePropertiesWpfUserControl()
        {
            return new DALTEDORPropertiesWpfUserControl(this);
        }

        public List<Item> ConfigItems
        {
            get { return _configItems; }
        }

        public Guid SelectedId
        {
            get { return _selectedId; }
            set
            {
                _selectedId = value;
                SetProperty("SelectedGUID", _selectedId.ToString());
                SaveProperties();
            }
        }
    }
}
