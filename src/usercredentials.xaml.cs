/*
 * Prompts for network credentials and keeps them in static fields, which every dialog instance
 * shares and the drive-mapping code reads.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for UserCredentials.xaml
    /// </summary>
    public partial class UserCredentials : Window
    {
        public static bool RememberCredentials = false;
        public static string User = "nobody";
        public static SecureString Password = new SecureString();

        public UserCredentials()
        {
            this.InitializeComponent();

            // "nobody" is the placeholder for no user and is compared case-insensitively, so it
            // shows as an empty box.
            PART_UserName.Text = String.Compare(User, "nobody", true) == 0 ? String.Empty : User;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            RememberCredentials = PART_RememberCredentials.IsChecked ?? false;
            User = PART_UserName.Text;
            Password = PART_Password.SecurePassword;
            this.DialogResult = true;
        }
    }
}
