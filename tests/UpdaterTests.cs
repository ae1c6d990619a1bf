/*
 * Tests the updater against an update list and a package written to a temporary folder and read
 * through a file URI. CheckForUpdates must offer only a newer version of the same product.
 * DownloadUpdate runs in the background, reports progress up to 100, and stops with no file left
 * when a handler cancels. Each test gets its own folder, created in the constructor and deleted in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WDUpdateRCW;
using Xunit;

namespace GalsaRex.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so the folder is
    /// created and removed once per test.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests that run in parallel from sharing files.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public UpdaterTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        /// <summary>An update list offering version 1.10 of GalsaRex with a package of packageSize bytes.</summary>
        private Updater UpdaterFor(string productId, string version, int packageSize = 10)
        {
            // A random package name keeps the packages apart, while updates.xml is overwritten on
            // each call.
            string package = Guid.NewGuid() + ".zip";
            File.WriteAllBytes(Path.Combine(_Folder, package), new byte[packageSize]);
            File.WriteAllText(Path.Combine(_Folder, "updates.xml"),
                "<updates><update productId=\"GalsaRex\" softwareId=\"DALMEVIA Discovery\" updateType=\"Release\" version=\"1.10\" readme=\"readme.html\" package=\"" + package + "\"/></updates>");
            // A file URI lets the updater read the list straight from disk, with no server.
            return new Updater
            {
                UpdateUrl = new Uri(Path.Combine(_Folder, "updates.xml")).AbsoluteUri,
                ProductID = productId,
                SoftwareID = "DALMEVIA Discovery",
                UpdateType = "Release",
                Version = version
            };
        }

        [Fact]
        public void CheckForUpdatesFindsOnlyANewerVersionOfTheSameProduct()
        {
            // The versions are compared as numbers, since 1.9 is older than 1.10, while a string
            // comparison would rank "1.9" higher.
            Updater updater = UpdaterFor("GalsaRex", "1.9");
            Assert.True(updater.CheckForUpdates());
            Assert.Equal("1.10", updater.AvailableVersion);
            // The readme is resolved against the folder of the update list.
            Assert.Equal(new Uri(Path.Combine(_Folder, "readme.html")).AbsoluteUri, updater.ReadMeUrl);
            // The download target is placed directly in the temporary folder.
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(updater.Package) + Path.DirectorySeparatorChar);

            // An equal version, a newer installed version, another product and an empty UpdateUrl
            // each report no update.
            Assert.False(UpdaterFor("GalsaRex", "1.10").CheckForUpdates());
            Assert.False(UpdaterFor("GalsaRex", "2.0").CheckForUpdates());
            Assert.False(UpdaterFor("OtherProduct", "1.0").CheckForUpdates());
            Updater noSource = UpdaterFor("GalsaRex", "1.0");
            noSource.UpdateUrl = "";
            Assert.False(noSource.CheckForUpdates());
        }

        [Fact]
        public void DownloadSavesThePackageWithProgressEndingAt100()
        {
            // A package of 100000 bytes makes the download report progress in several steps
            // instead of one.
            Updater updater = UpdaterFor("GalsaRex", "1.0", 100000);
            List<ulong> progress = new List<ulong>();
            updater.UpdateProgress += e => { lock (progress) progress.Add(e.Percent); };
            Assert.True(updater.CheckForUpdates());

            updater.DownloadUpdate();

            // DownloadUpdate returns before the download has finished, so the test waits for the
            // event that reports 100.
            Assert.True(SpinWait.SpinUntil(() => { lock (progress) return progress.Contains(100); }, 5000));
            Assert.Equal(100000, new FileInfo(updater.Package).Length);
            Assert.Equal(100UL, progress[progress.Count - 1]);
            Assert.True(progress.Count > 2);
            File.Delete(updater.Package);
        }

        [Fact]
        public void DownloadStopsWhenAHandlerSetsCancel()
        {
            Updater updater = UpdaterFor("GalsaRex", "1.0", 100000);
            int raised = 0;
            // The handler cancels on the very first progress event.
            updater.UpdateProgress += e => { Interlocked.Increment(ref raised); e.Cancel = true; };
            Assert.True(updater.CheckForUpdates());

            updater.DownloadUpdate();

            // A cancelled download must leave no package file behind.
            Assert.True(SpinWait.SpinUntil(() => raised > 0 && !File.Exists(updater.Package), 5000));
            // The pause gives any further progress events time to arrive before the count is
            // checked.
            Thread.Sleep(200);
            Assert.Equal(1, raised);
        }
    }
}
