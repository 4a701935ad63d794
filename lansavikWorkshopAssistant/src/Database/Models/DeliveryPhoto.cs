/*
 * Stores a photo attached to a delivery as a SQLite row and exchanges it with the SyveTro
 * web-service model. A change to sort order, MIME type or bytes clears Uploaded, and server data
 * sets it back to true, so the flag tracks whether the local copy matches the server. Image is a
 * lazy stream factory over the current bytes for display and is kept out of the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using SyveTro.Models;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class DeliveryPhoto : Row, IComparable<DeliveryPhoto>
    {
        private Guid m_gID;
        private Guid m_gDeliveryID;
        private int m_intSortOrder;
        /// <summary>
        /// Used as the type until another MIME type is assigned.
        /// </summary>
        private string m_strMimeType = "image/jpeg";
        private byte[] m_abytPhotoBytes;
        private bool m_blnUploaded;

        private ImageSource m_isImage;

        [PrimaryKey]
        [NotNull]
        public Guid ID
        {
            get => m_gID;
            set => SetValue(ref m_gID, value, nameof(ID), false);
        }

        [NotNull]
        public Guid DeliveryID
        {
            get => m_gDeliveryID;
            set => SetValue(ref m_gDeliveryID, value, nameof(DeliveryID));
        }

        [NotNull]
        public int SortOrder
        {
            get => m_intSortOrder;
            set
            {
                // Only a real change (SetValue returning true) clears Uploaded, marking the photo
                // to be sent again.
                if (SetValue(ref m_intSortOrder, value, nameof(SortOrder)))
                {
                    Uploaded = false;
                }
            }
        }

        [NotNull]
        public string MimeType
        {
            get => m_strMimeType;
            set
            {
                if (SetValue(ref m_strMimeType, value, nameof(MimeType)))
                {
                    Uploaded = false;
                }
            }
        }

        [NotNull]
        public byte[] PhotoBytes
        {
            get => m_abytPhotoBytes;
            // Unlike the other setters this does not compare values: every assignment, even of the
            // same array, marks the row dirty, clears Uploaded and replaces Image.
            set
            {
                m_abytPhotoBytes = value;
                IsDirty = true;
                NotifyPropertyChanged(nameof(PhotoBytes));
                this.Uploaded = false;
                // The factory reads the field when a stream is asked for, not when it is created,
                // and each call returns a new MemoryStream, so the image shows the latest bytes;
                // null bytes give a null stream.
                this.Image = ImageSource.FromStream(() =>
                {
                    if (m_abytPhotoBytes == null)
                    {
                        return null;
                    }

                    return new MemoryStream(m_abytPhotoBytes);
                });
            }
        }

        /// <summary>
        /// Server row version, copied unchanged in both directions.
        /// </summary>
        public Int64? RowVersion { get; set; }

        [NotNull]
        public bool Uploaded
        {
            get => m_blnUploaded;
            set => SetValue(ref m_blnUploaded, value, nameof(Uploaded));
        }

        [Ignore]
        public ImageSource Image
        {
            get => m_isImage;
            private set
            {
                m_isImage = value;
                NotifyPropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// Gives bindings an Image from the start; it yields a null stream until PhotoBytes is
        /// filled.
        /// </summary>
        public DeliveryPhoto()
        {
            Image = ImageSource.FromStream(() =>
            {
                if (m_abytPhotoBytes == null)
                {
                    return null;
                }

                return new MemoryStream(m_abytPhotoBytes);
            });
        }

        public DeliveryPhoto(Guid gDeliveryID, string strMimeType, byte[] abytPhotoBytes)
        {
            m_gID = Guid.NewGuid();
            m_gDeliveryID = gDeliveryID;
            m_strMimeType = strMimeType;
            // Goes through the setter, so the new row is marked dirty and notified.
            PhotoBytes = abytPhotoBytes;
            m_blnUploaded = false;

            Image = ImageSource.FromStream(() =>
            {
                if (m_abytPhotoBytes == null)
                {
                    return null;
                }

                return new MemoryStream(m_abytPhotoBytes);
            });
        }

        public void Save()
        {
            lock (Database.SyncRoot)
            {
                Database.Save(this);
                SaveChildren(GetType());
            }
            AcceptChanges();
        }

        public SyveTro.Models.DeliveryPhoto ToWebService()
        {
            return new SyveTro.Models.DeliveryPhoto
            {
                ID = m_gID,
                SortOrder = m_intSortOrder,
                MimeType = m_strMimeType,
                PhotoBytes = m_abytPhotoBytes,
                RowVersion = this.RowVersion
            };
        }

        public static List<SyveTro.Models.DeliveryPhoto> ToWebService(IEnumerable<DeliveryPhoto> iePhotos)
        {
            List<SyveTro.Models.DeliveryPhoto> lwdpReturn = new List<SyveTro.Models.DeliveryPhoto>();
            foreach (DeliveryPhoto dpPhoto in iePhotos)
            {
                lwdpReturn.Add(dpPhoto.ToWebService());
            }
            return lwdpReturn;
        }

        /// <summary>
        /// Uploaded is set last because the SortOrder, MimeType and PhotoBytes setters clear it.
        /// Null bytes from the server keep the local photo, and ID and DeliveryID are not changed.
        /// </summary>
        public void UpdateFromWebService(SyveTro.Models.DeliveryPhoto wdpPhoto)
        {
            SortOrder = wdpPhoto.SortOrder;
            MimeType = wdpPhoto.MimeType;
            if (wdpPhoto.PhotoBytes != null)
            {
                PhotoBytes = wdpPhoto.PhotoBytes;
            }
            RowVersion = wdpPhoto.RowVersion;
            Uploaded = true;
        }

        /// <summary>
        /// Fills fields directly after the parameterless constructor, so no dirty flag or
        /// notification is raised; the Image factory captures dp and reads its bytes only when a
        /// stream is asked for.
        /// </summary>
        public static DeliveryPhoto FromWebService(Guid gDeliveryID, SyveTro.Models.DeliveryPhoto wdpPhoto)
        {
            DeliveryPhoto dp = new DeliveryPhoto();
            dp.m_gID = wdpPhoto.ID;
            dp.m_gDeliveryID = gDeliveryID;
            dp.m_intSortOrder = wdpPhoto.SortOrder;
            dp.m_strMimeType = wdpPhoto.MimeType;
            dp.m_abytPhotoBytes = wdpPhoto.PhotoBytes;
            dp.m_isImage = ImageSource.FromStream(() =>
            {
                if (dp.m_abytPhotoBytes == null)
                {
                    return null;
                }
                return new MemoryStream(dp.m_abytPhotoBytes);
            });
            dp.RowVersion = wdpPhoto.RowVersion;
            dp.m_blnUploaded = true;
            return dp;
        }

        /// <summary>
        /// Orders photos by SortOrder only; other must not be null.
        /// </summary>
        public int CompareTo(DeliveryPhoto other)
        {
            return m_intSortOrder.CompareTo(other.m_intSortOrder);
        }
    }
}
