using System.Windows.Forms;

namespace MibeTo
{
    /// <summary>
    /// Information page of the admin tree node.
    /// </summary>
    public class HelpPage : UserControl
    {
        public HelpPage()
        {
            Label label = new Label();
            label.Text = "MibeTo";
            label.Dock = DockStyle.Fill;
            Controls.Add(label);
        }
    }
}
