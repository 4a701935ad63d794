/*
 * Drives a Xamarin.Forms screen where an employee narrows a job search: first by contract and
 * process, then by mark, mark item, work order, cutting plan, bundle and phase. Init records the
 * employee and the return mode, fills the contract and process lists from the local database, and
 * restores that employee's last choices from SelectorStore. DoUseContractProcess rebuilds the
 * dependent lists for the chosen contract and restores their stored choices. It fetches five lists
 * in parallel from the web service and reads phases from the local database. Accepting turns "all"
 * placeholders into nulls inside an AdvancedSearchParams, saves the raw choices, and either pops
 * back to the caller with the result or replaces this page with the new-job page.
 */
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.JobAssistant;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
  public class AdvancedSearchEntryViewModel : BaseViewModel
  {
    /// <summary>
    /// Argument Init expects; ReturnToCaller decides whether accepting pops this page with the
    /// search parameters or swaps it for the new-job page.
    /// </summary>
    public class InitData
    {
      public Employee Employee;
      public bool ReturnToCaller;

      public InitData(Employee eEmployee, bool blnReturnToCaller)
      {
        Employee = eEmployee;
        ReturnToCaller = blnReturnToCaller;
      }
    }

    #region Private Fields

    private bool m_blnReturnToCaller = default;
    private Employee m_cCurrentEmployee = null;
    private Contract m_cSelectedContract = null;
    private Process m_pSelectedProcess = null;

    private Mark m_mSelectedMark = null;
    private MarkItem m_miSelectedMarkItem = null;
    private WorkOrder m_woSelectedWorkOrder = null;
    private CuttingPlan m_cpSelectedCuttingPlan = null;
    private Bundle m_bSelectedBundle = null;
    private Phase m_pSelectedPhase = null;

    /// <summary>
    /// Backs HasLoaded; the accept command's can-execute predicate reads this field directly.
    /// </summary>
    private bool m_blnHasLoaded = default;

    #endregion

    #region Public Properties

    public Employee CurrentEmployee
    {
      get => m_cCurrentEmployee;
      private set
      {
        m_cCurrentEmployee = value;
        NotifyPropertyChanged(nameof(CurrentEmployee));
      }
    }

    public Contract SelectedContract
    {
      get => m_cSelectedContract;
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
        // Notifies and re-queries the accept command only on a real change, so bound buttons
        // enable or disable as loading starts and ends.
        if (!Equals(m_blnHasLoaded, value))
        {
          m_blnHasLoaded = value;
          NotifyPropertyChanged(nameof(HasLoaded));
          AcceptSelectionsCommand.ChangeCanExecute();
        }
      }
    }

    #endregion

    #region Public Commands

    public Command UseContractProcessCommand { get; }
    public Command AcceptSelectionsCommand { get; }
    public Command ClearSelectionsCommand { get; }

    #endregion

    /// <summary>
    /// Once populated, index 0 of every list holds its "all" placeholder, and the clear and restore
    /// logic depends on that position.
    /// </summary>
    public ObservableCollection<Contract> Contracts { get; } =
      new ObservableCollection<Contract>();
    public ObservableCollection<Process> Processes { get; } =
      new ObservableCollection<Process>();

    public ObservableCollection<Mark> Marks { get; } =
      new ObservableCollection<Mark>();
    public ObservableCollection<MarkItem> MarkItems { get; } =
      new ObservableCollection<MarkItem>();
    public ObservableCollection<WorkOrder> WorkOrders { get; } = 
      new ObservableCollection<WorkOrder>();
    public ObservableCollection<CuttingPlan> CuttingPlans { get; } = 
      new ObservableCollection<CuttingPlan>();
    public ObservableCollection<Bundle> Bundles { get; } = 
      new ObservableCollection<Bundle>();
    public ObservableCollection<Phase> Phases { get; } = 
      new ObservableCollection<Phase>();

    public AdvancedSearchEntryViewModel()
    {
      UseContractProcessCommand = new Command(DoUseContractProcess);
      // Accept stays disabled until a dependent load succeeds, so if Init finds no stored contract
      // or process it remains disabled until UseContractProcessCommand runs.
      AcceptSelectionsCommand = new Command(DoAcceptSelections, () => m_blnHasLoaded);
      ClearSelectionsCommand = new Command(DoClearSelectionsCommand);
    }

    /// <summary>
    /// A non-InitData argument leaves the employee null and the return flag false, but population
    /// still runs; it is async void, so Init returns before it finishes.
    /// </summary>
    protected override void Init(object initData)
    {
      if (initData is InitData id)
      {
        CurrentEmployee = id.Employee;
        m_blnReturnToCaller = id.ReturnToCaller;
      }
      PopulateContractsProcesses();
    }

    /// <summary>
    /// On screen timeout, navigation falls back to the employee list page.
    /// </summary>
    protected override async void OnScreenTimeout()
    {
      await PopToPage<EmployeeListView>();
    }

    private async void DoUseContractProcess()
    {
      int? intContractID = null;
      int? intProcessID = null;
      List<Mark> lstMarks = null;
      List<MarkItem> lstMarkItems = null;
      List<WorkOrder> lstWorkOrders = null;
      List<CuttingPlan> lstCuttingPlans = null;
      List<Bundle> lstBundles = null;
      List<Phase> lstPhases = null;

      SetLoadingRunning("Loading data...");
      try
      {
        // Cleared first so accept is blocked while the lists are emptied and refetched.
        HasLoaded = false;
        Marks.Clear();
        MarkItems.Clear();
        WorkOrders.Clear();
        CuttingPlans.Clear();
        Bundles.Clear();
        Phases.Clear();

        // Drops selections from the previous contract so no stale item outlives its list.
        SelectedMark = null;
        SelectedMarkItem = null;
        SelectedWorkOrder = null;
        SelectedCuttingPlan = null;
        SelectedBundle = null;
        SelectedPhase = null;

        // The contract and process choice is stored before loading, so it is kept even if the
        // fetch below fails.
        SelectorStore.UpdateConfig(CurrentEmployee, m_cSelectedContract, m_pSelectedProcess);
        // Only IDs of zero or more count as a filter, e.g. ID 0 is used, -1 is not.
        if (m_cSelectedContract != null && m_cSelectedContract.ID > -1)
          intContractID = m_cSelectedContract.ID;
        if (m_pSelectedProcess != null && m_pSelectedProcess.ID > -1)
          intProcessID = m_pSelectedProcess.ID;
        // With only a process chosen, nothing is fetched and each list ends up holding just its
        // placeholders.
        if (intContractID != null)
        {
          using WebService wsService = await WebService.Create();
          // The five lookups share one service instance and each writes its own local list. If any
          // lookup throws, control jumps to the catch while the collections are still empty and
          // HasLoaded is still false.
          await Task.WhenAll(
            Task.Run(async () =>
            {
              lstMarks = Mark.LoadListFromWebService(await wsService.LookupMarks((int)intContractID));
            }),
            Task.Run(async () =>
            {
              lstMarkItems = MarkItem.LoadListFromWebService(await wsService.LookupMarkItems((int)intContractID));
            }),
            Task.Run(async () =>
            {
              lstWorkOrders = WorkOrder.LoadListFromWebService(await wsService.LookupWorkOrders((int)intContractID));
            }),
            Task.Run(async () =>
            {
              lstCuttingPlans = CuttingPlan.LoadListFromWebService(await wsService.LookupCuttingPlans((int)intContractID));
            }),
            Task.Run(async () =>
            {
              lstBundles = Bundle.LoadListFromWebService(await wsService.LookupBundles((int)intContractID));
            })
          );
          // Phases come from the local database, filtered by contract ID, not from the web
          // service.
          lstPhases = Database.Database.Phases.Filter(new Predicate<Phase>(
            p => p.ContractID == (int)intContractID)).ToList();
        }

        // "All" goes in at index 0, and marks and mark items also get "none" at index 1; the
        // restore calls below index these slots directly.
        Marks.Add(new MarkAll());
        Marks.Add(new MarkNone());
        MarkItems.Add(new MarkItemAll());
        MarkItems.Add(new MarkItemNone());
        WorkOrders.Add(new WorkOrderAll());
        CuttingPlans.Add(new CuttingPlanAll());
        Bundles.Add(new BundleAll());
        Phases.Add(new PhaseAll());

        if (lstMarks != null)
        {
          foreach (Mark m in lstMarks)
            Marks.Add(m);
        }
        if (lstMarkItems != null)
        {
          foreach (MarkItem mi in lstMarkItems)
            MarkItems.Add(mi);
        }
        if (lstWorkOrders != null)
        {
          foreach (WorkOrder wo in lstWorkOrders)
            WorkOrders.Add(wo);
        }
        if (lstCuttingPlans != null)
        {
          foreach (CuttingPlan cp in lstCuttingPlans)
            CuttingPlans.Add(cp);
        }
        if (lstBundles != null)
        {
          foreach (Bundle b in lstBundles)
            Bundles.Add(b);
        }
        if (lstPhases != null)
        {
          foreach (Phase p in lstPhases)
            Phases.Add(p);
        }

        // Read after the update above, so the entry reflects the contract and process just stored.
        SelectorStore.StoreEntry seConfig = SelectorStore.GetConfig(CurrentEmployee);

        // Each list is passed with its placeholder entries so a stored choice can be matched; when
        // nothing was loaded, the "all" entry is chosen directly.
        if (lstMarks != null)
          SelectedMark = seConfig.Get(lstMarks, Marks[0], Marks[1]);
        else
          SelectedMark = Marks[0];
        if (lstMarkItems != null)
          SelectedMarkItem = seConfig.Get(lstMarkItems, MarkItems[0], MarkItems[1]);
        else
          SelectedMarkItem = MarkItems[0];
        if (lstWorkOrders != null)
          SelectedWorkOrder = seConfig.Get(lstWorkOrders, WorkOrders[0]);
        else
          SelectedWorkOrder = WorkOrders[0];
        if (lstCuttingPlans != null)
          SelectedCuttingPlan = seConfig.Get(lstCuttingPlans, CuttingPlans[0]);
        else
          SelectedCuttingPlan = CuttingPlans[0];
        if (lstBundles != null)
          SelectedBundle = seConfig.Get(lstBundles, Bundles[0]);
        else
          SelectedBundle = Bundles[0];
        if (lstPhases != null)
          SelectedPhase = seConfig.Get(lstPhases, Phases[0]);
        else
          SelectedPhase = Phases[0];

        HasLoaded = true;
      }
      catch (Exception ex)
      {
        // After an error HasLoaded stays false, so accept remains disabled.
        await DisplayAlert("Error", ex.Message, "OK");
      }
      finally
      {
        // Runs on success and failure alike, so the loading indicator always ends.
        SetLoadingComplete();
      }
    }

    /// <summary>
    /// Null and each "all" placeholder both become null, meaning no filter; MarkNone and
    /// MarkItemNone are not mapped and pass through as values.
    /// </summary>
    private async void DoAcceptSelections()
    {
      Contract cContract = m_cSelectedContract == null || m_cSelectedContract is ContractAll ?
        null : m_cSelectedContract;
      Process pProcess = m_pSelectedProcess == null || m_pSelectedProcess is ProcessAll ?
        null : m_pSelectedProcess;
      Mark mMark = m_mSelectedMark == null || m_mSelectedMark is MarkAll ?
        null : m_mSelectedMark;
      MarkItem miMarkItem = m_miSelectedMarkItem == null || m_miSelectedMarkItem is MarkItemAll ?
        null : m_miSelectedMarkItem;
      WorkOrder woWorkOrder = m_woSelectedWorkOrder == null || m_woSelectedWorkOrder is WorkOrderAll ?
        null : m_woSelectedWorkOrder;
      CuttingPlan cpCuttingPlan = m_cpSelectedCuttingPlan == null || m_cpSelectedCuttingPlan is CuttingPlanAll ?
        null : m_cpSelectedCuttingPlan;
      Bundle bBundle = m_bSelectedBundle == null || m_bSelectedBundle is BundleAll ?
        null : m_bSelectedBundle;
      Phase pPhase = m_pSelectedPhase == null || m_pSelectedPhase is PhaseAll ?
        null : m_pSelectedPhase;

      AdvancedSearchParams aspParams = new AdvancedSearchParams(cContract, pProcess,
        mMark, miMarkItem, woWorkOrder, cpCuttingPlan, bBundle, pPhase);

      // Stores the raw selections, placeholders included, so a chosen "all" or "none" can be
      // restored next time.
      SelectorStore.UpdateConfig(CurrentEmployee, m_cSelectedContract, m_pSelectedProcess,
        m_mSelectedMark, m_miSelectedMarkItem, m_woSelectedWorkOrder, m_cpSelectedCuttingPlan,
        m_bSelectedBundle, m_pSelectedPhase);

      if (m_blnReturnToCaller)
      {
        await PopPage(aspParams);
      }
      else
      {
        // SelectedProcess is passed unmapped here, so it may be the process "all" placeholder.
        await ReplacePage<NewJobView>(new NewJobViewModel.InitData(
          CurrentEmployee, SelectedProcess, aspParams: aspParams));
      }
    }

    /// <summary>
    /// Resets the dependent lists to their "all" entries; the count checks cover lists not yet
    /// filled. Contract and process are left as they are.
    /// </summary>
    private void DoClearSelectionsCommand()
    {
      SelectedMark = Marks.Count > 0 ? Marks[0] : null;
      SelectedMarkItem = MarkItems.Count > 0 ? MarkItems[0] : null;
      SelectedWorkOrder = WorkOrders.Count > 0 ? WorkOrders[0] : null;
      SelectedCuttingPlan = CuttingPlans.Count > 0 ? CuttingPlans[0] : null;
      SelectedBundle = Bundles.Count > 0 ? Bundles[0] : null;
      SelectedPhase = Phases.Count > 0 ? Phases[0] : null;
    }

    /// <summary>
    /// Contracts are sorted and processes are filtered then sorted from the local database. The
    /// plain lists mirror the collections without the placeholders, for matching against stored
    /// choices.
    /// </summary>
    private async void PopulateContractsProcesses()
    {
      List<Contract> lstContracts = new List<Contract>();
      List<Process> lstProcesses = new List<Process>();
      SetLoadingRunning("Loading data...");
      try
      {
        Contracts.Clear();
        Processes.Clear();
        SelectedContract = null;
        SelectedProcess = null;

        Contracts.Add(new ContractAll());
        Processes.Add(new ProcessAll());
        foreach (Contract cont in Database.Database.Contracts.SortContracts())
        {
          Contracts.Add(cont);
          lstContracts.Add(cont);
        }
        foreach (Process p in Database.Database.Processes.FilterProcesses().SortProcesses())
        {
          Processes.Add(p);
          lstProcesses.Add(p);
        }
        SelectorStore.StoreEntry seConfig = SelectorStore.GetConfig(CurrentEmployee);

        SelectedContract = seConfig.Get(lstContracts, Contracts[0]);
        SelectedProcess = seConfig.Get(lstProcesses, Processes[0]);
        // Loads dependents when either choice is a real item. DoUseContractProcess is not awaited
        // and ends the loading indicator itself; otherwise it is ended here.
        if ((SelectedContract != null && SelectedContract.ID >= 0) ||
          (SelectedProcess != null && SelectedProcess.ID >= 0))
          DoUseContractProcess();
        else
          SetLoadingComplete();

      }
      catch (Exception ex)
      {
        // Loading is ended here because this try has no finally.
        await DisplayAlert("Error", ex.Message, "OK");
        SetLoadingComplete();
      }
    }
  }
}
