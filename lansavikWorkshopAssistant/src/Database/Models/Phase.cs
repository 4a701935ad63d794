/*
 * Keeps local phase rows in step with the web service's phase list and looks phases up by ID.
 * SyncFromWebService indexes the local rows and the incoming rows by ID. It updates rows found in
 * both, inserts incoming rows that are missing locally, removes local rows the source lacks, and
 * then calls Save once. All and None are shared placeholder phases with ID and ContractID -1.
 */
using System.Collections.Generic;
using System.Linq;

using SQLite;

using SyveTro.Models;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class Phase : Row
    {
        private int m_intID;
        private int m_intContractID;
        private string m_strName;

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

        public Phase() : base()
        {
        }

        /// <summary>
        /// The fields are assigned directly rather than through the property setters, so SetValue
        /// is not called during construction.
        /// </summary>
        public Phase(int intID, int intContractID, string strName) : base()
        {
            m_intID             = intID;
            m_intContractID     = intContractID;
            m_strName = strName;
        }

        public Phase(SyveTro.Models.Phase pPhase) : base()
        {
            m_intID             = pPhase.ID;
            m_intContractID     = pPhase.ContractID;
            m_strName = pPhase.Name;
        }

        public static void SyncFromWebService(List<SyveTro.Models.Phase> lstSource)
        {
            var dicTarget = new Dictionary<int, Phase>();
            var dicSource = new Dictionary<int, SyveTro.Models.Phase>();
            var lstDelete = new List<Phase>();

            Phase tarRec;


            // Dictionary.Add throws on a duplicate key. A repeated ID in the local rows, or in
            // lstSource at the next loop, therefore aborts the sync before any row is changed.
            foreach (Phase tmp in Database.Phases)
                dicTarget.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.Phase tmp in lstSource)
                dicSource.Add(tmp.ID, tmp);


            // Matched rows are changed through their property setters, so each change goes through
            // SetValue. ID is not copied because the match was made on it.
            foreach (SyveTro.Models.Phase srcRec in lstSource)
            {
                // Update existing row in local db
                if (dicTarget.ContainsKey(srcRec.ID))
                {
                    tarRec = dicTarget[srcRec.ID];

                    // ContractID and Name are copied on update.
                    tarRec.ContractID = srcRec.ContractID;
                    tarRec.Name = srcRec.Name;
                }
                // Insert row into local DB
                else
                {
                    tarRec = new Phase(srcRec);

                    Database.Phases.Add(tarRec);
                    dicTarget.Add(tarRec.ID, tarRec);

                    continue;
                }
            }


            // Delete rows of local DB which are not existing in web service
            foreach (Phase tmp in Database.Phases)
            {
                if (dicSource.ContainsKey(tmp.ID) == false)
                    lstDelete.Add(tmp);
            }

            // Rows to remove are collected first and removed after the loop, so Database.Phases is
            // not changed while it is being enumerated.
            Database.Phases.RemoveAll(lstDelete);


            Database.Phases.Save();
        }


        public static Phase GetByID(int intPhaseID)
        {
            // Returns the first phase with the given ID, or null if none matches. Cast throws if
            // an element is not a Phase.
            return Database.Phases.Cast<Phase>().Where(pPhase => (pPhase.ID == intPhaseID)).FirstOrDefault();
        }

        /// <summary>
        /// Searches the caller's sequence instead of the database, with the same
        /// first-match-or-null result.
        /// </summary>
        public static Phase GetFromList(int intPhaseID, IEnumerable<Phase> eSource)
        {
            return eSource.Cast<Phase>().Where(pPhase => (pPhase.ID == intPhaseID)).FirstOrDefault();
        }

        #region Singleton members.

        /// <summary>
        /// Each property holds one instance shared by all callers, and its setters are public, so
        /// changing it affects every user. Both use ID -1.
        /// </summary>
        public static PhaseAll  All { get; } = new PhaseAll();
        public static PhaseNone None { get; } = new PhaseNone();

        #endregion
    }

    public class PhaseAll : Phase
    {
        public PhaseAll() : base(-1, -1, "[All]")
        {
        }
    }

    public class PhaseNone : Phase
    {
        public PhaseNone() : base(-1, -1, "[None]")
        {
        }
    }
}
