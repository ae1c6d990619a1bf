using System.Windows.Controls;

namespace GalsaRex
{
    /// <summary>
    /// Interaction logic for FilterPage.xaml
    /// </summary>
    public partial class FilterPage : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class adds no behavior of its own.
        /// </summary>
        public FilterPage()
        {
            this.InitializeComponent();
        }
    }
}
