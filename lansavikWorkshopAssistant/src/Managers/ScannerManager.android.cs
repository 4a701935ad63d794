#define _USE_ZXING_

/* * * * * * * * * *
 * ScannerManager *
 * * * * * * * * * *
 * -- Android -- *
 * * * * * * * * * *
 *    59  K
 * * * * * * * * * */

using lansavik.WorkshopAssistant.Interfaces;

using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

#if _USE_ZXING_
using ZXing.Net.Mobile.Forms;
#endif

namespace lansavik.WorkshopAssistant.Managers {
    /**
     * This class will init all the things needed to scan a barcode, whether that be via a
     * handheld dongle or scanning via the camera of the app.
     *
     * It handles the connection to dongles and the ability to scan via 
     * the camera
     */
    public class ScannerManager {
        private static IHardwareScanner m_ihsScanner;

        public static bool HardwareScannerAvailable {
            get; private set;
        }

        #region Public Methods

        /**
         * This method shouldn't be called ever, this class should be used like a static class
         */
        public ScannerManager() {

        }

        /**
         * Start the hardware detection and try to connect to the hardware if available.
         *
         * This only happens once. If scanner hardware is detected, it is opened and
         * HardwareScannerAvailable is set to true
         */
        public static void Init() {
            if(m_ihsScanner == null) {
                m_ihsScanner = DependencyService.Get<IHardwareScanner>();

                if(m_ihsScanner != null && m_ihsScanner.ScannerPresent()) {

                    m_ihsScanner.BarcodeScanned += OnBarcodeScanned;
                    m_ihsScanner.OpenScanner();
                    HardwareScannerAvailable = true;
                }
            }
        }

        /**
         * Manually scan a barcode from the selected scanner type
         */
        public static async Task<string> ManualScan() {
            BarcodeScanner spPage;

            //
            // Get the appropriate scanner hardware from settings
            switch(Settings.ScannerMode) {

                case Enums.ScannerMode.Camera:
                    spPage = new CameraBarcodeScanner();
                    break;

                case Enums.ScannerMode.Wedge:
                    spPage = new WedgeBarcodeScanner();
                    break;

                // 
                // null scanner mode means nothing should be done here,
                // return immediately so that no handling takes place
                default:
                    return null;
            }

            //
            // Move to the scanning page
            await Helpers.NavService.PushAsync(spPage);

            //
            // Wait for the barcode to be scanned, etc.
            string strBarcode = await spPage.Completion.Task;

            //
            // As the scanner page is now finished with, remove it from navigation
            await Helpers.NavService.PopAsync();

            return strBarcode;
        }
        #endregion

        #region Private Methods

        /**
         * This method is alerted to everytime the barcode scanner has found a barcode.
         */
        private static void OnBarcodeScanned(string strBarcode) {

            Device.BeginInvokeOnMainThread(() => {
                ViewModels.BaseViewModel.DispatchBarcodeScan(strBarcode);
            });
        }
        #endregion

        #region Inner Classes

        /**
         * Abstract Barcode Scanner Page
         *
         * Subclassed by all pages implementing dedicated barcode scanning
         */
        private abstract class BarcodeScanner : ContentPage {
            //
            // This can be awaited upon to wait for the barcode
            public TaskCompletionSource<string> Completion = new TaskCompletionSource<string>();

            //
            // Treat the back button as a cancel, leaving the page for ManualScan to remove
            protected override bool OnBackButtonPressed() {
                Completion.TrySetResult(null);
                return true;
            }
        }

        private class CameraBarcodeScanner : BarcodeScanner {
#if _USE_ZXING_
            ZXingScannerView m_zsvView;
            ZXingDefaultOverlay m_zdoOverlay;
            Button m_butCancel;
#endif

