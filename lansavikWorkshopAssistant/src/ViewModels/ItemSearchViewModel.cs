/*
 * Backs a search page where the user picks production items to add to a delivery or a loading.
 * Init receives the delivery or loading, records the item IDs it already holds, and fills the
 * filter pickers from the local Database, restoring filters saved in DeliveriesSearchParamsStore.
 * Changing the contract rebuilds the phase, lot and bundle lists. DoSearchItems sends the filters
 * to the web service, drops items already present, replaces Items, clears the selection and saves
 * the filters. Accept pops the page with the selected items and cancel pops it with null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.ViewModels
{
	public class ItemSearchViewModel : BaseViewModel
	{
		ObservableCollection<Contract>		m_ocContracts;
		ObservableCollection<Phase>			m_ocPhases;
		ObservableCollection<Lot>			m_ocLots;
		ObservableCollection<Bundle>		m_ocBundles;
		ObservableCollection<Process>		m_ocProcesses;
		ObservableCollection<ItemLocation>	m_ocItemLocations;

		/// <summary>
		/// Filters start on the All entries, and the Exact properties below turn any selection
		/// whose ID is zero or below into no filter.
		/// </summary>
		Contract		m_cFilterSelectedContract	= Contract.All;
		Process			m_pFilterSelectedProcess	= Process.All;
		Phase			m_pFilterSelectedPhase		= Phase.All;
		Lot				m_lFilterSelectedLot		= Lot.All;
		Bundle			m_bFilterSelectedBundle		= Bundle.All;
		ItemLocation	m_ilFilterSelectedItemLocation	= ItemLocation.All;
		string			m_strNameSearch;

		/// <summary>
		/// Holds the ProductionWorkOrderContractID values already on the delivery or loading, so
		/// search results with these IDs are dropped. Only Init fills it.
		/// </summary>
		List<int>		m_lstExistingIDs;
		/// <summary>
		/// Only set for a delivery. When this location has a ContractID, the contract picker is
		/// limited to that single contract.
		/// </summary>
		ItemLocation	m_ilDeliveryLocation;
		/// <summary>
		/// Sent as the first search argument. Only a delivery sets it, so for a loading it stays
		/// null.
		/// </summary>
		int?			m_intDestinationProcessID;

		public ObservableCollection<Contract>		Contracts			{ get { return m_ocContracts;			} private set { m_ocContracts			= value; NotifyPropertyChanged("Contracts");		} }
		public ObservableCollection<Phase>			Phases				{ get { return m_ocPhases;				} private set { m_ocPhases				= value; NotifyPropertyChanged("Phases");			} }
		public ObservableCollection<Lot>			Lots				{ get { return m_ocLots;				} private set { m_ocLots				= value; NotifyPropertyChanged("Lots");				} }
		public ObservableCollection<Bundle>			Bundles				{ get { return m_ocBundles;				} private set { m_ocBundles				= value; NotifyPropertyChanged("Bundles");			} }
		public ObservableCollection<Process>		Processes			{ get { return m_ocProcesses;			} private set { m_ocProcesses			= value; NotifyPropertyChanged("Processes");		} }
		public ObservableCollection<ItemLocation>	ItemLocations		{ get { return m_ocItemLocations;		} private set { m_ocItemLocations		= value; NotifyPropertyChanged("ItemLocations");	} }


		public Contract FilterSelectedContract
		{
			get
			{
				return m_cFilterSelectedContract;
			}

			set
			{
				// Only a real change does anything. A null value is stored and announced, but it
				// does not rebuild the dependent lists.
				if (m_cFilterSelectedContract != value)
				{
					m_cFilterSelectedContract = value;

					NotifyPropertyChanged("FilterSelectedContract");

					if (m_cFilterSelectedContract != null)
						UpdateLookups();
				}
			}
		}

		public Process FilterSelectedProcess
		{
			get => m_pFilterSelectedProcess;
			set => SetValueRef(ref m_pFilterSelectedProcess, value);
		}

		public Phase FilterSelectedPhase
		{
			get => m_pFilterSelectedPhase;
			set => SetValueRef(ref m_pFilterSelectedPhase, value);
		}

		public Lot FilterSelectedLot
		{
			get => m_lFilterSelectedLot;
			set => SetValueRef(ref m_lFilterSelectedLot, value);
		}

		public Bundle FilterSelectedBundle
		{
			get => m_bFilterSelectedBundle;
			set => SetValueRef(ref m_bFilterSelectedBundle, value);
		}

		public ItemLocation FilterSelectedItemLocation
		{
			get => m_ilFilterSelectedItemLocation;
			set => SetValueRef(ref m_ilFilterSelectedItemLocation, value);
		}

		public string NameSearch
		{
			get => m_strNameSearch;
			set => SetValue(ref m_strNameSearch, value);
		}

		public Command SearchItemsCommand { get; }
		public Command AcceptCommand { get; }
		public Command CancelCommand { get; }

		ObservableCollection<ItemSearchResult>	m_ocItems;
		public ObservableCollection<ItemSearchResult> Items
		{
			get => m_ocItems;
			private set
			{
				m_ocItems = value;
				NotifyPropertyChanged(nameof(Items));
			}
		}

		/// <summary>
		/// Backs AcceptCommand's CanExecute. The setter calls ChangeCanExecute only when SetValue
		/// returns true, so the button state is refreshed on actual changes.
		/// </summary>
		bool m_blnHasSelectedItems;
		public bool HasSelectedItems
		{
			get => m_blnHasSelectedItems;
			set
			{
				if (SetValue(ref m_blnHasSelectedItems, value))
					AcceptCommand.ChangeCanExecute();
			}
		}

		/// <summary>
		/// The same instance is kept for the whole life of the view model. Each search clears it
		/// rather than replacing it.
		/// </summary>
		ObservableCollection<ItemSearchResult> m_ocSelectedItems = new ObservableCollection<ItemSearchResult>();
		public ObservableCollection<ItemSearchResult> SelectedItems => m_ocSelectedItems;


		/// <summary>
		/// Maps null or an All-style entry to null, so the search call and the saved parameters get
		/// null for "no filter". For example, a contract with ID 0 gives null, and a contract with
		/// ID 12 is passed through.
		/// </summary>
		Contract FilterSelectedContractExact     => (m_cFilterSelectedContract == null || m_cFilterSelectedContract.ID <= 0) ? null : m_cFilterSelectedContract;
		Process  FilterSelectedProcessExact      => (m_pFilterSelectedProcess  == null || m_pFilterSelectedProcess .ID <= 0) ? null : m_pFilterSelectedProcess;
		Phase    FilterSelectedPhaseExact        => (m_pFilterSelectedPhase    == null || m_pFilterSelectedPhase   .ID <= 0) ? null : m_pFilterSelectedPhase;
		Lot      FilterSelectedLotExact          => (m_lFilterSelectedLot      == null || m_lFilterSelectedLot     .ID <= 0) ? null : m_lFilterSelectedLot;
		Bundle   FilterSelectedBundleExact       => (m_bFilterSelectedBundle   == null || m_bFilterSelectedBundle  .ID <= 0) ? null : m_bFilterSelectedBundle;
		ItemLocation FilterSelectedItemLocationExact => (m_ilFilterSelectedItemLocation == null || m_ilFilterSelectedItemLocation.ID <= 0) ? null : m_ilFilterSelectedItemLocation;


		public ItemSearchViewModel()
		{
			SearchItemsCommand = new Xamarin.Forms.Command(DoSearchItems);
			// Accept is enabled only while items are selected. The HasSelectedItems setter
			// re-evaluates this.
			AcceptCommand      = new Xamarin.Forms.Command(DoAccept,      () => m_blnHasSelectedItems);
			CancelCommand      = new Xamarin.Forms.Command(DoCancel);
		}

		protected override void Init(object initData)
		{
			// m_ilDeliveryLocation must be set before PopulateLookups, because PopulateLookups
			// reads it to decide whether the contract list is locked.
			if (initData is Database.Models.Delivery d)
			{
				m_ilDeliveryLocation   = ItemLocation.GetByID(d.DestLocationID);
				m_intDestinationProcessID = d.ProcessID;

				PopulateLookups();

				m_lstExistingIDs = new List<int>();

				// Items without a ProductionWorkOrderContractID are not recorded, so they exclude
				// nothing from the results.
				foreach (var item in d.DeliveryItems)
					if (item.ProductionWorkOrderContractID != null)
						m_lstExistingIDs.Add(item.ProductionWorkOrderContractID.Value);

				SearchItemsCommand.ChangeCanExecute();
			}

			else if (initData is Database.Models.Loading l)
			{
				// A loading sets no delivery location, so PopulateLookups offers the full contract
				// list, and the destination process stays null.
				PopulateLookups();

				m_lstExistingIDs = new List<int>();

				foreach (var item in l.LoadingItems)
					if (item.ProductionWorkOrderContractID != null)
						m_lstExistingIDs.Add(item.ProductionWorkOrderContractID.Value);

				SearchItemsCommand.ChangeCanExecute();
			}
		}

		async void DoSearchItems()
		{
			SetLoadingRunning("Searching for items...");

			try
			{
				using (var ws = await WebService.Create())
				{
					// An empty name box is sent as null, the same as the other unset filters.
					var results = await ws.SearchItems(
						m_intDestinationProcessID,
						FilterSelectedProcessExact?.ID,
						FilterSelectedContractExact?.ID,
						null,
						FilterSelectedPhaseExact?.ID,
						FilterSelectedLotExact?.ID,
						FilterSelectedBundleExact?.ID,
						FilterSelectedItemLocationExact?.ID,
						string.IsNullOrEmpty(NameSearch) ? null : NameSearch,
						1000);

					var list = new ObservableCollection<ItemSearchResult>();

					// Filters out items already on the delivery or loading. For example, with
					// existing IDs {5, 9} and results 5, 7 and 9, only 7 is kept.
					foreach (var result in results)
						if (!m_lstExistingIDs.Contains(result.ProductionWorkOrderContractID))
							list.Add(result);

					// The selection is cleared before Items is replaced, so it never refers to
					// results that are no longer shown.
					SelectedItems.Clear();
					Items = list;

					// The filters are saved only after a search succeeds. PopulateLookups and
					// UpdateLookups read these values to restore the pickers next time.
					DeliveriesSearchParamsStore.ContractID     = FilterSelectedContractExact    ?.ID;
					DeliveriesSearchParamsStore.ProcessID      = FilterSelectedProcessExact     ?.ID;
					DeliveriesSearchParamsStore.PhaseID        = FilterSelectedPhaseExact       ?.ID;
					DeliveriesSearchParamsStore.LotID          = FilterSelectedLotExact         ?.ID;
					DeliveriesSearchParamsStore.BundleID       = FilterSelectedBundleExact      ?.ID;
					DeliveriesSearchParamsStore.ItemLocationID = FilterSelectedItemLocationExact?.ID;

					DeliveriesSearchParamsStore.Save();
				}
			}
			catch (Exception ex)
			{
				// On failure the previous Items and saved filters are left as they were. The
				// finally block ends the loading state on both paths.
				await DisplayAlert("Error", "There was an error searching for items.\n\n" + ex.Message, "OK");
			}
			finally
			{
				SetLoadingComplete();
			}
		}

		async void DoAccept()
		{
			// Hands the caller a new list built from the selection. DoCancel passes null instead,
			// which lets the caller tell cancel from accept.
			await PopPage(SelectedItems.ToList());
		}

		async void DoCancel()
		{
			await PopPage(null);
		}

		/// <summary>
		/// Builds all six picker lists, each headed by its All entry, except a contract list locked
		/// to the delivery location's contract. GetFromList is used to restore saved selections, so
		/// each picker gets an instance taken from its own new list.
		/// </summary>
		void PopulateLookups()
		{
			var lstContracts     = new ObservableCollection<Contract>();
			var lstProcesses     = new ObservableCollection<Process>();
			var lstLocations     = new ObservableCollection<ItemLocation>();
			var lstPhases        = new ObservableCollection<Phase>();
			var lstLots          = new ObservableCollection<Lot>();
			var lstBundles       = new ObservableCollection<Bundle>();

			Contract cContractExisting;

			// With a location contract, only that contract is offered, with no All entry, and the
			// saved ContractID is ignored.
			if (m_ilDeliveryLocation?.ContractID != null)
			{
				cContractExisting = Contract.GetByID(m_ilDeliveryLocation.ContractID.Value);
				lstContracts.Add(cContractExisting);
			}
			else
			{
				lstContracts.Add(Contract.All);
				foreach (var contract in DataTools.SortContracts(Database.Database.Contracts))
					lstContracts.Add(contract);

				// Otherwise the saved contract is restored when it is found in the list.
				cContractExisting = DeliveriesSearchParamsStore.ContractID != null ? Contract.GetFromList(DeliveriesSearchParamsStore.ContractID.Value, lstContracts) : null;
			}


			lstProcesses.Add(Process.All);
			foreach (var process in Database.Database.Processes)
				lstProcesses.Add(process);

			var	pProcess = DeliveriesSearchParamsStore.ProcessID != null ? Process.GetFromList(DeliveriesSearchParamsStore.ProcessID.Value, lstProcesses) : null;


			lstLocations.Add(ItemLocation.All);
			foreach (var location in Database.Database.ItemLocations)
				lstLocations.Add(location);

			var ilLocation = DeliveriesSearchParamsStore.ItemLocationID != null ? ItemLocation.GetFromList(DeliveriesSearchParamsStore.ItemLocationID.Value, lstLocations) : null;

			Phase  pPhaseExisting;
			Lot    lLotExisting;
			Bundle bBundleExisting;

			// Phases, lots and bundles are limited to the chosen contract. Without a contract,
			// each list holds only its All entry and no saved value is restored.
			if (cContractExisting != null)
			{
				lstPhases.Add(Phase.All);
				foreach (var phase in Database.Database.Phases)
					if (phase.ContractID == cContractExisting.ID)
						lstPhases.Add(phase);

				pPhaseExisting = DeliveriesSearchParamsStore.PhaseID != null ? Phase.GetFromList(DeliveriesSearchParamsStore.PhaseID.Value, lstPhases) : null;


				lstLots.Add(Lot.All);
				foreach (var lot in Database.Database.Lots)
					if (lot.ContractID == cContractExisting.ID)
						lstLots.Add(lot);

				lLotExisting = DeliveriesSearchParamsStore.LotID != null ? Lot.GetFromList(DeliveriesSearchParamsStore.LotID.Value, lstLots) : null;


				lstBundles.Add(Bundle.All);
				foreach (var bundle in Database.Database.Bundles)
					if (bundle.ContractID == cContractExisting.ID)
						lstBundles.Add(bundle);

				bBundleExisting = DeliveriesSearchParamsStore.BundleID != null ? Bundle.GetFromList(DeliveriesSearchParamsStore.BundleID.Value, lstBundles) : null;
			}
			else
			{
				lstPhases.Add(Phase.All);
				pPhaseExisting = null;

				lstLots.Add(Lot.All);
				lLotExisting = null;
				
				lstBundles.Add(Bundle.All);
				bBundleExisting = null;
			}


			// The lists are assigned before the selections, so each picker's source already
			// contains the item being selected.
			Contracts     = lstContracts;
			Processes     = lstProcesses;
			ItemLocations = lstLocations;
			Phases        = lstPhases;
			Lots          = lstLots;
			Bundles       = lstBundles;

			// The contract is written to the field directly, bypassing the setter, so
			// UpdateLookups does not rebuild the lists just made. The change notification is
			// therefore raised by hand.
			m_cFilterSelectedContract  = cContractExisting  ?? Contract.All;     NotifyPropertyChanged(nameof(FilterSelectedContract));
			FilterSelectedProcess      = pProcess           ?? Process.All;
			FilterSelectedItemLocation = ilLocation         ?? ItemLocation.All;
			FilterSelectedPhase        = pPhaseExisting     ?? Phase.All;
			FilterSelectedLot          = lLotExisting       ?? Lot.All;
			FilterSelectedBundle       = bBundleExisting    ?? Bundle.All;
		}

		/// <summary>
		/// Runs when the contract changes. It rebuilds the phase, lot and bundle lists for the new
		/// contract and tries to keep each current selection by its ID. Only when nothing is
		/// selected does it fall back to the saved ID. For example, if phase 4 is selected and the
		/// new contract's phases do not include 4, the lookup gives null and the selection becomes
		/// All.
		/// </summary>
		void UpdateLookups()
		{
			var lstPhases     = new ObservableCollection<Phase>();
			var lstLots       = new ObservableCollection<Lot>();
			var lstBundles    = new ObservableCollection<Bundle>();

			var cContract = FilterSelectedContract.ID > 0 ? FilterSelectedContract : null;
			var pPhase    = FilterSelectedPhase   .ID > 0 ? FilterSelectedPhase    : null;
			var lLot      = FilterSelectedLot     .ID > 0 ? FilterSelectedLot      : null;
			var bBundle   = FilterSelectedBundle  .ID > 0 ? FilterSelectedBundle   : null;

			// With no specific contract, the dependent pickers hold only All and their selections
			// are reset.
			if (cContract != null)
			{
				lstPhases.Add(Phase.All);
				foreach (var phase in Database.Database.Phases)
					if (phase.ContractID == cContract.ID)
						lstPhases.Add(phase);

				// A current phase that is missing from the new list does not fall back to the
				// saved PhaseID. Only an empty selection does.
				pPhase = pPhase != null ? Phase.GetFromList(pPhase.ID, lstPhases) : (DeliveriesSearchParamsStore.PhaseID != null ? Phase.GetFromList(DeliveriesSearchParamsStore.PhaseID.Value, lstPhases) : null);


				lstLots.Add(Lot.All);
				foreach (var lot in Database.Database.Lots)
					if (lot.ContractID == cContract.ID)
						lstLots.Add(lot);

				lLot = lLot != null ? Lot.GetFromList(lLot.ID, lstLots) : (DeliveriesSearchParamsStore.LotID != null ? Lot.GetFromList(DeliveriesSearchParamsStore.LotID.Value, lstLots) : null);


				lstBundles.Add(Bundle.All);
				foreach (var bundle in Database.Database.Bundles)
					if (bundle.ContractID == cContract.ID)
						lstBundles.Add(bundle);

				bBundle = bBundle != null ? Bundle.GetFromList(bBundle.ID, lstBundles) : (DeliveriesSearchParamsStore.BundleID != null ? Bundle.GetFromList(DeliveriesSearchParamsStore.BundleID.Value, lstBundles) : null);
			}
			else
			{
				lstPhases.Add(Phase.All);
				pPhase = null;

				lstLots.Add(Lot.All);
				lLot = null;
				
				lstBundles.Add(Bundle.All);
				bBundle = null;
			}

			Phases  = lstPhases;
			Lots    = lstLots;
			Bundles = lstBundles;

			// Set after the lists are replaced, so the selections refer to entries in the new
			// lists.
			FilterSelectedPhase  = pPhase    ?? Phase.All;
			FilterSelectedLot    = lLot    ?? Lot.All;
			FilterSelectedBundle = bBundle ?? Bundle.All;
		}
	}
}
