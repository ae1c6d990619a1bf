using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading.Tasks;

using WDUPnP;

namespace GalsaRex
{
    /// <summary>
    /// Displays a list of public shares on the selected device
    /// </summary>
    public partial class SharesPage : UserControl
    {
        #region [- Constructors -]
        /// <summary>
        /// Constructor
        /// </summary>
        public SharesPage()
        {
            InitializeComponent();
        }
        #endregion

        #region [- Accessor Methods -]
        /// <summary>
        /// Represents the currently selected device
        /// </summary>
        public Device CurrentDevice { get { return (Application.Current.MainWindow as MainWindow).CurrentDevice; } }
        #endregion

        #region [- Event Handlers -]
        #region [- OnDisplayResult -]
        /// <summary>
        /// Delegate type for the method that can be used to display completion result messages rather than writing directly into the output window.
        /// </summary>
        /// <param name="result">Represent the result of the child task</param>
        private delegate void DisplayResultDelegate(int result);
        /// <summary>
        /// Runs on the UI thread through the dispatcher. It turns the numeric result into a message
        /// for the current culture and shows it as an error box owned by the main window.
        /// </summary>
        private static void OnDisplayResult(int result)
        {
            string message = WDLocale.LocaleMgr.GetErrorMessage(result, WDLocale.LocaleMgr.Instance.CultureName);
            MessageBox.Show(Application.Current.MainWindow, message, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion

        #region [- OnMapNetworkDriveResult -]
        /// <summary>
        /// Delegate type for the method that can be used to invoke code after the drive is mapped.
        /// Updates the drive letter combobox or displays an error.
        /// </summary>
        /// <param name="result">The success or fail status.</param>
        /// <param name="share">The network share being mapped.</param>
        /// <param name="letter">The drive letter being used.</param>
        /// <param name="info">Share info for the selected share.</param>
        private delegate void MapNetworkDriveResultDelegate(int result, string share, string letter, ShareInfo info);
        /// <summary>
        /// Runs on the UI thread after each mapping attempt. The wait cursor and disabled content
        /// set before the attempt are restored first. The credential branch disables them again
        /// when it retries, and the retry's own callback restores them.
        /// </summary>
        private static void OnMapNetworkDriveResult(int result, string share, string letter, ShareInfo info)
        {
            // Return the Cursor and Content to normal.
            Application.Current.MainWindow.Cursor = null;
            ((UIElement)Application.Current.MainWindow.Content).IsEnabled = true;

            // Update the Share List or display any errors.
            NetworkAPI.ErrorCodes err = (NetworkAPI.ErrorCodes)result;
            // Credential failures get one retry only. OnShareClicked sets IsFirstAttempt to true
            // and it is cleared here before the retry, so a second failure shows the error instead
            // of looping.
            switch (err)
            {
                case NetworkAPI.ErrorCodes.ERROR_SUCCESS:
                    // Only a successful mapping changes the letter shown for the share. On failure
                    // the previous DisplayLetter stays.
                    info.DisplayLetter = letter;
                    break;
                case NetworkAPI.ErrorCodes.ERROR_ACCESS_DENIED: // Known problem with Mac TimeMachine shares. Need to credentials to mount the share!
                case NetworkAPI.ErrorCodes.NERR_Session_Credential_Conflict: // Lost connection to Mac TimeMachine
                case NetworkAPI.ErrorCodes.NERR_Not_Authenticated: // Never authenticate the connection with CIFS
                case NetworkAPI.ErrorCodes.NERR_LOGON_FAILURE: // Invalid User/Pass in the request
                    if ((Application.Current.MainWindow as MainWindow).IsFirstAttempt)
                    {
                        // The retry passes "true" as the last argument so MapNetworkDrive asks the
                        // network API to prompt for credentials. The first attempt passes "false".
                        Application.Current.MainWindow.Cursor = Cursors.Wait;
                        ((UIElement)Application.Current.MainWindow.Content).IsEnabled = false;
                        (Application.Current.MainWindow as MainWindow).IsFirstAttempt = false;
                        // resubmit the request but this time prompt the user for credentials before moving on.
                        Task.Factory.StartNew(MapNetworkDrive, new object[] { share, letter, UserCredentials.User, UserCredentials.Password, info, "true" });
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new DisplayResultDelegate(OnDisplayResult), System.Windows.Threading.DispatcherPriority.Background, new object[] { result });
                    }
                    break;
                // Any other code, including values not named in the enum, is reported at once with
                // no retry.
                default:
                    Application.Current.Dispatcher.BeginInvoke(new DisplayResultDelegate(OnDisplayResult), System.Windows.Threading.DispatcherPriority.Background, new object[] { result });
                    break;
            }
        }
        #endregion

        #region [- OnShareClicked -]
        /// <summary>
        /// Raised when the Drive Letter button is clicked.
        /// </summary>
        protected void OnShareClicked(object sender, RoutedEventArgs e)
        {
            // The source must be a Button whose Tag holds the ShareInfo of its row. Any other
            // source throws here.
            Button btn = e.Source as Button;

            ShareInfo info = (ShareInfo)btn.Tag;

            // Display the Drive Letter Mapping dialog.
            MapNetworkDriveLetter dlg = new MapNetworkDriveLetter();
            dlg.FontFamily = Application.Current.MainWindow.FontFamily;
            dlg.Owner = Application.Current.MainWindow;

            // Mapping Network Drive "{0}"
            dlg.PART_Share.Text = string.Format(WDLocale.LocaleMgr.Instance.LookupString("SHAREMAPPING_inf", "Default"), info.Name);
            // Only an explicit OK (true) maps the drive. Cancel or closing the dialog (false or
            // null) leaves the share unchanged.
            bool? rc = dlg.ShowDialog();
            if (rc.HasValue && rc.Value)
            {
                Application.Current.MainWindow.Cursor = Cursors.Wait;
                ((UIElement)Application.Current.MainWindow.Content).IsEnabled = false;
                (Application.Current.MainWindow as MainWindow).IsFirstAttempt = true;

                // Builds a UNC path from the separator, the device IP and the share name. With '\'
                // and share "Public" this gives \\<ip>\Public.
                string share = string.Format("{0}{0}{1}{0}{2}", System.IO.Path.DirectorySeparatorChar, CurrentDevice.IP, info.Name);
                // MapNetworkDrive unpacks these arguments by position: share, letter, user,
                // password, share info, prompt flag. The letter comes from the dialog's selection
                // and must not be null.
                Task.Factory.StartNew(MapNetworkDrive, new object[] { share, dlg.PART_Letter.SelectedValue.ToString(), UserCredentials.User, UserCredentials.Password, info, "false" });
            }
        }
        #endregion
        #endregion

        #region [- Action Handlers -]
        #region [- MapNetworkDrive -]
        /// <summary>
        /// Runs on a thread-pool task, so it touches no UI elements. The outcome is posted back to
        /// OnMapNetworkDriveResult on the dispatcher.
        /// </summary>
        static Action<object> MapNetworkDrive = (obj) =>
        {
            object[] args = obj as object[];
            string share = args[0] as string;
            string letter = args[1] as string;
            string user = args[2] as string;
            SecureString pass = args[3] as SecureString;
            ShareInfo info = args[4] as ShareInfo;
            string prompt = args[5] as string;

            // A null, empty or blank letter skips the disconnect.
            if (!string.IsNullOrWhiteSpace(info.Letter))
            {
                // Disconnect any existing drive letter mapping before we remap!
                NetworkAPI.DeleteConnection(share, info.Letter);
            }

            // The prompt flag is true only when the string contains "true", as on the retry. The
            // return code is passed back unchanged and read as NetworkAPI.ErrorCodes.
            int rc = NetworkAPI.MapNetworkDrive(share, letter, user, pass, UserCredentials.RememberCredentials, prompt.Contains("true"));
            Application.Current.Dispatcher.BeginInvoke(new MapNetworkDriveResultDelegate(OnMapNetworkDriveResult), System.Windows.Threading.DispatcherPriority.Background, new object[] { rc, share, letter, info });
        };
        #endregion
        #endregion
    }
}
