/*
 * Builds a static table once, on first request, that maps device model numbers and model names to
 * the base image names the image converter extends with a category suffix.
 */
using System.Collections.Generic;
using System.IO;

namespace GalsaRex
{
    class DeviceLookupDictionary
    {
        /// <summary>
        /// Stays null until the first Devices() call fills it. Later calls return the same
        /// instance, so any change a caller makes persists.
        /// </summary>
        protected static Dictionary<string, string> _DeviceLookUpDictionary;
        /// <summary>
        /// The default ordinal comparer is used, so keys are case-sensitive and sq matches only
        /// lowercase sq.
        /// </summary>
        public static Dictionary<string, string> Devices()
        {
            if (_DeviceLookUpDictionary != null)
                return _DeviceLookUpDictionary;

            // The Dictionary is used to map a Device UPnP Info/Name to a Device Image File Name.
            _DeviceLookUpDictionary = new Dictionary<string, string>();

            // Add throws ArgumentException on a duplicate key, so each key below must appear only
            // once, though several keys may share one value.
            _DeviceLookUpDictionary.Add("MyNetN600", "MyNetN600");
            _DeviceLookUpDictionary.Add("MyNetN750", "MyNetN750");
            _DeviceLookUpDictionary.Add("MyNetN900", "MyNetN900");
            _DeviceLookUpDictionary.Add("MyNetN900C", "MyNetN900C");
            _DeviceLookUpDictionary.Add("MyNetAC1300", "MyNetAC1300");

            // Full names are exact keys, so "DALMEVIA TV Live" and "DALMEVIA TV Live Hub" are
            // separate entries and neither matches by prefix.
            _DeviceLookUpDictionary.Add("DALMEVIA TV HD Live", "WDTVLive");
            _DeviceLookUpDictionary.Add("DALMEVIA TV Live Plus", "WDTVLivePlus");
            _DeviceLookUpDictionary.Add("DALMEVIA TV Live", "WDTVLiveStreamingMediaPlayer");
            _DeviceLookUpDictionary.Add("DALMEVIA TV Live Hub", "WDTVLiveHub");
            _DeviceLookUpDictionary.Add("DALMEVIA TV Play", "WDTVPlay");
            _DeviceLookUpDictionary.Add("DALMEVIA TV", "WDTV");

            _DeviceLookUpDictionary.Add("WDH1NC", "MyBookWorldEdition");
            _DeviceLookUpDictionary.Add("WDH2NC", "MyBookWorldEdition2");

            _DeviceLookUpDictionary.Add("WDA4NC2000", "WDShareSpace");
            _DeviceLookUpDictionary.Add("DALMEVIA ShareSpace", "WDShareSpace");

            // The converter tries a device's ModelNumber first and its ModelName second, so a pair
            // like these two entries lets either field find the same image.
            _DeviceLookUpDictionary.Add("AP1NC", "MyBookLive");
            _DeviceLookUpDictionary.Add("MyBookLive", "MyBookLive");

            _DeviceLookUpDictionary.Add("AP2NC", "MyBookLiveDuo");
            _DeviceLookUpDictionary.Add("MyBookLiveDuo", "MyBookLiveDuo");

            _DeviceLookUpDictionary.Add("BALI", "WDVenue");
            _DeviceLookUpDictionary.Add("wdvenue", "WDVenue");

            _DeviceLookUpDictionary.Add("SENTDX04", "SENTDX04");
            _DeviceLookUpDictionary.Add("Sentinel DX4000", "SENTDX04");
            _DeviceLookUpDictionary.Add("WDBLGT", "SENTDX04");

            // All ten keys from here down map to one base name, so every listed variant shows the
            // same image.
            _DeviceLookUpDictionary.Add("DS4200", "SENTSX04");
            _DeviceLookUpDictionary.Add("SENTDS42", "SENTSX04");
            _DeviceLookUpDictionary.Add("DS5100", "SENTSX04");
            _DeviceLookUpDictionary.Add("SENTDS51", "SENTSX04");
            _DeviceLookUpDictionary.Add("WDBYVE", "SENTSX04");
            _DeviceLookUpDictionary.Add("DS4400", "SENTSX04");
            _DeviceLookUpDictionary.Add("SENTDS44", "SENTSX04");
            _DeviceLookUpDictionary.Add("DS6100", "SENTSX04");
            _DeviceLookUpDictionary.Add("SENTDS61", "SENTSX04");
            _DeviceLookUpDictionary.Add("WDBWVL", "SENTSX04");

            // sq and sqwifi are separate exact keys, and sqwifi never falls back to the shorter
            // entry.
            _DeviceLookUpDictionary.Add("MyCloud", "MyCloud");
            _DeviceLookUpDictionary.Add("sq", "MyCloud");
            _DeviceLookUpDictionary.Add("MyCloudWiFi", "MyCloudWiFi");
            _DeviceLookUpDictionary.Add("sqwifi", "MyCloudWiFi");

            _DeviceLookUpDictionary.Add("LT4A", "MyCloudEX4");
            _DeviceLookUpDictionary.Add("WDMyCloudEX4", "MyCloudEX4");
            // These four model-number keys differ only in their digits, and each is listed
            // separately because matching is exact.
            _DeviceLookUpDictionary.Add("WDBWWD0000NBK", "MyCloudEX4");
            _DeviceLookUpDictionary.Add("WDBWWD0080KBK", "MyCloudEX4");
            _DeviceLookUpDictionary.Add("WDBWWD0120KBK", "MyCloudEX4");
            _DeviceLookUpDictionary.Add("WDBWWD0160KBK", "MyCloudEX4");

            _DeviceLookUpDictionary.Add("KC2A", "MyCloudEX2");
            _DeviceLookUpDictionary.Add("WDMyCloudEX2", "MyCloudEX2");

            _DeviceLookUpDictionary.Add("BZVM", "MyCloudMirror");
            _DeviceLookUpDictionary.Add("WDMyCloudMirror", "MyCloudMirror");

            // Six keys, from short codes to a full name containing spaces, share this one value.
            _DeviceLookUpDictionary.Add("AV1W", "MyPassportWireless");
            _DeviceLookUpDictionary.Add("WDBLJT", "MyPassportWireless");
            _DeviceLookUpDictionary.Add("WDBK8Z", "MyPassportWireless");
            _DeviceLookUpDictionary.Add("WDBDAF", "MyPassportWireless");
            _DeviceLookUpDictionary.Add("IN-0030", "MyPassportWireless");
            _DeviceLookUpDictionary.Add("My Passport Wireless", "MyPassportWireless");

            // Only the first caller fills the table; every later call returns it from the null
            // check above without adding the entries again.
            return _DeviceLookUpDictionary;
        }
    }
}
