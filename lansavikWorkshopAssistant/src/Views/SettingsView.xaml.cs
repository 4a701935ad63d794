/*
 * Code-behind for a BaseView-derived XAML view whose markup is compiled at build time.
 */
using lansavik.WorkshopAssistant.ViewModels;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : BaseView
    {
        public SettingsView()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
