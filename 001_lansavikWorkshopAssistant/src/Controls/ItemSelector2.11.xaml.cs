using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Services;
using lansavik.WorkshopAssistant.NewViews;
using System.Net.Http;
using lansavik.WorkshopAssistant.Behaviors;
using lansavik.WorkshopAssistant.Converters;
using lansavik.WorkshopAssistant.DataAccess;
using lansavik.WorkshopAssistant.Repositories;
using Xamarin.CommunityToolkit.Core;
using Syncfusion.PdfViewer.Base;
using Syncfusion.Pdf.Parsing;
using Xamarin.CommunityToolkit.UI.Views;
using lansavik.WorkshopAssistant.TypeDefinitions;

namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelector2 : ContentView
    {
    }
}
