using lansavik.WorkshopAssistant.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeActionsView : BaseView
    {
    }
}
