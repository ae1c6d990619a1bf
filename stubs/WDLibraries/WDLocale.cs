// Replacement for the maker's WDLocale library, which is not available: only the members that
// GalsaRex calls. It reads a TMX string table.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace WDLocale
{
    public class LocaleMgr
    {
        private const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x200;
        private const int FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId, StringBuilder buffer, int size, IntPtr arguments);

        private readonly string _SetName;
        private readonly CultureInfo _Culture;
        private readonly string _SourceLanguage;
        // key → language of the entry (lower case) → text
        private readonly Dictionary<string, Dictionary<string, string>> _Table = new Dictionary<string, Dictionary<string, string>>();

        public static LocaleMgr Instance { get; private set; }

        /// <summary>
        /// Loads the TMX table in tmxText as the set setName, for the current UI culture, and
        /// makes it the Instance.
        /// </summary>
        public static void CreateInstance(string tmxText, string setName)
        {
            Instance = new LocaleMgr(tmxText, setName);
        }

        private LocaleMgr(string tmxText, string setName)
        {
            _SetName = setName;
            _Culture = CultureInfo.CurrentUICulture;
            XElement tmx = XElement.Parse(tmxText);
            _SourceLanguage = ((string)tmx.Element("header").Attribute("srclang") ?? "").ToLowerInvariant();
            foreach (XElement unit in tmx.Element("body").Elements("tu"))
            {
                Dictionary<string, string> texts = new Dictionary<string, string>();
                foreach (XElement variant in unit.Elements("tuv"))
                {
                    texts[((string)variant.Attribute(XNamespace.Xml + "lang")).ToLowerInvariant()] = (string)variant.Element("seg");
                }
                _Table[(string)unit.Attribute("tuid")] = texts;
            }
        }

        public string CultureName
        {
            get { return _Culture.Name; }
        }

        public string ThreeLetterCode
        {
            get { return _Culture.ThreeLetterWindowsLanguageName; }
        }

        public FontFamily Font
        {
            get { return SystemFonts.MessageFontFamily; }
        }

        public string LookupString(string key)
        {
            return LookupString(key, _SetName);
        }

        /// <summary>
        /// The text of key in the UI culture, else in its language, else in the table's source
        /// language; key itself where the set or the key is missing.
        /// </summary>
        public string LookupString(string key, string setName)
        {
            Dictionary<string, string> texts;
            if (setName != _SetName || !_Table.TryGetValue(key, out texts))
                return key;

            string text;
            if (texts.TryGetValue(_Culture.Name.ToLowerInvariant(), out text))
                return text;
            string language = _Culture.TwoLetterISOLanguageName.ToLowerInvariant();
            foreach (KeyValuePair<string, string> entry in texts)
            {
                if (entry.Key.Split('-')[0] == language)
                    return entry.Value;
            }
            if (texts.TryGetValue(_SourceLanguage, out text))
                return text;
            return key;
        }

        /// <summary>
        /// The system's text for the Windows error code, in the language of cultureName where the
        /// system has it.
        /// </summary>
        public static string GetErrorMessage(int code, string cultureName)
        {
            try
            {
                StringBuilder text = new StringBuilder(1024);
                if (FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS, IntPtr.Zero, code, CultureInfo.GetCultureInfo(cultureName).LCID, text, text.Capacity, IntPtr.Zero) > 0)
                    return text.ToString().Trim();
            }
            catch
            {
                // Not Windows, or no such culture.
            }
            return new Win32Exception(code).Message;
        }
    }
}
