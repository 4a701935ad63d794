/*
 * Code-behind for a Xamarin.Forms page based on BaseView, holding no logic beyond loading its
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.ViewModels.ProductionPhotos;

namespace lansavik.WorkshopAssistant.Views.ProductionPhotos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductionPhotosItemSearchView : BaseView
    {
        public ProductionPhotosItemSearchView()
        {
            // Builds the controls declared in the paired XAML, so the page stays empty without
            // this call.
            InitializeComponent();
        }
    }
}