            public CameraBarcodeScanner() {
#if _USE_ZXING_
                NavigationPage.SetHasNavigationBar(this, false);

                m_zsvView = new ZXingScannerView {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                m_butCancel = new Button {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Text = "Cancel",
                    TextColor = Color.White
                };

                m_zdoOverlay = new ZXingDefaultOverlay {
                    TopText = "Hold your phone up to the barcode",
                    BottomText = "Scanning will happen automatically",
                    ShowFlashButton = m_zsvView.HasTorch
                };

                m_zdoOverlay.Children.Add(m_butCancel, 0, 2);
                m_zdoOverlay.FlashButtonClicked += (sender, e) => m_zsvView.IsTorchOn = !m_zsvView.IsTorchOn;

                Content = new Grid {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        m_zsvView,
                        m_zdoOverlay
                    }
                };

                //
                // Parse the result of the barcodee scan, or cancel, depending
                m_zsvView.OnScanResult += (result => {

                    m_zsvView.IsAnalyzing = false;
                    Completion.TrySetResult(result.Text);
                });

                m_butCancel.Clicked += (sender, result) => {

                    m_zsvView.IsAnalyzing = false;
                    Completion.TrySetResult(null);
                };
#endif

                Padding = new Thickness(0);
            }

            /**
             * Camera scanning is _only_ done when this is active on the screen,
             * so set this up to scan when appearing
             */
            protected override void OnAppearing() {
#if _USE_ZXING_
                base.OnAppearing();
                m_zsvView.IsScanning = true;
#endif
            }
        }

        /**
         * Wedge Barcode Scanner
         *
         * This pages allows a barcode to be entered manually, with the expectation that
         * a hardware scanner has been attached, and will act as a text replacement
         */
        private class WedgeBarcodeScanner : BarcodeScanner {
            StackLayout m_slContainer;
            Label m_lInstructions;
            Entry m_eBarcode;
            Button m_bCancel;

            Xamarin.CommunityToolkit.Effects.LifecycleEffect m_leBarcodeEntryLifecycle;

            public WedgeBarcodeScanner() {
                m_slContainer = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,

                    Padding = new Thickness(0),
                    Spacing = 6
                };

                m_lInstructions = new Label {
                    Text = "Enter the barcode below. If you have a hardware barcode scanner, please scan your barcode now.",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                m_slContainer.Children.Add(m_lInstructions);

                m_leBarcodeEntryLifecycle = new Xamarin.CommunityToolkit.Effects.LifecycleEffect();
                m_leBarcodeEntryLifecycle.Loaded += m_leBarcodeEntryLifecycle_Loaded;

                m_eBarcode = new Entry {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                m_eBarcode.Completed += m_eBarcode_Completed;
                
                m_eBarcode.Effects.Add(m_leBarcodeEntryLifecycle);

                m_slContainer.Children.Add(m_eBarcode);

                m_bCancel = new Button {
                    Text = "Cancel",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End
                };
                m_bCancel.Clicked += m_bCancel_Clicked;

                m_slContainer.Children.Add(m_bCancel);

                Title = "Wedge Scanner";
                Content = m_slContainer;

                //
                // Focus
                //

                m_eBarcode.Focus();

                Appearing += WedgeBarcodeScanner_Appearing;
                Focused += WedgeBarcodeScanner_Focused;
            }

            private void m_leBarcodeEntryLifecycle_Loaded(object sender, EventArgs e) {

                m_eBarcode.Focus();
            }

            private void WedgeBarcodeScanner_Focused(object sender, FocusEventArgs e) {

                m_eBarcode.Focus();
            }

            private void WedgeBarcodeScanner_Appearing(object sender, EventArgs e) {    // Backup just in case the focus in the constructor gets overwritten somewhere

                m_eBarcode.Focus();
            }

            private void m_eBarcode_Completed(object sender, EventArgs e) {
                Completion.TrySetResult(m_eBarcode.Text);
            }

            private void m_bCancel_Clicked(object sender, EventArgs e) {
                Completion.TrySetResult(null);
            }

            protected override void OnAppearing() {
                base.OnAppearing();

                //
                // Just in case, set focus to the barcode
                m_eBarcode.Focus();
            }
        }
        #endregion
    }
}
