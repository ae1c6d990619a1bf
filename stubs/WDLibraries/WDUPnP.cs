// Replacement for the maker's WDUPnP library, which is not available: only the members that
// GalsaRex calls. It finds devices by SSDP, reads their descriptions and their services' SCPDs over
// HTTP, and follows their alive and byebye announcements. The appSettings SSDPSearchEndpoint and
// SSDPNotifyEndpoint ("address:port") can point it elsewhere than the SSDP multicast group.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace WDUPnP
{
    public class Argument
    {
        public string Name { get; set; }
    }

    public class ServiceAction
    {
        public string Name { get; set; }

        /// <summary>The arguments that the action takes in, by name, in the SCPD's order.</summary>
        public Dictionary<string, Argument> Arguments { get; } = new Dictionary<string, Argument>();
    }

    public class Service
    {
        public string Type { get; set; }

        public string ControlURL { get; set; }

        public Dictionary<string, ServiceAction> Actions { get; } = new Dictionary<string, ServiceAction>();
    }

    /// <summary>
    /// A device read from its description. Devices order by friendly name, then UDN.
    /// </summary>
    public class Device : INotifyPropertyChanged, IComparable<Device>
    {
        private bool _IsSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string IP { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string ModelDescription { get; set; }
        public string SerialNumber { get; set; }
        public string UDN { get; set; }
        public string Type { get; set; }
        public string PresentationURL { get; set; }
        /// <summary>The base of the description's URLs, ending in '/'.</summary>
        public string DocumentURL { get; set; }
        /// <summary>The device's services by service type.</summary>
        public Dictionary<string, Service> Services { get; } = new Dictionary<string, Service>();
        public object Tag { get; set; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public int CompareTo(Device other)
        {
            int order = string.Compare(FriendlyName, other.FriendlyName, true);
            return order != 0 ? order : string.Compare(UDN, other.UDN, true);
        }

        public override string ToString()
        {
            return FriendlyName;
        }
    }

    public class UPnP
    {
        public delegate void DeviceAddedDelegate(Device device);
        public delegate void DeviceRemovedDelegate(Device device);
        public delegate void DiscoveryFinishedDelegate();

        public event DeviceAddedDelegate DeviceAdded;
        public event DeviceRemovedDelegate DeviceRemoved;
        public event DiscoveryFinishedDelegate DiscoveryFinished;

        private static readonly XNamespace DeviceSchema = "urn:schemas-upnp-org:device-1-0";
        private static readonly XNamespace ServiceSchema = "urn:schemas-upnp-org:service-1-0";

        // The devices reported and not yet gone, by UDN.
        private readonly Dictionary<string, Device> _KnownDevices = new Dictionary<string, Device>();
        private bool _StopOnFirstDevice = true;

        /// <summary>Lower-case device types that are never reported.</summary>
        public List<string> ExcludedDeviceTypes { get; set; } = new List<string>();

        /// <summary>Where Refresh sends its M-SEARCH.</summary>
        public IPEndPoint SearchEndpoint { get; set; } = Endpoint(ConfigurationManager.AppSettings["SSDPSearchEndpoint"]);

        /// <summary>Where MonitorBroadcast listens for NOTIFY; a multicast group is joined.</summary>
        public IPEndPoint NotifyEndpoint { get; set; } = Endpoint(ConfigurationManager.AppSettings["SSDPNotifyEndpoint"]);

        /// <summary>How long Refresh waits for the answers to its M-SEARCH.</summary>
        public TimeSpan SearchWait { get; set; } = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Searches for root devices, reads each one not known yet, reports it with the devices
        /// embedded in it, and then raises DiscoveryFinished. forceRefresh forgets the devices known
        /// before; stopOnFirstDevice ends the search at the first device that answers and reports
        /// its root device alone.
        /// </summary>
        public void Refresh(bool forceRefresh, bool stopOnFirstDevice)
        {
            _StopOnFirstDevice = stopOnFirstDevice;
            if (forceRefresh)
            {
                lock (_KnownDevices)
                    _KnownDevices.Clear();
            }

            Dictionary<string, string> locations = new Dictionary<string, string>();
            try
            {
                using (UdpClient client = new UdpClient(0))
                {
                    byte[] search = Encoding.ASCII.GetBytes(string.Format("M-SEARCH * HTTP/1.1\r\nHOST: {0}\r\nMAN: \"ssdp:discover\"\r\nMX: {1}\r\nST: upnp:rootdevice\r\n\r\n",
                                                                          SearchEndpoint, Math.Max(1, (int)SearchWait.TotalSeconds - 1)));
                    client.Send(search, search.Length, SearchEndpoint);
                    DateTime end = DateTime.UtcNow + SearchWait;
                    for (TimeSpan left = SearchWait; left > TimeSpan.Zero; left = end - DateTime.UtcNow)
                    {
                        client.Client.ReceiveTimeout = Math.Max(1, (int)left.TotalMilliseconds);
                        IPEndPoint sender = null;
                        Dictionary<string, string> headers = ReadHeaders(client.Receive(ref sender));
                        if (headers.ContainsKey("location") && headers.ContainsKey("usn"))
                        {
                            locations[Udn(headers["usn"])] = headers["location"];
                            if (stopOnFirstDevice)
                                break;
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // The wait is over, or there is no network.
            }

            foreach (KeyValuePair<string, string> location in locations)
            {
                AddDevices(location.Key, location.Value);
            }
            DiscoveryFinished?.Invoke();
        }

        /// <summary>
        /// Listens in the background for NOTIFY: ssdp:alive from a device not known yet reports it,
        /// ssdp:byebye from a known one reports it gone.
        /// </summary>
        public void MonitorBroadcast()
        {
            UdpClient listener = new UdpClient();
            bool multicast = (NotifyEndpoint.Address.GetAddressBytes()[0] & 0xF0) == 0xE0;
            listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Client.Bind(multicast ? new IPEndPoint(IPAddress.Any, NotifyEndpoint.Port) : NotifyEndpoint);
            if (multicast)
                listener.JoinMulticastGroup(NotifyEndpoint.Address);

            Thread monitor = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        IPEndPoint sender = null;
                        Dictionary<string, string> headers = ReadHeaders(listener.Receive(ref sender));
                        if (!headers.ContainsKey("nts") || !headers.ContainsKey("usn"))
                            continue;
                        string udn = Udn(headers["usn"]);
                        if (headers["nts"] == "ssdp:alive" && headers.ContainsKey("location"))
                        {
                            AddDevices(udn, headers["location"]);
                        }
                        else if (headers["nts"] == "ssdp:byebye")
                        {
                            Device device;
                            lock (_KnownDevices)
                            {
                                if (_KnownDevices.TryGetValue(udn, out device))
                                    _KnownDevices.Remove(udn);
                            }
                            if (device != null)
                                DeviceRemoved?.Invoke(device);
                        }
                    }
                    catch
                    {
                        // A message or a device that cannot be read is left out; the monitor goes on.
                    }
                }
            });
            monitor.IsBackground = true;
            monitor.Start();
        }

        /// <summary>
        /// Reads the description at location, unless the device udn is known, and reports each of
        /// its devices that is new and not excluded.
        /// </summary>
        private void AddDevices(string udn, string location)
        {
            lock (_KnownDevices)
            {
                if (_KnownDevices.ContainsKey(udn))
                    return;
            }

            List<Device> devices;
            try
            {
                devices = ReadDescription(location, _StopOnFirstDevice);
            }
            catch
            {
                return;
            }

            foreach (Device device in devices)
            {
                if (ExcludedDeviceTypes.Contains(device.Type.ToLower()))
                    continue;
                lock (_KnownDevices)
                {
                    if (_KnownDevices.ContainsKey(device.UDN))
                        continue;
                    _KnownDevices.Add(device.UDN, device);
                }
                DeviceAdded?.Invoke(device);
            }
        }

        /// <summary>
        /// The root device of the description at location, then, unless stopOnFirstDevice, the
        /// devices embedded in it.
        /// </summary>
        private static List<Device> ReadDescription(string location, bool stopOnFirstDevice)
        {
            Uri url = new Uri(location);
            XElement root = XElement.Parse(Download(url));
            string urlBase = (string)root.Element(DeviceSchema + "URLBase");
            Uri baseUrl = new Uri(string.IsNullOrWhiteSpace(urlBase) ? url.GetLeftPart(UriPartial.Authority) + "/" : urlBase.Trim());
            if (!baseUrl.AbsoluteUri.EndsWith("/"))
                baseUrl = new Uri(baseUrl.AbsoluteUri + "/");

            List<Device> devices = new List<Device>();
            foreach (XElement element in root.Descendants(DeviceSchema + "device"))
            {
                Device device = new Device();
                device.IP = url.Host;
                device.DocumentURL = baseUrl.AbsoluteUri;
                device.Type = Text(element, "deviceType");
                device.FriendlyName = Text(element, "friendlyName");
                device.Manufacturer = Text(element, "manufacturer");
                device.ModelName = Text(element, "modelName");
                device.ModelNumber = Text(element, "modelNumber");
                device.ModelDescription = Text(element, "modelDescription");
                device.SerialNumber = Text(element, "serialNumber");
                device.UDN = Text(element, "UDN");
                string presentation = Text(element, "presentationURL");
                device.PresentationURL = presentation.Length == 0 ? "" : new Uri(baseUrl, presentation).AbsoluteUri;

                XElement serviceList = element.Element(DeviceSchema + "serviceList");
                foreach (XElement serviceElement in serviceList == null ? Enumerable.Empty<XElement>() : serviceList.Elements(DeviceSchema + "service"))
                {
                    Service service = new Service();
                    service.Type = Text(serviceElement, "serviceType");
                    service.ControlURL = new Uri(baseUrl, Text(serviceElement, "controlURL")).AbsoluteUri;
                    try
                    {
                        ReadActions(service, new Uri(baseUrl, Text(serviceElement, "SCPDURL")));
                    }
                    catch
                    {
                        // A service whose SCPD cannot be read has no actions.
                    }
                    device.Services[service.Type] = service;
                }
                devices.Add(device);
                if (stopOnFirstDevice)
                    break;
            }
            return devices;
        }

        private static void ReadActions(Service service, Uri scpdUrl)
        {
            XElement scpd = XElement.Parse(Download(scpdUrl));
            foreach (XElement actionElement in scpd.Descendants(ServiceSchema + "action"))
            {
                ServiceAction action = new ServiceAction();
                action.Name = (string)actionElement.Element(ServiceSchema + "name");
                foreach (XElement argumentElement in actionElement.Descendants(ServiceSchema + "argument"))
                {
                    if ((string)argumentElement.Element(ServiceSchema + "direction") == "in")
                    {
                        Argument argument = new Argument();
                        argument.Name = (string)argumentElement.Element(ServiceSchema + "name");
                        action.Arguments[argument.Name] = argument;
                    }
                }
                service.Actions[action.Name] = action;
            }
        }

        /// <summary>The trimmed text of the child element name, or "" where there is none.</summary>
        private static string Text(XElement element, string name)
        {
            return ((string)element.Element(DeviceSchema + name) ?? "").Trim();
        }

        private static string Download(Uri url)
        {
            WebRequest request = WebRequest.Create(url);
            request.Timeout = 5000;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The headers of an SSDP message, by lower-case name.</summary>
        private static Dictionary<string, string> ReadHeaders(byte[] message)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            foreach (string line in Encoding.ASCII.GetString(message).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim().ToLowerInvariant()] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }

        /// <summary>The endpoint "address:port" of a setting; a missing or empty one is the SSDP multicast group.</summary>
        private static IPEndPoint Endpoint(string setting)
        {
            if (string.IsNullOrWhiteSpace(setting))
                return new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
            int colon = setting.LastIndexOf(':');
            return new IPEndPoint(IPAddress.Parse(setting.Substring(0, colon).Trim()), int.Parse(setting.Substring(colon + 1)));
        }

        /// <summary>The device's UDN, from a USN such as uuid:x::upnp:rootdevice.</summary>
        private static string Udn(string usn)
        {
            int separator = usn.IndexOf("::", StringComparison.Ordinal);
            return separator < 0 ? usn : usn.Substring(0, separator);
        }
    }
}
