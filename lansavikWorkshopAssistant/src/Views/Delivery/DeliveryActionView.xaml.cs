/*
 * Code-behind for a compiled-XAML view deriving from BaseView; its constructor only loads the
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryActionView : BaseView
    {
        public DeliveryActionView()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
