// Replacement for the maker's update library (WDUpdateRCW and the COM server WDUpdateLib), which is
// not available, and for its update server: only the members that GalsaRex calls. The updates are
// read from an update list at the URL in the appSetting UpdateUrl (http:// or file://), of the form
//   <updates>
//     <update productId="…" softwareId="…" updateType="…" version="1.2.0.0" readme="…" package="…"/>
//   </updates>
// where readme and package are URLs, relative ones resolved against the list's URL.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

namespace WDUpdateRCW
{
    public class UpdateProgressEventArgs : EventArgs
    {
        public ulong Percent { get; set; }

        /// <summary>A handler sets it to stop the download.</summary>
        public bool Cancel { get; set; }
    }

    public delegate void UpdateProgressDelegate(UpdateProgressEventArgs e);

    public class Updater
    {
        private Uri _PackageUrl;

        public event UpdateProgressDelegate UpdateProgress;

        public string ProductID { get; set; }
        public string SoftwareID { get; set; }
        public string UpdateType { get; set; }
        public string Language { get; set; }
        /// <summary>The version installed now.</summary>
        public string Version { get; set; }
        public string OSVersion { get; set; }

        /// <summary>The update list's URL; empty when there is no update source.</summary>
        public string UpdateUrl { get; set; } = ConfigurationManager.AppSettings["UpdateUrl"];

        public string AvailableVersion { get; private set; }
        public string ReadMeUrl { get; private set; }
        /// <summary>The local path that DownloadUpdate saves the package to.</summary>
        public string Package { get; private set; }

        /// <summary>
        /// True when the update list names a version for this product, software and update type
        /// that is newer than Version; AvailableVersion, ReadMeUrl and Package are then set.
        /// </summary>
        public bool CheckForUpdates()
        {
            if (string.IsNullOrWhiteSpace(UpdateUrl))
                return false;

            Uri listUrl = new Uri(UpdateUrl);
            string list;
            using (WebClient client = new WebClient())
            {
                list = client.DownloadString(listUrl);
            }
            XElement update = XElement.Parse(list).Elements("update").FirstOrDefault(element =>
                string.Equals((string)element.Attribute("productId"), ProductID, StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)element.Attribute("softwareId"), SoftwareID, StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)element.Attribute("updateType"), UpdateType, StringComparison.OrdinalIgnoreCase));
            if (update == null || new Version((string)update.Attribute("version")) <= new Version(Version))
                return false;

            AvailableVersion = (string)update.Attribute("version");
            ReadMeUrl = new Uri(listUrl, (string)update.Attribute("readme")).AbsoluteUri;
            _PackageUrl = new Uri(listUrl, (string)update.Attribute("package"));
            Package = Path.Combine(Path.GetTempPath(), Path.GetFileName(_PackageUrl.LocalPath));
            return true;
        }

        /// <summary>
        /// Downloads the package to Package on a background thread, raising UpdateProgress as it
        /// goes and with 100 once the file is complete. A handler that sets Cancel stops it, and
        /// the partial file is deleted.
        /// </summary>
        public void DownloadUpdate()
        {
            Thread download = new Thread(() =>
            {
                try
                {
                    WebRequest request = WebRequest.Create(_PackageUrl);
                    using (WebResponse response = request.GetResponse())
                    {
                        long length = response.ContentLength;
                        long received = 0;
                        byte[] buffer = new byte[8192];
                        using (Stream input = response.GetResponseStream())
                        using (FileStream output = File.Create(Package))
                        {
                            int read;
                            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, read);
                                received += read;
                                if (received < length && IsCancelled((ulong)(received * 100 / length)))
                                {
                                    output.Close();
                                    File.Delete(Package);
                                    return;
                                }
                            }
                        }
                    }
                    IsCancelled(100);
                }
                catch
                {
                    // A failed download raises no more progress.
                }
            });
            download.IsBackground = true;
            download.Start();
        }

        private bool IsCancelled(ulong percent)
        {
            UpdateProgressEventArgs e = new UpdateProgressEventArgs { Percent = percent };
            UpdateProgress?.Invoke(e);
            return e.Cancel;
        }
    }
}

namespace WDUpdateLib
{
    /// <summary>The update COM server's interface.</summary>
    [ComVisible(true), Guid("5E0C8E36-7A0B-4F2B-9C55-2D3B6E1F4A71"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface WDUpdate
    {
        string ProductID { get; set; }
        string SoftwareID { get; set; }
        string UpdateType { get; set; }
        string Language { get; set; }
        string Version { get; set; }
        string OSVersion { get; set; }
        string AvailableVersion { get; }
        string ReadMeUrl { get; }
        bool CheckForUpdates();
    }

    /// <summary>
    /// The update COM server, created by its CLSID; it does its work through
    /// WDUpdateRCW.Updater. On Windows it is registered with regasm /codebase.
    /// </summary>
    [ComVisible(true), Guid("12177E23-310A-497E-B7EA-6B6F656BEF88"), ClassInterface(ClassInterfaceType.None)]
    public class WDUpdateClass : WDUpdate
    {
        private readonly WDUpdateRCW.Updater _Updater = new WDUpdateRCW.Updater();

        public string ProductID { get { return _Updater.ProductID; } set { _Updater.ProductID = value; } }
        public string SoftwareID { get { return _Updater.SoftwareID; } set { _Updater.SoftwareID = value; } }
        public string UpdateType { get { return _Updater.UpdateType; } set { _Updater.UpdateType = value; } }
        public string Language { get { return _Updater.Language; } set { _Updater.Language = value; } }
        public string Version { get { return _Updater.Version; } set { _Updater.Version = value; } }
        public string OSVersion { get { return _Updater.OSVersion; } set { _Updater.OSVersion = value; } }
        public string AvailableVersion { get { return _Updater.AvailableVersion; } }
        public string ReadMeUrl { get { return _Updater.ReadMeUrl; } }

        public bool CheckForUpdates()
        {
            return _Updater.CheckForUpdates();
        }
    }
}
