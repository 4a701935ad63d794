using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Services.Data;
using lansavik.WorkshopAssistant.Services.Security;
using lansavik.WorkshopAssistant.VM.JobAssistantVM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeActionsView : BaseView
    {
    }
}
