/*
 * Code-behind for a XAML page compiled at build time, adding no logic of its own.
 */
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartAssignedJobView : BaseView
    {
        public StartAssignedJobView()
        {
            InitializeComponent();
        }
    }
}
