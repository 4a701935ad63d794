namespace lansavik.WorkshopAssistant.Themes {
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BaseTheme : global::Xamarin.Forms.ResourceDictionary {
    }
}
