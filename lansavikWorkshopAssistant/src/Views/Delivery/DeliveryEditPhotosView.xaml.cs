/*
 * Code-behind for a XAML-defined Xamarin.Forms page that adds no behaviour of its own to BaseView.
 */
using lansavik.WorkshopAssistant.ViewModels.Delivery;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryEditPhotosView : BaseView
    {
        public DeliveryEditPhotosView()
        {
            // Builds the controls declared in XAML; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
