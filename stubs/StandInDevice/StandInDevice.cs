// Stands in for one of the maker's network devices, which are not available here. It answers SSDP
// M-SEARCH on a UDP port of 127.0.0.1, serves its description and the SCPD of its
// WiAutoConfig service over HTTP on 127.0.0.1, answers that service's GetLEDStatus and
// SetLEDStatus SOAP actions, keeping the LED state, and sends ssdp:alive or ssdp:byebye on request.
//   StandInDevice.exe "<friendly name>" "<manufacturer>" "<model>" "<device type>" [<SSDP port>]
// then, one a line: alive <host>:<port> | byebye <host>:<port>; an empty line ends it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Linq;
using System.Xml.Linq;

namespace StandIn
{
    public class StandInDevice : IDisposable
    {
        public const string LEDServiceType = "urn:schemas-upnp-org:service:WiAutoConfig:1";

        private readonly UdpClient _Ssdp;
        private readonly HttpListener _Http = new HttpListener();

        public string FriendlyName { get; }
        public string Manufacturer { get; }
        public string ModelName { get; }
        public string DeviceType { get; }
        public string UDN { get; } = "uuid:" + Guid.NewGuid();
        /// <summary>Where it answers M-SEARCH.</summary>
        public IPEndPoint SearchEndpoint { get { return (IPEndPoint)_Ssdp.Client.LocalEndPoint; } }
        /// <summary>The URL of its description.</summary>
        public string Location { get; }
        public uint LEDStatus { get; private set; }

        public StandInDevice(string friendlyName, string manufacturer, string modelName, string deviceType, int ssdpPort = 0)
        {
            FriendlyName = friendlyName;
            Manufacturer = manufacturer;
            ModelName = modelName;
            DeviceType = deviceType;
            _Ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ssdpPort));

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string root = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            Location = root + "description.xml";
            _Http.Prefixes.Add(root);
            _Http.Start();

