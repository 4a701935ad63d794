/*
 * Holds one delivery: its destination, the people and vehicles involved, its status, notes and an
 * optional captured signature. UpdateFrom copies another Delivery onto this object, so any code
 * already holding this instance sees the new values without swapping references. Notes is never
 * null, whether the object is freshly created or updated.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Diagnostics;

namespace SyveTro.Models {
  /// <summary>
  /// In the debugger a delivery is shown as its ID, a dash, then its name.
  /// </summary>
  [DebuggerDisplay("{ID} - {Name}")]
  public class Delivery {
    public Guid ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public int SourceFacilityID { get; set; }
    public Enums.LocationTypeEnum DestLocationTypeID { get; set; }
    public int? DestFacilityID { get; set; }
    public int DestLocationID { get; set; }
    public int? EmployeeID { get; set; }
    public int ProcessID { get; set; }
    public int? TrailerID { get; set; }
    public int? ShippingAgentID { get; set; }
    public int? AddressID { get; set; }
    public int Timbers { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime? UpdatedUtc { get; set; }
    public long? RowVersion { get; set; }
    public Enums.DeliveryStatusEnum StatusID { get; set; }
    public string Notes { get; set; } = string.Empty;
    public string SignatureMimeType { get; set; }
    public byte[] SignatureBytes { get; set; }
    public string SignaturePerson { get; set; }
    public DateTime? SignatureTimestampUtc { get; set; }

    /// <summary>
    /// Overwrites every field, ID included, with the source's values. A null source throws on the
    /// first read.
    /// </summary>
    internal void UpdateFrom( Delivery dDelivery ) { 
      this.ID                 = dDelivery.ID;
      this.Name               = dDelivery.Name;
      this.Description        = dDelivery.Description;
      this.DeliveryDate       = dDelivery.DeliveryDate;
      this.SourceFacilityID   = dDelivery.SourceFacilityID;
      this.DestLocationTypeID = dDelivery.DestLocationTypeID;
      this.DestFacilityID     = dDelivery.DestFacilityID;
      this.DestLocationID     = dDelivery.DestLocationID;
      this.EmployeeID         = dDelivery.EmployeeID;
      this.ProcessID          = dDelivery.ProcessID;
      this.TrailerID          = dDelivery.TrailerID;
      this.ShippingAgentID    = dDelivery.ShippingAgentID;
      this.AddressID          = dDelivery.AddressID;
      this.Timbers            = dDelivery.Timbers;
      this.CreatedUtc         = dDelivery.CreatedUtc;
      this.UpdatedUtc         = dDelivery.UpdatedUtc;
      this.RowVersion         = dDelivery.RowVersion;
      this.StatusID           = dDelivery.StatusID;
      // A null Notes in the source is stored as an empty string.
      this.Notes              = dDelivery.Notes ?? string.Empty;

      this.SignatureMimeType = dDelivery.SignatureMimeType;
      // The signature array is shared by reference, not copied, so changing its bytes through
      // either object shows in both.
      this.SignatureBytes = dDelivery.SignatureBytes;
      this.SignaturePerson = dDelivery.SignaturePerson;
      this.SignatureTimestampUtc = dDelivery.SignatureTimestampUtc;
      return;
    }

  }
}
