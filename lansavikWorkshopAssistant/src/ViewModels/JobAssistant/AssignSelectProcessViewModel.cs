using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Views.JobAssistant;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    /*********************** Class AssignSelectProcessViewModel Started *****************************/

    /// <summary>This class contains the content for the AssignSelectProcessPage.</summary>
    public class AssignSelectProcessViewModel : BaseViewModel
    {
        #region Private Data Members

        private Employee m_eCurrentEmployee;
        private List<Employee> m_lstSelectedEmployees;
        private ObservableCollection<Process> m_ocProcesses;
        private Process m_pSelectedProcess;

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


        /// <summary>The selected employee(s) to assign the new job(s) to.</summary>
        public List<Employee> SelectedEmployees
        {
            get => m_lstSelectedEmployees;
            private set
            {
                m_lstSelectedEmployees = value;
                NotifyPropertyChanged(); // Name of property inferred by caller property.
                NotifyPropertyChanged("SelectedEmployeesText");
            }
        } // End propery SelectedEmployees


        /// <summary>The selected employees in a string format for display.</summary>
        public string SelectedEmployeesText
        {
            get
            {
                if (m_lstSelectedEmployees == null) return string.Empty;
                return string.Join(", ", m_lstSelectedEmployees.Cast<Employee>().Select(eEmployee => eEmployee.Name));
            }
        } // End propery SelectedEmployeesText


        /// <summary>The avaialbe processes that the employee can choose from.</summary>
        public ObservableCollection<Process> Processes
        {
            get => m_ocProcesses;
            set
            {
                m_ocProcesses = value;
                NotifyPropertyChanged(); // Name of property inferred by caller property.
            }
        }


        /// <summary>The Process selected by the employee.</summary>
        public Process SelectedProcess
        {
            get => m_pSelectedProcess;
            set
            {
                m_pSelectedProcess = value;
                NotifyPropertyChanged(); // Name of property inferred by caller property.
                // The null check is needed because the constructor assigns Processes before the
                // commands exist, and a binding may set this property early.
                NextCommand?.ChangeCanExecute();
            }
        } // End propery SelectedProcess


        /// <summary>Indicates if the camera scanner command can be used.</summary>
        public bool EnableCameraScannerProcess => Settings.JobAssistant_EnableCameraScannerProcess;

        #endregion Properties
        #region Commands

        /// <summary>The command used to call up the next screen after the process has been selected.</summary>
        public Command NextCommand { get; }


        /// <summary>The command used to perform a camera scan of a process.</summary>
        public Command ScanCommand { get; }
        #endregion Commands
        #region Public Methods

        /// <summary>Initializes a new instance of the AssignSelectProcessViewModel class.</summary>
        public AssignSelectProcessViewModel() : base()
        {
            // Processes come from the local database, filtered and sorted, when the model is
            // constructed, not in Init.
            Processes = DataTools.SortProcesses(DataTools.FilterProcesses(Database.Database.Processes));
            // The scan command's availability follows the same setting exposed by
            // EnableCameraScannerProcess.
            ScanCommand = new Command(DoScan, () => Settings.JobAssistant_EnableCameraScannerProcess);
            NextCommand = new Command(DoNext, () => m_pSelectedProcess != null);
        } // End default constructor


        /// <summary>The overridden Init method called to initialize this view model.</summary>
        /// <param name="initData">Any input data to process. If none, this value is passed as null or an empty string.</param>
        protected override void Init(object initData)
        {
            if (initData is InitData idData)
            {
                CurrentEmployee = idData.Employee;
                SelectedEmployees = idData.EmployeeList;
            }
        } // End method Init


        /// <summary>Called when the screen times out to move to the proper page.</summary>
        protected override async void OnScreenTimeout() => await PopToPage<EmployeeListView>();
        #endregion Public Methods
        #region Private Methods

        /// <summary>Called from the ScanCommand to open the camera and process a new scanned item.</summary>
        private async void DoScan()
        {
            string strProcess = await ScannerManager.ManualScan();
            // The scanned text is passed as a barcode to the job page, which then searches by
            // barcode instead of listing a process. ReplacePage keeps this page out of the back
            // stack.
            if (strProcess != null) await ReplacePage<AssignNewJobView>(new AssignNewJobViewModel.InitData(CurrentEmployee, SelectedProcess, SelectedEmployees, strProcess));
        } // End method DoScan


        /// <summary>Navigates to the AssignNewJobView Page.</summary>
        private async void DoNext()
        {
            // The selected process is checked again because the command may run before CanExecute
            // has been refreshed.
            if (SelectedProcess != null) await ReplacePage<AssignNewJobView>(new AssignNewJobViewModel.InitData(CurrentEmployee, SelectedProcess, SelectedEmployees));
        } // End method DoNext
        #endregion Private Methods
        #region InitData


        /// <summary>The data used to initialize this page.</summary>
        public class InitData
        {
            /// <summary>The current employee to assign the job to.</summary>
            public Employee Employee;
            /// <summary>The list of selected employees.</summary>
            public List<Employee> EmployeeList;

            /// <summary>Initializes a new instance of the InitData class.</summary>
            public InitData(Employee eEmployee, List<Employee> lstEmployeeList)
            {
                Employee = eEmployee;
                EmployeeList = lstEmployeeList;
            } // End constructor
        } // End class InitData
        #endregion InitData
    } // End class AssignSelectProcessViewModel
    /*********************** Class AssignSelectProcessViewModel Ended *****************************/
} // End namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
