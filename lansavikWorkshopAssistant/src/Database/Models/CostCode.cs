using SQLite;
using System.Collections.Generic;

namespace lansavik.WorkshopAssistant.Database.Models
{
    /// <summary>
    /// Represents a single cost code.
    /// </summary>
    public class CostCode : Row
    {
        #region "  Fields & Properties "

        #region "   ID (Primary Key)    "

        int m_intID;
        /// <summary>
        /// Gets the unique identifier for the cost code.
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
        /// Gets the name of the cost code.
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
        /// Gets a brief description of the cost code.
        /// </summary>
        [NotNull]
        public string Description
        {
            get { return m_strDescription; }
            set { SetValue(ref m_strDescription, value, nameof(Description)); }
        }
        #endregion

        #region "   Constructors        "

        /// <summary>
        /// Initializes a new instance of the <see cref="CostCode"/> class.
        /// </summary>
        public CostCode() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CostCode"/> class with specific values.
        /// </summary>
        /// <param name="intID"></param>
        /// <param name="strName"></param>
        /// <param name="strDescription"></param>
        public CostCode(
            int intID,
            string strName,
            string strDescription
        ) {
            m_intID = intID;
            m_strName = strName;
            m_strDescription = strDescription;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CostCode"/> class with specific values passed over in an object.
        /// </summary>
        /// <param name="ccCostCode"></param>
        public CostCode(
            SyveTro.Models.CostCode ccCostCode
        ) {
            m_intID = ccCostCode.ID;
            m_strName = ccCostCode.Name;
            m_strDescription = ccCostCode.Description;
        }
        #endregion
        #endregion

        /// <summary>
        /// Mirrors the cost code table to the web service list, following the same add, update and
        /// remove order as the other models. An empty list clears the table, and a duplicate ID in
        /// either set throws before any save.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.CostCode> lstSource)
        {
            Dictionary<int, CostCode> aDict = new Dictionary<int, CostCode>();
            Dictionary<int, SyveTro.Models.CostCode> aSource = new Dictionary<int, SyveTro.Models.CostCode>();
            List<CostCode> lstRemove = new List<CostCode>();
            CostCode cCostCode;

            foreach (CostCode lDB in Database.CostCodes)
                aDict.Add(lDB.ID, lDB);

            foreach (SyveTro.Models.CostCode lDB in lstSource)
                aSource.Add(lDB.ID, lDB);

            foreach (SyveTro.Models.CostCode aDB in lstSource)
            {
                if (aDict.ContainsKey(aDB.ID))
                {
                    // Rows that already exist keep their key; only the name and description are
                    // rewritten.
                    cCostCode = aDict[aDB.ID];
                    cCostCode.Name = aDB.Name;
                    cCostCode.Description = aDB.Description;
                }
                else
                {
                    cCostCode = new CostCode(aDB);
                    Database.CostCodes.Add(cCostCode);

                    // Means a later duplicate entry in the incoming list is handled as an update,
                    // not as a second insert.
                    aDict.Add(cCostCode.ID, cCostCode);
                }
            }

            // Must come after the inserts: the check depends on aSource, which already holds every
            // new ID, so newly added rows are kept.
            foreach (CostCode aDB in Database.CostCodes)
            {
                if (!aSource.ContainsKey(aDB.ID))
                    lstRemove.Add(aDB);
            }

            // Removal is deferred until iteration of the table has finished.
            Database.CostCodes.RemoveAll(lstRemove);
            Database.CostCodes.Save();
        }
    }
}
