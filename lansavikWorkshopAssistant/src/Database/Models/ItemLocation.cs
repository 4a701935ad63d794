/*
 * Keeps a stored copy of item locations, each tied to a facility, a location type and optionally a
 * contract, in step with the web service. SyncFromWebService updates locations by ID, adds new
 * ones, deletes those the service no longer returns and then saves. GetByID searches the stored
 * set, while GetFromList searches any sequence passed in. ItemLocationAll and ItemLocationNone are
 * sentinel subclasses exposed as single shared instances through All and None.
 */
using SyveTro.Enums;
using System.Collections.Generic;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class ItemLocation : Row
    {
        #region Members

        private int m_intID;
        private string m_strName;
        private LocationTypeEnum m_intTypeID;
        private int m_intFacilityID;
        /// <summary>
        /// May be null; the property has no NotNull attribute, so its column accepts null.
        /// </summary>
        private int? m_intContractID;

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

        [SQLite.NotNull]
        public LocationTypeEnum TypeID
        {
            get
            {
                return this.m_intTypeID;
            }
            set
            {
                this.SetValue(ref this.m_intTypeID, value, nameof(this.TypeID));
            }
        }

        [SQLite.NotNull]
        public int FacilityID
        {
            get
            {
                return this.m_intFacilityID;
            }
            set
            {
                this.SetValue(ref this.m_intFacilityID, value, nameof(this.FacilityID));
            }
        }

        public int? ContractID
        {
            get
            {
                return this.m_intContractID;
            }
            set
            {
                this.SetValue(ref this.m_intContractID, value, nameof(this.ContractID));
            }
        }

        #endregion Properties

        #region Constructors

        public ItemLocation()
            : base()
        {
        }

        public ItemLocation(int intID, string strName, LocationTypeEnum intTypeID, int intFacilityID, int? intContractID)
            : base()
        {
            this.m_intID = intID;
            this.m_strName = strName;
            this.m_intTypeID = intTypeID;
            this.m_intFacilityID = intFacilityID;
            this.m_intContractID = intContractID;
        }

        /// <summary>
        /// Copies the fields straight from the service model, raising no notifications.
        /// </summary>
        public ItemLocation(SyveTro.Models.ItemLocation ilItemLocation)
            : base()
        {
            this.m_intID = ilItemLocation.ID;
            this.m_strName = ilItemLocation.Name;
            this.m_intTypeID = ilItemLocation.TypeID;
            this.m_intFacilityID = ilItemLocation.FacilityID;
            this.m_intContractID = ilItemLocation.ContractID;
        }

        #endregion Constructors

        #region Static Methods

        /// <summary>
        /// Duplicate IDs on either side throw from Dictionary.Add before any change is made. An
        /// empty lstSource deletes every stored location. Removals are collected during the final
        /// pass and applied after it ends, and rows added in the second pass are kept because their
        /// IDs are in dicIncoming.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.ItemLocation> lstSource)
        {
            Dictionary<int, ItemLocation> dicFound = new Dictionary<int, ItemLocation>();
            Dictionary<int, SyveTro.Models.ItemLocation> dicIncoming = new Dictionary<int, SyveTro.Models.ItemLocation>();
            List<ItemLocation> lstRemove = new List<ItemLocation>();
            ItemLocation ilThis;

            foreach (ItemLocation ilLocal in Database.ItemLocations)
            {
                dicFound.Add(ilLocal.ID, ilLocal);
            }

            foreach (SyveTro.Models.ItemLocation ilSource in lstSource)
            {
                dicIncoming.Add(ilSource.ID, ilSource);
            }

            foreach (SyveTro.Models.ItemLocation ilSource in lstSource)
            {
                if (dicFound.ContainsKey(ilSource.ID))
                {
                    ilThis = dicFound[ilSource.ID];

                    ilThis.Name = ilSource.Name;
                    ilThis.TypeID = ilSource.TypeID;
                    ilThis.FacilityID = ilSource.FacilityID;
                    // A null ContractID from the service overwrites any stored contract.
                    ilThis.ContractID = ilSource.ContractID;
                }
                else
                {
                    ilThis = new ItemLocation(ilSource);
                    Database.ItemLocations.Add(ilThis);
                    dicFound.Add(ilThis.ID, ilThis);
                }
            }

            foreach (ItemLocation ilLocal in Database.ItemLocations)
            {
                if (!dicIncoming.ContainsKey(ilLocal.ID))
                {
                    // Marked rather than removed, so the collection is not changed
                    // mid-enumeration.
                    lstRemove.Add(ilLocal);
                }
            }

            Database.ItemLocations.RemoveAll(lstRemove);
            Database.ItemLocations.Save();
        }

        public static ItemLocation GetByID(int intItemLocationID)
        {
            // Returns null when no stored location has that ID.
            return Database.ItemLocations.Cast<ItemLocation>().Where(ilItemLocation => ilItemLocation.ID == intItemLocationID).FirstOrDefault();
        }

        /// <summary>
        /// Same lookup over a sequence the caller supplies instead of the stored set. Returns null
        /// when nothing matches, and LINQ throws if eSource is null.
        /// </summary>
        public static ItemLocation GetFromList(int intItemLocationID, IEnumerable<ItemLocation> eSource)
        {
            return eSource.Cast<ItemLocation>().Where(ilItemLocation => ilItemLocation.ID == intItemLocationID).FirstOrDefault();
        }

        /// <summary>
        /// Created once. Both sentinels share ID -1, so tell them apart by reference or type.
        /// </summary>
        public static ItemLocationAll All { get; } = new ItemLocationAll();

        public static ItemLocationNone None { get; } = new ItemLocationNone();

        #endregion Static Methods

    } // Class ItemLocation

    public class ItemLocationAll : ItemLocation
    {
        /// <summary>
        /// Uses -1 for the ID and the facility, -1 cast to the enum for the type, and no contract.
        /// </summary>
        public ItemLocationAll()
            : base(-1, "[All]", (LocationTypeEnum)(-1), -1, null)
        {
        } // Constructor
    } // Class ItemLocationAll

    public class ItemLocationNone : ItemLocation
    {
        /// <summary>
        /// Same values as ItemLocationAll; only the name "[None]" and the type differ.
        /// </summary>
        public ItemLocationNone()
            : base(-1, "[None]", (LocationTypeEnum)(-1), -1, null)
        {
        } // Constructor
    } // Class ItemLocationNone
}
