/*
 * End-to-end tests of the production photo pages, driven through the rendered screen text. Each
 * test starts the app fixture, opens a page, and sends it commands: pick, type, tap, scan, take a
 * photo. The assertions compare the screen against rows and photos read straight from the server
 * store. The helpers open pages as the menu would. They also count the rendered rows that match a
 * text and find the seed photo files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using lansavik.WorkshopAssistant.Host;
using lansavik.WorkshopAssistant.ViewModels;
using lansavik.WorkshopAssistant.ViewModels.ProductionPhotos;
using lansavik.WorkshopAssistant.Views.ProductionPhotos;
using WorkshopServer;
using Xunit;

namespace lansavik.WorkshopAssistant.Tests
{
    /// <summary>Production Photos (J23-J25), from the item search page the menu button would open.</summary>
    public class ProductionPhotosTests
    {
        /// <summary>The search page as the menu's PushPage opens it (its view model's Init, then the push), after the first sync.</summary>
        static Screen OpenSearch()
        {
            AppFixture.Start();
            // Polls every 30 seconds at most. The heading count is read on the main thread so that
            // it does not race the sync. The search page's pickers are filled from these headings.
            Assert.True(SpinWait.SpinUntil(() => Phone.Main.Invoke(() => Database.Database.ProductionPhotosHeadings.Count > 0), 30000), "the first sync brought no photo headings");
            return Open(() => new ProductionPhotosItemSearchView(), null);
        }

        /// <summary>A page as PushPage opens it: its view model's Init with objInit, then the push.</summary>
        static Screen Open(Func<Xamarin.Forms.Page> fnView, object objInit)
        {
            // Init is non-public on BaseViewModel, so reflection is the only way the test can run
            // it.
            MethodInfo miInit = typeof(BaseViewModel).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Instance);
            return AppFixture.Open(() =>
            {
                var v = fnView();
                // Passing `new[] { objInit }` with a null objInit still gives Init one argument, a
                // null, so the arguments match its single parameter.
                miInit.Invoke(v.BindingContext, new[] { objInit });
                return v;
            });
        }

        /// <summary>The photo list of item C1001, found with the phone's barcode scanner (one hit opens it).</summary>
        static Screen OpenPhotosOfC1001()
        {
            Screen s = OpenSearch();
            // The barcode matches a single item, so the search page goes straight to that item's
            // photo list.
            s.Execute("scan C1001");
            Assert.Contains("(ProductionPhotosPhotoListView)", s.Render());
            return s;
        }

        /// <summary>
        /// Counts the rendered lines that are rows and contain the text. An empty text matches
        /// every row, so `Rows(s, "")` is the total number of rows on the screen.
        /// </summary>
        static int Rows(string strScreen, string strText) => strScreen.Split('\n').Count(l => l.Contains(" row ") && l.Contains(strText));

        /// <summary>
        /// The photos sit in the same folder as the server's seed file, so the tests can upload
        /// real JPEG bytes.
        /// </summary>
        static string SeedPhoto(string strName) => Path.Combine(Path.GetDirectoryName(ServerHost.DefaultSeedPath), strName);

        [Fact]
        public void J23_FindsItemsByFiltersAndByBarcodeInTheConfigColumns()
        {
            Screen s = OpenSearch();
            string strScreen = s.Render();
            Assert.Contains("label   Mark", strScreen);          // the config's ItemSearchResultFields, not the default list
            Assert.Contains("label   Item Loc", strScreen);

            // Find looks up the control that shows the given text and kind, so picker options are
            // chosen by their displayed labels.
            s.Execute($"pick {s.Find("C100 | C200", "picker")} C100");
            s.Execute($"pick {s.Find("Phase 1 | Phase 2", "picker")} Phase 1");
            strScreen = s.Execute($"tap {s.Find("Search", "button")}");
            // The expected rows come from the store itself, queried with fixed arguments. The next
            // assertion checks that the result is non-empty and smaller than the unfiltered query,
            // so the filters visibly narrow the list.
            var lstExpected = AppFixture.Store.SearchItems(null, null, 1, null, 7, null, null, null, null, 200);
            Assert.True(lstExpected.Count > 0 && lstExpected.Count < AppFixture.Store.SearchItems(null, null, null, null, null, null, null, null, null, 200).Count);
            Assert.Equal(lstExpected.Count, Rows(strScreen, " · C100 · Phase 1 · "));
            // Equal counts here and on the line above mean the screen shows no rows beyond the
            // filtered ones.
            Assert.Equal(lstExpected.Count, Rows(strScreen, ""));
            foreach (var isr in lstExpected)
                Assert.Contains($" · {isr.Item} · {isr.Description} · C100 · Phase 1 · {isr.Mark} · {isr.Process} · {isr.ItemLocation}", strScreen);

            s.Execute($"tap {s.Find("Scan Barcde", "button")}");
            // Scanning while the search page is open keeps the user on that page, because the
            // barcode matches more than one item.
            strScreen = s.Execute("scan W201");                    // a work order: several items replace the list
            Assert.Contains("(ProductionPhotosItemSearchView)", strScreen);
            var lstW201 = AppFixture.Store.SearchItemsBarcode("W201", null);
            Assert.True(lstW201.Count > 1);
            Assert.Equal(lstW201.Count, Rows(strScreen, ""));
            Assert.All(lstW201, isr => Assert.Contains($" · {isr.Item} · ", strScreen));
        }

        [Fact]
        public void J24_ShowsTheItemsThumbnailsThenTheChosenFullPicture()
        {
            Screen s = OpenPhotosOfC1001();
            // The process ID of the first barcode hit picks the same photo set that the list page
            // loads for C1001.
            int intProcess = AppFixture.Store.SearchItemsBarcode("C1001", null)[0].ProcessID;
            var lstPhotos = AppFixture.Store.GetProductionPhotos(1001, intProcess, false);
            Assert.True(lstPhotos.Count >= 2, "C1001 has two seeded photos");

            // The full picture is fetched after the thumbnails, so the test waits until the first
            // photo is shown at its stored size.
            Assert.True(s.WaitFor($"picture {lstPhotos[0].Width}x{lstPhotos[0].Height} (pinch to zoom)"));
            string strScreen = s.Render();
            Assert.Equal(lstPhotos.Count, Rows(strScreen, "carousel item"));
            Assert.Equal(lstPhotos.Count, Rows(strScreen, " · picture 200x150"));   // the server's thumbnails
            Assert.Contains("carousel item 1 (shown)", strScreen);
            Assert.Contains(lstPhotos[0].HeadingText, strScreen);
            Assert.Contains(lstPhotos[0].BodyText, strScreen);

            // Tapping the second carousel row shows that photo's heading and notes in place of the
            // first photo's.
            strScreen = s.Execute($"row {s.Find("carousel item 2", "row")}");
            Assert.Contains("carousel item 2 (shown)", strScreen);
            Assert.Contains(lstPhotos[1].HeadingText, strScreen);
            Assert.Contains(lstPhotos[1].BodyText, strScreen);
            Assert.DoesNotContain(lstPhotos[0].BodyText, strScreen);
        }

        [Fact]
        public void J25_AddsACameraPhotoWithHeadingAndNotesToTheServerAndTheList()
        {
            Screen s = OpenPhotosOfC1001();
            int intBefore = Rows(s.Render(), "carousel item");
            // The random suffix makes the notes unique, so Single below finds exactly this upload
            // even when earlier runs left photos in the store.
            string strNotes = "Weld checked " + Guid.NewGuid().ToString("N").Substring(0, 8);

            // Queues the file that the camera returns on its next use.
            s.Execute("photo " + SeedPhoto("photo2.jpg"));
            string strScreen = s.Execute($"tap {s.Find("Take Photo", "button")}");
            Assert.Contains("(ProductionPhotosEditPhotoView)", strScreen);
            // The edit page shows the captured photo at full size, not as a thumbnail.
            Assert.Contains("picture 640x480", strScreen);
            s.Execute($"pick {s.Find("Welding inspection", "picker")} Welding inspection");
            s.Execute($"type {s.Find("Enter notes", "editor")} {strNotes}");
            s.Execute($"tap {s.Find("Save", "button")}");

            // Saving uploads in the background, so the test waits until the new notes appear on
            // screen.
            Assert.True(s.WaitFor(strNotes));
            strScreen = s.Render();
            Assert.Contains("(ProductionPhotosPhotoListView)", strScreen);
            Assert.Equal(intBefore + 1, Rows(strScreen, "carousel item"));
            // The new photo is appended as the last carousel item and becomes the one shown.
            Assert.Contains($"carousel item {intBefore + 1} (shown) · picture 200x150", strScreen);
            Assert.Contains("Welding inspection", strScreen);

            var pStored = AppFixture.Store.GetProductionPhotos(1001, null, false).Single(p => p.BodyText == strNotes);
            // The photo is fetched again by its ID, so that its bytes and metadata can be compared
            // with the file that was sent.
            pStored = AppFixture.Store.GetProductionPhoto(pStored.ProductionPhotoID);
            Assert.Equal("Welding inspection", pStored.HeadingText);
            Assert.Equal(("image/jpeg", 640, 480), (pStored.MimeType, pStored.Width ?? 0, pStored.Height ?? 0));
            Assert.Equal(File.ReadAllBytes(SeedPhoto("photo2.jpg")), pStored.PhotoBytes);
        }

        [Fact]
        public void APhotoTakenAfterTheThumbnailsFailedIsAddedToTheListAndTheServer()
        {
            AppFixture.Start();
            int intProcess = AppFixture.Store.SearchItemsBarcode("C1001", null)[0].ProcessID;
            string strUrl = Settings.SyncUrl, strNotes = "After a failed download " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Screen s;
            // An unreachable sync URL makes the thumbnail download fail when the list page opens.
            Settings.SyncUrl = "http://127.0.0.1:1";
            try
            {
                s = Open(() => new ProductionPhotosPhotoListView(), new ProductionPhotosPhotoListViewModel.InitData(1001, intProcess));
                Assert.StartsWith("There was an error downloading production photo thumbnails.", s.Dialog.Message);
                s.Answer("OK");
            }
            finally
            {
                // The URL is restored in finally, so a failed assertion cannot leave later tests
                // without a server.
                Settings.SyncUrl = strUrl;
            }

            s.Execute("photo " + SeedPhoto("photo1.jpg"));
            s.Execute($"tap {s.Find("Take Photo", "button")}");
            s.Execute($"pick {s.Find("Welding inspection", "picker")} Welding inspection");
            s.Execute($"type {s.Find("Enter notes", "editor")} {strNotes}");
            s.Execute($"tap {s.Find("Save", "button")}");

            Assert.True(s.WaitFor(strNotes));
            // The failed download left the list empty, so the new photo is item 1.
            Assert.Contains("carousel item 1 (shown)", s.Render());
            Assert.Single(AppFixture.Store.GetProductionPhotos(1001, intProcess, false), p => p.BodyText == strNotes);
        }

        [Fact]
        public void AnUnknownBarcodeSaysTheItemWasNotFound()
        {
            Screen s = OpenSearch();
            s.Execute($"tap {s.Find("Scan Barcde", "button")}");
            s.Execute("scan C9999");

            Assert.NotNull(s.Dialog);
            Assert.Equal(("Barcode Error", "Barcode item was not found."), (s.Dialog.Title, s.Dialog.Message));
            s.Answer("OK");
            // Dismissing the error leaves the user on the search page.
            Assert.Contains("(ProductionPhotosItemSearchView)", s.Render());
        }

        [Fact]
        public void ACancelledCameraAddsNoPhoto()
        {
            Screen s = OpenPhotosOfC1001();
            int intStored = AppFixture.Store.GetProductionPhotos(1001, null, false).Count;
            int intShown = Rows(s.Render(), "carousel item");
            // A null next path makes the camera return no photo, as a cancel would.
            Xamarin.Essentials.MediaPicker.NextPhotoPath = null;

            string strScreen = s.Execute($"tap {s.Find("Take Photo", "button")}");

            // A cancel is silent: no error dialog appears and the list does not change.
            Assert.Null(s.Dialog);
            Assert.Contains("(ProductionPhotosPhotoListView)", strScreen);
            Assert.Equal(intShown, Rows(strScreen, "carousel item"));
            Assert.Equal(intStored, AppFixture.Store.GetProductionPhotos(1001, null, false).Count);
        }
    }
}
