using SyveTro.Enums;
using SyveTro.JsonModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using lansavik.WorkshopAssistant.Controls;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.JobAssistant;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Views.DocumentViewer;
using lansavik.WorkshopAssistant.ViewModels.DocumentViewer;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    /*********************** Class AssignNewJobViewModel Started *****************************/

    /// <summary>This class maintains data and event-handling logic for AssignNewJobPage.</summary>
    public class AssignNewJobViewModel : BaseViewModel
    {
        #region Private Data Members

        private Employee m_eCurrentEmployee;
        private Process m_pCurrentProcess;
        private List<Employee> m_lstSelectedEmployees;
        private ObservableCollection<Job> m_ocJobsSource;
        private bool m_blnOperationsEnabled;
        private JobGrouped m_jgSelectedJobGroup;

        #endregion Private Data Members
        #region Properties

        /// <summary>The curent employee.</summary>
        public Employee CurrentEmployee
        {
            get => m_eCurrentEmployee;
            private set
            {
                m_eCurrentEmployee = value;
                NotifyPropertyChanged(); // Name of property inferred by caller property.
            }
        }

        /// <summary>The current process.</summary>
        public Process CurrentProcess
        {
            get => m_pCurrentProcess;
            private set
            {
                m_pCurrentProcess = value;
                NotifyPropertyChanged(); // Name of property inferred by caller property.
            }
        }


        /// <summary>The selected employee(s) to assign the new job(s) to.</summary>
        public List<Employee> SelectedEmployees
        {
            get => m_lstSelectedEmployees;
            private set
            {
                m_lstSelectedEmployees = value;
                NotifyPropertyChanged(); // Name of property inferred by caller property.
                // SelectedEmployeesText is computed from this list, so bindings to it are only
                // refreshed by this explicit notification.
                NotifyPropertyChanged("SelectedEmployeesText");
            }
        } // End propery SelectedEmployees


        /// <summary>The selected employees in a string format for display.</summary>
        public string SelectedEmployeesText
        {
            get
            {
                if (m_lstSelectedEmployees == null) return string.Empty;
                // Each selected employee's Name is joined with a comma and space, so Ann and Bob
                // display as "Ann, Bob"; an empty list gives an empty string.
                return string.Join(", ", m_lstSelectedEmployees.Cast<Employee>().Select(eEmployee => eEmployee.Name));
            }
        } // End propery SelectedEmployeesText


        /// <summary>Indicates if the camera scanner command can be used.</summary>
        public bool CanScanCommand => Settings.JobAssistant_EnableCameraScannerItem;


        /// <summary>The list of jobs that the employee can choose from.</summary>
        public ObservableCollection<Job> JobsSource
        {
            get => m_ocJobsSource;
            set
            {
                m_ocJobsSource = value;
                NotifyPropertyChanged(); // Name of property inferred by caller property.
            }
        }


        /// <summary>Indictates if the operations of this page are enabled.</summary>
        public bool OperationsEnabled
        {
            get => m_blnOperationsEnabled;
            set
            {
                // The notification and the AssignCommand refresh only run when the value actually
                // changes.
                if (!Equals(m_blnOperationsEnabled, value))
                {
                    m_blnOperationsEnabled = value;
                    NotifyPropertyChanged(); // Name of property inferred by caller property.
                    // AssignCommand's CanExecute reads this field, so the button state has to be
                    // re-evaluated whenever it changes.
                    AssignCommand.ChangeCanExecute();
                }
            }
        } // End propery OperationsEnabled


        /// <summary>The Job selected by the employee.</summary>
        public ObservableCollection<Job> SelectedJobs { get; } = new ObservableCollection<Job>();


        /// <summary>The currently selected JobGroup.</summary>
        public JobGrouped SelectedJobGroup
        {
            get => m_jgSelectedJobGroup;
            set
            {
                m_jgSelectedJobGroup = value;
                // DocumentsCommand can only run with a group selected, so its availability is
                // re-evaluated on every selection change. No property change is raised here.
                DocumentsCommand.ChangeCanExecute();
            }
        } // End propery SelectedJobGroup
        #endregion Properties
        #region Commands

        /// <summary>The command used to perform a camera scan of an item for the search filters.</summary>
        public Command ScanCommand { get; }


        /// <summary>The command used to perform a search for additional orders after the initial filtering.</summary>
        public Command SearchCommand { get; }


        /// <summary>The command used to open the document viewer for the selected job.</summary>
        public Command DocumentsCommand { get; }


        /// <summary>The command used to assign the job(s).</summary>
        public Command AssignCommand { get; }
        #endregion Commands
        #region Public Methods

        /// <summary>Initializes a new instance of the AssignNewJobViewModel class.</summary>
        public AssignNewJobViewModel() : base()
        {
            ScanCommand = new Command(DoScan, () => Settings.JobAssistant_EnableCameraScannerItem);
            SearchCommand = new Command(DoSearch);
            // Documents need a selected group, a drawing-viewer licence and document-viewer
            // support from the server; all three are checked on every CanExecute.
            DocumentsCommand = new Command(DoDocuments, () => SelectedJobGroup != null && LicenceManager.LicenseDrawingViewer && SyncManager.Capabilities.DocumentViewer);
            AssignCommand = new Command(DoAssign, () => m_blnOperationsEnabled);
        } // End default constructor


        /// <summary>The overridden Init method called to initialize this view model.</summary>
        /// <param name="initData">Any input data to process. If none, this value is passed as null or an empty string.</param>
        protected override async void Init(object initData)
        {
            if (initData is InitData idData)
            {
                CurrentEmployee = idData.Employee;
                CurrentProcess = idData.Process;
                SelectedEmployees = idData.SelectedEmployees;
                // A barcode takes priority over search parameters, and the full process list is
                // loaded only when neither is supplied.
                if (!string.IsNullOrEmpty(idData.Barcode)) await PerformBarcodeSearch(idData.Barcode);
                else if (idData.Params != null) await PerformFilteredSearch(idData.Params);
                else await PopulateJobs();
            }
        } // End method Init


        /// <summary>The overridden ReverseInit method called when reversing into this page from a page pushed off of it.</summary>
        /// <param name="returnedData">Any input data that is being returned from the previous page. If no data return, this value will be null.</param>
        protected override async void ReverseInit(object returnedData)
        {
            // The returned type decides the search: a string is a scanned barcode, and the two
            // parameter types come from the two search entry pages.
            if (returnedData is string strBarcode) await PerformBarcodeSearch(strBarcode);
            else if (returnedData is JobSearchParams jspParams) await PerformSearch(jspParams);
            else if (returnedData is AdvancedSearchParams aspParams) await PerformFilteredSearch(aspParams);
        } // End method ReverseInit


        /// <summary>Called when the screen times out to move to the proper page.</summary>
        protected override async void OnScreenTimeout() => await PopToPage<EmployeeListView>();
        #endregion Public Methods
        #region Private Methods

        /// <summary>Called from the ScanCommand to open the camera and process a new scanned item.</summary>
        private async void DoScan()
        {
            string strBarcode = await ScannerManager.ManualScan();
            if (strBarcode != null) await PerformBarcodeSearch(strBarcode);
        } // End method DoScan


        /// <summary>
        /// Subtracts quantities already in SelectedJobs from each matching job, clamping at zero,
        /// and returns the remaining quantity for the given process. For example, 10 available with
        /// 3 and 4 already selected leaves 7 - 4 = 3. Passing -1 for the process returns 0 unless a
        /// job carries that ID.
        /// </summary>
        private int RemoveAlreadySelectedJobs(List<Job> lstJobs, int intProcessID)
        {
            int intTemp, intRemainingQuantity = 0;
            foreach (Job jToRemove in lstJobs)
            {
                intTemp = 0;
                foreach (Job jSelected in SelectedJobs)
                {
                    // One job may match several selected entries, so their quantities are summed
                    // before subtracting.
                    if (jSelected.Match(jToRemove)) intTemp += jSelected.Quantity;
                }
                if (intTemp > jToRemove.Quantity) jToRemove.Quantity = 0;
                else jToRemove.Quantity -= intTemp;
                if (jToRemove.ProcessID == intProcessID) intRemainingQuantity += jToRemove.Quantity;
            }
            return intRemainingQuantity;
        } // End method RemoveAlreadySelectedJobs


        /// <summary>
        /// Returns copies of jobs from the given process totalling up to the requested quantity,
        /// taking the first jobs in list order; the source list is left unchanged. For example,
        /// jobs of 3 and 5 with a request of 4 give a copy of 3 and a copy of 1.
        /// </summary>
        private List<Job> PullOutJobQuantity(List<Job> lstSource, int intQuantity, int intProcessID)
        {
            List<Job> lstPulled = new List<Job>();
            Job jTemp;
            foreach (Job jCurr in lstSource)
            {
                if (jCurr.ProcessID == intProcessID)
                {
                    // Only part of this job is needed, so a copy is cut down to the remainder and
                    // the loop ends.
                    if (jCurr.Quantity > intQuantity)
                    {
                        jTemp = jCurr.Duplicate();
                        jTemp.Quantity = intQuantity;
                        intQuantity = 0;
                        lstPulled.Add(jTemp);
                        break;
                    }
                    lstPulled.Add(jCurr.Duplicate());
                    intQuantity -= jCurr.Quantity;
                }
                // Stops once an exact quantity has been used up by whole jobs.
                if (intQuantity == 0) break;
            }
            return lstPulled;
        } // End method PullOutJobQuantity


        /// <summary>Called to perform a search based on the employee's default criteria.</summary>
        private async void DoSearch()
        {
            switch (Settings.JobAssistant_JobSelectMethod)
            {
                case JobSelectMethodEnum.Original:
                    await PushPage<SearchEntryView>(new SearchEntryViewModel.InitData(m_eCurrentEmployee));
                    break;
                case JobSelectMethodEnum.Filtered:
                    await PushPage<AssignAdvancedSearchEntryView>(new AssignAdvancedSearchEntryViewModel.InitData(m_eCurrentEmployee, SelectedEmployees, true));
                    break;
            }
        } // End method DoSearch


        /// <summary>Called from the DocumentsCommand to launch the Document Viewer</summary>
        private async void DoDocuments()
        {
            if (SelectedJobGroup != null) await PushPage<DocumentSearchView>(new DocumentSearchViewModel.InitData(SelectedJobGroup.ContractID, SelectedJobGroup.PhaseID, SelectedJobGroup.MarkName, true));
        } // End method DoDocuments


        /// <summary>Called from the AssignCommand to perform the assignment of the new job.</summary>        
        private async void DoAssign()
        {
            // An expired licence blocks assignment before anything is cleared or sent.
            if (LicenceManager.Licensing.LicenseState == Existco.Licensing.LicenseStatus.Expired)
            {
                await DisplayAlert("Error", "Could not process jobs - License expired", "OK");
                return;
            }
            SetLoadingRunning("Assigning Jobs...");
            // The list is cleared before the call so the jobs cannot be changed while the
            // assignment is in progress. If the call fails, it stays empty.
            JobsSource = null;
            try
            {
                using (var wsService = await WebService.Create())
                {
                    // The current employee is sent as the assigner along with the IDs of every
                    // selected employee and all selected jobs in one call.
                    await wsService.JobsAddAssigned(m_eCurrentEmployee.ID, ((from Employee eEmployee in m_lstSelectedEmployees select eEmployee.ID)).ToList(), Job.SaveForWebService(SelectedJobs));
                }
                // The selection is cleared only after the server call succeeds, so a failed call
                // keeps the jobs selected for a retry.
                SelectedJobs.Clear();
                await PopToPage<EmployeeListView>();
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "OK"); }
            finally { SetLoadingComplete(); }
        } // End method DoAssign


        /// <summary>Gets the proper process ID depending on the job selection method.</summary>
        /// <returns>The process ID.</returns>
        private int GetProcessID()
        {
            if (CurrentProcess != null) return CurrentProcess.ID;
            SelectorStore.StoreEntry seData = SelectorStore.GetConfig(CurrentEmployee);
            // Returns -1 when no process is stored for the employee; callers treat values of zero
            // or below as "no process".
            if (!seData.ProcessID.HasValue) return -1;
            return seData.ProcessID.Value;
        } // End method GetProcessID


        /// <summary>Called to process all jobs.</summary>
        /// <param name="lstJobs">The jobs to process.</param>
        /// <param name="lstLeft">What is left of each job once the jobs already selected are taken off, so a barcode scanned twice does not select its items twice.</param>
        /// <param name="intMaxQuantity">The max quantity that really should be processed.</param>
        private void ProcessScanJobs(List<Job> lstJobs, List<Job> lstLeft, int intMaxQuantity = -1)
        {
            int intQty, intProcessID;

            // The jobs are listed as the server gave them; the selector takes off what is selected.
            JobsSource = new ObservableCollection<Job>(lstJobs);

            // Move the items of the matching process into the selected jobs.
            intProcessID = GetProcessID();
            // Without a known process, nothing is selected automatically and the jobs are only
            // listed.
            if (intProcessID > 0)
            {
                foreach (Job jCurrJob in lstLeft)
                {
                    if (jCurrJob.Quantity > 0 && jCurrJob.ProcessID == intProcessID && intMaxQuantity != 0)
                    {
                        foreach (Job jCurrSelected in SelectedJobs.ToList())
                        {
                            if (jCurrSelected.Match(jCurrJob))
                            {
                                // The selector follows the selection only by its collection's
                                // changes, so the job is taken out and put back with its new quantity.
                                SelectedJobs.Remove(jCurrSelected);
                                // With a cap, only what remains of the cap is moved. For example,
                                // a cap of 5 against a job of 8 moves 5 and leaves 3 listed.
                                if (intMaxQuantity > 0)
                                {
                                    intQty = Math.Min(intMaxQuantity, jCurrJob.Quantity);
                                    jCurrSelected.Quantity += intQty;
                                    jCurrJob.Quantity -= intQty;
                                    intMaxQuantity -= intQty;
                                }
                                else
                                {
                                    jCurrSelected.Quantity += jCurrJob.Quantity;
                                    jCurrJob.Quantity = 0;
                                }
                                SelectedJobs.Add(jCurrSelected);
                            }
                            if (jCurrJob.Quantity == 0) break;
                            // The cap is used up, so no further quantity can be moved into this or
                            // later entries.
                            if (intMaxQuantity == 0) break;
                        } // End foreach
                        // Whatever did not fit into an existing selected entry becomes a new
                        // selected entry. This is skipped once the cap reaches zero.
                        if (jCurrJob.Quantity > 0 && intMaxQuantity != 0)
                        {
                            if (intMaxQuantity > 0)
                            {
                                Job jCurrNew = jCurrJob.Duplicate();
                                intQty = Math.Min(intMaxQuantity, jCurrJob.Quantity);
                                jCurrNew.Quantity = intQty;
                                SelectedJobs.Add(jCurrNew);
                                jCurrJob.Quantity -= intQty;
                                intMaxQuantity -= intQty;
                            }
                            else
                            {
                                SelectedJobs.Add(jCurrJob.Duplicate());
                                jCurrJob.Quantity = 0;
                            }
                        }
                    } // End if
                } // End foreach
            }
        } // End method ProcessScanJobs


        /// <summary>Called to get the maximum jobs that can really be selectable. (There will be some items that would have already been scanned/assigned).</summary>
        /// <param name="lstJobs">The list of jobs populated.</param>
        /// <returns>The total of the max quantity.</returns>
        private int GetMaxSelectableJobs(List<Job> lstJobs)
        {
            int intProcessID, intMax = 0;
            intProcessID = GetProcessID();
            // Unlike ProcessScanJobs, a process ID of 0 is still counted here; only -1 yields a
            // maximum of 0.
            if (intProcessID >= 0)
            {
                foreach (Job jCurr in lstJobs)
                {
                    if (jCurr.ProcessID == intProcessID) intMax += jCurr.Quantity;
                }
            }
            return intMax;
        } // End method GetMaxSelectableJobs


        /// <summary>Called to get the quantity of all jobs found.</summary>
        /// <param name="lstJobs">The jobs to parse thru.</param>
        /// <returns>The total count.</returns>
        private int GetTotalQuantity(List<Job> lstJobs)
        {
            int intTotal = 0;
            foreach (Job jCurr in lstJobs)
            {
                intTotal += jCurr.Quantity;
            }
            return intTotal;
        } // End method GetTotalQuantity


        /// <summary>Performs a barcode scan search.  Only items with potential barcodes will display.</summary>
        /// <param name="strBarcode">The barcode assigned to an item.</param>
        private async Task PerformBarcodeSearch(string strBarcode)
        {
            SetLoadingRunning("Loading Jobs...");
            try
            {
                SyveTro.JsonModels.WorkOrderJobsResult wojrResult;
                using (var wsService = await WebService.Create())
                {
                    wojrResult = await wsService.JobsGetFromWorkOrderBarcode(strBarcode, DataTools.GetProcessFilterList());
                }
                List<Job> lstJobs = Job.LoadListFromWebService(wojrResult.Jobs);
                // What is left of each job once the jobs already selected are taken off.
                List<Job> lstLeft = lstJobs.Select(jCurr => jCurr.Duplicate()).ToList();
                RemoveAlreadySelectedJobs(lstLeft, -1);
                int intMaxQuantity;
                int? intQuantity;
                switch (wojrResult.Usage)
                {
                    case ItemUsageEnum.PromptForQuantityIfMultiple:
                        intMaxQuantity = GetMaxSelectableJobs(lstLeft);
                        // The user is asked for a quantity only when more than one item can be
                        // taken; a cancelled prompt leaves everything unchanged.
                        if (intMaxQuantity > 1)
                        {
                            intQuantity = await EnterQuantity.Invoke(intMaxQuantity);
                            if (!intQuantity.HasValue) return;
                            ProcessScanJobs(lstJobs, lstLeft, intQuantity.Value);
                        }
                        else ProcessScanJobs(lstJobs, lstLeft);
                        break;
                    case ItemUsageEnum.PromptForQuantityAlways:
                        // Here the quantity prompt is bounded by the total across every process,
                        // not just the current one.
                        intMaxQuantity = GetTotalQuantity(lstLeft);
                        intQuantity = await EnterQuantity.Invoke(intMaxQuantity);
                        if (!intQuantity.HasValue) return;
                        ProcessScanJobs(lstJobs, lstLeft, intQuantity.Value);
                        break;
                    case ItemUsageEnum.DisplayItems:
                        // Split-by-operator results are listed as returned, without any automatic
                        // selection or reduction for jobs already selected.
                        JobsSource = new ObservableCollection<Job>(lstJobs);
                        break;
                    case ItemUsageEnum.AddItems:
                        ProcessScanJobs(lstJobs, lstLeft);
                        break;
                }
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "OK"); }
            finally { SetLoadingComplete(); } // End try/catch/finally
        } // End method PerformBarcodeSearch


        /// <summary>Performs a filtered search.</summary>
        /// <param name="aspParams">The filtered search parameters.</param>
        private async Task PerformFilteredSearch(AdvancedSearchParams aspParams)
        {
            try
            {
                SetLoadingRunning("Loading Jobs...");
                JobsSource = null;
                List<Job> lstJobs;
                using (var wsService = await WebService.Create())
                {
                    // Unset search fields are passed as null, so each criterion is optional.
                    lstJobs = Job.LoadListFromWebService(await wsService.JobsGetAvailable(aspParams.Contract?.ID, aspParams.Process?.ID, aspParams.Mark?.ID, aspParams.MarkItem?.ID, null, aspParams.WorkOrder?.ID, aspParams.CuttingPlan?.ID, aspParams.Bundle?.ID, null, null, null, aspParams.Phase?.ID, DataTools.GetProcessFilterList()));
                }
                SetJobsSource(lstJobs);
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "OK"); }
            finally { SetLoadingComplete(); }
        } // End method PerformFilteredSearch


        /// <summary>Performs a search using the job search parameters.</summary>
        /// <param name="jspParams">The job search parameters.</param>
        private async Task PerformSearch(JobSearchParams jspParams)
        {
            try
            {
                SetLoadingRunning("Loading Jobs...");
                JobsSource = null;
                List<Job> lstJobs;
                using (var wsService = await WebService.Create())
                {
                    lstJobs = Job.LoadListFromWebService(await wsService.JobsSearch(jspParams));
                }
                SetJobsSource(lstJobs);
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "OK"); }
            finally { SetLoadingComplete(); }
        } // End method PerformSearch


        /// <summary>Populates the available jobs for the current process.</summary>
        private async Task PopulateJobs()
        {
            // Without a process nothing is loaded and JobsSource keeps its previous value.
            if (CurrentProcess != null)
            {
                SetLoadingRunning("Loading Jobs...");
                JobsSource = null;
                try
                {
                    List<Job> lstJobs;
                    using (var wsService = await WebService.Create())
                    {
                        lstJobs = Job.LoadListFromWebService(await wsService.JobsGetAvailable(null, CurrentProcess?.ID, null, null, null, null, null, null, null, null, null, null, DataTools.GetProcessFilterList()));
                    }
                    SetJobsSource(lstJobs);
                }
                catch (Exception ex) { await DisplayAlert("Error", ex.Message, "OK"); }
                finally { SetLoadingComplete(); }
            } // End if
        } // End method PopulateJobs


        /// <summary>Called to set the Jobs Source; the selector takes off what is already selected.</summary>
        /// <param name="lstJobs">The jobs to display, with the quantities the server gave.</param>
        private void SetJobsSource(List<Job> lstJobs)
        {
            JobsSource = new ObservableCollection<Job>(lstJobs);
        } // End method SetJobsSource
        #endregion Private Methods
        #region InitData

        /// <summary>The data used to initialize this page.</summary>
        public class InitData
        {
            /// <summary>The current employee to assign the job to.</summary>
            public Employee Employee;
            /// <summary>The currently selected process.</summary>
            public Process Process;
            /// <summary>The list of selected employees.</summary>
            public List<Employee> SelectedEmployees;
            /// <summary>The currently scanned barcode.</summary>
            public string Barcode;
            /// <summary>The criteria to pass to the filtered search.</summary>
            public AdvancedSearchParams Params;

            /// <summary>Initializes a new instance of the InitData class.</summary>
            /// <param name="eEmployee">The current employee to assign the job to.</param>
            /// <param name="pProcess">The currently selected process.</param>
            /// <param name="lstSelectedEmployees">The list of selected employees.</param>
            /// <param name="strBarcode">The currently scanned barcode.</param>
            /// <param name="aspParams">The criteria to pass to the filtered search.</param>
            public InitData(Employee eEmployee, Process pProcess = null, List<Employee> lstSelectedEmployees = null, string strBarcode = null, AdvancedSearchParams aspParams = null)
            {
                Employee = eEmployee;
                Process = pProcess;
                SelectedEmployees = lstSelectedEmployees;
                Barcode = strBarcode;
                Params = aspParams;
            } // End constructor
        } // End class InitData
        #endregion InitData
    } // End class AssignNewJobViewModel
    /*********************** Class AssignNewJobViewModel Ended *****************************/
} // End namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
