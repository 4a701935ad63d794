/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time and built by its
 * constructor.
 */
using lansavik.WorkshopAssistant.ViewModels.DocumentViewer;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.DocumentViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentSearchView : BaseView
    {
        public DocumentSearchView()
        {
            // Builds the XAML-defined element tree; named elements are null until this runs.
            InitializeComponent();
        }

    }
}
