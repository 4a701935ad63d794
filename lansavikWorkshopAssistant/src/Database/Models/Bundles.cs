using System;
using SQLite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database.Models
{
    /// <summary>
    /// Represents a single bundle.
    /// </summary>
    public class Bundle : Row
    {
        #region "  Fields & Properties "

        #region "   ID (Primary Key)    "

        int m_intID;
        /// <summary>
        /// Gets the unique identifier for the bundle.
        /// </summary>
        [PrimaryKey, NotNull]
        public int ID
        {
            get { return m_intID; }
            set { SetValue(ref m_intID, value, nameof(ID), false); }
        }
        #endregion

        #region "   Contract ID         "

        int m_intContractID;
        /// <summary>
        /// Gets or sets the contract ID where the bundle is tied.
        /// </summary>
        [NotNull]
        public int ContractID
        {
            get { return m_intContractID; }
            set { SetValue(ref m_intContractID, value, nameof(ContractID)); }
        }
        #endregion

        #region "   Name                "

        string m_strName;
        /// <summary>
        /// Gets the name of the bundle.
        /// </summary>
        [NotNull]
        public string Name
        {
            get { return m_strName; }
            set { SetValue(ref m_strName, value, nameof(Name)); }
        }
        #endregion

        #region "   Description         "

        string m_strDescription;
        /// <summary>
        /// Gets a brief description of the bundle.
        /// </summary>
        public string Description
        {
            get { return m_strDescription; }
            set { SetValue(ref m_strDescription, value, nameof(Description)); }
        }
        #endregion

        #region "   Constructors        "

        /// <summary>
        /// Initializes a new instance of the <see cref="Bundle"/> class.
        /// </summary>
        public Bundle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bundle"/> class with specific values.
        /// </summary>
        /// <param name="intID"></param>
        /// <param name="intContractID"></param>
        /// <param name="strName"></param>
        /// <param name="strDescription"></param>
        public Bundle(
            int intID,
            int intContractID,
            string strName,
            string strDescription
        ) {
            m_intID = intID;
            m_intContractID = intContractID;
            m_strName = strName;
            m_strDescription = strDescription;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bundle"/> class with specific values passed over in an object.
        /// </summary>
        /// <param name="bBundle">A bundle object to parse</param>
        public Bundle(
            SyveTro.Models.Bundle bBundle
        ) {
            m_intID = bBundle.ID;
            m_intContractID = bBundle.ContractID;
            m_strName = bBundle.Name;
            m_strDescription = bBundle.Description;
        }
        #endregion
        #endregion

        /// <summary>
        /// Sets all bundles from from the web service to an ObservableCollection.
        /// </summary>
        /// <param name="lstSource"></param>
        public static ObservableCollection<Bundle> LoadFromWebService(List<SyveTro.Models.Bundle> lstSource)
        {
            ObservableCollection<Bundle> oCollection = new ObservableCollection<Bundle>();

            foreach (SyveTro.Models.Bundle bundle in lstSource)
                oCollection.Add(new Bundle(bundle));

            return oCollection;
        }

        public static List<Bundle> LoadListFromWebService(List<SyveTro.Models.Bundle> lstSource)
        {
            List<Bundle> oCollection = new List<Bundle>();

            foreach (SyveTro.Models.Bundle bundle in lstSource)
                oCollection.Add(new Bundle(bundle));

            return oCollection;
        }

        /// <summary>
        /// Same add, update and remove pass as the other models, keyed by bundle ID. An empty list
        /// removes every stored bundle, and a duplicate ID in either the table or the list throws
        /// before anything is saved.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.Bundle> lstSource)
        {
            Dictionary<int, Bundle> aDict = new Dictionary<int, Bundle>();
            Dictionary<int, SyveTro.Models.Bundle> aSource = new Dictionary<int, SyveTro.Models.Bundle>();
            List<Bundle> lstRemove = new List<Bundle>();
            Bundle bBundle;

            foreach (Bundle lDB in Database.Bundles)
                aDict.Add(lDB.ID, lDB);

            foreach (SyveTro.Models.Bundle lDB in lstSource)
                aSource.Add(lDB.ID, lDB);

            foreach (SyveTro.Models.Bundle aDB in lstSource)
            {
                if (aDict.ContainsKey(aDB.ID))
                {
                    bBundle = aDict[aDB.ID];
                    // Contract, name and description are refreshed.
                    bBundle.ContractID = aDB.ContractID;
                    bBundle.Name = aDB.Name;
                    bBundle.Description = aDB.Description;
                }
                else
                {
                    bBundle = new Bundle(aDB);
                    Database.Bundles.Add(bBundle);

                    // Keeps a repeated ID later in the list from being inserted twice.
                    aDict.Add(bBundle.ID, bBundle);
                }
            }

            // Checked after inserts, so every row just added has its ID in the source and stays.
            foreach (Bundle aDB in Database.Bundles)
            {
                if (!aSource.ContainsKey(aDB.ID))
                    lstRemove.Add(aDB);
            }

            // Collected first and removed afterwards, since the table cannot change while it is
            // being iterated.
            Database.Bundles.RemoveAll(lstRemove);
            Database.Bundles.Save();
        }

        /// <summary>
        /// Gets the bundle with the specific ID passed over the method.
        /// </summary>
        /// <param name="intBundleID">The unique ID to search.</param>
        /// <returns></returns>
        public static Bundle GetByID(int intBundleID)
            => Database.Bundles.Cast<Bundle>().Where(bBundle => bBundle.ID == intBundleID).FirstOrDefault();

        /// <summary>
        /// Gets the Bundle with a specific ID passed over the method.
        /// </summary>
        /// <param name="intBundleID">The unique identifier to search.</param>
        /// <param name="eSource">The IEnumerable to search.</param>
        /// <returns></returns>
        public static Bundle GetFromList(int intBundleID, IEnumerable<Bundle> eSource)
            => eSource.Cast<Bundle>().Where(bBundle => bBundle.ID == intBundleID).FirstOrDefault();

        /// <summary>
        /// One shared instance, so reference comparison against Bundle.All works anywhere it is
        /// used.
        /// </summary>
        public static BundleAll All { get; } = new BundleAll();

        public static BundleNone None { get; } = new BundleNone();
    }

    /// <summary>
    /// Represents a bundle: All
    /// </summary>
    public class BundleAll : Bundle {
        public BundleAll() : base(-1, -1, "[All]", String.Empty) { }
    }

    /// <summary>
    /// Represents a bundle: None
    /// </summary>
    public class BundleNone : Bundle
    {
        /// <summary>
        /// Shares the -1 ID with the All entry, so the two can only be told apart by type or name,
        /// not by ID.
        /// </summary>
        public BundleNone() : base(-1, -1, "[None]", String.Empty) { }
    }
}
