using SyveTro.JsonModels;

using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Views.JobAssistant;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    /// <summary>
    /// View model to the Start Assigned Job page
    /// </summary>
    public class StartAssignedJobViewModel : BaseViewModel
    {
        #region InitData Class
        /// <summary>
        /// Initialize data for the start assigned job view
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
        /// The jobs source
        /// </summary>
        private ObservableCollection<Job> m_ocJobsSource;

        /// <summary>
        /// Are operations enabled
        /// </summary>
        private bool m_blnOperationsEnabled;

        /// <summary>
        /// Selected job group
        /// </summary>
        private JobGrouped? m_jgSelectedJobGroup;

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
        /// Gets the start text
        /// </summary>
        public string StartText => Settings.JobAssistant_FinishAssigned ? "Finish" : "Start";

        /// <summary>
        /// Gets the view title
        /// </summary>
        public string ViewTitle => Settings.JobAssistant_FinishAssigned ? "Finish Assigned Jobs" : "Start Assigned Jobs";

        /// <summary>
        /// Gets or sets the jobs source
        /// </summary>
        public ObservableCollection<Job>? JobsSource
        {
            get => m_ocJobsSource;
            set
            {
                m_ocJobsSource = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the selected jobs
        /// </summary>
        public ObservableCollection<Job> SelectedJobs { get; } = new ObservableCollection<Job>();

        /// <summary>
        /// Gets or sets whether operations are enabled or not
        /// </summary>
        public bool OperationsEnabled
        {
            get => m_blnOperationsEnabled;
            set
            {
                if (!object.Equals(m_blnOperationsEnabled, value))
                {
                    m_blnOperationsEnabled = value;
                    NotifyPropertyChanged();

                    // StartCommand reads the backing field, so it is re-evaluated only when the
                    // value actually changes.
                    StartCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected job group
        /// </summary>
        public JobGrouped? SelectedJobGroup
        {
            get => m_jgSelectedJobGroup;
            set
            {
                m_jgSelectedJobGroup = value;
                // No property change is raised here; only the Documents button state is refreshed.
                DocumentsCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Gets the start command
        /// </summary>
        public Command StartCommand { get; }

        /// <summary>
        /// Gets the documents command
        /// </summary>
        public Command DocumentsCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public StartAssignedJobViewModel()
        {
            // Create commands
            StartCommand = new Command(DoStart, () => (m_blnOperationsEnabled && (!Settings.JobAssistant_FinishAssigned || Settings.JobAssistant_AllowFinish)));
            // Documents needs both a selected group and the drawing viewer licence, and the server
            // has to report document viewer capability.
            DocumentsCommand = new Command(DoDocuments, () => ((SelectedJobGroup != null) && LicenceManager.LicenseDrawingViewer && SyncManager.Capabilities.DocumentViewer));
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Initialize the data for this instance
        /// </summary>
        protected override void Init(object initData)
        {
            switch (initData)
            {
                case InitData pdata:
                    {
                        CurrentEmployee = pdata.Employee;

                        // Populate the jobs
                        PopulateJobs();
                    }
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
            await PopToPage<EmployeeListView>();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Handle user pressing the start button
        /// </summary>
        private async void DoStart()
        {
            // Check the license
            if (Managers.LicenceManager.Licensing.LicenseState == Existco.Licensing.LicenseStatus.Expired)
            {
                // Operation not possible, license has expired
                await DisplayAlert("Error", "Could not process jobs - License expired", "OK");
                // The expiry check happens before any loading state is set, so the early return
                // needs no SetLoadingComplete.
                return;
            }

            try
            {
                SetLoadingRunning(Settings.JobAssistant_FinishAssigned ? "Finishing Jobs..." : "Starting Jobs...");

                // One setting switches the whole screen between finish and start mode, and
                // StartCommand blocks finish mode unless finishing is also allowed.
                using (WebService wsService = await WebService.Create())
                {
                    if (Settings.JobAssistant_FinishAssigned)
                    {
                        // Send the finished jobs to the web service
                        await wsService.JobsFinish(m_eCurrentEmployee.ID, Job.SaveForWebService(SelectedJobs));
                    }
                    else
                    {
                        // Send the started jobs to the web service
                        await wsService.JobsStart(m_eCurrentEmployee.ID, Job.SaveForWebService(SelectedJobs));
                    }
                }

                // Clear the jobs list and return to the employee list
                JobsSource = null;
                // The page is left only after the server call succeeds; on failure the list and
                // selection stay so the user can retry.
                await PopToPage<EmployeeListView>();
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", e.Message, "OK");
            }
            finally
            {
                // Runs after both success and failure, so the loading indicator never stays up.
                SetLoadingComplete();
            }
        }

        /// <summary>
        /// Handle user pressing the documents button
        /// </summary>
        private async void DoDocuments()
        {
            if (SelectedJobGroup != null)
            {
                await PushPage<Views.DocumentViewer.DocumentSearchView>(new DocumentViewer.DocumentSearchViewModel.InitData(SelectedJobGroup.ContractID, SelectedJobGroup.PhaseID, SelectedJobGroup.MarkName, true));
            }
        }
        #endregion

        #region Job Population

        /// <summary>
        /// Populate the assigned jobs
        /// </summary>
        private async void PopulateJobs()
        {
            try
            {
                // Clearing first stops old jobs from showing while the reload runs or after it
                // fails.
                JobsSource = null;
                SetLoadingRunning("Loading Jobs...");
                using (WebService wsService = await WebService.Create())
                {
                    // The list holds only this employee's assigned jobs; a failure leaves it null.
                    JobsSource = Job.LoadFromWebService(await wsService.JobsGetAssigned(m_eCurrentEmployee.ID));
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", e.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }
        #endregion
    }
}
