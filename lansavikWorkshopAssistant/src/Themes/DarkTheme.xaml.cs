/*
 * Dark theme built from compiled XAML, exposed through one shared static instance.
 */
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme
    {
        public DarkTheme()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Built once, then the same object is returned on every access.
        /// </summary>
        public static DarkTheme Instance { get; } = new DarkTheme();

    }
}
