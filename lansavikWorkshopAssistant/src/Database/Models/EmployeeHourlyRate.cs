/*
 * Keeps a stored copy of the named rates linked to each employee and refreshes it from the web
 * service. SyncFromWebService indexes the stored rows and the incoming list by ID, updates or adds
 * each incoming rate, deletes stored rates the service no longer returns, and then saves. GetByID
 * looks up a single stored rate.
 */
using SyveTro.Models;
using System.Collections.Generic;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class EmployeeHourlyRate : Row
    {
        #region Members

        private int m_intID;
        /// <summary>
        /// ID of the owning employee row; nothing here checks that such an employee exists.
        /// </summary>
        private int m_intEmployeeID;
        private string m_strName;
        private bool m_blnIsDefault;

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
        public int EmployeeID
        {
            get
            {
                return this.m_intEmployeeID;
            }
            set
            {
                this.SetValue(ref this.m_intEmployeeID, value, nameof(this.EmployeeID));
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

        [SQLite.NotNull]
        public bool IsDefault
        {
            get
            {
                return this.m_blnIsDefault;
            }
            set
            {
                this.SetValue(ref this.m_blnIsDefault, value, nameof(this.IsDefault));
            }
        }

        #endregion Properties

        #region Constructors

        public EmployeeHourlyRate()
            : base()
        {
        } // Constructor

        public EmployeeHourlyRate(int intID, int intEmployeeID, string strName, bool blnIsDefault)
            : base()
        {
            this.m_intID = intID;
            this.m_intEmployeeID = intEmployeeID;
            this.m_strName = strName;
            this.m_blnIsDefault = blnIsDefault;
        }

        /// <summary>
        /// Copies the service model into the fields directly, so creating a rate raises no change
        /// notifications.
        /// </summary>
        public EmployeeHourlyRate(SyveTro.Models.EmployeeHourlyRate ehrEmployeeHourlyRate)
            : base()
        {
            this.m_intID = ehrEmployeeHourlyRate.ID;
            this.m_intEmployeeID = ehrEmployeeHourlyRate.EmployeeID;
            this.m_strName = ehrEmployeeHourlyRate.Name;
            this.m_blnIsDefault = ehrEmployeeHourlyRate.IsDefault;
        }

        #endregion Constructors

        #region Static Methods

        /// <summary>
        /// Duplicate IDs in either the stored set or lstSource make Dictionary.Add throw before
        /// anything changes. An empty lstSource removes every stored rate. The removal pass runs
        /// after the additions, so new rows, which are in dicIncoming, are kept.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.EmployeeHourlyRate> lstSource)
        {
            Dictionary<int, EmployeeHourlyRate> dicFound = new Dictionary<int, EmployeeHourlyRate>();
            Dictionary<int, SyveTro.Models.EmployeeHourlyRate> dicIncoming = new Dictionary<int, SyveTro.Models.EmployeeHourlyRate>();
            List<EmployeeHourlyRate> lstRemove = new List<EmployeeHourlyRate>();
            EmployeeHourlyRate ehrThis;

            foreach (EmployeeHourlyRate ehrLocal in Database.EmployeeHourlyRates)
            {
                dicFound.Add(ehrLocal.ID, ehrLocal);
            }

            foreach (SyveTro.Models.EmployeeHourlyRate ehrSource in lstSource)
            {
                dicIncoming.Add(ehrSource.ID, ehrSource);
            }

            foreach (SyveTro.Models.EmployeeHourlyRate ehrSource in lstSource)
            {
                if (dicFound.ContainsKey(ehrSource.ID))
                {
                    ehrThis = dicFound[ehrSource.ID];

                    // Name, EmployeeID and IsDefault are refreshed from the service here.
                    ehrThis.Name = ehrSource.Name;
                    // EmployeeID is overwritten rather than used as part of the key, so a rate
                    // with the same ID can move to another employee here.
                    ehrThis.EmployeeID = ehrSource.EmployeeID;
                    ehrThis.IsDefault = ehrSource.IsDefault;
                }
                else
                {
                    ehrThis = new EmployeeHourlyRate(ehrSource);
                    Database.EmployeeHourlyRates.Add(ehrThis);
                    dicFound.Add(ehrThis.ID, ehrThis);
                }
            }

            foreach (EmployeeHourlyRate ehrLocal in Database.EmployeeHourlyRates)
            {
                // Only IDs absent from the incoming list are marked; removal waits until the
                // enumeration has finished.
                if (!dicIncoming.ContainsKey(ehrLocal.ID))
                {
                    lstRemove.Add(ehrLocal);
                }
            }

            Database.EmployeeHourlyRates.RemoveAll(lstRemove);
            Database.EmployeeHourlyRates.Save();
        }

        public static EmployeeHourlyRate GetByID(int intEmployeeHourlyRateID)
        {
            // Linear scan; returns null when no stored rate has that ID.
            return Database.EmployeeHourlyRates.Cast<EmployeeHourlyRate>().Where(ehrEmployeeHourlyRate => ehrEmployeeHourlyRate.ID == intEmployeeHourlyRateID).FirstOrDefault();
        }

        #endregion Static Methods

    } // Class EmployeeHourlyRate
}
