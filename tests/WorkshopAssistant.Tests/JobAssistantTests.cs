/*
 * Drives the Job Assistant pages through the shared app, from the employee list, and checks each
 * action by reading the in-process server's store, comparing quantities with what the store held
 * before the test rather than with fixed values. Screen helpers find elements by their printed
 * text and act on the numbers printed beside them; store helpers take the store's Sync lock so
 * reads do not race the server's request handling. Arrange sets up server state before a page is
 * opened, so the page loads it. WithConfig changes the server's Job Assistant config, syncs it to
 * the phone, runs the test body and then restores and resyncs the old values even when the body
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using lansavik.WorkshopAssistant.Host;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.JobAssistant;
using SyveTro.Enums;
using SyveTro.Models;
using WorkshopServer;
using Xunit;

namespace lansavik.WorkshopAssistant.Tests
{
    /// <summary>
    /// Job Assistant (J1-J9 and the screen timeout), from the employee list as the main menu's button would open it.
    /// Employees: 1 Sam (supervisor), 2 Alice, 3 Bob, 4 Carl. Job ids are the seed's route steps (e.g. 5003 = item 1001
    /// "1B1" at Welding); each test uses its own steps and checks the server's store relative to what it held before.
    /// </summary>
    public class JobAssistantTests
    {
        #region Helpers

        /// <summary>
        /// ServerUrl stays null until Start has run, so a store helper used before any screen is
        /// opened starts the app and its server first.
        /// </summary>
        static Store St
        {
            get
            {
                if (AppFixture.ServerUrl == null) AppFixture.Start();
                return AppFixture.Store;
            }
        }

        static Screen OpenList()
        {
            Screen s = AppFixture.Open(() => new EmployeeListView());
            // Waits for the list's prompt before any element is looked up, so later finds do not
            // run against a page still loading.
            Assert.True(s.WaitFor("Select your employee"));
            return s;
        }

        /// <summary>Taps the first element showing strText (of that kind) and returns the reply and the new screen.</summary>
        static string Tap(Screen s, string strText, string strKind = null)
        {
            // Find returns -1 when nothing matches; the message prints the whole screen so a
            // failing step shows what was there instead.
            int n = s.Find(strText, strKind);
            Assert.True(n > 0, $"'{strText}' is not on the screen:\n{s.Render()}");
            // Rows are acted on with the row command and every other kind with tap.
            return s.Execute((strKind == "row" ? "row " : "tap ") + n);
        }

        /// <summary>A row tap at a person's pace: ItemSelector2 ignores a tap within 0.1 s of the one before (or of its creation).</summary>
        static string Row(Screen s, string strText)
        {
            // 150 ms is longer than the 0.1 s window, so two rows tapped in a row are both taken.
            Thread.Sleep(150);
            return Tap(s, strText, "row");
        }

        /// <summary>Opens an employee's actions page (shift operations are on in the seed config).</summary>
        static void Actions(Screen s, string strName)
        {
            Row(s, strName);
            // With shift operations on, a row tap opens the actions page rather than choosing the
            // employee, and the assert catches the other case.
            Assert.Contains("(EmployeeActionsView)", s.Render());
        }

        /// <summary>The number of the first element in a printed screen whose line contains strText.</summary>
        static int Num(string strScreen, string strText) =>
            int.Parse(strScreen.Split('\n').First(l => l.Length > 12 && l.Substring(12).Contains(strText)).Substring(0, 3));

        /// <summary>Types a quantity on the EnterQuantity keypad page and presses OK (each screen printed while it waits takes a second).</summary>
        static void Quantity(Screen s, int intQuantity)
        {
            // The quantity goes into element number 1 of the keypad page; the screen returned must
            // still be that page, or the assert prints it.
            string strScreen = s.Execute($"type 1 {intQuantity}");
            Assert.True(strScreen.Contains("(EnterQuantity)"), strScreen);
            // The OK button's number is read from the screen just printed by the typing, not
            // looked up again.
            s.Execute("tap " + Num(strScreen, "OK"));
        }

        /// <summary>
        /// The step is passed as the job's ProductionWorkOrderProcessID and the item as its
        /// ProductionWorkOrderContractID, which is how the store's jobs are matched in these tests.
        /// </summary>
        static Job J(int intStep, int intItem, int intQuantity) =>
            new Job { ProductionWorkOrderProcessID = intStep, ProductionWorkOrderContractID = intItem, Quantity = intQuantity };

        static int Held(Func<Store, List<Job>> list, int intStep)
        {
            // All jobs of one step in the chosen list are summed, so several jobs on the same step
            // count together, and a step with none gives 0.
            lock (St.Sync) return list(St).Where(j => j.ProductionWorkOrderProcessID == intStep).Sum(j => j.Quantity);
        }

        /// <summary>What the server has left of W201's two Welding jobs, 1B1 (5003) and 1B2 (5012).</summary>
        static (int, int) WeldingLeftOnW201()
        {
            lock (St.Sync)
            {
                var lstJobs = St.JobsFromWorkOrderBarcode("W201", new[] { 3 }).Jobs;
                // Single fails the test unless exactly one job of each step comes back from the
                // barcode lookup.
                return (lstJobs.Single(j => j.ProductionWorkOrderProcessID == 5003).Quantity, lstJobs.Single(j => j.ProductionWorkOrderProcessID == 5012).Quantity);
            }
        }

        static int Complete(int intStep)
        {
            // The step is looked up across every item's route; First fails the test if no route
            // step has that ID.
            lock (St.Sync) return St.Seed.Items.SelectMany(i => i.Route).First(r => r.ID == intStep).QuantityComplete;
        }

        static void Arrange(Action<Store> action)
        {
            // The whole action runs under one lock, so the server handles no request between its
            // steps.
            lock (St.Sync) action(St);
        }

        /// <summary>The badges printed after an employee's row, e.g. "image IconOnShift.png | image IconActiveJobs.png · 2".</summary>
        static string Badges(Screen s, string strName)
        {
            // The code reads each printed line as a number in its first three characters, a kind
            // from column 4 and text from column 12; shorter lines carry no element.
            var lst = s.Render().Split('\n').Where(l => l.Length > 12).ToList();
            int i = lst.FindIndex(l => l.Substring(12).StartsWith(strName));
            Assert.True(i >= 0, strName + " is not listed");
            // Badge lines follow their employee's row and are printed as tap elements, so
            // TakeWhile stops at the next row and only that employee's badges are joined.
            return string.Join(" | ", lst.Skip(i + 1).TakeWhile(l => l.Substring(4, 8).Trim() == "tap").Select(l => l.Substring(12)));
        }

        /// <summary>Runs body with the server's Job Assistant config changed and synced to the phone (as the app gets it), then puts it back.</summary>
        static void WithConfig(Action<JobAssistantConfig> change, Action body)
        {
            var cfg = St.Seed.Config.JobAssistantConfig;
            (JobSelectMethodEnum, bool, bool) old;
            lock (St.Sync)
            {
                // The old values are captured under the same lock as the change, so the restore
                // puts back exactly what held before.
                old = (cfg.JobSelectMethod, cfg.EnableShiftOperations, cfg.EnableNotesEditing);
                change(cfg);
            }
            // Synced before the body runs, so the phone's Settings already match the changed
            // config when the first page opens.
            SyncConfig();
            try { body(); }
            finally
            {
                // Restoring and resyncing in finally returns the config to its earlier values even
                // when an assertion in the body fails.
                lock (St.Sync) (cfg.JobSelectMethod, cfg.EnableShiftOperations, cfg.EnableNotesEditing) = old;
                SyncConfig();
            }
        }

        /// <summary>Syncs the config as Sync Now would, once no pass is running, so that no pass of this test's is left over for the next.</summary>
        static void SyncConfig()
        {
            var cfg = St.Seed.Config.JobAssistantConfig;
            Func<bool> idle = () => SyncManager.State != SyncManager.SyncState.Syncing;
            // Triggering only once no pass is running keeps this sync from merging into a pass
            // started by an earlier step.
            Assert.True(SpinWait.SpinUntil(idle, TimeSpan.FromSeconds(30)));
            SyncManager.TriggerSync(SyncManager.SyncComponents.Config);
            // Waiting until all three Settings equal the server's values and the state is no
            // longer Syncing means the config pass has ended before the test goes on.
            Assert.True(SpinWait.SpinUntil(() => Settings.JobAssistant_JobSelectMethod == cfg.JobSelectMethod && Settings.JobAssistant_EnableShiftOperations == cfg.EnableShiftOperations
                && Settings.JobAssistant_EnableNotesEditing == cfg.EnableNotesEditing && idle(), TimeSpan.FromSeconds(30)));
        }

        #endregion

        [Fact]
        public void J1_TheEmployeeListShowsEachActiveEmployeeWithShiftStateAndJobCounts()
        {
            // Carl gets an assigned job and an active one, so at least one row has badges and the
            // comparison below is not made against empty lists alone.
            Arrange(st => { st.AssignJobs(new JobAssignRequest { AssignedBy = 1, AssignedTo = new List<int> { 4 }, Jobs = new List<Job> { J(5023, 1003, 1) } }); st.StartJobs(4, new List<Job> { J(5031, 1004, 1) }); });
            Screen s = OpenList();

            // This employee is in the data but must not be listed.
            Assert.DoesNotContain("Dora Retired", s.Render());
            List<Employee> lstEmployees;
            // The expected badges are built from the server's own employee list, so the test holds
            // whatever earlier tests left.
            lock (St.Sync) lstEmployees = St.Employees(false);
            foreach (Employee e in lstEmployees)
            {
                var lst = new List<string>();
                // The list is built in the order the page must print it: shift or break first,
                // then the stopped, active and assigned counts, each left out when zero.
                if (e.IsOnShift) lst.Add(e.IsOnBreak ? "image IconOnBreak.png" : "image IconOnShift.png");
                if (e.StoppedJobCount > 0) lst.Add("image IconStoppedJobs.png · " + e.StoppedJobCount);
                if (e.ActiveJobCount > 0) lst.Add("image IconActiveJobs.png · " + e.ActiveJobCount);
                if (e.AssignedJobCount > 0) lst.Add("image IconAssignedJobs.png · " + e.AssignedJobCount);
                Assert.Contains($"{e.Name} · {e.Code}", s.Render());
                Assert.Equal(string.Join(" | ", lst), Badges(s, e.Name));
            }
            // Confirms that the job assigned above is shown, so the loop has checked at least one
            // non-empty badge.
            Assert.Contains("image IconAssignedJobs.png", Badges(s, "Carl Painter"));
        }

        [Fact]
        public void J2J3_AnEmployeeStartsAndEndsShiftAndBreak()
        {
            Screen s = OpenList();
            // The function re-reads the store at each call, so each assertion sees the state after
            // the latest tap.
            Func<Employee> carl = () => { lock (St.Sync) return St.Employees(false).First(e => e.ID == 4); };

            Actions(s, "Carl Painter");
            Assert.Contains("Off Shift", s.Render());
            Assert.Contains("Start Break (disabled)", s.Render());
            // Start Shift returns to the list, and the store and the list's badge both show the
            // change.
            Tap(s, "Start Shift", "tap");
            Assert.Contains("(EmployeeListView)", s.Render());
            Assert.True(carl().IsOnShift);
            Assert.StartsWith("image IconOnShift.png", Badges(s, "Carl Painter"));

            Actions(s, "Carl Painter");
            Assert.Contains("On Shift", s.Render());
            Tap(s, "Start Break", "tap");
            Assert.True(carl().IsOnBreak);
            Assert.StartsWith("image IconOnBreak.png", Badges(s, "Carl Painter"));

            Actions(s, "Carl Painter");
            Assert.Contains("On Break", s.Render());
            Tap(s, "End Break", "tap");
            Assert.False(carl().IsOnBreak);
            Actions(s, "Carl Painter");
            Tap(s, "End Shift", "tap");
            Assert.False(carl().IsOnShift);
            Assert.DoesNotContain("IconOn", Badges(s, "Carl Painter"));
        }

        [Fact]
        public void J4_JobsFoundByProcessAreStartedWithTheirQuantities()
        {
            // Baselines are the quantities Bob already has started on the two Welding steps.
            int intWeld1B1 = Held(st => st.StartedJobs(3), 5003), intWeld1B2 = Held(st => st.StartedJobs(3), 5012);
            Screen s = OpenList();
            Actions(s, "Bob Welder");
            Tap(s, "Start New Jobs", "tap");
            Assert.Contains("(ProcessListView)", s.Render());
            Row(s, "Welding");
            Tap(s, "Next", "button");
            Assert.Contains("(NewJobView)", s.Render());

            Row(s, "1B1 · B1 · C100 · Welding");
            Tap(s, "Add Multiple", "button");
            // Add Multiple with 2 on 1B1 and Add One on 1B2 make the expected rises 2 and 1.
            Quantity(s, 2);
            Row(s, "1B2 · B1 · C100 · Welding");
            Tap(s, "Add One", "button");
            string strScreen = s.Render();
            // Only the part after Selected Items is searched, because the same row text also
            // appears in the found list above it.
            Assert.Contains("2 · 1B1 · B1 · C100 · Welding", strScreen.Substring(strScreen.IndexOf("Selected Items")));
            Tap(s, "Start", "button");

            Assert.Contains("(EmployeeListView)", s.Render());
            Assert.Equal((intWeld1B1 + 2, intWeld1B2 + 1), (Held(st => st.StartedJobs(3), 5003), Held(st => st.StartedJobs(3), 5012)));
        }

        [Fact]
        public void J4_AWorkOrderBarcodeAddsTheJobsOfTheEmployeesLastProcess()
        {
            // With shift operations off the list has its own Scan bar; the process an employee last chose (on the
            // filter screen) decides which of the barcode's jobs are added, after asking how many. A second scan
            // offers and adds only what is left. 1B1 Drilling (5002) has 5 available, and no other test starts it.
            int intBefore = Held(st => st.StartedJobs(4), 5002);
            WithConfig(c => c.EnableShiftOperations = false, () =>
            {
                // The phone's employee and process records are read on the main thread, as the app
                // reads them.
                var emp = Phone.Main.Invoke(() => WorkshopAssistant.Database.Database.Employees.ToList().First(e => e.ID == 4));
                // Stores process 2 as Carl's last chosen process, which decides the barcode's
                // jobs; the finally block clears it so later tests start with none.
                Phone.Main.Invoke(() => SelectorStore.UpdateConfig(emp, null, WorkshopAssistant.Database.Database.Processes.ToList().First(p => p.ID == 2)));
                try
                {
                    Screen s = OpenList();
                    Assert.Contains("Scan (disabled)", s.Render());
                    Row(s, "Carl Painter");
                    Tap(s, "Scan", "button");
                    // The scan offers the 5 units available; choosing 2 leaves 3 in the found list
                    // and puts 2 in Selected Items.
                    Assert.Contains("entry   \"5\"", s.Execute("scan W201"));
                    Quantity(s, 2);
                    string strScreen = s.Render();
                    Assert.Contains("(NewJobView)", strScreen);
                    Assert.Contains("1B2 · B1 · C100 · To storage", strScreen);
                    Assert.DoesNotContain("1C1", strScreen);   // W202's item
                    Assert.Contains("row     3 · 1B1 · B1 · C100 · Drilling", strScreen.Substring(0, strScreen.IndexOf("Selected Items")));
                    Assert.Contains("row     2 · 1B1 · B1 · C100 · Drilling", strScreen.Substring(strScreen.IndexOf("Selected Items")));

                    Tap(s, "Scan", "button");
                    // The second scan offers only the 3 left; taking 2 more leaves 1 found and 4
                    // selected, so Start adds 4 to Carl's started units.
                    Assert.Contains("entry   \"3\"", s.Execute("scan W201"));
                    Quantity(s, 2);
                    strScreen = s.Render();
                    Assert.Contains("row     1 · 1B1 · B1 · C100 · Drilling", strScreen.Substring(0, strScreen.IndexOf("Selected Items")));
                    Assert.Contains("row     4 · 1B1 · B1 · C100 · Drilling", strScreen.Substring(strScreen.IndexOf("Selected Items")));
                    Tap(s, "Start", "button");
                    Assert.Contains("(EmployeeListView)", s.Render());
                }
                finally { Phone.Main.Invoke(() => SelectorStore.UpdateConfig(emp, null, null)); }
            });
            Assert.Equal(intBefore + 4, Held(st => st.StartedJobs(4), 5002));
        }

        [Fact]
        public void J4_AScannedQuantityUsedUpByOneJobAddsNothingMoreToAnotherAlreadyChosen()
        {
            // W201 has two Welding jobs, 1B1 (5003) then 1B2 (5012). With 1B2 chosen and one unit of 1B1 put back, a
            // scan for one unit takes that unit of 1B1 and leaves 1B2 as it was chosen. Nothing is started, so the
            // units stay available for J8's case.
            var (intAvailable1B1, intAvailable1B2) = WeldingLeftOnW201();
            WithConfig(c => c.EnableShiftOperations = false, () =>
            {
                var emp = Phone.Main.Invoke(() => WorkshopAssistant.Database.Database.Employees.ToList().First(e => e.ID == 2));
                Phone.Main.Invoke(() => SelectorStore.UpdateConfig(emp, null, WorkshopAssistant.Database.Database.Processes.ToList().First(p => p.ID == 3)));
                try
                {
                    Screen s = OpenList();
                    Row(s, "Alice Fitter");
                    Tap(s, "Scan", "button");
                    // With 3 and 2 the scan offers 5; asking for 4 takes all 3 of 1B1 and 1 of
                    // 1B2.
                    Assert.Contains($"entry   \"{intAvailable1B1 + intAvailable1B2}\"", s.Execute("scan W201"));
                    Quantity(s, intAvailable1B1 + 1);
                    Row(s, $"{intAvailable1B1} · 1B1 · B1 · C100 · Welding");
                    // Removing one unit of 1B1 leaves 2 of it selected and puts 1 back in the
                    // found list.
                    Tap(s, "Remove One", "button");
                    Tap(s, "Scan", "button");
                    // What is left is the unit of 1B1 put back plus 1 of 1B2, which equals the 2
                    // of 1B2 in the example.
                    Assert.Contains($"entry   \"{intAvailable1B2}\"", s.Execute("scan W201"));
                    Quantity(s, 1);
                    string strScreen = s.Render();
                    Assert.Contains($"row     {intAvailable1B2 - 1} · 1B2 · B1 · C100 · Welding", strScreen.Substring(0, strScreen.IndexOf("Selected Items")));
                    // The one scanned unit is taken from 1B1, which comes first, so 1B2 still
                    // shows 1 found and 1 selected as chosen before.
                    Assert.Contains("row     1 · 1B2 · B1 · C100 · Welding", strScreen.Substring(strScreen.IndexOf("Selected Items")));
                }
                finally { Phone.Main.Invoke(() => SelectorStore.UpdateConfig(emp, null, null)); }
            });
        }

        [Fact]
        public void J4_AScanFromTheListWorksWithTheSelectionsFileLeftEmptyAndEndsOnBack()
        {
            // an interrupted save can leave the last choices' file empty; the app reads it at start (Load, as then)
            AppFixture.Start();
            // The file is emptied and the non-public static Load is called through reflection, so
            // the selector store reads the empty file as the app would at start.
            File.WriteAllText(Path.Combine(AppFixture.DataFolder, "UserSelections.json"), "");
            typeof(SelectorStore).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            WithConfig(c => c.EnableShiftOperations = false, () =>
            {
                Screen s = OpenList();
                Row(s, "Alice Fitter");
                // Scan opens the camera scanner page instead of failing on the empty file.
                Assert.Contains("(CameraBarcodeScanner)", Tap(s, "Scan", "button"));
                string strScreen = s.Execute("back");
                Assert.Contains("(EmployeeListView)", strScreen);
                // Going back ends on the list with Scan disabled again.
                Assert.Contains("Scan (disabled)", strScreen);
            });
        }

        [Fact]
        public void J4_TheFilterScreenLoadsTheContractsLookupsAndFindsJobs()
        {
            // Baseline of Sam's started units on the step the filter finds.
            int intBefore = Held(st => st.StartedJobs(1), 5041);
            WithConfig(c => c.JobSelectMethod = JobSelectMethodEnum.Filtered, () =>
            {
                Screen s = OpenList();
                Actions(s, "Sam Supervisor");
                Tap(s, "Start New Jobs", "tap");
                Assert.Contains("(AdvancedSearchEntryView)", s.Render());
                // Accept stays disabled until contract and process are chosen; each picker is the
                // element just after its label.
                Assert.Contains("Accept (disabled)", s.Render());
                s.Execute($"pick {s.Find("Contract:") + 1} C200");
                s.Execute($"pick {s.Find("Process:") + 1} Cutting");
                Tap(s, "Select", "button");
                // After Select the mark and work order pickers list only the choices for C200
                // Cutting.
                Assert.Contains("[All] | [None] | 2G1 | 2P1", s.Render());
                Assert.Contains("[All] | WO203", s.Render());
                s.Execute($"pick {s.Find("Mark:") + 1} 2P1");
                Tap(s, "Accept", "button");

                Assert.Contains("(NewJobView)", s.Render());
                // Exactly one row is printed, the job matching the chosen mark.
                Assert.Equal(1, s.Render().Split('\n').Count(l => l.Contains(" row ")));
                Row(s, "2P1 · B3 · C200 · Cutting");
                Tap(s, "Add Multiple", "button");
                Quantity(s, 3);
                Tap(s, "Start", "button");
            });
            Assert.Equal(intBefore + 3, Held(st => st.StartedJobs(1), 5041));
        }

        [Fact]
        public void J4_FreeTextSearchFindsJobsByMarkName()
        {
            // 1C1 Welding (5022) has 2 available, and no other test starts it: one is chosen before the search.
            int intBefore = Held(st => st.StartedJobs(3), 5021), intWeld = Held(st => st.StartedJobs(3), 5022);
            Screen s = OpenList();
            Actions(s, "Bob Welder");
            Tap(s, "Start New Jobs", "tap");
            Row(s, "Welding");
            Tap(s, "Next", "button");
            Row(s, "1C1 · B2 · C100 · Welding");
            // One of the two available units of 1C1 Welding is chosen before the search, to show
            // the search keeps it.
            Tap(s, "Add One", "button");
            Tap(s, "Search", "button");
            Assert.Contains("(SearchEntryView)", s.Render());
            // Marks are entered as a comma separated list.
            s.Execute($"type {s.Find("Marks:") + 1} 1C1, 2G1");
            Tap(s, "Search", "button");

            string strScreen = s.Render();
            Assert.Contains("(NewJobView)", strScreen);
            Assert.Contains("1C1 · B2 · C100 · Cutting", strScreen);
            Assert.Contains("2G1 · B3 · C200", strScreen);
            Assert.DoesNotContain("1B1", strScreen);
            // The found list still shows the 1 unit of Welding left, no row is marked as selected
            // and Add One stays disabled until a row is tapped.
            Assert.Contains("row     1 · 1C1 · B2 · C100 · Welding\n", strScreen.Substring(0, strScreen.IndexOf("Selected Items")));
            Assert.DoesNotContain("(selected)", strScreen);
            Assert.Contains("Add One (disabled)", strScreen);
            Row(s, "1C1 · B2 · C100 · Cutting");
            Tap(s, "Add One", "button");
            Tap(s, "Start", "button");
            // Each step rises by one: Cutting from the found list and Welding from before the
            // search.
            Assert.Equal((intBefore + 1, intWeld + 1), (Held(st => st.StartedJobs(3), 5021), Held(st => st.StartedJobs(3), 5022)));
        }

        [Fact]
        public void J4_InFinishModeTheChosenJobsAreFinished()
        {
            // The setting is kept and restored in finally, so later tests start jobs rather than
            // finishing them.
            bool blnFinish = Settings.JobAssistant_FinishAssigned;
            int intBefore = Complete(5006);
            try
            {
                Settings.JobAssistant_FinishAssigned = true;
                Screen s = OpenList();
                Actions(s, "Sam Supervisor");
                Tap(s, "Start New Jobs", "tap");
                Row(s, "Delivery to site");
                Tap(s, "Next", "button");
                Assert.Contains("== Finish Jobs ==", s.Render());
                Row(s, "1B1 · B1 · C100 · Delivery to site");
                Tap(s, "Add One", "button");
                Tap(s, "Finish", "button");
                Assert.Contains("(EmployeeListView)", s.Render());
            }
            finally { Settings.JobAssistant_FinishAssigned = blnFinish; }
            // Finishing adds the chosen unit to the step's completed quantity.
            Assert.Equal(intBefore + 1, Complete(5006));
        }

        [Fact]
        public void J5_CurrentJobsAreFinishedWithNotes()
        {
            Arrange(st => st.StartJobs(2, new List<Job> { J(5042, 1005, 3) }));
            // Baselines are read after Arrange, so they include the 3 units just started.
            int intStarted = Held(st => st.StartedJobs(2), 5042), intComplete = Complete(5042);
            Screen s = OpenList();
            Actions(s, "Alice Fitter");
            Tap(s, "Current Jobs", "tap");
            Assert.Contains("(CurrentJobListView)", s.Render());
            Assert.Contains("Finish (disabled)", s.Render());

            Row(s, "2P1 · B3 · C200 · Drilling");
            Tap(s, "Add Multiple", "button");
            Quantity(s, 2);
            Tap(s, "Finish", "button");
            Assert.Contains("(EditJobNotesView)", s.Render());
            Assert.Contains("2 · 2P1 · B3 · C200 · Drilling", s.Render());
            // An empty notes entry prints as two quote marks.
            s.Execute($"type {s.Find("\"\"", "entry")} holes deburred");
            Tap(s, "Finish Jobs", "button");

            Assert.Contains("(CurrentJobListView)", s.Render());
            // Finishing 2 moves them from Alice's started units to the step's completed quantity.
            Assert.Equal((intStarted - 2, intComplete + 2), (Held(st => st.StartedJobs(2), 5042), Complete(5042)));
            // The notes are read from the job that remains started on that step.
            lock (St.Sync) Assert.Equal("holes deburred", St.StartedJobs(2).First(j => j.ProductionWorkOrderProcessID == 5042).Notes);
        }

        [Fact]
        public void J5_WithoutNotesEditingCurrentJobsAreStoppedAndCancelledAtOnce()
        {
            Arrange(st => st.StartJobs(2, new List<Job> { J(5004, 1001, 2), J(5014, 1002, 1) }));
            // Baselines are read after Arrange, so both steps hold at least the units just
            // started.
            int intPaint = Held(st => st.StartedJobs(2), 5004), intDel = Held(st => st.StartedJobs(2), 5014), intStopped = Held(st => st.StoppedJobs(2), 5004);
            WithConfig(c => c.EnableNotesEditing = false, () =>
            {
                Screen s = OpenList();
                Actions(s, "Alice Fitter");
                Tap(s, "Current Jobs", "tap");
                Row(s, "1B1 · B1 · C100 · Painting");
                Tap(s, "Add One", "button");
                Tap(s, "Stop", "button");
                Assert.Contains("(CurrentJobListView)", s.Render());
                // Stop moves one unit from Alice's started units to her stopped ones.
                Assert.Equal((intPaint - 1, intStopped + 1), (Held(st => st.StartedJobs(2), 5004), Held(st => st.StoppedJobs(2), 5004)));

                Row(s, "1B2 · B1 · C100 · Delivery to site");
                Tap(s, "Add One", "button");
                Tap(s, "Cancel Job", "button");
                Assert.Equal(intDel - 1, Held(st => st.StartedJobs(2), 5014));
                // Cancelling removes the unit from the started units and its row leaves the page.
                Assert.DoesNotContain("1B2 · B1 · C100 · Delivery to site", s.Render());
            });
        }

        [Fact]
        public void J6_StoppedJobsAreRestarted()
        {
            // Sam gets 2 units of the step started and then stopped, so there are stopped units to
            // restart.
            Arrange(st => { st.StartJobs(1, new List<Job> { J(5043, 1005, 2) }); st.StopJobs(1, new List<Job> { J(5043, 1005, 2) }); });
            int intStopped = Held(st => st.StoppedJobs(1), 5043), intStarted = Held(st => st.StartedJobs(1), 5043);
            Screen s = OpenList();
            Actions(s, "Sam Supervisor");
            Tap(s, "Restart Stopped Jobs", "tap");
            Assert.Contains("(StartStoppedJobView)", s.Render());
            Row(s, "2P1 · B3 · C200 · Off-site storage");
            Tap(s, "Add Multiple", "button");
            Quantity(s, 2);
            Tap(s, "Start", "button");
            Assert.Contains("(EmployeeListView)", s.Render());
            // Restarting 2 moves them from stopped back to started.
            Assert.Equal((intStopped - 2, intStarted + 2), (Held(st => st.StoppedJobs(1), 5043), Held(st => st.StartedJobs(1), 5043)));
        }

        [Fact]
        public void J7_AssignedJobsAreStarted()
        {
            Arrange(st => st.AssignJobs(new JobAssignRequest { AssignedBy = 1, AssignedTo = new List<int> { 2 }, Jobs = new List<Job> { J(5005, 1001, 2) } }));
            int intStarted = Held(st => st.StartedJobs(2), 5005);
            Screen s = OpenList();
            Actions(s, "Alice Fitter");
            Tap(s, "Start Assigned Jobs", "tap");
            Assert.Contains("(StartAssignedJobView)", s.Render());
            Row(s, "1B1 · B1 · C100 · To storage");
            Tap(s, "Add Multiple", "button");
            Quantity(s, 2);
            Tap(s, "Start", "button");
            Assert.Contains("(EmployeeListView)", s.Render());
            // Starting the 2 assigned units clears the step from Alice's assigned jobs and adds
            // them to her started units.
            Assert.Equal((0, intStarted + 2), (Held(st => st.AssignedJobs(2), 5005), Held(st => st.StartedJobs(2), 5005)));
        }

        [Fact]
        public void J8_ASupervisorAssignsJobsToSeveralEmployees()
        {
            Screen s = OpenList();
            Actions(s, "Sam Supervisor");
            Tap(s, "Assign Jobs", "tap");
            Assert.Contains("(AssignEmployeeView)", s.Render());
            Assert.Contains("Assign Work (disabled)", s.Render());
            Row(s, "Bob Welder");
            Row(s, "Carl Painter");
            // A tapped employee row is printed as marked.
            Assert.Contains("(marked)", s.Render().Split('\n').First(l => l.Contains("Bob Welder")));
            Tap(s, "Assign Work", "button");
            Row(s, "Painting");
            Tap(s, "Next", "button");
            Assert.Contains("(AssignNewJobView)", s.Render());
            Assert.Contains("Bob Welder, Carl Painter", s.Render());

            Tap(s, "Toggle Select", "menu");          // the row menu turns multi-select on: rows are ticked one by one
            Assert.Contains("Add All", s.Render());
            Row(s, "1B1 · B1 · C100 · Painting");
            Row(s, "2G1 · B3 · C200 · Painting");
            Assert.Equal(2, s.Render().Split('\n').Count(l => l.Contains(" row ") && l.EndsWith("(marked)")));
            // The available count is the first word of the row's text.
            int intAvailable = int.Parse(s.Render().Split('\n').First(l => l.Contains("1B1 · B1")).Substring(12).Split(' ')[0]);
            Tap(s, "Add All", "button");              // every unit of each ticked row
            Row(s, $"{intAvailable} · 1B1 · B1 · C100 · Painting");
            Tap(s, "Remove One", "button");           // one unit of the ticked selected row goes back, twice
            string strScreen = Tap(s, "Remove One", "button");
            Assert.Contains("row     2 · 1B1 · B1 · C100 · Painting", strScreen.Substring(0, strScreen.IndexOf("Selected Items")));
            // With all units selected, two Remove One taps leave 2 found and the rest selected.
            Assert.Contains($"row     {intAvailable - 2} · 1B1 · B1 · C100 · Painting", strScreen.Substring(strScreen.IndexOf("Selected Items")));

            Tap(s, "Search", "button");               // the found jobs show what is not selected yet
            s.Execute($"type {s.Find("Marks:") + 1} 1B1");
            strScreen = Tap(s, "Search", "button");
            // The search lists only the 2 units not yet selected.
            Assert.Contains("row     2 · 1B1 · B1 · C100 · Painting", strScreen.Substring(0, strScreen.IndexOf("Selected Items")));

            Tap(s, "Scan", "button");                 // W201 offers the 2 units of 1B1 Painting left
            Assert.Contains("entry   \"2\"", s.Execute("scan W201"));
            Quantity(s, 1);
            strScreen = s.Render();
            Assert.Contains("row     1 · 1B1 · B1 · C100 · Painting", strScreen.Substring(0, strScreen.IndexOf("Selected Items")));
            // Taking 1 of the 2 offered leaves 1 found and all but 1 selected.
            Assert.Contains($"row     {intAvailable - 1} · 1B1 · B1 · C100 · Painting", strScreen.Substring(strScreen.IndexOf("Selected Items")));
            strScreen = Tap(s, "Assign", "button");
            Assert.True(strScreen.Contains("(EmployeeListView)"), strScreen);
            foreach (int intEmp in new[] { 3, 4 })
                Assert.Equal((intAvailable - 1, 1), (Held(st => st.AssignedJobs(intEmp), 5004), Held(st => st.AssignedJobs(intEmp), 5033)));
        }

        [Fact]
        public void J8_AScannedQuantityUsedUpByOneJobAssignsNothingMoreOfAnotherAlreadyChosen()
        {
            // as in J4: W201's Welding jobs 1B1 (5003) then 1B2 (5012), with 1B2 chosen and one unit of 1B1 put back
            var (intAvailable1B1, intAvailable1B2) = WeldingLeftOnW201();
            // Bob's assigned units on both steps before the test, since earlier tests may have
            // assigned some.
            int intBefore1B1 = Held(st => st.AssignedJobs(3), 5003), intBefore1B2 = Held(st => st.AssignedJobs(3), 5012);
            Screen s = OpenList();
            Actions(s, "Sam Supervisor");
            Tap(s, "Assign Jobs", "tap");
            Row(s, "Bob Welder");
            Tap(s, "Assign Work", "button");
            Row(s, "Welding");
            Tap(s, "Next", "button");
            Tap(s, "Scan", "button");
            Assert.Contains($"entry   \"{intAvailable1B1 + intAvailable1B2}\"", s.Execute("scan W201"));
            Quantity(s, intAvailable1B1 + 1);
            Row(s, $"{intAvailable1B1} · 1B1 · B1 · C100 · Welding");
            Tap(s, "Remove One", "button");
            Tap(s, "Scan", "button");
            Assert.Contains($"entry   \"{intAvailable1B2}\"", s.Execute("scan W201"));
            Quantity(s, 1);
            string strScreen = s.Render();
            Assert.Contains($"row     {intAvailable1B2 - 1} · 1B2 · B1 · C100 · Welding", strScreen.Substring(0, strScreen.IndexOf("Selected Items")));
            Assert.Contains("row     1 · 1B2 · B1 · C100 · Welding", strScreen.Substring(strScreen.IndexOf("Selected Items")));
            Assert.Contains("(EmployeeListView)", Tap(s, "Assign", "button"));
            // 1B1 ends with all its available units assigned, since the unit put back is taken by
            // the second scan, and 1B2 with the one unit chosen first.
            Assert.Equal((intBefore1B1 + intAvailable1B1, intBefore1B2 + 1), (Held(st => st.AssignedJobs(3), 5003), Held(st => st.AssignedJobs(3), 5012)));
        }

        [Fact]
        public void J9_ASupervisorClearsTheAssignedWorkOfTheChosenEmployees()
        {
            // Both Bob and Carl have assigned work, so the clear can be seen to touch only the
            // chosen employee.
            Arrange(st => st.AssignJobs(new JobAssignRequest { AssignedBy = 1, AssignedTo = new List<int> { 3, 4 }, Jobs = new List<Job> { J(5006, 1001, 1) } }));
            Screen s = OpenList();
            Actions(s, "Sam Supervisor");
            Tap(s, "Assign Jobs", "tap");
            Row(s, "Bob Welder");
            Tap(s, "Clear Assigned Work", "button");
            // After clearing, the button is disabled again.
            Assert.Contains("Clear Assigned Work (disabled)", s.Render());
            lock (St.Sync)
            {
                Assert.Empty(St.AssignedJobs(3));
                Assert.NotEmpty(St.AssignedJobs(4));
            }
            // Bob's row must end at his code with no badge after it; the appended newline lets the
            // match work when it is the screen's last line.
            Assert.Contains("Bob Welder · WLD3\n", s.Render() + "\n");
        }

        [Fact]
        public void AfterTheScreenTimeoutJobScreensGoBackToTheEmployeeList()
        {
            Screen s = OpenList();
            try
            {
                // A 2 second timeout set on the main thread; the finally block restores it from
                // Settings.ScreenTimeout.
                Phone.Main.Invoke(() => ScreenTimeoutManager.Expiry = TimeSpan.FromSeconds(2));
                Actions(s, "Bob Welder");
                Tap(s, "Start New Jobs", "tap");
                Assert.Contains("(ProcessListView)", s.Render());
                // Waits up to 10 seconds for the return to the list.
                Assert.True(s.WaitFor("(EmployeeListView)", TimeSpan.FromSeconds(10)));
            }
            finally { Phone.Main.Invoke(() => ScreenTimeoutManager.Expiry = TimeSpan.FromSeconds(Settings.ScreenTimeout)); }
        }

        [Fact]
        public void NothingChosenLeavesTheActionsDisabled()
        {
            Screen s = OpenList();
            Actions(s, "Bob Welder");
            Tap(s, "Start New Jobs", "tap");
            // Tapping a disabled button replies with text saying it is disabled, so Next does
            // nothing before a process is chosen.
            Assert.Contains("is disabled", Tap(s, "Next", "button"));
            Row(s, "Drilling");
            Tap(s, "Next", "button");
            Assert.Contains("(NewJobView)", s.Render());
            Assert.Contains("is disabled", Tap(s, "Start", "button"));
            Assert.Contains("Add One (disabled)", s.Render());
        }

        [Fact]
        public void AQuantityOutsideOneToTheAvailableIsRefused()
        {
            Screen s = OpenList();
            Actions(s, "Bob Welder");
            Tap(s, "Start New Jobs", "tap");
            Row(s, "Drilling");
            Tap(s, "Next", "button");
            Row(s, "2P1 · B3 · C200 · Drilling");
            int intAvailable = int.Parse(s.Render().Split('\n').First(l => l.Contains("2P1 · B3")).Substring(12).Split(' ')[0]);
            string strScreen = Tap(s, "Add Multiple", "button");
            Assert.Contains($"entry   \"{intAvailable}\"", strScreen);
            foreach (int intBad in new[] { intAvailable + 1, 0 })
                Assert.Contains("OK (disabled)", s.Execute($"type 1 {intBad}"));
            s.Execute("back");
            Assert.Contains("(NewJobView)", s.Render());
            // Going back without OK chooses nothing, so Start stays disabled.
            Assert.Contains("Start (disabled)", s.Render());
        }

        [Fact]
        public void TheEmployeeListShowsAServerRefusalAsAnAlert()
        {
            OpenList();   // an earlier visit: its server session must not outlive it
            string strPassword = Settings.Password;
            try
            {
                // The wrong password is set before a fresh list page is opened, so its sign-in is
                // refused; finally restores it.
                Settings.Password = "wrong";
                Screen s = AppFixture.Open(() => new EmployeeListView());
                Dialog dlg = s.Dialog;
                Assert.NotNull(dlg);
                Assert.Equal("Error", dlg.Title);
                Assert.Contains("Invalid username or password", dlg.Message);
                s.Answer("OK");
            }
            finally { Settings.Password = strPassword; }
        }

        [Fact]
        public void AServerRefusalIsShownAsAnAlertAndTheSelectionIsKept()
        {
            Screen s = OpenList();
            Actions(s, "Bob Welder");
            Tap(s, "Start New Jobs", "tap");
            Row(s, "To port");
            Tap(s, "Next", "button");
            Row(s, "2G1 · B3 · C200 · To port");
            Tap(s, "Add One", "button");
            // After the row was chosen, Carl starts every available unit of the step, summed
            // across all jobs with no filter, so none is left when Bob's Start reaches the server.
            Arrange(st => st.StartJobs(4, new List<Job> { J(5034, 1004, st.AvailableJobs(null, null, null, null, null, null, null, null, new int[0]).Where(j => j.ProductionWorkOrderProcessID == 5034).Sum(j => j.Quantity)) }));

            Tap(s, "Start", "button");
            Dialog dlg = s.Dialog;
            Assert.NotNull(dlg);
            // The server's refusal is shown with its reason and the page keeps the selection.
            Assert.Equal(("Error", "Server error: Job 5034 of item C1004: 1 asked for, but only 0 available."), (dlg.Title, dlg.Message));
            s.Answer("OK");
            Assert.Contains("(NewJobView)", s.Render());
            // The refused start leaves Bob with no started units on that step.
            Assert.Equal(0, Held(st => st.StartedJobs(3), 5034));
        }
    }
}
