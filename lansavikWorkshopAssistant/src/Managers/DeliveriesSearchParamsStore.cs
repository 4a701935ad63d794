/*
 * Keeps the delivery search selections (six nullable IDs) in a JSON file under the local
 * application data folder, so they outlast a restart. The static properties read and write one
 * lazily loaded DataStore held in a static field, and changes stay in memory until Save writes the
 * whole object back. Loading and saving both swallow every exception, so a missing, unreadable or
 * malformed file yields all-null selections, and a failed write is lost without notice.
 */
using Newtonsoft.Json;
using System.IO;

namespace lansavik.WorkshopAssistant.Managers
{
    public static class DeliveriesSearchParamsStore
    {
        /// <summary>
        /// File name only; both Save and Load join it to the LocalApplicationData folder, so the
        /// two must keep building the same path.
        /// </summary>
        private const string STORAGE_FILE = "DeliverySearchSelections.json";
        /// <summary>
        /// Null until the first access through Store; after that the same instance serves every
        /// property for the life of the process.
        /// </summary>
        private static DataStore ms_dsStore;
        private static DataStore Store
        {
            get
            {
                // Loads from disk on first use only; later reads and writes go to the cached
                // object, so changes made to the file after that are not seen.
                if (ms_dsStore == null)
                {
                    ms_dsStore = DataStore.Load();
                }
                return ms_dsStore;
            }
        }

        /// <summary>
        /// Each of these six properties forwards straight to the cached store; setting one does not
        /// touch the file until Save is called.
        /// </summary>
        public static int? ContractID
        {
            get
            {
                return Store.ContractID;
            }
            set
            {
                Store.ContractID = value;
            }
        }

        public static int? PhaseID
        {
            get
            {
                return Store.PhaseID;
            }
            set
            {
                Store.PhaseID = value;
            }
        }

        public static int? LotID
        {
            get
            {
                return Store.LotID;
            }
            set
            {
                Store.LotID = value;
            }
        }

        public static int? BundleID
        {
            get
            {
                return Store.BundleID;
            }
            set
            {
                Store.BundleID = value;
            }
        }

        public static int? ProcessID
        {
            get
            {
                return Store.ProcessID;
            }
            set
            {
                Store.ProcessID = value;
            }
        }

        public static int? ItemLocationID
        {
            get
            {
                return Store.ItemLocationID;
            }
            set
            {
                Store.ItemLocationID = value;
            }
        }

        /// <summary>
        /// Writes all six values at once, nulls included; call it after setting the properties that
        /// should be kept.
        /// </summary>
        public static void Save()
        {
            Store.Save();
        }

        /// <summary>
        /// Plain holder serialised by Json.NET, which maps its public properties by name, so
        /// renaming one leaves a previously saved value unread.
        /// </summary>
        private class DataStore
        {
            public int? ContractID { get; set; }
            public int? PhaseID { get; set; }
            public int? LotID { get; set; }
            public int? BundleID { get; set; }
            public int? ProcessID { get; set; }
            public int? ItemLocationID { get; set; }

            public void Save()
            {
                try
                {
                    // Produces an object such as {"ContractID":12,"PhaseID":null,...}; null IDs
                    // are written out as JSON null.
                    string strJson = JsonConvert.SerializeObject(this);

                    // FileMode.Create truncates an existing file, and FileShare.None keeps other
                    // openers out while it is written.
                    using (FileStream fsStream = new FileStream(
                        Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), STORAGE_FILE),
                        FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (StreamWriter swWriter = new StreamWriter(fsStream))
                        {
                            swWriter.Write(strJson);
                        }
                    }
                }
                catch
                {
                }
            }

            public static DataStore Load()
            {
                string strStoreFile = Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                    STORAGE_FILE);

                // Any failure here, from file access or from JSON that does not fit DataStore,
                // lands in the catch and gives an empty store instead of an error.
                try
                {
                    if (File.Exists(strStoreFile))
                    {
                        string strJson;
                        using (FileStream fsStream = new FileStream(
                            strStoreFile,
                            FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            using (StreamReader sr = new StreamReader(fsStream))
                            {
                                strJson = sr.ReadToEnd();
                            }
                        }

                        // An empty file or the JSON literal null deserialises to null, so an
                        // empty data store is returned instead.
                        return JsonConvert.DeserializeObject<DataStore>(strJson) ?? new DataStore();
                    }
                    else
                    {
                        return new DataStore(); // Return an empty data store.
                    }
                }
                catch
                {
                    return new DataStore(); // Return an empty data store.
                }
            }
        }
    }
}
