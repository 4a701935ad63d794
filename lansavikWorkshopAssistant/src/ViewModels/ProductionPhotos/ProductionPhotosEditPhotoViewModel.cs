/*
 * Lets the user set a heading and body text on a production photo and returns the result to the
 * previous page. The photo is either a new capture, passed in as InitData with raw bytes, or an
 * existing ProductionPhotoImage being edited. The constructor loads the headings from the local
 * database first, so Init can match an edited photo's heading text against them. DoSave either
 * updates the original object in place or builds a new one with a thumbnail, then hands it back
 * through PopPage; Back hands back null.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;

using lansavik.WorkshopAssistant.Server;

using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Models;

namespace lansavik.WorkshopAssistant.ViewModels.ProductionPhotos
{
    public class ProductionPhotosEditPhotoViewModel : BaseViewModel
    {
        /// <summary>
        /// Payload for a newly captured photo. Init tells it apart from an edit of an existing
        /// ProductionPhotoImage by its runtime type.
        /// </summary>
        public class InitData
        {
            public int ProductionWorkOrderContractID { get; set; }
            public int ProductionProcessID { get; set; }

            public byte[] PhotoBytes { get; set; }
            public string MimeType { get; set; }

            public InitData(
                int intProductionWorkOrderContractID,
                int intProductionProcessID,
                byte[] abytPhotoBytes,
                string strMimeType)
            {
                ProductionWorkOrderContractID = intProductionWorkOrderContractID;
                ProductionProcessID = intProductionProcessID;

                PhotoBytes = abytPhotoBytes;
                MimeType = strMimeType;
            }
        }

        #region Member Variables

        #region Variables With Change Events

        ProductionPhotosHeading m_pphSelectedHeading = null;
        ImageSource m_isPhoto = null;

        ObservableCollection<ProductionPhotosHeading> m_ocHeadings = null;

        #endregion

        string m_strBodyText = string.Empty;

        int m_intProductionWorkOrderContractID;
        int m_intProductionProcessID;

        string m_strMimeType;
        byte[] m_abytPhotoBytes;

        /// <summary>
        /// Set only when Init receives an existing ProductionPhotoImage; DoSave tests it for null
        /// to choose between updating that object and creating a new one.
        /// </summary>
        ProductionPhotoImage m_ppiOrigPhoto;

        #endregion

        #region Public Properties

        public ProductionPhotosHeading SelectedHeading
        {
            get
            {
                return (m_pphSelectedHeading);
            }

            set
            {
                m_pphSelectedHeading = value;
                NotifyPropertyChanged(nameof(SelectedHeading));

                // Re-evaluates the Save predicate (a heading must be selected), so the Save button
                // follows the selection.
                SaveCommand.ChangeCanExecute();
            }
        }

        public string BodyText
        {
            get
            {
                return (m_strBodyText);
            }

            set
            {
                SetValue(ref m_strBodyText, value, nameof(BodyText));
            }
        }

        public ImageSource Photo
        {
            get
            {
                return (m_isPhoto);
            }

            private set
            {
                m_isPhoto = value;
                NotifyPropertyChanged(nameof(Photo));
            }
        }

        public ObservableCollection<ProductionPhotosHeading> Headings
        {
            get
            {
                return (m_ocHeadings);
            }

            private set
            {
                m_ocHeadings = value;
                NotifyPropertyChanged(nameof(Headings));
            }
        }

        public Command SaveCommand { get; private set; }
        public Command BackCommand { get; private set; }

        #endregion

        public ProductionPhotosEditPhotoViewModel()
        {
            // The commands must be created before SelectedHeading is assigned below, because its
            // setter calls SaveCommand.ChangeCanExecute.
            SaveCommand = new Command(DoSave, () => m_pphSelectedHeading != null);
            BackCommand = new Command(DoBack);

            Headings = DataTools.SortProductionPhotosHeadings(Database.Database.ProductionPhotosHeadings);

            // With no headings, SelectedHeading stays null and Save stays disabled until
            // SetHeadingText runs in the edit path.
            if (Headings.Count > 0)
            {
                SelectedHeading = Headings[0];
            }
        }

        protected override void Init(object initData)
        {
            if (initData is InitData idInit)
            {
                m_intProductionWorkOrderContractID = idInit.ProductionWorkOrderContractID;
                m_intProductionProcessID = idInit.ProductionProcessID;

                m_strMimeType = idInit.MimeType;
                m_abytPhotoBytes = idInit.PhotoBytes;

                // The factory returns a new MemoryStream over the stored bytes on each call, so
                // the image can be loaded more than once without reusing a consumed stream.
                Photo = ImageSource.FromStream(() => { return (new MemoryStream(m_abytPhotoBytes)); });

                return;
            }

            if (initData is ProductionPhotoImage ppiEditPhoto)
            {
                m_ppiOrigPhoto = ppiEditPhoto;

                m_intProductionWorkOrderContractID = ppiEditPhoto.ProductionWorkOrderContractID;
                m_intProductionProcessID = ppiEditPhoto.ProductionProcessID;

                m_strMimeType = ppiEditPhoto.FullMimeType;
                m_abytPhotoBytes = ppiEditPhoto.FullPhotoBytes;

                // Must run after the constructor has filled the headings, since it searches them
                // and may insert into them.
                SetHeadingText(ppiEditPhoto.HeadingText);
                BodyText = ppiEditPhoto.BodyText;

                Photo = ppiEditPhoto.FullPhoto;

                return;
            }
        }

        #region Event Methods

        private async void DoSave()
        {
            ProductionPhotoImage ppiPhoto = null;

            if (m_ppiOrigPhoto != null)
            {
                // The original object is changed in place and flagged for upload. Its photo bytes,
                // sizes and thumbnail are kept as they are, because only the text can change here.
                ppiPhoto = m_ppiOrigPhoto;

                ppiPhoto.HeadingText = SelectedHeading.Text;
                ppiPhoto.BodyText = BodyText;

                ppiPhoto.NeedsUpload = true;
            }
            else
            {
                ppiPhoto = new ProductionPhotoImage(
                    m_intProductionWorkOrderContractID,
                    m_intProductionProcessID,
                    SelectedHeading.Text,
                    BodyText
                    );

                ppiPhoto.FullMimeType = m_strMimeType;
                ppiPhoto.FullPhotoBytes = m_abytPhotoBytes;

                // Only new photos get dimensions and a thumbnail computed from the full-size bytes
                // and MIME type.
                var (intFullWidth, intFullHeight, strThumbMimeType, intThumbWidth, intThumbHeight, abytThumbPhotoBytes) =
                    await ImageHelper.CreateThumbnail(m_strMimeType, m_abytPhotoBytes);

                ppiPhoto.FullWidth = intFullWidth;
                ppiPhoto.FullHeight = intFullHeight;

                ppiPhoto.ThumbMimeType = strThumbMimeType;

                ppiPhoto.ThumbWidth = intThumbWidth;
                ppiPhoto.ThumbHeight = intThumbHeight;

                ppiPhoto.ThumbPhotoBytes = abytThumbPhotoBytes;
            }

            // The saved object goes back to the calling page. DoBack passes null, which lets the
            // caller tell a cancel from a save.
            await PopPage(ppiPhoto);
        }

        private async void DoBack()
        {
            await PopPage(null);
        }

        #endregion

        /// <summary>
        /// Selects the first heading whose Text equals the given text exactly, using case-sensitive
        /// string equality. If none matches, a heading with a new Guid is inserted at index 0, so
        /// an edited photo whose heading no longer exists still shows its own text.
        /// </summary>
        void SetHeadingText(string strHeadingText)
        {
            ProductionPhotosHeading pphHeading = null;

            foreach (ProductionPhotosHeading pphCheck in m_ocHeadings)
            {
                if (pphCheck.Text == strHeadingText)
                {
                    pphHeading = pphCheck;

                    break;
                }
            }

            if (pphHeading == null)
            {
                pphHeading = new ProductionPhotosHeading(
                    Guid.NewGuid(),
                    strHeadingText
                    );

                m_ocHeadings.Insert(0, pphHeading);
            }

            SelectedHeading = pphHeading;
        }
    }
}
