/*
 * End-to-end tests drive the app's delivery screens through a scripted Screen, whose Execute runs
 * a command such as tap, pick, type, row, scan, photo or sign and returns the rendered screen
 * text. Results are checked both in the phone's local Database and in the in-process server Store.
 * OpenList waits for the first sync and FillHeader and SaveNewNote create a note. LocalID turns a
 * note's unique name into its Guid, and ServerNote, ServerItems and ServerPhotos read the server
 * under the store's lock. Each test names its notes with AppFixture.NewName and finds them again
 * by that name, and each wait gives up after 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using lansavik.WorkshopAssistant.Host;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Delivery;
using SyveTro.Enums;
using WorkshopServer;
using Xunit;
using WDelivery = SyveTro.Models.Delivery;
using WDeliveryItem = SyveTro.Models.DeliveryItem;

namespace lansavik.WorkshopAssistant.Tests
{
    /// <summary>Deliveries & Transfers (J12-J17) from the delivery list the menu button would open, and the notes' sync with the server.</summary>
    public class DeliveryTests
    {
        /// <summary>The delivery list, once the first sync has brought the locations, processes and the "Deliveries" capability.</summary>
        static Screen OpenList()
        {
            // Start's returned screen is not used here; the list screen comes from AppFixture.Open
            // once the lookups below are present.
            AppFixture.Start();
            // The whole condition is re-evaluated on every spin, and the local counts are read
            // inside Phone.Main.Invoke so the database is touched on the phone's main thread;
            // facility 1 is the SourceFacilityID the J12 seeds and the J13 server check use.
            Assert.True(SpinWait.SpinUntil(() => SyncManager.Capabilities.Deliveries && SyncManager.UserFacilityID == 1
                && Phone.Main.Invoke(() => Database.Database.ItemLocations.Count > 5 && Database.Database.Processes.Count > 5 && Database.Database.Employees.Count > 3), 30000), "the first sync brought no lookups");
            return AppFixture.Open(() => new DeliveryListView());
        }

        /// <summary>
        /// Photos are looked up in the folder of ServerHost.DefaultSeedPath, so "photo1.jpg"
        /// resolves to a file next to the server's default seed.
        /// </summary>
        static string SeedPhoto(string strName) => Path.Combine(Path.GetDirectoryName(ServerHost.DefaultSeedPath), strName);

        /// <summary>The field under a form label (the header form lists each label before its field).</summary>
        static int Below(Screen s, string strLabel) => s.Find(strLabel, "label") + 1;

        /// <summary>A new note saved from the header form (FillHeader), once it has reached the server.</summary>
        static Guid SaveNewNote(Screen s, string strName)
        {
            // FillHeader leaves the screen on the header form, so Save & Return is found there.
            FillHeader(s, strName);
            s.Execute($"tap {s.Find("Save & Return", "button")}");
            // The Guid is read from the phone's database by name right after saving, then the
            // server is polled for that same ID.
            Guid gID = LocalID(strName);
            WaitFor(() => ServerNote(gID) != null, "the new note did not reach the server");
            return gID;
        }

        /// <summary>Create New, then an Erection Site note for Riverside Site by road: the screen ends on the header form.</summary>
        static void FillHeader(Screen s, string strName)
        {
            // Every field is found through its label text via Below, so these strings must match
            // the form exactly, including the asterisk on required fields.
            s.Execute($"tap {s.Find("Create New", "button")}");
            s.Execute($"pick {Below(s, "Delivery Type: *")} Erection Site");
            s.Execute($"type {Below(s, "Name: *")} {strName}");
            s.Execute($"pick {Below(s, "To Location: *")} Riverside Site");
            // These two picks reach the server as TrailerID 1 and ShippingAgentID 1 (checked in
            // J13) and show as "Haulage Co / Flatbed T1" on the signature screen (J16).
            s.Execute($"pick {Below(s, "Trailer:")} Flatbed T1");
            s.Execute($"pick {Below(s, "Shipping Agent:")} Haulage Co");
            s.Execute($"pick {Below(s, "Process: *")} Delivery to site");
        }

        /// <summary>
        /// Single throws when no local note, or more than one, carries the name, which is why every
        /// test builds its names with AppFixture.NewName.
        /// </summary>
        static Guid LocalID(string strName) => Phone.Main.Invoke(() => Database.Database.Deliveries.Single(d => d.Name == strName).ID);

        /// <summary>
        /// Every server read and seed write goes through here, under the Store.Sync lock, so it is
        /// serialised with any other code that takes that lock; the lambda must return a value,
        /// which is why seeding lambdas return their last call's result.
        /// </summary>
        static T OnServer<T>(Func<Store, T> f)
        {
            lock (AppFixture.Store.Sync) return f(AppFixture.Store);
        }

        /// <summary>The server's note (open or completed), or null.</summary>
        static WDelivery ServerNote(Guid gID) => OnServer(st => st.Deliveries(false).Concat(st.Deliveries(true)).FirstOrDefault(d => d.ID == gID));

        /// <summary>The server's resolved items of the note as item ID and quantity.</summary>
        static Dictionary<int, double> ServerItems(Guid gID) => OnServer(st => st.DeliveryItems(gID).Where(i => i.Resolved).ToDictionary(i => i.ProductionWorkOrderContractID.Value, i => i.Quantity ?? 0));

        /// <summary>
        /// Bytes come back in the store's order; J16 compares them with the seed files in the order
        /// they were taken.
        /// </summary>
        static List<byte[]> ServerPhotos(Guid gID) => OnServer(st => st.DeliveryPhotos(gID, true).Select(p => p.PhotoBytes).ToList());

        /// <summary>
        /// SpinWait.SpinUntil returns false once 30000 ms pass without fnDone becoming true, and
        /// the assert then fails with strWhat.
        /// </summary>
        static void WaitFor(Func<bool> fnDone, string strWhat) => Assert.True(SpinWait.SpinUntil(fnDone, 30000), strWhat);

        /// <summary>
        /// The match is exact on both keys and count: {1001:3, 1002:3, 1003:1} holds for
        /// (1001,3),(1002,3),(1003,1) but not once a fourth item is present, and quantities are
        /// compared with plain double equality.
        /// </summary>
        static bool Holds(Dictionary<int, double> dicItems, params (int, double)[] aExpected) =>
            dicItems.Count == aExpected.Length && aExpected.All(e => dicItems.TryGetValue(e.Item1, out double q) && q == e.Item2);

        [Fact]
        public void J12_ListsTheServersNotesFiltersThemAndOpensOne()
        {
            // Both seeded notes start with this tag, so the local count, the search and the row
            // asserts see only them.
            string strTag = AppFixture.NewName("J12");
            Guid gOne = Guid.NewGuid(), gTwo = Guid.NewGuid();
            Screen s = AppFixture.Start();
            // Notes are seeded straight into the server store: one goes to an erection site, the
            // other to a storage location with a destination facility, and only the second gets
            // items, given as bare barcodes for the server to resolve.
            OnServer(st =>
            {
                st.SaveDelivery(new WDelivery { ID = gOne, Name = strTag + " one", SourceFacilityID = 1, DestLocationTypeID = LocationTypeEnum.ErectionSite, DestLocationID = 13,
                    EmployeeID = 2, ProcessID = 6, StatusID = DeliveryStatusEnum.Preparation, CreatedUtc = DateTime.UtcNow });
                st.SaveDelivery(new WDelivery { ID = gTwo, Name = strTag + " two", SourceFacilityID = 1, DestLocationTypeID = LocationTypeEnum.Storage, DestFacilityID = 1, DestLocationID = 11,
                    EmployeeID = 4, ProcessID = 5, StatusID = DeliveryStatusEnum.Preparation, CreatedUtc = DateTime.UtcNow });
                return st.SyncDeliveryItems(gTwo, new List<WDeliveryItem> { new WDeliveryItem { ID = Guid.NewGuid(), SortOrder = 1, Barcode = "C1003Q2" },
                    new WDeliveryItem { ID = Guid.NewGuid(), SortOrder = 2, Barcode = "C1005Q1" } });
            });
            // The notes exist only on the server until this sync pulls them to the phone.
            s.Execute("toolbar Sync Now");
            WaitFor(() => Phone.Main.Invoke(() => Database.Database.Deliveries.Count(d => d.Name.StartsWith(strTag)) == 2), "the sync brought no server notes");

            s = OpenList();
            string strScreen = s.Execute($"type {s.Find("Search Delivery Names", "search")} {strTag}");
            // List rows join labels and values with " · ". The seeded IDs appear as names:
            // location 13 as Riverside Site, 11 as Yard A, employee 2 as Alice Fitter and 4 as
            // Carl Painter.
            Assert.Contains($"row     {strTag} one · Src Facility: · Main Works · Dst Loc: · Riverside Site · Employee: · Alice Fitter · ", strScreen);
            Assert.Contains($"row     {strTag} two · Src Facility: · Main Works · Dst Loc: · Yard A · Employee: · Carl Painter · ", strScreen);
            Assert.Contains("Status: · Preparation · ", strScreen);

            // Each filter picker is found by its rendered text and reset to [All] afterwards, so
            // the next filter starts from the full list.
            strScreen = s.Execute($"pick {s.Find("[[All] | Storage", "picker")} Storage");
            Assert.DoesNotContain(strTag + " one", strScreen);
            Assert.Contains(strTag + " two", strScreen);
            s.Execute($"pick {s.Find("[[All] | Storage", "picker")} [All]");
            strScreen = s.Execute($"pick {s.Find("[[All] | Alice Fitter", "picker")} Alice Fitter");
            Assert.Contains(strTag + " one", strScreen);
            Assert.DoesNotContain(strTag + " two", strScreen);
            s.Execute($"pick {s.Find("[[All] | Alice Fitter", "picker")} [All]");

            // Tapping a row opens the action view, which shows the employee and the items the
            // server resolved from the two seeded barcodes.
            strScreen = s.Execute($"row {s.Find(strTag + " two", "row")}");
            Assert.Contains("(DeliveryActionView)", strScreen);
            Assert.Contains("label   Carl Painter", strScreen);
            Assert.Contains("row     2 · 1C1 · UC 203x203x46", strScreen);
            Assert.Contains("row     1 · 2P1 · Cleat plate 10mm", strScreen);

            // a change made on the server reaches the list at the next sync, also when a list hides the note
            s.Execute("back");
            // With the Storage filter on, note one (an erection site note) is hidden from the list
            // while the server renames it.
            s.Execute($"pick {s.Find("[[All] | Storage", "picker")} Storage");
            OnServer(st =>
            {
                WDelivery d = st.Deliveries(false).Single(x => x.ID == gOne);
                d.Name = strTag + " renamed";
                return st.SaveDelivery(d);
            });
            // The app is restarted and synced, then the list is reopened and searched by the tag
            // again.
            s = AppFixture.Start();
            s.Execute("toolbar Sync Now");
            s = OpenList();
            s.Execute($"type {s.Find("Search Delivery Names", "search")} {strTag}");
            Assert.True(s.WaitFor(strTag + " renamed"), "the server's change did not reach the list");
            // Beyond the screen, the renamed value must also be stored in the phone's database.
            Assert.Equal(strTag + " renamed", Phone.Main.Invoke(() => Database.Database.Load<Database.Models.Delivery>().Single(d => d.ID == gOne).Name));

            // a rename that the sync brings moves the last note shown to its place in the open list
            OnServer(st =>
            {
                WDelivery d = st.Deliveries(false).Single(x => x.ID == gTwo);
                d.Name = strTag + " also two";
                return st.SaveDelivery(d);
            });
            // Only the deliveries part is synced, with the list left open, so the screen must
            // refresh by itself.
            SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
            Assert.True(s.WaitFor(strTag + " also two"), "the server's second change did not reach the list");
            strScreen = s.Render();
            // Order is checked by comparing where the two names occur in the rendered text.
            Assert.True(strScreen.IndexOf(strTag + " also two") < strScreen.IndexOf(strTag + " renamed"), "the renamed note kept its old place in the list");
        }

        [Fact]
        public void J13_CreatesANoteAndEditsItsHeader()
        {
            string strName = AppFixture.NewName("J13");
            Screen s = OpenList();
            FillHeader(s, strName);
            // Description, employee, timbers and notes are the optional header fields FillHeader
            // does not fill.
            s.Execute($"type {Below(s, "Description:")} Beams for span 1");
            s.Execute($"pick {Below(s, "Employee:")} Alice Fitter");
            s.Execute($"type {Below(s, "Timbers: *")} 4");
            s.Execute($"type {Below(s, "Notes:")} Crane from 8am");
            // Picking Riverside Site fills an address label; the server later stores AddressID 1
            // for the note.
            Assert.Contains("label   Riverside site office,", s.Render());
            Assert.Contains("(DeliveryListView)", s.Execute($"tap {s.Find("Save & Return", "button")}"));
            Guid gID = LocalID(strName);
            WaitFor(() => ServerNote(gID) != null, "the new note did not reach the server");
            WDelivery d = ServerNote(gID);
            // Comparing tuples puts every mismatching field into one failure message.
            Assert.Equal(("Beams for span 1", 1, LocationTypeEnum.ErectionSite, 13, 6), (d.Description, d.SourceFacilityID, d.DestLocationTypeID, d.DestLocationID, d.ProcessID));
            Assert.Equal((2, 1, 1, 1, 4, "Crane from 8am", DeliveryStatusEnum.Preparation), (d.EmployeeID, d.TrailerID, d.ShippingAgentID, d.AddressID, d.Timbers, d.Notes, d.StatusID));

            s.Execute($"row {s.Find(strName, "row")}");
            // Edit reopens the header form with the saved values, here the employee picker showing
            // Alice Fitter.
            string strScreen = s.Execute($"tap {s.Find("Edit", "button")}");
            Assert.Contains("(DeliveryCreateEditHeaderView)", strScreen);
            Assert.Contains("picker  Alice Fitter  [", strScreen);
            s.Execute($"type {Below(s, "Description:")} Beams and columns");
            s.Execute($"pick {Below(s, "Employee:")} Bob Welder");
            s.Execute($"tap {s.Find("Save & Return", "button")}");
            // ServerNote is not null here because the note already reached the server above.
            WaitFor(() => ServerNote(gID).Description == "Beams and columns", "the edited header did not reach the server");
            d = ServerNote(gID);
            // Only Description and Employee were changed: Bob Welder arrives as employee 3, and
            // trailer and timbers must survive the edit unchanged.
            Assert.Equal((3, 1, 4), (d.EmployeeID, d.TrailerID, d.Timbers));
        }

        [Fact]
        public void J13_ARequiredFieldLeftEmptyKeepsSaveDisabled()
        {
            Screen s = OpenList();
            s.Execute($"tap {s.Find("Create New", "button")}");
            s.Execute($"pick {Below(s, "Delivery Type: *")} Erection Site");
            string strScreen = s.Execute($"pick {Below(s, "To Location: *")} Riverside Site");
            // The Process field is still empty here, so both Save & Return and Edit Items are
            // disabled.
            Assert.Contains("Save & Return (disabled)", strScreen);
            Assert.Contains("Edit Items > (disabled)", strScreen);
            strScreen = s.Execute($"pick {Below(s, "Process: *")} Delivery to site");
            // The Substring keeps only the text from the Cancel button onward, so a "(disabled)"
            // earlier on the screen does not count.
            Assert.DoesNotContain("(disabled)", strScreen.Substring(strScreen.IndexOf("< Cancel")));
            // Cancel leaves the form without saving the half-filled note.
            s.Execute($"tap {s.Find("< Cancel", "button")}");
        }

        [Fact]
        public void J14_AddsItemsByBarcodeScanAndSearchThenChangesAndRemovesThem()
        {
            string strName = AppFixture.NewName("J14");
            Screen s = OpenList();
            FillHeader(s, strName);
            // LocalID finds the note right after Edit Items, so tapping it stores the note on the
            // phone without Save & Return.
            Assert.Contains("(DeliveryEditItemsView)", s.Execute($"tap {s.Find("Edit Items >", "button")}"));
            Guid gID = LocalID(strName);
            // The lower-case barcode is accepted; it is item 1001 with quantity 2.
            AppFixture.AddBarcode(s, "c1001q2");

            // the item search offers the route's items not on the note yet, whatever filters were kept from before,
            // even from a file an interrupted save left empty (read as at the app's start)
            File.WriteAllText(Path.Combine(AppFixture.DataFolder, "DeliverySearchSelections.json"), "");
            // Clearing the static ms_dsStore field through reflection makes the next use reload
            // the search selections from the empty file just written.
            typeof(Managers.DeliveriesSearchParamsStore).GetField("ms_dsStore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.Contains("(ItemSearchView)", s.Execute($"tap {s.Find("Search", "button")}"));
            // Every kept filter is reset to [All] so the search is not narrowed by earlier
            // selections.
            foreach (string strFilter in new[] { "[[All] | Phase", "[[All] | Lot", "[[All] | B1", "[[All] | Cutting", "[[All] | Workshop Bay" })
                s.Execute($"pick {s.Find(strFilter, "picker")} [All]");
            string strScreen = s.Execute($"tap {s.Find("Search", "button")}");
            Assert.Contains("row     3 · 1B2 · ", strScreen);
            Assert.Contains("row     2 · 1C1 · ", strScreen);
            // 1B1 is already on the note from the scanned barcode, so the search leaves it out.
            Assert.DoesNotContain(" · 1B1 · ", strScreen);
            s.Execute($"row {s.Find(" · 1B2 · ", "row")}");
            s.Execute($"row {s.Find(" · 1C1 · ", "row")}");
            // Accept returns to the item list with both selected rows added.
            Assert.Contains("(DeliveryEditItemsView)", s.Execute($"tap {s.Find("Accept", "button")}"));

            Assert.Contains("(CameraBarcodeScanner)", s.Execute($"tap {s.Find("Scan", "button")}"));
            // The camera scanner is fed barcode C1004Q1 directly.
            s.Execute("scan C1004Q1");
            AppFixture.AddBarcode(s, "C1001Q1");
            // Item 1001 reaches 3 because the barcodes for 2 and for 1 add up (2 + 1); the
            // searched items arrive as 1002 with 3 and 1003 with 2.
            WaitFor(() => Holds(ServerItems(gID), (1001, 3), (1002, 3), (1003, 2), (1004, 1)), "the added items did not reach the server");

            Assert.True(s.WaitFor(" · 2G1 · "), "the scanned item was not resolved");
            // The element just after a row is its quantity control and opens the quantity dialog,
            // where 1C1 is set to 1.
            Assert.Contains("(EnterQuantity)", s.Execute($"tap {s.Find(" · 1C1 · ", "row") + 1}"));
            s.Execute("type 1 1");
            s.Execute($"tap {s.Find("OK", "button")}");
            // The element two after the row removes the 2G1 item, leaving three rows: 3 + 3 + 1 =
            // 7.
            s.Execute($"tap {s.Find(" · 2G1 · ", "row") + 2}");
            Assert.Contains("Rows: 3 - Qty: 7", s.Render());
            WaitFor(() => Holds(ServerItems(gID), (1001, 3), (1002, 3), (1003, 1)), "the changed items did not reach the server");
        }

        [Fact]
        public void J14_UnknownBarcodesAreRefusedOrMarkedOnTheItem()
        {
            string strName = AppFixture.NewName("J14 bad");
            Screen s = OpenList();
            FillHeader(s, strName);
            s.Execute($"tap {s.Find("Edit Items >", "button")}");
            // "hello" has no barcode structure, so it is refused with a dialog and never added to
            // the note.
            AppFixture.AddBarcode(s, "hello");
            Assert.NotNull(s.Dialog);
            Assert.Equal(("Barcode Error", "This barcode structure was not understood."), (s.Dialog.Title, s.Dialog.Message));
            s.Answer("OK");

            // C9999Q1 is well formed but unknown, so it is added and shows the server's resolve
            // error in place of a mark.
            AppFixture.AddBarcode(s, "C9999Q1");
            Assert.True(s.WaitFor("row     --- · C9999Q1 · Item C9999 was not found."), "the server's resolve error is not shown on the item");
            // Single holds because the refused barcode was never stored, leaving only this item.
            Assert.Equal("Item C9999 was not found.", OnServer(st => st.DeliveryItems(LocalID(strName)).Single().ResolveError));
        }

        [Fact]
        public void J15_AttachesAndDeletesPhotosWhileEditing()
        {
            string strName = AppFixture.NewName("J15");
            Screen s = OpenList();
            FillHeader(s, strName);
            s.Execute($"tap {s.Find("Edit Items >", "button")}");
            Assert.Contains("(DeliveryEditPhotosView)", s.Execute($"tap {s.Find("Photos >", "button")}"));
            Guid gID = LocalID(strName);
            // The photo command supplies the image the next Take Photo or Pick Photo returns.
            s.Execute("photo " + SeedPhoto("photo1.jpg"));
            s.Execute($"tap {s.Find("Take Photo", "button")}");
            s.Execute("photo " + SeedPhoto("photo2.jpg"));
            s.Execute($"tap {s.Find("Pick Photo", "button")}");
            s.Execute("photo " + SeedPhoto("photo1.jpg"));
            string strScreen = s.Execute($"tap {s.Find("Take Photo", "button")}");
            Assert.Contains("row     cover flow item 3 (shown) · picture 640x480", strScreen);
            WaitFor(() => ServerPhotos(gID).Count == 3, "the photos did not reach the server");

            // The second photo (photo2) is deleted; both remaining server photos must then equal
            // photo1's bytes.
            s.Execute($"row {s.Find("cover flow item 2", "row")}");
            strScreen = s.Execute($"tap {s.Find("Delete Photo", "button")}");
            Assert.DoesNotContain("cover flow item 3", strScreen);
            byte[] abytOne = File.ReadAllBytes(SeedPhoto("photo1.jpg"));
            WaitFor(() => ServerPhotos(gID).Count == 2, "the deletion did not reach the server");
            Assert.All(ServerPhotos(gID), p => Assert.Equal(abytOne, p));
            Assert.Contains("(DeliveryListView)", s.Execute($"tap {s.Find("Done", "button")}"));
        }

        [Fact]
        public void J16_DeliversWithPhotosAndTheRecipientsSignature()
        {
            string strName = AppFixture.NewName("J16");
            Screen s = OpenList();
            FillHeader(s, strName);
            s.Execute($"tap {s.Find("Edit Items >", "button")}");
            // C9999Q2 does not resolve, yet the note can still be delivered.
            foreach (string strBarcode in new[] { "C1001Q1", "C1003Q2", "C9999Q2" })
                AppFixture.AddBarcode(s, strBarcode);
            Assert.True(s.WaitFor("row     --- · C9999Q2 · Item C9999 was not found."), "the server's resolve error is not shown on the item");
            Assert.Contains("(DeliveryActionView)", s.Execute($"tap {s.Find("< Back", "button")}"));
            Assert.Contains("(DeliveryDeliverPhotosView)", s.Execute($"tap {s.Find("Deliver", "button")}"));
            Guid gID = LocalID(strName);
            s.Execute("photo " + SeedPhoto("photo1.jpg"));
            s.Execute($"tap {s.Find("Take Photo", "button")}");
            s.Execute("photo " + SeedPhoto("photo2.jpg"));
            s.Execute($"tap {s.Find("Pick Photo", "button")}");

            string strScreen = s.Execute($"tap {s.Find("Sign >", "button")}");
            Assert.Contains("(DeliveryDeliverSignatureView)", strScreen);
            Assert.Contains("label   Haulage Co / Flatbed T1", strScreen);
            Assert.Contains("row     C9999Q2 · Item C9999 was not found.", strScreen);   // an item that did not resolve is listed too
            s.Execute($"type {s.Find("Received by:", "label") + 1} Pat Hughes");
            // Each sign command adds one stroke, so the second one reports 2 strokes.
            s.Execute("sign");
            Assert.Contains("signature pad, 2 stroke(s)", s.Execute("sign"));
            Assert.Contains("(DeliveryListView)", s.Execute($"tap {s.Find("Complete", "button")}"));

            // A completed note must leave the phone's database while the server keeps it.
            WaitFor(() => ServerNote(gID)?.StatusID == DeliveryStatusEnum.Complete && !Phone.Main.Invoke(() => Database.Database.Deliveries.Any(d => d.ID == gID)),
                "the delivered note did not reach the server or stayed on the phone");
            WDelivery d = ServerNote(gID);
            Assert.Equal(("Pat Hughes", "image/png"), (d.SignaturePerson, d.SignatureMimeType));
            // The first four bytes are the PNG signature, matching the "image/png" mime type.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, d.SignatureBytes.Take(4));
            Assert.NotNull(d.SignatureTimestampUtc);
            // ServerItems keeps resolved items only, so the unresolved C9999 is not among them.
            Assert.True(Holds(ServerItems(gID), (1001, 1), (1003, 2)), "the server's items differ");
            Assert.Equal(new[] { File.ReadAllBytes(SeedPhoto("photo1.jpg")), File.ReadAllBytes(SeedPhoto("photo2.jpg")) }, ServerPhotos(gID));
            Assert.DoesNotContain(strName, s.Render());
        }

        [Fact]
        public void Sync_AnItemAddedWhileAPassSendsTheNoteIsSentByTheNextPass()
        {
            string strName = AppFixture.NewName("Added meanwhile");
            Screen s = OpenList();
            FillHeader(s, strName);
            s.Execute($"tap {s.Find("Edit Items >", "button")}");
            Guid gID = LocalID(strName);
            AppFixture.AddBarcode(s, "C1002Q1");
            // Waiting for Idle means the first pass has finished before the next additions start.
            WaitFor(() => Holds(ServerItems(gID), (1002, 1)) && SyncManager.State == SyncManager.SyncState.Idle, "the note was not sent");

            // DuringItemUpload is given a reader of the server note's RowVersion and two barcode
            // additions to make during an item upload.
            AppFixture.DuringItemUpload(() => ServerNote(gID).RowVersion, () => AppFixture.AddBarcode(s, "C1001Q1"), () => AppFixture.AddBarcode(s, "C1003Q1"));
            // All three items must end up on the server, including those added while the earlier
            // pass was sending.
            WaitFor(() => Holds(ServerItems(gID), (1002, 1), (1001, 1), (1003, 1)), "the item added during the pass was not sent");
        }

        [Fact]
        public void J17_DeletesANote()
        {
            string strName = AppFixture.NewName("J17");
            Screen s = OpenList();
            Guid gID = SaveNewNote(s, strName);

            // The element two after a list row is its delete control, which asks for confirmation.
            s.Execute($"tap {s.Find(strName, "row") + 2}");
            Assert.Equal(("Delete Delivery", "Are you sure you want to delete this delivery?"), (s.Dialog.Title, s.Dialog.Message));
            s.Answer("Yes, delete it");
            // Deletion must remove the note both from the server and from the phone.
            WaitFor(() => ServerNote(gID) == null && !Phone.Main.Invoke(() => Database.Database.Deliveries.Any(d => d.ID == gID)), "the note was not deleted on the server and the phone");
            Assert.DoesNotContain(strName, s.Render());
        }

        [Fact]
        public void Sync_AServerRefusalIsShownOnTheNote()
        {
            string strName = AppFixture.NewName("Sync error");
            Screen s = OpenList();
            Guid gID = SaveNewNote(s, strName);

            // a note the server no longer takes (its process is unknown there) keeps the server's answer
            Phone.Main.Invoke(() =>
            {
                // The local note is given a process the server does not know and marked as not
                // uploaded, so the triggered sync sends it again.
                Database.Models.Delivery d = Database.Database.Deliveries.Single(x => x.ID == gID);
                d.ProcessID = 999;
                d.Uploaded = false;
                d.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
            });
            Assert.True(s.WaitFor("Process 999 was not found."), "the sync error is not shown on the note");
            Assert.Contains($"row     {strName} · ", s.Render());
            // The server refused the change, so it still holds process 6, the one from the
            // Delivery to site pick.
            Assert.Equal(6, ServerNote(gID).ProcessID);

            // A note showing a sync error can still be deleted; this also removes the test's note
            // from the server.
            s.Execute($"tap {s.Find(strName, "row") + 2}");
            s.Answer("Yes, delete it");
            WaitFor(() => ServerNote(gID) == null, "the note was not deleted");
        }
    }
}
