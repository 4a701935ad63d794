/*
 * Holds one photo attached to a delivery, with its order, MIME type, bytes and row version. It
 * also reconciles a list of photos with a source list by Guid ID: matching photos are updated in
 * place, photos absent from the source are removed, and new ones are appended.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace SyveTro.Models {
  public class DeliveryPhoto {
    public Guid ID { get; set; }
    public int SortOrder { get; set; }
    public string MimeType { get; set; }
    public byte[] PhotoBytes { get; set; }
    public long? RowVersion { get; set; }

    internal void UpdateFrom(DeliveryPhoto dpPhoto) {
      this.ID = dpPhoto.ID;
      this.SortOrder = dpPhoto.SortOrder;
      this.MimeType = dpPhoto.MimeType;

      // A null PhotoBytes in the source keeps the bytes already held, so a source sent without
      // image data does not erase a photo. Every other field is overwritten.
      if ( dpPhoto.PhotoBytes != null ) {
        this.PhotoBytes = dpPhoto.PhotoBytes;
      }
      this.RowVersion = dpPhoto.RowVersion; 
      return;

    }

    /// <summary>
    /// Source IDs must be unique, or Add throws. Kept photos retain their position and new ones are
    /// appended in source order. Example: dest P1,P2 with source P2,P3 ends as P2, P3.
    /// </summary>
    internal static void Sync(List<DeliveryPhoto> lstDest, List<DeliveryPhoto> lstSource) {

      Dictionary<Guid, DeliveryPhoto> dicDestPhotosRemaining = new Dictionary<Guid, DeliveryPhoto>();
      Dictionary<Guid, DeliveryPhoto> dicSourcePhotosByIndex = new Dictionary<Guid, DeliveryPhoto>();
      List<DeliveryPhoto> lstItemsToRemove = new List<DeliveryPhoto>();

      // Index Source Photos by ID
      foreach (DeliveryPhoto dpPhoto in lstSource) {
        dicSourcePhotosByIndex.Add( dpPhoto.ID, dpPhoto );
      }

      // Check
      foreach (DeliveryPhoto dpPhoto in lstDest) {
        if (dicSourcePhotosByIndex.ContainsKey(dpPhoto.ID) == true) {
          dpPhoto.UpdateFrom(dicSourcePhotosByIndex[dpPhoto.ID]);
        } else {
          lstItemsToRemove.Add(dpPhoto);
        }
      }

      foreach (DeliveryPhoto dpPhoto in lstItemsToRemove) {
        lstDest.Remove(dpPhoto);
      }

      // Index Dest Photos by ID
      foreach (DeliveryPhoto dpPhoto in lstDest) {
        dicDestPhotosRemaining.Add(dpPhoto.ID, dpPhoto);
      }

      foreach (DeliveryPhoto dpPhoto in lstSource) {
        if (dicDestPhotosRemaining.ContainsKey(dpPhoto.ID) == false) {
          lstDest.Add(dpPhoto);
        }
      }
      return;
    }

  }
}
