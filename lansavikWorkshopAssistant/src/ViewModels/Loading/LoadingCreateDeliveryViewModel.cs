/*
 * Turns an existing loading into a delivery. The user picks a destination location type,
 * facilities, an item location, an employee, a process, a trailer and an optional shipping agent
 * and address. Saving builds a Delivery from these choices plus one delivery item per loading
 * item. Init copies the name, employee and trailer from the loading and sets both facilities to
 * the user's facility. Changing the type, a facility or the location rebuilds the dependent lists
 * (item locations, processes, addresses) and refreshes the save command, whose rules depend on the
 * type. After saving, the loading is marked complete and deliveries and loadings are synced
 * together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SyveTro;
using SyveTro.Enums;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Views.Loading;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Database.Models;
using ItemLocation = lansavik.WorkshopAssistant.Database.Models.ItemLocation;
using Process = lansavik.WorkshopAssistant.Database.Models.Process;
using lansavik.WorkshopAssistant.Server;

namespace lansavik.WorkshopAssistant.ViewModels.Loading
{
    public class LoadingCreateDeliveryViewModel : BaseViewModel
    {
        #region Public Properties

        /// <summary>
        /// The pick lists are built once, when the view model is created, from the in-memory
        /// database tables. Employees are filtered first and then sorted.
        /// </summary>
        public ObservableCollection<Employee> Employees { get; } = DataTools.SortEmployees(DataTools.FilterEmployees(Database.Database.Employees));
        public Database.Table<Facility> Facilities { get; } = Database.Database.Facilities;
        public ObservableCollection<LocationType> LocationTypes { get; } = LocationType.LocationTypes;
        public ObservableCollection<Trailer> Trailers { get; } = DataTools.SortTrailers(Database.Database.Trailers);
        public ObservableCollection<ShippingAgent> ShippingAgents { get; } = DataTools.SortShippingAgents(Database.Database.ShippingAgents);

        /// <summary>
        /// Holds the loading passed to Init; its items become the delivery items on save.
        /// </summary>
        public Database.Models.Loading Loading { get => m_lLoading; private set { SetValueRef(ref m_lLoading, value); } }
        public LocationType DestLocationType
        {
            get => m_lcDestLocationType;
            set
            {
                // These side effects run only when the type actually changes. The two derived
                // flags are announced again because their getters read this field, and the item
                // locations and processes are rebuilt for the new type.
                if (SetValueRef(ref m_lcDestLocationType, value))
                {
                    NotifyPropertyChanged(nameof(DestLocationTypeSelected));
                    NotifyPropertyChanged(nameof(CanSelectDestFacility));
                    UpdateItemLocations();
                    UpdateProcesses();

                    // With auto naming on, any name already entered, including the one copied from
                    // the loading, is overwritten with the mask for the new type.
                    if (Settings.ProductionDeliveryNote_EnableAutoName)
                    {
                        Name = GetNameTemplate();
                    }

                    SaveCommand.ChangeCanExecute();
                }
            }
        }

        public bool DestLocationTypeSelected { get => m_lcDestLocationType != null; }
        public string Name
        {
            get => m_strName;
            set => SetValue(ref m_strName, value);
        }
        /// <summary>
        /// With auto naming enabled, the name comes from GetNameTemplate and cannot be edited.
        /// </summary>
        public bool NameEditable { get => !Settings.ProductionDeliveryNote_EnableAutoName; }
        public string Description
        {
            get => m_strDescription;
            set => SetValue(ref m_strDescription, value);
        }
        public DateTime DeliveryDate
        {
            get => m_dtDeliveryDate;
            set => SetValue(ref m_dtDeliveryDate, value);
        }

        public Database.Models.Facility SourceFacility
        {
            get => m_fSourceFacility;
            set
            {
                // The source facility decides the item locations for erection site and off-site
                // types, so the list is rebuilt here.
                if (SetValueRef(ref m_fSourceFacility, value))
                {
                    UpdateItemLocations();

                    SaveCommand.ChangeCanExecute();
                }
            }
        }
        public Database.Models.Facility DestFacility
        {
            get => m_fDestFacility;
            set
            {
                // For storage, workshop and subcontractor types, the item locations are those at
                // the destination facility.
                if (SetValueRef(ref m_fDestFacility, value))
                {
                    UpdateItemLocations();

                    SaveCommand.ChangeCanExecute();
                }
            }
        }
        /// <summary>
        /// Reads false until a location type is chosen, whatever the stored flag holds.
        /// UpdateItemLocations sets the flag for each type.
        /// </summary>
        public bool CanSelectDestFacility { get => m_lcDestLocationType != null && m_blnCanSelectDestFacility; private set => SetValue(ref m_blnCanSelectDestFacility, value); }
        public ItemLocation DestLocation
        {
            get => m_ilDestLocation;
            set
            {
                if (SetValueRef(ref m_ilDestLocation, value))
                {
                    // The addresses are the sorted ones linked to the chosen item location, and
                    // the first is preselected. With no location, or no linked address, the
                    // selection is cleared.
                    if (m_ilDestLocation != null)
                    {
                        Addresses = DataTools.SortAddresses(from a in Database.Database.Addresses where a.ItemLocationID == m_ilDestLocation.ID select a);

                        if (Addresses.Count > 0)
                        {
                            SelectedAddress = Addresses[0];
                        }
                        else
                        {
                            SelectedAddress = null;
                        }
                    }
                    else
                    {
                        Addresses = new ObservableCollection<Address>();
                        SelectedAddress = null;
                    }

                    SaveCommand.ChangeCanExecute();
                }
            }
        }

        public Employee SelectedEmployee
        {
            get => m_eSelectedEmployee;
            set
            {
                if (SetValueRef(ref m_eSelectedEmployee, value))
                {
                    SaveCommand.ChangeCanExecute();
                }
            }
        }

        public Process SelectedProcess
        {
            get => m_pSelectedProcess;
            set
            {
                if (SetValueRef(ref m_pSelectedProcess, value))
                {
                    SaveCommand.ChangeCanExecute();
                }
            }
        }

        public Trailer SelectedTrailer
        {
            get => m_tSelectedTrailer;
            set
            {
                if (SetValueRef(ref m_tSelectedTrailer, value))
                {
                    SaveCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Shipping agent, address, timbers and notes are optional and CanSave does not read them,
        /// so these setters do not refresh the save command.
        /// </summary>
        public ShippingAgent SelectedShippingAgent { get => m_saSelectedShippingAgent; set { if (SetValueRef(ref m_saSelectedShippingAgent, value)) { NotifyPropertyChanged(nameof(SelectedShippingAgent)); } } }

        public Address SelectedAddress { get => m_aSelectedAddress; set { if (SetValueRef(ref m_aSelectedAddress, value)) { NotifyPropertyChanged(nameof(SelectedAddress)); } } }


        public int Timbers
        {
            get => m_intTimbers;
            set => SetValue(ref m_intTimbers, value);
        }
        /// <summary>
        /// A null value is stored as an empty string.
        /// </summary>
        public string Notes { get => m_strNotes; set => SetValue(ref m_strNotes, value ?? string.Empty); }
        /// <summary>
        /// These list setters assign and notify without comparing, so every rebuild raises a change
        /// notification.
        /// </summary>
        public ObservableCollection<ItemLocation> ItemLocations { get => m_ocItemLocations; private set { m_ocItemLocations = value; NotifyPropertyChanged(nameof(ItemLocations)); } }
        public ObservableCollection<Process> Processes { get => m_ocProcesses; private set { m_ocProcesses = value; NotifyPropertyChanged(nameof(Processes)); } }
        public ObservableCollection<Address> Addresses { get => m_ocAddresses; private set { m_ocAddresses = value; NotifyPropertyChanged(nameof(Addresses)); } }
        #endregion

        #region Commands

        public Command CancelCommand { get; }
        public Command SaveCommand { get; }

        #endregion

        #region Private Fields

        private Database.Models.Loading m_lLoading;
        private LocationType m_lcDestLocationType;
        private Database.Models.Facility m_fSourceFacility;
        private Database.Models.Facility m_fDestFacility;
        private ItemLocation m_ilDestLocation;
        private Employee m_eSelectedEmployee;
        private Process m_pSelectedProcess;
        private Trailer m_tSelectedTrailer;
        private ShippingAgent m_saSelectedShippingAgent;
        private Address m_aSelectedAddress;
        private int m_intTimbers;
        private string m_strNotes;
        private ObservableCollection<ItemLocation> m_ocItemLocations;
        private ObservableCollection<Process> m_ocProcesses;
        private ObservableCollection<Address> m_ocAddresses;
        private string m_strName = string.Empty;
        private string m_strDescription = string.Empty;
        /// <summary>
        /// The delivery date defaults to today, date part only.
        /// </summary>
        private DateTime m_dtDeliveryDate = DateTime.Now.Date;
        private bool m_blnCanSelectDestFacility = true;
        #endregion
        public LoadingCreateDeliveryViewModel()
        {
            CancelCommand = new Command(this.DoCancel);
            // CanSave is the command's predicate. Every setter whose value CanSave reads calls
            // ChangeCanExecute, so the button state follows the selections.
            SaveCommand = new Command(this.DoSave, this.CanSave);
        }

        #region Load Event Methods

        protected override void Init(object initData)
        {
            // The user's facility is looked up before the type check and becomes the default for
            // both facilities.
            Facility fUserFacility = Facility.GetByID(SyncManager.UserFacilityID);

            if (initData is Database.Models.Loading dlgLoading)
            {
                Loading = dlgLoading;
                this.Name = dlgLoading.Name;
                // The employee and trailer are looked up by the IDs stored on the loading.
                this.SelectedEmployee = Employee.GetByID(dlgLoading.EmployeeID);
                this.SelectedTrailer = Trailer.GetByID(dlgLoading.TrailerID);

                // No location type is chosen yet, so these assignments only produce empty item
                // location lists. The lists fill once the user picks a type.
                SourceFacility = fUserFacility;
                DestFacility = fUserFacility;
            }
        }
        #endregion

        #region UI Event Methods

        private async void DoCancel()
        {
            await PopPage();
        }

        private async void DoSave()
        {
            try
            {
                // Any exception from building or saving the delivery shows an alert and keeps this
                // page open. Navigation happens only after success.
                CreateDeliveryFromLoading();

                await PopToPage<LoadingListView>();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"There was an error completing this load event.\n\n{ex.Message}", "OK");
            }
        }

        private bool CanSave()
        {
            // Process, employee and trailer are required for every type.
            if (SelectedProcess == null || SelectedEmployee == null || SelectedTrailer == null)
            {
                return false;
            }

            // Example: with type Storage and both facilities set but no item location, this
            // returns false. With type ErectionSite only the source facility and the item location
            // are needed, because that type clears the destination facility. A null type matches
            // no case and falls to default.
            switch (m_lcDestLocationType?.ID)
            {
                case LocationTypeEnum.Storage:
                case LocationTypeEnum.Workshop:
                case LocationTypeEnum.Subcontractor:
                    return SourceFacility != null && DestFacility != null && DestLocation != null;

                case LocationTypeEnum.ErectionSite:
                case LocationTypeEnum.ContractOffSite:
                    return SourceFacility != null && DestLocation != null;

                default:
                    return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the delivery from the current selections. It is called only from DoSave, which
        /// the command reaches after CanSave allowed it.
        /// </summary>
        private void CreateDeliveryFromLoading()
        {
            Database.Models.Delivery deliNew = new Database.Models.Delivery(Name,
                                            Description,
                                            DeliveryDate,
                                            SourceFacility,
                                            DestLocationType.ID,
                                            DestFacility,
                                            DestLocation,
                                            SelectedEmployee,
                                            SelectedProcess,
                                            SelectedTrailer,
                                            SelectedShippingAgent,
                                            SelectedAddress,
                                            Timbers,
                                            Notes);

            deliNew.Uploaded = false;

            // Each loading item becomes a delivery item tied to the selected process's ID.
            foreach (LoadingItem litem in m_lLoading.LoadingItems)
            {
                deliNew.DeliveryItems.Add(litem.ToDeliveryItem(SelectedProcess.ID));
            }

            // The delivery is saved and then added to the in-memory deliveries table, so screens
            // reading that table see it without a reload.
            deliNew.Save();
            Database.Database.Deliveries.Add(deliNew);

            // The loading is closed the same way as on the action page and is flagged as not
            // uploaded.
            m_lLoading.Status = LoadingStatusEnum.Complete;
            m_lLoading.Uploaded = false;

            m_lLoading.Save();

            // A single sync call covers both components by combining their flags.
            SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries | SyncManager.SyncComponents.Loadings);
        }

        /// <summary>
        /// Rebuilds the item location choices from the type and the facilities, and sets whether a
        /// destination facility can be picked.
        /// </summary>
        private void UpdateItemLocations()
        {
            List<ItemLocation> lstItemLocations = new List<ItemLocation>();

            // Without both a source facility and a type, the list stays empty, so DestLocation is
            // cleared below.
            if (SourceFacility != null && DestLocationType != null)
            {
                switch (DestLocationType?.ID)
                {
                    case LocationTypeEnum.Workshop:
                    case LocationTypeEnum.Subcontractor:
                    case LocationTypeEnum.Storage:
                        CanSelectDestFacility = true;
                        if (DestFacility != null)
                        {
                            foreach (ItemLocation il in Database.Database.ItemLocations)
                            {
                                // Example: type Workshop with a destination facility whose ID is 3
                                // keeps only locations with FacilityID 3 and TypeID Workshop.
                                if (il.FacilityID == DestFacility.ID && il.TypeID == DestLocationType.ID)
                                {
                                    lstItemLocations.Add(il);
                                }
                            }
                        }
                        break;

                    case LocationTypeEnum.ErectionSite:
                    case LocationTypeEnum.ContractOffSite:
                        CanSelectDestFacility = false;
                        // Erection site and off-site types have no destination facility. Clearing
                        // it goes through the DestFacility setter, which calls this method again
                        // when SetValueRef reports a change. That inner pass finds the facility
                        // already null and does not go deeper, and this outer pass then replaces
                        // its result.
                        DestFacility = null;
                        if (SourceFacility != null)
                        {
                            foreach (ItemLocation il in Database.Database.ItemLocations)
                            {
                                if (il.FacilityID == SourceFacility.ID && il.TypeID == DestLocationType.ID)
                                {
                                    lstItemLocations.Add(il);
                                }
                            }
                        }
                        break;


                }
            }

            // Make sure the destination location is actually an option
            if (!lstItemLocations.Contains(DestLocation))
            {
                DestLocation = null;
            }

            // The choices are sorted by name before being published.
            ItemLocations = lstItemLocations.ToObservableCollectionSort((l, r) => l.Name.CompareTo(r.Name));
        }

        private void UpdateProcesses()
        {
            List<Process> lstProcesses = new List<Process>();
            // Processes are filtered only by type, but the list stays empty until a source
            // facility is also set.
            if (SourceFacility != null && DestLocationType != null)
            {
                foreach (Process p in Database.Database.Processes)
                {
                    if (p.LocationTypeID == DestLocationType.ID)
                    {
                        lstProcesses.Add(p);
                    }
                }
            }

            Processes = DataTools.SortProcesses(lstProcesses);
        }

        /// <summary>
        /// Returns the configured name mask for the current type. It is empty when auto naming is
        /// off, no type is chosen or the type has no mask.
        /// </summary>
        private string GetNameTemplate()
        {
            if (Settings.ProductionDeliveryNote_EnableAutoName && DestLocationType != null)
            {
                switch (DestLocationType.ID)
                {
                    case LocationTypeEnum.Storage:
                        return Settings.ProductionDeliveryNote_StorageMask;
                    case LocationTypeEnum.Workshop:
                        return Settings.ProductionDeliveryNote_WorkshopMask;
                    case LocationTypeEnum.Subcontractor:
                        return Settings.ProductionDeliveryNote_SubContractorMask;
                    case LocationTypeEnum.ErectionSite:
                        return Settings.ProductionDeliveryNote_ErectionSiteMask;
                    case LocationTypeEnum.ContractOffSite:
                        return Settings.ProductionDeliveryNote_ContractOffSiteMask;
                    default:
                        return string.Empty;

                }
            }
            return string.Empty;
        }


        #endregion
    }
}
