/*
 * Backs the page that creates a delivery note header or edits an existing one, holding each header
 * field in its own property until it is saved. Init either copies a passed Delivery into those
 * properties or presets both facilities to the user's facility. Changing the destination location
 * type, the source facility or the destination facility rebuilds the destination location list
 * through UpdateItemLocations, which can clear DestFacility, SelectedAddress and DestLocation.
 * Clearing or changing DestLocation in turn reloads Addresses. Save and Next stay disabled until
 * CanDoNext passes, and both go through SaveDeliveryHeader, which builds a new Delivery or writes
 * the fields back onto the loaded one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Delivery;
using SyveTro.Enums;

namespace lansavik.WorkshopAssistant.ViewModels.Delivery
{
    /// <summary>Create/edit delivery view-model</summary>
    public class DeliveryCreateEditHeaderViewModel : BaseViewModel
    {
        #region Private variables

        private string m_strViewTitle;
        private bool m_blnIsNew;
        private lansavik.WorkshopAssistant.Database.Models.Delivery m_dDelivery;
        private string m_strName = string.Empty;
        private string m_strDescription = string.Empty;
        /// <summary>
        /// Defaults to today's date without a time part; a loaded delivery with no date also falls
        /// back to today.
        /// </summary>
        private DateTime m_dtDeliveryDate = DateTime.Now.Date;
        private Facility m_fSourceFacility;
        private LocationType m_lcDestLocationType;
        private Facility m_fDestFacility;
        private ObservableCollection<ItemLocation> m_ocItemLocations;
        private ObservableCollection<Process> m_ocProcesses;
        private ObservableCollection<Employee> m_ocEmployees;
        private ObservableCollection<Address> m_ocAddresses;
        private ItemLocation m_ilDestLocation;
        private Employee m_eSelectedEmployee;
        private Process m_pSelectedProcess;
        private Trailer m_tSelectedTrailer;
        private ShippingAgent m_saSelectedShippingAgent;
        private Address m_aSelectedAddress;
        /// <summary>
        /// Starts true, but CanSelectDestFacility also needs a location type, so the facility
        /// picker stays off until a type is chosen.
        /// </summary>
        private bool m_blnCanSelectDestFacility = true;
        /// <summary>
        /// Set only by UpdateItemLocations, and only as one of the conditions CanSelectAddress
        /// combines.
        /// </summary>
        private bool m_blnCanSelectAddress;
        private int m_intTimbers;
        private string m_strNotes;
        
        #endregion

        #region Properties

        /// <summary>Title of view</summary>
        public string ViewTitle
        {
            get { return m_strViewTitle; }
            private set { this.SetValue(ref m_strViewTitle, value, "ViewTitle"); }
        }

        /// <summary>IsNew</summary>
        public bool IsNew
        {
            get { return m_blnIsNew; }
            private set { this.SetValue(ref m_blnIsNew, value, "IsNew"); }
        }

        /// <summary>Delivery</summary>
        public Database.Models.Delivery Delivery
        {
            get { return m_dDelivery; }
            set { this.SetValueRef(ref m_dDelivery, value, "Delivery"); }
        }

        /// <summary>Destination location type</summary>
        public LocationType DestLocationType
        {
            get { return m_lcDestLocationType; }
            set 
            {
                 // Everything below runs only when SetValueRef reports a change, so picking the
                 // same type again does not rebuild the lists or rename.
                 if (this.SetValueRef(ref m_lcDestLocationType, value, "DestLocationType"))
                 {
                     // Both properties are computed from m_lcDestLocationType and have no setter
                     // call of their own, so their change must be raised here.
                     this.NotifyPropertyChanged("DestLocationTypeSelected");
                     this.NotifyPropertyChanged("CanSelectDestFacility");

                     // The locations and processes depend on the type, so both lists are rebuilt
                     // for every new type.
                     this.UpdateItemLocations();
                     this.UpdateProcesses();

                     // Only new deliveries are renamed, so a loaded delivery keeps its stored
                     // name; with auto-naming on, each type change replaces whatever Name held
                     // with that type's mask.
                     if (this.IsNew && Settings.ProductionDeliveryNote_EnableAutoName)
                         this.Name = this.GetNameTemplate();
                 }
            }
        }

        /// <summary>DestinationLocationType selected</summary>
        public bool DestLocationTypeSelected { get { return (this.m_lcDestLocationType != null); } }

        /// <summary>Name</summary>
        public string Name
        {
            get { return m_strName; }
            set { this.SetValue(ref m_strName, value, "Name"); }
        }

        /// <summary>Name editable</summary>
        public bool NameEditable { get { return (!Settings.ProductionDeliveryNote_EnableAutoName); } }

        /// <summary>Description</summary>
        public string Description
        {
            get { return m_strDescription; }
            set { this.SetValue(ref m_strDescription, value, "Description"); }
        }

        /// <summary>Date of delivery</summary>
        public DateTime DeliveryDate
        {
            get { return m_dtDeliveryDate; }
            set { this.SetValue(ref m_dtDeliveryDate, value, "DeliveryDate"); }
        }

        /// <summary>Source facility</summary>
        public Facility SourceFacility
        {
            get { return m_fSourceFacility; }
            set
            {
                // Erection-site and contract-off-site locations are taken from the source
                // facility, so the location list must follow it.
                if (this.SetValueRef(ref m_fSourceFacility, value, "SourceFacility"))
                {
                    this.UpdateItemLocations();

                    // Source facility is one of CanDoNext's conditions, so both command states are
                    // re-queried.
                    this.SaveCommand.ChangeCanExecute();
                    this.NextCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>Destination facility</summary>
        public Facility DestFacility
        {
            get { return m_fDestFacility; }
            set
            {
                // Storage, workshop and subcontractor locations are filtered by this facility, so
                // the list is rebuilt and may drop the current DestLocation.
                if (this.SetValueRef(ref m_fDestFacility, value, "DestFacility"))
                {
                    this.UpdateItemLocations();

                    this.SaveCommand.ChangeCanExecute();
                    this.NextCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>Destination facility selectable</summary>
        public bool CanSelectDestFacility
        {
            // Reads false while no location type is chosen, whatever the stored flag says.
            get { return (this.m_lcDestLocationType != null) && this.m_blnCanSelectDestFacility; }
            private set { this.SetValue(ref m_blnCanSelectDestFacility, value, "CanSelectDestFacility"); }
        }

        /// <summary>Destination location</summary>
        public ItemLocation DestLocation
        {
            get { return m_ilDestLocation; }
            set
            {
                // The address list and the command states are refreshed only on an actual change
                // of location.
                if (this.SetValueRef(ref m_ilDestLocation, value, "DestLocation"))
                {
                    // Update the address list
                    if (this.m_ilDestLocation != null)
                    {
                        // Only addresses belonging to the chosen location are offered, sorted by
                        // DataTools.SortAddresses.
                        this.Addresses = DataTools.SortAddresses(
                            Database.Database.Addresses.Where(a => a.ItemLocationID == this.m_ilDestLocation.ID));

                        // The first address is preselected; a location with no addresses leaves
                        // SelectedAddress null.
                        if (this.Addresses.Count > 0)
                            this.SelectedAddress = this.Addresses[0];
                        else
                            this.SelectedAddress = null;
                    }
                    else
                    {
                        // With no location there is nothing to pick from, so the list is emptied
                        // and the selection cleared.
                        this.Addresses = new ObservableCollection<Address>();
                        this.SelectedAddress = null;
                    }

                    // Post
                    this.SaveCommand.ChangeCanExecute();
                    // DestLocation is required by CanDoNext for every location type.
                    this.NextCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>Selected employee</summary>
        public Employee SelectedEmployee
        {
            get { return m_eSelectedEmployee; }
            // The employee is optional and not part of CanDoNext, so no command refresh is needed.
            set { this.SetValueRef(ref m_eSelectedEmployee, value, "SelectedEmployee"); }
        }

        /// <summary>Selected process</summary>
        public Process SelectedProcess
        {
            get { return m_pSelectedProcess; }
            set
            { 
                if (this.SetValueRef(ref m_pSelectedProcess, value, "SelectedProcess"))
                {
                    // Every location type needs a process before Save or Next is enabled.
                    this.SaveCommand.ChangeCanExecute();
                    this.NextCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>Selected trailer</summary>
        public Trailer SelectedTrailer
        {
            get { return m_tSelectedTrailer; }
            set
            {
                if (this.SetValueRef(ref m_tSelectedTrailer, value, "SelectedTrailer"))
                {
                    // SelectedTrailer is not among CanDoNext's conditions, but the states are
                    // re-queried on every change all the same.
                    this.SaveCommand.ChangeCanExecute();
                    this.NextCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>Selected shipping agent</summary>
        public ShippingAgent SelectedShippingAgent
        {
            get { return m_saSelectedShippingAgent; }
            set
            {
                if (this.SetValueRef(ref m_saSelectedShippingAgent, value, "SelectedShippingAgent"))
                    this.NotifyPropertyChanged("SelectedShippingAgent");
            }
        }

        /// <summary>Selected address</summary>
        public Address SelectedAddress
        {
            get { return m_aSelectedAddress; }
            set
            {
                if (this.SetValueRef(ref m_aSelectedAddress, value, "SelectedAddress"))
                    this.NotifyPropertyChanged("SelectedAddress");
            }
        }

        /// <summary>Address selectable</summary>
        public bool CanSelectAddress
        {
            get 
            { 
                // Address choice is offered only when creating, after a location type is chosen,
                // when UpdateItemLocations has allowed it for a site type, and when the sync
                // capabilities report address support.
                return (this.m_lcDestLocationType != null) && (this.m_dDelivery == null) && this.m_blnCanSelectAddress && SyncManager.Capabilities.Addresses;
            }
            private set { this.SetValue(ref m_blnCanSelectAddress, value, "CanSelectAddress"); }
        }

        /// <summary>Timbers</summary>
        public int Timbers
        {
            get { return m_intTimbers; }
            set { this.SetValue(ref m_intTimbers, value, "Timbers"); }
        }

        /// <summary>Notes</summary>
        public string Notes
        {
            get { return m_strNotes; }
            // A null value is stored as an empty string, so a delivery loaded with null notes
            // shows and saves empty notes.
            set { this.SetValue(ref m_strNotes, value ?? string.Empty, "Notes"); }
        }

        /// <summary>Possible delivery locations</summary>
        public ObservableCollection<ItemLocation> ItemLocations
        {
            get { return m_ocItemLocations; }
            private set 
            {
                // The list is replaced as a whole rather than edited in place, so the change is
                // raised by hand.
                m_ocItemLocations = value;
                this.NotifyPropertyChanged("ItemLocations"); 
            }
        }

        /// <summary>Possible deliver processes</summary>
        public ObservableCollection<Process> Processes
        {
            get { return m_ocProcesses; }
            private set 
            {
                m_ocProcesses = value;
                this.NotifyPropertyChanged("Processes"); 
            }
        }

        /// <summary>All facilities</summary>
        public Database.Table<Facility> Facilities { get { return Database.Database.Facilities; } }

        /// <summary>Location types</summary>
        public ObservableCollection<LocationType> LocationTypes { get; } = LocationType.LocationTypes;

        /// <summary>Possible employees</summary>
        public ObservableCollection<Employee> Employees
        {
            get { return m_ocEmployees; }
            private set 
            {
                m_ocEmployees = value;
                this.NotifyPropertyChanged("Employees"); 
            }
        }

        /// <summary>Possible trailers</summary>
        public ObservableCollection<Trailer> Trailers { get; } = DataTools.SortTrailers(Database.Database.Trailers);

        /// <summary>Possible shipping agents</summary>
        public ObservableCollection<ShippingAgent> ShippingAgents { get; } = DataTools.SortShippingAgents(Database.Database.ShippingAgents);

        /// <summary>Possible addresses</summary>
        public ObservableCollection<Address> Addresses
        {
            get { return m_ocAddresses; }
            private set { m_ocAddresses = value; this.NotifyPropertyChanged("Addresses"); }
        }

        /// <summary>Cancel command</summary>
        public Command CancelCommand { get; }

        /// <summary>Save command</summary>
        public Command SaveCommand { get; }

        /// <summary>Next command</summary>
        public Command NextCommand { get; }

        #endregion

        #region Constructor

        /// <summary>Constructor</summary>
        public DeliveryCreateEditHeaderViewModel()
        {
            // Save and Next share CanDoNext, so they are always enabled together.
            this.CancelCommand = new Command(this.DoCancel);
            this.SaveCommand = new Command(this.DoSave, this.CanDoNext);
            this.NextCommand = new Command(this.DoNext, this.CanDoNext);
        }
        #endregion

        #region Functions

        /// <summary>Initialisation</summary>
        /// <param name="initData">Initialisation data</param>
        protected override void Init(object initData)
        {
            // The user's facility serves as the default for a new delivery and as the fallback
            // when a stored facility ID no longer resolves.
            Facility fUser = Facility.GetByID(SyncManager.UserFacilityID);
            // Employees are filtered by DataTools.FilterEmployees, then sorted.
            this.Employees = DataTools.SortEmployees(DataTools.FilterEmployees(Database.Database.Employees));

            if (initData is Database.Models.Delivery dDelivery)
            {
                // IsNew is set false before DestLocationType is assigned, so the type setter does
                // not replace the loaded name with a mask.
                this.ViewTitle = "Edit Delivery Note";
                this.IsNew = false;
                this.Delivery = dDelivery;

                this.Name = this.Delivery.Name;
                this.Description = this.Delivery.Description;
                // A delivery without a date shows today's date.
                this.DeliveryDate = this.Delivery.DeliveryDate ?? DateTime.Now.Date;
                // SourceFacility is set before DestLocationType so that the list rebuild started
                // by the type already has a source facility to filter by.
                this.SourceFacility = Facility.GetByID(this.Delivery.SourceFacilityID) ?? fUser;
                this.DestLocationType = LocationType.GetByID(this.Delivery.DestLocationTypeID);
                // Set after the type so the rebuild filters by it; a stored ID that no longer
                // resolves becomes the user's facility, no ID gives null, and for site types the
                // rebuild nulls it anyway.
                this.DestFacility = this.Delivery.DestFacilityID.HasValue ? Facility.GetByID(this.Delivery.DestFacilityID.Value) ?? fUser : null;
                // Set last among the location fields because every list rebuild clears a
                // DestLocation that is not in the new list; setting it also preselects the first
                // address.
                this.DestLocation = ItemLocation.GetByID(this.Delivery.DestLocationID);
                this.SelectedEmployee = this.Delivery.EmployeeID.HasValue ? Employee.GetByID(this.Delivery.EmployeeID.Value) : null;
                this.SelectedProcess = Process.GetByID(this.Delivery.ProcessID);
                this.SelectedTrailer = this.Delivery.TrailerID.HasValue ? Trailer.GetByID(this.Delivery.TrailerID.Value) : null;
                this.SelectedShippingAgent = this.Delivery.ShippingAgentID.HasValue ? ShippingAgent.GetByID(this.Delivery.ShippingAgentID.Value) : null;
                // Overrides the first address that the DestLocation setter chose, leaving it null
                // when no address ID is stored.
                this.SelectedAddress = this.Delivery.AddressID.HasValue ? Address.GetByID(this.Delivery.AddressID.Value) : null;
                this.Timbers = this.Delivery.Timbers;
                this.Notes = this.Delivery.Notes;
            }
            else
            {
                // No location type is chosen yet, so the location and process lists stay empty and
                // Save and Next stay disabled.
                this.ViewTitle = "Create Delivery Note";
                this.IsNew = true;
                this.SourceFacility = fUser;
                // Both facilities start as the user's facility; picking a site type later nulls
                // the destination.
                this.DestFacility = fUser;
            }
        }

        /// <summary>Cancel command</summary>
        private async void DoCancel() { await this.PopPage(); }

        /// <summary>Save command</summary>
        private async void DoSave()
        {
            try
            {
                // A failure here skips the sync and navigation and ends in the error alert
                // instead.
                this.SaveDeliveryHeader();

                // Runs for new and updated headers; SaveDeliveryHeader triggers a sync of its own
                // only for new ones.
                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);

                await this.PopToPage<DeliveryListView>();
            }
            catch (Exception e) { await this.DisplayAlert("Error", "There was an error saving this delivery.\n\n" + e.Message, "OK"); }
        }

        /// <summary>Next command</summary>
        private async void DoNext()
        {
            try
            {
                // Saving first hands the item page the Delivery just created or updated, and this
                // page is replaced rather than left on the stack.
                this.SaveDeliveryHeader();
                await this.ReplacePage<DeliveryEditItemsView>(this.Delivery);
            }
            catch (Exception e) { await this.DisplayAlert("Error", "There was an error saving this delivery.\n\n" + e.Message, "OK"); }
        }

        /// <summary>Can do next?</summary>
        /// <returns>Yes if can do next</returns>
        private bool CanDoNext()
        {
            // A process is required whatever the location type.
            if (this.SelectedProcess == null)
                return false;

            // With no location type the ID is null and falls to the default, so nothing can be
            // saved.
            switch (this.DestLocationType?.ID)
            {
                case LocationTypeEnum.Storage:
                case LocationTypeEnum.Workshop:
                case LocationTypeEnum.Subcontractor:
                    // Facility-based types need a destination facility as well, e.g. Workshop with
                    // both facilities set but no location gives false.
                    return ((this.SourceFacility != null) && (this.DestFacility != null) && (this.DestLocation != null));

                case LocationTypeEnum.ErectionSite:
                case LocationTypeEnum.ContractOffSite:
                    // Site types keep DestFacility null, so only the source facility and location
                    // are checked.
                    return ((this.SourceFacility != null) && (this.DestLocation != null));

                default:
                    return false;
            }
        }

        /// <summary>Save delivery header</summary>
        private void SaveDeliveryHeader()
        {
            // A Delivery exists only after Init's edit path or an earlier save here, so null means
            // the header has never been stored.
            if (this.Delivery == null)
            {
                // New
                this.Delivery = new Database.Models.Delivery(this.Name, this.Description, this.DeliveryDate, this.SourceFacility, this.DestLocationType.ID,
                                                             this.DestFacility, this.DestLocation, this.SelectedEmployee, this.SelectedProcess,
                                                             this.SelectedTrailer, this.SelectedShippingAgent, this.SelectedAddress, this.Timbers, this.Notes);

                // Marked as not uploaded so the sync triggered below has a pending record.
                this.Delivery.Uploaded = false;
                // The new record is added to the deliveries table before Save is called on it.
                Database.Database.Deliveries.Add(this.Delivery);
                this.Delivery.Save();

                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
            }
            else
            {
                // Update
                this.Delivery.Name = this.Name;
                this.Delivery.Description = this.Description;
                this.Delivery.DeliveryDate = this.DeliveryDate;
                // SourceFacility, DestLocationType, DestLocation and SelectedProcess are
                // dereferenced directly; CanDoNext requires all four to be set before Save or Next
                // is enabled.
                this.Delivery.SourceFacilityID = this.SourceFacility.ID;
                this.Delivery.DestLocationTypeID = this.DestLocationType.ID;
                // Site types have no destination facility, so a null ID is stored for them.
                this.Delivery.DestFacilityID = this.DestFacility?.ID;
                this.Delivery.DestLocationID = this.DestLocation.ID;
                this.Delivery.EmployeeID = this.SelectedEmployee?.ID;
                this.Delivery.ProcessID = this.SelectedProcess.ID;
                this.Delivery.TrailerID = this.SelectedTrailer?.ID;
                this.Delivery.ShippingAgentID = this.SelectedShippingAgent?.ID;
                // A cleared address does not erase the stored one, e.g. stored ID 7 with no
                // address selected keeps 7.
                this.Delivery.AddressID = this.SelectedAddress?.ID ?? this.Delivery.AddressID;
                this.Delivery.Timbers = this.Timbers;
                this.Delivery.Notes = this.Notes;

                // Each edit marks the delivery as not uploaded again.
                this.Delivery.Uploaded = false;
                this.Delivery.Save();
            }
        }

        /// <summary>Update item locations</summary>
        private void UpdateItemLocations()
        {
            List<ItemLocation> lstLocations = new List<ItemLocation>();

            // Without a source facility or a type no location is added, so the check below clears
            // DestLocation.
            if ((this.SourceFacility != null) && (this.DestLocationType != null))
            {
                switch (this.DestLocationType?.ID)
                {
                    case LocationTypeEnum.Storage:
                    case LocationTypeEnum.Workshop:
                    case LocationTypeEnum.Subcontractor:

                        // Facility-based types pick the destination facility and never an address.
                        this.CanSelectDestFacility = true;
                        this.CanSelectAddress = false;

                        // Only add locations from the selected facility
                        this.SelectedAddress = null;

                        // Only locations in the chosen destination facility that are of the chosen
                        // type are kept; with no destination facility the list stays empty.
                        if (this.DestFacility != null)
                        {
                            foreach (ItemLocation l in Database.Database.ItemLocations)
                            {
                                if ((l.FacilityID == this.DestFacility.ID) && (l.TypeID == this.DestLocationType.ID))
                                    lstLocations.Add(l);
                            }
                        }

                        break;

                    case LocationTypeEnum.ErectionSite:
                    case LocationTypeEnum.ContractOffSite:

                        // Site types take locations from the source facility, offer addresses, and
                        // lock the facility picker.
                        this.CanSelectDestFacility = false;
                        this.CanSelectAddress = true;

                        // Add the source facility's locations of that type
                        this.DestFacility = null;
                        if (this.SourceFacility != null)
                        {
                            // Only the source facility's locations of the chosen type are offered,
                            // e.g. its erection-site locations.
                            foreach (ItemLocation l in Database.Database.ItemLocations)
                            {
                                if ((l.FacilityID == this.SourceFacility.ID) && (l.TypeID == this.DestLocationType.ID))
                                    lstLocations.Add(l);

                            }
                        }

                        break;
                }
            }

            // Only one destination may be selected, so we need to check this
            if (!lstLocations.Contains(this.DestLocation))
                this.DestLocation = null;

            // The list is sorted by location name before it replaces ItemLocations.
            this.ItemLocations = lstLocations.ToObservableCollectionSort((ItemLocation l, ItemLocation r) => l.Name.CompareTo(r.Name));
        }

        /// <summary>Update processes</summary>
        private void UpdateProcesses()
        {
            List<Process> lstProcesses = new List<Process>();

            // The source facility only gates the list; processes are matched on location type
            // alone.
            if ((this.SourceFacility != null) && (this.DestLocationType != null))
            {
                foreach (Process p in Database.Database.Processes)
                {
                    if (p.LocationTypeID == this.DestLocationType.ID)
                        lstProcesses.Add(p);
                }
            }

            // The filtered processes are sorted by DataTools.SortProcesses before they replace
            // Processes.
            this.Processes = DataTools.SortProcesses(lstProcesses);
        }

        /// <summary>Get name template for auto generated delivery name</summary>
        /// <returns>Name for auto generated delivery name, String.Empty if not applicable</returns>
        private string GetNameTemplate()
        {
            // The auto-name setting is checked again here, so the method returns an empty string
            // whenever it is off.
            if (Settings.ProductionDeliveryNote_EnableAutoName && (this.DestLocationType != null))
            {
                switch (this.DestLocationType.ID)
                {
                    // The configured mask for the type is returned as it is stored, without any
                    // substitution here.
                    case LocationTypeEnum.Storage: return Settings.ProductionDeliveryNote_StorageMask;
                    case LocationTypeEnum.Workshop: return Settings.ProductionDeliveryNote_WorkshopMask;
                    case LocationTypeEnum.Subcontractor: return Settings.ProductionDeliveryNote_SubContractorMask;
                    case LocationTypeEnum.ErectionSite: return Settings.ProductionDeliveryNote_ErectionSiteMask;
                    case LocationTypeEnum.ContractOffSite: return Settings.ProductionDeliveryNote_ContractOffSiteMask;
                }
            }

            // Also reached for a type ID not among the five listed.
            return string.Empty;
        }

        #endregion
    }
}
