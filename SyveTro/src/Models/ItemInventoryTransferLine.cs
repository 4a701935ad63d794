/*
 * Describes one line of an inventory transfer: the item, its location, tracking, unit, measures,
 * price, reservation and credit details. It can be built empty and filled property by property, or
 * made from a search result line. Building from a search result copies only the fields both types
 * share and leaves the rest at their defaults.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace SyveTro.Models {
  public class ItemInventoryTransferLine {
    public int TransactionLineID { get; set; }
    public int ItemTransactionTypeID { get; set; }
    public int Isintoinventory { get; set; }
    public int Sequence { get; set; }
    public int ItemID { get; set; }
    public int? MarkID { get; set; }
    public int? MarkItemID { get; set; }
    public int? ContractMarkPhaseLotID { get; set; }
    public int? ContractMarkPhaseLotItemID { get; set; }
    public int? FacilityID { get; set; }
    public int ItemLocationID { get; set; }
    public string YardReference { get; set; }
    public int ItemClassificationID { get; set; }
    public int CostCodeID { get; set; }
    public int UnitID { get; set; }
    public string CastReference { get; set; }
    public string TrackingNumber { get; set; }
    public int ItemInventoryPropertyID { get; set; }
    public string CEMark { get; set; }
    public int SupplierID { get; set; }
    public string PurchaseOrder { get; set; }
    public string Receipt { get; set; }
    public bool? IsOffcut { get; set; }
    public double? Length { get; set; }
    public double? Width { get; set; }
    public double? Weight { get; set; }
    public double? Area { get; set; }
    public double UnitPrice { get; set; }
    public int CurrencyID { get; set; }
    public string Currency { get; set; }
    public double Quantity { get; set; }
    public double Value { get; set; }
    public string Name { get; set; }
    public int? ItemReservationID { get; set; }
    public string Allocation { get; set; }
    public byte? ReservationType { get; set; }
    public int? ProductionWorkOrderID { get; set; }
    public int? ItemInventoryShapeID { get; set; }
    public int? Instance { get; set; }
    public int? ItemInventoryTrackingGuidID { get; set; }
    public int? ItemInventoryID { get; set; }
    public int? ItemSiteInventoryID { get; set; }
    public int? CanEditCreditInfo { get; set; }
    public int? HasCreditLine { get; set; }
    public int? CreditContractID { get; set; }
    public int? CreditPhaseID { get; set; }
    public double? Original_UnitPrice { get; set; }
    public double? Original_ContractID { get; set; }
    public int? CreditTransactionLineID { get; set; }
    public DateTime? ReceiptDate { get; set; }
    public string CuttingPlan { get; set; }

    /// <summary>
    /// Leaves every field at its default: 0 for ints and doubles, null for strings and nullable
    /// values.
    /// </summary>
    public ItemInventoryTransferLine() { }

    /// <summary>
    /// Copies the shared fields from a search result; a null argument throws on the first read.
    /// Fields the search line lacks, such as MarkID, CastReference, IsOffcut and the credit fields,
    /// stay unset.
    /// </summary>
    public ItemInventoryTransferLine( ItemInventorySearchResultLine isrlLine ) {
      // Here and for FacilityID, ItemInventoryID, ItemReservationID and Instance, a nullable
      // target takes a non-nullable source. Lines built this way therefore have these set,
      // possibly to 0, never null.
      this.ItemInventoryTrackingGuidID = isrlLine.ItemInventoryTrackingGuidID;
      this.ItemID = isrlLine.ItemID;
      this.Name = isrlLine.Name;
      this.FacilityID = isrlLine.FacilityID;
      this.ItemLocationID = isrlLine.ItemLocationID;
      this.ProductionWorkOrderID = isrlLine.ProductionWorkOrderID;
      this.ItemInventoryID = isrlLine.ItemInventoryID;
      this.ItemInventoryPropertyID = isrlLine.ItemInventoryPropertyID;
      this.ItemTransactionTypeID = isrlLine.ItemTransactionTypeID;
      this.ItemClassificationID = isrlLine.ItemClassificationID;
      this.ItemReservationID = isrlLine.ItemReservationID;
      this.TrackingNumber = isrlLine.TrackingNumber;
      this.Sequence = isrlLine.Sequence;
      this.UnitID = isrlLine.UnitID;
      // Length, Width, Weight and Area take the result's non-nullable doubles, so they are set
      // even when the result held 0.
      this.Length = isrlLine.Length;
      this.Width = isrlLine.Width;
      this.Weight = isrlLine.Weight;
      this.Area = isrlLine.Area;
      this.UnitPrice = isrlLine.UnitPrice;
      this.Quantity = isrlLine.Quantity;
      this.Value = isrlLine.Value;
      this.Instance = isrlLine.Instance;
      // SupplierID is a plain int here, so a result with SupplierID null gives a line with
      // SupplierID 0.
      this.SupplierID = isrlLine.SupplierID.GetValueOrDefault();
      this.CurrencyID = isrlLine.CurrencyID;
      this.Currency = isrlLine.Currency;
      // CostCodeID follows the same rule: null on the result becomes 0 on the line.
      this.CostCodeID = isrlLine.CostCodeID.GetValueOrDefault();
      this.YardReference = isrlLine.YardReference;
      this.PurchaseOrder = isrlLine.PurchaseOrder;
      this.Receipt= isrlLine.Receipt;

    }
  }

}
