/*
 * Keeps local trailer rows (ID and name) in step with the web service's trailer list, finds a
 * trailer by ID, and offers shared "[All]" and "[None]" placeholders. SyncFromWebService indexes
 * local and incoming trailers by ID. It renames matches, inserts new trailers, removes local
 * trailers the source lacks, and calls Save once. The placeholder types are nested inside Trailer,
 * so outside code names them as Trailer.TrailerAll and Trailer.TrailerNone.
 */
using System.Collections.Generic;
using System.Linq;

using SQLite;

using SyveTro.Models;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class Trailer : Row
    {
        private int m_intID;
        private string m_strName;

        [NotNull, PrimaryKey] // NOT NULL PRIMARY KEY
        public int ID
        {
            get { return m_intID; }
            set { SetValue<int>(ref m_intID, value, nameof(ID)); }
        }

        [NotNull] // NOT NULL
        public string Name
        {
            get { return m_strName; }
            set { SetValue<string>(ref m_strName, value, nameof(Name), true); }
        }

        public Trailer() : base()
        {
        }

        public Trailer(int intID, string strName) : base()
        {
            m_intID             = intID;
            m_strName = strName;
        }

        public Trailer(SyveTro.Models.Trailer saTrailer) : base()
        {
            m_intID             = saTrailer.ID;
            m_strName = saTrailer.Name;
        }

        public static void SyncFromWebService(List<SyveTro.Models.Trailer> lstSource)
        {
            var dicTarget = new Dictionary<int, Trailer>();
            var dicSource = new Dictionary<int, SyveTro.Models.Trailer>();
            var lstDelete = new List<Trailer>();

            Trailer tarRec;


            // Both dictionaries are complete before anything changes. A duplicate ID makes
            // Dictionary.Add throw and leaves local trailers as they were.
            foreach (Trailer tmp in Database.Trailers)
                dicTarget.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.Trailer tmp in lstSource)
                dicSource.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.Trailer srcRec in lstSource)
            {
                // Update existing row in local db
                if (dicTarget.ContainsKey(srcRec.ID))
                {
                    tarRec = dicTarget[srcRec.ID];

                    // Name is the only field copied, because ID is the key that made the match.
                    tarRec.Name = srcRec.Name;
                }
                // Insert row into local DB
                else
                {
                    tarRec = new Trailer(srcRec);

                    Database.Trailers.Add(tarRec);
                    dicTarget.Add(tarRec.ID, tarRec);

                    continue;
                }
            }


            // Delete rows of local DB which are not existing in web service
            foreach (Trailer tmp in Database.Trailers)
            {
                if (dicSource.ContainsKey(tmp.ID) == false)
                    lstDelete.Add(tmp);
            }

            // Deletion is deferred until enumeration ends, so the collection is not modified
            // inside the loop.
            Database.Trailers.RemoveAll(lstDelete);


            Database.Trailers.Save();
        }


        public static Trailer GetByID(int intTrailerID)
        {
            // Returns the first trailer with the ID, or null. A placeholder is never returned here
            // unless it has been stored in Database.Trailers.
            return Database.Trailers.Cast<Trailer>().Where(tTrailer => (tTrailer.ID == intTrailerID)).FirstOrDefault();
        }

        #region Singleton members.

        /// <summary>
        /// One shared instance of each is created with the type, both using ID -1. Their setters
        /// are public, so a change affects every user.
        /// </summary>
        public static Trailer.TrailerAll  All { get; } = new TrailerAll();
        public static Trailer.TrailerNone None { get; } = new TrailerNone();

        public class TrailerAll : Trailer
        {
            public TrailerAll() : base(-1, "[All]")
            {
            }
        }

        public class TrailerNone : Trailer
        {
            public TrailerNone() : base(-1, "[None]")
            {
            }
        }

        #endregion
    }
}
