using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lansavik.WorkshopAssistant.Models;
using System.Net.Http;
using lansavik.WorkshopAssistant.Converters;

namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelector2 : ContentView
    {
    }
}
