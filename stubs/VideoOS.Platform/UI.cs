// Part of the VideoOS.Platform stand-in: the SDK's item picker dialog, as a plain WinForms form
// that lists the configuration's items of one kind.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VideoOS.Platform.UI
{
    public class ItemPickerForm : Form
    {
        private readonly Label label = new Label { Dock = DockStyle.Top };
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, Name = "items" };
        private readonly Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK, Name = "ok" };

        public ItemPickerForm()
        {
            Text = "Auswahl";
            Width = 300;
            Height = 400;
            Controls.Add(list);
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            list.DoubleClick += (s, e) => { if (AutoAccept) { DialogResult = DialogResult.OK; Close(); } };
        }

        public string TopLabel { get { return label.Text; } set { label.Text = value; } }
        public Guid KindFilter { get; set; }
        public bool AutoAccept { get; set; }
        public Item SelectedItem { get { return list.SelectedItem as Item; } }

        /// <summary>Lists every leaf item of KindFilter below the given items.</summary>
        public void Init(List<Item> items)
        {
            list.Items.Clear();
            foreach (Item item in items.Concat(items.SelectMany(i => i.Descendants())))
                if (item.FQID.Kind == KindFilter && item.FQID.FolderType == FolderType.No)
                    list.Items.Add(item);
            if (list.Items.Count > 0)
                list.SelectedIndex = 0;
        }
    }
}
