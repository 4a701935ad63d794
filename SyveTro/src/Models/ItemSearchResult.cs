/*
 * Holds one item found by a search, with its quantities, process, work order and item location.
 * Its contract, phase, lot, bundle, mark and mark-item links each appear as an ID next to matching
 * display text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyveTro.Models {
  public class ItemSearchResult {
    public int ProductionWorkOrderContractID { get; set; }
    /// <summary>
    /// Quantity and QuantityComplete are stored side by side; any remaining amount is not computed
    /// in this class.
    /// </summary>
    public double Quantity { get; set; }
    public double QuantityComplete { get; set; }
    public string ItemType { get; set; }
    public int ItemLocationID { get; set; }
    public string ItemLocation { get; set; }
    public int ContractID { get; set; }
    public string Contract { get; set; }
    public int ProcessID { get; set; }
    public string Process { get; set; }
    public int MarkID { get; set; }
    public string Mark { get; set; }
    public int? MarkItemID { get; set; }
    public string MarkItem { get; set; }
    public string Description { get; set; }
    public int? PhaseID { get; set; }
    public string Phase { get; set; }
    public int? LotID { get; set; }
    public string Lot { get; set; }
    public int? BundleID { get; set; }
    public string Bundle { get; set; }
    public int WorkOrderID { get; set; }
    public string WorkOrder { get; set; }
    public string Item { get; set; }
    public double? Length { get; set; }
    public double? Width { get; set; }
    public double? Weight { get; set; }
    public string PaintFinish { get; set; }

  }
}
