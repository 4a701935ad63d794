

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
    public partial class DeliveryCreateEditHeaderView : BaseView
    {
    }
}
