/*
 * Offers one employee's actions: starting or ending a shift or break, and opening the new,
 * stopped, assigned or active jobs pages, the job assigner or a barcode scan. Shift and break
 * actions call the web service and then pop back, while the job actions navigate with ReplacePage.
 * Init sets CurrentEmployee from InitData, and its setter re-queries the eight commands whose
 * CanExecute reads the employee's flags and job counts; NewJobs, ScanBarcode and Cancel have no
 * CanExecute. Processes is loaded in the constructor and used by the barcode scan to resolve the
 * employee's stored process.
 */
using System;
using System.Collections.ObjectModel;
using SyveTro.Enums;
using Xamarin.Essentials;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Helpers;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Views.JobAssistant;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    public class EmployeeActionsViewModel : BaseViewModel
    {
        private Employee m_eCurrentEmployee;
        private ObservableCollection<Process> m_ocProcesses;

        public Employee CurrentEmployee
        {
            get { return m_eCurrentEmployee; }
            private set
            {
                m_eCurrentEmployee = value;
                NotifyPropertyChanged();
                // Init runs after the constructor, so until then the employee is null and every
                // check below returns false. Re-querying here enables the commands that match the
                // new employee.
                StartShiftCommand.ChangeCanExecute();
                EndShiftCommand.ChangeCanExecute();
                StartBreakCommand.ChangeCanExecute();
                EndBreakCommand.ChangeCanExecute();
                StartStoppedJobsCommand.ChangeCanExecute();
                StartAssignedJobsCommand.ChangeCanExecute();
                ShowActiveJobsCommand.ChangeCanExecute();
                JobAssignerCommand.ChangeCanExecute();
            }
        }

        public ObservableCollection<Process> Processes
        {
            get { return m_ocProcesses; }
            private set
            {
                m_ocProcesses = value;
                NotifyPropertyChanged();
            }
        }

        public Command StartShiftCommand { get; }
        public Command EndShiftCommand { get; }
        public Command StartBreakCommand { get; }
        public Command EndBreakCommand { get; }
        public Command NewJobsCommand { get; }
        public Command StartStoppedJobsCommand { get; }
        public Command StartAssignedJobsCommand { get; }
        public Command ShowActiveJobsCommand { get; }
        public Command JobAssignerCommand { get; }
        public Command ScanBarcodeCommand { get; }
        public Command CancelCommand { get; }

        public EmployeeActionsViewModel()
        {
            StartShiftCommand = new Command(DoStartShift, CanDoStartShift);
            EndShiftCommand = new Command(DoEndShift, CanDoEndShift);
            StartBreakCommand = new Command(DoStartBreak, CanDoStartBreak);
            EndBreakCommand = new Command(DoEndBreak, CanDoEndBreak);
            NewJobsCommand = new Command(DoNewJobs);
            StartStoppedJobsCommand = new Command(DoStartStoppedJobs, CanDoStartStoppedJobs);
            StartAssignedJobsCommand = new Command(DoStartAssignedJobs, CanDoStartAssignedJobs);
            ShowActiveJobsCommand = new Command(DoShowActiveJobs, CanDoShowActiveJobs);
            JobAssignerCommand = new Command(DoJobAssigner, CanDoJobAssigner);
            ScanBarcodeCommand = new Command(DoScanBarcode);
            CancelCommand = new Command(DoCancel);

            // Filled from the local database at construction and not reloaded while the page
            // lives.
            Processes = DataTools.SortProcesses(DataTools.FilterProcesses(Database.Database.Processes));
        }

        protected override void Init(object initData)
        {
            if (initData is InitData id)
            {
                CurrentEmployee = id.Employee;
            }
        }

        #region command methods
        /* Start Shift Command */
        private async void DoStartShift()
        {
            // On success the page pops back; on failure the alert shows and the page stays. The
            // loading state ends in finally either way. The second argument to StartShift is
            // always false here.
            try
            {
                SetLoadingRunning("Starting shift...");
                using (WebService wsService = await WebService.Create())
                    await wsService.StartShift(m_eCurrentEmployee.ID, false);
                await PopPage();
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
        /// <summary>
        /// Reads IsOnShift from the employee object held here; none of the shift or break handlers
        /// updates it.
        /// </summary>
        private bool CanDoStartShift() { return m_eCurrentEmployee != null && !m_eCurrentEmployee.IsOnShift; }

        /* End Shift Command */
        private async void DoEndShift()
        {
            try
            {
                SetLoadingRunning("Ending shift...");
                using (WebService wsService = await WebService.Create())
                    await wsService.EndShift(m_eCurrentEmployee.ID);
                await PopPage();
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
        private bool CanDoEndShift() { return m_eCurrentEmployee != null && m_eCurrentEmployee.IsOnShift; }

        /* Start Break Command */
        private async void DoStartBreak()
        {
            try
            {
                SetLoadingRunning("Starting break...");
                using (WebService wsService = await WebService.Create())
                    await wsService.StartBreak(m_eCurrentEmployee.ID);
                await PopPage();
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

        /* End Break Command */
        private async void DoEndBreak()
        {
            try
            {
                SetLoadingRunning("Ending break...");
                using (WebService wsService = await WebService.Create())
                    await wsService.EndBreak(m_eCurrentEmployee.ID);
                await PopPage();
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

        /* Start Break or End Break */
        private bool CanDoStartBreak() { return CurrentEmployee != null && CurrentEmployee.IsOnShift && !CurrentEmployee.IsOnBreak; }
        /// <summary>
        /// Break actions need an active shift. IsOnBreak decides between the start check above and
        /// this end check.
        /// </summary>
        private bool CanDoEndBreak() { return CurrentEmployee != null && CurrentEmployee.IsOnShift && CurrentEmployee.IsOnBreak; }

        /* New Job Command */
        private async void DoNewJobs()
        {
            // Chooses the job selection page from settings; a value other than the two handled
            // ones does nothing.
            switch (Settings.JobAssistant_JobSelectMethod)
            {
                case SyveTro.Enums.JobSelectMethodEnum.Original:
                    await this.ReplacePage<ProcessListView>(new ProcessListViewModel.InitData(m_eCurrentEmployee));
                    break;
                case SyveTro.Enums.JobSelectMethodEnum.Filtered:
                    await this.ReplacePage<AdvancedSearchEntryView>(new AdvancedSearchEntryViewModel.InitData(m_eCurrentEmployee, false));
                    break;
            }
        }

        /* Stopped Jobs Command */
        public async void DoStartStoppedJobs()
        {
            await this.ReplacePage<StartStoppedJobView>(new StartStoppedJobViewModel.InitData(m_eCurrentEmployee));
        }
        /// <summary>
        /// Enabled only when the employee has at least one stopped job. The assigned and active
        /// jobs checks below follow the same count rule.
        /// </summary>
        private bool CanDoStartStoppedJobs() { return m_eCurrentEmployee != null && m_eCurrentEmployee.StoppedJobCount > 0; }

        /* Assigned Jobs Command */
        public async void DoStartAssignedJobs()
        {
            await this.ReplacePage<StartAssignedJobView>(new StartAssignedJobViewModel.InitData(m_eCurrentEmployee));
        }
        private bool CanDoStartAssignedJobs() { return m_eCurrentEmployee != null && m_eCurrentEmployee.AssignedJobCount > 0; }

        /* Active Jobs Command */
        public async void DoShowActiveJobs()
        {
            await this.ReplacePage<CurrentJobListView>(new CurrentJobListViewModel.InitData(m_eCurrentEmployee));
        }
        private bool CanDoShowActiveJobs() { return m_eCurrentEmployee != null && m_eCurrentEmployee.ActiveJobCount > 0; }

        private async void DoJobAssigner()
        {
            // Repeats the supervisor check from CanDoJobAssigner, whose false result would already
            // disable the command for a non-supervisor.
            if (m_eCurrentEmployee.IsSupervisor)
            {
                await this.ReplacePage<AssignEmployeeView>(new AssignEmployeeViewModel.InitData(m_eCurrentEmployee));
            }
        }
        private bool CanDoJobAssigner() { return m_eCurrentEmployee != null && m_eCurrentEmployee.IsSupervisor; }

        private async void DoScanBarcode()
        {
            string strBarcode;

            Database.Models.Process pSelectedProcess = null;
            // The employee's stored selector config may name a process, which is matched by ID
            // against Processes. No config, no ProcessID or no match leaves the process null for
            // the new job page.
            var config = SelectorStore.GetConfig(m_eCurrentEmployee);
            if (config != null)
            {
                if (config.ProcessID.HasValue)
                {
                    foreach (var prx in Processes)
                    {
                        if (prx.ID == config.ProcessID.Value)
                        {
                            pSelectedProcess = prx;
                            break;
                        }
                    }
                }
            }

            // The scan happens after the process lookup. An empty or null result ends the handler
            // without navigating.
            strBarcode = await ScannerManager.ManualScan();

            if (!string.IsNullOrEmpty(strBarcode))
                await this.ReplacePage<NewJobView>(new NewJobViewModel.InitData(m_eCurrentEmployee, pSelectedProcess, strBarcode, null));
        }

        /// <summary>
        /// Leaves without any service call.
        /// </summary>
        private async void DoCancel()
        {
            await PopPage();
        }
        #endregion

        #region init data
        /// <summary>
        /// Carries the employee whose actions are shown.
        /// </summary>
        public class InitData
        {
            public Employee Employee;

            public InitData(Employee eEmployee)
            {
                Employee = eEmployee;
            }
        }
        #endregion
    }
}
