/*
 * Wraps a search result returned by the SyveTro layer in a read-only, display-oriented copy. Its
 * constructor copies each value across once, and the get-only properties then never change.
 * Attributes on the properties drive how a property-aware view such as a grid shows them:
 * DisplayName sets the caption, Browsable(false) hides numeric keys, and FieldTranslator attaches
 * a formatter for measured values.
 */
using System.ComponentModel;
using lansavik.WorkshopAssistant.Helpers;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class ItemSearchResult
    {
        /// <summary>
        /// The DisplayName text is the caption shown in place of the property name, so changing it
        /// changes the visible heading but not the binding path.
        /// </summary>
        [DisplayName("PWOC ID")]
        public int ProductionWorkOrderContractID { get; }

        [DisplayName("Quantity")]
        public double Quantity { get; }

        [DisplayName("QuantityComplete")]
        public double QuantityComplete { get; }

        [DisplayName("Item Type")]
        public string ItemType { get; }

        /// <summary>
        /// Each hidden ID is paired with the readable name that follows it, so the key stays
        /// reachable in code while only the text is shown.
        /// </summary>
        [Browsable(false)]
        public int ItemLocationID { get; }

        [DisplayName("Item Loc")]
        public string ItemLocation { get; }

        [Browsable(false)]
        public int ContractID { get; }

        [DisplayName("Contract")]
        public string Contract { get; }

        [Browsable(false)]
        public int ProcessID { get; }

        [DisplayName("Process")]
        public string Process { get; }

        [Browsable(false)]
        public int MarkID { get; }

        [DisplayName("Mark")]
        public string Mark { get; }

        /// <summary>
        /// MarkItemID, PhaseID, LotID and BundleID are nullable here and are passed through
        /// unchanged, so a null key means the source had none and the matching text column may be
        /// empty.
        /// </summary>
        [Browsable(false)]
        public int? MarkItemID { get; }

        [DisplayName("Mark Item")]
        public string MarkItem { get; }

        [Browsable(false)]
        public int? PhaseID { get; }

        [DisplayName("Desc")]
        public string Description { get; }

        [DisplayName("Phase")]
        public string Phase { get; }

        [Browsable(false)]
        public int? LotID { get; }

        [DisplayName("Lot")]
        public string Lot { get; }

        [Browsable(false)]
        public int? BundleID { get; }

        [DisplayName("Bundle")]
        public string Bundle { get; }

        [Browsable(false)]
        public int WorkOrderID { get; }

        [DisplayName("Work Order")]
        public string WorkOrder { get; }

        [DisplayName("Item")]
        public string Item { get; }

        /// <summary>
        /// Length and Width share the length formatter and Weight uses the weight formatter; the
        /// stored value stays a raw nullable double, and only its presentation goes through the
        /// converter.
        /// </summary>
        [DisplayName("Length"), FieldTranslator(typeof(Converters.LengthFormatterValueConverter))]
        public double? Length { get; }

        [DisplayName("Width"), FieldTranslator(typeof(Converters.LengthFormatterValueConverter))]
        public double? Width { get; }

        [DisplayName("Weight"), FieldTranslator(typeof(Converters.WeightFormatterValueConverter))]
        public double? Weight { get; }

        [DisplayName("Finish")]
        public string PaintFinish { get; }

        /// <summary>
        /// Copies every value from the SyveTro result one-to-one with no conversion, so units and
        /// nulls are exactly as received; a null argument throws on the first member access.
        /// </summary>
        public ItemSearchResult(SyveTro.Models.ItemSearchResult isrResult)
        {
            ProductionWorkOrderContractID = isrResult.ProductionWorkOrderContractID;
            Quantity = isrResult.Quantity;
            QuantityComplete = isrResult.QuantityComplete;
            ItemType = isrResult.ItemType;
            ItemLocationID = isrResult.ItemLocationID;
            ItemLocation = isrResult.ItemLocation;
            ContractID = isrResult.ContractID;
            Contract = isrResult.Contract;
            ProcessID = isrResult.ProcessID;
            Process = isrResult.Process;
            MarkID = isrResult.MarkID;
            Mark = isrResult.Mark;
            MarkItemID = isrResult.MarkItemID;
            MarkItem = isrResult.MarkItem;
            Description = isrResult.Description;
            PhaseID = isrResult.PhaseID;
            Phase = isrResult.Phase;
            LotID = isrResult.LotID;
            Lot = isrResult.Lot;
            BundleID = isrResult.BundleID;
            Bundle = isrResult.Bundle;
            WorkOrderID = isrResult.WorkOrderID;
            WorkOrder = isrResult.WorkOrder;
            Item = isrResult.Item;
            Length = isrResult.Length;
            Width = isrResult.Width;
            Weight = isrResult.Weight;
            PaintFinish = isrResult.PaintFinish;
        }
    }
}
