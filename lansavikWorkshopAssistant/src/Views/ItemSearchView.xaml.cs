/*
 * Builds the item search page from XAML compiled at build time, inheriting all other behavior from
 * BaseView.
 */
using lansavik.WorkshopAssistant.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSearchView : BaseView
    {
        public ItemSearchView()
        {
            // Creates the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
