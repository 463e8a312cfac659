namespace VideoOS.Platform.Client
{
    public class PropertiesWpfUserControl : System.Windows.Controls.UserControl { public virtual void Init() { } public virtual void Close() { } }
    public class SidePanelWpfUserControl : System.Windows.Controls.UserControl { public virtual void Init() { } public virtual void Close() { } }
    public class ViewItemWpfUserControl : System.Windows.Controls.UserControl { public virtual void Init() { } public virtual void Close() { } }
}
