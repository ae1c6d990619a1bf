using System.Collections.Generic;
using System.IO;

namespace GalsaRex
{
    class DeviceLookupDictionary
    {
        protected static Dictionary<string, string> _DevicelLookUpDictionary;
        public static Dictionary<string, string> Devices()
        {
            // Built once on first use. Access is not synchronised, so the first call is expected
            // on the UI thread.
            if (_DevicelLookUpDictionary != null)
                return _DevicelLookUpDictionary;

            // The Dictionary is used to map a Device UPnP Info/Name to a Device Image File Name.
            _DevicelLookUpDictionary = new Dictionary<string, string>();

            // Dictionary.Add throws on a duplicate key, so every key in this table must be unique
            // or the first lookup fails.
            _DevicelLookUpDictionary.Add("MyNetN600", "MyNetN600");
            _DevicelLookUpDictionary.Add("MyNetN750", "MyNetN750");
            _DevicelLookUpDictionary.Add("MyNetN900", "MyNetN900");
            _DevicelLookUpDictionary.Add("MyNetN900C", "MyNetN900C");
            _DevicelLookUpDictionary.Add("MyNetAC1300", "MyNetAC1300");

            // Full names are exact keys, so "DALMEVIA TV Live" and "DALMEVIA TV Live Hub" are
            // separate entries and neither matches by prefix.
            _DevicelLookUpDictionary.Add("DALMEVIA TV HD Live", "WDTVLive");
            _DevicelLookUpDictionary.Add("DALMEVIA TV Live Plus", "WDTVLivePlus");
            _DevicelLookUpDictionary.Add("DALMEVIA TV Live", "WDTVLiveStreamingMediaPlayer");
            _DevicelLookUpDictionary.Add("DALMEVIA TV Live Hub", "WDTVLiveHub");
            _DevicelLookUpDictionary.Add("DALMEVIA TV Play", "WDTVPlay");
            _DevicelLookUpDictionary.Add("DALMEVIA TV", "WDTV");

            _DevicelLookUpDictionary.Add("WDH1NC", "MyBookWorldEdition");
            _DevicelLookUpDictionary.Add("WDH2NC", "MyBookWorldEdition2");

            _DevicelLookUpDictionary.Add("WDA4NC2000", "WDShareSpace");
            _DevicelLookUpDictionary.Add("DALMEVIA ShareSpace", "WDShareSpace");

            _DevicelLookUpDictionary.Add("AP1NC", "MyBookLive");
            _DevicelLookUpDictionary.Add("MyBookLive", "MyBookLive");

            _DevicelLookUpDictionary.Add("AP2NC", "MyBookLiveDuo");
            _DevicelLookUpDictionary.Add("MyBookLiveDuo", "MyBookLiveDuo");

            _DevicelLookUpDictionary.Add("BALI", "WDVenue");
            _DevicelLookUpDictionary.Add("wdvenue", "WDVenue");

            _DevicelLookUpDictionary.Add("SENTDX04", "SENTDX04");
            _DevicelLookUpDictionary.Add("Sentinel DX4000", "SENTDX04");
            _DevicelLookUpDictionary.Add("WDBLGT", "SENTDX04");

            // Several model codes share one image, so one picture covers the whole family.
            _DevicelLookUpDictionary.Add("DS4200", "SENTSX04");
            _DevicelLookUpDictionary.Add("SENTDS42", "SENTSX04");
            _DevicelLookUpDictionary.Add("DS5100", "SENTSX04");
            _DevicelLookUpDictionary.Add("SENTDS51", "SENTSX04");
            _DevicelLookUpDictionary.Add("WDBYVE", "SENTSX04");
            _DevicelLookUpDictionary.Add("DS4400", "SENTSX04");
            _DevicelLookUpDictionary.Add("SENTDS44", "SENTSX04");
            _DevicelLookUpDictionary.Add("DS6100", "SENTSX04");
            _DevicelLookUpDictionary.Add("SENTDS61", "SENTSX04");
            _DevicelLookUpDictionary.Add("WDBWVL", "SENTSX04");

            _DevicelLookUpDictionary.Add("MyCloud", "MyCloud");
            _DevicelLookUpDictionary.Add("sq", "MyCloud");
            _DevicelLookUpDictionary.Add("MyCloudWiFi", "MyCloudWiFi");
            _DevicelLookUpDictionary.Add("sqwifi", "MyCloudWiFi");

            _DevicelLookUpDictionary.Add("LT4A", "MyCloudEX4");
            _DevicelLookUpDictionary.Add("WDMyCloudEX4", "MyCloudEX4");
            _DevicelLookUpDictionary.Add("WDBWWD0000NBK", "MyCloudEX4");
            _DevicelLookUpDictionary.Add("WDBWWD0080KBK", "MyCloudEX4");
            _DevicelLookUpDictionary.Add("WDBWWD0120KBK", "MyCloudEX4");
            _DevicelLookUpDictionary.Add("WDBWWD0160KBK", "MyCloudEX4");

            _DevicelLookUpDictionary.Add("KC2A", "MyCloudEX2");
            _DevicelLookUpDictionary.Add("WDMyCloudEX2", "MyCloudEX2");

            _DevicelLookUpDictionary.Add("BZVM", "MyCloudMirror");
            _DevicelLookUpDictionary.Add("WDMyCloudMirror", "MyCloudMirror");

            _DevicelLookUpDictionary.Add("AV1W", "MyPassportWireless");
            _DevicelLookUpDictionary.Add("WDBLJT", "MyPassportWireless");
            _DevicelLookUpDictionary.Add("WDBK8Z", "MyPassportWireless");
            _DevicelLookUpDictionary.Add("WDBDAF", "MyPassportWireless");
            _DevicelLookUpDictionary.Add("IN-0030", "MyPassportWireless");
            _DevicelLookUpDictionary.Add("My Passport Wireless", "MyPassportWireless");

            return _DevicelLookUpDictionary;
        }
    }
}
