/*
 * Code-behind for a Xamarin.Forms page derived from BaseView, with its layout in compiled XAML.
 */
using lansavik.WorkshopAssistant.ViewModels.Loading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Loading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingListView : BaseView
    {
        public LoadingListView()
        {
            // Loads the XAML-declared content; it must run before any named element is used.
            InitializeComponent();
        }
    }
}
