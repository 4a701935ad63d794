/*
 * Keeps local Lot rows in step with the web service's lot list and provides ID lookups plus
 * "[All]" and "[None]" placeholder lots. SyncFromWebService indexes the local and incoming lots by
 * ID, updates matches, adds new ones, removes local lots the service no longer lists, then saves
 * Database.Lots. The placeholder subclasses carry ID and ContractID of -1 so they can sit in a
 * list beside real lots.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class Lot : Row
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

        public Lot() { }

        public Lot(int intID, int intContractID, string strName)
        {
            m_intID = intID;
            m_intContractID = intContractID;
            m_strName = strName;
        }

        public Lot(SyveTro.Models.Lot lLot)
        {
            m_intID = lLot.ID;
            m_intContractID = lLot.ContractID;
            m_strName = lLot.Name;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the source list repeats an ID, before any
        /// local change is made; an empty source removes every local lot.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.Lot> lstSource)
        {
            Dictionary<int, Lot> dicLocal;
            Dictionary<int, SyveTro.Models.Lot> dicSource;
            List<Lot> lstToRemove;
            Lot lNew;

            dicLocal = new Dictionary<int, Lot>();
            dicSource = new Dictionary<int, SyveTro.Models.Lot>();
            lstToRemove = new List<Lot>();

            foreach (Lot lLot in Database.Lots)
            {
                dicLocal.Add(lLot.ID, lLot);
            }

            foreach (SyveTro.Models.Lot wlLot in lstSource)
            {
                dicSource.Add(wlLot.ID, wlLot);
            }

            foreach (SyveTro.Models.Lot wlLot in lstSource)
            {
                // Existing lots are updated in place through their setters rather than replaced.
                if (dicLocal.ContainsKey(wlLot.ID))
                {
                    lNew = dicLocal[wlLot.ID];

                    // ContractID and Name are refreshed.
                    lNew.ContractID = wlLot.ContractID;
                    lNew.Name = wlLot.Name;
                }
                else
                {
                    lNew = new Lot(wlLot);

                    Database.Lots.Add(lNew);

                    // Recorded so the local index stays complete if it is used later in this
                    // method.
                    dicLocal.Add(lNew.ID, lNew);
                }
            }

            // Lots added above are in dicSource, so only lots missing from the source are queued.
            // They are collected first and removed afterwards rather than while Database.Lots is
            // being enumerated.
            foreach (Lot lLot in Database.Lots)
            {
                if (!dicSource.ContainsKey(lLot.ID))
                {
                    lstToRemove.Add(lLot);
                }
            }

            Database.Lots.RemoveAll(lstToRemove);

            Database.Lots.Save();
        }

        #region Properties

        /// <summary>
        /// Shared single instances; both have ID -1, so an ID lookup for -1 returns whichever one
        /// comes first in the list searched.
        /// </summary>
        public static LotAll All { get; } = new LotAll();
        public static LotNone None { get; } = new LotNone();

        #endregion Properties

        #region Conversion Functions

        /// <summary>
        /// Linear scan of Database.Lots; returns null when no lot has that ID.
        /// </summary>
        public static Lot GetByID(int intLotID)
        {
            return Database.Lots.Cast<Lot>().Where(lLot => lLot.ID == intLotID).FirstOrDefault();
        }

        /// <summary>
        /// Same lookup over any sequence, so placeholder lots in a picker list can be found by
        /// their ID of -1.
        /// </summary>
        public static Lot GetFromList(int intLotID, IEnumerable<Lot> eSource)
        {
            return eSource.Cast<Lot>().Where(lLot => lLot.ID == intLotID).FirstOrDefault();
        }

        #endregion Conversion Functions
    }

    public class LotAll : Lot
    {
        public LotAll()
            : base(-1, -1, "[All]")
        {
        }
    }

    public class LotNone : Lot
    {
        public LotNone()
            : base(-1, -1, "[None]")
        {
        }
    }
}
