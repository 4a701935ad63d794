/*
 * Builds a set of jobs for one employee to start, or to finish when the finish-assigned setting is
 * on, and sends that set to the web service. Jobs come from a barcode scan, a plain or filtered
 * search, or the available jobs of the current process. Init picks the source from its InitData;
 * ReverseInit picks it from the type of data a pushed page returns. Each result replaces
 * JobsSource, while SelectedJobs persists across searches. Barcode results can fill SelectedJobs
 * automatically through AddJob, which merges quantities into matching entries. DoStart posts
 * SelectedJobs and, on success, clears it and returns to the employee list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Controls;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.ViewModels.DocumentViewer;
using lansavik.WorkshopAssistant.Views.DocumentViewer;
using lansavik.WorkshopAssistant.Views.JobAssistant;
using SyveTro.Enums;
using SyveTro.JsonModels;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    public class NewJobViewModel : BaseViewModel
    {
        #region Public Classes

        /// <summary>
        /// Navigation data for this page. Init uses Barcode if it is non-empty, otherwise Params,
        /// otherwise loads the jobs of Process. Process may be null.
        /// </summary>
        public class InitData
        {
            public InitData(Employee eEmployee, Process pProcess = null, String strBarcode = null, AdvancedSearchParams aspParams = null)
            {
                this.Employee = eEmployee;
                this.Process = pProcess;
                this.Barcode = strBarcode;
                this.Params = aspParams;
            }

            public Employee Employee;
            public Process Process;
            public String Barcode;
            public AdvancedSearchParams Params;
        }

        #endregion
        #region Public Properties

        public Employee CurrentEmployee
        {
            get { return this.m_eCurrentEmployee; }
            private set { this.m_eCurrentEmployee = value; this.NotifyPropertyChanged(); }
        }

        public Process CurrentProcess
        {
            get { return this.m_pCurrentProcess; }
            private set { this.m_pCurrentProcess = value; this.NotifyPropertyChanged(); }
        }

        /// <summary>
        /// The title and button text follow the finish-assigned setting, which also decides the web
        /// call DoStart makes.
        /// </summary>
        public String ViewTitle
        {
            get { return Settings.JobAssistant_FinishAssigned ? "Finish Jobs" : "Start Jobs"; }
        }

        public String StartButtonText
        {
            get { return Settings.JobAssistant_FinishAssigned ? "Finish" : "Start"; }
        }

        public Boolean CanScanCommand
        {
            get { return Settings.JobAssistant_EnableCameraScannerItem; }
        }

        public ObservableCollection<Job> JobsSource
        {
            get { return this.m_ocJobsSource; }
            private set { this.m_ocJobsSource = value; this.NotifyPropertyChanged(); }
        }

        public Boolean OperationsEnabled
        {
            get
            {
                return this.m_blnOperationsEnabled;
            }
            set
            {
                // Only a real change raises the notification and re-evaluates StartCommand, whose
                // predicate reads the backing field.
                if (!Object.Equals(this.m_blnOperationsEnabled, value))
                {
                    this.m_blnOperationsEnabled = value;
                    this.NotifyPropertyChanged();
                    this.StartCommand.ChangeCanExecute();
                }
            }
        }

        public JobGrouped SelectedJobGroup
        {
            get { return this.m_jgSelectedJobGroup; }
            set
            {
                // No property change is raised here. The setter only makes DocumentsCommand
                // re-check that a group is selected.
                this.m_jgSelectedJobGroup = value;
                this.DocumentsCommand.ChangeCanExecute();
            }
        }

        public Command ScanCommand { get; }
        public Command DocumentsCommand { get; }
        public Command SearchCommand { get; }
        public Command StartCommand { get; }

        /// <summary>
        /// Survives every search on this page. Each result replaces JobsSource but leaves this list
        /// alone until DoStart succeeds.
        /// </summary>
        public ObservableCollection<Job> SelectedJobs { get; } = new ObservableCollection<Job>();

        #endregion
        #region Constructors

        public NewJobViewModel() : base()
        {
            this.ScanCommand = new Command(DoScan, () => this.CanScanCommand);
            // Documents need a selected group, the drawing viewer licence and the server's
            // document viewer capability. OnLicenceStateUpdated re-checks this when the licence
            // changes.
            this.DocumentsCommand = new Command(DoDocuments, () => this.SelectedJobGroup != null && LicenceManager.LicenseDrawingViewer && SyncManager.Capabilities.DocumentViewer);
            this.SearchCommand = new Command(DoSearch);
            // Start needs operations enabled, and in finish mode also the allow-finish setting.
            // For example, finish mode with finishing not allowed keeps it disabled.
            this.StartCommand = new Command(DoStart, () => this.m_blnOperationsEnabled && (!Settings.JobAssistant_FinishAssigned || Settings.JobAssistant_AllowFinish));
        }

        #endregion
        #region Life Cycle

        protected override async void Init(object initData)
        {
            InitData idData = initData as InitData;
            if (idData != null)
            {
                this.CurrentEmployee = idData.Employee;
                this.CurrentProcess = idData.Process;
                if (!String.IsNullOrEmpty(idData.Barcode))
                {
                    await PerformBarcodeSearch(idData.Barcode);
                }
                else if (idData.Params != null)
                {
                    await PerformFilteredSearch(idData.Params);
                }
                else
                {
                    await this.PopulateJobs();
                }
            }
        }

        protected override async void ReverseInit(Object returnedData)
        {
            // Data returned by a page pushed from here is routed by its type. A string is a
            // scanned barcode, JobSearchParams come from the plain search and AdvancedSearchParams
            // from the filtered one. Any other value is ignored.
            String strResult = returnedData as String;
            if (strResult != null)
            {
                await PerformBarcodeSearch(strResult);
                return;
            }

            JobSearchParams jspParams = returnedData as JobSearchParams;
            if (jspParams != null)
            {
                await PerformSearch(jspParams);
                return;
            }

            AdvancedSearchParams aspParams = returnedData as AdvancedSearchParams;
            if (aspParams != null)
            {
                await PerformFilteredSearch(aspParams);
                return;
            }
        }

        protected override async void OnScreenTimeout()
        {
            // An idle timeout leaves this page for the employee list without sending the
            // selection.
            await PopToPage<EmployeeListView>();
        }

        protected override void OnLicenceStateUpdated()
        {
            this.DocumentsCommand?.ChangeCanExecute();
        }

        #endregion

        #region Event Handlers

        private async void DoScan()
        {
            String strScan = await ScannerManager.ManualScan();

            // A null result means no scan took place, so no search runs.
            if (strScan != null)
            {
                await PerformBarcodeSearch(strScan);
            }
        }

        private async void DoDocuments()
        {
            if (this.SelectedJobGroup != null)
            {
                await PushPage<DocumentSearchView>(new DocumentSearchViewModel.InitData(this.SelectedJobGroup.ContractID, this.SelectedJobGroup.PhaseID, this.SelectedJobGroup.MarkName, true));
            }
        }

        /// <summary>
        /// Deducts the quantity already selected from each job in place, clamped at zero, and
        /// returns the total left for jobs of the given process. For example, a job of 5 with
        /// matching selections of 2 and 1 is left with 2, and one with selections totalling 7 drops
        /// to 0. It changes the jobs it is given, which is why its caller passes copies.
        /// </summary>
        private Int32 RemoveAlreadySelectedJobs(List<Job> lstJobs, Int32 intProcessID)
        {
            Int32 intQuantity;
            Int32 intTotalProcessQuantity = 0;
            foreach (Job jb in lstJobs)
            {
                intQuantity = 0;
                foreach (Job jbSelected in this.SelectedJobs)
                {
                    if (jbSelected.Match(jb))
                    {
                        intQuantity += jbSelected.Quantity;
                    }
                }

                if (intQuantity > jb.Quantity)
                {
                    jb.Quantity = 0;
                }
                else
                {
                    jb.Quantity -= intQuantity;
                }

                if (jb.ProcessID == intProcessID)
                {
                    intTotalProcessQuantity += jb.Quantity;
                }
            }
            return intTotalProcessQuantity;
        }

        private async void DoSearch()
        {
            // Both search pages send their parameters back through ReverseInit. Any other select
            // method opens nothing.
            switch (Settings.JobAssistant_JobSelectMethod)
            {
                case SyveTro.Enums.JobSelectMethodEnum.Original:
                    await this.PushPage<SearchEntryView>(new SearchEntryViewModel.InitData(this.m_eCurrentEmployee));
                    break;
                case SyveTro.Enums.JobSelectMethodEnum.Filtered:
                    await this.PushPage<AdvancedSearchEntryView>(new AdvancedSearchEntryViewModel.InitData(this.m_eCurrentEmployee, true));
                    break;
            }
        }

        private async void DoStart()
        {
            // An expired licence stops the submission before anything changes, so the selection
            // stays intact.
            if (LicenceManager.Licensing.LicenseState == Existco.Licensing.LicenseStatus.Expired)
            {
                await DisplayAlert("Error", "Could not process jobs - License expired", "OK"); 
                return;
            }

            SetLoadingRunning(Settings.JobAssistant_FinishAssigned ? "Finishing Jobs..." : "Starting Jobs...");

            // The list is cleared while the request runs. On failure it stays empty and
            // SelectedJobs is kept, so a new search and another start can follow.
            this.JobsSource = null;

            try
            {
                using (WebService wsService = await WebService.Create())
                {
                    if (Settings.JobAssistant_FinishAssigned)
                    {
                        await wsService.JobsFinish(this.m_eCurrentEmployee.ID, Job.SaveForWebService(this.SelectedJobs));
                    }
                    else
                    {
                        await wsService.JobsStart(this.m_eCurrentEmployee.ID, Job.SaveForWebService(this.SelectedJobs));
                    }
                }

                // The selection is cleared and the page left only after the web call returns
                // without throwing.
                this.SelectedJobs.Clear();
                await PopToPage<EmployeeListView>();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the process the jobs are meant for: the page's process if given, else the one
        /// stored for the employee in the selector store, and -1 when the store entry has none.
        /// </summary>
        private Int32 GetProcessID()
        {
            if (this.CurrentProcess != null)
            {
                return this.CurrentProcess.ID;
            }
            else
            {
                SelectorStore.StoreEntry config = SelectorStore.GetConfig(this.CurrentEmployee);
                return config.ProcessID ?? - 1;
            }

        }

        /// <summary>
        /// The jobs are listed as the server gave them (the selector takes off what is selected),
        /// then only jobs for the current process are added automatically, from lstLeft, what is
        /// left of each once the jobs already selected are taken off. intMaxQuantity is the limit
        /// still left to add across the list.
        /// </summary>
        private void ProcessScanJobs(List<Job> lstJobs, List<Job> lstLeft, Int32? intMaxQuantity = null)
        {
            this.JobsSource = new ObservableCollection<Job>(lstJobs);

            Int32 intCurrentProcessID = GetProcessID();
            // A process ID of zero or less, such as the -1 from GetProcessID, adds nothing, so the
            // scan only lists the jobs.
            if (intCurrentProcessID > 0)
            {
                foreach (Job jb in lstLeft)
                {
                    if (jb.Quantity > 0 && jb.ProcessID == intCurrentProcessID)
                    {
                        // The limit left after each AddJob is passed to the next job, so one limit
                        // is shared across the list. For example, a limit of 4 and two jobs with 3
                        // left each: the first adds 3 and the second adds 1.
                        intMaxQuantity = this.AddJob(jb, intMaxQuantity);
                    }
                }
            }
        }

        /// <summary>
        /// Sums the quantities left for the current process. With no process found (-1) it returns
        /// 0.
        /// </summary>
        private Int32 GetMaxSelectableJobs(List<Job> lstJobs)
        {
            Int32 intMaxQuantity = 0;

            Int32 intCurrentProcessID = GetProcessID();
            if (intCurrentProcessID >= 0)
            {
                foreach (Job jb in lstJobs)
                {
                    if (jb.ProcessID == intCurrentProcessID)
                    {
                        intMaxQuantity += jb.Quantity;
                    }
                }
            }

            return intMaxQuantity;
        }

        /// <summary>
        /// Sums every job regardless of process. This is the maximum offered when the server always
        /// asks for a quantity.
        /// </summary>
        private Int32 GetTotalQuantity(List<Job> lstJobs)
        {
            Int32 intTotalQuantity = 0;
            foreach (Job jb in lstJobs)
            {
                intTotalQuantity += jb.Quantity;
            }
            return intTotalQuantity;
        }

        /// <summary>
        /// Moves quantity from jJob into SelectedJobs and returns the limit still left, or null
        /// when there is no limit. Matching entries are topped up first, and any quantity left
        /// becomes a new entry copied from the job. For example, jJob of 5 with a limit of 3 and a
        /// matching entry of 2: the entry becomes 5, jJob becomes 2 and the limit 0, so no new
        /// entry is added and 0 is returned.
        /// </summary>
        private Int32? AddJob(Job jJob, Int32? intQuantity)
        {
            Int32 intSelectedJobQuantity;
            // Iterates a snapshot because matching entries are removed and re-added inside the
            // loop.
            foreach (Job jbSelected in this.SelectedJobs.ToList())
            {
                if (jbSelected.Match(jJob))
                {
                    // The selector follows the selection only by its collection's changes, so the
                    // job is taken out and put back with its new quantity.
                    this.SelectedJobs.Remove(jbSelected);
                    // A limit of zero or less moves nothing, but the entry is still removed and
                    // added back.
                    if (intQuantity != null && intQuantity.Value > 0)
                    {
                        intSelectedJobQuantity = Math.Min(intQuantity.Value, jJob.Quantity);
                        jbSelected.Quantity += intSelectedJobQuantity;
                        jJob.Quantity -= intSelectedJobQuantity;
                        intQuantity = intQuantity - intSelectedJobQuantity;
                    }
                    else if (intQuantity == null)
                    {
                        jbSelected.Quantity += jJob.Quantity;
                        jJob.Quantity = 0;
                    }
                    this.SelectedJobs.Add(jbSelected);
                }
                
                // Stops as soon as the job is used up or the limit is spent.
                if (jJob.Quantity == 0)
                {
                    break;
                } 
                else if (intQuantity != null && intQuantity.Value <= 0)
                {
                    break;
                }
            }

            // Whatever the existing entries did not take becomes a new selected entry, capped by
            // the limit when there is one.
            if (jJob.Quantity > 0 && (intQuantity == null || intQuantity.Value > 0))
            {
                if (intQuantity != null && intQuantity.Value > 0)
                {
                    Job jbDuplicate = jJob.Duplicate();
                    intSelectedJobQuantity = Math.Min(intQuantity.Value, jJob.Quantity);
                    jbDuplicate.Quantity = intSelectedJobQuantity;
                    this.SelectedJobs.Add(jbDuplicate);
                    jJob.Quantity -= intSelectedJobQuantity;
                    intQuantity = intQuantity - intSelectedJobQuantity;
                }
                else 
                { 
                    // With no limit the copy is added as it stands, and the whole job counts as
                    // taken.
                    this.SelectedJobs.Add(jJob.Duplicate());
                    jJob.Quantity = 0;
                }
            }

            return intQuantity;
        }

        #endregion
        #region Web Methods

        private async Task PerformBarcodeSearch(String strBarcode)
        {
            SetLoadingRunning("Loading Jobs...");

            List<Job> lstJobs;
            try
            {
                WorkOrderJobsResult ajrResult;
                using (WebService wsService = await WebService.Create())
                {
                    // Fetches the jobs behind a work-order barcode, restricted to the process
                    // filter list, together with the usage the server reports for it.
                    ajrResult = await wsService.JobsGetFromWorkOrderBarcode(strBarcode, DataTools.GetProcessFilterList());
                }
                lstJobs = Job.LoadListFromWebService(ajrResult.Jobs);
                // What is left of each job once the jobs already selected are taken off.
                List<Job> lstLeft = lstJobs.Select(jb => jb.Duplicate()).ToList();
                // Only the in-place deduction is needed here; the returned total is not used.
                this.RemoveAlreadySelectedJobs(lstLeft, -1);

                // How the barcode's jobs are handled depends on how the server marks its usage.
                // DisplayItems only lists the jobs, with nothing deducted or added.
                switch (ajrResult.Usage)
                {
                    case ItemUsageEnum.PromptForQuantityIfMultiple:
                        // The prompt appears only when more than one unit is left for the current
                        // process. For example, 3 left prompts with 3 as the maximum, while 1 or 0
                        // goes straight to adding.
                        Int32 intMaxSelectableJobQuantity = this.GetMaxSelectableJobs(lstLeft);
                        if (intMaxSelectableJobQuantity > 1)
                        {
                            Int32? intSelectedQuantity = await EnterQuantity.Invoke(intMaxSelectableJobQuantity);
                            // A null answer from the prompt leaves both JobsSource and the
                            // selection unchanged.
                            if (intSelectedQuantity != null)
                            {
                                this.ProcessScanJobs(lstJobs, lstLeft, intSelectedQuantity.Value);
                            }
                        }
                        else
                        {
                            // With multi-scan on, every remaining job of any process is added
                            // without a limit. Another scan then starts at once without the list
                            // being shown, and DoScan is not awaited.
                            if (Settings.JobAssistant_EnableMultiScan)
                            {
                                foreach (Job jbScannedJobs in lstLeft)
                                {
                                    this.AddJob(jbScannedJobs, null);
                                }
                                this.DoScan();
                            }
                            else
                            {
                                this.ProcessScanJobs(lstJobs, lstLeft);
                            }
                        }
                        break;
                    case ItemUsageEnum.PromptForQuantityAlways:
                        // The maximum offered here is the total across all processes, but
                        // ProcessScanJobs still adds only jobs of the current process.
                        Int32 intTotalQuantity = this.GetTotalQuantity(lstLeft);
                        Int32? intNewQuantity = await EnterQuantity.Invoke(intTotalQuantity);
                        if (intNewQuantity != null)
                        {
                            this.ProcessScanJobs(lstJobs, lstLeft, intNewQuantity.Value);
                        }
                        break;
                    case ItemUsageEnum.DisplayItems:
                        this.JobsSource = new ObservableCollection<Job>(lstJobs);
                        break;
                    case ItemUsageEnum.AddItems:
                        // Handled the same way as the single-unit path of
                        // PromptForQuantityIfMultiple.
                        if (Settings.JobAssistant_EnableMultiScan)
                        {
                            foreach (Job jbScannedJobs in lstLeft)
                            {
                                this.AddJob(jbScannedJobs, null);
                            }
                            this.DoScan();
                        }
                        else
                        {
                            this.ProcessScanJobs(lstJobs, lstLeft);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is shown and JobsSource keeps its previous contents. The loading
                // indicator is always cleared.
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }

        private async Task PerformFilteredSearch(AdvancedSearchParams aspParams)
        {
            try
            {
                SetLoadingRunning("Loading Jobs...");

                // The list is cleared first, so old results are not shown while loading or after a
                // failure.
                JobsSource = null;

                using (WebService wsService = await WebService.Create())
                {
                    // Each search field that is not set passes a null ID through the
                    // null-conditional.
                    List<Job> lstJobs = Job.LoadListFromWebService(
                                        await wsService.JobsGetAvailable(
                                            intContractID:     aspParams.Contract?.ID, 
                                            intProcessID:      aspParams.Process?.ID, 
                                            intMarkID:         aspParams.Mark?.ID, 
                                            intMarkItemID:     aspParams.MarkItem?.ID,
                                            intWorkOrderID:    aspParams.WorkOrder?.ID,
                                            intCuttingPlanID:  aspParams.CuttingPlan?.ID,
                                            intBundleID:       aspParams.Bundle?.ID,
                                            intPhaseID:        aspParams.Phase?.ID,
                                            lstLimitProcessIDs: DataTools.GetProcessFilterList()));
                    this.SetJobsSource(lstJobs);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }

        private async Task PerformSearch(JobSearchParams jspParams)
        {
            try
            {
                SetLoadingRunning("Loading Jobs...");

                this.JobsSource = null;

                using (WebService wsService = await WebService.Create())
                {
                    // Plain search results are shown through the same SetJobsSource as the
                    // filtered search.
                    List<Job> lstJobs = Job.LoadListFromWebService(await wsService.JobsSearch(jspParams));
                    this.SetJobsSource(lstJobs);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }

        private async Task PopulateJobs()
        {
            // Without a preset process nothing is loaded, and the list stays empty until a scan or
            // search.
            if (this.CurrentProcess != null)
            {
                SetLoadingRunning("Loading Jobs...");

                this.JobsSource = null;

                try
                {
                    using (WebService wsService = await WebService.Create())
                    {
                        List<Job> lstJobs = Job.LoadListFromWebService(await wsService.JobsGetAvailable(intProcessID : CurrentProcess?.ID, lstLimitProcessIDs: DataTools.GetProcessFilterList()));
                        SetJobsSource(lstJobs);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "OK");
                }
                finally
                {
                    SetLoadingComplete();
                }
            }
        }

        /// <summary>
        /// Lists the jobs with the quantities the server gave; the selector takes off what is
        /// already selected.
        /// </summary>
        private void SetJobsSource(List<Job> lstJobs)
        {
            this.JobsSource = new ObservableCollection<Job>(lstJobs);
        }

        #endregion
        #region Member Variables

        private Employee m_eCurrentEmployee = null;
        private Process m_pCurrentProcess = null;
        private ObservableCollection<Job> m_ocJobsSource = null;
        /// <summary>
        /// Starts false, so StartCommand stays disabled until OperationsEnabled is set.
        /// </summary>
        private Boolean m_blnOperationsEnabled = false;
        private JobGrouped m_jgSelectedJobGroup = null;

        #endregion
    }
}
