/*
 * Each share button carries its ShareInfo in Tag, and a click opens that share on the main
 * window's current device with the shell's explore verb.
 */
using System.Windows;
using System.Windows.Controls;
using WDLocale;
using WDUPnP;
using WDUtilities;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for BrowseSharesPage.xaml
    /// </summary>
    public partial class BrowseSharesPage : UserControl
    {
        public BrowseSharesPage()
        {
            InitializeComponent();
        }

        public Device CurrentDevice
        {
            get
            {
                // Reads the device through the main window on every access, so the page always
                // follows that window's current selection.
                return (Application.Current.MainWindow as MainWindow).CurrentDevice;
            }
        }

        protected void OnShareClicked(object sender, RoutedEventArgs e)
        {
            Button button = e.Source as Button;
            ShareInfo shareInfo = (ShareInfo)button.Tag;
            // Builds a UNC path from the device IP and the share name, so a share named Public
            // becomes \\IP\Public with the device's IP in place of IP.
            string path = string.Format(@"\\{0}\{1}", CurrentDevice.IP, shareInfo.Name);
            WindowHelper.ShellExecute(System.IntPtr.Zero, "explore", path, string.Empty, string.Empty, WindowHelper.ShowCommands.SW_SHOWNORMAL);
        }
    }
}
