/*
 * Drives the job assistant's employee list. It loads filtered, sorted processes from the local
 * database and syncs employees from the web service before showing them. It then turns a chosen
 * employee into navigation to a job page. PopulateContent runs on init, on refresh and each time
 * the page appears, and keeps the selected employee across reloads by matching IDs. The
 * shift-operations setting switches between two modes. With it on, choosing an employee or
 * invoking a job-count command opens an actions page and nothing stays selected. With it off, the
 * selection is kept and enables the scan, new-job and assign commands, and each of these clears it
 * after navigating.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.JobAssistant;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    public class EmployeeListViewModel : BaseViewModel
    {
        #region Constructors

        public EmployeeListViewModel() : base()
        {
            this.RefreshCommand = new Command(DoRefreshCommand);
            // These three commands depend only on the selection. The setter calls ChangeCanExecute
            // on them whenever the selection changes outside shift mode. Assign also needs the
            // selected employee to be a supervisor.
            this.ScanCommand = new Command(DoScanCommand, () => this.m_eSelectedEmployee != null);
            this.NewJobCommand = new Command(DoNewJobCommand, () => this.m_eSelectedEmployee != null);
            this.AssignJobCommand = new Command(DoAssignJobCommand, () => this.m_eSelectedEmployee != null && this.m_eSelectedEmployee.IsSupervisor);
            // These take the employee from the command parameter, not from the selection. Each is
            // enabled only when that employee has at least one job of the matching kind; for
            // example, a StoppedJobCount of 0 disables the stopped-jobs command.
            this.ShowStoppedJobsCommand = new Command<Employee>(DoShowStoppedJobsCommand, (eEmployee) => (eEmployee != null && eEmployee.StoppedJobCount > 0));
            this.ShowAssignedJobsCommand = new Command<Employee>(DoShowAssignedJobsCommand, (eEmployee) => (eEmployee != null && eEmployee.AssignedJobCount > 0));
            this.ShowJobListCommand = new Command<Employee>(DoShowJobListCommand, (eEmployee) => (eEmployee != null && eEmployee.ActiveJobCount > 0));
        }

        #endregion
        #region Public Properties

        public ObservableCollection<Employee> Employees
        {
            get { return this.m_ocEmployees; }
            private set { this.m_ocEmployees = value; this.NotifyPropertyChanged(); }
        }

        public ObservableCollection<Process> Processes
        {
            get { return this.m_ocProcesses; }
            private set { this.m_ocProcesses = value; this.NotifyPropertyChanged(); }
        }

        public Employee SelectedEmployee
        {
            get { return this.m_eSelectedEmployee; }
            set
            {
                // In shift mode the selection is cleared and announced first, so the list shows
                // nothing selected. The chosen employee is then passed straight to the actions
                // page.
                if (Settings.JobAssistant_EnableShiftOperations)
                {
                    this.m_eSelectedEmployee = null;
                    this.NotifyPropertyChanged();

                    if (value != null)
                    {
                        this.OnEmployeeSelected(value);
                    }
                }
                else
                {
                    this.m_eSelectedEmployee = value;
                    this.NotifyPropertyChanged();
                    // Commands keep their enabled state until told to re-check, so each one whose
                    // predicate reads the selection is refreshed here.
                    NewJobCommand.ChangeCanExecute();
                    ScanCommand.ChangeCanExecute();
                    AssignJobCommand.ChangeCanExecute();
                }
            }
        }

        public bool IsShiftOperationsEnabled
        {
            get { return !Settings.JobAssistant_EnableShiftOperations; }
        }

        public Command RefreshCommand { get; }
        public Command ScanCommand { get; }
        public Command NewJobCommand { get; }
        public Command AssignJobCommand { get; }
        public Command<Employee> ShowStoppedJobsCommand { get; }
        public Command<Employee> ShowAssignedJobsCommand { get; }
        public Command<Employee> ShowJobListCommand { get; }

        #endregion
        #region Life Cycle

        /// <summary>
        /// Init, Refresh and OnAppearing all reload through PopulateContent. That method catches
        /// its own exceptions, which matters because these are async void.
        /// </summary>
        protected override async void Init(object initData)
        {
            await this.PopulateContent();
        }

        private async void DoRefreshCommand()
        {
            await this.PopulateContent();
        }

        public override async void OnAppearing()
        {
            await PopulateContent();
        }

        #endregion

        #region Event Handlers

        private async void DoScanCommand()
        {
            if (this.SelectedEmployee != null)
            {
                // Finds the process stored for this employee in the selector store, then the
                // matching object in Processes by ID. It stays null when there is no stored entry,
                // no stored process or no match, and the new-job page then gets no preset process.
                SelectorStore.StoreEntry stConfig = SelectorStore.GetConfig(this.SelectedEmployee);
                Process pSelectedProcess = null;
                if (stConfig != null)
                {
                    if (stConfig.ProcessID != null)
                    {
                        foreach (Process prProcess in this.Processes)
                        {
                            if (prProcess.ID == stConfig.ProcessID.Value)
                            {
                                pSelectedProcess = prProcess;
                                break;
                            }
                        }
                    }
                }

                String strScan = await ScannerManager.ManualScan();

                // A cancelled or empty scan opens no page, but the selection is still cleared
                // below.
                if (!String.IsNullOrEmpty(strScan))
                {
                    await PushPage<NewJobView>(new NewJobViewModel.InitData(this.SelectedEmployee, pSelectedProcess, strBarcode: strScan));
                }
                this.SelectedEmployee = null;
            }
        }

        private async void DoNewJobCommand()
        {
            if (this.SelectedEmployee != null)
            {
                // Any other select method pushes nothing, and the selection is cleared anyway.
                switch (Settings.JobAssistant_JobSelectMethod)
                {
                    case SyveTro.Enums.JobSelectMethodEnum.Original:
                        await this.PushPage<ProcessListView>(new ProcessListViewModel.InitData(this.SelectedEmployee));
                        break;
                    case SyveTro.Enums.JobSelectMethodEnum.Filtered:
                        await this.PushPage<AdvancedSearchEntryView>(new AdvancedSearchEntryViewModel.InitData(this.SelectedEmployee, false));
                        break;
                }
                this.SelectedEmployee = null;
            }
        }

        private async void DoAssignJobCommand()
        {
            if (this.SelectedEmployee != null &&
                this.SelectedEmployee.IsSupervisor)
            {
                await this.PushPage<AssignEmployeeView>(new AssignEmployeeViewModel.InitData(this.SelectedEmployee));
                this.SelectedEmployee = null;
            }
        }

        private async void DoShowStoppedJobsCommand(Employee eEmployee)
        {
            if (eEmployee != null)
            {
                // Outside shift mode the employee goes straight to their stopped jobs. In shift
                // mode every job-count command leads to the same actions page as selecting the
                // employee.
                if (!Settings.JobAssistant_EnableShiftOperations)
                {
                    await this.PushPage<StartStoppedJobView>(new StartStoppedJobViewModel.InitData(eEmployee));
                    this.SelectedEmployee = null;
                }
                else
                {
                    this.OnEmployeeSelected(eEmployee);
                }
            }
        }

        private async void DoShowAssignedJobsCommand(Employee eEmployee)
        {
            if (eEmployee != null)
            {
                if (!Settings.JobAssistant_EnableShiftOperations)
                {
                    await this.PushPage<StartAssignedJobView>(new StartAssignedJobViewModel.InitData(eEmployee));
                    this.SelectedEmployee = null;
                }
                else
                {
                    this.OnEmployeeSelected(eEmployee);
                }
            }
        }

        private async void DoShowJobListCommand(Employee eEmployee)
        {
            if (eEmployee != null)
            {
                if (!Settings.JobAssistant_EnableShiftOperations)
                {
                    await this.PushPage<CurrentJobListView>(new CurrentJobListViewModel.InitData(eEmployee));
                    this.SelectedEmployee = null;
                }
                else
                {
                    this.OnEmployeeSelected(eEmployee);
                }
            }
        }

        private async void OnEmployeeSelected(Employee eEmployee)
        {
            // The list is emptied before navigating and is filled again by PopulateContent when
            // this page appears on return.
            this.Employees = null;
            await this.PushPage<EmployeeActionsView>(new EmployeeActionsViewModel.InitData(eEmployee));
        }

        #endregion

        #region Internal Methods

        private async Task PopulateContent()
        {
            Employee eOldEmployee = null;
            try
            {
                // The selection is kept aside because the reload produces new Employee objects. It
                // is restored below by matching ID.
                eOldEmployee = this.SelectedEmployee;

                SetLoadingRunning("Loading Employees...");
                // Processes come from the local database only. Employees are first synced from the
                // web service and then read back from the database.
                this.Processes = DataTools.SortProcesses(DataTools.FilterProcesses(Database.Database.Processes));

                using (WebService wsService = await WebService.Create()) { Employee.SyncFromWebService(await wsService.LookupEmployees(false)); }

                this.Employees = DataTools.SortEmployees(DataTools.FilterEmployees(Database.Database.Employees));

                // The loop has no break, so if two employees share an ID the last one is selected.
                // Setting SelectedEmployee also refreshes the commands' enabled state.
                if (eOldEmployee != null)
                {
                    foreach (Employee eEmployee in this.Employees)
                    {
                        if (eEmployee.ID == eOldEmployee.ID)
                        {
                            this.SelectedEmployee = eEmployee;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If the web call fails, Processes has already been replaced but Employees keeps
                // its earlier value. The finally block always ends the loading indicator.
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }

        #endregion
        #region Member Variables

        private ObservableCollection<Employee> m_ocEmployees = null;
        private ObservableCollection<Process> m_ocProcesses = null;
        /// <summary>
        /// Backing field for SelectedEmployee. It stays null when set through the property while
        /// shift operations are enabled.
        /// </summary>
        private Employee m_eSelectedEmployee = null;

        #endregion
    }
}
