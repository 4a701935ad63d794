/*
 * Lets the user find an item to photograph and opens its photo list. Filter pickers are filled
 * from the local database. A search then runs through the web service, or a barcode scan does.
 * Each lookup list starts with an All entry. The *Exact properties turn All, null or any entry
 * with an ID of zero or below into null, so the service gets no filter for that field. Changing
 * the contract rebuilds the phase, lot and bundle lists through UpdateLookups. Init has to run
 * PopulateLookups before the pickers have any entries.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;

using lansavik.WorkshopAssistant.Server;

using lansavik.WorkshopAssistant.Views.ProductionPhotos;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;

namespace lansavik.WorkshopAssistant.ViewModels.ProductionPhotos
{
    public class ProductionPhotosItemSearchViewModel : BaseViewModel
    {
        #region Member Variables

        #region Variables With Change Events

        /// <summary>
        /// Each filter starts on the All entry that PopulateLookups puts at the head of the
        /// matching list.
        /// </summary>
        private Contract m_cFilterSelectedContract = Contract.All;

        private Phase m_pFilterSelectedPhase = Phase.All;

        private Lot m_lFilterSelectedLot = Lot.All;

        private Bundle m_bFilterSelectedBundle = Bundle.All;

        private Process m_pFilterSelectedProcess = Process.All;

        private ItemLocation m_ilFilterSelectedItemLocation = ItemLocation.All;

        private ObservableCollection<ItemSearchResult> m_ocItems = null;

        #endregion

        /// <summary>
        /// The lookup lists are replaced whole rather than edited, and each setter raises its
        /// change notification.
        /// </summary>
        private ObservableCollection<Contract> m_ocContracts = null;

        private ObservableCollection<Phase> m_ocPhases = null;

        private ObservableCollection<Lot> m_ocLots = null;

        private ObservableCollection<Bundle> m_ocBundles = null;

        private ObservableCollection<Process> m_ocProcesses = null;

        private ObservableCollection<ItemLocation> m_ocItemLocations = null;

        #endregion

        #region Public Properties

        public ObservableCollection<Contract> Contracts
        {
            get
            {
                return (m_ocContracts);
            }

            private set
            {
                m_ocContracts = value;
                NotifyPropertyChanged(nameof(Contracts));
            }
        }

        public ObservableCollection<Phase> Phases
        {
            get
            {
                return (m_ocPhases);
            }

            private set
            {
                m_ocPhases = value;
                NotifyPropertyChanged(nameof(Phases));
            }
        }

        public ObservableCollection<Lot> Lots
        {
            get
            {
                return (m_ocLots);
            }

            private set
            {
                m_ocLots = value;
                NotifyPropertyChanged(nameof(Lots));
            }
        }

        public ObservableCollection<Bundle> Bundles
        {
            get
            {
                return (m_ocBundles);
            }

            private set
            {
                m_ocBundles = value;
                NotifyPropertyChanged(nameof(Bundles));
            }
        }

        public ObservableCollection<Process> Processes
        {
            get
            {
                return (m_ocProcesses);
            }

            private set
            {
                m_ocProcesses = value;
                NotifyPropertyChanged(nameof(Processes));
            }
        }

        public ObservableCollection<ItemLocation> ItemLocations
        {
            get
            {
                return (m_ocItemLocations);
            }

            private set
            {
                m_ocItemLocations = value;
                NotifyPropertyChanged(nameof(ItemLocations));
            }
        }

        public Contract FilterSelectedContract
        {
            get
            {
                return (m_cFilterSelectedContract);
            }

            set
            {
                // Acts only when the reference changes. A non-null contract rebuilds the phase,
                // lot and bundle lists. PopulateLookups writes the field directly instead, to
                // avoid this rebuild.
                if (m_cFilterSelectedContract != value)
                {
                    m_cFilterSelectedContract = value;
                    NotifyPropertyChanged(nameof(FilterSelectedContract));

                    if (m_cFilterSelectedContract != null)
                    {
                        UpdateLookups();
                    }
                }
            }
        }

        public Phase FilterSelectedPhase
        {
            get
            {
                return (m_pFilterSelectedPhase);
            }

            set
            {
                if (m_pFilterSelectedPhase != value)
                {
                    m_pFilterSelectedPhase = value;
                    NotifyPropertyChanged(nameof(FilterSelectedPhase));
                }
            }
        }

        public Lot FilterSelectedLot
        {
            get
            {
                return (m_lFilterSelectedLot);
            }

            set
            {
                if (m_lFilterSelectedLot != value)
                {
                    m_lFilterSelectedLot = value;
                    NotifyPropertyChanged(nameof(FilterSelectedLot));
                }
            }
        }

        public Bundle FilterSelectedBundle
        {
            get
            {
                return (m_bFilterSelectedBundle);
            }

            set
            {
                if (m_bFilterSelectedBundle != value)
                {
                    m_bFilterSelectedBundle = value;
                    NotifyPropertyChanged(nameof(FilterSelectedBundle));
                }
            }
        }

        public Process FilterSelectedProcess
        {
            get
            {
                return (m_pFilterSelectedProcess);
            }

            set
            {
                if (m_pFilterSelectedProcess != value)
                {
                    m_pFilterSelectedProcess = value;
                    NotifyPropertyChanged(nameof(FilterSelectedProcess));
                }
            }
        }

        public ItemLocation FilterSelectedItemLocation
        {
            get
            {
                return (m_ilFilterSelectedItemLocation);
            }

            set
            {
                if (m_ilFilterSelectedItemLocation != value)
                {
                    m_ilFilterSelectedItemLocation = value;
                    NotifyPropertyChanged(nameof(FilterSelectedItemLocation));
                }
            }
        }

        public ObservableCollection<ItemSearchResult> Items
        {
            get
            {
                return (m_ocItems);
            }

            private set
            {
                m_ocItems = value;
                NotifyPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// The getter always returns null, so after the notification the bound selection reads back
        /// as null and the same row can be chosen again. Any non-null value opens that item's photo
        /// list.
        /// </summary>
        public ItemSearchResult SelectedItem
        {
            get
            {
                return (null);
            }

            set
            {
                NotifyPropertyChanged(nameof(SelectedItem));

                if (value != null)
                {
                    OnItemSelected(value);
                }
            }
        }

        /// <summary>
        /// Gives null for no selection or for an ID of zero or below. For example, a contract with
        /// ID 0 passes null as the contract filter to SearchItems. The other *Exact properties
        /// follow the same rule.
        /// </summary>
        private Contract FilterSelectedContractExact
        {
            get
            {
                if ((m_cFilterSelectedContract == null) ||
                    ((m_cFilterSelectedContract != null) && (m_cFilterSelectedContract.ID <= 0)))
                {
                    return (null);
                }

                return (m_cFilterSelectedContract);
            }
        }

        private Process FilterSelectedProcessExact
        {
            get
            {
                if ((m_pFilterSelectedProcess == null) ||
                    ((m_pFilterSelectedProcess != null) && (m_pFilterSelectedProcess.ID <= 0)))
                {
                    return (null);
                }

                return (m_pFilterSelectedProcess);
            }
        }

        private Phase FilterSelectedPhaseExact
        {
            get
            {
                if ((m_pFilterSelectedPhase == null) ||
                    ((m_pFilterSelectedPhase != null) && (m_pFilterSelectedPhase.ID <= 0)))
                {
                    return (null);
                }

                return (m_pFilterSelectedPhase);
            }
        }

        private Lot FilterSelectedLotExact
        {
            get
            {
                if ((m_lFilterSelectedLot == null) ||
                    ((m_lFilterSelectedLot != null) && (m_lFilterSelectedLot.ID <= 0)))
                {
                    return (null);
                }

                return (m_lFilterSelectedLot);
            }
        }

        private Bundle FilterSelectedBundleExact
        {
            get
            {
                if ((m_bFilterSelectedBundle == null) ||
                    ((m_bFilterSelectedBundle != null) && (m_bFilterSelectedBundle.ID <= 0)))
                {
                    return (null);
                }

                return (m_bFilterSelectedBundle);
            }
        }

        private ItemLocation FilterSelectedItemLocationExact
        {
            get
            {
                if ((m_ilFilterSelectedItemLocation == null) ||
                    ((m_ilFilterSelectedItemLocation != null) && (m_ilFilterSelectedItemLocation.ID <= 0)))
                {
                    return (null);
                }

                return (m_ilFilterSelectedItemLocation);
            }
        }

        public Command SearchItemsCommand { get; private set; }
        public Command ScanBarcodeCommand { get; private set; }
        public Command BackCommand { get; private set; }

        #endregion

        public ProductionPhotosItemSearchViewModel()
        {
            SearchItemsCommand = new Command(DoSearchItems);
            ScanBarcodeCommand = new Command(DoScanBarcode);
            BackCommand = new Command(DoBack);
        }

        protected override void Init(object initData)
        {
            PopulateLookups();
        }

        /// <summary>
        /// Shows the loading indicator and calls SearchItems with the exact filters, passing null
        /// for the arguments this page does not use. Items is replaced only on success; on an
        /// exception the old results stay and an alert shows the message. The finally block always
        /// clears the loading state.
        /// </summary>
        private async void DoSearchItems()
        {
            SetLoadingRunning("Searching for items...");

            try
            {
                System.Collections.Generic.List<ItemSearchResult> lstItems = null;

                // The service object is disposed as soon as the call returns, before the results
                // are bound.
                using (WebService wsService = await WebService.Create())
                {
                    lstItems = await wsService.SearchItems(
                                null,
                                FilterSelectedProcessExact?.ID,
                                FilterSelectedContractExact?.ID,
                                null,
                                FilterSelectedPhaseExact?.ID,
                                FilterSelectedLotExact?.ID,
                                FilterSelectedBundleExact?.ID,
                                FilterSelectedItemLocationExact?.ID,
                                null,
                                200
                            );
                }

                // A null result would make the ObservableCollection constructor throw
                // ArgumentNullException; the catch below turns that into an alert.
                Items = new ObservableCollection<ItemSearchResult>(lstItems);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error searching for items.\n\n" + ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }

        /// <summary>
        /// Null or empty scan results are ignored. A real barcode goes through the same handler as
        /// the base class's scan hook.
        /// </summary>
        private async void DoScanBarcode()
        {
            try
            {
                string barcode = await ScannerManager.ManualScan();

                if (!string.IsNullOrEmpty(barcode))
                {
                    OnBarcodeScanned(barcode);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error scanning barcode.\n\n" + ex.Message, "OK");
            }
        }

        private async void DoBack()
        {
            await PopPage(null);
        }

        /// <summary>
        /// The photo list page is keyed by the item's work order contract ID and process ID.
        /// </summary>
        private async void OnItemSelected(ItemSearchResult isrItem)
        {
            await PushPage<ProductionPhotosPhotoListView>(new ProductionPhotosPhotoListViewModel.InitData(isrItem.ProductionWorkOrderContractID, isrItem.ProcessID));
        }

        /// <summary>
        /// A barcode search has three outcomes. No match shows an alert. Exactly one match opens
        /// that item directly. Several matches fill Items so the user can pick one.
        /// </summary>
        protected override async void OnBarcodeScanned(string strBarcode)
        {
            // Starts as an empty list and is replaced by the service result.
            var items =
                new System.Collections.Generic.List<ItemSearchResult>();

            try
            {
                SetLoadingRunning("Searching for barcode...");

                using (var wsService = await WebService.Create())
                {
                    items = await wsService.SearchItemsBarcode(
                        strBarcode,
                        null
                    );
                }

                // A null result from SearchItemsBarcode would throw here and be reported by the
                // catch as a barcode search error.
                if (items.Count == 0)
                {
                    await DisplayAlert("Barcode Error", "Barcode item was not found.", "OK");
                }
                else if (items.Count == 1)
                {
                    // OnItemSelected is async void and is not awaited, so the finally block can
                    // clear the loading state before the navigation finishes.
                    OnItemSelected(items[0]);
                }
                else
                {
                    var ocitems = new ObservableCollection<ItemSearchResult>();
                    foreach (var i in items)
                    {
                        ocitems.Add(i);
                    }
                    Items = ocitems;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error searching for barcode.\n\n" + ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }

        /// <summary>
        /// Rebuilds all six lists, each headed by its All entry. Contracts are sorted through
        /// DataTools; processes and locations keep database order; phases, lots and bundles are
        /// kept only when their ContractID matches the selected contract. The current selections
        /// are read before the lists are replaced and restored afterwards, and null falls back to
        /// All.
        /// </summary>
        private void PopulateLookups()
        {
            var ocContracts = new ObservableCollection<Contract>();
            var ocProcesses = new ObservableCollection<Process>();
            var ocItemLocations = new ObservableCollection<ItemLocation>();
            var ocPhases = new ObservableCollection<Phase>();
            var ocLots = new ObservableCollection<Lot>();
            var ocBundles = new ObservableCollection<Bundle>();

            Phase pSelected;
            Lot lSelected;
            Bundle bSelected;

            ocContracts.Add(Contract.All);

            foreach (Contract contract in
                DataTools.SortContracts(
                    Database.Database.Contracts
                )
            )
            {
                ocContracts.Add(contract);
            }

            // This reads FilterSelectedContract, not the Exact form. A non-null All selection
            // therefore takes the filtered branch and keeps only phases, lots and bundles whose
            // ContractID equals the All entry's ID. UpdateLookups clears them instead.
            var cSelectedContract = FilterSelectedContract;

            ocProcesses.Add(Process.All);

            foreach (Process process in Database.Database.Processes)
            {
                ocProcesses.Add(process);
            }

            var pSelectedProcess = FilterSelectedProcess;

            ocItemLocations.Add(ItemLocation.All);

            foreach (ItemLocation ilLocation in Database.Database.ItemLocations)
            {
                ocItemLocations.Add(ilLocation);
            }

            var ilSelectedLocation = FilterSelectedItemLocation;

            if (cSelectedContract != null)
            {
                ocPhases.Add(Phase.All);

                foreach (Phase phase in Database.Database.Phases)
                {
                    if (phase.ContractID == cSelectedContract.ID)
                    {
                        ocPhases.Add(phase);
                    }
                }

                pSelected = FilterSelectedPhase;

                ocLots.Add(Lot.All);

                foreach (Lot lot in Database.Database.Lots)
                {
                    if (lot.ContractID == cSelectedContract.ID)
                    {
                        ocLots.Add(lot);
                    }
                }

                lSelected = FilterSelectedLot;

                ocBundles.Add(Bundle.All);

                foreach (Bundle bundle in Database.Database.Bundles)
                {
                    if (bundle.ContractID == cSelectedContract.ID)
                    {
                        ocBundles.Add(bundle);
                    }
                }

                bSelected = FilterSelectedBundle;
            }
            else
            {
                ocPhases.Add(Phase.All);
                pSelected = null;

                ocLots.Add(Lot.All);
                lSelected = null;

                ocBundles.Add(Bundle.All);
                bSelected = null;
            }

            // Lists are assigned before selections, so each picker already holds its items when
            // its selected value changes.
            Contracts = ocContracts;
            Processes = ocProcesses;
            ItemLocations = ocItemLocations;
            Phases = ocPhases;
            Lots = ocLots;
            Bundles = ocBundles;

            // The contract is written to the field with a manual notification, because the
            // property setter would call UpdateLookups and rebuild lists built just above. The
            // other filter setters only raise notifications, so they are used directly.
            m_cFilterSelectedContract = cSelectedContract ?? Contract.All;
            NotifyPropertyChanged(nameof(FilterSelectedContract));

            FilterSelectedProcess = pSelectedProcess ?? Process.All;
            FilterSelectedItemLocation = ilSelectedLocation ?? ItemLocation.All;
            FilterSelectedPhase = pSelected ?? Phase.All;
            FilterSelectedLot = lSelected ?? Lot.All;
            FilterSelectedBundle = bSelected ?? Bundle.All;
        }

        /// <summary>
        /// Runs when the contract selection changes. With no exact contract (All, null or ID of
        /// zero or below), phases, lots and bundles shrink to their All entry. Otherwise each list
        /// is filtered by contract, and a previous selection is kept only if GetFromList returns a
        /// match by ID in the new list; a null result falls back to All.
        /// </summary>
        private void UpdateLookups()
        {
            var ocPhases = new ObservableCollection<Phase>();
            var ocLots = new ObservableCollection<Lot>();
            var ocBundles = new ObservableCollection<Bundle>();

            var cSelectedContract = FilterSelectedContractExact;
            var pSelectedPhase = FilterSelectedPhaseExact;
            var lSelectedLot = FilterSelectedLotExact;
            var bSelectedBundle = FilterSelectedBundleExact;

            if (cSelectedContract != null)
            {
                ocPhases.Add(Phase.All);

                foreach (Phase phase in Database.Database.Phases)
                {
                    if (phase.ContractID == cSelectedContract.ID)
                    {
                        ocPhases.Add(phase);
                    }
                }

                // For example, phase 7 chosen under one contract is kept after switching contracts
                // only if a phase with ID 7 is in the new contract's list; otherwise GetFromList's
                // null result lets the assignment below reset it to All.
                pSelectedPhase = pSelectedPhase != null ? Phase.GetFromList(pSelectedPhase.ID, ocPhases) : null;

                ocLots.Add(Lot.All);

                foreach (Lot lot in Database.Database.Lots)
                {
                    if (lot.ContractID == cSelectedContract.ID)
                    {
                        ocLots.Add(lot);
                    }
                }

                lSelectedLot = lSelectedLot != null ? Lot.GetFromList(lSelectedLot.ID, ocLots) : null;

                ocBundles.Add(Bundle.All);

                foreach (Bundle bundle in Database.Database.Bundles)
                {
                    if (bundle.ContractID == cSelectedContract.ID)
                    {
                        ocBundles.Add(bundle);
                    }
                }

                bSelectedBundle = bSelectedBundle != null ? Bundle.GetFromList(bSelectedBundle.ID, ocBundles) : null;
            }
            else
            {
                ocPhases.Add(Phase.All);
                pSelectedPhase = null;

                ocLots.Add(Lot.All);
                lSelectedLot = null;

                ocBundles.Add(Bundle.All);
                bSelectedBundle = null;
            }

            // As in PopulateLookups, the lists are replaced before the selections are set, so each
            // selected value is one of its picker's items.
            Phases = ocPhases;
            Lots = ocLots;
            Bundles = ocBundles;

            FilterSelectedPhase = pSelectedPhase ?? Phase.All;
            FilterSelectedLot = lSelectedLot ?? Lot.All;
            FilterSelectedBundle = bSelectedBundle ?? Bundle.All;
        }
    }
}
