/*
 * Turns a UPnP device into a tooltip panel with a bold localized heading, a horizontal rule and a
 * two-column grid of localized labels and device values. Rows flagged as verbose bind their
 * visibility to the main window's VerboseDeviceInfo_Visibility property, so they show or hide with
 * it after the tooltip is built. If filling the grid fails, the error is swallowed and the panel
 * built so far is returned.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using WDLocale;

namespace GalsaRex
{
    [ValueConversion(typeof(WDUPnP.Device), typeof(StackPanel))]
    public class DeviceToToolTipConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Reads the row count before adding a RowDefinition, so row is the new row's index: 0 on
        /// the first call, 1 on the second.
        /// </summary>
        protected void AddGridRow(SolidColorBrush Foreground, Grid grid, string col1, string[] col2, bool addVerboseBinding = false)
        {
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition());
            TextBlock label = new TextBlock();
            label.Foreground = Foreground;
            label.Margin = new Thickness(5, 2, 5, 2);
            label.Text = col1;
            if (addVerboseBinding)
            {
                Binding label_Binding = new Binding();
                label_Binding.Mode = BindingMode.OneWay;
                label_Binding.Source = Application.Current.MainWindow as MainWindow;
                label_Binding.Path = new PropertyPath("VerboseDeviceInfo_Visibility");
                // The one-way binding makes the label follow the window property after creation,
                // and the main window is fixed as its source at the moment the row is built.
                label.SetBinding(TextBlock.VisibilityProperty, label_Binding);
            }
            grid.Children.Add(label);
            Grid.SetColumn(label, 0);
            Grid.SetRow(label, row);

            // Only the first value decides whether a value column is created, so a blank col2[0]
            // leaves the row with its label alone even if later entries hold text.
            if (!string.IsNullOrWhiteSpace(col2[0]))
            {
                StackPanel stackPanel = new StackPanel();
                stackPanel.Margin = new Thickness(5, 2, 5, 2);
                foreach (string value in col2)
                {
                    // Blank entries after the first are skipped one by one.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        TextBlock textBlock = new TextBlock();
                        textBlock.Foreground = Foreground;
                        textBlock.Text = value;
                        // Long values such as URLs wrap at 336 device-independent units instead of
                        // widening the tooltip.
                        textBlock.MaxWidth = 336;
                        textBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                        stackPanel.Children.Add(textBlock);
                    }
                }
                if (addVerboseBinding)
                {
                    Binding stackPanel_Binding = new Binding();
                    stackPanel_Binding.Mode = BindingMode.OneWay;
                    stackPanel_Binding.Source = Application.Current.MainWindow as MainWindow;
                    stackPanel_Binding.Path = new PropertyPath("VerboseDeviceInfo_Visibility");
                    // The value stack gets the same visibility binding as its label, so both
                    // halves of a verbose row appear together.
                    stackPanel.SetBinding(StackPanel.VisibilityProperty, stackPanel_Binding);
                }
                grid.Children.Add(stackPanel);
                Grid.SetColumn(stackPanel, 1);
                Grid.SetRow(stackPanel, row);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The metadata default of IsInDesignMode is true inside a designer, so no tooltip is
            // built at design time.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                return null;
            }

            if (value != null)
            {
                // A value that is not a Device leaves device null. The first row then throws
                // inside the try, and the panel comes back with its heading, its rule and an empty
                // grid.
                WDUPnP.Device device = value as WDUPnP.Device;

                StackPanel toolTipPanel = new StackPanel();
                // One opaque gray brush (134, 134, 134) colours all the text and both rules.
                SolidColorBrush Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 134, 134, 134));

                try
                {
                    TextBlock deviceInfo = new TextBlock();
                    deviceInfo.Foreground = Foreground;
                    deviceInfo.FontWeight = FontWeights.Bold;
                    deviceInfo.Text = LocaleMgr.Instance.LookupString("DEVICE_DETAILS_lbl");
                    deviceInfo.HorizontalAlignment = HorizontalAlignment.Center;
                    toolTipPanel.Children.Add(deviceInfo);
                    Rectangle hr = new Rectangle();
                    hr.Fill = Foreground;
                    hr.Height = 2;
                    hr.Margin = new Thickness(0, 2, 0, 2);
                    toolTipPanel.Children.Add(hr);
                    Grid grid = new Grid();
                    ColumnDefinition col1 = new ColumnDefinition();
                    col1.Width = GridLength.Auto;
                    grid.ColumnDefinitions.Add(col1);
                    // Column 0 sizes to the widest label, and column 1 takes the remaining width.
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    toolTipPanel.Children.Add(grid);

                    // These five calls fill rows 0 to 4; the description, model number and web
                    // page rows are the verbose ones.
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("DESCRIPTION_lbl"), new string[] { device.ModelDescription }, true);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("MANUFACTURE_lbl"), new string[] { device.Manufacturer }, false);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("MODELNAME_lbl"), new string[] { device.ModelName }, false);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("MODELNUMBER_lbl"), new string[] { device.ModelNumber }, true);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("DEVICEWEBPAGE_lbl"), new string[] { device.PresentationURL }, true);
                    // The rule takes row 5 and spans both columns, separating the rows above from
                    // the identifier rows 6 to 10 below.
                    int row = grid.RowDefinitions.Count;
                    Rectangle hr2 = new Rectangle();
                    hr2.Fill = Foreground;
                    hr2.Height = 2;
                    hr2.Margin = new Thickness(0, 2, 0, 2);
                    grid.RowDefinitions.Add(new RowDefinition());
                    grid.Children.Add(hr2);
                    Grid.SetColumn(hr2, 0);
                    Grid.SetRow(hr2, row);
                    Grid.SetColumnSpan(hr2, 2);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("SERIALNUMBER_lbl"), new string[] { device.SerialNumber }, false);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("UUID_lbl"), new string[] { device.UDN }, true);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("DEVICETYPE_lbl"), new string[] { device.Type }, true);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("DOCUMENTURL_lbl"), new string[] { device.DocumentURL }, true);
                    AddGridRow(Foreground, grid, LocaleMgr.Instance.LookupString("IP_lbl"), new string[] { device.IP }, false);
                }
                catch { }
                // The panel is returned even after an exception, so a partial tooltip shows rather
                // than none.
                return toolTipPanel;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
