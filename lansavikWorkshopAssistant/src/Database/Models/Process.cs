/*
 * Keeps local process rows (code, name, location type, sort order) in step with the web service
 * and looks processes up by ID. SyncFromWebService builds ID-keyed dictionaries of the local and
 * incoming rows. It updates rows found in both, inserts missing ones, removes local rows absent
 * from the source, and saves once at the end. All and None are shared placeholders with ID -1, an
 * empty code and sort order -1.
 */
using System.Collections.Generic;
using System.Linq;

using SQLite;

using SyveTro.Models;
using SyveTro.Enums;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class Process : Row
    {
        private int m_intID;
        private string m_strCode;
        private string m_strName;
        private LocationTypeEnum m_intLocationTypeID;
        private int m_intSortOrder;

        [NotNull, PrimaryKey] // NOT NULL PRIMARY KEY
        public int ID
        {
            get { return m_intID; }
            set { SetValue<int>(ref m_intID, value, nameof(ID)); }
        }

        [NotNull] // NOT NULL
        public string Code
        {
            get { return m_strCode; }
            set { SetValue<string>(ref m_strCode, value, nameof(Code), true); }
        }

        [NotNull] // NOT NULL
        public string Name
        {
            get { return m_strName; }
            set { SetValue<string>(ref m_strName, value, nameof(Name), true); }
        }

        [NotNull] // NOT NULL
        public LocationTypeEnum LocationTypeID
        {
            get { return m_intLocationTypeID; }
            set { SetValue<LocationTypeEnum>(ref m_intLocationTypeID, value, nameof(LocationTypeID), true); }
        }

        [NotNull] // NOT NULL
        public int SortOrder
        {
            get { return m_intSortOrder; }
            set { SetValue<int>(ref m_intSortOrder, value, nameof(SortOrder), true); }
        }

        public Process() : base()
        {
        }

        /// <summary>
        /// Fields are set directly here, so SetValue and any change handling in Row are bypassed
        /// during construction.
        /// </summary>
        public Process(int intID, string strCode, string strName, LocationTypeEnum intLocationTypeID, int intSortOrder) : base()
        {
            m_intID = intID;
            m_strCode = strCode;
            m_strName = strName;
            m_intLocationTypeID = intLocationTypeID;
            m_intSortOrder = intSortOrder;
        }

        public Process(SyveTro.Models.Process pProcess) : base()
        {
            m_intID             = pProcess.ID;
            m_strCode           = pProcess.Code;
            m_strName           = pProcess.Name;
            m_intLocationTypeID = pProcess.LocationTypeID;
            m_intSortOrder      = pProcess.SortOrder;
        }

        public static void SyncFromWebService(List<SyveTro.Models.Process> lstSource)
        {
            var dicTarget = new Dictionary<int, Process>();
            var dicSource = new Dictionary<int, SyveTro.Models.Process>();
            var lstDelete = new List<Process>();

            Process tarRec;


            // Dictionary.Add throws on a duplicate ID in either the local rows or lstSource. Both
            // dictionaries are filled before any row is touched, so a duplicate leaves the local
            // data unchanged.
            foreach (Process tmp in Database.Processes)
                dicTarget.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.Process tmp in lstSource)
                dicSource.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.Process srcRec in lstSource)
            {
                // Update existing row in local db
                if (dicTarget.ContainsKey(srcRec.ID))
                {
                    tarRec = dicTarget[srcRec.ID];

                    // All four non-key fields are copied through their setters. For example, if
                    // local row 5 has SortOrder 1 and source row 5 has SortOrder 3, the local
                    // SortOrder becomes 3 and ID 5 stays as it was.
                    tarRec.Code = srcRec.Code;
                    tarRec.Name = srcRec.Name;
                    tarRec.LocationTypeID = srcRec.LocationTypeID;
                    tarRec.SortOrder = srcRec.SortOrder;
                }
                // Insert row into local DB
                else
                {
                    tarRec = new Process(srcRec);

                    // The new row is built from srcRec through the copying constructor, so it
                    // takes every field from the source.
                    Database.Processes.Add(tarRec);
                    dicTarget.Add(tarRec.ID, tarRec);

                    continue;
                }
            }


            // Delete rows of local DB which are not existing in web service
            foreach (Process tmp in Database.Processes)
            {
                if (dicSource.ContainsKey(tmp.ID) == false)
                    lstDelete.Add(tmp);
            }

            // Removal happens after the enumeration finishes, so the collection is not modified
            // mid-loop.
            Database.Processes.RemoveAll(lstDelete);


            Database.Processes.Save();
        }


        public static Process GetByID(int intProcessID)
        {
            // Returns the first process with the given ID, or null if none. Cast throws on any
            // element that is not a Process.
            return Database.Processes.Cast<Process>().Where(pProcess => (pProcess.ID == intProcessID)).FirstOrDefault();
        }

        /// <summary>
        /// Same lookup over a caller-supplied sequence instead of the database.
        /// </summary>
        public static Process GetFromList(int intProcessID, IEnumerable<Process> eSource)
        {
            return eSource.Cast<Process>().Where(pProcess => (pProcess.ID == intProcessID)).FirstOrDefault();
        }

        #region Singleton members.

        /// <summary>
        /// Single shared instances created once with the type. Their setters are public, so any
        /// change is seen by every holder.
        /// </summary>
        public static ProcessAll  All { get; } = new ProcessAll();
        public static ProcessNone None { get; } = new ProcessNone();

        #endregion
    }

    public class ProcessAll : Process
    {
        /// <summary>
        /// The location type is cast from an integer rather than taken from a named member of
        /// LocationTypeEnum.
        /// </summary>
        public ProcessAll() : base(-1, string.Empty, "[All]", (LocationTypeEnum)9999, -1)
        {
        }
    }

    public class ProcessNone : Process
    {
        public ProcessNone() : base(-1, string.Empty, "[None]", (LocationTypeEnum)9999, -1)
        {
        }
    }
}
