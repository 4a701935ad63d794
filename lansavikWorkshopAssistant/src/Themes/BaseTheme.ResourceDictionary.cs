namespace lansavik.WorkshopAssistant.Themes {
    using Xamarin.Forms.Xaml;
    
    
    public partial class BaseTheme : global::Xamarin.Forms.ResourceDictionary {
    }
}
