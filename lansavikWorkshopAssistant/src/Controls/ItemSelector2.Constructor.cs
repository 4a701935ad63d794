/*
 * Constructs a content view whose constructor builds its layout from XAML compiled ahead of time.
 */
using System.Linq.Expressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace lansavik.WorkshopAssistant.Controls
{
    using Xamarin.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelector2 : ContentView
    {
        public ItemSelector2()
        {
            // Named elements declared in markup stay null until this call creates them.
            InitializeComponent();
        }
    }


}
