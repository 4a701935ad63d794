/*
 * Maps web-service marks into local Mark rows, which carry an ID, contract, name and description
 * with change-notifying setters. Two loaders build the same mapped objects, one as an
 * ObservableCollection and one as a List. MarkAll and MarkNone are placeholders with ID -1 and an
 * empty description, labelled "[All]" and "[None]".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SQLite;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class Mark : Row
    {
        int m_intID;
        int m_intContractID;
        string m_strName;
        string m_strDescription;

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

        /// <summary>
        /// The only property here without NotNull, so a mark may have no description.
        /// </summary>
        public string Description
        {
            get { return m_strDescription; }
            set { SetValue<string>(ref m_strDescription, value, "Description", true); }
        }

        public Mark() { }

        public Mark(int intID, int intContractID, string strName, string strDescription)
        {
            m_intID = intID;
            m_intContractID = intContractID;
            m_strName = strName;
            m_strDescription = strDescription;
        }

        public Mark(SyveTro.Models.Mark mMark)
        {
            m_intID = mMark.ID;
            m_intContractID = mMark.ContractID;
            m_strName = mMark.Name;
            m_strDescription = mMark.Description;
        }

        #region Conversion Functions

        /// <summary>
        /// Builds a fresh Mark per source entry in source order; ObservableCollection raises
        /// collection-change events for bound views. An empty list gives an empty collection, and a
        /// null list throws.
        /// </summary>
        public static ObservableCollection<Mark> LoadFromWebService(List<SyveTro.Models.Mark> lstSource)
        {
            ObservableCollection<Mark> ocReturn;

            ocReturn = new ObservableCollection<Mark>();

            foreach (SyveTro.Models.Mark mMark in lstSource)
            {
                ocReturn.Add(new Mark(mMark));
            }

            return ocReturn;
        }

        /// <summary>
        /// Same mapping as LoadFromWebService, returned as a plain List.
        /// </summary>
        public static List<Mark> LoadListFromWebService(List<SyveTro.Models.Mark> lstSource)
        {
            List<Mark> lstReturn;

            lstReturn = new List<Mark>();

            foreach (SyveTro.Models.Mark mMark in lstSource)
            {
                lstReturn.Add(new Mark(mMark));
            }

            return lstReturn;
        }

        #endregion Conversion Functions
    }

    public class MarkAll : Mark
    {
        /// <summary>
        /// ID and ContractID of -1 keep this placeholder apart from real marks.
        /// </summary>
        public MarkAll()
            : base(-1, -1, "[All]", string.Empty)
        {
        }
    }

    public class MarkNone : Mark
    {
        public MarkNone()
            : base(-1, -1, "[None]", string.Empty)
        {
        }
    }
}
