/*
 * Picks a pack URI for a device image from three facts. They are whether the manufacturer string
 * contains the vendor name tested below, whether the model number or model name is a key in
 * DeviceLookupDictionary, and which configured category list holds the device type. The category
 * lists come from app settings read on every conversion. A null value gives null, and an error is
 * written to the console and also gives null.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace GalsaRex
{
    [ValueConversion(typeof(WDUPnP.Device), typeof(System.Uri))]
    public class DeviceTypeToImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            WDUPnP.Device device = value as WDUPnP.Device;
            try
            {
                // Inside a designer the converter returns null before touching settings or the
                // device.
                if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                {
                    return null;
                }

                if (value != null)
                {
                    string buf = ConfigurationManager.AppSettings["MediaRenderer"];
                    // Each setting is lowercased and then split on '|', so "A|b||C" becomes a, b
                    // and c. A missing or blank setting gives an empty list that matches nothing.
                    string[] mediaRenderer = string.IsNullOrWhiteSpace(buf) ? new string[] { } : buf.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                    buf = ConfigurationManager.AppSettings["MediaServer"];
                    string[] mediaServer = string.IsNullOrWhiteSpace(buf) ? new string[]{} : buf.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                    buf = ConfigurationManager.AppSettings["MediaPlayer"];
                    string[] mediaPlayer = string.IsNullOrWhiteSpace(buf) ? new string[] { } : buf.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                    buf = ConfigurationManager.AppSettings["NetworkAttachedStorage"];
                    string[] NAS = string.IsNullOrWhiteSpace(buf) ? new string[] { } : buf.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                    buf = ConfigurationManager.AppSettings["InternetGateway"];
                    string[] IG = string.IsNullOrWhiteSpace(buf) ? new string[] { } : buf.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                    string key = string.Empty;
                    // String.Contains is case-sensitive, so only manufacturer text in this exact
                    // casing takes the lookup branch; a null Manufacturer throws into the catch.
                    if (device.Manufacturer.Contains("ObsaVio Corporation"))
                    {
                        // ModelNumber is tried first and ModelName only if it misses. On a hit,
                        // key holds the base name, so base X becomes X_NAS.png when the device
                        // type is in the NetworkAttachedStorage list. A null model number makes
                        // TryGetValue throw.
                        if (DeviceLookupDictionary.Devices().TryGetValue(device.ModelNumber, out key) || DeviceLookupDictionary.Devices().TryGetValue(device.ModelName, out key))
                        {
                            // The lists are checked in the order MediaRenderer, MediaServer,
                            // MediaPlayer, NetworkAttachedStorage, InternetGateway, and the first
                            // that holds the whole lowercased type wins. A mapped model whose type
                            // is in no list loses its base name and gets Unknown_WDDevice.png.
                            if (mediaRenderer.Contains(device.Type.ToLower()))
                                key += "_MR.png";
                            else if (mediaServer.Contains(device.Type.ToLower()))
                                key += "_MS.png";
                            else if (mediaPlayer.Contains(device.Type.ToLower()))
                                key += "_MP.png";
                            else if (NAS.Contains(device.Type.ToLower()))
                                key += "_NAS.png";
                            else if (IG.Contains(device.Type.ToLower()))
                                key += "_IG.png";
                            else
                                key = "Unknown_WDDevice.png";
                        }
                        else
                        {
                            // A model that is not in the table still gets a category image, using
                            // the Unknown_WDDevice prefix.
                            if (mediaRenderer.Contains(device.Type.ToLower()))
                                key = "Unknown_WDDevice_MR.png";
                            else if (mediaServer.Contains(device.Type.ToLower()))
                                key = "Unknown_WDDevice_MS.png";
                            else if (mediaPlayer.Contains(device.Type.ToLower()))
                                key = "Unknown_WDDevice_MP.png";
                            else if (NAS.Contains(device.Type.ToLower()))
                                key = "Unknown_WDDevice_NAS.png";
                            else if (IG.Contains(device.Type.ToLower()))
                                key = "Unknown_WDDevice_IG.png";
                            else
                                key = "Unknown_WDDevice.png";
                        }
                    }
                    else
                    {
                        // Devices whose manufacturer text does not contain that vendor name get
                        // the NonWDDevice images, chosen in the same category order.
                        if (mediaRenderer.Contains(device.Type.ToLower()))
                            key = "NonWDDevice_MR.png";
                        else if (mediaServer.Contains(device.Type.ToLower()))
                            key = "NonWDDevice_MS.png";
                        else if (mediaPlayer.Contains(device.Type.ToLower()))
                            key = "NonWDDevice_MP.png";
                        else if (NAS.Contains(device.Type.ToLower()))
                            key = "NonWDDevice_NAS.png";
                        else if (IG.Contains(device.Type.ToLower()))
                            key = "NonWDDevice_IG.png";
                        else
                            key = "NonWDDevice.png";
                    }

                    // Appends the image name to the Resources folder of the GalsaRex assembly; for
                    // example, another maker's device whose type is in MediaServer gives
                    // Resources/NonWDDevice_MS.png.
                    Uri uri = new Uri("pack://application:,,,/GalsaRex;component/Resources/" + key);
                    return uri;
                }
            }
            catch (Exception exception)
            {
                // The names are arguments, not part of the format, and device is null for a value
                // that is not a device.
                Console.WriteLine("DeviceTypeToImageConverter.Convert: Failed to find matching image resource for {0} {1} {2}: {3}", device?.Manufacturer, device?.ModelNumber, device?.ModelName, exception);
            }

            // Reached for a null value or after any exception, so the bound image shows nothing.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
