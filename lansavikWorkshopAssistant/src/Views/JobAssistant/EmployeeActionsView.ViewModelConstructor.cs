/*
 * Builds the compiled employee actions page and gives it a new view model as its binding source.
 */
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeActionsView : BaseView
    {
        public EmployeeActionsView()
        {
            InitializeComponent();

            // Each page instance gets its own view model, and the bindings declared in the XAML
            // resolve against it.
            this.BindingContext = new EmployeeActionsViewModel();
        }
    }
}
