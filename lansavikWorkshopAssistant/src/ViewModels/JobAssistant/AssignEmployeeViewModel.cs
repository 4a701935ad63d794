/*
 * Shows the filtered and sorted employee list from the local database and lets the user pick
 * employees to work on. Assign moves the current and selected employees to a job-selection page
 * chosen by Settings. Clear removes all assigned jobs for the selected employees on the server.
 * Clear and Refresh both re-sync employees from the web service, clear the selection and rebuild
 * the list. Assign and Clear can run only while OperationsEnabled is true.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.JobAssistant;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    public class AssignEmployeeViewModel : BaseViewModel
    {
        public class InitData
        {
            public Employee Employee;
            public InitData(Employee eEmployee)
            {
                Employee = eEmployee;
            }
        }



        private Employee m_eCurrentEmployee;

        private ObservableCollection<Employee> m_ocEmployees;

        /// <summary>
        /// Starts false, so Assign and Clear are disabled until something sets OperationsEnabled.
        /// </summary>
        private bool m_blnOperationsEnabled;



        public Employee CurrentEmployee
        {
            get => m_eCurrentEmployee;
            private set
            {
                m_eCurrentEmployee = value;
                NotifyPropertyChanged(nameof(CurrentEmployee));
            }
        }

        public ObservableCollection<Employee> Employees
        {
            get => m_ocEmployees;
            private set
            {
                m_ocEmployees = value;
                NotifyPropertyChanged(nameof(Employees));
            }
        }

        /// <summary>
        /// Cleared on Init, after Clear and after Refresh, so a rebuilt employee list never keeps a
        /// stale selection.
        /// </summary>
        public ObservableCollection<Employee> SelectedEmployees { get; } = new ObservableCollection<Employee>();

        public bool OperationsEnabled
        {
            get => m_blnOperationsEnabled;
            set
            {
                if (!Equals(m_blnOperationsEnabled, value))
                {
                    m_blnOperationsEnabled = value;
                    NotifyPropertyChanged(nameof(OperationsEnabled));
                    // Both commands read the flag in their canExecute, so each must be told to
                    // re-check it when it changes.
                    AssignCommand.ChangeCanExecute();
                    ClearCommand.ChangeCanExecute();
                }
            }
        }

        public Command AssignCommand { get; }
        public Command ClearCommand { get; }
        public Command RefreshCommand { get; }


        public AssignEmployeeViewModel()
        {
            AssignCommand = new Command(DoAssign, () => m_blnOperationsEnabled);

            ClearCommand = new Command(DoClear, () => m_blnOperationsEnabled);

            RefreshCommand = new Command(DoRefresh);
        }



        /// <summary>
        /// Reads only the local database; the web service is contacted only by Clear and Refresh.
        /// </summary>
        protected override void Init(object initData)
        {
            if (initData is InitData eInitData)
            {
                CurrentEmployee = eInitData.Employee;
            }

            SelectedEmployees.Clear();

            Employees = DataTools.SortEmployees(DataTools.FilterEmployees(Database.Database.Employees));
        }

        protected override async void OnScreenTimeout()
        {
            await this.PopToPage<EmployeeListView>();
        }



        async void DoAssign()
        {
            // Settings choose the job selection flow: Original goes to process selection,
            // Filtered to advanced search. Any other value does nothing.
            switch (Settings.JobAssistant_JobSelectMethod)
            {
                case SyveTro.Enums.JobSelectMethodEnum.Original:
                    // ToList gives the next page a plain List snapshot instead of this observable
                    // collection.
                    await this.ReplacePage<AssignSelectProcessView>(new AssignSelectProcessViewModel.InitData(CurrentEmployee, SelectedEmployees.ToList()));
                    break;

                case SyveTro.Enums.JobSelectMethodEnum.Filtered:
                    await this.ReplacePage<AssignAdvancedSearchEntryView>(new AssignAdvancedSearchEntryViewModel.InitData(CurrentEmployee, SelectedEmployees.ToList()));
                    break;
            }
        }

        /// <summary>
        /// Jobs are removed first, and the employee lookup runs only after that, so the synced data
        /// reflects the removal. If the removal throws, the sync, clearing and rebuild are skipped,
        /// an alert is shown, and the finally block still ends the loading indicator.
        /// </summary>
        async void DoClear()
        {
            try
            {
                SetLoadingRunning("Clearing assigned jobs...");

                using (var wsService = await WebService.Create()) await wsService.JobsRemoveAllAssigned(SelectedEmployees.Cast<Employee>().Select(eEmployee => eEmployee.ID).ToList());

                // SyncFromWebService updates the local database, which the next line re-reads to
                // rebuild Employees.
                using (var wsService = await WebService.Create()) Employee.SyncFromWebService(await wsService.LookupEmployees(false));


                SelectedEmployees.Clear();

                Employees = DataTools.SortEmployees(DataTools.FilterEmployees(Database.Database.Employees));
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

        async void DoRefresh()
        {
            try
            {
                SetLoadingRunning("Loading employees...");

                // Same re-sync and rebuild as in DoClear, without removing any jobs.
                using (var wsService = await WebService.Create()) Employee.SyncFromWebService(await wsService.LookupEmployees(false));


                SelectedEmployees.Clear();

                Employees = DataTools.SortEmployees(DataTools.FilterEmployees(Database.Database.Employees));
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
    }
}
