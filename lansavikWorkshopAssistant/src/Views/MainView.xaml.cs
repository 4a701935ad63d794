/*
 * Code-behind for a page compiled from XAML at build time, deriving from BaseView, with no logic
 * of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using lansavik.WorkshopAssistant.ViewModels;
using lansavik.WorkshopAssistant.Controls;

namespace lansavik.WorkshopAssistant.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : BaseView
    {
        public MainView ()
        {
            // Builds the page from its XAML; named elements stay null until this call runs.
            InitializeComponent ();
        }
    }
}
