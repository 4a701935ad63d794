/*
 * Code-behind whose constructor only loads the view's XAML, which is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryDeliverPhotosView : BaseView
    {
        public DeliveryDeliverPhotosView()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
