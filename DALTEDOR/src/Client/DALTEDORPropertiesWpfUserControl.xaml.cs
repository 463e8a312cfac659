using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using DALTEDOR.Global;
using System.Windows.Controls;

namespace DALTEDOR.Client
{
    /// <summary>
    /// This class represents the PropertiesPanel shown in the System Setup mode
    /// </summary>
    public partial class DALTEDORPropertiesWpfUserControl : PropertiesWpfUserControl
    {
        private DALTEDORViewItemManager _viewItemManager;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="viewItemManager">A reference back to the corresponding ViewItemManager. Is used to access the ViewItemInstance and the ModifyItemMode.</param>
        public DALTEDORPropertiesWpfUserControl(DALTEDORViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;

            InitializeComponent();
        }

        /// <summary>
        /// Show the contents of the properties panel. Is called each time the PropertiesPanel is shown.
        /// </summary>
        public override void Init()
        {
            // Nothing is listed until the manager has config items. In that case the combo box
            // keeps its previous contents.
            if (_viewItemManager.ConfigItems != null)
            {
                FillContent(_viewItemManager.ConfigItems, _viewItemManager.SelectedId);
            }
        }

        /// <summary>
        /// Clear the contents of the properties panel. Is called each time the PropertiesPanel is closed. Maybe is called twice in some operations.
        /// </summary>
        public override void Close()
        {

        }

  
        /// <summary>
        /// Rebuilds the list on every Init and preselects the entry whose ObjectId equals
        /// selectedId. If none matches, nothing is selected. With duplicate ids, the last match
        /// wins.
        /// </summary>
        internal void FillContent(List<Item> config, Guid selectedId)
        {
            comboBoxID.Items.Clear();
            ComboBoxNode selectedComboBoxNode = null;
            foreach (Item item in config)
            {
                ComboBoxNode comboBoxNode = new ComboBoxNode(item);
                comboBoxID.Items.Add(comboBoxNode);
                if (comboBoxNode.Item.FQID.ObjectId == selectedId)
                    selectedComboBoxNode = comboBoxNode;
            }
            if (selectedComboBoxNode != null)
                comboBoxID.SelectedItem = selectedComboBoxNode;
        }

        /// <summary>
        /// Writes the choice straight back to the manager. This also runs when FillContent sets
        /// SelectedItem.
        /// </summary>
        private void comboBoxID_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Items.Clear in FillContent also raises SelectionChanged, with nothing selected.
            if (comboBoxID.SelectedItem != null)
                _viewItemManager.SelectedId = ((ComboBoxNode)comboBoxID.SelectedItem).Item.FQID.ObjectId;
        }
    }

    /// <summary>
    /// This is used so that the ComboBox shows the Name of the item, but when the selected item is retrieved we can retrieve the correct one
    /// </summary>
    class ComboBoxNode
    {
        internal Item Item { get; private set; }

        internal ComboBoxNode(Item item)
        {
            Item = item;
        }

        /// <summary>
        /// Text the combo box shows for this entry.
        /// </summary>
        public override string ToString()
        {
            return Item.Name;
        }
    }
}
