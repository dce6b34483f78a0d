/*
 * Code-behind for a MAUI resource dictionary whose entries are declared in paired XAML.
 */
namespace Aspire.Resources.Styles {
    public partial class Colors: global::Microsoft.Maui.Controls.ResourceDictionary {
        public Colors() {
            // Loads the XAML-declared entries into this dictionary.
            InitializeComponent();
        }
    }
}
