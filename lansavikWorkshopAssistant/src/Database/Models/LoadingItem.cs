/*
 * Holds one item on a loading as a SQLite row with change-notifying properties, and converts it to
 * and from the web-service model and to a DeliveryItem. Every public setter goes through SetValue
 * from Row. The Barcode setter and the barcode constructor keep a decoded Helpers.Barcode cached
 * beside the raw text, and GetQuantity, SetQuantity and Equals read that cache. Disposition is
 * computed from Resolved and ResolveError and has no column, so those two setters raise its change
 * notification themselves. Save writes the row and its children under Database.SyncRoot, then
 * calls AcceptChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using SQLite;

namespace lansavik.WorkshopAssistant.Database.Models
{
    [DebuggerDisplay("{SortOrder} - {Item} - {Uploaded}")]
    public class LoadingItem : Row, IComparable<LoadingItem>
    {
        Guid m_gID;
        Guid m_gLoadingID;
        int m_intSortOrder;
        string m_strBarcode;
        string m_strItem;
        bool m_blnResolved;
        string m_strResolveError;
        string m_strDescription;
        int? m_intProductionWorkOrderContractID;
        double? m_dblQuantity;
        int? m_intWorkOrderID;
        /// <summary>
        /// Public, so code that writes this field directly skips the SetValue call in the WorkOrder
        /// setter.
        /// </summary>
        public string m_strWorkOrder;
        double? m_dblLength;
        double? m_dblWidth;
        double? m_dblWeight;
        string m_strPaintFinish;
        /// <summary>
        /// Public, so direct writes skip the SetValue call in the PhaseID setter.
        /// </summary>
        public int? m_intPhaseID;
        string m_strPhase;
        int? m_intContractID;
        string m_strContract;
        int? m_intMarkID;
        string m_strMark;
        int? m_intMarkItemID;
        string m_strMarkItem;
        int? m_intLotID;
        string m_strLot;
        int? m_intBundleID;
        string m_strBundle;
        bool m_blnUploaded;
        /// <summary>
        /// Decoded form of m_strBarcode, rebuilt by the Barcode setter and the barcode constructor;
        /// null whenever no decode has run, including for rows whose barcode was written straight
        /// to the field.
        /// </summary>
        Helpers.Barcode m_bDecodedBarcode;

        #region Properties

        /// <summary>
        /// The only setter in this class that passes no fourth argument to SetValue.
        /// </summary>
        [PrimaryKey, NotNull]
        [Browsable(false)]
        public Guid ID
        {
            get { return m_gID; }
            set { SetValue<Guid>(ref m_gID, value, "ID"); }
        }

        [NotNull]
        [Browsable(false)]
        public Guid LoadingID
        {
            get { return m_gLoadingID; }
            set { SetValue<Guid>(ref m_gLoadingID, value, "LoadingID", true); }
        }

        [NotNull]
        [Browsable(false)]
        public int SortOrder
        {
            get { return m_intSortOrder; }
            set { SetValue<int>(ref m_intSortOrder, value, "SortOrder", true); }
        }

        [DisplayName("Barcode")]
        public string Barcode
        {
            get { return m_strBarcode; }
            set
            {
                // The barcode is decoded again only when SetValue returns true; null or empty text
                // clears the cache, so GetQuantity and Equals can no longer draw a quantity or
                // PWOC ID from the barcode.
                if (SetValue<string>(ref m_strBarcode, value, "Barcode", true))
                {
                    if (string.IsNullOrEmpty(m_strBarcode))
                        m_bDecodedBarcode = null;
                    else
                        m_bDecodedBarcode = new Helpers.Barcode(m_strBarcode);
                }
            }
        }

        [DisplayName("Item")]
        public string Item
        {
            get { return m_strItem; }
            set { SetValue<string>(ref m_strItem, value, "Item", true); }
        }

        [NotNull]
        [Browsable(false)]
        public bool Resolved
        {
            get { return m_blnResolved; }
            set
            {
                // Disposition is derived from this flag, so bindings on it are told to refresh as
                // well.
                if (SetValue<bool>(ref m_blnResolved, value, "Resolved", true))
                    NotifyPropertyChanged("Disposition");
            }
        }

        [Browsable(false)]
        public string ResolveError
        {
            get { return m_strResolveError; }
            set
            {
                // Disposition also depends on this text, so its change notification is raised here
                // too.
                if (SetValue<string>(ref m_strResolveError, value, "ResolveError", true))
                    NotifyPropertyChanged("Disposition");
            }
        }

        [DisplayName("Desc")]
        public string Description
        {
            get { return m_strDescription; }
            set { SetValue<string>(ref m_strDescription, value, "Description", true); }
        }

        [DisplayName("PWOC ID")]
        public int? ProductionWorkOrderContractID
        {
            get { return m_intProductionWorkOrderContractID; }
            set { SetValue<int?>(ref m_intProductionWorkOrderContractID, value, "ProductionWorkOrderContractID", true); }
        }

        [DisplayName("Quantity")]
        [Helpers.FieldTranslator(typeof(Converters.QuantityFormatterValueConverter))]
        public double? Quantity
        {
            get { return m_dblQuantity; }
            set { SetValue<double?>(ref m_dblQuantity, value, "Quantity", true); }
        }

        [Browsable(false)]
        public int? WorkOrderID
        {
            get { return m_intWorkOrderID; }
            set { SetValue<int?>(ref m_intWorkOrderID, value, "WorkOrderID", true); }
        }

        [DisplayName("Work Order")]
        public string WorkOrder
        {
            get { return m_strWorkOrder; }
            set { SetValue<string>(ref m_strWorkOrder, value, "WorkOrder", true); }
        }

        [DisplayName("Length")]
        [Helpers.FieldTranslator(typeof(Converters.LengthFormatterValueConverter))]
        public double? Length
        {
            get { return m_dblLength; }
            set { SetValue<double?>(ref m_dblLength, value, "Length", true); }
        }

        [DisplayName("Width")]
        [Helpers.FieldTranslator(typeof(Converters.LengthFormatterValueConverter))]
        public double? Width
        {
            get { return m_dblWidth; }
            set { SetValue<double?>(ref m_dblWidth, value, "Width", true); }
        }

        [DisplayName("Weight")]
        [Helpers.FieldTranslator(typeof(Converters.WeightFormatterValueConverter))]
        public double? Weight
        {
            get { return m_dblWeight; }
            set { SetValue<double?>(ref m_dblWeight, value, "Weight", true); }
        }

        [DisplayName("Finish")]
        public string PaintFinish
        {
            get { return m_strPaintFinish; }
            set { SetValue<string>(ref m_strPaintFinish, value, "PaintFinish", true); }
        }

        [Browsable(false)]
        public int? PhaseID
        {
            get { return m_intPhaseID; }
            set { SetValue<int?>(ref m_intPhaseID, value, "PhaseID", true); }
        }

        [DisplayName("Phase")]
        public string Phase
        {
            get { return m_strPhase; }
            set { SetValue<string>(ref m_strPhase, value, "Phase", true); }
        }

        [Browsable(false)]
        public int? ContractID
        {
            get { return m_intContractID; }
            set { SetValue<int?>(ref m_intContractID, value, "ContractID", true); }
        }

        [DisplayName("Contract")]
        public string Contract
        {
            get { return m_strContract; }
            set { SetValue<string>(ref m_strContract, value, "Contract", true); }
        }

        [Browsable(false)]
        public int? MarkID
        {
            get { return m_intMarkID; }
            set { SetValue<int?>(ref m_intMarkID, value, "MarkID", true); }
        }

        [DisplayName("Mark")]
        public string Mark
        {
            get { return m_strMark; }
            set { SetValue<string>(ref m_strMark, value, "Mark", true); }
        }

        [Browsable(false)]
        public int? MarkItemID
        {
            get { return m_intMarkItemID; }
            set { SetValue<int?>(ref m_intMarkItemID, value, "MarkItemID", true); }
        }

        [DisplayName("Mark Item")]
        public string MarkItem
        {
            get { return m_strMarkItem; }
            set { SetValue<string>(ref m_strMarkItem, value, "MarkItem", true); }
        }

        [Browsable(false)]
        public int? LotID
        {
            get { return m_intLotID; }
            set { SetValue<int?>(ref m_intLotID, value, "LotID", true); }
        }

        [DisplayName("Lot")]
        public string Lot
        {
            get { return m_strLot; }
            set { SetValue<string>(ref m_strLot, value, "Lot", true); }
        }

        [Browsable(false)]
        public int? BundleID
        {
            get { return m_intBundleID; }
            set { SetValue<int?>(ref m_intBundleID, value, "BundleID", true); }
        }

        [DisplayName("Bundle")]
        public string Bundle
        {
            get { return m_strBundle; }
            set { SetValue<string>(ref m_strBundle, value, "Bundle", true); }
        }

        [NotNull]
        [Browsable(false)]
        public bool Uploaded
        {
            get { return m_blnUploaded; }
            set { SetValue<bool>(ref m_blnUploaded, value, "Uploaded", true); }
        }

        /// <summary>
        /// Marked Ignore so sqlite-net maps no column for it; it is recomputed on every read.
        /// </summary>
        [Ignore]
        [Browsable(false)]
        public Enums.ItemDispositionEnum Disposition
        {
            get
            {
                // Resolved wins over an error: Resolved true with ResolveError "x" still yields
                // Resolved, and only a non-empty error on an unresolved item yields Errored.
                if (m_blnResolved)
                    return Enums.ItemDispositionEnum.Resolved;

                if (!string.IsNullOrEmpty(m_strResolveError))
                    return Enums.ItemDispositionEnum.Errored;

                return Enums.ItemDispositionEnum.Unresolved;
            }
        }

        #endregion Properties

        /// <summary>
        /// Leaves every field at its default and the decoded barcode null; both FromWebService
        /// overloads build on it with object initializers.
        /// </summary>
        public LoadingItem() { }

        /// <summary>
        /// Saving the row and its children inside one lock on Database.SyncRoot keeps other code
        /// that takes the same lock from running between the two writes.
        /// </summary>
        public void Save()
        {
            lock (Database.SyncRoot)
            {
                Database.Save<LoadingItem>(this);

                SaveChildren(GetType());
            }

            // Runs after the lock is released, and only if both saves above returned without
            // throwing.
            AcceptChanges();
        }

        /// <summary>
        /// Builds an unresolved, not-uploaded item with a new Guid as ID. SortOrder stays 0 and
        /// every lookup field stays null. Fields are written directly, so no SetValue notifications
        /// are raised.
        /// </summary>
        public LoadingItem(Guid gLoadingID, string strBarcode, int intProductionWorkOrderContractID, double dblQuantity)
        {
            m_gID = Guid.NewGuid();
            m_gLoadingID = gLoadingID;
            m_strBarcode = strBarcode;
            m_strItem = null;
            m_blnResolved = false;
            m_strResolveError = null;
            m_strDescription = null;
            m_intProductionWorkOrderContractID = intProductionWorkOrderContractID;
            m_dblQuantity = dblQuantity;
            m_intWorkOrderID = null;
            m_strWorkOrder = null;
            m_dblLength = null;
            m_dblWidth = null;
            m_dblWeight = null;
            m_strPaintFinish = null;
            m_intPhaseID = null;
            m_strPhase = null;
            m_intContractID = null;
            m_strContract = null;
            m_intMarkID = null;
            m_strMark = null;
            m_intMarkItemID = null;
            m_strMarkItem = null;
            m_intLotID = null;
            m_strLot = null;
            m_intBundleID = null;
            m_strBundle = null;
            m_blnUploaded = false;

            // The Barcode setter is bypassed above, so the decode is done here; a null or empty
            // barcode leaves the cache null.
            if (!string.IsNullOrEmpty(m_strBarcode))
                m_bDecodedBarcode = new Helpers.Barcode(m_strBarcode);
        }

        #region Conversion Functions

        /// <summary>
        /// Copies the item's data into a new DeliveryItem and adds the given process ID; ID,
        /// LoadingID and Uploaded are not carried over.
        /// </summary>
        public DeliveryItem ToDeliveryItem(int intProcessID)
        {
            return new DeliveryItem
            {
                SortOrder = m_intSortOrder,

                Barcode = m_strBarcode,
                WorkOrderID = m_intWorkOrderID,
                WorkOrder = m_strWorkOrder,
                ProductionWorkOrderContractID = m_intProductionWorkOrderContractID,
                Quantity = m_dblQuantity,
                Weight = m_dblWeight,
                ProcessID = intProcessID,
                Item = m_strItem,
                Resolved = m_blnResolved,
                ResolveError = m_strResolveError,
                Description = m_strDescription,
                Length = m_dblLength,
                Width = m_dblWidth,
                PaintFinish = m_strPaintFinish,
                PhaseID = m_intPhaseID,
                Phase = m_strPhase,
                ContractID = m_intContractID,
                Contract = m_strContract,
                MarkID = m_intMarkID,
                Mark = m_strMark,
                MarkItemID = m_intMarkItemID,
                MarkItem = m_strMarkItem,
                LotID = m_intLotID,
                Lot = m_strLot,
                BundleID = m_intBundleID,
                Bundle = m_strBundle
            };
        }

        /// <summary>
        /// Copies the local ID and data into the web-service model; LoadingID, ResolveError and
        /// Uploaded are not among the fields copied.
        /// </summary>
        public SyveTro.Models.LoadingItem ToWebService()
        {
            return new SyveTro.Models.LoadingItem
            {
                ID = m_gID,

                SortOrder = m_intSortOrder,
                Barcode = m_strBarcode,
                Item = m_strItem,
                Resolved = m_blnResolved,
                Description = m_strDescription,
                ProductionWorkOrderContractID = m_intProductionWorkOrderContractID,
                Quantity = m_dblQuantity,
                Weight = m_dblWeight,
                WorkOrderID = m_intWorkOrderID,
                WorkOrder = m_strWorkOrder,
                Length = m_dblLength,
                Width = m_dblWidth,
                PaintFinish = m_strPaintFinish,
                PhaseID = m_intPhaseID,
                Phase = m_strPhase,
                ContractID = m_intContractID,
                Contract = m_strContract,
                MarkID = m_intMarkID,
                Mark = m_strMark,
                MarkItemID = m_intMarkItemID,
                MarkItem = m_strMarkItem,
                LotID = m_intLotID,
                Lot = m_strLot,
                BundleID = m_intBundleID,
                Bundle = m_strBundle
            };
        }

        /// <summary>
        /// Keeps the input order, one output entry per item; a null sequence or a null element
        /// throws.
        /// </summary>
        public static List<SyveTro.Models.LoadingItem> ToWebService(IEnumerable<LoadingItem> ieItems)
        {
            List<SyveTro.Models.LoadingItem> lwliReturn = new List<SyveTro.Models.LoadingItem>();

            foreach (LoadingItem liItem in ieItems)
                lwliReturn.Add(liItem.ToWebService());

            return lwliReturn;
        }

        /// <summary>
        /// Each value goes through its property setter, so SetValue runs for each field, the
        /// barcode is decoded again, and Disposition notifications fire. LoadingID is left as it
        /// was.
        /// </summary>
        public void UpdateFromWebService(SyveTro.Models.LoadingItem wliItem)
        {
            ID = wliItem.ID;

            SortOrder = wliItem.SortOrder;
            Barcode = wliItem.Barcode;
            Item = wliItem.Item;
            Resolved = wliItem.Resolved;
            ResolveError = wliItem.ResolveError;
            Description = wliItem.Description;
            ProductionWorkOrderContractID = wliItem.ProductionWorkOrderContractID;
            Quantity = wliItem.Quantity;
            Weight = wliItem.Weight;
            WorkOrderID = wliItem.WorkOrderID;
            WorkOrder = wliItem.WorkOrder;
            Length = wliItem.Length;
            Width = wliItem.Width;
            PaintFinish = wliItem.PaintFinish;
            PhaseID = wliItem.PhaseID;
            Phase = wliItem.Phase;
            ContractID = wliItem.ContractID;
            Contract = wliItem.Contract;
            MarkID = wliItem.MarkID;
            Mark = wliItem.Mark;
            MarkItemID = wliItem.MarkItemID;
            MarkItem = wliItem.MarkItem;
            LotID = wliItem.LotID;
            Lot = wliItem.Lot;
            BundleID = wliItem.BundleID;
            Bundle = wliItem.Bundle;

            // Set last, after all the incoming data is in place.
            Uploaded = true;
        }

        /// <summary>
        /// Field assignments skip SetValue, while ResolveError and the contract-to-bundle entries
        /// go through their setters. m_strBarcode is written directly, so no decoded barcode is
        /// built and GetQuantity and Equals rely only on Quantity and
        /// ProductionWorkOrderContractID.
        /// </summary>
        public static LoadingItem FromWebService(Guid gLoadingID, SyveTro.Models.LoadingItem wliItem)
        {
            return new LoadingItem
            {
                m_gID = wliItem.ID,
                m_gLoadingID = gLoadingID,

                m_intSortOrder = wliItem.SortOrder,
                m_strBarcode = wliItem.Barcode,
                m_strItem = wliItem.Item,
                m_blnResolved = wliItem.Resolved,
                ResolveError = wliItem.ResolveError,
                m_strDescription = wliItem.Description,
                m_intProductionWorkOrderContractID = wliItem.ProductionWorkOrderContractID,
                m_dblQuantity = wliItem.Quantity,
                m_dblWeight = wliItem.Weight,
                m_intWorkOrderID = wliItem.WorkOrderID,
                m_strWorkOrder = wliItem.WorkOrder,
                m_dblLength = wliItem.Length,
                m_dblWidth = wliItem.Width,
                m_strPaintFinish = wliItem.PaintFinish,
                m_intPhaseID = wliItem.PhaseID,
                m_strPhase = wliItem.Phase,
                ContractID = wliItem.ContractID,
                Contract = wliItem.Contract,
                MarkID = wliItem.MarkID,
                Mark = wliItem.Mark,
                MarkItemID = wliItem.MarkItemID,
                MarkItem = wliItem.MarkItem,
                LotID = wliItem.LotID,
                Lot = wliItem.Lot,
                BundleID = wliItem.BundleID,
                Bundle = wliItem.Bundle,

                m_blnUploaded = true
            };
        }

        /// <summary>
        /// Turns a search hit into a new local item with a fresh ID, no barcode, SortOrder 0,
        /// Resolved true and Uploaded false, so Disposition reads Resolved straight away.
        /// </summary>
        public static LoadingItem FromWebService(Guid gLoadingID, ItemSearchResult isrItem)
        {
            return new LoadingItem
            {
                m_gID = Guid.NewGuid(),
                m_gLoadingID = gLoadingID,

                m_intSortOrder = 0,
                m_strBarcode = null,
                m_strItem = isrItem.Item,
                m_blnResolved = true,
                ResolveError = null,
                m_strDescription = isrItem.Description,
                m_intProductionWorkOrderContractID = isrItem.ProductionWorkOrderContractID,
                m_dblQuantity = isrItem.Quantity,
                m_dblWeight = isrItem.Weight,
                m_intWorkOrderID = isrItem.WorkOrderID,
                m_strWorkOrder = isrItem.WorkOrder,
                m_dblLength = isrItem.Length,
                m_dblWidth = isrItem.Width,
                m_strPaintFinish = isrItem.PaintFinish,
                m_intPhaseID = isrItem.PhaseID,
                m_strPhase = isrItem.Phase,
                ContractID = isrItem.ContractID,
                Contract = isrItem.Contract,
                MarkID = isrItem.MarkID,
                Mark = isrItem.Mark,
                MarkItemID = isrItem.MarkItemID,
                MarkItem = isrItem.MarkItem,
                LotID = isrItem.LotID,
                Lot = isrItem.Lot,
                BundleID = isrItem.BundleID,
                Bundle = isrItem.Bundle,

                m_blnUploaded = false
            };
        }

        #endregion Conversion Functions

        #region IComparable Members

        /// <summary>
        /// Orders by SortOrder alone, so items with equal SortOrder compare as 0; a null other
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(LoadingItem other)
        {
            return m_intSortOrder.CompareTo(other.m_intSortOrder);
        }

        #endregion IComparable Members

        #region Misc Functions

        /// <summary>
        /// Prefers the stored quantity, then the quantity decoded from the barcode, then 0.
        /// </summary>
        public int GetQuantity()
        {
            // The int cast truncates toward zero, so a stored 2.7 returns 2.
            if (m_dblQuantity.HasValue)
                return (int)m_dblQuantity.Value;
            else if (m_bDecodedBarcode != null && m_bDecodedBarcode.Quantity.HasValue)
                return m_bDecodedBarcode.Quantity.Value;
            else
                return 0;
        }

        /// <summary>
        /// When the decoded barcode has both a quantity and a PWOC ID, the barcode text is rebuilt
        /// with the new quantity before Quantity is set. Example: a decoded PWOC ID of 1234 and
        /// intQuantity 5 give "C1234Q5". Going through the Barcode setter decodes the new text
        /// again.
        /// </summary>
        public void SetQuantity(int intQuantity)
        {
            if (m_bDecodedBarcode != null
                    && m_bDecodedBarcode.Quantity.HasValue
                    && m_bDecodedBarcode.ProductionWorkOrderContractID.HasValue)
                Barcode = $"C{m_bDecodedBarcode.ProductionWorkOrderContractID.Value}Q{intQuantity}";

            Quantity = intQuantity;
        }

        /// <summary>
        /// Matches two items by PWOC ID, taken from the property first and from the decoded barcode
        /// otherwise. An item with neither a PWOC ID nor a barcode never matches, even against
        /// itself. A null argument throws.
        /// </summary>
        public static bool Equals(LoadingItem liLeft, LoadingItem liRight)
        {
            int? _pwocIDLeft;
            int? _pwocIDRight;

            _pwocIDLeft = liLeft.ProductionWorkOrderContractID;
            _pwocIDRight = liRight.ProductionWorkOrderContractID;

            if (!_pwocIDLeft.HasValue && string.IsNullOrEmpty(liLeft.Barcode))
                return false;

            if (!_pwocIDRight.HasValue && string.IsNullOrEmpty(liRight.Barcode))
                return false;

            // Example: left has PWOC ID 42; right has none but its decoded barcode carries 42, so
            // the result is true.
            if (!_pwocIDLeft.HasValue)
                _pwocIDLeft = liLeft.m_bDecodedBarcode?.ProductionWorkOrderContractID;

            if (!_pwocIDRight.HasValue)
                _pwocIDRight = liRight.m_bDecodedBarcode?.ProductionWorkOrderContractID;

            // A barcode that was never decoded, or that decodes without a PWOC ID, ends here with
            // false.
            if (!_pwocIDLeft.HasValue || !_pwocIDRight.HasValue)
                return false;

            // int? does not convert to LoadingItem, so this binds to object.Equals(object,
            // object), which compares the two boxed int values.
            return Equals(_pwocIDLeft, _pwocIDRight);
        }

        #endregion Misc Functions
    }
}
