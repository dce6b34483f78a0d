/*
 * Code-behind for a MAUI resource dictionary whose entries are declared in the paired Styles.xaml.
 */
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;

namespace Aspire.Resources.Styles
{
    [XamlFilePath("Resources/Styles/Styles.xaml")]
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            // Populates this dictionary from the XAML markup.
            this.InitializeComponent();
        }
    }
}
