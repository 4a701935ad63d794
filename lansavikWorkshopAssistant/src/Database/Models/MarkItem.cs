/*
 * Maps web-service mark items into local MarkItem rows, each holding an ID, contract and name set
 * through change-notifying setters. Two loaders produce the same mapped objects, one as an
 * ObservableCollection and one as a List. MarkItemAll and MarkItemNone are placeholders with ID
 * and ContractID -1, labelled "[All]" and "[None]".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SQLite;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class MarkItem : Row
    {
        int m_intID;
        int m_intContractID;
        string m_strName;

        [NotNull, PrimaryKey]
        public int ID
        {
            get { return m_intID; }
            set { SetValue<int>(ref m_intID, value, "ID"); }
        }

        [NotNull]
        public int ContractID
        {
            get { return m_intContractID; }
            set { SetValue<int>(ref m_intContractID, value, "ContractID", true); }
        }

        [NotNull]
        public string Name
        {
            get { return m_strName; }
            set { SetValue<string>(ref m_strName, value, "Name", true); }
        }

        public MarkItem() { }

        public MarkItem(int intID, int intContractID, string strName)
        {
            m_intID = intID;
            m_intContractID = intContractID;
            m_strName = strName;
        }

        public MarkItem(SyveTro.Models.MarkItem miMarkItem)
        {
            m_intID = miMarkItem.ID;
            m_intContractID = miMarkItem.ContractID;
            m_strName = miMarkItem.Name;
        }

        #region Conversion Functions

        /// <summary>
        /// One new MarkItem per source entry, in source order; an empty list gives an empty
        /// collection, and a null list throws.
        /// </summary>
        public static ObservableCollection<MarkItem> LoadFromWebService(List<SyveTro.Models.MarkItem> lstSource)
        {
            ObservableCollection<MarkItem> ocReturn;

            ocReturn = new ObservableCollection<MarkItem>();

            foreach (SyveTro.Models.MarkItem miMarkItem in lstSource)
            {

                ocReturn.Add(new MarkItem(miMarkItem));
            }

            return ocReturn;
        }

        /// <summary>
        /// Same mapping as LoadFromWebService, returned as a plain List.
        /// </summary>
        public static List<MarkItem> LoadListFromWebService(List<SyveTro.Models.MarkItem> lstSource)
        {
            List<MarkItem> lstReturn;

            lstReturn = new List<MarkItem>();

            foreach (SyveTro.Models.MarkItem miMarkItem in lstSource)
            {
                lstReturn.Add(new MarkItem(miMarkItem));
            }

            return lstReturn;
        }

        #endregion Conversion Functions
    }

    public class MarkItemAll : MarkItem
    {
        /// <summary>
        /// The -1 ID keeps this placeholder apart from real mark items.
        /// </summary>
        public MarkItemAll()
            : base(-1, -1, "[All]")
        {
        }
    }

    public class MarkItemNone : MarkItem
    {
        public MarkItemNone()
            : base(-1, -1, "[None]")
        {
        }
    }
}
