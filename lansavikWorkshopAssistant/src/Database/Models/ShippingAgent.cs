/*
 * Keeps local shipping-agent rows (ID and name) in step with the web service's agent list and
 * finds an agent by ID. SyncFromWebService indexes local and incoming agents by ID. It renames
 * matches, inserts new agents, removes local agents the source lacks, and saves once at the end.
 */
using System.Collections.Generic;
using System.Linq;

using SQLite;

using SyveTro.Models;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class ShippingAgent : Row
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

        public ShippingAgent() : base()
        {
        }

        /// <summary>
        /// Fields are assigned directly, so SetValue does not run during construction.
        /// </summary>
        public ShippingAgent(int intID, string strName) : base()
        {
            m_intID             = intID;
            m_strName = strName;
        }

        public ShippingAgent(SyveTro.Models.ShippingAgent saShippingAgent) : base()
        {
            m_intID             = saShippingAgent.ID;
            m_strName = saShippingAgent.Name;
        }

        public static void SyncFromWebService(List<SyveTro.Models.ShippingAgent> lstSource)
        {
            var dicTarget = new Dictionary<int, ShippingAgent>();
            var dicSource = new Dictionary<int, SyveTro.Models.ShippingAgent>();
            var lstDelete = new List<ShippingAgent>();

            ShippingAgent tarRec;


            // Both dictionaries are built before any change. A repeated ID on either side makes
            // Dictionary.Add throw, so the sync stops with nothing altered.
            foreach (ShippingAgent tmp in Database.ShippingAgents)
                dicTarget.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.ShippingAgent tmp in lstSource)
                dicSource.Add(tmp.ID, tmp);


            foreach (SyveTro.Models.ShippingAgent srcRec in lstSource)
            {
                // Update existing row in local db
                if (dicTarget.ContainsKey(srcRec.ID))
                {
                    tarRec = dicTarget[srcRec.ID];

                    // Only Name is copied. The row was matched on ID, so ID is left unchanged.
                    tarRec.Name = srcRec.Name;
                }
                // Insert row into local DB
                else
                {
                    tarRec = new ShippingAgent(srcRec);

                    Database.ShippingAgents.Add(tarRec);
                    dicTarget.Add(tarRec.ID, tarRec);

                    continue;
                }
            }


            // Delete rows of local DB which are not existing in web service
            foreach (ShippingAgent tmp in Database.ShippingAgents)
            {
                if (dicSource.ContainsKey(tmp.ID) == false)
                    lstDelete.Add(tmp);
            }

            // Removal waits until the loop ends so the collection is not modified while
            // enumerated.
            Database.ShippingAgents.RemoveAll(lstDelete);


            Database.ShippingAgents.Save();
        }


        public static ShippingAgent GetByID(int intShippingAgentID)
        {
            // Returns the first agent with this ID, or null when none matches. Cast throws if an
            // element is not a ShippingAgent.
            return Database.ShippingAgents.Cast<ShippingAgent>().Where(saShippingAgent => (saShippingAgent.ID == intShippingAgentID)).FirstOrDefault();
        }
    }
}
