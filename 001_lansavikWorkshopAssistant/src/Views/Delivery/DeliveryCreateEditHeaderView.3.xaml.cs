using Plugin.Settings;
using Plugin.Settings.Abstractions;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryCreateEditHeaderView : BaseView
    {
    }
}
