/*
 * Downloads the update package while showing its progress. OnInitialized configures an updater
 * with the same settings used by the update check, then starts the download. Progress events pass
 * the Cancel flag back to the updater and post the percentage to the UI thread, and at 100 percent
 * the dialog closes with a true result.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for SoftwareUpdateDownloadDlg.xaml
    /// </summary>
    public partial class SoftwareUpdateDownloadDlg : Window
    {
        public SoftwareUpdateDownloadDlg()
        {
            InitializeComponent();
            Cancel = false;
        }

        public WDUpdateRCW.Updater Updater { get; private set; }

        public bool Cancel { get; private set; }

        #region [- Helpers -]
        /// <summary>
        /// Runs on the UI thread. Any value of 100 or more sets DialogResult, closing the dialog,
        /// and the caller then reads Updater.Package.
        /// </summary>
        private void OnUpdateProgress(ulong percent)
        {
            PART_Progress.Value = percent;
            if (percent >= 100)
            {
                this.DialogResult = true;
            }
        }
        #endregion

        #region [- Event Handlers -]
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            PART_Progress.Value = 0;

            try
            {
                Updater = new WDUpdateRCW.Updater();
                string curVersion = App.ProductVersion;
                Updater.ProductID = ConfigurationManager.AppSettings["UpdatePID"];
                Updater.SoftwareID = ConfigurationManager.AppSettings["UpdateSWID"];
                Updater.UpdateType = ConfigurationManager.AppSettings["UpdateType"];
                Updater.Language = WDLocale.LocaleMgr.Instance.ThreeLetterCode.ToLower();
                Updater.Version = curVersion;
                Updater.OSVersion = System.Environment.OSVersion.VersionString;
                Updater.UpdateProgress += new WDUpdateRCW.UpdateProgressDelegate(OnUpdateProgress);

                // When no update is reported here, no download starts and the progress bar stays
                // at zero.
                if (Updater.CheckForUpdates())
                {
                    // Display the file being download.
                    string[] parts = Updater.Package.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 0)
                    {
                        PART_File.Text = parts[parts.Length - 1];
                    }
                    else
                    {
                        PART_File.Visibility = Visibility.Collapsed;
                    }

                    Updater.DownloadUpdate();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, ex.Message, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public delegate void DelegateUpdateProgress(ulong percent);
        /// <summary>
        /// Copying Cancel into e.Cancel on each event is how a cancel request reaches the updater.
        /// Progress is forwarded only while not cancelling, through BeginInvoke, because the event
        /// may arrive off the UI thread.
        /// </summary>
        private void OnUpdateProgress(WDUpdateRCW.UpdateProgressEventArgs e)
        {
            e.Cancel = Cancel;

            if (!Cancel)
            {
                try
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DelegateUpdateProgress(OnUpdateProgress), e.Percent);
                }
                catch { }
            }
        }

        /// <summary>
        /// Only sets the flag; the updater learns of it on the next progress event.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Cancel = true;
        }
        #endregion
    }
}
