/*
 * Code-behind for a XAML page derived from BaseView, whose only logic is building its markup on
 * construction.
 */
namespace lansavik.WorkshopAssistant.Views.JobAssistant;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AssignEmployeeView : BaseView
{
    public AssignEmployeeView()
    {
        // Builds the controls declared in the XAML, so named elements are usable only after this
        // call.
        InitializeComponent();
    }
}
