using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database.Models
{
    /// <summary>
    /// Represents a single contract.
    /// </summary>
    public class Contract : Row
    {
        #region "  Fields & Properties "

        #region "   ID (Primary Key)    "

        int m_intID;
        /// <summary>
        /// Gets the unique identifier for the contract.
        /// </summary>
        [PrimaryKey, NotNull]
        public int ID
        {
            get { return m_intID; }
            set { SetValue(ref m_intID, value, nameof(ID), false); }
        }
        #endregion

        #region "   Name                "

        string m_strName;
        /// <summary>
        /// Gets the name of the contract.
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
        /// Gets a brief description of the contract.
        /// </summary>
        [NotNull]
        public string Description
        {
            get { return m_strDescription; }
            set { SetValue(ref m_strDescription, value, nameof(Description)); }
        }
        #endregion

        #region "   Facility ID         "

        int m_intFacilityID;
        /// <summary>
        /// Gets the unique identifier for the facility which tied to the contract.
        /// </summary>
        [NotNull]
        public int FacilityID
        {
            get { return m_intFacilityID; }
            set { SetValue(ref m_intFacilityID, value, nameof(FacilityID)); }
        }
        #endregion

        #region "   Document Count      "

        int m_intDocumentCount;
        /// <summary>
        /// Gets the number of documents contained under the contract.
        /// </summary>
        [NotNull]
        public int DocumentCount
        {
            get { return m_intDocumentCount; }
            set { SetValue(ref m_intDocumentCount, value, nameof(DocumentCount)); }
        }
        #endregion

        #region "   Constructors        "

        /// <summary>
        /// Initializes a new instance of the <see cref="Contract"/> class.
        /// </summary>
        public Contract() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Contract"/> class with specific values.
        /// </summary>
        /// <param name="intID"></param>
        /// <param name="strName"></param>
        /// <param name="strDescription"></param>
        /// <param name="intFacilityID"></param>
        /// <param name="intDocumentCount"></param>
        public Contract(
            int intID,
            string strName,
            string strDescription,
            int intFacilityID,
            int intDocumentCount
        ) {
            m_intID = intID;
            m_strName = strName;
            m_strDescription = strDescription;
            m_intFacilityID = intFacilityID;
            m_intDocumentCount = intDocumentCount;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Contract"/> class with specific values passed over in an object.
        /// </summary>
        /// <param name="cContract"></param>
        public Contract(
            SyveTro.Models.Contract cContract
        ) {
            m_intID = cContract.ID;
            m_strName = cContract.Name;
            m_strDescription = cContract.Description;
            m_intFacilityID = cContract.FacilityID;
            m_intDocumentCount = cContract.DocumentCount;
        }
        #endregion
        #endregion

        /// <summary>
        /// Mirrors the contract table to the web service list: matching IDs are updated, new IDs
        /// are inserted, and IDs missing from the list are deleted. Nothing is written until the
        /// final save.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.Contract> lstSource)
        {
            Dictionary<int, Contract> aDict = new Dictionary<int, Contract>();
            Dictionary<int, SyveTro.Models.Contract> aSource = new Dictionary<int, SyveTro.Models.Contract>();
            List<Contract> lstRemove = new List<Contract>();
            Contract cContract;

            foreach (Contract lDB in Database.Contracts)
                aDict.Add(lDB.ID, lDB);

            foreach (SyveTro.Models.Contract lDB in lstSource)
                aSource.Add(lDB.ID, lDB);

            foreach (SyveTro.Models.Contract aDB in lstSource)
            {
                if (aDict.ContainsKey(aDB.ID))
                {
                    // Every field except the ID is copied, so a stored contract ends up matching
                    // the service exactly.
                    cContract = aDict[aDB.ID];
                    cContract.Name = aDB.Name;
                    cContract.Description = aDB.Description;
                    cContract.FacilityID = aDB.FacilityID;
                    cContract.DocumentCount = aDB.DocumentCount;
                }
                else
                {
                    cContract = new Contract(aDB);
                    Database.Contracts.Add(cContract);

                    // Stops a second entry with the same ID in this list from causing a duplicate
                    // insert.
                    aDict.Add(cContract.ID, cContract);
                }
            }

            // Runs after the inserts, so fresh rows are in the source set and are never removed.
            foreach (Contract aDB in Database.Contracts)
            {
                if (!aSource.ContainsKey(aDB.ID))
                    lstRemove.Add(aDB);
            }

            // Removal waits until iteration has finished, because changing the table while it is
            // enumerated would break the loop.
            Database.Contracts.RemoveAll(lstRemove);
            Database.Contracts.Save();
        }

        /// <summary>
        /// Gets the Contract with the specific ID passed over the method.
        /// </summary>
        /// <param name="intContractID">The unique ID to search.</param>
        /// <returns></returns>
        public static Contract GetByID(int intContractID)
            => Database.Contracts.Cast<Contract>().Where(cContract => cContract.ID == intContractID).FirstOrDefault();

        /// <summary>
        /// Gets the Contract with a specific ID passed over the method.
        /// </summary>
        /// <param name="intContractID">The unique identifier to search.</param>
        /// <param name="eSource">The IEnumerable to search.</param>
        /// <returns></returns>
        public static Contract GetFromList(int intContractID, IEnumerable<Contract> eSource)
            => eSource.Cast<Contract>().Where(cContract => cContract.ID == intContractID).FirstOrDefault();

        /// <summary>
        /// A single shared instance, so callers can compare against Contract.All by reference.
        /// </summary>
        public static ContractAll All { get; } = new ContractAll();

        public static ContractNone None { get; } = new ContractNone();
    }

    /// <summary>
    /// Represents a contract: All
    /// </summary>
    public class ContractAll : Contract {
        /// <summary>
        /// The -1 IDs keep this entry from matching any real contract, and the zero document count
        /// keeps totals unaffected if the entry is counted.
        /// </summary>
        public ContractAll() : base(-1, "[All]", string.Empty, -1, 0) { }
    }

    /// <summary>
    /// Represents a contract: None
    /// </summary>
    public class ContractNone : Contract
    {
        /// <summary>
        /// Uses the same -1 ID as the All entry, so it must be told apart by type or name.
        /// </summary>
        public ContractNone() : base(-1, "[None]", string.Empty, -1, 0) { }
    }
}
