/*
 * Header of one inventory transfer, with its type, date, references, contract and work-order
 * links, facility, and created and updated audit fields. The lines it moves are held in a list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace SyveTro.Models {
  public class ItemInventoryTransfer {
    public int? TransactionID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int ItemTransactionTypeID { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// Complete is an int rather than a bool; this class places no limit on its values.
    /// </summary>
    public int Complete { get; set; }
    public int? SupplierID { get; set; }
    public string ExternalReference { get; set; }
    public int? ItemLocationID { get; set; }
    public string YardReference { get; set; }
    public int? ItemClassificationID { get; set; }
    public int? UnitID { get; set; }
    public int? ContractID { get; set; }
    public int? PhaseID { get; set; }
    public int? MarkID { get; set; }
    public int? ProductionWorkOrderID { get; set; }
    public int? ShippingAgentID { get; set; }
    public int? EmployeeID { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// The lines list is created with the transfer and has no setter, so lines are added to or
    /// removed from this one list and it is never swapped for another.
    /// </summary>
    public List<ItemInventoryTransferLine> ItemInventoryTransferLines { get; } = new List<ItemInventoryTransferLine>();
    public string CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string UpdatedBy { get; set; }
    public DateTime UpdatedOn { get; set; }
    public int Version { get; set; }
    public int FacilityID { get; set; }
    public bool Locked { get; set; }
    public byte? Posted { get; set; }

  }

}
