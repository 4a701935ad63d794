/*
 * Code-behind for a XAML view derived from BaseView; its constructor just loads the XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lansavik.WorkshopAssistant.ViewModels.Loading;
using lansavik.WorkshopAssistant.Controls.Loading;

namespace lansavik.WorkshopAssistant.Views.Loading
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class LoadingActionView : BaseView
  {
    public LoadingActionView()
    {
      // Builds the controls declared in the paired XAML; without this call the view has no
      // content.
      InitializeComponent();
    }
  }
}
