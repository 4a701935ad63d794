/*
 * Code-behind for a compiled-XAML view that derives from BaseView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lansavik.WorkshopAssistant.Controls.Delivery;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryEditItemsView : BaseView
    {
        public DeliveryEditItemsView()
        {
            // Builds the controls declared in the paired XAML; named elements stay null until this
            // call runs.
            InitializeComponent();
        }
    }
}
