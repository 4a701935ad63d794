/*
 * Tests for truck loads. They drive the app's loading screens through a text-command Screen driver
 * and check each result against the in-process server Store and the phone's local Database. A test
 * either builds a load through the screens or seeds one on the server. It then polls, for up to 30
 * seconds, until a sync pass has carried the change across. Server reads and writes go through the
 * Store's Sync lock. Local reads go through Phone.Main.Invoke. Several tests make sync fail by
 * pointing Settings.SyncUrl at an unreachable local port. They restore the URL in a finally block
 * and then trigger a loadings sync by hand to check the delayed send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Host;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Loading;
using SyveTro.Enums;
using WorkshopServer;
using Xunit;
using WLoading = SyveTro.Models.Loading;
using WLoadingItem = SyveTro.Models.LoadingItem;

namespace lansavik.WorkshopAssistant.Tests
{
    /// <summary>Truck Loading (J18-J22) from the load list the menu button would open, and the loads' sync with the server.</summary>
    public class LoadingTests
    {
        /// <summary>The load list, once the first sync has brought employees, trailers and the "Loading" capability.</summary>
        static Screen OpenList()
        {
            // Starts the app and waits until the server reports the loadings capability and the
            // local lists hold the two trailers and four employees the tests pick by name. Without
            // this wait the pickers on the list could still be empty.
            AppFixture.Start();
            Assert.True(SpinWait.SpinUntil(() => SyncManager.Capabilities.Loadings
                && Phone.Main.Invoke(() => Database.Database.Trailers.Count > 1 && Database.Database.Employees.Count > 3), 30000), "the first sync brought no trailers");
            // Opens a new list view on the running app and returns the screen that drives it.
            return AppFixture.Open(() => new LoadingListView());
        }

        /// <summary>Create New, the header filled in, "Edit Items >": the screen ends on the load's item page.</summary>
        static Guid CreateLoad(Screen s, string strName, string strEmployee, string strTrailer, params string[] astrBarcodes)
        {
            // Find locates a control by the text it currently shows. The new form's name entry is
            // found by its empty text, and its pickers by their initial values "Alice Fitter" and
            // "Flatbed T1".
            s.Execute($"tap {s.Find("Create New", "button")}");
            s.Execute($"type {s.Find("\"\"", "entry")} {strName}");
            s.Execute($"pick {s.Find("Alice Fitter", "picker")} {strEmployee}");
            s.Execute($"pick {s.Find("Flatbed T1", "picker")} {strTrailer}");
            // The item page opens only once an employee and a trailer have been picked; J19 shows
            // the button disabled before that.
            Assert.Contains("(LoadingEditItemsView)", s.Execute($"tap {s.Find("Edit Items >", "button")}"));
            foreach (string strBarcode in astrBarcodes)
                AppFixture.AddBarcode(s, strBarcode);
            // Single requires exactly one local load with this name, so callers pass a name from
            // AppFixture.NewName.
            return Phone.Main.Invoke(() => Database.Database.Loadings.Single(l => l.Name == strName).ID);
        }

        /// <summary>The n-th context action of the row showing strRow (they follow their row on the screen).</summary>
        static int Menu(Screen s, string strRow, int n)
        {
            // The row's index plus n gives its n-th context action. On item rows 1 is Edit
            // Quantity and 2 is Delete; on the list, 2 is Delete.
            int intRow = s.Find(strRow, "row");
            // A result of zero or less is taken as no such row on the screen.
            Assert.True(intRow > 0, $"no row '{strRow}'");
            return intRow + n;
        }

        static T OnServer<T>(Func<Store, T> f)
        {
            // Holds the Store's Sync lock so the test's reads and writes never interleave with the
            // server handling a sync request. The last test takes the same lock to stall a pass.
            lock (AppFixture.Store.Sync) return f(AppFixture.Store);
        }

        /// <summary>The server's items of the load (its barcode's item ID and quantity, resolved only), or null when it has no such load.</summary>
        static Dictionary<int, double> ServerItems(Guid gID) => OnServer(st =>
        {
            // Keyed by contract ID with a null quantity read as 0. ToDictionary throws if two
            // resolved items share a contract ID. The ApiException the store throws for an unknown
            // load becomes null, which the delete tests wait for.
            try { return st.LoadingItems(gID).Where(i => i.Resolved).ToDictionary(i => i.ProductionWorkOrderContractID.Value, i => i.Quantity ?? 0); }
            catch (ApiException) { return null; }
        });

        /// <summary>
        /// False once the load is completed or deleted on the server, or before it has been sent at
        /// all.
        /// </summary>
        static bool OpenOnServer(Guid gID) => OnServer(st => st.OpenLoadings().Any(l => l.ID == gID));

        /// <summary>
        /// Polls the condition for up to 30 seconds and fails with strWhat if it never holds.
        /// </summary>
        static void WaitFor(Func<bool> fnDone, string strWhat) => Assert.True(SpinWait.SpinUntil(fnDone, 30000), strWhat);

        /// <summary>
        /// An exact match: same count, and every expected ID present with an equal quantity. For
        /// example, {1001:3, 1003:1, 1005:4} holds those three pairs, but adding a 1002 item makes
        /// the count 4, not 3, so it fails. Null always fails.
        /// </summary>
        static bool Holds(Dictionary<int, double> dicItems, params (int, double)[] aExpected) =>
            dicItems != null && dicItems.Count == aExpected.Length && aExpected.All(e => dicItems.TryGetValue(e.Item1, out double q) && q == e.Item2);

        [Fact]
        public void J18_ListsTheServersLoadsFiltersThemAndOpensOne()
        {
            string strTag = AppFixture.NewName("J18");
            Guid gOne = Guid.NewGuid(), gTwo = Guid.NewGuid();
            // Seeds two open loads straight on the server. Only the second gets items, so the list
            // must show server-side content. The lambda returns 0 only because OnServer needs a
            // result.
            OnServer(st =>
            {
                st.SaveLoading(new WLoading { ID = gOne, Name = strTag + " one", EmployeeID = 2, TrailerID = 1, Status = LoadingStatusEnum.Open, CreatedUtc = DateTime.UtcNow });
                st.SaveLoading(new WLoading { ID = gTwo, Name = strTag + " two", EmployeeID = 4, TrailerID = 2, Status = LoadingStatusEnum.Open, CreatedUtc = DateTime.UtcNow });
                st.SyncLoadingItems(gTwo, new List<WLoadingItem> { new WLoadingItem { ID = Guid.NewGuid(), SortOrder = 1, Barcode = "C1004Q1" },
                    new WLoadingItem { ID = Guid.NewGuid(), SortOrder = 2, Barcode = "C1005Q3" } });
                return 0;
            });
            // A fresh start and Sync Now pull the seeded loads. The wait counts only loads
            // carrying this test's tag, so loads from other tests don't interfere.
            Screen s = AppFixture.Start();
            s.Execute("toolbar Sync Now");
            WaitFor(() => Phone.Main.Invoke(() => Database.Database.Loadings.Count(l => l.Name.StartsWith(strTag)) == 2), "the sync brought no server loads");

            s = OpenList();
            string strScreen = s.Execute($"type {s.Find("Search Loading Names", "search")} {strTag}");
            // Trailer and employee IDs appear as names: trailer 1 is Flatbed T1, employee 2 is
            // Alice Fitter, trailer 2 is Low-loader T2 and employee 4 is Carl Painter.
            Assert.Contains($"row     {strTag} one · Trailer: · Flatbed T1 · Employee: · Alice Fitter · ", strScreen);
            Assert.Contains($"row     {strTag} two · Trailer: · Low-loader T2 · Employee: · Carl Painter · ", strScreen);
            // Qty 4 is the sum of the second load's two item quantities, 1 and 3, which also
            // appear on its rows below.
            Assert.Contains("Status: · Open · Qty: · 4 · ", strScreen);

            strScreen = s.Execute($"pick {s.Find("Alice Fitter", "picker")} Alice Fitter");
            Assert.Contains(strTag + " one", strScreen);
            Assert.DoesNotContain(strTag + " two", strScreen);
            // Resets the employee filter to [All] first, so the trailer filter is checked on its
            // own rather than combined with Alice Fitter.
            s.Execute($"pick {s.Find("Alice Fitter", "picker")} [All]");
            strScreen = s.Execute($"pick {s.Find("Flatbed T1", "picker")} Low-loader T2");
            Assert.DoesNotContain(strTag + " one", strScreen);

            // Tapping a load's row opens its action view, which lists the load's employee and its
            // items.
            strScreen = s.Execute($"row {s.Find(strTag + " two", "row")}");
            Assert.Contains("(LoadingActionView)", strScreen);
            Assert.Contains("label   Carl Painter", strScreen);
            Assert.Contains("row     1 · 2G1 · Plate girder 800 deep", strScreen);
            Assert.Contains("row     3 · 2P1 · Cleat plate 10mm", strScreen);

            // a change made on the server reaches the list at the next sync
            OnServer(st =>
            {
                // Reads the load back to keep its CreatedUtc while renaming it and moving it to
                // employee 3, who appears as Bob Welder.
                WLoading l = st.OpenLoadings().Single(x => x.ID == gOne);
                return st.SaveLoading(new WLoading { ID = gOne, Name = strTag + " renamed", EmployeeID = 3, TrailerID = 1, Status = LoadingStatusEnum.Open, CreatedUtc = l.CreatedUtc });
            });
            s = AppFixture.Start();
            s.Execute("toolbar Sync Now");
            s = OpenList();
            s.Execute($"type {s.Find("Search Loading Names", "search")} {strTag}");
            // Polls the screen rather than asserting at once, since the sync started just before
            // may still be bringing the change.
            Assert.True(s.WaitFor($"{strTag} renamed · Trailer: · Flatbed T1 · Employee: · Bob Welder"), s.Render());
        }

        [Fact]
        public void J19_SaveWaitsForEmployeeAndTrailer_ThenTheLoadAndItsEditedHeaderReachTheServer()
        {
            Screen s = OpenList();
            string strName = AppFixture.NewName("J19");
            s.Execute($"tap {s.Find("Create New", "button")}");
            s.Execute($"type {s.Find("\"\"", "entry")} {strName}");
            // With only the employee picked, both buttons stay disabled even though the trailer
            // picker already shows a value.
            string strScreen = s.Execute($"pick {s.Find("Alice Fitter", "picker")} Bob Welder");
            Assert.Contains("Save & Return (disabled)", strScreen);
            Assert.Contains("Edit Items > (disabled)", strScreen);
            s.Execute($"pick {s.Find("Alice Fitter", "picker")} Carl Painter");
            // Picking Flatbed T1 explicitly, though it is already shown, is what enables saving.
            strScreen = s.Execute($"pick {s.Find("Flatbed T1", "picker")} Flatbed T1");
            Assert.DoesNotContain("(disabled)", strScreen);

            strScreen = s.Execute($"tap {s.Find("Save & Return", "button")}");
            Assert.Contains("(LoadingListView)", strScreen);
            Assert.Contains($"{strName} · Trailer: · Flatbed T1 · Employee: · Carl Painter · ", strScreen);
            Guid gID = Phone.Main.Invoke(() => Database.Database.Loadings.Single(l => l.Name == strName).ID);
            // Carl Painter is employee 4 and Flatbed T1 is trailer 1, so the server row must carry
            // those IDs along with the name and Open status.
            WaitFor(() => OnServer(st => st.OpenLoadings().Any(l => l.ID == gID && l.Name == strName && l.EmployeeID == 4 && l.TrailerID == 1 && l.Status == LoadingStatusEnum.Open)),
                "the new load did not reach the server");

            s.Execute($"row {s.Find(strName, "row")}");
            strScreen = s.Execute($"tap {s.Find("Edit", "button")}");
            Assert.Contains("Edit Load Event", strScreen);
            Assert.Contains($"entry   \"{strName}\"", strScreen);
            // The entry is now found by the load's current name and retyped with " north"
            // appended.
            s.Execute($"type {s.Find(strName, "entry")} {strName} north");
            s.Execute($"pick {s.Find("Flatbed T1", "picker")} Low-loader T2");
            strScreen = s.Execute($"tap {s.Find("Save & Return", "button")}");
            Assert.Contains($"{strName} north · Trailer: · Low-loader T2 · Employee: · Carl Painter · ", strScreen);
            // The edit must reach the server as the same ID with trailer 2 (Low-loader T2).
            WaitFor(() => OnServer(st => st.OpenLoadings().Any(l => l.ID == gID && l.Name == strName + " north" && l.TrailerID == 2)),
                "the edited header did not reach the server");
        }

        [Fact]
        public void J20_ItemsAddedByBarcodeScanAndSearch_ChangedAndRemoved_AreWhatTheServerHolds()
        {
            Screen s = OpenList();
            // The lower-case barcode is accepted and added as an item.
            Guid gID = CreateLoad(s, AppFixture.NewName("J20"), "Bob Welder", "Flatbed T1", "c1002q1");
            // A label with a quantity above one opens the quantity prompt; the keypad then enters
            // 3.
            Assert.Contains("(EnterQuantity)", AppFixture.AddBarcode(s, "C1001Q5"));   // more than one on the label: how many are loaded?
            s.Execute($"tap {s.Find("3", "button")}");
            s.Execute($"tap {s.Find("OK", "button")}");
            // The scan command goes through the phone's scanner path instead of AddBarcode.
            s.Execute("scan C1003Q1");                                      // the phone's own scanner
            s.Execute($"tap {s.Find("Search", "button")}");
            // Switches the search prefix from C100 to C200 before searching, so 2P1 is among the
            // results.
            s.Execute($"pick {s.Find("C100 | C200", "picker")} C200");
            s.Execute($"tap {s.Find("Search", "button")}");
            s.Execute($"row {s.Find("2P1", "row")}");
            string strScreen = s.Execute($"tap {s.Find("Accept", "button")}");
            Assert.Contains("(LoadingEditItemsView)", strScreen);
            Assert.True(s.WaitFor("row     1 · 1C1 · UC 203x203x46"), s.Render());
            Assert.Contains("row     3 · 1B1 · UB 305x165x40", s.Render());
            Assert.Contains("row     10 · 2P1 · Cleat plate 10mm", s.Render());

            Assert.Contains("(EnterQuantity)", s.Execute($"tap {Menu(s, "2P1", 1)}"));   // Edit Quantity
            // Taps C before 4 so the entry starts from cleared and 4 becomes the quantity.
            s.Execute($"tap {s.Find("C", "button")}");
            s.Execute($"tap {s.Find("4", "button")}");
            s.Execute($"tap {s.Find("OK", "button")}");
            strScreen = s.Execute($"tap {Menu(s, "1B2", 2)}");                           // Delete
            Assert.DoesNotContain("1B2", strScreen);
            // After deleting 1B2, three rows remain with quantities 3, 1 and 4, so Qty is 8.
            Assert.Contains("Rows: 3 - Qty: 8 - ", strScreen);

            WaitFor(() => Holds(ServerItems(gID), (1001, 3), (1003, 1), (1005, 4)), "the server does not hold the load's items");
            // The server stores the barcode with the quantity entered: label C1001Q5, entered as
            // 3, is held as C1001Q3.
            Assert.Equal("C1001Q3", OnServer(st => st.LoadingItems(gID).Single(i => i.ProductionWorkOrderContractID == 1001).Barcode));

            // an item scanned while the server is away and then given another quantity reaches it with that quantity
            string strUrl = Settings.SyncUrl;
            // Waits for any running pass to finish first, so it cannot complete against the real
            // server after the URL is changed.
            WaitFor(() => SyncManager.State != SyncManager.SyncState.Syncing, "a sync is still running");
            try
            {
                // Nothing listens on port 1, so the next pass fails while the item is added and
                // edited locally.
                Settings.SyncUrl = "http://127.0.0.1:1";
                AppFixture.AddBarcode(s, "C1002Q1");
                s.Execute($"tap {Menu(s, "C1002Q1", 1)}");   // Edit Quantity
                s.Execute($"tap {s.Find("C", "button")}");
                s.Execute($"tap {s.Find("3", "button")}");
                // Qty 11 is the earlier 8 plus the new item's 3.
                Assert.Contains("Rows: 4 - Qty: 11 - ", s.Execute($"tap {s.Find("OK", "button")}"));
                // Confirms the pass failed before the URL is put back, so the item has not been
                // sent yet.
                WaitFor(() => SyncManager.State == SyncManager.SyncState.Errored, "the sync did not fail");
            }
            finally
            {
                // Restored in finally so later tests reach the server even if an assertion above
                // fails.
                Settings.SyncUrl = strUrl;
            }
            // Only the loadings component is synced. The server must then hold item 1002 with
            // quantity 3, not the 1 on its label.
            SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
            WaitFor(() => Holds(ServerItems(gID), (1001, 3), (1003, 1), (1005, 4), (1002, 3)), "the edited item did not reach the server with its quantity");
        }

        [Fact]
        public void J21_CompletingAsksFirst_ThenTheLoadIsCompletedWithItsItemsOnTheServerAndLeavesTheList()
        {
            Screen s = OpenList();
            string strName = AppFixture.NewName("J21");
            Guid gID = CreateLoad(s, strName, "Carl Painter", "Low-loader T2", "C1004Q1", "C1005Q1");
            // Back from the item page to the action view, which holds the Complete button.
            s.Execute($"tap {s.Find("< Back", "button")}");
            s.Execute($"tap {s.Find("Complete", "button")}");
            Assert.Equal("Complete Loading", s.Dialog?.Title);
            Assert.Equal(new[] { "Yes, complete it", "No, keep it open" }, s.Dialog.Buttons);
            s.Answer("No, keep it open");
            Assert.Contains("(LoadingActionView)", s.Render());
            // Answering No leaves the load Open in the local database.
            Assert.Equal(LoadingStatusEnum.Open, Phone.Main.Invoke(() => Database.Database.Loadings.Single(l => l.ID == gID).Status));

            s.Execute($"tap {s.Find("Complete", "button")}");
            s.Answer("Yes, complete it");
            Assert.Contains("(LoadingListView)", s.Render());
            // A completed load drops out of the server's open list, yet its items stay readable
            // there, so both checks must hold together.
            WaitFor(() => !OpenOnServer(gID) && Holds(ServerItems(gID), (1004, 1), (1005, 1)), "the server has not got the load completed with its items");
            // After the sync the completed load is removed from the phone as well.
            WaitFor(() => Phone.Main.Invoke(() => !Database.Database.Loadings.Any(l => l.ID == gID)), "the completed load stayed on the phone");
            Assert.DoesNotContain(strName, s.Render());
        }

        [Fact]
        public void J22_DeletingAsksFirst_ThenTheLoadLeavesTheListAndTheServer()
        {
            Screen s = OpenList();
            string strName = AppFixture.NewName("J22");
            Guid gID = CreateLoad(s, strName, "Alice Fitter", "Flatbed T1", "C1002Q1", "C1003Q1");
            // Waits until the load is on the server, so the delete has to be sent there rather
            // than just dropped locally.
            WaitFor(() => Holds(ServerItems(gID), (1002, 1), (1003, 1)), "the load did not reach the server");
            s.Execute($"tap {s.Find("< Back", "button")}");
            // Two Backs: from the item page to the action view, then to the list.
            s.Execute($"tap {s.Find("< Back", "button")}");

            s.Execute($"tap {Menu(s, strName, 2)}");
            Assert.Equal(("Delete Loading", "Are you sure you want to delete this load activity?"), (s.Dialog?.Title, s.Dialog?.Message));
            s.Answer("No, keep it");
            Assert.Contains(strName, s.Render());
            s.Execute($"tap {Menu(s, strName, 2)}");
            s.Answer("Yes, delete it");
            Assert.DoesNotContain(strName, s.Render());
            // A null from ServerItems means the server's store threw for this ID, meaning the load
            // is gone there.
            WaitFor(() => ServerItems(gID) == null, "the server still holds the deleted load");
            WaitFor(() => Phone.Main.Invoke(() => !Database.Database.Loadings.Any(l => l.ID == gID)), "the deleted load stayed on the phone");
        }

        [Fact]
        public void AnUnreadableBarcodeIsRefusedAndAddsNothing()
        {
            Screen s = OpenList();
            CreateLoad(s, AppFixture.NewName("Bad barcode"), "Bob Welder", "Flatbed T1");
            // W201 is refused with the structure error dialog.
            AppFixture.AddBarcode(s, "W201");
            Assert.Equal(("Barcode Error", "This barcode structure was not understood."), (s.Dialog?.Title, s.Dialog?.Message));
            s.Answer("OK");
            // After the error the item page shows no rows and zero quantity.
            Assert.Contains("Rows: 0 - Qty: 0", s.Render());
        }

        [Fact]
        public void ALoadCompletedWhileTheServerIsUnreachableIsSentOnceItIsBack()
        {
            Screen s = OpenList();
            string strName = AppFixture.NewName("Offline"), strUrl = Settings.SyncUrl;
            Guid gID;
            // Waits for any running pass to finish before switching to the unreachable URL.
            WaitFor(() => SyncManager.State != SyncManager.SyncState.Syncing, "a sync is still running");
            try
            {
                Settings.SyncUrl = "http://127.0.0.1:1";
                gID = CreateLoad(s, strName, "Sam Supervisor", "Flatbed T1", "C1001Q1", "C1002Q1");
                // Completes from the item page, whose button reads "Complete Loading", not the
                // action view's "Complete".
                s.Execute($"tap {s.Find("Complete Loading", "button")}");
                s.Answer("Yes, complete it");
                WaitFor(() => SyncManager.State == SyncManager.SyncState.Errored, "the sync did not fail");
                // Exactly one rendered line must name this load; Single fails on none or several.
                string strRow = s.Render().Split('\n').Single(l => l.Contains(strName));
                Assert.Contains($"{strName} · Trailer: · Flatbed T1 · Employee: · Sam Supervisor · ", strRow);
                Assert.Contains("Status: · Complete · Qty: · 2 · ", strRow);
                Assert.EndsWith("(disabled)", strRow);                       // a completed load can no longer be opened
                // The server has never heard of the load, since every pass so far failed.
                Assert.Null(ServerItems(gID));
            }
            finally
            {
                Settings.SyncUrl = strUrl;
            }
            SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);   // as the sync timer's next tick does
            // Once resent, the load must be absent from the server's open list but hold both
            // items.
            WaitFor(() => !OpenOnServer(gID) && Holds(ServerItems(gID), (1001, 1), (1002, 1)), "the load was not sent once the server was back");
            // The completed load leaves the list only after it has reached the server.
            WaitFor(() => !s.Render().Contains(strName), "the completed load stayed in the list");
        }

        [Fact]
        public void AnItemAddedWhileAPassSendsTheLoadIsSentByTheNextPass()
        {
            Screen s = OpenList();
            Guid gID = CreateLoad(s, AppFixture.NewName("Added meanwhile"), "Bob Welder", "Flatbed T1", "C1002Q1");
            // Waits until the first send is on the server and sync is idle, so the next pass
            // starts fresh.
            WaitFor(() => Holds(ServerItems(gID), (1002, 1)) && SyncManager.State == SyncManager.SyncState.Idle, "the load was not sent");

            // The fixture receives a reader for the load's server RowVersion and two barcode
            // additions. The test then requires all three items on the server, so additions made
            // during an upload must be sent by a later pass.
            AppFixture.DuringItemUpload(() => OnServer(st => st.OpenLoadings().Single(l => l.ID == gID).RowVersion),
                () => AppFixture.AddBarcode(s, "C1001Q1"), () => AppFixture.AddBarcode(s, "C1003Q1"));
            WaitFor(() => Holds(ServerItems(gID), (1002, 1), (1001, 1), (1003, 1)), "the item added during the pass was not sent");
        }

        [Fact]
        public void ALoadSavedWhileASyncPassRunsIsKeptAndSentByTheNextPass()
        {
            Screen s = OpenList();
            string strFirst = AppFixture.NewName("Synced"), strSecond = AppFixture.NewName("Saved meanwhile");
            CreateLoad(s, strFirst, "Bob Welder", "Flatbed T1");
            s.Execute($"tap {s.Find("< Back", "button")}");
            s.Execute($"tap {s.Find("< Back", "button")}");
            // Waits for the first load on the server and an idle sync before stalling the next
            // pass.
            WaitFor(() => OnServer(st => st.OpenLoadings().Any(l => l.Name == strFirst)) && SyncManager.State == SyncManager.SyncState.Idle, "the first load was not sent");

            // A session held open spares the next pass its sign-in; the server's lock then holds that pass at its first upload (a slow network).
            using (WebService ws = WebService.Create().GetAwaiter().GetResult())
            {
                // While the test holds the Store's Sync lock, the server cannot serve the pass's
                // upload, so the pass stalls there.
                Monitor.Enter(AppFixture.Store.Sync);
                try
                {
                    s.Execute($"row {s.Find(strFirst, "row")}");
                    s.Execute($"tap {s.Find("Edit", "button")}");
                    // Saving the unchanged header starts a pass, which the lock halts at its
                    // upload.
                    s.Execute($"tap {s.Find("Save & Return", "button")}");
                    // Checks the pass reached its upload step before the second load is created,
                    // so that save really happens mid-pass.
                    WaitFor(() => SyncManager.SyncStatus.StartsWith("Syncing loadings (Uploading"), "the pass did not start uploading");
                    s.Execute($"tap {s.Find("Create New", "button")}");
                    s.Execute($"type {s.Find("\"\"", "entry")} {strSecond}");
                    s.Execute($"pick {s.Find("Alice Fitter", "picker")} Carl Painter");
                    s.Execute($"pick {s.Find("Flatbed T1", "picker")} Low-loader T2");
                    s.Execute($"tap {s.Find("Save & Return", "button")}");
                }
                finally
                {
                    // Released in finally so the stalled pass can go on even if a step above
                    // fails.
                    Monitor.Exit(AppFixture.Store.Sync);
                }
            }
            // The second load was saved during the stalled pass, so only a later pass can send it.
            WaitFor(() => OnServer(st => st.OpenLoadings().Any(l => l.Name == strSecond)), "the load saved during the pass was not sent");
            // The load saved during the pass is still in the local list.
            Assert.Contains(strSecond, s.Render());
        }
    }
}
