/*
 * Represents one network share of a device, for display and sorting. The constructor builds the
 * share's UNC path from the device IP and the share name. It then scans the mapped network drives
 * and records the letter of any drive already connected to that path. Items sort by name, ignoring
 * case.
 */
using System;
using WDUPnP;
using System.IO;
using System.ComponentModel;

namespace GalsaRex
{
    public class ShareInfo : INotifyPropertyChanged, IComparable<ShareInfo>
    {
        private string _letter;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first means a subscriber detaching between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public ShareInfo(string netname, Device device)
        {
            Name = netname;
            // For a share named "Music", this yields \\<IP>\Music on Windows.
            string unc = string.Format(@"{0}{0}{1}{0}{2}", Path.DirectorySeparatorChar, device.IP, Name);

            var drives = DriveInfo.GetDrives();
            foreach (var drive in drives)
            {
                if (drive.DriveType == DriveType.Network)
                {
                    var share = NetworkAPI.GetConnectionPath(drive.RootDirectory.Name.TrimEnd(Path.DirectorySeparatorChar));
                    // The match ignores case. If several drives map the same path, the last one
                    // enumerated wins.
                    if (string.Compare(unc, share, true) == 0)
                        DisplayLetter = drive.RootDirectory.Name.TrimEnd(Path.DirectorySeparatorChar);
                }
            }
        }
        public int CompareTo(ShareInfo other)
        {
            return string.Compare(Name, other.Name, true);
        }
        public string Name { get; set; }

        /// <summary>
        /// DisplayLetter holds the display form " (Z:)". Setting it also sets Letter to the bare
        /// value. Only DisplayLetter raises a change notification.
        /// </summary>
        public string DisplayLetter
        {
            get { return _letter; }
            set
            {
                Letter = value;
                _letter = string.Format(" ({0})", value);
                OnPropertyChanged("DisplayLetter");
            }
        }
        
        public string Letter { get; set; }
        
        public override string ToString()
        {
            // Gives "Music (Z:)" when a letter is set and just "Music" otherwise.
            return string.Format("{0}{1}", Name, string.IsNullOrWhiteSpace(Letter) ? string.Empty : string.Format(" ({0})", Letter));
        }
    }
}
