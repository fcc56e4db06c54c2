/*
 * A dialog that tells the user why a transfer could not start. The public constructor requires the
 * failure information, reads its user message once and keeps the object for the Explorer button.
 * It first relies on the private constructor to load the XAML and bind the XAML to the window
 * itself. OK closes the window, and any error from the Explorer button is logged, not shown.
 */
using System.Linq;
using System.Windows;

namespace RalvaRel.Dialogs
{
    /// <summary>
    /// Interaction logic for StartTransferFailureDialog.xaml
    /// </summary>
    public partial class StartTransferFailureDialog : Window
    {
        /// <summary>
        /// Logger named after the declaring type, found through reflection and shared by all
        /// instances.
        /// </summary>
        private static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// this() runs first, so the XAML is loaded before UserMessage is set. A null argument
        /// throws ArgumentNullException before any state is stored.
        /// </summary>
        public StartTransferFailureDialog(IBusinessLogic.Entities.TransferStartFailureInformation.CanNotStartTransferInformation cannotStartTransferInformation) : this()
        {
            if (cannotStartTransferInformation == null)
            {
                throw new System.ArgumentNullException("CannotStartTransferInformation is null");
            }
            UserMessage = cannotStartTransferInformation.GetUserMessage();
            m_Information = cannotStartTransferInformation;
        }

        private IBusinessLogic.Entities.TransferStartFailureInformation.CanNotStartTransferInformation m_Information;

        private StartTransferFailureDialog()
        {
            this.InitializeComponent();
            // Setting DataContext to the window lets the XAML bind directly to UserMessage.
            this.DataContext = this;
        }

        /// <summary>
        /// Set once in the constructor; it raises no change notification.
        /// </summary>
        public string UserMessage
        {
            get;
            private set;
        }

        private void Button_OkClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows what blocks the transfer: the first destination that cannot be written to, else the
        /// first source.
        /// </summary>
        private void Button_OpenInExplorerClick(object sender, RoutedEventArgs e)
        {
            // If the first invalid destination has a null DestinationNode, the first source is
            // used instead. When neither exists, node stays null and the click does nothing.
            var node = m_Information.InvalidDestinations.FirstOrDefault()?.DestinationNode ?? m_Information.Sources.FirstOrDefault();
            // Failures from ShowInExplorer are only logged with the node's label, and the dialog
            // stays open.
            try
            {
                node?.ShowInExplorer();
            }
            catch (System.Exception ex)
            {
                m_Logger.Error($"Could not open {node?.DisplayLabel} in Explorer: {ex.Message}");
            }
        }
    } // StartTransferFailureDialog
}
