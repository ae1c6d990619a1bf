/*
 * A custom message window shown modally over a given owner, using the main window's font. The
 * static Show sets the caption and text and blocks until the window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalsaRex
{
    public partial class MessageBox : Window
    {
        public MessageBox()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        //Returns MessageBoxResult OK all the time.
        {
            MessageBox messageBox = new MessageBox();
            messageBox.Owner = owner;
            // Needs Application.Current.MainWindow to be non-null, even when a different owner is
            // passed.
            messageBox.FontFamily = Application.Current.MainWindow.FontFamily; 
            messageBox.Title = caption;
            messageBox.PART_Message.Text = messageBoxText;
            messageBox.ShowDialog();

            return MessageBoxResult.OK;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
