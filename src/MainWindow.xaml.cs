/*
 * Discovers UPnP devices on the local network, keeps every reported device in one sorted list and
 * a filtered, sorted subset for display, and lists the network disk shares of the selected device.
 * Discovery runs on a pool thread through DoDiscoveryRefresh. The UPnP object's added, removed and
 * finished callbacks are posted to the dispatcher, and only there do they change _AllDevices,
 * _FilteredDevices and CurrentDevice. Setting CurrentDevice starts EnumerateSharesTask on a pool
 * thread, which fills the device's Tag list and posts OnDeviceSharesEnumerated back to copy it
 * into DeviceShares. View options live in application settings, and the window listens to its own
 * PropertyChanged so that raising a view-mode name rebuilds the filtered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using WDUtilities;
using WDUPnP;
using System.Windows.Media;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Configuration;

namespace GalsaRex
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Both delegate types wrap parameterless work handed to Dispatcher.BeginInvoke so it runs
        /// on the UI thread.
        /// </summary>
        private delegate void SimpleDelegate();
        private delegate void DeviceSharesEnumeratedDelegate();
        public delegate void UpdateLEDStatusDelegate();

        /// <summary>
        /// Task body started by RefreshDeviceDiscovery; it expects an object array whose first
        /// element is the UPnP instance, and returns silently for any other argument shape. The
        /// named arguments ask for a forced refresh that does not stop at the first device found.
        /// </summary>
        private static Action<object> DoDiscoveryRefresh = delegate(object obj)
        {
            if (obj == null)
                return;

            Object[] inputArgs = obj as object[];
            if (inputArgs == null)
                return;

            UPnP upnpDiscovery = inputArgs[0] as UPnP;
            if (upnpDiscovery == null)
                return;

            upnpDiscovery.Refresh(forceRefresh:true, stopOnFirstDevice:false);
        };

        /// <summary>
        /// Runs on a pool thread. The array must hold the device, the UI dispatcher and the window,
        /// in that order. A failed enumeration counts as no shares, so the share list is still
        /// rebuilt; other exceptions are swallowed.
        /// </summary>
        private static Action<object> EnumerateSharesTask = delegate(object obj)
        {
            try
            {
                Object[] inputArgs = obj as object[];
                Device device = inputArgs[0] as Device;
                Dispatcher dispatcher = inputArgs[1] as Dispatcher;
                MainWindow mainWindow = inputArgs[2] as MainWindow;
                if (inputArgs == null || device == null || dispatcher == null || mainWindow == null)
                    return;

                List<string> shares = null;
                try
                {
                    shares = NetworkAPI.EnumNetDiskShares(device.IP);
                }
                catch (Exception ex)
                {
                    string s = ex.ToString();
                }

                // Tag serves both as the device's share storage and as the lock object shared with
                // OnDeviceSharesEnumerated on the UI thread, so the UI never reads the list while
                // this thread clears and refills it.
                if (device.Tag == null)
                    device.Tag = new List<ShareInfo>();
                lock (device.Tag)
                {
                    List<ShareInfo> deviceShares = device.Tag as List<ShareInfo>;
                    // The list is cleared before it is refilled, so a null result or a failure of
                    // the network call leaves the device with an empty share list rather than stale
                    // entries.
                    deviceShares.Clear();
                    if (shares != null)
                    {
                        foreach (string sharePath in shares)
                        {
                            deviceShares.Add(new ShareInfo(sharePath, device));
                        }
                    }
                }
                // Background priority queues the handler behind more urgent UI work; the handler
                // reads the shares of whichever device is current when it runs, which may no
                // longer be this device.
                dispatcher.BeginInvoke(DispatcherPriority.Background, new DeviceSharesEnumeratedDelegate(mainWindow.OnDeviceSharesEnumerated));
            }
            catch (Exception ex)
            {
                string s = ex.ToString();
            }
        };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Single discovery object for the window's lifetime; its callbacks are attached in
        /// OnInitialized and its refresh is started only by RefreshDeviceDiscovery.
        /// </summary>
        private UPnP _UPnPDiscovery = new UPnP();

        /// <summary>
        /// Set after the first completed discovery so that MonitorBroadcast is started once, not on
        /// every refresh.
        /// </summary>
        private bool _IsMonitoringBroadcast = false;
        private bool _IsDiscovering = false;
        private bool _IsShowDiscoveringSpinner = false;
        private Device _CurrentDevice = null;
        /// <summary>
        /// Every device reported by discovery, kept sorted by binary insertion; the source from
        /// which _FilteredDevices is rebuilt when the view mode changes.
        /// </summary>
        private SortableObservableCollection<Device> _AllDevices = new SortableObservableCollection<Device>();
        /// <summary>
        /// The sorted subset of _AllDevices that passes ShowDevice; this is the list exposed for
        /// binding and used for selection.
        /// </summary>
        private SortableObservableCollection<Device> _FilteredDevices = new SortableObservableCollection<Device>();
        /// <summary>
        /// UI-thread copy of the current device's Tag share list, rebuilt only by
        /// OnDeviceSharesEnumerated and cleared by RefreshDeviceDiscovery.
        /// </summary>
        private SortableObservableCollection<ShareInfo> _DeviceShares = new SortableObservableCollection<ShareInfo>();
        private bool _isFirstAttempt;

        public MainWindow()
        {
            InitializeComponent();
            // The window handles its own change notifications so that raising a view-mode name,
            // from any setter, triggers the filter rebuild in the object-sender overload.
            this.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(OnMainWindowClosing);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.CheckForSoftwareUpdate();
        }

        /// <summary>
        /// Restores the saved position, where -1 in either coordinate means none was saved, and
        /// wires the drag handler and UPnP callbacks. This runs before OnSourceInitialized, so the
        /// callbacks are in place before the first discovery starts.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // set location from prior app run
            if (Properties.Settings.Default.location.X != -1 && Properties.Settings.Default.location.Y != -1)
            {
                this.Left = Properties.Settings.Default.location.X;
                this.Top = Properties.Settings.Default.location.Y;
            }

            WindowBackgroundRectangle.MouseLeftButtonDown += new MouseButtonEventHandler(TitleBarStackPanel_MouseLeftButtonDown);
            // A failure to get the locale font is ignored and the window keeps its default font.
            try 
            {
                // Set the font
                this.FontFamily = WDLocale.LocaleMgr.Instance.Font;
            }
            catch { }
           
            // Excluded types are read from configuration before any discovery is started.
            _UPnPDiscovery.ExcludedDeviceTypes = GetExcludedDeviceTypes();
            _UPnPDiscovery.DeviceAdded += new UPnP.DeviceAddedDelegate(OnDeviceAdded);
            _UPnPDiscovery.DeviceRemoved += new UPnP.DeviceRemovedDelegate(OnDeviceRemoved);
            _UPnPDiscovery.DiscoveryFinished += new UPnP.DiscoveryFinishedDelegate(OnDiscoveryFinished);
        }

        /// <summary>
        /// F5 takes the same path as the refresh button, so it is also ignored while a discovery is
        /// running.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                OnRefreshDevices(null, null);
            }
        }
        /// <summary>
        /// Clamps the restored position so the window is not off screen: vertically against the
        /// work area height, horizontally against the virtual screen width. For example, with a
        /// work area height of 1040, ActualHeight 600 and Top 700, Top becomes 440. It then starts
        /// the first discovery.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // check if window appears off screen due to location config parameters
            if (this.Top + this.ActualHeight > SystemParameters.WorkArea.Height)
            {
                this.Top = SystemParameters.WorkArea.Height - this.ActualHeight;
            }
            if (this.Top < 0)
            {
                this.Top = 0;
            }

            if (this.Left + this.ActualWidth > SystemParameters.VirtualScreenWidth)
            {
                this.Left = SystemParameters.VirtualScreenWidth - this.ActualWidth;
            }
            if (this.Left < 0)
            {
                this.Left = 0;
            }

            RefreshDeviceDiscovery();
        }

        protected void TitleBarStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which is why it is wired only to
            // MouseLeftButtonDown.
            this.DragMove();
        }

        #region INotifyPropertyChanged Implementation

        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Only the three view-mode names rebuild the filtered list; it is cleared and refilled
        /// from _AllDevices with sorted insertion, and then FilteredDevices is raised. Every other
        /// property name is ignored here.
        /// </summary>
        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ViewAllDevices":
                case "ViewAllWDDevices":
                case "ViewFilteredWDDevices":
                    _FilteredDevices.Clear();
                    foreach (Device device in _AllDevices)
                    {
                        if (ShowDevice(device))
                        {
                            _FilteredDevices.InsertSorted(device);
                        }
                    }
                    OnPropertyChanged("FilteredDevices");
                    break;
            }
        }

        #endregion

        private void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the window position for the next run; Convert.ToInt32 rounds the double
            // coordinates. Any failure is swallowed so closing is never blocked.
            try
            {
                // save location for next app run
                Properties.Settings.Default.location = new System.Drawing.Point(Convert.ToInt32(this.Left), Convert.ToInt32(this.Top));
                Properties.Settings.Default.Save();
            }
            catch { }
            return;
        }

        #region Event Handlers

        /// <summary>
        /// The work is posted to the dispatcher at Send priority so the bound collections change
        /// only on the UI thread. A device goes into the filtered list only if it was new to
        /// _AllDevices, so a repeated report of the same device changes nothing.
        /// </summary>
        protected void OnDeviceAdded(Device device)
        {
            SimpleDelegate function = delegate()
            {
                if (device != null)
                {
                    bool deviceAddedToAll = false;
                    bool deviceAddedToFiltered = false;
                    deviceAddedToAll = AddDeviceIfNotAlreadyInList(device, _AllDevices);
                    if (deviceAddedToAll)
                    {
                        deviceAddedToFiltered = ShowDevice(device);
                        if (deviceAddedToFiltered)
                        {
                            AddDeviceIfNotAlreadyInList(device, _FilteredDevices);
                            OnPropertyChanged("FilteredDevices");
                        }
                    }
                }
            };
            Dispatcher.BeginInvoke(DispatcherPriority.Send, function);
        }

        protected void OnDeviceRemoved(Device device)
        {
            SimpleDelegate function = delegate()
            {
                if (device != null)
                {

                    // When the selected device disappears, a neighbour in the filtered list is
                    // selected. For example, with [A,B,C]: removing B (index 1) selects A, and
                    // removing A (index 0) selects B. Removing the only device gives newIndex 1,
                    // which is not less than the count of 1, so nothing is selected. A device that
                    // was not in the filtered list gives a negative index and also selects
                    // nothing.
                    if (device == CurrentDevice)
                    {
                        // automatically select a neighbouring device on removal
                        int index = _FilteredDevices.BinarySearch(device);
                        
                        // Clearing first lets the CurrentDevice setter clear IsSelected on the
                        // departing device before a neighbour is chosen.
                        CurrentDevice = null;
                        int newIndex = index > 0 ? index - 1 : index + 1;
                        if (index >= 0 && newIndex < _FilteredDevices.Count)
                        {
                            _FilteredDevices[newIndex].IsSelected = true;
                            CurrentDevice = _FilteredDevices[newIndex];
                        }
                    }
                    // Removal comes after the neighbour is chosen because the indexes above are
                    // computed against the list that still holds the device.
                    _AllDevices.Remove(device);
                    _FilteredDevices.Remove(device);
                    OnPropertyChanged("FilteredDevices");
                }
            };
            Dispatcher.BeginInvoke(DispatcherPriority.Send, function);
        }

        protected void OnDiscoveryFinished()
        {
            // Clears the discovering flag, selects the first filtered device if none is selected,
            // and starts broadcast monitoring on the first completion only.
            SimpleDelegate function = delegate()
            {

              IsDiscovering = false;
                if (_FilteredDevices.Count() > 0 && CurrentDevice == null)
                {
                    CurrentDevice = _FilteredDevices[0];
                }
                if (!_IsMonitoringBroadcast)
                {
                    _IsMonitoringBroadcast = true;
                    _UPnPDiscovery.MonitorBroadcast();
                }
            };
            Dispatcher.BeginInvoke(DispatcherPriority.Send, function);
        }

        #endregion

        public string ApplicationTitle
        {
            get { return App.ApplicationName; }
        }

        public String TrademarkSymbol
        {
            get
            {
                // Exposes the trademark sign as a bindable string.
                return "™";
            }
        }

        public bool IsFirstAttempt
        {
            get { return _isFirstAttempt; }
            set { _isFirstAttempt = value; }
        }

        /// <summary>
        /// IsShowDiscoveringSpinner depends on which tab is selected, which is not a property of
        /// this class, so every tab switch raises its name by hand.
        /// </summary>
        private void OnFilterDevices(object sender, RoutedEventArgs e)
        {
            PART_FilterTab.IsSelected = true;
            OnPropertyChanged("IsShowDiscoveringSpinner");
        }

        private void OnRefreshDevices(object sender, RoutedEventArgs e)
        {
            RefreshDeviceDiscovery();
        }

        private void OnAboutButtonClicked(object sender, RoutedEventArgs e)
        {
            PART_AboutTab.IsSelected = true;
            OnPropertyChanged("IsShowDiscoveringSpinner");
        }

        private void OnMinimizeButtonClicked(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        protected void OnCancelButtonClicked(object sender, EventArgs e)
        {
            CloseApplication();
        }

        /// <summary>
        /// Returns to the devices tab. It reselects the first device if none is selected and forces
        /// the selection to null when the filtered list is empty.
        /// </summary>
        private void OnBack(object sender, RoutedEventArgs e)
        {
            PART_DevicesTab.IsSelected = true;
            OnPropertyChanged("IsShowDiscoveringSpinner");
            if (CurrentDevice == null && _FilteredDevices.Count > 0)
            {
                CurrentDevice = _FilteredDevices[0];
            }

            if (_FilteredDevices.Count == 0)
            {
                CurrentDevice = null;
            }
        }

        #region View Menu Properties

        /// <summary>
        /// The three view-mode setters save the setting and raise all eight view names through
        /// RefreshRadioButtons; raising the mode names is what rebuilds the filtered list. Enabling
        /// all-devices mode also shows a localized notice.
        /// </summary>
        public bool ViewAllDevices
        {
            get
            {
                return Properties.Settings.Default.ViewAllDevices;
            }
            set
            {
                Properties.Settings.Default.ViewAllDevices = value;
                Properties.Settings.Default.Save();
                RefreshRadioButtons();
                if (value)
                {
                    // display product warning message
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, WDLocale.LocaleMgr.Instance.LookupString("VIEWALLDEVICES_TEXT_inf", "Default"), WDLocale.LocaleMgr.Instance.LookupString("VIEWALLDEVICES_CAPTION_inf", "Default"), MessageBoxButton.OK, MessageBoxImage.None);
                }
            }
        }

        public bool ViewAllWDDevices
        {
            get
            {
                return Properties.Settings.Default.ViewAllWDDevices;
            }
            set
            {
                Properties.Settings.Default.ViewAllWDDevices = value;
                Properties.Settings.Default.Save();
                RefreshRadioButtons();
            }
        }

        public bool ViewFilteredWDDevices
        {
            get
            {
                return Properties.Settings.Default.ViewFilteredWDDevices;
            }
            set
            {
                Properties.Settings.Default.ViewFilteredWDDevices = value;
                Properties.Settings.Default.Save();
                RefreshRadioButtons();
            }
        }

        /// <summary>
        /// Each per-type filter reads false whenever filtered mode is off. Otherwise it is true
        /// unless its key is in the saved filters collection, which holds the types to hide. The
        /// setter removes the key to show that type and adds it to hide it.
        /// </summary>
        public bool ViewMediaRenderers
        {
            get
            {
                if (Properties.Settings.Default.ViewFilteredWDDevices == false)
                    return false;

                return !Properties.Settings.Default.filters.Contains("MediaRenderer");
            }
            set
            {
                if (value == true)
                {
                    Properties.Settings.Default.filters.Remove("MediaRenderer");
                }
                else
                {
                    Properties.Settings.Default.filters.Add("MediaRenderer");
                }

                Properties.Settings.Default.Save();
                // Raising the three mode names makes OnPropertyChanged rebuild the filtered list
                // with the new filter.
                OnPropertyChanged("ViewAllDevices");
                OnPropertyChanged("ViewAllWDDevices");
                OnPropertyChanged("ViewFilteredWDDevices");
                OnPropertyChanged("ViewMediaRenderers");
            }
        }

        /// <summary>
        /// Same pattern as ViewMediaRenderers, using the key MediaServer in the filters collection.
        /// </summary>
        public bool ViewMediaServers
        {
            get
            {
                if (Properties.Settings.Default.ViewFilteredWDDevices == false)
                    return false;

                return !Properties.Settings.Default.filters.Contains("MediaServer");
            }
            set
            {
                if (value == true)
                {
                    Properties.Settings.Default.filters.Remove("MediaServer");
                }
                else
                {
                    Properties.Settings.Default.filters.Add("MediaServer");
                }
                Properties.Settings.Default.Save();
                OnPropertyChanged("ViewAllDevices");
                OnPropertyChanged("ViewAllWDDevices");
                OnPropertyChanged("ViewFilteredWDDevices");
                OnPropertyChanged("ViewMediaServers");
            }
        }

        /// <summary>
        /// Same pattern as ViewMediaRenderers, using the key MediaPlayer.
        /// </summary>
        public bool ViewMediaPlayers
        {
            get
            {
                if (Properties.Settings.Default.ViewFilteredWDDevices == false)
                    return false;

                return !Properties.Settings.Default.filters.Contains("MediaPlayer");
            }
            set
            {
                if (value == true)
                {
                    Properties.Settings.Default.filters.Remove("MediaPlayer");
                }
                else
                {
                    Properties.Settings.Default.filters.Add("MediaPlayer");
                }
                Properties.Settings.Default.Save();
                OnPropertyChanged("ViewAllDevices");
                OnPropertyChanged("ViewAllWDDevices");
                OnPropertyChanged("ViewFilteredWDDevices");
                OnPropertyChanged("ViewMediaPlayers");
            }
        }

        /// <summary>
        /// Same pattern as ViewMediaRenderers, using the key NetworkAttachedStorage.
        /// </summary>
        public bool ViewNetworkAttachedStorage
        {
            get
            {
                if (Properties.Settings.Default.ViewFilteredWDDevices == false)
                    return false;

                return !Properties.Settings.Default.filters.Contains("NetworkAttachedStorage");
            }
            set
            {
                if (value == true)
                {
                    Properties.Settings.Default.filters.Remove("NetworkAttachedStorage");
                }
                else
                {
                    Properties.Settings.Default.filters.Add("NetworkAttachedStorage");
                }
                Properties.Settings.Default.Save();
                OnPropertyChanged("ViewAllDevices");
                OnPropertyChanged("ViewAllWDDevices");
                OnPropertyChanged("ViewFilteredWDDevices");
                OnPropertyChanged("ViewNetworkAttachedStorage");
            }
        }

        /// <summary>
        /// Same pattern as ViewMediaRenderers; the key stored in filters here is
        /// ViewInternetGatewayDevices.
        /// </summary>
        public bool ViewInternetGatewayDevices
        {
            get
            {
                if (Properties.Settings.Default.ViewFilteredWDDevices == false)
                    return false;

                return !Properties.Settings.Default.filters.Contains("ViewInternetGatewayDevices");
            }
            set
            {
                if (value == true)
                {
                    Properties.Settings.Default.filters.Remove("ViewInternetGatewayDevices");
                }
                else
                {
                    Properties.Settings.Default.filters.Add("ViewInternetGatewayDevices");
                }
                Properties.Settings.Default.Save();
                OnPropertyChanged("ViewAllDevices");
                OnPropertyChanged("ViewAllWDDevices");
                OnPropertyChanged("ViewFilteredWDDevices");
                OnPropertyChanged("ViewInternetGatewayDevices");
            }
        }

        public bool VerboseDeviceInfo
        {
            get
            {
                return Properties.Settings.Default.VerboseDeviceInfo;
            }
            // Also raises the visibility name, because VerboseDeviceInfo_Visibility is derived
            // from the same setting.
            set
            {
                Properties.Settings.Default.VerboseDeviceInfo = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("VerboseDeviceInfo");
                OnPropertyChanged("VerboseDeviceInfo_Visibility");
            }
        }

        public Visibility VerboseDeviceInfo_Visibility
        {
            get
            {
                return Properties.Settings.Default.VerboseDeviceInfo == false ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        #endregion

        #region Bound Properties

        public bool IsDiscovering
        {
            get
            {
                return _IsDiscovering;
            }
            // The refresh-button state and the spinner are derived from this flag, so both are
            // raised whenever it changes.
            set
            {
                _IsDiscovering = value;
                OnPropertyChanged("IsDiscovering");
                OnPropertyChanged("IsRefreshButtonEnabled");
                OnPropertyChanged("IsShowDiscoveringSpinner");
            }
        }

        /// <summary>
        /// True only while a discovery is running and the devices tab is shown.
        /// </summary>
        public bool IsShowDiscoveringSpinner
        {
            get
            {
                return (IsDiscovering && PART_DevicesTab.IsSelected);
            }
        }

        public bool IsRefreshButtonEnabled
        {
            get
            {
                return !IsDiscovering;
            }
        }

        public Device CurrentDevice
        {
            get
            {
                return _CurrentDevice;
            }
            // Keeps the IsSelected flag of each device in step with the selection: the old device
            // is cleared and the new one is set. It raises every dependent name and starts share
            // enumeration for a non-null device. Assigning the same device returns at once without
            // enumerating again.
            set
            {
                if (_CurrentDevice == value)
                    return;

                if (_CurrentDevice != null && _CurrentDevice.IsSelected == true)
                    _CurrentDevice.IsSelected = false;

                _CurrentDevice = value;

                if (_CurrentDevice != null && _CurrentDevice.IsSelected == false)
                    _CurrentDevice.IsSelected = true;

                OnPropertyChanged("IsSelected");
                OnPropertyChanged("CurrentDevice");
                OnPropertyChanged("CanConfigure");
                OnPropertyChanged("CanMapNetworkDrive");
                OnPropertyChanged("CanBrowseNetworkDrive");
                OnPropertyChanged("CanCreateDesktopShortcut");
                OnPropertyChanged("CanToggleIdentifyLED");
                OnPropertyChanged("LEDStatus");
                
                if (_CurrentDevice != null)
                {
                    EnumerateShares();
                }
            }
        }

        public SortableObservableCollection<Device> FilteredDevices
        {
            get
            {
                return _FilteredDevices;
            }
        }

        public SortableObservableCollection<ShareInfo> DeviceShares
        {
            get
            {
                return _DeviceShares;
            }
        }

        public string ProductVersion { get { return App.ProductVersion; } }

        public String ComponentVersions { get { return App.ComponentVersions; }}

        public String Copyright { get { return App.Copyright; } }

        public string DeviceInfo { get { return WDLocale.LocaleMgr.Instance.LookupString("DEVICEINFO_btn", "Default"); } }

        public string MapNetworkDrive { get { return WDLocale.LocaleMgr.Instance.LookupString("MAPNETWORKDRIVE_btn", "Default"); } }

        public string BrowseNetworkDrive { get { return WDLocale.LocaleMgr.Instance.LookupString("BROWSENETWORKDRIVE_btn", "Default"); } }

        public string CreateDesktopShortcut { get { return WDLocale.LocaleMgr.Instance.LookupString("CREATEDESKTOPSHORTCUT_btn", "Default"); } }


        /// <summary>
        /// Configuration needs a presentation URL that is not blank.
        /// </summary>
        public bool CanConfigure
        {
            get
            {
                if (CurrentDevice == null ||
                    string.IsNullOrWhiteSpace(CurrentDevice.PresentationURL))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Reads _DeviceShares, which changes only in OnDeviceSharesEnumerated and
        /// RefreshDeviceDiscovery; OnDeviceSharesEnumerated raises this name again once the shares
        /// arrive.
        /// </summary>
        public bool CanMapNetworkDrive
        {
            get
            {
                if (CurrentDevice == null ||
                    _DeviceShares.Count == 0)
                    return false;

                return true;
            }
        }

        public bool CanBrowseNetworkDrive
        {
            get
            {
                if (CurrentDevice == null ||
                    _DeviceShares.Count == 0)
                    return false;

                return true;
            }
        }

        public bool CanCreateDesktopShortcut
        {
            get
            {
                if (CurrentDevice == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The identify LED can be toggled only when the device advertises the WiAutoConfig:1
        /// service key in its Services.
        /// </summary>
        public bool CanToggleIdentifyLED
        {
            get
            {
                if (CurrentDevice == null ||
                    CurrentDevice.Services.ContainsKey("urn:schemas-upnp-org:service:WiAutoConfig:1") == false)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// UInt32.MaxValue stands for no status when the device does not offer the identify
        /// service.
        /// </summary>
        public uint LEDStatus
        {
            get
            {
                // UInt32.MaxValue is returned without calling DevicesPage.GetLEDStatus.
                if (!CanToggleIdentifyLED)
                    return UInt32.MaxValue;

                return DevicesPage.GetLEDStatus(CurrentDevice);
            }
        }

        #endregion

        /// <summary>
        /// Each type predicate checks the device type against a named appSettings list through
        /// IsKnownDevice.
        /// </summary>
        public bool IsMediaRenderer(Device device)
        {
            return IsKnownDevice(device, "MediaRenderer");
        }

        public bool IsMediaServer(Device device)
        {
            return IsKnownDevice(device, "MediaServer");
        }

        public bool IsMediaPlayer(Device device)
        {
            return IsKnownDevice(device, "MediaPlayer");
        }

        public bool IsNetworkAttachedStorage(Device device)
        {
            return IsKnownDevice(device, "NetworkAttachedStorage");
        }

        public bool IsInternetGateway(Device device)
        {
            return IsKnownDevice(device, "InternetGateway");
        }

        /// <summary>
        /// Three modes, each tested in turn. In all-devices mode, a device whose Manufacturer lacks
        /// the manufacturer name checked here is always shown, and one that has it is shown only if
        /// its type is in one of the five configured lists; otherwise it falls through to the later
        /// checks. The second mode shows any device with that manufacturer name and a known type.
        /// Filtered mode additionally needs that type's filter property to be true. A device that
        /// passes no check returns false.
        /// </summary>
        protected bool ShowDevice(Device device)
        {
            if (ViewAllDevices == true)
            {
                if (device.Manufacturer.Contains("ObsaVio Corporation"))
                {

                    if (IsMediaRenderer(device) == true)
                        return true;
                    if (IsMediaServer(device) == true)
                        return true;
                    if (IsMediaPlayer(device) == true)
                        return true;
                    if (IsNetworkAttachedStorage(device) == true)
                        return true;
                    if (IsInternetGateway(device) == true)
                        return true;

                }
                else return true;
                
            }

            if (ViewAllWDDevices == true && device.Manufacturer.Contains("ObsaVio Corporation"))
            {
                if (IsMediaRenderer(device) == true)
                    return true;
                if (IsMediaServer(device) == true)
                    return true;
                if (IsMediaPlayer(device) == true)
                    return true;
                if (IsNetworkAttachedStorage(device) == true)
                    return true;
                if (IsInternetGateway(device) == true)
                    return true;
            }


            if (ViewFilteredWDDevices == true && device.Manufacturer.Contains("ObsaVio Corporation"))
            {
                if (ViewMediaRenderers == true && IsMediaRenderer(device) == true)
                    return true;
                if (ViewMediaServers == true && IsMediaServer(device) == true)
                    return true;
                if (ViewMediaPlayers == true && IsMediaPlayer(device) == true)
                    return true;
                if (ViewNetworkAttachedStorage == true && IsNetworkAttachedStorage(device) == true)
                    return true;
                if (ViewInternetGatewayDevices == true && IsInternetGateway(device) == true)
                    return true;
            }

            return false;
        }



        #region private methods

        /// <summary>
        /// Reads a pipe-separated type list from appSettings and lowercases both the list and
        /// device.Type, so matching ignores case. For example, "a|B||c" gives ["a","b","c"], and a
        /// device type "b" matches. A missing or blank key yields an empty list, and any exception,
        /// such as a null Type, also gives false.
        /// </summary>
        protected bool IsKnownDevice(Device device, String key)
        {
            try
            {
                string typeList = ConfigurationManager.AppSettings[key];
                string[] types = string.IsNullOrWhiteSpace(typeList) ? new string[] { } : typeList.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                return types.Contains(device.Type.ToLower());
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Same parsing as IsKnownDevice but with no catch; an unset key gives an empty list.
        /// </summary>
        protected List<string> GetExcludedDeviceTypes()
        {
            string typeList = ConfigurationManager.AppSettings["ExcludedDeviceTypes"];
            string[] types = string.IsNullOrWhiteSpace(typeList) ? new string[] { } : typeList.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            return types.ToList();
        }

        /// <summary>
        /// Raises all eight view names so every radio button and checkbox re-reads its setting; the
        /// first three also trigger the filter rebuild.
        /// </summary>
        protected void RefreshRadioButtons()
        {
            OnPropertyChanged("ViewAllDevices");
            OnPropertyChanged("ViewAllWDDevices");
            OnPropertyChanged("ViewFilteredWDDevices");
            OnPropertyChanged("ViewMediaRenderers");
            OnPropertyChanged("ViewMediaServers");
            OnPropertyChanged("ViewMediaPlayers");
            OnPropertyChanged("ViewNetworkAttachedStorage");
            OnPropertyChanged("ViewInternetGatewayDevices");
        }

        /// <summary>
        /// Requires deviceList to be sorted by the same ordering BinarySearch uses. For example, in
        /// [A,C], adding B: BinarySearch returns -2, and ~(-2) = 1, so B is inserted between A and
        /// C. A device that is already present gives a non-negative index, is not inserted, and the
        /// method returns false.
        /// </summary>
        protected bool AddDeviceIfNotAlreadyInList(Device device, SortableObservableCollection<Device> deviceList)
        {
            bool added = false;
            int index = deviceList.BinarySearch(device);
            if (index < 0)
            {
                // BinarySearch returns the bitwise complement of the next element greater than item - convert complement to next available index
                index = ~index;
                deviceList.Insert(index, device);

		added = true;
            }
            return added;
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Ignored while a discovery is running. It otherwise clears all three lists and the
        /// selection before the new pass. IsDiscovering is set to true here and reset only by the
        /// discovery-finished callback, which also re-enables the refresh button. An exception from
        /// starting the task is swallowed.
        /// </summary>
        private void RefreshDeviceDiscovery()
        {
            if (IsDiscovering)
                return;

            _AllDevices.Clear();
            _FilteredDevices.Clear();
            _DeviceShares.Clear();
            IsDiscovering = true;
            CurrentDevice = null;
            OnPropertyChanged("FilteredDevices");
            try
            {
                Task.Factory.StartNew(DoDiscoveryRefresh, new object[] { _UPnPDiscovery });
            }
            catch (Exception ex)
            {
                string s = ex.ToString();
            }
        }


        /// <summary>
        /// Close raises Closing, so the window position is saved before the application shuts down.
        /// </summary>
        private void CloseApplication()
        {
            this.Close();
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// The array order of device, dispatcher and window must match what EnumerateSharesTask
        /// reads by index.
        /// </summary>
        protected void EnumerateShares()
        {
            if (CurrentDevice != null)
            {
                Task.Factory.StartNew(EnumerateSharesTask, new object[] { CurrentDevice, this.Dispatcher, this });
            }
        }

        /// <summary>
        /// Rebuilds DeviceShares from the current device's Tag list under the same lock the pool
        /// thread uses. Binary insertion keeps the list sorted and skips any share that compares
        /// equal to one already inserted. The Can* names are raised even when no device is
        /// selected, so the buttons reflect the cleared state.
        /// </summary>
        private void OnDeviceSharesEnumerated()
        {
            if (CurrentDevice != null)
            {
                _DeviceShares.Clear();
                if (CurrentDevice.Tag != null)
                {
                    lock (CurrentDevice.Tag)
                    {
                        List<ShareInfo> deviceShares = CurrentDevice.Tag as List<ShareInfo>;
                        foreach (ShareInfo shareInfo in deviceShares)
                        {
                            int index = _DeviceShares.BinarySearch(shareInfo);
                            if (index < 0)
                            {
                                _DeviceShares.Insert(~index, shareInfo);
                            }
                        }
                    }
                }
            }
            OnPropertyChanged("CanMapNetworkDrive");
            OnPropertyChanged("CanBrowseNetworkDrive");
        }

        #endregion

        /// <summary>
        /// Raising LEDStatus makes bindings read the getter again, which calls
        /// DevicesPage.GetLEDStatus for the current device.
        /// </summary>
        public void OnUpdateLEDStatus()
        {
            OnPropertyChanged("LEDStatus");
        }
    }
}
