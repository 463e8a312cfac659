using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace MibeTo.Client
{
    /// <summary>
    /// Interaction logic for MibeToPropertiesWpfUserControl.xaml
    /// </summary>
    public partial class MibeToPropertiesWpfUserControl : PropertiesWpfUserControl
    {
        private MibeToalarmViewItemManager _viewItemManager;

        /// <summary>
        /// Create a MibeToPropertiesWpfUserControl
        /// </summary>
        /// <param name="viewItemManager">MibeToalarmViewItemManager that contains needed settings</param>
        public MibeToPropertiesWpfUserControl(MibeToalarmViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            InitializeComponent();
        }

        /// <summary>
        /// Initialize the properties control
        /// </summary>
        public override void Init()
        {
            // Initial content of properties
            if (_viewItemManager.ConfigItems != null)
            {
                FillContent(_viewItemManager.ConfigItems, _viewItemManager.SelectedId);
            }
        }

        /// <summary>
        /// Close the properties control
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Rebuilds the list from config and preselects the entry whose ObjectId equals selectedId;
        /// if none matches, nothing is selected.
        /// </summary>
        internal void FillContent(List<Item> config, Guid selectedId)
        {
            comboBoxID.Items.Clear();
            ComboBoxNode selectedNode = null;
            foreach (Item item in config)
            {
                ComboBoxNode comboBoxNode = new ComboBoxNode(item);
                comboBoxID.Items.Add(comboBoxNode);
                if (comboBoxNode.Item.FQID.ObjectId == selectedId)
                    selectedNode = comboBoxNode;
            }
            if (selectedNode != null)
                comboBoxID.SelectedItem = selectedNode;
        }
        private void comboBoxID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires when Items.Clear empties the list, so the null check
            // keeps SelectedId unchanged in that case.
            if (comboBoxID.SelectedItem != null)
                _viewItemManager.SelectedId = ((ComboBoxNode)comboBoxID.SelectedItem).Item.FQID.ObjectId;
        }
    }

    internal class ComboBoxNode
    {
        internal Item Item { get; private set; }

        internal ComboBoxNode(Item item)
        {
            Item = item;
        }

        /// <summary>
        /// The combo box displays each entry through ToString, so entries show the item name.
        /// </summary>
        public override string ToString()
        {
            return Item.Name;
        }
    }
}
