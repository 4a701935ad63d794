/*
 * Models one line on a delivery, pairing each referenced ID with its display text. It can also
 * bring a list of such lines into step with a source list. Sync matches lines on their Guid ID:
 * matching lines are updated in place, lines missing from the source are dropped, and new source
 * lines are appended. UpdateFrom performs the per-line copy that Sync relies on.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace SyveTro.Models {
  public class DeliveryItem {
    public Guid ID { get; set; }
    public int SortOrder { get; set; }
    public string Barcode { get; set; }
    public int? ItemLocationID { get; set; }
    public int? WorkOrderID { get; set; }
    public string WorkOrder { get; set; }
    public int? ProductionWorkOrderContractID { get; set; }
    public double? Quantity { get; set; }
    public int? ProcessID { get; set; }
    public string Item { get; set; }
    public bool Resolved { get; set; }
    public string ResolveError { get; set; }
    public string Description { get; set; }
    public double? Length { get; set; }
    public double? Width { get; set; }
    public double? Weight { get; set; }
    public string PaintFinish { get; set; }
    public int? PhaseID { get; set; }
    public string Phase { get; set; }
    public int? ContractID { get; set; }
    public string Contract { get; set; }
    public int? MarkID { get; set; }
    public string Mark { get; set; }
    public int? MarkItemID { get; set; }
    public string MarkItem { get; set; }
    public int? LotID { get; set; }
    public string Lot { get; set; }
    public int? BundleID { get; set; }
    public string Bundle { get; set; }

    /// <summary>
    /// Copies every field, ID included, from the given item onto this one, taking strings and
    /// nullable values exactly as they are.
    /// </summary>
    internal void UpdateFrom( DeliveryItem diItem ) {
      this.ID = diItem.ID;
      this.SortOrder = diItem.SortOrder;
      this.Barcode = diItem.Barcode;
      this.ItemLocationID = diItem.ItemLocationID;
      this.WorkOrderID = diItem.WorkOrderID;
      this.WorkOrder = diItem.WorkOrder;
      this.ProductionWorkOrderContractID = diItem.ProductionWorkOrderContractID;
      this.Quantity = diItem.Quantity;
      this.ProcessID = diItem.ProcessID;
      this.Item = diItem.Item;
      this.Resolved = diItem.Resolved;
      this.ResolveError = diItem.ResolveError;
      this.Description = diItem.Description;
      this.Length = diItem.Length;
      this.Width = diItem.Width;
      this.Weight = diItem.Weight;
      this.PaintFinish = diItem.PaintFinish;
      this.PhaseID = diItem.PhaseID;
      this.Phase = diItem.Phase;
      this.ContractID = diItem.ContractID;
      this.Contract = diItem.Contract;
      this.MarkID = diItem.MarkID;
      this.Mark = diItem.Mark;
      this.MarkItemID = diItem.MarkItemID;
      this.MarkItem = diItem.MarkItem;
      this.LotID = diItem.LotID;
      this.Lot = diItem.Lot;
      this.BundleID = diItem.BundleID;
      this.Bundle = diItem.Bundle;
      return;
    }

    /// <summary>
    /// Afterwards lstDest holds the same IDs as lstSource. Kept items remain the original objects,
    /// updated and in their old order. New source items follow at the end, in source order, as the
    /// same object references. Example: dest A,B with source B,C ends as B (updated), then C.
    /// </summary>
    internal static void Sync(List<DeliveryItem> lstDest, List<DeliveryItem> lstSource) {
      Dictionary<Guid, DeliveryItem> dicDestItemsRemaining = new Dictionary<Guid, DeliveryItem>();
      Dictionary<Guid, DeliveryItem> dicSourceItemsByID = new Dictionary<Guid, DeliveryItem>();
      List<DeliveryItem> lstItemsToRemove = new List<DeliveryItem>();

      // Index Source Items by ID
      foreach (DeliveryItem dpItem in lstSource) {
        // Dictionary.Add throws ArgumentException if two source items share an ID, so source IDs
        // must be unique.
        dicSourceItemsByID.Add(dpItem.ID, dpItem);
      }

      // Check
      foreach (DeliveryItem diItem in lstDest) { 
        // Items to drop are only collected here, because removing from lstDest inside this loop
        // would break its enumerator.
        if (dicSourceItemsByID.ContainsKey(diItem.ID) == true) {
          diItem.UpdateFrom(dicSourceItemsByID[diItem.ID]);
        } else { 
          lstItemsToRemove.Add(diItem);
        }
      }

      foreach (DeliveryItem diItem in lstItemsToRemove) { 
        lstDest.Remove(diItem);
      }

      // Index Dest Items by ID
      foreach (DeliveryItem dpItem in lstDest) { 
        // This index is built after the removals, so it holds only kept items; duplicate IDs in
        // the destination would also throw here.
        dicDestItemsRemaining.Add(dpItem.ID, dpItem);
      }

      foreach (DeliveryItem dpItem in lstSource) { 
        if (dicDestItemsRemaining.ContainsKey(dpItem.ID) == false ) { 
          lstDest.Add(dpItem);
        }
      }
      return;
    }
  }
}
