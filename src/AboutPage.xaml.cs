using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : UserControl
    {
        public AboutPage()
        {
            InitializeComponent();
            // With the control as its own DataContext, the XAML binds directly to the three
            // properties below.
            this.DataContext = this;
        }

        public string ProductVersion
        {
            get { return App.ProductVersion; }
        }

        public string ComponentVersions
        {
            get { return App.ComponentVersions; }
        }

        public string Copyright
        {
            get { return App.Copyright; }
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Adds the current culture's three-letter Windows language name as a swlang parameter
            // before the URI goes to the shell.
            string navUri = e.Uri.AbsoluteUri + "&swlang=" + CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName;
            Process.Start(new ProcessStartInfo(navUri));
            e.Handled = true;
        }

        private void Support_Clicked(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://support.vendor.example/"));
            e.Handled = true;
        }
    }
}
