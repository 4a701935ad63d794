using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views;
using lansavik.WorkshopAssistant.Views.JobAssistant;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    /// <summary>
    /// View model to the Process List page
    /// </summary>
    public class ProcessListViewModel : BaseViewModel
    {
        #region InitData Class
        /// <summary>
        /// Initialize data for the process list view
        /// </summary>
        public class InitData
        {
            /// <summary>
            /// The employee doing the job
            /// </summary>
            public Employee Employee;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="eEmployee">Current employee</param>
            public InitData(Employee eEmployee)
            {
                Employee = eEmployee;
            }
        }
        #endregion

        #region Private Variables

        /// <summary>
        /// The current employee
        /// </summary>
        private Employee m_eCurrentEmployee;

        /// <summary>
        /// The currently selected process
        /// </summary>
        private Process m_pSelectedProcess;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the current employee
        /// </summary>
        public Employee CurrentEmployee
        {
            get => m_eCurrentEmployee;
            private set
            {
                m_eCurrentEmployee = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets whether camera scanner is enabled or not
        /// </summary>
        public bool EnableCameraScannerProcess => Settings.JobAssistant_EnableCameraScannerProcess;

        /// <summary>
        /// Gets the processes
        /// </summary>
        public ObservableCollection<Process> Processes { get; }

        /// <summary>
        /// Gets or sets the selected process
        /// </summary>
        public Process SelectedProcess
        {
            get => m_pSelectedProcess;
            set
            {
                m_pSelectedProcess = value;
                NotifyPropertyChanged();
                // Re-evaluates CanNextCommand so the Next button follows the selection, including
                // when DoNextCommand clears it.
                NextCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Gets the scan process command
        /// </summary>
        public Command ScanCommand { get; }

        /// <summary>
        /// Gets the next command
        /// </summary>
        public Command NextCommand { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessListViewModel()
        {
            // Populate the lists
            Processes = DataTools.SortProcesses(DataTools.FilterProcesses(Database.Database.Processes));

            // Create commands
            NextCommand = new Command(DoNextCommand, CanNextCommand);
            // Scanning is always allowed, even before a process is picked, because the scanned
            // code stands in for the selection.
            ScanCommand = new Command(DoScanCommand, () => true);
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Initialize the data for this instance
        /// </summary>
        protected override void Init(object initData)
        {
            // Only an InitData instance sets the employee; any other argument leaves
            // CurrentEmployee unchanged, which can leave it null when the scan or next commands
            // later pass it on.
            switch (initData)
            {
                case InitData pdata:
                    CurrentEmployee = pdata.Employee;
                    break;
            }
        }
        #endregion

        #region Screen Timeout

        /// <summary>
        /// Action to perform when the screen has timed out
        /// </summary>
        protected override async void OnScreenTimeout()
        {
            // A timed-out screen returns to the employee list so the next user has to pick
            // themselves again.
            await PopToPage<EmployeeListView>();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Handle user pressing the Scan button
        /// </summary>
        private async void DoScanCommand()
        {
            // A null result means no code was captured, and then no page is pushed.
            string? scannedCode = await ScannerManager.ManualScan();

            if (scannedCode != null)
            {
                // The process is passed as null here, so the new job page works only from the
                // scanned code.
                await PushPage<NewJobView>(new NewJobViewModel.InitData(CurrentEmployee, null, scannedCode));
            }
        }

        /// <summary>
        /// User is ready to proceed from page
        /// </summary>
        private async void DoNextCommand()
        {
            if (SelectedProcess != null)
            {
                // The selection is copied before it is cleared, because clearing it resets the
                // list and disables Next; the copy keeps the chosen process for the push.
                Process pSelectedProcess = SelectedProcess;
                SelectedProcess = null;

                // The scanned code is null on this path, so the new job page works only from the
                // chosen process.
                await PushPage<NewJobView>(new NewJobViewModel.InitData(CurrentEmployee, pSelectedProcess, null));
            }
        }

        /// <summary>
        /// Is it permitted to proceed from the page
        /// </summary>
        private bool CanNextCommand()
        {
            // Next is enabled only while a process is selected.
            return (SelectedProcess != null);
        }
        #endregion
    }
}
