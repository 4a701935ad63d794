using SQLite;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace lansavik.WorkshopAssistant.Database.Models
{
    /// <summary>
    /// Represents a single cutting plan.
    /// </summary>
    public class CuttingPlan : Row
    {
        #region "  Fields & Properties "

        #region "   ID (Primary Key)    "

        int m_intID;
        /// <summary>
        /// Gets the unique identifier for the cutting plan.
        /// </summary>
        [PrimaryKey, NotNull]
        public int ID
        {
            get { return m_intID; }
            // The key setter passes false, unlike every other property setter.
            set { SetValue(ref m_intID, value, nameof(ID), false); }
        }
        #endregion

        #region "   Contract ID         "

        int m_intContractID;
        /// <summary>
        /// Gets the unique identifier for the contract which the plan is tied.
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
        /// Gets the name of the cutting plan.
        /// </summary>
        [NotNull]
        public string Name
        {
            get { return m_strName; }
            set { SetValue(ref m_strName, value, nameof(Name)); }
        }
        #endregion

        #region "   Constructors        "

        /// <summary>
        /// Initializes a new instance of the <see cref="CuttingPlan"/> class.
        /// </summary>
        public CuttingPlan()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CuttingPlan"/> class with specific values.
        /// </summary>
        /// <param name="intID"></param>
        /// <param name="intContractID"></param>
        /// <param name="strName"></param>
        public CuttingPlan(
            int intID,
            int intContractID,
            string strName
        ) {
            m_intID = intID;
            m_intContractID = intContractID;
            m_strName = strName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CuttingPlan"/> class with specific values passed over in an object.
        /// </summary>
        /// <param name="cpCuttingPlan"></param>
        public CuttingPlan(
            SyveTro.Models.CuttingPlan cpCuttingPlan
        ) {
            m_intID = cpCuttingPlan.ID;
            m_intContractID = cpCuttingPlan.ContractID;
            m_strName = cpCuttingPlan.Name;
        }
        #endregion
        #endregion

        #region "  Static Methods "

        /// <summary>
        /// Sets the cutting plans from the web service to an ObservableCollection.
        /// </summary>
        /// <param name="lstSource"></param>
        public static ObservableCollection<CuttingPlan> LoadFromWebService(List<SyveTro.Models.CuttingPlan> lstSource)
        {
            // Returns an empty collection for an empty list. A null list throws when the foreach
            // starts.
            ObservableCollection<CuttingPlan> oCollection = new ObservableCollection<CuttingPlan>();

            foreach (SyveTro.Models.CuttingPlan cuttingPlan in lstSource)
                oCollection.Add(new CuttingPlan(cuttingPlan));

            return oCollection;
        }

        /// <summary>
        /// Same conversion as above but returns a plain list, for callers that do not need change
        /// notifications.
        /// </summary>
        public static List<CuttingPlan> LoadListFromWebService(List<SyveTro.Models.CuttingPlan> lstSource)
        {
            List<CuttingPlan> oCollection = new List<CuttingPlan>();

            foreach (SyveTro.Models.CuttingPlan cuttingPlan in lstSource)
                oCollection.Add(new CuttingPlan(cuttingPlan));

            return oCollection;
        }
        #endregion
    }

    /// <summary>
    /// Represents a cutting plan: All
    /// </summary>
    public class CuttingPlanAll : CuttingPlan {
        /// <summary>
        /// The -1 values lie outside the positive IDs normally used for service records, so the
        /// entry can sit in a picker without matching a real plan. Unlike bundles and contracts, no
        /// shared static instance is kept here, so each use creates a new object and comparison
        /// must be by type or ID.
        /// </summary>
        public CuttingPlanAll() : base(-1, -1, "[All]") { }
    }

    /// <summary>
    /// Represents a cutting plan: None
    /// </summary>
    public class CuttingPlanNone : CuttingPlan {
        /// <summary>
        /// Shares the -1 ID with the All entry, so the two can only be distinguished by type or
        /// name.
        /// </summary>
        public CuttingPlanNone() : base(-1, -1, "[None]") { }
    }
}
