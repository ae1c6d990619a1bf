using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Threading;
using WDUtilities;
using WDUpdateRCW;
using WDLocale;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The update check runs unless CheckForUpdates parses as false, so "False" skips it while
        /// a missing value or "no" still runs it.
        /// </summary>
        public static void CheckForSoftwareUpdate()
        {
            string autoCheckForUpdate = ConfigurationManager.AppSettings["CheckForUpdates"];
            bool checkForUpdates = true;
            if (!Boolean.TryParse(autoCheckForUpdate, out checkForUpdates))
            {
                // TryParse writes false to its out argument when parsing fails, so the default has
                // to be restored here.
                checkForUpdates = true;
            }

            if (checkForUpdates)
            {
                SoftwareUpdateDlg.CheckForUpdate(false);
            }

        }

        /// <summary>
        /// A static field keeps the owned mutex referenced for the life of the process, and the
        /// mutex name is what lets instances detect each other.
        /// </summary>
        static Mutex _singleton = null;
        static string _ComponentVersions = "";
        public static string ComponentVersions
        {
            get
            {
                try
                {
                    // The cache is rebuilt whenever it is empty, so a folder that yields no
                    // components is scanned again on every read. Exceptions are swallowed and the
                    // text built so far is returned.
                    if (String.IsNullOrEmpty(_ComponentVersions))
                    {
                        _ComponentVersions = "";

                        List<string> names = new List<string>();
                        List<string> versions = new List<string>();
                        ComponentNamesAndVersions(names, versions);
                        for (int i = 0; i < names.Count; i++)
                        {
                            // Each row left-aligns the name and the version in 30 characters each,
                            // with three spaces between them and CRLF after. Longer values are not
                            // cut, so they push the version column out.
                            _ComponentVersions += String.Format("{0,-30}   {1,-30}", names[i], versions[i]) + "\r\n";
                        }
                    }
                }
                catch
                {
                }

                return _ComponentVersions;
            }
        }

        public static string ProductVersion
        {
            get
            {

                Assembly assembly = Assembly.GetEntryAssembly();

                string upgradeCode = ConfigurationManager.AppSettings["UpgradeCode"];

                string productVersion = ComponentInfo.GetProductVersion(upgradeCode, assembly);
                return productVersion;
            }
        }

        public static string ExeVersion
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                // Expects the entry assembly to carry this attribute; when the attribute array is
                // empty, indexing [0] throws.
                AssemblyFileVersionAttribute version = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0] as AssemblyFileVersionAttribute;
                return version.Version.ToString();
            }
        }

        public static string ApplicationName
        {
            get
            {
                return "DALMEVIA Discovery";
            }
        }

        public static string AppFolderPath
        {
            get
            {
                // Returns an empty string instead of throwing when the assembly location cannot be
                // read.
                string appFolderPath = "";

                try
                {
                    FileInfo fileInfo = new FileInfo(Application.Current.GetType().Assembly.Location);
                    appFolderPath = fileInfo.DirectoryName;
                }
                catch { }

                return appFolderPath;
            }
        }

        public static string Company
        {
            get { return "ObsaVio"; }
        }

        public static string Product
        {
            get { return "DALMEVIA Discovery"; }
        }

        public static string Copyright
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                AssemblyCopyrightAttribute copyright = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0] as AssemblyCopyrightAttribute;
                return copyright.Copyright;
            }
        }

        protected override void OnStartup(StartupEventArgs eventArgs)
        {
            try
            {
                bool createdNew = false;
                // initiallyOwned is true, so the first process owns the mutex. createdNew comes
                // back false when the mutex already exists, and this instance then exits before
                // hooking anything.
                App._singleton = new Mutex(true, @"GalsaRex{CEDC5347-3605-4C93-A5A9-3988A02EAA57}", out createdNew);
                if (!createdNew)
                {
                    Shutdown();
                    return;
                }

                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
                // Arguments are applied before the locale manager is created, so any locale
                // argument has already set the UI culture by then.
                ProcessArguments(eventArgs.Args);

                Assembly assemblyBeingUsed = this.GetType().Assembly;
                // GetManifestResourceStream returns null for an unknown resource name, which makes
                // the StreamReader constructor throw into the catch below.
                Stream baseMgrXmlStream = assemblyBeingUsed.GetManifestResourceStream("GalsaRex.Resources.GalsaRex.tmx");
                using (StreamReader streamReader = new StreamReader(baseMgrXmlStream))
                {
                    LocaleMgr.CreateInstance(streamReader.ReadToEnd(), "Default");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        void OnUnhandledException(Object sender, System.UnhandledExceptionEventArgs e)
        {
            // The main window serves as owner and its title as caption. The AppDomain event only
            // reports the error and cannot stop the process from terminating.
            MessageBox.Show(Application.Current.MainWindow,
                             ((Exception)e.ExceptionObject).Message,
                             Application.Current.MainWindow.Title,
                             MessageBoxButton.OK,
                             MessageBoxImage.Error);
        }

        void OnDispatcherUnhandledException(Object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(Application.Current.MainWindow,
                             e.Exception.Message,
                             Application.Current.MainWindow.Title,
                             MessageBoxButton.OK,
                             MessageBoxImage.Error);
            // Marking the exception handled keeps the dispatcher running after the message box
            // closes.
            e.Handled = true;
        }

        protected void ProcessArguments(string[] args)
        {
            try
            {
                foreach (string arg in args)
                {
                    if (arg.ToLower().StartsWith("locale"))
                    {
                        // For example, "locale=fr-FR" splits on '=' into locale and fr-FR, and
                        // fr-FR becomes the UI culture. A bare "locale" has no data and changes
                        // nothing.
                        string[] split = arg.Split(new char[] { ' ', '\r', '\n', '=' }, StringSplitOptions.RemoveEmptyEntries);
                        string argName = split[0];
                        string argData = split.Length > 1 ? split[1] : string.Empty;
                        if (!string.IsNullOrEmpty(argData))
                        {
                            // An unknown culture name throws, and because the try wraps the whole
                            // loop, any later arguments are then ignored.
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(argData);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private static void ComponentNamesAndVersions(List<string> names, List<string> versions)
        {
            DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // Scans the executing assembly's folder and appends names and versions in step, so
            // index i in both lists describes the same file.
            List<System.Diagnostics.FileVersionInfo> compList = ComponentInfo.GetComponentInfo(directory.FullName, true);
            foreach (System.Diagnostics.FileVersionInfo fileVersionInfo in compList)
            {
                names.Add(fileVersionInfo.InternalName);
                versions.Add(fileVersionInfo.FileVersion);
            }
        }
    }
}
