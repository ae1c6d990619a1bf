/*
 * Picks the drive-letter template by where the item is shown: a presenter templated by the
 * ComboBox itself gets "DriveLetterItem", and any other presenter, such as a dropdown entry, gets
 * "DriveLetterComboBoxItem".
 */
using System.Windows.Controls;
using System.Windows;

namespace GalsaRex
{
    class ComboBoxDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ContentPresenter presenter = (ContentPresenter)container;
            if (presenter.TemplatedParent is ComboBox)
                return (DataTemplate)presenter.FindResource("DriveLetterItem");
            
            return (DataTemplate)presenter.FindResource("DriveLetterComboBoxItem");
        }
    }
}
