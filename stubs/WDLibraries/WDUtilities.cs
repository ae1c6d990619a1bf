// Replacement for the maker's WDUtilities library, which is not available: only the members that
// GalsaRex calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace WDUtilities
{
    /// <summary>
    /// An ObservableCollection whose callers keep it in the order of Comparer&lt;T&gt;.Default.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// The index of an item that compares equal to item, or, when there is none, the bitwise
        /// complement of the index of the first item that is greater (Count when there is none).
        /// </summary>
        public int BinarySearch(T item)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            int low = 0;
            int high = Count - 1;
            while (low <= high)
            {
                int middle = low + (high - low) / 2;
                int order = comparer.Compare(this[middle], item);
                if (order == 0)
                    return middle;
                if (order < 0)
                    low = middle + 1;
                else
                    high = middle - 1;
            }
            return ~low;
        }

        /// <summary>
        /// Inserts item at its place in the order; an item equal to one already present goes
        /// beside it.
        /// </summary>
        public void InsertSorted(T item)
        {
            int index = BinarySearch(item);
            Insert(index < 0 ? ~index : index, item);
        }
    }

    public static class ComponentInfo
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiEnumRelatedProducts(string upgradeCode, int reserved, int index, StringBuilder productCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductInfo(string productCode, string property, StringBuilder value, ref int length);

        /// <summary>
        /// The version information of each .dll and .exe in folder, and with includeSubfolders in
        /// the folders below it too.
        /// </summary>
        public static List<FileVersionInfo> GetComponentInfo(string folder, bool includeSubfolders)
        {
            List<FileVersionInfo> components = new List<FileVersionInfo>();
            foreach (string file in Directory.EnumerateFiles(folder, "*", includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension == ".dll" || extension == ".exe")
                    components.Add(FileVersionInfo.GetVersionInfo(file));
            }
            return components;
        }

        /// <summary>
        /// The version that Windows Installer records for the installed product of upgradeCode,
        /// else the version of assembly.
        /// </summary>
        public static string GetProductVersion(string upgradeCode, Assembly assembly)
        {
            try
            {
                StringBuilder productCode = new StringBuilder(39);
                if (MsiEnumRelatedProducts(upgradeCode, 0, 0, productCode) == 0)
                {
                    StringBuilder version = new StringBuilder(64);
                    int length = version.Capacity;
                    if (MsiGetProductInfo(productCode.ToString(), "VersionString", version, ref length) == 0)
                        return version.ToString();
                }
            }
            catch
            {
                // No Windows Installer on this system.
            }
            return assembly.GetName().Version.ToString();
        }
    }

    public static class WindowHelper
    {
        public enum ShowCommands
        {
            SW_SHOWNORMAL = 1
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string operation, string file, string parameters, string directory, ShowCommands showCommand);
    }
}
