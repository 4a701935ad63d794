/*
 * Holds one line of a delivery as a SQLite row with change notifications, and converts it to and
 * from the SyveTro web-service models. Values come from a scanned barcode through the constructor,
 * from a server copy through UpdateFromWebService or FromWebService, or from an item search
 * result. Most setters go through SetValue, while the constructor and factories write fields
 * directly. The raw barcode is kept alongside a parsed Barcode, and GetQuantity, SetQuantity and
 * Equals fall back on that parsed copy when the quantity or contract ID is missing. Save persists
 * the row under the shared database lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using SyveTro.Models;
using Newtonsoft.Json;
using SQLite;

using lansavik.WorkshopAssistant.Enums;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Interfaces;

using WebService = SyveTro.Models;

namespace lansavik.WorkshopAssistant.Database.Models
{
    /// <summary>
    /// Items order by SortOrder alone (see CompareTo); the debugger view puts sort order, item and
    /// upload state side by side.
    /// </summary>
    [DebuggerDisplay("{SortOrder} - {Item} - {Uploaded}")]
    public class DeliveryItem : Row, IComparable<DeliveryItem>
    {
        private Guid m_gID;
        private Guid m_gDeliveryID;
        private int m_intSortOrder;
        private string m_strBarcode;
        private int? m_intWorkOrderID;
        public string m_strWorkOrder;
        private int? m_intProductionWorkOrderContractID;
        private double? m_dblQuantity;
        private int? m_intProcessID;
        private string m_strItem;
        private bool m_blnResolved;
        private string m_strResolveError;
        private string m_strDescription;
        private double? m_dblLength;
        private double? m_dblWidth;
        private double? m_dblWeight;
        private string m_strPaintFinish;
        public int? m_intPhaseID;
        private string m_strPhase;
        private int? m_intContractID;
        private string m_strContract;
        private int? m_intMarkID;
        private string m_strMark;
        private int? m_intMarkItemID;
        private string m_strMarkItem;
        private int? m_intLotID;
        private string m_strLot;
        private int? m_intBundleID;
        private string m_strBundle;
        private bool m_blnUploaded;

        /// <summary>
        /// Parsed form of m_strBarcode, or null when the barcode is null or empty; the Barcode
        /// setter and the scanning constructor rebuild it.
        /// </summary>
        private Barcode m_bDecodedBarcode;

        /// <summary>
        /// Primary key of the SQLite row: FromWebService keeps the server's ID, while the scanning
        /// constructor and the search-result factory create a new Guid.
        /// </summary>
        [PrimaryKey]
        [NotNull]
        [Browsable(false)]
        public Guid ID
        {
            get => m_gID;
            set => SetValue(ref m_gID, value, nameof(ID), false);
        }

        /// <summary>
        /// Links the item to its parent delivery; it is never read from the web-service object, so
        /// the factories take it as a parameter and UpdateFromWebService leaves it alone.
        /// </summary>
        [NotNull]
        [Browsable(false)]
        public Guid DeliveryID
        {
            get => m_gDeliveryID;
            set => SetValue(ref m_gDeliveryID, value, nameof(DeliveryID));
        }

        [NotNull]
        [Browsable(false)]
        public int SortOrder
        {
            get => m_intSortOrder;
            set => SetValue(ref m_intSortOrder, value, nameof(SortOrder));
        }

        [DisplayName("Barcode")]
        public string Barcode
        {
            get => m_strBarcode;
            // The parsed Barcode is refreshed only when SetValue returns true, so assigning the
            // same string again does not parse it again. Null or empty clears the cache, and then
            // GetQuantity and Equals cannot use the barcode.
            set
            {
                if (SetValue(ref m_strBarcode, value, nameof(Barcode)))
                {
                    if (string.IsNullOrEmpty(m_strBarcode))
                    {
                        m_bDecodedBarcode = null;
                    }
                    else
                    {
                        m_bDecodedBarcode = new Barcode(m_strBarcode);
                    }
                }
            }
        }

        [Browsable(false)]
        public int? WorkOrderID
        {
            get => m_intWorkOrderID;
            set => SetValue(ref m_intWorkOrderID, value, nameof(WorkOrderID));
        }

        [DisplayName("Work Order")]
        public string WorkOrder
        {
            get => m_strWorkOrder;
            set => SetValue(ref m_strWorkOrder, value, nameof(WorkOrder));
        }


        [DisplayName("PWOC ID")]
        public int? ProductionWorkOrderContractID
        {
            get => m_intProductionWorkOrderContractID;
            set => SetValue(ref m_intProductionWorkOrderContractID, value, nameof(ProductionWorkOrderContractID));
        }

        [DisplayName("Quantity")]
        [Helpers.FieldTranslator(typeof(Converters.QuantityFormatterValueConverter))]
        public double? Quantity
        {
            get => m_dblQuantity;
            set => SetValue(ref m_dblQuantity, value, nameof(Quantity));
        }

        [DisplayName("Process")]
        [Helpers.FieldTranslator(typeof(Converters.DatabaseProcessIDValueConverter))]
        public int? ProcessID
        {
            get => m_intProcessID;
            set => SetValue(ref m_intProcessID, value, nameof(ProcessID));
        }

        [DisplayName("Item")]
        public string Item
        {
            get => m_strItem;
            set => SetValue(ref m_strItem, value, nameof(Item));
        }

        [NotNull]
        [Browsable(false)]
        public bool Resolved
        {
            get => m_blnResolved;
            set
            {
                // Disposition is computed from Resolved and ResolveError and has no setter, so its
                // listeners are told here whenever Resolved really changes.
                if (SetValue(ref m_blnResolved, value, nameof(Resolved)))
                {
                    NotifyPropertyChanged(nameof(Disposition));
                }
            }
        }

        [Browsable(false)]
        public string ResolveError
        {
            get => m_strResolveError;
            set
            {
                // Disposition also reads this value, so a change here must raise a Disposition
                // notification too.
                if (SetValue(ref m_strResolveError, value, nameof(ResolveError)))
                {
                    NotifyPropertyChanged(nameof(Disposition));
                }
            }
        }

        [DisplayName("Desc")]
        public string Description
        {
            get => m_strDescription;
            set => SetValue(ref m_strDescription, value, nameof(Description));
        }

        [DisplayName("Length")]
        [Helpers.FieldTranslator(typeof(Converters.LengthFormatterValueConverter))]
        public double? Length
        {
            get => m_dblLength;
            set => SetValue(ref m_dblLength, value, nameof(Length));
        }

        [DisplayName("Width")]
        [Helpers.FieldTranslator(typeof(Converters.LengthFormatterValueConverter))]
        public double? Width
        {
            get => m_dblWidth;
            set => SetValue(ref m_dblWidth, value, nameof(Width));
        }

        [DisplayName("Weight")]
        [Helpers.FieldTranslator(typeof(Converters.WeightFormatterValueConverter))]
        public double? Weight
        {
            get => m_dblWeight;
            set => SetValue(ref m_dblWeight, value, nameof(Weight));
        }

        [DisplayName("Finish")]
        public string PaintFinish
        {
            get => m_strPaintFinish;
            set => SetValue(ref m_strPaintFinish, value, nameof(PaintFinish));
        }

        [Browsable(false)]
        public int? PhaseID
        {
            get => m_intPhaseID;
            set => SetValue(ref m_intPhaseID, value, nameof(PhaseID));
        }

        [DisplayName("Phase")]
        public string Phase
        {
            get => m_strPhase;
            set => SetValue(ref m_strPhase, value, nameof(Phase));
        }

        [Browsable(false)]
        public int? ContractID
        {
            get => m_intContractID;
            set => SetValue(ref m_intContractID, value, nameof(ContractID));
        }

        [DisplayName("Contract")]
        public string Contract
        {
            get => m_strContract;
            set => SetValue(ref m_strContract, value, nameof(Contract));
        }

        [Browsable(false)]
        public int? MarkID
        {
            get => m_intMarkID;
            set => SetValue(ref m_intMarkID, value, nameof(MarkID));
        }

        [DisplayName("Mark")]
        public string Mark
        {
            get => m_strMark;
            set => SetValue(ref m_strMark, value, nameof(Mark));
        }

        [Browsable(false)]
        public int? MarkItemID
        {
            get => m_intMarkItemID;
            set => SetValue(ref m_intMarkItemID, value, nameof(MarkItemID));
        }

        [DisplayName("Mark Item")]
        public string MarkItem
        {
            get => m_strMarkItem;
            set => SetValue(ref m_strMarkItem, value, nameof(MarkItem));
        }

        [Browsable(false)]
        public int? LotID
        {
            get => m_intLotID;
            set => SetValue(ref m_intLotID, value, nameof(LotID));
        }

        [DisplayName("Lot")]
        public string Lot
        {
            get => m_strLot;
            set => SetValue(ref m_strLot, value, nameof(Lot));
        }

        [Browsable(false)]
        public int? BundleID
        {
            get => m_intBundleID;
            set => SetValue(ref m_intBundleID, value, nameof(BundleID));
        }

        [DisplayName("Bundle")]
        public string Bundle
        {
            get => m_strBundle;
            set => SetValue(ref m_strBundle, value, nameof(Bundle));
        }

        /// <summary>
        /// True for rows taken from the server (UpdateFromWebService and the first FromWebService),
        /// false for new scans and search results.
        /// </summary>
        [NotNull]
        [Browsable(false)]
        public bool Uploaded
        {
            get => m_blnUploaded;
            set => SetValue(ref m_blnUploaded, value, nameof(Uploaded));
        }

        /// <summary>
        /// [Ignore] keeps this computed value out of the SQLite table.
        /// </summary>
        [Ignore]
        [Browsable(false)]
        public ItemDispositionEnum Disposition
        {
            get
            {
                // Resolved outranks an error: a row with Resolved true and a leftover ResolveError
                // still reports Resolved. Otherwise a non-empty error gives Errored, and null or
                // empty gives Unresolved.
                if (m_blnResolved)
                {
                    return ItemDispositionEnum.Resolved;
                }

                if (!string.IsNullOrEmpty(m_strResolveError))
                {
                    return ItemDispositionEnum.Errored;
                }

                return ItemDispositionEnum.Unresolved;
            }
        }

        /// <summary>
        /// Leaves every field at its default; the FromWebService factories use it through object
        /// initializers.
        /// </summary>
        public DeliveryItem() { }

        /// <summary>
        /// The row and its children are written while holding Database.SyncRoot, so other code
        /// locking on it cannot run between the two saves. AcceptChanges runs after the lock is
        /// released, and only if both saves return without throwing.
        /// </summary>
        public void Save()
        {
            lock (Database.SyncRoot)
            {
                Database.Save(this);
                SaveChildren(GetType());
            }
            AcceptChanges();
        }

        /// <summary>
        /// Builds an item from a scan. Fields are written directly, so no SetValue calls or
        /// notifications happen, which is why the barcode is parsed by hand below. SortOrder stays
        /// 0 unless the caller sets it, and Uploaded is false.
        /// </summary>
        public DeliveryItem(Guid gDeliveryID, string strBarcode, int intProductionWorkOrderContractID, double dblQuantity)
        {
            m_gID = Guid.NewGuid();
            m_gDeliveryID = gDeliveryID;
            m_strBarcode = strBarcode;
            m_intProductionWorkOrderContractID = intProductionWorkOrderContractID;
            m_dblQuantity = dblQuantity;
            m_intProcessID = default(int?);
            m_strItem = null;
            m_blnResolved = false;
            m_strResolveError = null;
            m_strDescription = null;
            m_dblLength = null;
            m_dblWidth = null;
            m_dblWeight = null;
            m_strPaintFinish = null;
            m_intWorkOrderID = null;
            m_strWorkOrder = null;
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

            // Mirrors the Barcode setter: a null or empty barcode leaves the parsed cache null.
            if (!string.IsNullOrEmpty(m_strBarcode))
            {
                m_bDecodedBarcode = new Barcode(m_strBarcode);
            }
        }

        /// <summary>
        /// Copies the stored values for sending; DeliveryID, ResolveError and Uploaded are not part
        /// of the copy, and the barcode goes as the raw string only.
        /// </summary>
        public WebService.DeliveryItem ToWebService()
        {
            return new WebService.DeliveryItem
            {
                ID = m_gID,
                SortOrder = m_intSortOrder,
                Barcode = m_strBarcode,
                ProductionWorkOrderContractID = m_intProductionWorkOrderContractID,
                Quantity = m_dblQuantity,
                ProcessID = m_intProcessID,
                Item = m_strItem,
                Resolved = m_blnResolved,
                Description = m_strDescription,
                Length = m_dblLength,
                Width = m_dblWidth,
                Weight = m_dblWeight,
                PaintFinish = m_strPaintFinish,
                WorkOrderID = m_intWorkOrderID,
                WorkOrder = m_strWorkOrder,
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
        /// Keeps input order; an empty sequence gives an empty list.
        /// </summary>
        public static List<WebService.DeliveryItem> ToWebService(IEnumerable<DeliveryItem> ieItems)
        {
            List<WebService.DeliveryItem> lwdiReturn = new List<WebService.DeliveryItem>();
            foreach (DeliveryItem diItem in ieItems)
            {
                lwdiReturn.Add(diItem.ToWebService());
            }
            return lwdiReturn;
        }

        /// <summary>
        /// Uses the property setters so each changed value raises its notification and a new
        /// barcode is parsed. ID is replaced by the server's, DeliveryID is kept, and Uploaded is
        /// set last to record that the row matches the server.
        /// </summary>
        public void UpdateFromWebService(WebService.DeliveryItem wdiItem)
        {
            ID = wdiItem.ID;
            SortOrder = wdiItem.SortOrder;
            Barcode = wdiItem.Barcode;
            ProductionWorkOrderContractID = wdiItem.ProductionWorkOrderContractID;
            Quantity = wdiItem.Quantity;
            ProcessID = wdiItem.ProcessID;
            Item = wdiItem.Item;
            Resolved = wdiItem.Resolved;
            ResolveError = wdiItem.ResolveError;
            Description = wdiItem.Description;
            Length = wdiItem.Length;
            Width = wdiItem.Width;
            Weight = wdiItem.Weight;
            PaintFinish = wdiItem.PaintFinish;
            WorkOrderID = wdiItem.WorkOrderID;
            WorkOrder = wdiItem.WorkOrder;
            PhaseID = wdiItem.PhaseID;
            Phase = wdiItem.Phase;
            ContractID = wdiItem.ContractID;
            Contract = wdiItem.Contract;
            MarkID = wdiItem.MarkID;
            Mark = wdiItem.Mark;
            MarkItemID = wdiItem.MarkItemID;
            MarkItem = wdiItem.MarkItem;
            LotID = wdiItem.LotID;
            Lot = wdiItem.Lot;
            BundleID = wdiItem.BundleID;
            Bundle = wdiItem.Bundle;
            Uploaded = true;
        }

        /// <summary>
        /// Builds a row from a server copy for the given delivery. Most values go straight into
        /// fields; ResolveError and ContractID through Bundle go through their setters on the new
        /// object.
        /// </summary>
        public static DeliveryItem FromWebService(Guid gDeliveryID, WebService.DeliveryItem wdiItem)
        {
            return new DeliveryItem
            {
                m_gID = wdiItem.ID,
                m_gDeliveryID = gDeliveryID,
                m_intSortOrder = wdiItem.SortOrder,
                m_strBarcode = wdiItem.Barcode,
                m_intProductionWorkOrderContractID = wdiItem.ProductionWorkOrderContractID,
                m_dblQuantity = wdiItem.Quantity,
                m_intProcessID = wdiItem.ProcessID,
                m_strItem = wdiItem.Item,
                m_blnResolved = wdiItem.Resolved,
                ResolveError = wdiItem.ResolveError,
                m_strDescription = wdiItem.Description,
                m_dblLength = wdiItem.Length,
                m_dblWidth = wdiItem.Width,
                m_dblWeight = wdiItem.Weight,
                m_strPaintFinish = wdiItem.PaintFinish,
                m_intWorkOrderID = wdiItem.WorkOrderID,
                m_strWorkOrder = wdiItem.WorkOrder,
                m_intPhaseID = wdiItem.PhaseID,
                m_strPhase = wdiItem.Phase,
                ContractID = wdiItem.ContractID,
                Contract = wdiItem.Contract,
                MarkID = wdiItem.MarkID,
                Mark = wdiItem.Mark,
                MarkItemID = wdiItem.MarkItemID,
                MarkItem = wdiItem.MarkItem,
                LotID = wdiItem.LotID,
                Lot = wdiItem.Lot,
                BundleID = wdiItem.BundleID,
                Bundle = wdiItem.Bundle,
                m_blnUploaded = true
            };
        }

        /// <summary>
        /// Builds a row from a search result rather than a scan: a fresh ID, no barcode, SortOrder
        /// 0, already resolved with no error, and Uploaded false so it still has to be sent.
        /// </summary>
        public static DeliveryItem FromWebService(Guid gDeliveryID, ItemSearchResult isrItem)
        {
            return new DeliveryItem
            {
                m_gID = Guid.NewGuid(),
                m_gDeliveryID = gDeliveryID,
                m_intSortOrder = 0,
                m_strBarcode = null,
                m_intProductionWorkOrderContractID = isrItem.ProductionWorkOrderContractID,
                m_dblQuantity = isrItem.Quantity,
                m_intProcessID = isrItem.ProcessID,
                m_strItem = isrItem.Item,
                m_blnResolved = true,
                ResolveError = null,
                m_strDescription = isrItem.Description,
                m_dblLength = isrItem.Length,
                m_dblWidth = isrItem.Width,
                m_dblWeight = isrItem.Weight,
                m_strPaintFinish = isrItem.PaintFinish,
                m_intWorkOrderID = isrItem.WorkOrderID,
                m_strWorkOrder = isrItem.WorkOrder,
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

        /// <summary>
        /// Compares by SortOrder only, so two items with the same sort order compare as 0 whatever
        /// their content; other must not be null.
        /// </summary>
        public int CompareTo(DeliveryItem other)
        {
            return m_intSortOrder.CompareTo(other.m_intSortOrder);
        }

        /// <summary>
        /// Prefers the stored Quantity, truncated toward zero (2.9 gives 2), then the quantity
        /// parsed from the barcode, and returns 0 when neither is known.
        /// </summary>
        public int GetQuantity()
        {
            if (m_dblQuantity != null)
                return (int)m_dblQuantity.Value;

            if (m_bDecodedBarcode != null)
            {
                if (m_bDecodedBarcode.Quantity != null)
                    return m_bDecodedBarcode.Quantity.Value;
            }

            return 0;
        }

        /// <summary>
        /// Rewrites the barcode only when the parsed one carries both a quantity and a contract ID,
        /// so it stays in step with the new quantity; other barcodes are kept as scanned. Example:
        /// contract ID 1234 and intQuantity 5 give C1234Q5, which the Barcode setter parses again.
        /// Quantity is set in every case.
        /// </summary>
        public void SetQuantity(int intQuantity)
        {
            if (m_bDecodedBarcode != null &&
                m_bDecodedBarcode.Quantity != null &&
                m_bDecodedBarcode.ProductionWorkOrderContractID != null)
            {
                Barcode = $"C{m_bDecodedBarcode.ProductionWorkOrderContractID.Value}Q{intQuantity}";
            }

            Quantity = intQuantity;
        }

        /// <summary>
        /// Treats two items as the same line when they point to the same production work order
        /// contract. Both arguments must be non-null. An item with neither a contract ID nor a
        /// barcode never matches, not even itself.
        /// </summary>
        public static bool Equals(DeliveryItem diLeft, DeliveryItem diRight)
        {
            int? intLeftPWOC = diLeft.ProductionWorkOrderContractID;
            if (!intLeftPWOC.HasValue && string.IsNullOrEmpty(diLeft.Barcode))
            {
                return false;
            }

            int? intRightPWOC = diRight.ProductionWorkOrderContractID;
            if (!intRightPWOC.HasValue && string.IsNullOrEmpty(diRight.Barcode))
            {
                return false;
            }

            // A missing contract ID is taken from the parsed barcode. Example: left has 42, right
            // has none but a barcode parsed to 42, so the result is true; if the barcode yields no
            // ID the result is false.
            if (!intLeftPWOC.HasValue)
            {
                intLeftPWOC = diLeft.m_bDecodedBarcode?.ProductionWorkOrderContractID;
            }

            if (!intRightPWOC.HasValue)
            {
                intRightPWOC = diRight.m_bDecodedBarcode?.ProductionWorkOrderContractID;
            }

            if (!intLeftPWOC.HasValue || !intRightPWOC.HasValue)
            {
                return false;
            }

            // Both sides have values here, so this compares the two IDs by value.
            return object.Equals(intLeftPWOC, intRightPWOC);
        }
    }
}
