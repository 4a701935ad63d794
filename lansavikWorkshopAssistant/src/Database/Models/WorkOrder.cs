/*
 * Wraps the web service's work orders as local rows and converts whole lists of them for binding
 * or plain use. The two loaders differ only in the collection type they return, and each builds a
 * fresh WorkOrder per source item. WorkOrderAll and WorkOrderNone are placeholders with ID and
 * ContractID -1 and an empty description. Unlike the other row types, this file has no sync method
 * or shared placeholder instances.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SQLite;

using SyveTro.Models;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class WorkOrder : Row
    {
        private int m_intID;
        private int m_intContractID;
        private string m_strName;
        private string m_strDescription;

        [NotNull, PrimaryKey] // NOT NULL PRIMARY KEY
        public int ID
        {
            get { return m_intID; }
            set { SetValue<int>(ref m_intID, value, nameof(ID)); }
        }

        [NotNull] // NOT NULL
        public int ContractID
        {
            get { return m_intContractID; }
            set { SetValue<int>(ref m_intContractID, value, nameof(ContractID), true); }
        }

        [NotNull] // NOT NULL
        public string Name
        {
            get { return m_strName; }
            set { SetValue<string>(ref m_strName, value, nameof(Name), true); }
        }

        /// <summary>
        /// Unlike Name, Description has no NotNull attribute, so the column may hold null.
        /// </summary>
        public string Description
        {
            get { return m_strDescription; }
            set { SetValue<string>(ref m_strDescription, value, nameof(Description), true); }
        }

        public WorkOrder() : base()
        {
        }

        /// <summary>
        /// Fields are set directly, so SetValue does not run during construction.
        /// </summary>
        public WorkOrder(int intID, int intContractID, string strName, string strDescription) : base()
        {
            m_intID             = intID;
            m_intContractID     = intContractID;
            m_strName           = strName;
            m_strDescription    = strDescription;
        }

        public WorkOrder(SyveTro.Models.WorkOrder woWorkOrder) : base()
        {
            m_intID             = woWorkOrder.ID;
            m_intContractID     = woWorkOrder.ContractID;
            m_strName           = woWorkOrder.Name;
            m_strDescription    = woWorkOrder.Description;
        }

        /// <summary>
        /// Returns an ObservableCollection in source order. An empty list gives an empty
        /// collection, and a null list throws in the foreach.
        /// </summary>
        public static ObservableCollection<WorkOrder> LoadFromWebService(List<SyveTro.Models.WorkOrder> lstSource)
        {
            var result = new ObservableCollection<WorkOrder>();

            foreach (SyveTro.Models.WorkOrder tmp in lstSource)
            {
                result.Add(new WorkOrder(tmp));
            }

            return result;
        }

        /// <summary>
        /// Same conversion as LoadFromWebService, returning a List instead.
        /// </summary>
        public static List<WorkOrder> LoadListFromWebService(List<SyveTro.Models.WorkOrder> lstSource)
        {
            var result = new List<WorkOrder>();

            foreach (SyveTro.Models.WorkOrder tmp in lstSource)
            {
                result.Add(new WorkOrder(tmp));
            }

            return result;
        }
    }

    public class WorkOrderAll : WorkOrder
    {
        /// <summary>
        /// Each instance is created separately, so separate placeholders are distinct objects that
        /// share the same values.
        /// </summary>
        public WorkOrderAll() : base(-1, -1, "[All]", string.Empty)
        {
        }
    }

    public class WorkOrderNone : WorkOrder
    {
        public WorkOrderNone() : base(-1, -1, "[None]", string.Empty)
        {
        }
    }
}
