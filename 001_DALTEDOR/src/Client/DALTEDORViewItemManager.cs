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
        private Guid _someid;
        private List<Item> _configItems;

        public DALTEDORViewItemManager()
            : base("DALTEDORViewItemManager")
        {
        }

        public override void PropertiesLoaded()
        {
            _configItems = Configuration.Instance.GetItemConfigurations(DALTEDORDefinition.DALTEDORPluginId, null, DALTEDORDefinition.DALTEDORKind);

            string tempString = GetProperty("SelectedGUID");
            if (tempString != null)
                _someid = new Guid(tempString);
        }

        public override PropertiesWpfUserControl GeneratePropertiesWpfUserControl()
        {
            return new DALTEDORPropertiesWpfUserControl(this);
        }

        public List<Item> ConfigItems
        {
            get { return _configItems; }
        }

        public Guid SomeId
        {
            get { return _someid; }
            set
            {
                _someid = value;
                SetProperty("SelectedGUID", _someid.ToString());
                SaveProperties();
            }
        }
    }
}
