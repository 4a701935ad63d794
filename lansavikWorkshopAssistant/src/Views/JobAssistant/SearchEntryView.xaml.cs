/*
 * Code-behind for a Xamarin.Forms view deriving from BaseView and compiled from XAML; constructing
 * it only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lansavik.WorkshopAssistant.Converters;
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchEntryView : BaseView
    {
        #region Constructor

        public SearchEntryView()
        {
            // Builds the elements declared in XAML, so any code that uses them must come after
            // this call.
            InitializeComponent();
        }
        #endregion
    }
}
