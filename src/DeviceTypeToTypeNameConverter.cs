/*
 * Maps a UPnP device to a localized category label for data binding. Each call reads five
 * pipe-separated lists of device types from application settings and lowercases them. It then
 * looks up the device's lowercased type in a fixed order and returns the locale string for the
 * first list that contains it. Conversion back is not supported.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Configuration;

namespace GalsaRex
{
    [ValueConversion(typeof(WDUPnP.Device), typeof(Uri))]
    public class DeviceTypeToTypeNameConverter : IValueConverter
    {
        //
        // Summary:
        //     Converts a value.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // In the designer the default value of the design-mode property is true, so the
            // converter returns null there without reading configuration or the locale manager.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                return null;

            if (value != null)
            {
                var text = string.Empty;
                var device = value as WDUPnP.Device;
                var setting = ConfigurationManager.AppSettings["MediaRenderer"];
                // A missing or whitespace setting gives an empty list that matches nothing.
                // Otherwise "TypeA||TypeB" becomes {"typea","typeb"}, because RemoveEmptyEntries
                // drops the empty piece. Contains compares whole entries, not substrings.
                var mediaRenderer = string.IsNullOrWhiteSpace(setting) ? new string[] { } : setting.ToLower().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                
                setting = ConfigurationManager.AppSettings["MediaServer"];
                var mediaServer = string.IsNullOrWhiteSpace(setting) ? new string[] { } : setting.ToLower().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                setting = ConfigurationManager.AppSettings["MediaPlayer"];
                var mediaPlayer = string.IsNullOrWhiteSpace(setting) ? new string[] { } : setting.ToLower().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                setting = ConfigurationManager.AppSettings["NetworkAttachedStorage"];
                var NAS = string.IsNullOrWhiteSpace(setting) ? new string[] { } : setting.ToLower().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                setting = ConfigurationManager.AppSettings["InternetGateway"];
                var IG = string.IsNullOrWhiteSpace(setting) ? new string[] { } : setting.ToLower().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                // The checks run in this order and stop at the first hit, so a type listed under
                // both MediaRenderer and MediaServer is labelled a media renderer.
                if (mediaRenderer.Contains(device.Type.ToLower()))
                    text = WDLocale.LocaleMgr.Instance.LookupString("MEDIARENDERER_TEXT_inf");
                else if (mediaServer.Contains(device.Type.ToLower()))
                    text = WDLocale.LocaleMgr.Instance.LookupString("MEDIASERVER_TEXT_inf");
                else if (mediaPlayer.Contains(device.Type.ToLower()))
                    text = WDLocale.LocaleMgr.Instance.LookupString("MEDIAPLAYER_TEXT_inf");
                else if (NAS.Contains(device.Type.ToLower()))
                    text = WDLocale.LocaleMgr.Instance.LookupString("NAS_TEXT_inf");
                else if (IG.Contains(device.Type.ToLower()))
                    text = WDLocale.LocaleMgr.Instance.LookupString("IG_TEXT_inf");

                // A device whose type is in none of the lists gets an empty string, whereas a null
                // value gets null.
                return text;
            }
            return null;
        }

        //
        // Summary:
        //     Converts a value.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
