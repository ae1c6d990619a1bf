/*
 * Code-behind for a modal three-button dialog owned by the main window. Each button sets its own
 * flag before the dialog closes. Yes and No both give DialogResult true, so callers must read
 * IsYesClicked or IsNoClicked to tell them apart, while Cancel gives false.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for MapNetworkDrive.xaml
    /// </summary>
    public partial class MapNetworkDrive : Window
    {
        public bool IsYesClicked 
        { 
            get; 
            set; 
        }

        public bool IsNoClicked
        {
            get;
            set;
        }

        public bool IsCancelClicked
        {
            get;
            set;
        }

        public MapNetworkDrive()
        {
            InitializeComponent();
            // Requires Application.Current.MainWindow to be set, because the dialog copies its
            // font and takes it as owner.
            FontFamily = Application.Current.MainWindow.FontFamily;
            Owner = Application.Current.MainWindow;
        }

        private void OnYesButtonClicked(object sender, RoutedEventArgs e)
        {
            IsYesClicked = true;
            DialogResult = true;
        }

        private void OnNoButtonClicked(object sender, RoutedEventArgs e)
        {
            IsNoClicked = true;
            DialogResult = true;
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            IsCancelClicked = true;
            DialogResult = false;
        }
    }
}
