/*
 * A loaded item with its barcode, resolve result, measures and the IDs and names of its work
 * order, phase, contract, mark, mark item, lot and bundle. Sync brings a destination list in line
 * with a source list keyed by ID: matched items are updated in place through UpdateFrom, unmatched
 * ones are removed, and source items new to the destination are appended, so retained destination
 * objects keep their identity.
 */
using System;
using System.Collections.Generic;

namespace SyveTro.Models
{
	public class LoadingItem
	{
		public Guid ID { get; set; }
		public int SortOrder { get; set; }
		public string Barcode { get; set; }
		public string Item { get; set; }
		public bool Resolved { get; set; }
		public string ResolveError { get; set; }
		public string Description { get; set; }
		public int? ProductionWorkOrderContractID { get; set; }
		public double? Quantity { get; set; }
		public int? WorkOrderID { get; set; }
		public string WorkOrder { get; set; }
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
		/// Copies every property, ID included; Sync calls this only on items whose IDs already
		/// match.
		/// </summary>
		internal void UpdateFrom(LoadingItem liItem)
		{
			this.ID = liItem.ID;
			this.SortOrder = liItem.SortOrder;
			this.Barcode = liItem.Barcode;
			this.Item =  liItem.Item;
			this.Resolved = liItem.Resolved;
			this.ResolveError = liItem.ResolveError;
			this.Description = liItem.Description;
			this.ProductionWorkOrderContractID = liItem.ProductionWorkOrderContractID;
			this.Quantity = liItem.Quantity;
			this.WorkOrderID = liItem.WorkOrderID;
			this.WorkOrder = liItem.WorkOrder;
			this.Length = liItem.Length;
			this.Width = liItem.Width;
			this.Weight = liItem.Weight;
			this.PaintFinish = liItem.PaintFinish;
			this.PhaseID = liItem.PhaseID;
			this.Phase = liItem.Phase;
			this.ContractID = liItem.ContractID;
			this.Contract = liItem.Contract;
			this.MarkID = liItem.MarkID;
			this.Mark = liItem.Mark;
			this.MarkItemID = liItem.MarkItemID;
			this.MarkItem = liItem.MarkItem;
			this.LotID = liItem.LotID;
			this.Lot = liItem.Lot;
			this.BundleID = liItem.BundleID;
			this.Bundle = liItem.Bundle;
		}

		/// <summary>
		/// Source IDs must be unique, since Dictionary.Add throws on a duplicate, and destination
		/// IDs likewise at the later Add. Example: destination {A, B} and source {B, C} end as {B
		/// updated, C}, where C is the source object itself.
		/// </summary>
		internal static void Sync(List<LoadingItem> lstDest, List<LoadingItem> lstSource)
		{
			Dictionary<Guid, LoadingItem> dicSourceRemainder = new Dictionary<Guid, LoadingItem>();
			Dictionary<Guid, LoadingItem> dicSourceAll = new Dictionary<Guid, LoadingItem>();
			List<LoadingItem> lstRemove = new List<LoadingItem>();

			foreach (LoadingItem liSource in lstSource)
				dicSourceAll.Add(liSource.ID, liSource);

			// Removals are gathered first because removing from lstDest while enumerating it would
			// throw.
			foreach (LoadingItem liDest in lstDest)
			{
				if (dicSourceAll.ContainsKey(liDest.ID))
					liDest.UpdateFrom(dicSourceAll[liDest.ID]);
				else
					lstRemove.Add(liDest);
			}

			foreach(LoadingItem liRemove in lstRemove)
			{
				lstDest.Remove(liRemove);
			}

			// After the removals every remaining destination ID is also a source ID, so this set
			// marks which source items already have a match.
			foreach (LoadingItem liDest in lstDest)
				dicSourceRemainder.Add(liDest.ID, liDest);

			// New items follow the retained ones in source order, so the final order can differ
			// from the source order; SortOrder plays no part.
			foreach (LoadingItem liSource in lstSource)
			{
				if (!dicSourceRemainder.ContainsKey(liSource.ID))
				{
					lstDest.Add(liSource);
				}
			}
		}
	}
}
