using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelector2 : ContentView {
    }
}
