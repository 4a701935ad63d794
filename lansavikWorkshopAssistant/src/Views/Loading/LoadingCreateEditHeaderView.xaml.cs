/*
 * Code-behind for a XAML view compiled ahead of time; its constructor only loads the markup.
 */
namespace lansavik.WorkshopAssistant.Views.Loading
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using lansavik.WorkshopAssistant.ViewModels.Loading;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingCreateEditHeaderView : BaseView
    {
        public LoadingCreateEditHeaderView()
        {
            // Builds the controls declared in the paired XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
