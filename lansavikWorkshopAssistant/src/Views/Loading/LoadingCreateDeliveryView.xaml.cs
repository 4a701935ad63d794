/*
 * Code-behind for a XAML-compiled view derived from BaseView; its constructor loads the layout
 * defined in markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Loading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingCreateDeliveryView : BaseView
    {
        public LoadingCreateDeliveryView()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
