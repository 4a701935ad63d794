/*
 * Light theme built from compiled XAML, exposed through one shared static instance.
 */
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme
    {
        public LightTheme()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Built once, then the same object is returned on every access.
        /// </summary>
        public static LightTheme Instance { get; } = new LightTheme();

    }
}
