/*
 * Lets a user narrow job selection for an employee by picking a contract and process, then mark,
 * mark item, work order, cutting plan, bundle and phase. Init stores the caller's data and calls
 * PopulateContractsProcesses, which fills contracts and processes from the local database and
 * restores this employee's saved choices through SelectorStore. When a real contract or process is
 * restored, or when UseContractProcessCommand runs, DoUseContractProcess reloads the dependent
 * lists for that contract and restores their choices. AcceptSelectionsCommand is enabled only
 * after such a load succeeds. It turns the choices into AdvancedSearchParams and either returns
 * them to the caller or opens the new-job page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Views.JobAssistant;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    public class AssignAdvancedSearchEntryViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigation payload read by Init; SelectedEmployees is passed on unchanged to the new-job
        /// page when selections are accepted.
        /// </summary>
        public class InitData
        {
            public Employee Employee;
            public List<Employee> SelectedEmployees;
            /// <summary>
            /// False by default, so accepting replaces this page with AssignNewJobView; true pops
            /// back and hands the search parameters to the previous page.
            /// </summary>
            public bool ReturnToCaller;

            public InitData(Employee eEmployee, List<Employee> lstSelectedEmployees, bool blnReturnToCaller = false)
            {
                Employee = eEmployee;
                SelectedEmployees = lstSelectedEmployees;
                ReturnToCaller = blnReturnToCaller;
            }
        }



        private Employee m_cCurrentEmployee;

        private List<Employee> m_lstSelectedEmployees;

        private bool m_blnReturnToCaller = false;

        private Contract m_cSelectedContract;

        private Process m_pSelectedProcess;

        private Mark m_mSelectedMark;

        private MarkItem m_miSelectedMarkItem;

        private WorkOrder m_woSelectedWorkOrder;

        private CuttingPlan m_cpSelectedCuttingPlan;

        private Bundle m_bSelectedBundle;

        private Phase m_pSelectedPhase;

        /// <summary>
        /// Gates AcceptSelectionsCommand through the command's canExecute lambda; it is set only by
        /// DoUseContractProcess.
        /// </summary>
        private bool m_blnHasLoaded = false;



        public Employee CurrentEmployee
        {
            get => m_cCurrentEmployee;
            private set
            {
                m_cCurrentEmployee = value;
                NotifyPropertyChanged(nameof(CurrentEmployee));
            }
        }

        public List<Employee> SelectedEmployees
        {
            get => m_lstSelectedEmployees;
            private set
            {
                m_lstSelectedEmployees = value;
                NotifyPropertyChanged(nameof(SelectedEmployees));
                // SelectedEmployeesText is derived from this list, so its change is raised here as
                // well.
                NotifyPropertyChanged(nameof(SelectedEmployeesText));
            }
        }

        public string SelectedEmployeesText
        {
            get
            {
                if (m_lstSelectedEmployees == null) return string.Empty;
                // Joins employee names with a comma and space, e.g. names A and B give "A, B"; an
                // empty list gives an empty string.
                return string.Join(", ", from eEmployee in m_lstSelectedEmployees select eEmployee.Name);
            }
        }



        public Contract SelectedContract
        {
            get => m_cSelectedContract;
            // Setting this only notifies the view; the dependent lists are not reloaded until
            // UseContractProcessCommand runs.
            set
            {
                m_cSelectedContract = value;
                NotifyPropertyChanged(nameof(SelectedContract));
            }
        }

        public Process SelectedProcess
        {
            get => m_pSelectedProcess;
            set
            {
                m_pSelectedProcess = value;
                NotifyPropertyChanged(nameof(SelectedProcess));
            }
        }

        public Mark SelectedMark
        {
            get => m_mSelectedMark;
            set
            {
                m_mSelectedMark = value;
                NotifyPropertyChanged(nameof(SelectedMark));
            }
        }

        public MarkItem SelectedMarkItem
        {
            get => m_miSelectedMarkItem;
            set
            {
                m_miSelectedMarkItem = value;
                NotifyPropertyChanged(nameof(SelectedMarkItem));
            }
        }

        public WorkOrder SelectedWorkOrder
        {
            get => m_woSelectedWorkOrder;
            set
            {
                m_woSelectedWorkOrder = value;
                NotifyPropertyChanged(nameof(SelectedWorkOrder));
            }
        }

        public CuttingPlan SelectedCuttingPlan
        {
            get => m_cpSelectedCuttingPlan;
            set
            {
                m_cpSelectedCuttingPlan = value;
                NotifyPropertyChanged(nameof(SelectedCuttingPlan));
            }
        }

        public Bundle SelectedBundle
        {
            get => m_bSelectedBundle;
            set
            {
                m_bSelectedBundle = value;
                NotifyPropertyChanged(nameof(SelectedBundle));
            }
        }

        public Phase SelectedPhase
        {
            get => m_pSelectedPhase;
            set
            {
                m_pSelectedPhase = value;
                NotifyPropertyChanged(nameof(SelectedPhase));
            }
        }



        public bool HasLoaded
        {
            get => m_blnHasLoaded;
            set
            {
                // Notifies only on a real change, and then calls ChangeCanExecute so the Accept
                // button re-reads m_blnHasLoaded.
                if (!Equals(m_blnHasLoaded, value))
                {
                    m_blnHasLoaded = value;
                    NotifyPropertyChanged(nameof(HasLoaded));
                    AcceptSelectionsCommand.ChangeCanExecute();
                }
            }
        }

        public Command UseContractProcessCommand { get; }
        public Command AcceptSelectionsCommand { get; }

        public Command ClearSelectionsCommand { get; }



        /// <summary>
        /// After a load, each list starts with an All entry (Marks and MarkItems also have a None
        /// entry at index 1), followed by the loaded items; code below relies on those fixed
        /// indexes.
        /// </summary>
        public ObservableCollection<Contract> Contracts { get; } = new ObservableCollection<Contract>();

        public ObservableCollection<Process> Processes { get; } = new ObservableCollection<Process>();

        public ObservableCollection<Mark> Marks { get; } = new ObservableCollection<Mark>();

        public ObservableCollection<MarkItem> MarkItems { get; } = new ObservableCollection<MarkItem>();

        public ObservableCollection<WorkOrder> WorkOrders { get; } = new ObservableCollection<WorkOrder>();

        public ObservableCollection<CuttingPlan> CuttingPlans { get; } = new ObservableCollection<CuttingPlan>();

        public ObservableCollection<Bundle> Bundles { get; } = new ObservableCollection<Bundle>();

        public ObservableCollection<Phase> Phases { get; } = new ObservableCollection<Phase>();



        public AssignAdvancedSearchEntryViewModel()
        {
            UseContractProcessCommand = new Command(DoUseContractProcess);

            // Accept stays disabled until a dependent-list load has finished without error.
            AcceptSelectionsCommand = new Command(DoAcceptSelections, () => m_blnHasLoaded);

            ClearSelectionsCommand = new Command(DoClearSelectionsCommand);
        }



        protected override void Init(object initData)
        {
            if (initData is InitData eInitData)
            {
                CurrentEmployee = eInitData.Employee;

                SelectedEmployees = eInitData.SelectedEmployees;

                m_blnReturnToCaller = eInitData.ReturnToCaller;
            }

            // Runs after the fields above are set, because it reads CurrentEmployee to restore
            // saved selections.
            PopulateContractsProcesses();
        }

        protected override async void OnScreenTimeout()
        {
            // On timeout the navigation stack is unwound back to the employee list.
            await this.PopToPage<EmployeeListView>();
        }



        /// <summary>
        /// Clears and reloads every list that depends on the chosen contract, then restores this
        /// employee's saved choices in those lists. Any exception shows an alert and leaves
        /// HasLoaded false, so Accept stays disabled; the finally block always ends the loading
        /// indicator.
        /// </summary>
        async void DoUseContractProcess()
        {
            int? intContractID;
            List<Mark> lstMarks = null;
            List<MarkItem> lstMarkItems = null;
            List<WorkOrder> lstWorkOrders = null;
            List<CuttingPlan> lstCuttingPlans = null;
            List<Bundle> lstBundles = null;
            List<Phase> lstPhases = null;

            SetLoadingRunning("Loading data...");

            try
            {
                // First reset everything while disabling the buttons.
                HasLoaded = false;

                Marks.Clear();

                MarkItems.Clear();

                WorkOrders.Clear();

                CuttingPlans.Clear();

                Bundles.Clear();

                Phases.Clear();

                // Selections are nulled so no item from the previous contract stays selected while
                // the lists are rebuilt.
                SelectedMark = null;

                SelectedMarkItem = null;

                SelectedWorkOrder = null;

                SelectedCuttingPlan = null;

                SelectedBundle = null;

                SelectedPhase = null;

                // The contract and process are saved for this employee before the lookups, so they
                // stay recorded even if a lookup fails.
                SelectorStore.UpdateConfig(CurrentEmployee, m_cSelectedContract, m_pSelectedProcess);

                // Retrieve info.
                intContractID = ((m_cSelectedContract != null) && (m_cSelectedContract.ID > -1)) ? m_cSelectedContract.ID : (int?)null;

                // A contract with ID 0 or higher gives a value and triggers the lookups; a null
                // contract or an ID of -1 or lower skips them, leaving the lists null so only the
                // sentinel entries are shown.
                if (intContractID != null)
                {
                    // The service is disposed only after all five lookups have finished, because
                    // Task.WhenAll is awaited inside the using block.
                    using (var wsService = await WebService.Create())
                    {
                        // The five lookups run at the same time; each lambda writes its own
                        // captured list, and the results are read only after WhenAll completes.
                        await Task.WhenAll(Task.Run(async () =>
                            {
                                var lstWSMarks = await wsService.LookupMarks(intContractID: (int)intContractID);

                                lstMarks = Mark.LoadListFromWebService(lstWSMarks);
                            }),
                            Task.Run(async () =>
                            {
                                var lstWSMarkItems = await wsService.LookupMarkItems(intContractID: (int)intContractID);

                                lstMarkItems = MarkItem.LoadListFromWebService(lstWSMarkItems);
                            }),
                            Task.Run(async () =>
                            {
                                var lstWSWorkOrders = await wsService.LookupWorkOrders(intContractID: (int)intContractID);

                                lstWorkOrders = WorkOrder.LoadListFromWebService(lstWSWorkOrders);
                            }),
                            Task.Run(async () =>
                            {
                                var lstWSCuttingPlans = await wsService.LookupCuttingPlans(intContractID: (int)intContractID);

                                lstCuttingPlans = CuttingPlan.LoadListFromWebService(lstWSCuttingPlans);
                            }),
                            Task.Run(async () =>
                            {
                                var lstWSBundles = await wsService.LookupBundles(intContractID: (int)intContractID);

                                lstBundles = Bundle.LoadListFromWebService(lstWSBundles);
                            }));
                    }

                    // Phases come from the local database, not the web service, and are filtered
                    // to the same contract ID.
                    lstPhases = new List<Phase>(DataTools.Filter(Database.Database.Phases, p => p.ContractID == (int)intContractID));
                }

                // Start with the All values.
                Marks.Add(new MarkAll());

                // The None entry must sit at index 1, because it is passed to config.Get below as
                // Marks[1].
                Marks.Add(new MarkNone());

                MarkItems.Add(new MarkItemAll());

                MarkItems.Add(new MarkItemNone());

                WorkOrders.Add(new WorkOrderAll());

                CuttingPlans.Add(new CuttingPlanAll());

                Bundles.Add(new BundleAll());

                Phases.Add(new PhaseAll());



                // Now load all other values.
                if (lstMarks != null)
                {
                    foreach (var mark in lstMarks) Marks.Add(mark);
                }

                if (lstMarkItems != null)
                {
                    foreach (var eMarkItem in lstMarkItems) MarkItems.Add(eMarkItem);
                }

                if (lstWorkOrders != null)
                {
                    foreach (var eWorkOrder in lstWorkOrders) WorkOrders.Add(eWorkOrder);
                }

                if (lstCuttingPlans != null)
                {
                    foreach (var eCuttingPlan in lstCuttingPlans) CuttingPlans.Add(eCuttingPlan);
                }

                if (lstBundles != null)
                {
                    foreach (var eBundle in lstBundles) Bundles.Add(eBundle);
                }

                if (lstPhases != null)
                {
                    foreach (var ePhase in lstPhases) Phases.Add(ePhase);
                }



                var config = SelectorStore.GetConfig(CurrentEmployee);

                // With loaded data the saved choice is looked up in the loaded list, with the All
                // entry and, for marks and mark items, the None entry passed as alternatives.
                // Without data the All entry is selected.
                SelectedMark = lstMarks != null ? config.Get(lstMarks, Marks[0], Marks[1]) : Marks[0];

                SelectedMarkItem = lstMarkItems != null ? config.Get(lstMarkItems, MarkItems[0], MarkItems[1]) : MarkItems[0];

                SelectedWorkOrder = lstWorkOrders != null ? config.Get(lstWorkOrders, WorkOrders[0]) : WorkOrders[0];

                SelectedCuttingPlan = lstCuttingPlans != null ? config.Get(lstCuttingPlans, CuttingPlans[0]) : CuttingPlans[0];

                SelectedBundle = lstBundles != null ? config.Get(lstBundles, Bundles[0]) : Bundles[0];

                SelectedPhase = lstPhases != null ? config.Get(lstPhases, Phases[0]) : Phases[0];



                // Reached only when every step above succeeded, and this is what enables Accept.
                HasLoaded = true;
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

        async void DoAcceptSelections()
        {
            // The All sentinel and null both become null, so AdvancedSearchParams receives null
            // for any level the user did not narrow.
            var eSelectedContract = (m_cSelectedContract != null) && !(m_cSelectedContract is ContractAll) ? m_cSelectedContract : null;

            var eSelectedProcess = (m_pSelectedProcess != null) && !(m_pSelectedProcess is ProcessAll) ? m_pSelectedProcess : null;

            var eSelectedMark = (m_mSelectedMark != null) && !(m_mSelectedMark is MarkAll) ? m_mSelectedMark : null;

            var eSelectedMarkItem = (m_miSelectedMarkItem != null) && !(m_miSelectedMarkItem is MarkItemAll) ? m_miSelectedMarkItem : null;

            var eSelectedWorkOrder = (m_woSelectedWorkOrder != null) && !(m_woSelectedWorkOrder is WorkOrderAll) ? m_woSelectedWorkOrder : null;

            var eSelectedCutPlan = (m_cpSelectedCuttingPlan != null) && !(m_cpSelectedCuttingPlan is CuttingPlanAll) ? m_cpSelectedCuttingPlan : null;

            var eSelectedBundle = (m_bSelectedBundle != null) && !(m_bSelectedBundle is BundleAll) ? m_bSelectedBundle : null;

            var eSelectedPhase = (m_pSelectedPhase != null) && !(m_pSelectedPhase is PhaseAll) ? m_pSelectedPhase : null;

            var eAdvancedSearchParams = new AdvancedSearchParams(eSelectedContract, eSelectedProcess, eSelectedMark, eSelectedMarkItem, eSelectedWorkOrder, eSelectedCutPlan, eSelectedBundle, eSelectedPhase);

            // The raw selections, including the All sentinels, are stored so the same entries can
            // be restored next time.
            SelectorStore.UpdateConfig(CurrentEmployee, m_cSelectedContract, m_pSelectedProcess, m_mSelectedMark, m_miSelectedMarkItem, m_woSelectedWorkOrder, m_cpSelectedCuttingPlan, m_bSelectedBundle, m_pSelectedPhase);

            // Both branches pass the same parameters; on the new-job path the process given
            // separately is the one already mapped to null when All is chosen.
            if (m_blnReturnToCaller) await PopPage(eAdvancedSearchParams);

            else await this.ReplacePage<AssignNewJobView>(new AssignNewJobViewModel.InitData(CurrentEmployee, eSelectedProcess, SelectedEmployees, aspParams: eAdvancedSearchParams));
        }

        /// <summary>
        /// Resets mark, mark item, work order, cutting plan and bundle to their first entry, which
        /// after a load is the All entry. A list that is still empty gives null.
        /// </summary>
        void DoClearSelectionsCommand()
        {
            SelectedMark = Marks.Count > 0 ? Marks[0] : null;

            SelectedMarkItem = MarkItems.Count > 0 ? MarkItems[0] : null;

            SelectedWorkOrder = WorkOrders.Count > 0 ? WorkOrders[0] : null;

            SelectedCuttingPlan = CuttingPlans.Count > 0 ? CuttingPlans[0] : null;

            SelectedBundle = Bundles.Count > 0 ? Bundles[0] : null;
        }

        /// <summary>
        /// Rebuilds the contract and process lists with an All entry at index 0, then restores this
        /// employee's saved contract and process. If either one is a real entry (ID 0 or higher),
        /// DoUseContractProcess is started; it is not awaited, and its finally block ends the
        /// loading indicator. Otherwise loading is ended here.
        /// </summary>
        async void PopulateContractsProcesses()
        {
            // Get ALL the contracts
            List<Contract> lstAllContracts = new List<Contract>();

            List<Process> lstAllProcesses = new List<Process>();



            SetLoadingRunning("Loading data...");

            try
            {
                Contracts.Clear();

                Processes.Clear();

                SelectedContract = null;

                SelectedProcess = null;



                // First add the All values
                Contracts.Add(new ContractAll());

                Processes.Add(new ProcessAll());



                // Now add the actual values.
                foreach (var eContract in DataTools.SortContracts(Database.Database.Contracts))
                {
                    Contracts.Add(eContract);

                    // These lists hold only real entries, without the All sentinel, so config.Get
                    // can match saved choices against them while Contracts[0] acts as the
                    // fallback.
                    lstAllContracts.Add(eContract);
                }

                // Processes are filtered and then sorted; contracts are only sorted.
                foreach (var eProcess in DataTools.SortProcesses(DataTools.FilterProcesses(Database.Database.Processes)))
                {
                    Processes.Add(eProcess);

                    lstAllProcesses.Add(eProcess);
                }



                // Should we take the value from the employee selection config?
                var config = SelectorStore.GetConfig(CurrentEmployee);

                SelectedContract = config.Get(lstAllContracts, Contracts[0]);

                SelectedProcess = config.Get(lstAllProcesses, Processes[0]);



                // Even with only a process chosen and the contract left on All,
                // DoUseContractProcess still runs; it then finds no contract ID and shows only the
                // sentinel entries.
                if ((SelectedContract != null) && (SelectedContract.ID >= 0) || (SelectedProcess != null) && (SelectedProcess.ID >= 0))
                {
                    DoUseContractProcess();
                }
                else SetLoadingComplete();
            }
            catch (Exception e)
            {
                // There is no finally block here, so the loading indicator is ended on each path
                // separately.
                await DisplayAlert("Error", e.Message, "OK");

                SetLoadingComplete();
            }
        }
    }
}
