/*
 * Backs the delivery list page by wrapping the database deliveries in a filtered collection,
 * narrowed by name text, destination location type and employee. Each filter setter stores its
 * value and calls ReapplyFilter, and the single Filter predicate set in the constructor reads all
 * three fields. Choosing a row opens it, New opens the header editor, and Delete flags the
 * delivery as deleted after confirmation and triggers a sync. The nested LocationType classes
 * supply the type picker, including an "[All]" entry with ID 9999.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Controls;
using static lansavik.WorkshopAssistant.Database.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Views;
using lansavik.WorkshopAssistant.Views.Delivery;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;

using SyveTro.Enums;

namespace lansavik.WorkshopAssistant.ViewModels.Delivery
{
    public class DeliveryListViewModel : BaseViewModel
    {
        private LocationType m_ltFilterDeliveryType;
        private Employee m_eFilterEmployee;
        private string m_strFilterName;

        //  Public properties
        public ObservableCollection<LocationType> DeliveryTypes { get; }
        public ObservableCollection<Employee> Employees { get; }

        /// <summary>
        /// Qualified in full because this property's name hides the statically imported
        /// Database.Deliveries inside the class.
        /// </summary>
        public DeliveryListObservableCollection Deliveries { get; } = new DeliveryListObservableCollection(Database.Database.Deliveries);

        /// <summary>
        /// Reapplies the filter on every set, even for the same value, and raises no change
        /// notification.
        /// </summary>
        public LocationType FilterDeliveryType
        {
            get => m_ltFilterDeliveryType;
            set
            {
                m_ltFilterDeliveryType = value;
                this.Deliveries.ReapplyFilter();
            }
        }

        public Employee FilterEmployee
        {
            get => m_eFilterEmployee;
            set
            {
                m_eFilterEmployee = value;
                this.Deliveries.ReapplyFilter();
            }
        }

        public string FilterName
        {
            get => m_strFilterName;
            set
            {
                // Only a changed search string reapplies the filter.
                if (this.SetValue(ref m_strFilterName, value))
                    this.Deliveries.ReapplyFilter();
            }
        }

        /// <summary>
        /// The getter always returns null. After a row is chosen and EditDelivery runs, the change
        /// notification makes a bound selection read back as empty, so the same row can be chosen
        /// again.
        /// </summary>
        public Database.Models.Delivery SelectedDelivery
        {
            get => null;
            set
            {
                if (value != null)
                {
                    this.EditDelivery.Execute(value);
                    this.NotifyPropertyChanged();
                }
            }
        }

        public Command<string> FilterNamesCommand { get; }
        public Command NewDelivery { get; }
        public Command<Database.Models.Delivery> EditDelivery { get; }
        public Command<Database.Models.Delivery> DeleteDelivery { get; }

        //  Constructors

        public DeliveryListViewModel() : base()
        {
            this.DeliveryTypes = new ObservableCollection<LocationType>(LocationType.Load(true));
            this.Employees = new ObservableCollection<Employee>(this.LoadEmployees());

            this.FilterNamesCommand = new Command<string>(this.DoFilterNames);
            this.NewDelivery = new Command(this.DoNewDelivery);
            this.EditDelivery = new Command<Database.Models.Delivery>(this.DoEditDelivery);
            this.DeleteDelivery = new Command<Database.Models.Delivery>(this.DoDeleteDelivery);

            // All three conditions must pass. Name matching uses string.Contains, which is
            // case-sensitive, so "Port" does not match "port"; a null or empty filter matches
            // every name. Type passes when unset, when its ID is 9999, or when it equals
            // DestLocationTypeID. Employee passes when unset, when its ID is -1, or when it equals
            // EmployeeID.
            this.Deliveries.Filter = (Database.Models.Delivery d) =>
            {
                if (string.IsNullOrEmpty(this.m_strFilterName) || d.Name.Contains(this.m_strFilterName))
                {
                    if (this.m_ltFilterDeliveryType == null || this.m_ltFilterDeliveryType.ID == (LocationTypeEnum)9999 || d.DestLocationTypeID == this.m_ltFilterDeliveryType.ID)
                    {
                        return this.m_eFilterEmployee == null || this.m_eFilterEmployee.ID == -1 || object.Equals(d.EmployeeID, this.m_eFilterEmployee?.ID);
                    }
                }

                return false;
            };

            // Set after Filter is assigned, so the first ReapplyFilter calls already use the
            // predicate, starting with the All entries selected.
            this.FilterDeliveryType = LocationType.All;
            this.FilterEmployee = Employee.All;
        }

        //  Public methods

        protected override void Init(object initData)
        {
            base.Init(initData);
        }

        //  Private methods

        private void DoFilterNames(string strSearchString)
            => this.FilterName = strSearchString;

        private async void DoNewDelivery()
            => await this.PushPage<DeliveryCreateEditHeaderView>(null);

        private async void DoEditDelivery(Database.Models.Delivery dDelivery)
            => await this.PushPage<DeliveryActionView>(dDelivery);

        private async void DoDeleteDelivery(Database.Models.Delivery dDelivery)
        {
            try
            {
                // The delivery is flagged and saved rather than removed from the collection, then
                // a sync is triggered.
                if (await this.DisplayAlert("Delete Delivery", "Are you sure you want to delete this delivery?", "Yes, delete it", "No, keep it"))
                {
                    dDelivery.Deleted = true;
                    dDelivery.Save();
                    SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
                }
            }
            catch (Exception exp)
                { await this.DisplayAlert("Error", "There was an error deleting the delivery.\n\n" + exp.Message, "Ok"); }
        }

        /// <summary>
        /// Employee.All always comes first, followed by the database employees sorted by Name.
        /// </summary>
        private List<Employee> LoadEmployees()
        {
            List<Employee> lstEmp = new List<Employee>();
            lstEmp.Add(Database.Models.Employee.All);

            foreach (Employee e in Database.Database.Employees.Cast<Employee>().OrderBy(e => e.Name))
                lstEmp.Add(e);

            return lstEmp;
        }


        /// <summary>
        /// An ID and name pair shown in the type picker; the filter compares only its ID.
        /// </summary>
        public class LocationType
        {
            public static LocationType All { get; } = new LocationTypeAll();

            private LocationTypeEnum m_lteID;
            private string m_strName;

            //  Public properties

            public LocationTypeEnum ID
                => this.m_lteID;

            public string Name
                => this.m_strName;

            //  Constructors

            public LocationType()
            {
            }

            public LocationType(LocationTypeEnum lteID, string strName)
            {
                this.m_lteID = lteID;
                this.m_strName = strName;
            }

            //  Public methods

            public static List<LocationType> Load(bool blnIncludeAll)
            {
                List<LocationType> lstRet = new List<LocationType>();

                if (blnIncludeAll)
                    lstRet.Add(LocationType.All);

                lstRet.Add(new LocationType(LocationTypeEnum.Storage, "Storage"));
                lstRet.Add(new LocationType(LocationTypeEnum.Workshop, "Workshop"));
                lstRet.Add(new LocationType(LocationTypeEnum.Subcontractor, "Subcontractor"));
                lstRet.Add(new LocationType(LocationTypeEnum.ErectionSite, "Erection Site"));
                lstRet.Add(new LocationType(LocationTypeEnum.ContractOffSite, "Contract Off Site"));
                lstRet.Add(new LocationType(LocationTypeEnum.Port, "Port"));

                return lstRet;
            }
        }  //LocationType class


        //  Sub-classes

        public class LocationTypeAll : LocationType
        {
            /// <summary>
            /// ID 9999 is the value the filter treats as matching every type.
            /// </summary>
            public LocationTypeAll() : base((LocationTypeEnum)9999, "[All]")
            {
            }
        }
    }
}
