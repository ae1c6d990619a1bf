/*
 * Modal dialog for choosing a free drive letter. The letter list is built once from C: to Z:,
 * minus every letter already in use. Once the window handle exists, the picker selects the last
 * entry, and OK closes the dialog with DialogResult true.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.IO;


namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for MapNetworkDriveLetter.xaml
    /// </summary>
    public partial class MapNetworkDriveLetter : Window
    {
        private List<string> _availableDriveLetters;

        public MapNetworkDriveLetter()
        {
            InitializeComponent();
        }

        public string[] AvailableDriveLetters
        {
            get
            {
                // The list is built on first access and cached, so drives added later do not
                // appear; each get returns a new array copy.
                if (_availableDriveLetters == null)
                {
                    _availableDriveLetters = new List<string>();
                    for (char driveLetter = 'C'; driveLetter <= 'Z'; driveLetter++)
                        _availableDriveLetters.Add(string.Format("{0}:", driveLetter));

                    var drives = DriveInfo.GetDrives();
                    foreach (var drive in drives)
                        _availableDriveLetters.Remove(drive.RootDirectory.Name.TrimEnd(Path.DirectorySeparatorChar));
                }
                return _availableDriveLetters.ToArray();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // With Z: taken and Y: free, the last entry is Y:. If no letter is free, Length - 1 is
            // -1, which leaves nothing selected.
            PART_Letter.SelectedIndex = AvailableDriveLetters.Length - 1;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
