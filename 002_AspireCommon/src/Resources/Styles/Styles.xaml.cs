#if NETSTANDARD || IOS || ANDROID || MACCATALYST
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
#endif

#if !NETSTANDARD && !IOS && !ANDROID && !MACCATALYST
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
#endif
namespace Aspire.Resources.Styles
{
    [XamlFilePath("Resources/Styles/Styles.xaml")]
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            this.InitializeComponent();
        }
    }
}
