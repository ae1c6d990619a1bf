/*
 * Copies two assemblies into a fresh temporary folder, one at the top and one in a subfolder, next
 * to a text file, then checks what GetComponentInfo reports with and without subfolders. The
 * finally block removes the whole folder even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using WDUtilities;
using Xunit;

namespace GalsaRex.Tests
{
    public class ComponentInfoTests
    {
        [Fact]
        public void ListsTheAssembliesOfTheFolderAndWithSubfoldersThoseBelowIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            try
            {
                File.Copy(typeof(ShareInfo).Assembly.Location, Path.Combine(folder, "GalsaRex.exe"));
                File.Copy(typeof(ComponentInfo).Assembly.Location, Path.Combine(folder, "sub", "WDLibraries.dll"));
                // The extension filter keeps only .dll and .exe files, so this file must appear in
                // neither result.
                File.WriteAllText(Path.Combine(folder, "readme.txt"), "not a component");

                // The names are sorted because Directory.EnumerateFiles gives no order.
                Assert.Equal(new[] { "GalsaRex.exe", "WDLibraries.dll" },
                             ComponentInfo.GetComponentInfo(folder, true).Select(info => info.InternalName).OrderBy(name => name));
                // Without subfolders only the top-level copy is left.
                var top = Assert.Single(ComponentInfo.GetComponentInfo(folder, false));
                Assert.Equal("1.0.0.0", top.FileVersion);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
