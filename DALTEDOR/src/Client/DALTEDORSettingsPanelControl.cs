using System.Windows.Controls;

namespace DALTEDOR.Client
{
	/// <summary>
	/// SettingsPanel for working with property.
	/// This control is shown for the SettingsPanelPlugin and stores a single setting value with the plugin.
	/// </summary>
	public partial class DALTEDORSettingsPanelControl : UserControl
	{
        // the _plugin is required for tracking changes
        private readonly DALTEDORSettingsPanelPlugin _plugin;

        // the property name we use to store with the plugin
        private const string _propertyId = "aSettingId";

		/// Constructor
		public DALTEDORSettingsPanelControl(DALTEDORSettingsPanelPlugin plugin)
        {
            // Assigned first because setting the initial text below raises TextChanged. That
            // handler uses _plugin and saves immediately.
            _plugin = plugin;

            // Required
            InitializeComponent();

            // this value is initialized from the value already in the plugin (if set)
            _aSettingTextBox.Text = _plugin.GetProperty(_propertyId);

		}

        // when the value is changed, the value is store with the plugin, and changes are saved
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This stores the value with the plugin
            _plugin.SetProperty(_propertyId, _aSettingTextBox.Text);

            // since the tracking is done outside the control, use the plugin directly to check for errors
            string errorMessage;
            // Every keystroke saves through the plug-in. TrySaveChanges here always returns true,
            // so the message box is not reached.
            if (!_plugin.TrySaveChanges(out errorMessage))
            {
                System.Windows.MessageBox.Show(errorMessage);
            }
        }
    }
}
