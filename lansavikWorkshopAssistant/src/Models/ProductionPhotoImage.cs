/*
 * Represents one production photo for display and upload, keeping metadata plus a separate
 * thumbnail and full-size image, each with its own MIME type, size and bytes. Most properties go
 * through SetValue and raise PropertyChanged only on change; the byte properties always raise and
 * also rebuild an ImageSource for binding. FromThumb and FromFull build an instance from a web
 * service photo, UpdateWithThumb and UpdateWithPhoto refresh one half of an existing instance, and
 * ToWebService converts back using only the full-size half. NeedsUpload is true only for photos
 * made with the four-argument constructor, unless a caller sets it.
 */
using System;
using System.ComponentModel;
using System.IO;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Models
{
    public class ProductionPhotoImage : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields are public, so writing one directly skips PropertyChanged; use the
        /// matching property when bindings must update.
        /// </summary>
        public Guid m_gProductionPhotoID;
        public int m_intProductionWorkOrderContractID;
        public int m_intProductionProcessID;
        public string m_strHeadingText;
        public string m_strBodyText;
        public DateTime m_dtTimestamp;
        public string m_strThumbMimeType;
        public int? m_intThumbWidth;
        public int? m_intThumbHeight;
        public byte[] m_abytThumbPhotoBytes;
        public string m_strFullMimeType;
        public int? m_intFullWidth;
        public int? m_intFullHeight;
        public byte[] m_abytFullPhotoBytes;
        private bool m_blnNeedsUpload;
        private ImageSource m_isImageThumb;
        private ImageSource m_isImageFull;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid ProductionPhotoID { get { return m_gProductionPhotoID; } set { SetValue(ref m_gProductionPhotoID, value, nameof(ProductionPhotoID)); } }
        public int ProductionWorkOrderContractID { get { return m_intProductionWorkOrderContractID; } set { SetValue(ref m_intProductionWorkOrderContractID, value, nameof(ProductionWorkOrderContractID)); } }
        public int ProductionProcessID { get { return m_intProductionProcessID; } set { SetValue(ref m_intProductionProcessID, value, nameof(ProductionProcessID)); } }
        public string HeadingText { get { return m_strHeadingText; } set { SetValue(ref m_strHeadingText, value, nameof(HeadingText)); } }
        public string BodyText { get { return m_strBodyText; } set { SetValue(ref m_strBodyText, value, nameof(BodyText)); } }
        public DateTime Timestamp { get { return m_dtTimestamp; } set { SetValue(ref m_dtTimestamp, value, nameof(Timestamp)); } }
        public string ThumbMimeType { get { return m_strThumbMimeType; } set { SetValue(ref m_strThumbMimeType, value, nameof(ThumbMimeType)); } }
        public int? ThumbWidth { get { return m_intThumbWidth; } set { SetValue(ref m_intThumbWidth, value, nameof(ThumbWidth)); } }
        public int? ThumbHeight { get { return m_intThumbHeight; } set { SetValue(ref m_intThumbHeight, value, nameof(ThumbHeight)); } }
        /// <summary>
        /// Setting the bytes always raises PropertyChanged, even for the same array, and then
        /// replaces ThumbPhoto.
        /// </summary>
        public byte[] ThumbPhotoBytes
        {
            get
            {
                return m_abytThumbPhotoBytes;
            }
            set
            {
                m_abytThumbPhotoBytes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(m_abytThumbPhotoBytes)));
                // The stream factory reads the field when the image is loaded, not when it is set,
                // and gives a new MemoryStream each time; null bytes give a null stream.
                ThumbPhoto = ImageSource.FromStream(() => (m_abytThumbPhotoBytes == null) ? null : new MemoryStream(m_abytThumbPhotoBytes));
            }
        }
        /// <summary>
        /// Private setter: it changes only as a side effect of ThumbPhotoBytes.
        /// </summary>
        public ImageSource ThumbPhoto { get { return m_isImageThumb; } private set { m_isImageThumb = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThumbPhoto))); } }
        public string FullMimeType { get { return m_strFullMimeType; } set { SetValue(ref m_strFullMimeType, value, nameof(FullMimeType)); } }
        public int? FullWidth { get { return m_intFullWidth; } set { SetValue(ref m_intFullWidth, value, nameof(FullWidth)); } }
        public int? FullHeight { get { return m_intFullHeight; } set { SetValue(ref m_intFullHeight, value, nameof(FullHeight)); } }
        public byte[] FullPhotoBytes
        {
            get
            {
                return m_abytFullPhotoBytes;
            }
            set
            {
                m_abytFullPhotoBytes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(m_abytFullPhotoBytes)));
                // Works like the thumbnail factory above, over the full-size bytes.
                FullPhoto = ImageSource.FromStream(() => (m_abytFullPhotoBytes == null) ? null : new MemoryStream(m_abytFullPhotoBytes));
            }
        }
        public ImageSource FullPhoto { get { return m_isImageFull; } private set { m_isImageFull = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FullPhoto))); } }
        /// <summary>
        /// Set true by the four-argument constructor and false by FromThumb and FromFull; neither
        /// Update method changes it.
        /// </summary>
        public bool NeedsUpload { get { return m_blnNeedsUpload; } set { SetValue(ref m_blnNeedsUpload, value, nameof(NeedsUpload)); } }

        /// <summary>
        /// Leaves every field at its default, including an empty ProductionPhotoID and NeedsUpload
        /// false; FromThumb and FromFull start from here.
        /// </summary>
        public ProductionPhotoImage()
        {
        }

        /// <summary>
        /// Makes a new local photo: a fresh Guid, the current UTC time and NeedsUpload true, with
        /// no image bytes yet.
        /// </summary>
        public ProductionPhotoImage(
            int intProductionWorkOrderContractID,
            int intProductionProcessID,
            string strHeadingText,
            string strBodyText)
        {
            ProductionPhotoID = Guid.NewGuid();
            ProductionWorkOrderContractID = intProductionWorkOrderContractID;
            ProductionProcessID = intProductionProcessID;
            HeadingText = strHeadingText;
            BodyText = strBodyText;
            Timestamp = DateTime.UtcNow;
            NeedsUpload = true;
        }

        /// <summary>
        /// An equal value, including an equal string, raises nothing; returns whether the store
        /// changed.
        /// </summary>
        private bool SetValue<T>(ref T tStore, T tValue, string strProperty)
        {
            if (!object.Equals(tStore, tValue))
            {
                tStore = tValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strProperty));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills only the thumbnail half; the full-size fields stay null until set, for example by
        /// UpdateWithPhoto.
        /// </summary>
        public static ProductionPhotoImage FromThumb(SyveTro.Models.ProductionPhoto ppThumb)
        {
            // Initialiser assignments run in order, so ThumbPhotoBytes builds ThumbPhoto before
            // the instance is returned; no handler can be attached yet, so no events fire.
            return new ProductionPhotoImage()
            {
                ProductionPhotoID = ppThumb.ProductionPhotoID,
                ProductionWorkOrderContractID = ppThumb.ProductionWorkOrderContractID,
                ProductionProcessID = ppThumb.ProductionProcessID,
                HeadingText = ppThumb.HeadingText,
                BodyText = ppThumb.BodyText,
                Timestamp = ppThumb.Timestamp,
                ThumbMimeType = ppThumb.MimeType,
                ThumbWidth = ppThumb.Width,
                ThumbHeight = ppThumb.Height,
                ThumbPhotoBytes = ppThumb.PhotoBytes,
                NeedsUpload = false
            };
        }

        /// <summary>
        /// Mirror of FromThumb for the full-size half; the thumbnail fields stay null.
        /// </summary>
        public static ProductionPhotoImage FromFull(SyveTro.Models.ProductionPhoto ppPhoto)
        {
            return new ProductionPhotoImage()
            {
                ProductionPhotoID = ppPhoto.ProductionPhotoID,
                ProductionWorkOrderContractID = ppPhoto.ProductionWorkOrderContractID,
                ProductionProcessID = ppPhoto.ProductionProcessID,
                HeadingText = ppPhoto.HeadingText,
                BodyText = ppPhoto.BodyText,
                Timestamp = ppPhoto.Timestamp,
                FullMimeType = ppPhoto.MimeType,
                FullWidth = ppPhoto.Width,
                FullHeight = ppPhoto.Height,
                FullPhotoBytes = ppPhoto.PhotoBytes,
                NeedsUpload = false
            };
        }

        /// <summary>
        /// Overwrites the shared metadata and the thumbnail half, leaving the full-size half and
        /// NeedsUpload untouched.
        /// </summary>
        public void UpdateWithThumb(SyveTro.Models.ProductionPhoto ppThumb)
        {
            ProductionPhotoID = ppThumb.ProductionPhotoID;
            ProductionWorkOrderContractID = ppThumb.ProductionWorkOrderContractID;
            ProductionProcessID = ppThumb.ProductionProcessID;
            HeadingText = ppThumb.HeadingText;
            BodyText = ppThumb.BodyText;
            Timestamp = ppThumb.Timestamp;
            ThumbMimeType = ppThumb.MimeType;
            ThumbWidth = ppThumb.Width;
            ThumbHeight = ppThumb.Height;
            ThumbPhotoBytes = ppThumb.PhotoBytes;
        }

        /// <summary>
        /// Full-size counterpart of UpdateWithThumb, leaving the thumbnail half untouched.
        /// </summary>
        public void UpdateWithPhoto(SyveTro.Models.ProductionPhoto ppPhoto)
        {
            ProductionPhotoID = ppPhoto.ProductionPhotoID;
            ProductionWorkOrderContractID = ppPhoto.ProductionWorkOrderContractID;
            ProductionProcessID = ppPhoto.ProductionProcessID;
            HeadingText = ppPhoto.HeadingText;
            BodyText = ppPhoto.BodyText;
            Timestamp = ppPhoto.Timestamp;
            FullMimeType = ppPhoto.MimeType;
            FullWidth = ppPhoto.Width;
            FullHeight = ppPhoto.Height;
            FullPhotoBytes = ppPhoto.PhotoBytes;
        }

        /// <summary>
        /// Sends only the full-size image and its MIME type and size; the thumbnail and NeedsUpload
        /// are not carried across, so a photo with no full bytes goes out with null PhotoBytes.
        /// </summary>
        public SyveTro.Models.ProductionPhoto ToWebService()
        {
            return new SyveTro.Models.ProductionPhoto()
            {
                ProductionPhotoID = ProductionPhotoID,
                ProductionWorkOrderContractID = ProductionWorkOrderContractID,
                ProductionProcessID = ProductionProcessID,
                HeadingText = HeadingText,
                BodyText = BodyText,
                Timestamp = Timestamp,
                MimeType = FullMimeType,
                Width = FullWidth,
                Height = FullHeight,
                PhotoBytes = FullPhotoBytes
            };
        }
    }
}
