/*
 * Carries one inventory line returned by a search, with its location, contract and work-order
 * links, measures, price, quantity and supplier data. ToItemInventoryTransferLine turns this line
 * into a transfer line.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyveTro.Models {
  public class ItemInventorySearchResultLine {
    public int ItemInventoryTrackingGuidID { get; set; }
    public int ItemID { get; set; }
    public string Name { get; set; }
    public int FacilityID { get; set; }
    public int? ContractID { get; set; }
    public int? PhaseID { get; set; }
    public int? LotID { get; set; }
    public int? ContractBundleID { get; set; }
    public int ItemLocationID { get; set; }
    public int? ProductionWorkOrderContractID { get; set; }
    public int? ProductionWorkOrderID { get; set; }
    public int ItemInventoryID { get; set; }
    public int ItemInventoryPropertyID { get; set; }
    public int ItemTransactionTypeID { get; set; }
    public int ItemClassificationID { get; set; }
    public int ItemReservationID { get; set; }
    public string TrackingNumber { get; set; }
    public int Sequence { get; set; }
    public int UnitID { get; set; }
    public double Length { get; set; }
    public double Width { get; set; }
    public double Weight { get; set; }
    public double Area { get; set; }
    public double UnitPrice { get; set; }
    /// <summary>
    /// Quantity and Value are doubles, so sums over many lines can carry small rounding errors.
    /// </summary>
    public double Quantity { get; set; }
    public double Value { get; set; }
    public int Instance { get; set; }
    public int? SupplierID { get; set; }
    public int CurrencyID { get; set; }
    public string Currency { get; set; }
    public int? CostCodeID { get; set; }
    public string YardReference { get; set; }
    public string PurchaseOrder { get; set; }
    public string Receipt { get; set; }

    /// <summary>
    /// Builds a new transfer line through that type's copying constructor, so each call returns a
    /// fresh object. A null SupplierID or CostCodeID on this line becomes 0 on the result.
    /// </summary>
    public ItemInventoryTransferLine ToItemInventoryTransferLine() {
      return new ItemInventoryTransferLine(this);
    }

  }
}
