/*
 * Writes a desktop Internet-shortcut (.url) file whose icon is a copy of a bundled icon placed in
 * the shared application-data folder. MakeDesktopShortcut first calls CreateIconFile to get the
 * icon's destination path, then writes that path into the shortcut text. Both methods catch every
 * exception and log it to the console instead of throwing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Xml.Serialization;

namespace GalsaRex
{
    // See: http://msdn.microsoft.com/en-us/library/windows/desktop/cc144148.aspx
    internal class Shortcuts
    {
        #region [- MakeDesktopShortcut -]
        /// <summary>
        /// Returns true only when the icon step and the file write both finish without throwing;
        /// any exception is logged and false is returned. The shortcut's URL line is the given
        /// path, so it may be a web address or a local target.
        /// </summary>
        public static bool MakeDesktopShortcut(string name, string uniqueAppendage, string path, string iconFileName, int iconIndex)
        {
            bool results = false;
            try
            {
                // Copy icon file to common data so it can be accessed by the shortcut.
                string iconFilePath = CreateIconFile(iconFileName);

                // Write the shortcut file.
                string[] lines =
                {
                    "[InternetShortcut]",
                    "URL=" + path,
                    "IconFile=" + iconFilePath,
                    "IDList=",
                    "HotKey=0",
                    "IconIndex=" + iconIndex.ToString()
                };

                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string ext = ".url";
                string fileName = name + ext;
                string filePath = System.IO.Path.Combine(folderPath, fileName);
                // One retry only: if "Foo.url" exists, the name becomes "Foo" + uniqueAppendage +
                // ".url", and WriteAllLines replaces that second file if it is already present.
                if (File.Exists(filePath))
                {
                    fileName = name + uniqueAppendage + ext;
                    filePath = System.IO.Path.Combine(folderPath, fileName);
                }
                File.WriteAllLines(filePath, lines);

                results = true;
                Console.WriteLine("Shortcuts::MakeDesktopShortcut: Create shortcut: " + folderPath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Shortcuts::MakeDesktopShortcut: Failed to create shortcut", e);
            }
            return results;
        }
        #endregion

        #region [- CreateIconFile -]
        /// <summary>
        /// Builds the destination under CommonApplicationData, then the App.Company and App.Product
        /// subfolders, and copies the icon from the application's Icons folder.
        /// </summary>
        private static string CreateIconFile(string iconFileName)
        {
            Console.WriteLine("CreateIconFile:");
            string results = String.Empty;

            try
            {
                // Source of Icon File
                string iconSource = System.IO.Path.Combine(App.AppFolderPath, "Icons");
                iconSource = System.IO.Path.Combine(iconSource, iconFileName);

                // Destination of Icon file.
                results = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                results = System.IO.Path.Combine(results, App.Company);
                results = System.IO.Path.Combine(results, App.Product);
                // CreateDirectory does nothing when the folder already exists, so repeated calls
                // are harmless.
                System.IO.Directory.CreateDirectory(results);
                results = System.IO.Path.Combine(results, iconFileName);

                // Copy the icon, directory has been created above.
                if (!System.IO.File.Exists(results))
                {
                    // An icon already at the destination is kept as is and never replaced.
                    System.IO.File.Copy(iconSource, results);
                    Console.WriteLine("Shortcuts::CreateIconFile: Copied icon file: " + results);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Shortcuts::CreateIconFile: Failed to copy icon file: " + results, e);
            }

            // The path is returned whether or not a copy happened, so on a later failure the
            // caller still receives the destination path built so far.
            return results;
        }
        #endregion
    }
}
