using System.Windows;
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace DALTEDOR.Client
{
    /// <summary>
    /// interaction logic for DALTEDORSidePanelWpfUserControl.xaml
    /// </summary>
    public partial class DALTEDORSidePanelWpfUserControl : SidePanelWpfUserControl
    {
        #region Constructor

        /// <summary>
        /// Create a new instance of the DALTEDORSidePanelWpfUserControl
        /// </summary>
        public DALTEDORSidePanelWpfUserControl()
        	: base()
        {            
            // This call is required by the designer.
            InitializeComponent();
        }

        #endregion

        #region Overriden Methods
     
        /// <summary>
        /// Occurs when a user opens the client session.
        /// </summary>
        public override void Init()
        {
        	// Init can be called several times, so consider that in your code.
        }
  
        /// <summary>
        /// Occurs when a user ends the client session.
        /// You can clear resources or save configuraton changes in this method.
        /// </summary>
        public override void Close()
        {
        	// Close can be called several times, so consider that in your code.
        }
        #endregion

        /// <summary>
        /// Asks the Smart Client, through ViewItemControlCommand, to maximize whichever view item
        /// is selected. The Data string must match the command name the client expects.
        /// </summary>
        private void buttonMax_Click(object sender, RoutedEventArgs e)
        {

            // Sent through EnvironmentManager, so it acts on the selected view item, not on this
            // panel.
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ViewItemControlCommand) { Data = "MaximizeSelectedViewItem" });
        }

        /// <summary>
        /// Counterpart that restores the selected view item to its normal size within the view.
        /// </summary>
        private void buttonMin_Click(object sender, RoutedEventArgs e)
        {
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ViewItemControlCommand) { Data = "RestoreSelectedViewItem" });
        }
    }
}
