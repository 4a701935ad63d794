/*
 * Keeps the stored list of facilities, each just an ID and a name, in step with the web service.
 * SyncFromWebService renames facilities whose ID already exists, adds unknown ones, deletes those
 * missing from the incoming list and saves. GetByID finds a stored facility by its ID.
 */
using System.Collections.Generic;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class Facility : Row
    {
        #region Members

        private int m_intID;
        private string m_strName;

        #endregion Members

        #region Properties

        [SQLite.PrimaryKey]
        [SQLite.NotNull]
        public int ID
        {
            get
            {
                return this.m_intID;
            }
            set
            {
                this.SetValue(ref this.m_intID, value, nameof(this.ID), false);
            }
        }

        [SQLite.NotNull]
        public string Name
        {
            get
            {
                return this.m_strName;
            }
            set
            {
                this.SetValue(ref this.m_strName, value, nameof(this.Name));
            }
        }

        #endregion Properties

        #region Constructors

        public Facility()
            : base()
        {
        }

        public Facility(int intID, string strName)
            : base()
        {
            this.m_intID = intID;
            this.m_strName = strName;
        }

        /// <summary>
        /// Fields are set directly, so building a facility from the service model raises no
        /// notifications.
        /// </summary>
        public Facility(SyveTro.Models.Facility fFacility)
            : base()
        {
            this.m_intID = fFacility.ID;
            this.m_strName = fFacility.Name;
        }

        #endregion Constructors

        #region Static methods

        /// <summary>
        /// An empty lstSource deletes every stored facility. Duplicate IDs on either side throw
        /// from Dictionary.Add before anything is changed.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.Facility> lstSource)
        {
            Dictionary<int, Facility> dicFound = new Dictionary<int, Facility>();
            Dictionary<int, SyveTro.Models.Facility> dicIncoming = new Dictionary<int, SyveTro.Models.Facility>();
            List<Facility> lstRemove = new List<Facility>();
            Facility fThis;

            foreach (Facility fLocal in Database.Facilities)
            {
                dicFound.Add(fLocal.ID, fLocal);
            }

            foreach (SyveTro.Models.Facility fSource in lstSource)
            {
                dicIncoming.Add(fSource.ID, fSource);
            }

            // Existing facilities only have their name refreshed, through the setter so that
            // listeners see the change.
            foreach (SyveTro.Models.Facility fSource in lstSource)
            {
                if (dicFound.ContainsKey(fSource.ID))
                {
                    fThis = dicFound[fSource.ID];

                    fThis.Name = fSource.Name;
                }
                else
                {
                    fThis = new Facility(fSource);
                    Database.Facilities.Add(fThis);
                    dicFound.Add(fThis.ID, fThis);
                }
            }

            // Checks run after the additions, so newly added facilities are kept.
            foreach (Facility fLocal in Database.Facilities)
            {
                if (!dicIncoming.ContainsKey(fLocal.ID))
                {
                    // Collected first and removed after the loop, so the collection being
                    // enumerated is not altered.
                    lstRemove.Add(fLocal);
                }
            }

            Database.Facilities.RemoveAll(lstRemove);
            Database.Facilities.Save();
        }

        public static Facility GetByID(int intFacilityID)
        {
            // Returns null when no stored facility has that ID.
            return Database.Facilities.Cast<Facility>().Where(fFacility => fFacility.ID == intFacilityID).FirstOrDefault();
        }

        #endregion Static methods

    } // Class Facility
}
