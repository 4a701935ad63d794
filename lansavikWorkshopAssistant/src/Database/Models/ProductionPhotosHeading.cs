/*
 * Keeps local production-photo heading rows, keyed by Guid, in step with the web service's heading
 * list. SyncFromWebService indexes local and incoming headings by ID. It updates the text of
 * matches, inserts new headings, removes local ones the source lacks, and saves once. Unlike the
 * other row types, this one offers no lookup helpers or placeholders.
 */
using System;
using System.Collections.Generic;

using SQLite;

using SyveTro.Models;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class ProductionPhotosHeading : Row
    {
        private Guid m_gID;
        private string m_strText;

        [NotNull, PrimaryKey] // NOT NULL PRIMARY KEY
        public Guid ID
        {
            get { return m_gID; }
            set { SetValue<Guid>(ref m_gID, value, nameof(ID)); }
        }

        [NotNull] // NOT NULL
        public string Text
        {
            get { return m_strText; }
            set { SetValue<string>(ref m_strText, value, nameof(Text), true); }
        }

        public ProductionPhotosHeading() : base()
        {
            // The parameterless constructor creates a fresh Guid, so a heading made without
            // arguments already has a unique key. The other constructors take the key as given.
            m_gID = Guid.NewGuid();
        }

        public ProductionPhotosHeading(Guid gID, string strText) : base()
        {
            m_gID = gID;
            m_strText = strText;
        }

        public ProductionPhotosHeading(SyveTro.Models.ProductionPhotosHeading phhHeading) : base()
        {
            m_gID = phhHeading.ID;
            m_strText = phhHeading.Text;
        }

        public static void SyncFromWebService(List<SyveTro.Models.ProductionPhotosHeading> lstSource)
        {
            var dicTarget = new Dictionary<Guid, ProductionPhotosHeading>();
            var dicSource = new Dictionary<Guid, SyveTro.Models.ProductionPhotosHeading>();
            var lstDelete = new List<ProductionPhotosHeading>();

            ProductionPhotosHeading tarRec;


            // Both dictionaries are filled before any change. A duplicate Guid makes
            // Dictionary.Add throw and leaves the local rows untouched.
            foreach (ProductionPhotosHeading tmp in Database.ProductionPhotosHeadings)
                dicTarget.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.ProductionPhotosHeading tmp in lstSource)
                dicSource.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.ProductionPhotosHeading srcRec in lstSource)
            {
                // Update existing row in local db
                if (dicTarget.ContainsKey(srcRec.ID))
                {
                    tarRec = dicTarget[srcRec.ID];

                    // Text is the only field copied, because the Guid is the key used for
                    // matching.
                    tarRec.Text = srcRec.Text;
                }
                // Insert row into local DB
                else
                {
                    tarRec = new ProductionPhotosHeading(srcRec);

                    Database.ProductionPhotosHeadings.Add(tarRec);
                    dicTarget.Add(tarRec.ID, tarRec);

                    continue;
                }
            }


            // Delete rows of local DB which are not existing in web service
            foreach (ProductionPhotosHeading tmp in Database.ProductionPhotosHeadings)
            {
                if (dicSource.ContainsKey(tmp.ID) == false)
                    lstDelete.Add(tmp);
            }

            // Removal follows the loop so that the collection is not changed while it is being
            // enumerated.
            Database.ProductionPhotosHeadings.RemoveAll(lstDelete);


            // One Save is issued after all updates, inserts and removals.
            Database.ProductionPhotosHeadings.Save();
        }
    }
}
