/*
 * Lets the user act on the selected device: open its web page, map its shares to drive letters,
 * create a desktop shortcut and toggle its identify LED over UPnP SOAP. The selected device and
 * the share list are not stored here; they are read and written through the main window. Drive
 * mapping and shortcut creation run on a Task. The click handler first shows a wait cursor and
 * disables the window content, and the worker posts a completion method back through the
 * dispatcher that restores both and reports any failure. LED toggling chains GetLEDStatus and
 * SetLEDStatus, and each sends a body built by CreateSOAP.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using WDLocale;
using WDUPnP;
using WDUtilities;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for DevicesPage.xaml
    /// </summary>
    public partial class DevicesPage : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Delegate types used to post results from worker tasks back to the UI thread through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void DisplayResultDelegate(Int32 result);
        private delegate void DesktopShortcutCreatedDelegate(Boolean result);
        private delegate Boolean MapNetworkCredentialsDelegate(String share);
        private delegate void MapSharesFinishedDelegate(Boolean success);

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The event is copied into a local before the null check, so a handler removed on another
        /// thread between the check and the call can't cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Proxies to the main window, so every page that reads it sees the same selected device.
        /// </summary>
        public Device CurrentDevice
        {
            get { return (Application.Current.MainWindow as MainWindow).CurrentDevice; }
            set { (Application.Current.MainWindow as MainWindow).CurrentDevice = value; }
        }

        /// <summary>
        /// The main window's live share list; mapping works on a copy of it taken in
        /// OnMapAllNetworkShares.
        /// </summary>
        public SortableObservableCollection<ShareInfo> DeviceShares
        {
            get { return (Application.Current.MainWindow as MainWindow).DeviceShares; }
        }

        public DevicesPage()
        {
            this.InitializeComponent();
        }

        void OnDeviceSelected(object sender, RoutedEventArgs e)
        {
            // Each radio button carries its device in Tag, and the setter is only called when the
            // selection actually changes.
            RadioButton button = e.Source as RadioButton;
            if (CurrentDevice != (button.Tag as Device))
            {
                CurrentDevice = button.Tag as Device;
            }
        }

        void OnConfigure(object sender, RoutedEventArgs e)
        {
            // Defaults to the device's presentation URL; for three model families the page is
            // instead the description document URL with "web" appended.
            String link = CurrentDevice.PresentationURL;
            if (CurrentDevice.ModelName.Contains("DALMEVIA TV Play") || CurrentDevice.ModelName.Contains("DALMEVIA TV Live Plus") || CurrentDevice.ModelName.Contains("DALMEVIA TV HD Live"))
            {
                link = CurrentDevice.DocumentURL + "web";
            }
            // The device names the link, so only a web address is handed to the shell.
            Uri uri;
            if (Uri.TryCreate(link, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                WindowHelper.ShellExecute(IntPtr.Zero, "open", uri.AbsoluteUri, String.Empty, String.Empty, WindowHelper.ShowCommands.SW_SHOWNORMAL);
            }
        }

        static void OnMapSharesFinished(Boolean success)
        {
            // Runs on the UI thread after mapping ends and restores the cursor and window state
            // that OnMapAllNetworkShares changed; false means only that no free drive letter was
            // left.
            Application.Current.MainWindow.Cursor = null;
            ((UIElement)Application.Current.MainWindow.Content).IsEnabled = true;
            if (!success)
            {
                MessageBox.Show(Application.Current.MainWindow, LocaleMgr.Instance.LookupString("CREATESHARENOMOREDRIVELETTERS_inf", "Default"),
                                Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        static void OnDisplayResult(Int32 result)
        {
            // Completion path for a mapping error: the API result code is turned into a localized
            // message for the current culture.
            Application.Current.MainWindow.Cursor = null;
            ((UIElement)Application.Current.MainWindow.Content).IsEnabled = true;
            String errorMessage = LocaleMgr.GetErrorMessage(result, LocaleMgr.Instance.CultureName);
            MessageBox.Show(Application.Current.MainWindow, errorMessage, Application.Current.MainWindow.Title,
                            MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Unlocks the window while the credentials dialog is open and locks it again only on OK,
        /// so true means the caller is still busy and must re-enable the window later; on cancel
        /// the window stays enabled.
        /// </summary>
        static Boolean OnMapNetworkCredentials(String share)
        {
            Application.Current.MainWindow.Cursor = null;
            ((UIElement)Application.Current.MainWindow.Content).IsEnabled = true;
            UserCredentials credentials = new UserCredentials();
            credentials.FontFamily = Application.Current.MainWindow.FontFamily;
            credentials.Owner = Application.Current.MainWindow;
            // The prompt names only the host: \\nas\Public splits into ["nas", "Public"], giving
            // "nas"; a string with nothing between separators falls back to the whole share text.
            String[] parts = share.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            credentials.PART_CONNECTINFO.Text = String.Format(LocaleMgr.Instance.LookupString("ENTERNETWORKPASSWORD_inf", "Default"), parts.Length > 0 ? parts[0] : share);
            if (credentials.ShowDialog() ?? false)
            {
                Application.Current.MainWindow.Cursor = Cursors.Wait;
                ((UIElement)Application.Current.MainWindow.Content).IsEnabled = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Worker body for Task.Factory.StartNew, taking an object array of {host, share list}; it
        /// maps the shares in list order on a pool thread.
        /// </summary>
        private static Action<Object> MapNetworkDrives = (obj) =>
            {
                Object[] parms = obj as Object[];
                String uuid = (parms[0] as String);
                List<ShareInfo> shares = (parms[1] as List<ShareInfo>);
                // The shared static credentials are reset to the placeholder user and an empty
                // password before any share is mapped.
                UserCredentials.User = "nobody";
                UserCredentials.Password = new SecureString();
                Int32 shareCount = shares.Count;
                Int32 index = 0;
                // The index advances only inside the switch below, so each share is tried once;
                // the loop ends early on the first hard error or when no letter is free.
                while (index < shareCount)
                {
                    ShareInfo share = shares[index];
                    // Builds a UNC path from the separator: on Windows, host nas and share Public
                    // give \\nas\Public.
                    String path = String.Format("{0}{0}{1}{0}{2}", Path.DirectorySeparatorChar, uuid, share.Name);

                    // A share that already holds a letter is disconnected first, so it can be
                    // mapped again.
                    if (!string.IsNullOrWhiteSpace(share.Letter))
                    {
                        NetworkAPI.DeleteConnection(path, share.Letter);
                    }

                    // The free letters are C: to Z: minus each letter in use, rebuilt for every
                    // share because each mapping takes one; the list is reversed so the highest
                    // free letter wins, e.g. with C: and D: in use, Z: is taken first.
                    List<String> availableLetters = new List<string>();
                    for (char i = 'C'; i <= 'Z'; i++)
                        availableLetters.Add(String.Format("{0}:", i));

                    DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
                    foreach (DriveInfo current in drives)
                        availableLetters.Remove(current.RootDirectory.Name.TrimEnd(Path.DirectorySeparatorChar));
                    availableLetters.Reverse();

                    if (availableLetters.Count > 0)
                    {
                        Int32 result = NetworkAPI.MapNetworkDrive(path, availableLetters[0], UserCredentials.User, UserCredentials.Password, UserCredentials.RememberCredentials, false);
                        // Success records the letter on the share; the three credential errors
                        // skip that share without prompting; a missing share name or any other
                        // code stops the whole run and reports the code.
                        switch ((NetworkAPI.ErrorCodes)result)
                        {
                            case NetworkAPI.ErrorCodes.ERROR_SUCCESS:
                                share.DisplayLetter = availableLetters[0];
                                ++index;
                                break;
                            case NetworkAPI.ErrorCodes.ERROR_ACCESS_DENIED:
                            case NetworkAPI.ErrorCodes.NERR_Session_Credential_Conflict:
                            case NetworkAPI.ErrorCodes.NERR_Not_Authenticated:
                                ++index;
                                break;
                            case NetworkAPI.ErrorCodes.NERR_NetNameNotFound:
                            default:
                                Application.Current.Dispatcher.BeginInvoke(new DisplayResultDelegate(OnDisplayResult), DispatcherPriority.Background, new Object[] { result });
                                return; //Failed
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new MapSharesFinishedDelegate(OnMapSharesFinished), DispatcherPriority.Background, new Object[] { false });
                        return; //Failed
                    }
                }
                // Each return path posts exactly one completion callback, because only those
                // callbacks re-enable the window and clear the wait cursor.
                Application.Current.Dispatcher.BeginInvoke(new MapSharesFinishedDelegate(OnMapSharesFinished), DispatcherPriority.Background, new Object[] { true });
            };

        void OnMapAllNetworkShares()
        {
            (Application.Current.MainWindow as MainWindow).PART_SharesTab.IsSelected = true;
            Application.Current.MainWindow.Cursor = Cursors.Wait;
            ((UIElement)Application.Current.MainWindow.Content).IsEnabled = false;
            // The task gets a snapshot list, so the bound collection is not enumerated off the UI
            // thread; the ShareInfo items are the same objects, so DisplayLetter set by the worker
            // lands on the displayed items.
            List<ShareInfo> shares = new List<ShareInfo>(DeviceShares);
            // The device IP goes in as the first element, which the worker uses as the host part
            // of each share path.
            Task.Factory.StartNew(MapNetworkDrives, new object[] { CurrentDevice.IP, shares });
        }

        void OnMapNetworkDrive(object sender, RoutedEventArgs e)
        {
            MapNetworkDrive dialog = new MapNetworkDrive();
            dialog.ShowDialog();
            // Yes maps all shares and No only switches to the shares tab; when neither is set,
            // nothing happens.
            if (dialog.IsYesClicked)
            {
                OnMapAllNetworkShares();
            }
            else if (dialog.IsNoClicked)
            {
                (Application.Current.MainWindow as MainWindow).PART_SharesTab.IsSelected = true;
            }
        }

        void OnBrowseNetworkDrive(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PART_BrowseSharesTab.IsSelected = true;
        }

        void OnDesktopShortcutCreated(Boolean result)
        {
            Application.Current.MainWindow.Cursor = null;
            ((UIElement)Application.Current.MainWindow.Content).IsEnabled = true;
            // Success shows nothing; only a failed shortcut produces a message.
            if (!result)
            {
                MessageBox.Show(Application.Current.MainWindow, LocaleMgr.Instance.LookupString("DESKTOPSHORTCUTCREATED_FAIL_inf", "Default"),
                  Application.Current.MainWindow.Title,MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        void OnCreateDesktopShortcut(object sender, RoutedEventArgs e)
        {
            // Worker expecting {name, url, serial number, icon file}: serial 42 becomes the suffix
            // " (42)", and the MakeDesktopShortcut result is posted back to
            // OnDesktopShortcutCreated.
            Action<Object> proc = (obj) =>
            {
                Object[] parms = obj as Object[];
                String suffix = " (" + parms[2] + ")";
                String name = parms[0] as String;
                String url = parms[1] as String;
                String icon = parms[3] as String;
                Boolean result = Shortcuts.MakeDesktopShortcut(name, suffix, url, icon, 0);
                Application.Current.Dispatcher.BeginInvoke(new DesktopShortcutCreatedDelegate(OnDesktopShortcutCreated), DispatcherPriority.Background, new Object[] { result });
            };

            Application.Current.MainWindow.Cursor = Cursors.Wait;
            ((UIElement)Application.Current.MainWindow.Content).IsEnabled = false;
            String iconName = String.Empty;
            // For a matching manufacturer, the device table is searched by model number, then by
            // model name, and ".ico" is appended; with no entry a generic icon is used, and other
            // manufacturers get a separate fallback icon.
            if(CurrentDevice.Manufacturer.Contains("ObsaVio Corporation"))
			{
                if (DeviceLookupDictionary.Devices().TryGetValue(CurrentDevice.ModelNumber, out iconName))
                {
                    iconName = iconName + ".ico";
                }
                else if (DeviceLookupDictionary.Devices().TryGetValue(CurrentDevice.ModelName, out iconName))
                {
                    iconName = iconName + ".ico";
                }
                else
                {
                    iconName = "Unknown_WDDevice.ico";
                }
			}
			else
			{
				iconName = "NonWDDevice.ico";
			}
            String name = CurrentDevice.FriendlyName;
            String url = String.Empty;
            // The friendly name is cut at its first colon, e.g. "Den: Media" becomes "Den".
            if (name.IndexOf(':') >= 0)
                name = name.Remove(name.IndexOf(':'));
            // The shortcut target depends on the model name, and the first matching branch wins:
            // fixed ports for some models, the description document URL plus "web" for one, and
            // the bare device address otherwise.
            if (CurrentDevice.ModelName.Contains("DALMEVIA TV Play"))
            {
                url = String.Format("http:\\\\{0}:62580/web", CurrentDevice.IP);
            }
            else if (CurrentDevice.ModelName.Contains("TwonkyMedia Server"))
            {
                // When the marker is present, the last seven characters (the marker's length) are
                // dropped from the name.
                if (name.Contains("-Twonky"))
                {
                    name = name.Substring(0, name.Length - 7);
                }
                url = String.Format("http:\\\\{0}:9000/", CurrentDevice.IP);
            }
            else if (CurrentDevice.ModelName.Contains("DALMEVIA TV Live Plus"))
            {
                url = String.Format("http:\\\\{0}:64784/web", CurrentDevice.IP);
            }
            else if (CurrentDevice.ModelName.Contains("DALMEVIA TV HD Live"))
            {
                url = CurrentDevice.DocumentURL + "web";
            }
            else
            {
                url = String.Format("http:\\\\{0}\\", CurrentDevice.IP);
            }
            Task.Factory.StartNew(proc, new object[] { name, url, CurrentDevice.SerialNumber, iconName });
        }

        /// <summary>
        /// Builds the SOAP body element for a UPnP action, with one child per declared argument in
        /// action order, filled from args by name and left empty when absent. Values are escaped by
        /// setting InnerText and reading InnerXml, so "a&lt;b" becomes "a&amp;lt;b". For
        /// SetLEDStatus with LEDStatus 1 the body is &lt;u:SetLEDStatus
        /// xmlns:u="type"&gt;&lt;LEDStatus&gt;1&lt;/LEDStatus&gt;&lt;/u:SetLEDStatus&gt;. Any
        /// exception yields an empty string.
        /// </summary>
        private static string CreateSOAP(Service service, ServiceAction action, Dictionary<string, object> args)
        {
            string result = "";
            try
            {
                StringBuilder soap = new StringBuilder();
                soap.AppendFormat("<u:{0} xmlns:u=\"{1}\">", action.Name, service.Type);
                foreach (KeyValuePair<String, Argument> kvp in action.Arguments)
                {
                    soap.AppendFormat("<{0}>", kvp.Value.Name);
                    if (args.ContainsKey(kvp.Value.Name))
                    {
                        XmlDocument doc = new XmlDocument();
                        XmlElement elem = doc.CreateElement("arg");
                        elem.InnerText = args[kvp.Value.Name].ToString();
                        soap.Append(elem.InnerXml);
                    }
                    soap.AppendFormat("</{0}>", kvp.Value.Name);
                }
                soap.AppendFormat("</u:{0}>", action.Name);

                result = soap.ToString();
            }
            catch {}

            return result;
        }

        /// <summary>
        /// Reads the LED status with a SOAP POST to the service's control URL; it returns
        /// UInt32.MaxValue when the service or action is absent or any step fails, including a
        /// missing LEDStatus node.
        /// </summary>
        public static UInt32 GetLEDStatus(Device device)
        {
            UInt32 result = UInt32.MaxValue;
            try
            {
                Service service = device.Services["urn:schemas-upnp-org:service:WiAutoConfig:1"];
                if (service != null)
                {
                    ServiceAction action = service.Actions["GetLEDStatus"];
                    if (action != null)
                    {
                        WebRequest request = WebRequest.Create(service.ControlURL);
                        String soapbody = "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>" + 
                                          CreateSOAP(service, action, new Dictionary<string, object>()) + "</s:Body></s:Envelope>";
                        request.Method = "POST";
                        Byte[] bytes = Encoding.UTF8.GetBytes(soapbody);
                        // The SOAPACTION header is "serviceType#ActionName" in quotes, matching
                        // the namespace and name of the body element.
                        request.Headers.Add("SOAPACTION", String.Format("\"{0}#{1}\"", service.Type, action.Name));
                        request.ContentType = "text/xml; charset=\"utf-8\"";
                        request.ContentLength = bytes.Length;
                        using (Stream requestStream = request.GetRequestStream())
                        {
                            requestStream.Write(bytes, 0, bytes.Length);
                        }
                        using (WebResponse response = request.GetResponse())
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    XmlDocument xml = new XmlDocument();
                                    // With no resolver, loading the device's response does not
                                    // fetch any external resources that it references.
                                    xml.XmlResolver = null;
                                    xml.Load(reader);
                                    XmlNamespaceManager mgr = new XmlNamespaceManager(xml.NameTable);
                                    mgr.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                                    mgr.AddNamespace("u", service.Type);
                                    // The response element is in the service namespace while
                                    // LEDStatus itself is unqualified, so only one step of the
                                    // path carries the u prefix.
                                    XmlNode node = xml.DocumentElement.SelectSingleNode(String.Format("//s:Body/u:{0}Response/LEDStatus", action.Name), mgr);
                                    result = Convert.ToUInt32(node.InnerText);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {}

            return result;
        }

        /// <summary>
        /// Sends the new status with the same request shape as GetLEDStatus; the response is opened
        /// but not read, and every failure is swallowed, so callers get no success signal.
        /// </summary>
        public static void SetLEDStatus(Device device, UInt32 LEDStatus)
        {
            try
            {
                Service service = device.Services["urn:schemas-upnp-org:service:WiAutoConfig:1"];
                if (service != null)
                {
                    ServiceAction action = service.Actions["SetLEDStatus"];
                    if (action != null)
                    {
                        Dictionary<String, Object> arguments = new Dictionary<string, object>();
                        arguments.Add("LEDStatus", LEDStatus);
                        WebRequest request = WebRequest.Create(service.ControlURL);
                        String soapbody = "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>" + 
                                          CreateSOAP(service, action, arguments) + "</s:Body></s:Envelope>";
                        request.Method = "POST";
                        Byte[] bytes = Encoding.UTF8.GetBytes(soapbody);
                        request.Headers.Add("SOAPACTION", String.Format("\"{0}#{1}\"", service.Type, action.Name));
                        request.ContentType = "text/xml; charset=\"utf-8\"";
                        request.ContentLength = bytes.Length;
                        using (Stream requestStream = request.GetRequestStream())
                        {
                            requestStream.Write(bytes, 0, bytes.Length);
                        }
                        using (WebResponse response = request.GetResponse())
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch
            {}
        }

        void OnToggleIdentifyLED(object sender, RoutedEventArgs e)
        {
            Action<Object> proc = (obj) =>
            {
                try
                {
                    Object[] parms = obj as Object[];
                    Device device = parms[0] as Device;
                    MainWindow.UpdateLEDStatusDelegate updateLEDStatus = parms[1] as MainWindow.UpdateLEDStatusDelegate;
                    UInt32 LEDStatus = GetLEDStatus(device);
                    // Only 0 flips to 1; any other value, including the MaxValue that a failed
                    // read returns, sends 0.
                    LEDStatus = (LEDStatus == 0) ? 1U : 0U;
                    SetLEDStatus(device, LEDStatus);
                    // The main window's update handler runs on the UI thread after the set
                    // request, whether or not that request succeeded.
                    Application.Current.Dispatcher.BeginInvoke(updateLEDStatus);
                }
                catch (Exception ex)
                {
                    String m = ex.ToString();
                }
            };

            // The delegate is bound to the main window's handler here on the UI thread and handed
            // to the worker.
            MainWindow.UpdateLEDStatusDelegate onUpdateLEDStatus = new MainWindow.UpdateLEDStatusDelegate((Application.Current.MainWindow as MainWindow).OnUpdateLEDStatus);
            Task.Factory.StartNew(proc, new Object[] { CurrentDevice, onUpdateLEDStatus });
        }
    }
}
