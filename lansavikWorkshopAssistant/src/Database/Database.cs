/*
 * Opens one SQLite file, database.db3 in the local application data folder, and exposes each
 * stored model type as a static Table<T> collection. The static constructor runs once before first
 * use. It first creates or checks every SQL table, then builds each collection and fills it
 * through Load<T>, and last lets every row run OnLoaded. Table<T> writes back through Save<T>,
 * Delete<T> and DeleteAll<T>, which all share the one lazily opened connection.
 */
using lansavik.WorkshopAssistant.Database.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database
{
    public static class Database
    {
        /// <summary>
        /// Lock taken by Table&lt;T&gt;.Save; Load, Save, Delete and DeleteAll here do not take it
        /// themselves.
        /// </summary>
        public static readonly object SyncRoot;
        private static SQLiteConnection ms_slcConnection;
        public static readonly Table<Contract> Contracts;
        public static readonly Table<Process> Processes;
        public static readonly Table<Employee> Employees;
        public static readonly Table<EmployeeHourlyRate> EmployeeHourlyRates;
        public static readonly Table<CostCode> CostCodes;
        public static readonly Table<Bundle> Bundles;
        public static readonly Table<Lot> Lots;
        public static readonly Table<Phase> Phases;
        public static readonly Table<ShippingAgent> ShippingAgents;
        public static readonly Table<Facility> Facilities;
        public static readonly Table<ItemLocation> ItemLocations;
        public static readonly Table<Trailer> Trailers;
        public static readonly Table<ProductionPhotosHeading> ProductionPhotosHeadings;
        public static readonly Table<Address> Addresses;
        public static readonly Table<Delivery> Deliveries;
        public static readonly Table<DeliveryItem> DeliveryItems;
        public static readonly Table<DeliveryPhoto> DeliveryPhotos;
        public static readonly Table<Loading> Loadings;
        public static readonly Table<LoadingItem> LoadingItems;
        /// <summary>
        /// Opens the connection on first access and reuses it afterwards; the first access happens
        /// inside the static constructor, which the runtime runs once.
        /// </summary>
        private static SQLiteConnection Connection
        {
            get
            {
                if (ms_slcConnection == null)
                {
                    string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "database.db3");
                    // The true argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime
                    // columns hold tick counts.
                    ms_slcConnection = new SQLiteConnection(dbPath, true);
                }
                return ms_slcConnection;
            }
        }

        /// <summary>
        /// Runs in three passes so that every collection already holds its rows before any OnLoaded
        /// runs, letting an override look up rows of another table.
        /// </summary>
        static Database()
        {
            SyncRoot = new object();
            InitTable<Contract>();
            InitTable<Process>();
            InitTable<Employee>();
            InitTable<EmployeeHourlyRate>();
            InitTable<CostCode>();
            InitTable<Bundle>();
            InitTable<Lot>();
            InitTable<Phase>();
            InitTable<ShippingAgent>();
            InitTable<Facility>();
            InitTable<ItemLocation>();
            InitTable<Trailer>();
            InitTable<ProductionPhotosHeading>();
            InitTable<Address>();
            // The non-short-circuit | runs all three InitTable calls even after one fails; if any
            // of them had to be rebuilt, the other two are emptied too, so the three tables are
            // kept either as they were or all empty.
            if (!InitTable<Delivery>() | !InitTable<DeliveryItem>() | !InitTable<DeliveryPhoto>())
            {
                DeleteAll<Delivery>();
                DeleteAll<DeliveryItem>();
                DeleteAll<DeliveryPhoto>();
            }
            // Same grouping for loadings and their items.
            if (!InitTable<Loading>() | !InitTable<LoadingItem>())
            {
                DeleteAll<Loading>();
                DeleteAll<LoadingItem>();
            }
            Contracts = new Table<Contract>();
            Processes = new Table<Process>();
            Employees = new Table<Employee>();
            EmployeeHourlyRates = new Table<EmployeeHourlyRate>();
            CostCodes = new Table<CostCode>();
            Bundles = new Table<Bundle>();
            Lots = new Table<Lot>();
            Phases = new Table<Phase>();
            ShippingAgents = new Table<ShippingAgent>();
            Facilities = new Table<Facility>();
            ItemLocations = new Table<ItemLocation>();
            Trailers = new Table<Trailer>();
            ProductionPhotosHeadings = new Table<ProductionPhotosHeading>();
            Addresses = new Table<Address>();
            Deliveries = new Table<Delivery>();
            DeliveryItems = new Table<DeliveryItem>();
            DeliveryPhotos = new Table<DeliveryPhoto>();
            Loadings = new Table<Loading>();
            LoadingItems = new Table<LoadingItem>();

            // Add goes through Table<T>.InsertItem, which subscribes to each row's change events.
            Contracts.LoadRecords();
            Processes.LoadRecords();
            Employees.LoadRecords();
            EmployeeHourlyRates.LoadRecords();
            CostCodes.LoadRecords();
            Bundles.LoadRecords();
            Lots.LoadRecords();
            Phases.LoadRecords();
            ShippingAgents.LoadRecords();
            Facilities.LoadRecords();
            ItemLocations.LoadRecords();
            Trailers.LoadRecords();
            ProductionPhotosHeadings.LoadRecords();
            Addresses.LoadRecords();
            Deliveries.LoadRecords();
            DeliveryItems.LoadRecords();
            DeliveryPhotos.LoadRecords();
            Loadings.LoadRecords();
            LoadingItems.LoadRecords();

            // OnLoaded is followed by AcceptChanges, so values set while loading or in OnLoaded do
            // not count as unsaved edits.
            Contracts.InformLoadComplete();
            Processes.InformLoadComplete();
            Employees.InformLoadComplete();
            EmployeeHourlyRates.InformLoadComplete();
            CostCodes.InformLoadComplete();
            Bundles.InformLoadComplete();
            Lots.InformLoadComplete();
            Phases.InformLoadComplete();
            ShippingAgents.InformLoadComplete();
            Facilities.InformLoadComplete();
            ItemLocations.InformLoadComplete();
            Trailers.InformLoadComplete();
            ProductionPhotosHeadings.InformLoadComplete();
            Addresses.InformLoadComplete();
            Deliveries.InformLoadComplete();
            DeliveryItems.InformLoadComplete();
            DeliveryPhotos.InformLoadComplete();
            Loadings.InformLoadComplete();
            LoadingItems.InformLoadComplete();
        }

        /// <summary>
        /// sqlite-net's CreateTable makes a missing table and adds missing columns;
        /// CompareTableSchema then rejects leftover NOT NULL columns. On a mismatch or any
        /// exception the table is dropped and recreated empty, losing its rows, and false is
        /// returned.
        /// </summary>
        public static bool InitTable<T>() where T : Row, new()
        {
            bool blSuccess;

            try
            {
                Connection.CreateTable<T>();
                blSuccess = SQLiteModelHelpers.CompareTableSchema<T>(Connection);
            }
            catch
            {
                blSuccess = false;
            }
            if (!blSuccess)
            {
                Connection.DropTable<T>();
                Connection.CreateTable<T>();
            }
            return blSuccess;
        }
        /// <summary>
        /// IsNew starts true and setters used while reading may set IsDirty, so each loaded row is
        /// marked as stored and unchanged.
        /// </summary>
        public static List<T> Load<T>() where T : Row, new()
        {
            List<T> records = Connection.Table<T>().ToList();
            foreach (T record in records)
            {
                record.AcceptChanges();
            }
            return records;
        }
        /// <summary>
        /// Inserts, or replaces the row with the same primary key, then clears IsNew and IsDirty so
        /// later saves skip it until it changes.
        /// </summary>
        public static void Save<T>(T tItem) where T : Row, new()
        {
            Connection.InsertOrReplace(tItem, typeof(T));
            tItem.AcceptChanges();
        }
        /// <summary>
        /// Deletes by primary key only; Table&lt;T&gt;.SaveInternal removes child rows first
        /// through DeleteChildren.
        /// </summary>
        public static void Delete<T>(T tItem) where T : Row, new()
        {
            Connection.Delete(tItem);
        }
        /// <summary>
        /// Empties the SQL table without touching any Table&lt;T&gt; collection in memory.
        /// </summary>
        public static void DeleteAll<T>() where T : Row, new()
        {
            Connection.DeleteAll<T>();
        }
    }
}
