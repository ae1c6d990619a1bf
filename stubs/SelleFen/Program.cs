// Stands in for the maker's unpacking tool, which is not available: SelleFen.exe "<zip>" "<folder>"
// extracts the zip into the folder, replacing files of the same name, and exits 0; it exits 1 when
// it fails.
using System;
using System.IO;
using System.IO.Compression;

namespace SelleFen
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(args[0]))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string path = Path.GetFullPath(Path.Combine(args[1], entry.FullName));
                        if (entry.Name.Length == 0)
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
