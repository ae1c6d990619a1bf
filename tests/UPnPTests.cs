/*
 * Runs UPnP discovery against StandInDevice instances on the loopback interface. Each test wires
 * up an event log, then drives either Refresh, which searches, or MonitorBroadcast, which listens
 * for notifications. The tests check the devices reported, the description and service data parsed
 * for them, exclusion by type, and that a device is added once and removed once. The log is locked
 * because the events can be raised on other threads.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using StandIn;
using WDUPnP;
using Xunit;

namespace GalsaRex.Tests
{
    public class UPnPTests
    {
        private const string NasType = "urn:schemas-obsavio-com:device:NetworkAttachedStorage:1";

        /// <summary>
        /// Points the search at the device's endpoint, shortens SearchWait so that tests run
        /// quickly, and records every event in the order it is raised.
        /// </summary>
        private static UPnP Discovery(StandInDevice device, List<string> events)
        {
            UPnP upnp = new UPnP();
            upnp.SearchEndpoint = device.SearchEndpoint;
            upnp.SearchWait = System.TimeSpan.FromMilliseconds(500);
            upnp.DeviceAdded += added => { lock (events) events.Add("added " + added.FriendlyName); };
            upnp.DeviceRemoved += removed => { lock (events) events.Add("removed " + removed.FriendlyName); };
            upnp.DiscoveryFinished += () => { lock (events) events.Add("finished"); };
            return upnp;
        }

        [Fact]
        public void RefreshReportsTheDeviceWithItsDescriptionAndLEDServiceThenFinishes()
        {
            using (StandInDevice standIn = new StandInDevice("Cloud", "ObsaVio Corporation", "MyCloud", NasType))
            {
                List<string> events = new List<string>();
                UPnP upnp = Discovery(standIn, events);
                Device found = null;
                // This handler is added on top of the logging one, and both run.
                upnp.DeviceAdded += added => found = added;

                // The log is checked right after this call with no wait, so the test expects
                // Refresh to raise its events before it returns.
                upnp.Refresh(forceRefresh: true, stopOnFirstDevice: false);

                Assert.Equal(new[] { "added Cloud", "finished" }, events);
                Assert.Equal("127.0.0.1", found.IP);
                Assert.Equal("ObsaVio Corporation", found.Manufacturer);
                Assert.Equal("MyCloud", found.ModelName);
                Assert.Equal(NasType, found.Type);
                Assert.Equal(standIn.UDN, found.UDN);
                // DocumentURL is the device's Location with the file name removed. The
                // presentation and control URLs are expected relative to it.
                string root = standIn.Location.Replace("description.xml", "");
                Assert.Equal(root, found.DocumentURL);
                Assert.Equal(root + "web/", found.PresentationURL);
                // Services are looked up by service type, actions by name, and arguments by name.
                Service led = found.Services[StandInDevice.LEDServiceType];
                Assert.Equal(root + "control/wiautoconfig", led.ControlURL);
                Assert.Empty(led.Actions["GetLEDStatus"].Arguments);
                Assert.Equal("LEDStatus", led.Actions["SetLEDStatus"].Arguments["LEDStatus"].Name);

                // A known device is not reported again unless the refresh is forced.
                upnp.Refresh(forceRefresh: false, stopOnFirstDevice: false);
                // Trace: the unforced refresh adds only "finished" because Cloud is already known.
                // The forced one reports "added Cloud" again.
                upnp.Refresh(forceRefresh: true, stopOnFirstDevice: false);
                Assert.Equal(new[] { "added Cloud", "finished", "finished", "added Cloud", "finished" }, events);
            }
        }

        [Fact]
        public void RefreshReportsEveryDeviceThatAnswers()
        {
            using (StandInDevice first = new StandInDevice("Cloud", "ObsaVio Corporation", "MyCloud", NasType))
            using (StandInDevice second = new StandInDevice("Mirror", "ObsaVio Corporation", "MyCloudMirror", NasType))
            using (UdpClient network = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                List<string> events = new List<string>();
                UPnP upnp = Discovery(first, events);
                // The search is sent to this local socket instead, so that the thread below can
                // answer it for both devices.
                upnp.SearchEndpoint = (IPEndPoint)network.Client.LocalEndPoint;
                // Both devices answer the one M-SEARCH, as on a network.
                new Thread(() =>
                {
                    // Receive fills searcher with the sender's endpoint, which is where both
                    // answers are sent.
                    IPEndPoint searcher = null;
                    network.Receive(ref searcher);
                    foreach (StandInDevice device in new[] { first, second })
                    {
                        // Each answer is a search response whose LOCATION points at that device's
                        // description, which Refresh then fetches.
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nLOCATION: " + device.Location + "\r\nST: upnp:rootdevice\r\nUSN: " + device.UDN + "::upnp:rootdevice\r\n\r\n");
                        network.Send(answer, answer.Length, searcher);
                    }
                }).Start();

                // As MainWindow's DoDiscoveryRefresh calls it.
                upnp.Refresh(forceRefresh: true, stopOnFirstDevice: false);

                // Sorting removes any dependence on the order in which the devices were added.
                // "finished" sorts after both "added" entries.
                events.Sort();
                Assert.Equal(new[] { "added Cloud", "added Mirror", "finished" }, events);
            }
        }

        [Fact]
        public void ExcludedTypeIsNotReported()
        {
            using (StandInDevice standIn = new StandInDevice("Cloud", "ObsaVio Corporation", "MyCloud", NasType))
            {
                List<string> events = new List<string>();
                UPnP upnp = Discovery(standIn, events);
                // The excluded type is given in lower case but still matches, so the comparison
                // ignores case.
                upnp.ExcludedDeviceTypes = new List<string> { NasType.ToLower() };

                upnp.Refresh(forceRefresh: true, stopOnFirstDevice: false);

                // Only the finish event is left, with no device reported.
                Assert.Equal(new[] { "finished" }, events);
            }
        }

        [Fact]
        public void MonitorAddsADeviceOnAliveAndRemovesTheSameOneOnByeBye()
        {
            using (StandInDevice standIn = new StandInDevice("Cloud", "ObsaVio Corporation", "MyCloud", NasType))
            {
                List<string> events = new List<string>();
                UPnP upnp = Discovery(standIn, events);
                Device added = null, removed = null;
                upnp.DeviceAdded += device => added = device;
                upnp.DeviceRemoved += device => removed = device;
                // Binds to a free loopback port to learn its number, then closes it so that
                // MonitorBroadcast can bind the same port.
                UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                upnp.NotifyEndpoint = (IPEndPoint)probe.Client.LocalEndPoint;
                probe.Close();
                upnp.MonitorBroadcast();

                standIn.SendAlive(upnp.NotifyEndpoint);
                // A second alive message for the same device must not add it again. The exact log
                // below, with one "added" entry, checks this.
                standIn.SendAlive(upnp.NotifyEndpoint);
                // Notifications are handled on another thread, so the test waits up to five
                // seconds for the handler.
                Assert.True(SpinWait.SpinUntil(() => added != null, 5000));
                standIn.SendByeBye(upnp.NotifyEndpoint);
                Assert.True(SpinWait.SpinUntil(() => removed != null, 5000));

                // The bye-bye must resolve to the same Device object that alive created, not to an
                // equal copy.
                Assert.Same(added, removed);
                Assert.Equal(new[] { "added Cloud", "removed Cloud" }, events);
            }
        }
    }
}
