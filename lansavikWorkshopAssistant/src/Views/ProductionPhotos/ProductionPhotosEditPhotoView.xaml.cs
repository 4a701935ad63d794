/*
 * Code-behind for a compiled Xamarin.Forms page whose constructor only loads its XAML-declared
 * layout.
 */
using lansavik.WorkshopAssistant.ViewModels.ProductionPhotos;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.ProductionPhotos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductionPhotosEditPhotoView : BaseView
    {        
        public ProductionPhotosEditPhotoView()
        {
            // Builds the controls declared in the paired XAML; without this call the page shows
            // nothing.
            InitializeComponent();            
        }
    }
}
