/*
 * Code-behind for a XAML-compiled view derived from BaseView; it only builds the markup's
 * controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lansavik.WorkshopAssistant.ViewModels.Loading;

namespace lansavik.WorkshopAssistant.Views.Loading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingEditItemsView : BaseView
    {
        public LoadingEditItemsView()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
