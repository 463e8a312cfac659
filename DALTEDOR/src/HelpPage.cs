using System.Windows.Forms;

namespace DALTEDOR
{
    /// <summary>
    /// Information page of the admin tree node.
    /// </summary>
    public class HelpPage : UserControl
    {
        public HelpPage()
        {
            Label label = new Label();
            label.Text = "DALTEDOR";
            label.Dock = DockStyle.Fill;
            Controls.Add(label);
        }
    }
}
