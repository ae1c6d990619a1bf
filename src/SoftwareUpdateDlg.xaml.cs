/*
 * Checks for, downloads and installs a newer version of the application. CheckForUpdate runs the
 * query on a BackgroundWorker, and because that thread cannot touch the UI, results are posted
 * back through the Dispatcher. The posted OnUpdateAvailable shows this dialog, then the download
 * dialog, and after a completed download extracts the package on another worker. When extraction
 * succeeds the first installer found is launched and the main window is closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for SoftwareUpdateDlg.xaml
    /// </summary>
    public partial class SoftwareUpdateDlg : Window
    {
        /// <summary>
        /// The flag controls only the messages for "no update" and for a failed check; an available
        /// update is offered either way.
        /// </summary>
        public static void CheckForUpdate(bool bShowNoUpdateAvailable)
        {
            BackgroundWorker bg = new System.ComponentModel.BackgroundWorker();
            bg.DoWork += OnCheckForUpdate;
            bg.RunWorkerAsync(bShowNoUpdateAvailable); // true = always show dialog ; false only show if update is available.
        }

        public SoftwareUpdateDlg(string version, string readmeUrl)
        {
            InitializeComponent();
            this.Version = version;
            this.ReadmeUrl = readmeUrl;
        }

        public string Version { get; private set; }

        public string ReadmeUrl { get; private set; }

        public delegate void DelegateDisplayUpdateMsg(string message);
        public delegate void DelegateUpdateAvailable(string version, string readmeUrl);

        /// <summary>
        /// The message argument is a locale key, looked up in the "Default" table before display.
        /// </summary>
        public static void OnDisplayUpdateInfo(string message)
        {
            MessageBox.Show(Application.Current.MainWindow, WDLocale.LocaleMgr.Instance.LookupString(message, "Default"), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void OnDisplayUpdateError(string message)
        {
            MessageBox.Show(Application.Current.MainWindow, WDLocale.LocaleMgr.Instance.LookupString(message, "Default"), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Runs on a worker thread. Example: a package "C:\Tmp\pkg.zip" extracts into "C:\Tmp\pkg".
        /// The extractor is sought first in a fixed folder under Common Program Files, then beside
        /// the application; if neither has it, an error is posted and e.Result stays null.
        /// </summary>
        private static void OnUnzipUpdate(object sender, DoWorkEventArgs e)
        {
            string arg = e.Argument as string;
            try
            {
                // Create a directory to unzip into.
                string folder = arg.Remove(arg.Length - System.IO.Path.GetExtension(arg).Length);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // Unzip the package to the new directory.
                ProcessStartInfo startinfo = new ProcessStartInfo();
                startinfo.WorkingDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles), "ObsaVio\\SelleFen");
                startinfo.FileName = "SelleFen.exe";
                string unzipexe = System.IO.Path.Combine(startinfo.WorkingDirectory, startinfo.FileName);
                if (!File.Exists(unzipexe))
                {
                    startinfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    unzipexe = System.IO.Path.Combine(startinfo.WorkingDirectory, startinfo.FileName);
                    if (!File.Exists(unzipexe))
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DelegateDisplayUpdateMsg(OnDisplayUpdateError), "HTTP_ERROR_GENERIC_inf");
                        return;
                    }
                }
                // Both paths are quoted so that spaces in them survive as single arguments.
                startinfo.Arguments = string.Format("\"{0}\" \"{1}\"", arg, folder);
                startinfo.WindowStyle = ProcessWindowStyle.Hidden;
                using Process process = Process.Start(startinfo);
                process.WaitForExit();
                // The exit code becomes the worker result and is read by OnUnzipUpdateCompleted,
                // where zero leads to closing the main window.
                e.Result = process.ExitCode;

                if (process.ExitCode == 0)
                {
                    // Run the first setup file of the extract: an MSI if there is one, otherwise an EXE.
                    foreach (string msi in Directory.EnumerateFiles(folder, "*.msi"))
                    {
                        // Execute it.
                        string argument = string.Format("/i \"{0}\"", msi);
                        // The return leaves after the first MSI, so an EXE runs only when the
                        // folder holds no MSI, and then only the first one enumerated.
                        Process.Start("msiexec", argument)?.Dispose();
                        return;
                    }
                    foreach (string exe in Directory.EnumerateFiles(folder, "*.exe"))
                    {
                        // Execute it.
                        Process.Start(exe)?.Dispose();
                        break;
                    }
                }
            }
            finally
            {
                // Delete the update package.
                try
                {
                    // Reached on every exit path, including the early returns, so the downloaded
                    // package is removed even when extraction was not attempted.
                    File.Delete(arg);
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs on the UI thread. The cursor and content are restored before anything else so the
        /// window is re-enabled even when the worker threw.
        /// </summary>
        private static void OnUnzipUpdateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.MainWindow.Cursor = null;
            ((UIElement)Application.Current.MainWindow.Content).IsEnabled = true;

            // Result may not be read once the extraction has thrown.
            if (e.Error != null)
                throw e.Error;

            // Null here means the extractor was not found and no exit code was recorded.
            if (e.Result == null)
                return;

            // close the MainWindow, the Install program should be running.
            int rc = (int)e.Result;
            if (rc == 0)
            {
                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Runs on the UI thread by way of the Dispatcher. Each step continues only on a true
        /// DialogResult, and the worker receives the downloaded package path from the download
        /// dialog's Updater. Exceptions are caught and discarded.
        /// </summary>
        public static void OnUpdateAvailable(string version, string readmeUrl)
        {
            try
            {
                // Display the Update dlg.
                SoftwareUpdateDlg updatedlg = new SoftwareUpdateDlg(version, readmeUrl);
                updatedlg.FontFamily = Application.Current.MainWindow.FontFamily;
                updatedlg.Owner = Application.Current.MainWindow;
                bool? rc = updatedlg.ShowDialog();
                if (rc.HasValue && rc.Value)
                {
                    // Download the Update
                    SoftwareUpdateDownloadDlg downloaddlg = new SoftwareUpdateDownloadDlg();
                    downloaddlg.FontFamily = Application.Current.MainWindow.FontFamily;
                    downloaddlg.Owner = Application.Current.MainWindow;
                    rc = downloaddlg.ShowDialog();
                    if (rc.HasValue && rc.Value)
                    {
                        // Extract the update package.
                        Application.Current.MainWindow.Cursor = Cursors.Wait;
                        ((UIElement)Application.Current.MainWindow.Content).IsEnabled = false;
                        var bg = new System.ComponentModel.BackgroundWorker();
                        bg.DoWork += OnUnzipUpdate;
                        bg.RunWorkerCompleted += OnUnzipUpdateCompleted;
                        bg.RunWorkerAsync(downloaddlg.Updater.Package);
                    }
                }
            }
            catch (Exception e) { e.ToString(); }
        }

        /// <summary>
        /// Owner must be set before ShowDialog, as OnUpdateAvailable does, because its Top is read
        /// here to place the dialog 48 units below the owner's top edge.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            Top = Owner.Top + 48;

            // A new version of "{0}" is available for immediate update. Version {1}
            PART_Info.Text = string.Format(WDLocale.LocaleMgr.Instance.LookupString("AVAILABLE_FOR_UPDATE_inf", "Default"), Application.Current.MainWindow.Title, Version);

            try
            {
                // A null or malformed readme address throws in the Uri constructor; the exception
                // is swallowed and the details view is left without a source.
                PART_Details.Source = new Uri(ReadmeUrl);
            }
            catch { }
        }


        /// <summary>
        /// The update-server object is created through COM from its CLSID and configured from the
        /// UpdatePID, UpdateSWID and UpdateType app settings together with the current version,
        /// language and OS. The UI is reached only through Dispatcher.BeginInvoke because this runs
        /// on the worker thread.
        /// </summary>
        private static void OnCheckForUpdate(object sender, DoWorkEventArgs e)
        {
            bool bShowNoUpdateAvailable =  (bool)e.Argument; 
            try
            {
                string curVersion = App.ProductVersion;
                // Update COM server
                WDUpdateLib.WDUpdate updater = (WDUpdateLib.WDUpdate)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("12177E23-310A-497E-B7EA-6B6F656BEF88")));
                updater.ProductID = ConfigurationManager.AppSettings["UpdatePID"];
                updater.SoftwareID = ConfigurationManager.AppSettings["UpdateSWID"];
                updater.UpdateType = ConfigurationManager.AppSettings["UpdateType"];
                updater.Language = WDLocale.LocaleMgr.Instance.ThreeLetterCode.ToLower();
                updater.Version = curVersion;
                updater.OSVersion = System.Environment.OSVersion.VersionString;
                if (updater.CheckForUpdates())
                {
                    Application.Current.Dispatcher.BeginInvoke(new DelegateUpdateAvailable(OnUpdateAvailable), updater.AvailableVersion, updater.ReadMeUrl);
                }
                else
                {
                    if (bShowNoUpdateAvailable)
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DelegateDisplayUpdateMsg(OnDisplayUpdateInfo), "SOFTWARE_UPTODATE_inf");
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // A failure during a silent check (flag false) produces no message at all.
                if (bShowNoUpdateAvailable)
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DelegateDisplayUpdateMsg(OnDisplayUpdateError), "HTTP_ERROR_GENERIC_inf");
            }
        }

        #region [- Event Handlers -]
        private void OnUpdateSoftware(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return true, which
            // starts the download in OnUpdateAvailable.
            this.DialogResult = true;
        }
        #endregion
    }
}