            Start(AnswerSearches);
            Start(AnswerRequests);
        }

        public void SendAlive(IPEndPoint target)
        {
            Notify(target, "ssdp:alive", "LOCATION: " + Location + "\r\nCACHE-CONTROL: max-age=1800\r\n");
        }

        public void SendByeBye(IPEndPoint target)
        {
            Notify(target, "ssdp:byebye", "");
        }

        public void Dispose()
        {
            _Ssdp.Close();
            _Http.Close();
        }

        private void Notify(IPEndPoint target, string nts, string headers)
        {
            Send(target, string.Format("NOTIFY * HTTP/1.1\r\nHOST: {0}\r\n{1}NT: upnp:rootdevice\r\nNTS: {2}\r\nUSN: {3}::upnp:rootdevice\r\n\r\n", target, headers, nts, UDN));
        }

        private void Send(IPEndPoint target, string message)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(message);
            _Ssdp.Send(bytes, bytes.Length, target);
        }

        private static void Start(ThreadStart loop)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    loop();
                }
                catch (ObjectDisposedException) { }
                catch (SocketException) { }
                catch (HttpListenerException) { }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void AnswerSearches()
        {
            while (true)
            {
                IPEndPoint sender = null;
                string request = Encoding.ASCII.GetString(_Ssdp.Receive(ref sender));
                if (request.StartsWith("M-SEARCH", StringComparison.Ordinal) &&
                    (request.Contains("ssdp:all") || request.Contains("upnp:rootdevice") || request.Contains(DeviceType)))
                {
                    // This stub answers every matching M-SEARCH at once and always with ST
                    // upnp:rootdevice and a single reply. A device that follows UPnP instead puts
                    // the searched target in ST, sends one reply per target for ssdp:all, and
                    // waits a random time of up to MX seconds before answering.
                    Send(sender, string.Format("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLOCATION: {0}\r\nSERVER: StandInDevice/1.0 UPnP/1.0\r\nST: upnp:rootdevice\r\nUSN: {1}::upnp:rootdevice\r\n\r\n", Location, UDN));
                }
            }
        }

        private void AnswerRequests()
        {
            while (true)
            {
                HttpListenerContext context = _Http.GetContext();
                try
                {
                    string path = context.Request.Url.AbsolutePath;
                    string body;
                    // The description names /event/wiautoconfig as the eventSubURL, but this stub
                    // answers that path, and any method on it such as SUBSCRIBE, with the HTML
                    // page. A UPnP device that offers eventing takes SUBSCRIBE there and answers
                    // with a SID header.
                    if (path == "/description.xml")
                        body = Description();
                    else if (path == "/wiautoconfig.xml")
                        body = Scpd;
                    else if (path == "/control/wiautoconfig" && context.Request.HttpMethod == "POST")
                        body = Control(context.Request);
                    else
                        body = "<html><body>" + System.Security.SecurityElement.Escape(FriendlyName) + "</body></html>";
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = body.StartsWith("<html>") ? "text/html" : "text/xml; charset=\"utf-8\"";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    Console.Error.WriteLine(ex.Message);
                }
                context.Response.Close();
            }
        }

        /// <summary>Answers GetLEDStatus with the LED state, and SetLEDStatus by keeping the state sent.</summary>
        private string Control(HttpListenerRequest request)
        {
            string action = request.Headers["SOAPACTION"].Trim('"').Split('#')[1];
            XElement envelope;
            using (StreamReader reader = new StreamReader(request.InputStream))
                envelope = XElement.Parse(reader.ReadToEnd());

            string result = "";
            if (action == "GetLEDStatus")
                result = "<LEDStatus>" + LEDStatus + "</LEDStatus>";
            else if (action == "SetLEDStatus")
                LEDStatus = uint.Parse(envelope.Descendants("LEDStatus").Single().Value);
            else
                throw new InvalidOperationException("No action " + action);
            return string.Format("<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body><u:{0}Response xmlns:u=\"{1}\">{2}</u:{0}Response></s:Body></s:Envelope>",
                                 action, LEDServiceType, result);
        }

        private string Description()
        {
            XNamespace ns = "urn:schemas-upnp-org:device-1-0";
            return new XElement(ns + "root",
                new XElement(ns + "specVersion", new XElement(ns + "major", 1), new XElement(ns + "minor", 0)),
                new XElement(ns + "device",
                    new XElement(ns + "deviceType", DeviceType),
                    new XElement(ns + "friendlyName", FriendlyName),
                    new XElement(ns + "manufacturer", Manufacturer),
                    new XElement(ns + "modelDescription", "Stand-in device"),
                    new XElement(ns + "modelName", ModelName),
                    new XElement(ns + "modelNumber", ModelName),
                    new XElement(ns + "serialNumber", UDN.Substring(5, 8)),
                    new XElement(ns + "UDN", UDN),
                    new XElement(ns + "serviceList",
                        new XElement(ns + "service",
                            new XElement(ns + "serviceType", LEDServiceType),
                            new XElement(ns + "serviceId", "urn:upnp-org:serviceId:WiAutoConfig1"),
                            new XElement(ns + "SCPDURL", "/wiautoconfig.xml"),
                            new XElement(ns + "controlURL", "/control/wiautoconfig"),
                            new XElement(ns + "eventSubURL", "/event/wiautoconfig"))),
                    new XElement(ns + "presentationURL", "/web/"))).ToString();
        }

        private const string Scpd =
            "<scpd xmlns=\"urn:schemas-upnp-org:service-1-0\"><specVersion><major>1</major><minor>0</minor></specVersion><actionList>" +
            "<action><name>GetLEDStatus</name><argumentList><argument><name>LEDStatus</name><direction>out</direction><relatedStateVariable>LEDStatus</relatedStateVariable></argument></argumentList></action>" +
            "<action><name>SetLEDStatus</name><argumentList><argument><name>LEDStatus</name><direction>in</direction><relatedStateVariable>LEDStatus</relatedStateVariable></argument></argumentList></action>" +
            "</actionList><serviceStateTable><stateVariable sendEvents=\"no\"><name>LEDStatus</name><dataType>ui4</dataType></stateVariable></serviceStateTable></scpd>";

        static void Main(string[] args)
        {
            using (StandInDevice device = new StandInDevice(args[0], args[1], args[2], args[3], args.Length > 4 ? int.Parse(args[4]) : 0))
            {
                Console.WriteLine("SSDP: {0}", device.SearchEndpoint);
                Console.WriteLine("Description: {0}", device.Location);
                string line;
                while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                {
                    string[] parts = line.Split(' ', ':');
                    IPEndPoint target = new IPEndPoint(IPAddress.Parse(parts[1]), int.Parse(parts[2]));
                    if (parts[0] == "alive")
                        device.SendAlive(target);
                    else
                        device.SendByeBye(target);
                }
            }
        }
    }
}
