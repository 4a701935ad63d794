/*
 * Code-behind for a XAML-compiled view deriving from BaseView; its constructor only loads the
 * markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeActionsView : BaseView
    {
        public EmployeeActionsView()
        {
            // Builds the controls declared in the paired XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
