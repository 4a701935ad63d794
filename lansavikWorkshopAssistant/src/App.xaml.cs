/*
 * Starts the app: registers the Syncfusion license, initializes four managers in turn, then
 * installs the page that NavService.Init builds for MainView.
 */
using lansavik.WorkshopAssistant.Converters;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant
{
    public partial class App : Application
    {
        #region Constructor

        public App()
        {
            // Runs first so the App resources exist before any BaseView looks up
            // BaseViewContentTemplate.
            this.InitializeComponent();

            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            LicenceManager.Init();
            ScannerManager.Init();
            SyncManager.Init();
            ScreenTimeoutManager.Init();

            this.MainPage = NavService.Init<MainView>();
        }

        #endregion
    }
}
