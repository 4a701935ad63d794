/*
 * Drives the app's settings, settings-password, licensing and sync screens through the Screen that
 * AppFixture.Start returns. Each step sends a text command such as "type", "tap", "pick",
 * "toolbar" or "back", and the test checks the rendered reply, the Settings values, the managers
 * and the phone's database. Elements are addressed by the index Find returns, and Field turns a
 * label into the index of the field after it. Sync checks go through SyncNow, which waits on the
 * main view model's SyncStatus changes. Tests that change settings or the server's seed put them
 * back in finally blocks and sync again, so later tests start from the same server and settings.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using lansavik.WorkshopAssistant.Host;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.ViewModels;
using SyveTro;
using Xunit;
using DB = lansavik.WorkshopAssistant.Database.Database;

namespace lansavik.WorkshopAssistant.Tests
{
    /// <summary>Settings, the settings password, the licensing screen, Sync Now and the background sync (J26-J29).</summary>
    public class AdminTests
    {
        /// <summary>The element just after the label holding strLabel (the field it names).</summary>
        static int Field(Screen s, string strLabel) => s.Find(strLabel, "label") + 1;

        /// <summary>Reads a code with the scanner page the app opened: the camera, or the wedge page's entry.</summary>
        static string Scan(Screen s, string strCode) =>
            s.Execute(s.Find("barcode camera") > 0 ? "scan " + strCode : "type " + s.Find("", "entry") + " " + strCode);

        /// <summary>A provisioning code as the app reads it: Base64 of the JSON encrypted with the key and IV of the app's Security class.</summary>
        static string ProvisioningCode(string strUrl, string strUser, string strPassword)
        {
            // Calls Security's private static GetKeyIV by reflection, so the code is encrypted
            // with the same key and IV the app decrypts with. If that method is renamed, GetMethod
            // returns null and the Invoke throws a NullReferenceException.
            var (abKey, abIV) = ((byte[], byte[]))typeof(Security).GetMethod("GetKeyIV", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // The JSON is built by interpolation with no escaping, so the three values must not
            // hold quotes or backslashes. The doubled braces give the object's literal { and }.
            byte[] abJson = new UTF8Encoding(false).GetBytes($"{{\"SyncUrl\":\"{strUrl}\",\"Username\":\"{strUser}\",\"Password\":\"{strPassword}\"}}");
            // Aes.Create defaults to CBC with PKCS7 padding, so TransformFinalBlock encrypts the
            // whole JSON in one call, padded to a multiple of 16 bytes.
            using (Aes aes = Aes.Create())
                return Convert.ToBase64String(aes.CreateEncryptor(abKey, abIV).TransformFinalBlock(abJson, 0, abJson.Length));
        }

        /// <summary>Taps Sync Now on the main view and returns the status line the pass it starts ends with.</summary>
        static string SyncNow(Screen s)
        {
            // Reads the page's BindingContext on the main thread, as the subscribe and unsubscribe
            // below are done there too.
            var vm = (MainViewModel)Phone.Main.Invoke(() => s.Page.BindingContext);
            var bcStatus = new BlockingCollection<string>();
            // Only SyncStatus changes are queued. The handler reads vm.SyncStatus when the event
            // fires, so bcStatus holds each status in the order it was set, for this thread to
            // wait on.
            PropertyChangedEventHandler h = (o, e) => { if (e.PropertyName == nameof(MainViewModel.SyncStatus)) bcStatus.Add(vm.SyncStatus); };
            Phone.Main.Invoke(() => vm.PropertyChanged += h);
            try
            {
                // Fails at once if the first line of the tap's reply says disabled, instead of
                // waiting out the loop for statuses no pass would send.
                Assert.DoesNotContain("disabled", s.Execute("toolbar Sync Now").Split('\n')[0]);
                bool blnStarted = false;
                // Each wait gives up after 30 seconds without a change. Statuses before "Sync
                // status: Connecting..." are skipped, so a status left from before the tap does
                // not count. After it, the first status not ending in "..." ends the pass. For
                // example, Idle, Connecting..., a progress status ending in ..., then Idle returns
                // "Sync status: Idle".
                while (bcStatus.TryTake(out string strStatus, TimeSpan.FromSeconds(30)))
                {
                    if (strStatus == "Sync status: Connecting...") blnStarted = true;
                    else if (blnStarted && !strStatus.EndsWith("...")) return strStatus;
                }
                // Reached when 30 seconds pass with no status, or when Connecting... never came.
                // Callers compare the result with an expected status, so this text fails their
                // assertion with a readable value.
                return "(no sync ended)";
            }
            finally
            {
                // Unsubscribes even when an assertion above throws, so the handler does not keep
                // feeding a collection nobody reads.
                Phone.Main.Invoke(() => vm.PropertyChanged -= h);
                s.WaitIdle();
            }
        }

        /// <summary>Puts back the server settings through the screen's view model and lets a good sync finish.</summary>
        static void RestoreServer(Screen s, string strUrl, string strUser, string strPassword)
        {
            Phone.Main.Invoke(() => new SettingsViewModel { SyncUrl = strUrl, Username = strUser, Password = strPassword });
            // Syncs on a new screen and requires Idle, so a test that broke the server settings
            // leaves a working sync behind it.
            Assert.Equal("Sync status: Idle", SyncNow(AppFixture.Start()));
        }

        [Fact]
        public void SettingsEditEveryFieldKeepItAndTakeTheServerFromAProvisioningCode()
        {
            var s = AppFixture.Start();
            // Saves every setting the test changes, so the finally block can write them back.
            string strName = Settings.DeviceName, strUrl = Settings.SyncUrl, strUser = Settings.Username, strPassword = Settings.Password;
            string strEmp = Settings.JobAssistant_EmployeeFilter, strProc = Settings.JobAssistant_ProcessCodeFilter;
            int intTimeout = Settings.ScreenTimeout, intScanner = (int)Settings.ScannerMode, intSort = (int)Settings.JobAssistant_ProcessSortMethod;
            bool[] ablnOld = { Settings.JobAssistant_EnableMultiScan, Settings.JobAssistant_MultiSelectMode, Settings.JobAssistant_EnableCameraScannerProcess,
                Settings.JobAssistant_EnableCameraScannerItem, Settings.JobAssistant_FinishAssigned, Settings.JobAssistant_AllowFinish };
            // Order matters here: ablnOld, these switch labels and the restored view model
            // properties are matched by position.
            string[] astrSwitches = { "Enable multi-scan", "Multi-select", "in process selection", "in item selection", "Finish assigned jobs", "Allow Finishing" };
            try
            {
                Assert.Contains("(SettingsView)", s.Execute("toolbar Settings"));
                s.Execute($"type {Field(s, "Device Name")} Bench 7");
                s.Execute($"type {Field(s, "Sync URL")} http://127.0.0.1:1");
                s.Execute($"type {Field(s, "Username")} nobody");
                s.Execute($"type {Field(s, "Password")} nothing");
                s.Execute($"type {Field(s, "Screen Time-out")} 900");
                s.Execute($"pick {Field(s, "Scanner Mode")} Wedge Scanner");
                s.Execute($"pick {Field(s, "Process sorting")} By Name");
                // Each switch is tapped exactly once, so each flag should end opposite to its
                // saved value.
                foreach (string strSwitch in astrSwitches) s.Execute($"tap {Field(s, strSwitch)}");
                s.Execute($"type {Field(s, "Employee Filter")} FIT");
                s.Execute($"type {Field(s, "Process Filter")} WLD");

                // The provisioning code gives the server back: the wedge page takes it as typed keys.
                Assert.Contains("(WedgeBarcodeScanner)", s.Execute("tap " + s.Find("Scan Provisioning Barcode", "button")));
                Scan(s, ProvisioningCode(strUrl, strUser, strPassword));

                // Leaves and reopens Settings, so the checks read what the screen loads again
                // rather than what was typed into it.
                s.Execute("back");
                string strScreen = s.Execute("toolbar Settings");
                foreach (string strShown in new[] { "\"Bench 7\"", $"\"{strUrl}\"", $"\"{strUser}\"", "\"900\"", "picker  Wedge Scanner", "picker  By Name", "\"FIT\"", "\"WLD\"" })
                    Assert.Contains(strShown, strScreen);
                // The password is checked through Settings; the list of shown values above leaves
                // it out.
                Assert.Equal(strPassword, Settings.Password);
                // The device name and time-out also reach their managers: 900 typed seconds
                // becomes an Expiry of 15 minutes.
                Assert.Equal("Bench 7", LicenceManager.Licensing.DeviceName);
                Assert.Equal(TimeSpan.FromSeconds(900), ScreenTimeoutManager.Expiry);
                // Each of the six flags must be the negation of its saved value, in the order of
                // ablnOld.
                Assert.Equal(ablnOld.Select(b => !b), new[] { Settings.JobAssistant_EnableMultiScan, Settings.JobAssistant_MultiSelectMode,
                    Settings.JobAssistant_EnableCameraScannerProcess, Settings.JobAssistant_EnableCameraScannerItem, Settings.JobAssistant_FinishAssigned,
                    Settings.JobAssistant_AllowFinish });
            }
            finally
            {
                // Writes every saved value back through a SettingsViewModel on the main thread.
                // Because this is in finally, a failed assertion still leaves the settings as they
                // were.
                Phone.Main.Invoke(() => new SettingsViewModel
                {
                    DeviceName = strName, SyncUrl = strUrl, Username = strUser, Password = strPassword, ScreenTimeout = intTimeout, ScannerMode = intScanner,
                    ProcessSortMethod = intSort, EnableMultiScan = ablnOld[0], MultiSelectMode = ablnOld[1], EnableCameraScannerProcess = ablnOld[2],
                    EnableCameraScannerItem = ablnOld[3], FinishAssigned = ablnOld[4], AllowFinish = ablnOld[5], EmployeeFilter = strEmp, ProcessCodeFilter = strProc
                });
                AppFixture.Start();
            }
        }

        [Fact]
        public void AScanThatIsNotAProvisioningCodeChangesNothing()
        {
            var s = AppFixture.Start();
            string strUrl = Settings.SyncUrl, strUser = Settings.Username, strPassword = Settings.Password;
            s.Execute("toolbar Settings");
            s.Execute("tap " + s.Find("Scan Provisioning Barcode", "button"));

            // The scanned text is not a provisioning code. The app must return to Settings with no
            // dialog and leave the three server settings untouched.
            string strScreen = Scan(s, "NOT-A-PROVISIONING-CODE");

            Assert.Contains("(SettingsView)", strScreen);
            Assert.Null(s.Dialog);
            Assert.Equal((strUrl, strUser, strPassword), (Settings.SyncUrl, Settings.Username, Settings.Password));
        }

        [Fact]
        public void SettingsAskForTheSettingsPasswordFirstAndRefuseAWrongOne()
        {
            var s = AppFixture.Start();
            try
            {
                s.Execute("toolbar Settings");
                // Sets the settings password from Settings itself; from then on, opening Settings
                // asks for it first.
                s.Execute($"type {Field(s, "Settings Password")} 4321");
                s.Execute("back");
                Assert.Contains("(SettingsPasswordView)", s.Execute("toolbar Settings"));

                // A wrong password typed into element 2: the test waits until that entry is
                // emptied again, and the page stays on SettingsPasswordView.
                s.Execute("type 2 1111");
                Assert.True(s.WaitFor("\"\" (password)"));
                Assert.Contains("(SettingsPasswordView)", s.Render());

                // The right password opens Settings, and back then returns to MainView, not to the
                // password page.
                Assert.Contains("(SettingsView)", s.Execute("type 2 4321"));
                s.Execute("back");
                Assert.Contains("(MainView)", s.Render());
            }
            finally
            {
                // Clears the settings password directly, so later tests reach Settings without it.
                Settings.SettingsPassword = string.Empty;
                AppFixture.Start();
            }
        }

        [Fact]
        public void LicensingRunsEachActionAgainstTheLicenceServiceWhichRefuses()
        {
            var s = AppFixture.Start();
            s.Execute("toolbar Settings");
            Assert.Contains("(LicensingView)", s.Execute("tap " + s.Find("Open Licensing", "button")));
            int intApply = s.Find("Apply Licence", "button");

            // Apply stays disabled for "1234-5678" and is enabled by five groups of five digits.
            // Tapping it sends the key to the licence service, which refuses it.
            Assert.Contains("Apply Licence (disabled)", s.Execute("type 2 1234-5678"));
            Assert.DoesNotContain("Apply Licence (disabled)", s.Execute("type 2 12345-12345-12345-12345-12345"));
            Assert.Contains("Licensing result: Invalid licence key", s.Execute($"tap {intApply}"));

            s.Execute("tap " + s.Find("Scan Licence Barcode", "button"));
            // "HELLO" is not in key form, so a dialog appears. Dismissing it with OK leaves
            // "Invalid licence barcode" as the result.
            Scan(s, "HELLO");
            Assert.Equal("This barcode does not appear to be a licence key barcode.", s.Dialog?.Message);
            Assert.Contains("Invalid licence barcode", s.Execute("OK"));

            s.Execute("tap " + s.Find("Scan Licence Barcode", "button"));
            // A scan in key form is applied straight away and gets the same refusal as Apply.
            Assert.Contains("Licensing result: Invalid licence key", Scan(s, "11111-22222-33333-44444-55555"));
            // Remove and Check also run against the service, and neither leaves a dialog open.
            Assert.Contains("Licence removed.", s.Execute("tap " + s.Find("Remove Licence", "button")));
            Assert.Contains("Licence check result: Seat does not exist/device licence invalid", s.Execute("tap " + s.Find("Check Licence", "button")));
            Assert.Null(s.Dialog);
        }

        [Fact]
        public void SyncNowPullsCapabilitiesConfigAndEveryLookupTable()
        {
            var s = AppFixture.Start();
            var st = AppFixture.Store;
            string strMask;
            Assert.Equal("Sync status: Idle", SyncNow(s));   // the phone holds every row before the server changes some
            // The seed is changed under st.Sync, the same lock taken below for the counts and in
            // finally for the restore.
            lock (st.Sync)
            {
                // Saves the mask so the finally block can put it back.
                strMask = st.Seed.Config.ProductionDeliveryNoteConfig.StorageMask;
                // Dropping the "Loading" capability must hide "Truck Loading" from the main view
                // after the sync.
                st.Seed.Capabilities.Remove("Loading");
                st.Seed.Config.ProductionDeliveryNoteConfig.StorageMask = "TST-#####";
                st.Seed.Trailers.Add(new SyveTro.Models.Trailer { ID = 9901, Name = "Admin test trailer" });
                // rows the phone already holds, changed on the server
                (st.Seed.Addresses[0].Line1, st.Seed.Addresses[0].Email) = ("2 Riverside Road", "office@riverside.example");
                (st.Seed.Lots[1].ContractID, st.Seed.Phases[2].ContractID, st.Seed.Bundles[2].ContractID, st.Seed.EmployeeRates[2].IsDefault) = (3, 3, 3, true);
            }
            try
            {
                Assert.Equal("Sync status: Idle", SyncNow(s));
                string strScreen = s.Render();
                Assert.Contains("Sync status: Idle", strScreen);
                Assert.Contains("Deliveries & Transfers", strScreen);
                Assert.DoesNotContain("Truck Loading", strScreen);
                Assert.Equal("TST-#####", Settings.ProductionDeliveryNote_StorageMask);
                Assert.Contains(DB.Load<Database.Models.Trailer>(), t => t.ID == 9901);
                // The changed rows are looked up by ID. Addresses[0] must be ID 1, Lots[1] ID 2,
                // Phases[2] ID 9, Bundles[2] ID 3 and EmployeeRates[2] ID 3 in the seed, so
                // reordering the seed breaks these checks.
                Assert.Contains(DB.Load<Database.Models.Address>(), a => a.ID == 1 && a.Line1 == "2 Riverside Road" && a.Email == "office@riverside.example");
                Assert.Equal((3, 3, 3, true), (DB.Load<Database.Models.Lot>().Single(l => l.ID == 2).ContractID, DB.Load<Database.Models.Phase>().Single(p => p.ID == 9).ContractID,
                    DB.Load<Database.Models.Bundle>().Single(b => b.ID == 3).ContractID, DB.Load<Database.Models.EmployeeHourlyRate>().Single(r => r.ID == 3).IsDefault));
                lock (st.Sync)
                {
                    var d = st.Seed;
                    // Compares the server's row count with the phone's, table by table, matched by
                    // position in the two arrays. Contracts and employees are counted through the
                    // store's methods rather than raw seed lists.
                    Assert.Equal(new[] { st.Contracts().Count, d.Processes.Count, st.Employees(false).Count, d.EmployeeRates.Count, d.CostCodes.Count,
                        d.Bundles.Count, d.Lots.Count, d.Phases.Count, d.ShippingAgents.Count, d.Facilities.Count, d.ItemLocations.Count, d.Trailers.Count,
                        d.Addresses.Count, d.ProductionPhotosHeadings.Count },
                        new[] { DB.Contracts.Count, DB.Processes.Count, DB.Employees.Count, DB.EmployeeHourlyRates.Count, DB.CostCodes.Count,
                        DB.Bundles.Count, DB.Lots.Count, DB.Phases.Count, DB.ShippingAgents.Count, DB.Facilities.Count, DB.ItemLocations.Count, DB.Trailers.Count,
                        DB.Addresses.Count, DB.ProductionPhotosHeadings.Count });
                }
            }
            finally
            {
                // Restores the seed using fixed values ("Riverside Road", contract 2, not default)
                // rather than saved ones, so these must match the seed's originals.
                lock (st.Sync)
                {
                    st.Seed.Capabilities.Add("Loading");
                    st.Seed.Config.ProductionDeliveryNoteConfig.StorageMask = strMask;
                    st.Seed.Trailers.RemoveAll(t => t.ID == 9901);
                    (st.Seed.Addresses[0].Line1, st.Seed.Addresses[0].Email) = ("Riverside Road", "site@riverside.example");
                    (st.Seed.Lots[1].ContractID, st.Seed.Phases[2].ContractID, st.Seed.Bundles[2].ContractID, st.Seed.EmployeeRates[2].IsDefault) = (2, 2, 2, false);
                }
                // Syncs the restored seed. The checks after finally confirm that Truck Loading is
                // back and that trailer 9901, once removed on the server, is gone from the phone
                // too.
                Assert.Equal("Sync status: Idle", SyncNow(s));
            }
            Assert.Contains("Truck Loading", s.Render());
            Assert.DoesNotContain(DB.Load<Database.Models.Trailer>(), t => t.ID == 9901);
        }

        [Fact]
        public void AWrongPasswordShowsAsTheSyncsErrorStatus()
        {
            var s = AppFixture.Start();
            string strUrl = Settings.SyncUrl, strUser = Settings.Username, strPassword = Settings.Password;
            try
            {
                s.Execute("toolbar Settings");
                // Only the password is changed and the URL stays good, so the error comes from the
                // server's login.
                s.Execute($"type {Field(s, "Password")} wrong");
                s.Execute("back");

                Assert.Equal("Sync status: Server error: Invalid username or password", SyncNow(s));
                // The failure also leaves SyncManager in Errored and the app on the main view.
                Assert.Equal(Server.SyncManager.SyncState.Errored, Server.SyncManager.State);
                Assert.Contains("(MainView)", s.Render());
            }
            finally
            {
                RestoreServer(s, strUrl, strUser, strPassword);
            }
        }

        [Fact]
        public void AnUnreachableServerOrAWrongPathShowsAsTheSyncsErrorStatus()
        {
            var s = AppFixture.Start();
            string strUrl = Settings.SyncUrl, strUser = Settings.Username, strPassword = Settings.Password;
            try
            {
                // Port 1 on loopback refuses the connection. Adding "/nowhere/" to the good URL
                // reaches the server on a path it answers with NotFound. Each case retypes only
                // the Sync URL.
                foreach (var (strBadUrl, strStatus) in new[] { ("http://127.0.0.1:1", "Connection refused (127.0.0.1:1)"),
                    (strUrl + "/nowhere/", "Server was not found at the configured address; check your sync URL (HTTP response: NotFound).") })
                {
                    s.Execute("toolbar Settings");
                    s.Execute($"type {Field(s, "Sync URL")} {strBadUrl}");
                    s.Execute("back");

                    Assert.Equal("Sync status: " + strStatus, SyncNow(s));
                    Assert.Equal(Server.SyncManager.SyncState.Errored, Server.SyncManager.State);
                    Assert.Contains("(MainView)", s.Render());
                }
            }
            finally
            {
                RestoreServer(s, strUrl, strUser, strPassword);
            }
        }

        [Fact]
        public void SyveTroRaisesUnauthorizedForAWrongPassword()
        {
            AppFixture.Start();
            var ws = new SyveTro.WebService(AppFixture.ServerUrl);

            // Calls SyveTro directly, without the app. The ThrowsAsync task is waited on
            // synchronously to get the exception and check its Code.
            var ex = Assert.ThrowsAsync<WebServiceExceptionUnauthorized>(() => ws.SessionOpenAsync("workshop", "wrong")).GetAwaiter().GetResult();

            Assert.Equal(ApiExceptionErrorCode.AuthenticationRequired, ex.Code);
        }

        [Fact]
        public void SyveTroRaisesNotFoundForAMissingRecord()
        {
            AppFixture.Start();
            var ws = new SyveTro.WebService(AppFixture.ServerUrl);
            // Opens a valid session first, so the failure below comes from the missing record
            // rather than from the login.
            ws.SessionOpenAsync("workshop", "workshop1").GetAwaiter().GetResult();
            try
            {
                // A new random Guid matches no delivery.
                var ex = Assert.ThrowsAsync<WebServiceExceptionNotFound>(() => ws.GetDeliveryItems(Guid.NewGuid())).GetAwaiter().GetResult();

                Assert.Equal(ApiExceptionErrorCode.RecordNotFound, ex.Code);
            }
            finally
            {
                // Closes the session even when the assertion fails.
                ws.SessionCloseAsync().GetAwaiter().GetResult();
            }
        }
    }
}
