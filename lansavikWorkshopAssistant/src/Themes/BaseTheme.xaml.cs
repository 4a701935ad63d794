/*
 * Resource dictionary whose XAML is compiled at build time and loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Themes
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class BaseTheme : ResourceDictionary
    {
        public BaseTheme()
        {
            // Fills this dictionary with the resources declared in its XAML markup.
            InitializeComponent();
        }
    }
}
