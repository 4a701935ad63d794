/*
 * Shows the production photos for one work order contract and process, with a selected photo
 * tracked by index. Init stores the two IDs, downloads thumbnails from the web service and selects
 * the first. Each full photo is then fetched in the background and replaces its image in place.
 * Taking or picking a photo opens the edit view with the image bytes. When that view returns a
 * ProductionPhotoImage through ReverseInit, the image is appended and every image flagged for
 * upload is sent; on success the new last photo is selected.
 */
using SyveTro.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.ProductionPhotos;

namespace lansavik.WorkshopAssistant.ViewModels.ProductionPhotos
{
    public class ProductionPhotosPhotoListViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigation payload for Init. Both IDs go to the web service calls and to the edit view.
        /// </summary>
        public class InitData
        {
            public int ProductionWorkOrderContractID { get; set; }
            public int ProductionProcessID { get; set; }

            public InitData(int intProductionWorkOrderContractID, int intProductionProcessID)
            {
                this.ProductionWorkOrderContractID = intProductionWorkOrderContractID;
                this.ProductionProcessID = intProductionProcessID;
            }
        }

        #region Public Properties

        public ObservableCollection<ProductionPhotoImage> Photos { get => m_ocPhotos; private set => SetValue(ref m_ocPhotos, value); }

        /// <summary>
        /// Read-only. It changes only through SelectedPhotoIndex or the refresh path, which keep it
        /// equal to the photo at the stored index.
        /// </summary>
        public ProductionPhotoImage SelectedPhoto { get => m_ppiSelectedPhoto; }

        public int SelectedPhotoIndex
        {
            get => m_intSelectedPhotoIndex;
            set
            {
                // Out-of-range values are ignored. With 3 photos, setting 3 or -1 leaves both the
                // index and the photo unchanged, and so does any value set before Photos exists.
                if (m_ocPhotos != null && value >= 0 && value < m_ocPhotos.Count)
                {
                    m_intSelectedPhotoIndex = value;
                    NotifyPropertyChanged(nameof(SelectedPhotoIndex));

                    m_ppiSelectedPhoto = m_ocPhotos[value];
                    NotifyPropertyChanged(nameof(SelectedPhoto));
                }
            }
        }
        #endregion

        #region Commands

        public Command TakePhotoCommand { get; }

        public Command PickPhotoCommand { get; }

        public Command BackCommand { get; }
        #endregion
        private ObservableCollection<ProductionPhotoImage> m_ocPhotos;

        private ProductionPhotoImage m_ppiSelectedPhoto;
        private int m_intSelectedPhotoIndex;

        private int m_intProductionWorkOrderContractID;
        private int m_intProductionProcessID;

        public ProductionPhotosPhotoListViewModel()
        {
            TakePhotoCommand = new Command(this.DoTakePhoto);
            PickPhotoCommand = new Command(this.DoPickPhoto);
            BackCommand = new Command(this.DoBack);
        }

        protected override void Init(object initData)
        {
            if (initData is InitData id)
            {
                m_intProductionWorkOrderContractID = id.ProductionWorkOrderContractID;
                m_intProductionProcessID = id.ProductionProcessID;

                RefreshPhotos();
            }
        }

        protected async override void ReverseInit(object returnedData)
        {
            if (returnedData is ProductionPhotoImage ppiPhoto)
            {
                // Photos is still null if the thumbnail refresh never finished, so the list is
                // created before adding.
                if (m_ocPhotos == null)
                {
                    Photos = new ObservableCollection<ProductionPhotoImage>();
                }
                m_ocPhotos.Add(ppiPhoto);

                // The selection moves to the last, newly added photo only when all pending uploads
                // succeed. On failure the photo stays in the list and the selection does not move.
                if (await UploadPhotos() && m_ocPhotos.Count > 0)
                {
                    SelectedPhotoIndex = m_ocPhotos.Count - 1;
                }
            }
        }

        private async void DoTakePhoto()
        {
            string strMimeType = null;
            byte[] abytPhoto = null;

            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();

                // A null result, such as a cancelled capture, leaves the bytes null, so no edit
                // page opens.
                if (photo != null)
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var source = await photo.OpenReadAsync())
                        {
                            await source.CopyToAsync(stream);
                        }
                        abytPhoto = stream.ToArray();
                        strMimeType = photo.ContentType;
                    }

                    // Non-JPEG captures are converted, so the edit view always receives JPEG bytes
                    // with a matching MIME type.
                    if (strMimeType != "image/jpeg")
                    {
                        abytPhoto = await ImageHelper.ConvertToJpeg(abytPhoto);
                        strMimeType = "image/jpeg";
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"There was an error capturing photo.\n\n{ex.Message}", "OK");
                // Returns after the alert, so no edit page opens after a failed capture.
                return;
            }
            if (abytPhoto != null)
            {
                await PushPage<ProductionPhotosEditPhotoView>(new ProductionPhotosEditPhotoViewModel.InitData(m_intProductionWorkOrderContractID, m_intProductionProcessID, abytPhoto, strMimeType));
            }
        }

        private async void DoPickPhoto()
        {
            try
            {
                (string, byte[]) Photo = await PhotoPicker.PickPhoto();
                // The picker returns the MIME type and the bytes as a pair, and null bytes means
                // nothing was picked. The type is passed on as returned, without the JPEG
                // conversion used for captured photos.
                string photoMimeType = Photo.Item1;
                byte[] abytPhoto = Photo.Item2;

                if (abytPhoto != null)
                {
                    await PushPage<ProductionPhotosEditPhotoView>(new ProductionPhotosEditPhotoViewModel.InitData(m_intProductionWorkOrderContractID, m_intProductionProcessID, abytPhoto, photoMimeType));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"There was an error picking photo.\n\n{ex.Message}", "OK");
                return;
            }
        }

        private async void DoBack()
        {
            await PopPage();
        }

        private async void RefreshPhotos()
        {
            try
            {
                // Shows a busy indicator, which the finally block clears even on failure.
                SetLoadingRunning("Downloading thumbnails...");

                List<ProductionPhoto> lstPhotos;
                using (var wsService = await WebService.Create())
                {

                    lstPhotos = await wsService.GetProductionPhotos(m_intProductionWorkOrderContractID, m_intProductionProcessID, true);
                }

                // Each photo from the web service, requested with the thumbnail flag set, becomes
                // an image built from its thumbnail.
                var lstImages = new List<ProductionPhotoImage>(from p in lstPhotos.Cast<ProductionPhoto>() select ProductionPhotoImage.FromThumb(p));

                Photos = new ObservableCollection<ProductionPhotoImage>(lstImages);

                if (lstImages.Count > 0)
                {
                    // Sets the fields directly and raises both notifications, which matches what
                    // the SelectedPhotoIndex setter does for index 0.
                    m_intSelectedPhotoIndex = 0;
                    NotifyPropertyChanged(nameof(SelectedPhotoIndex));

                    m_ppiSelectedPhoto = m_ocPhotos[0];
                    NotifyPropertyChanged(nameof(SelectedPhoto));
                }

                // DownloadPhotos is async void and is not awaited, so the busy indicator clears
                // once the thumbnails are shown while the full photos keep loading.
                DownloadPhotos(lstImages);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"There was an error downloading production photo thumbnails.\r\n\r\n{ex.Message}", "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }

        /// <summary>
        /// Fetches the full photos one by one over a single service connection and updates each
        /// image in place.
        /// </summary>
        private async void DownloadPhotos(List<ProductionPhotoImage> lstPhotos)
        {
			try
            {
                using (var wsService = await WebService.Create())
                {
                    foreach (ProductionPhotoImage ppiImage in lstPhotos)
                    {
                        // A photo that fails to load is skipped so the rest still load, and it
                        // keeps its thumbnail. If creating the service fails, the whole pass ends
                        // without a message.
                        try
                        {
                            ProductionPhoto pPhoto = await wsService.GetProductionPhoto(ppiImage.ProductionPhotoID);
                            ppiImage.UpdateWithPhoto(pPhoto);

                            // Only the selected photo gets a fresh notification, so the view
                            // rebinds to its full image.
                            if (m_ppiSelectedPhoto == ppiImage)
                            {
                                NotifyPropertyChanged(nameof(SelectedPhoto));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

		/// <summary>
		/// Returns true when nothing needed uploading or every pending image was saved. Returns
		/// false after showing an alert for the first failure.
		/// </summary>
		private async System.Threading.Tasks.Task<bool> UploadPhotos()
        {
            try
            {
                List<ProductionPhotoImage> lstImagesToUpload = new List<ProductionPhotoImage>(from p in m_ocPhotos.Cast<ProductionPhotoImage>() where p.NeedsUpload select p);

                if (lstImagesToUpload.Count > 0)
                {
                    SetLoadingRunning("Uploading photos...");
                    using (var wsService = await WebService.Create())
                    {
                        foreach (var ppiPhoto in lstImagesToUpload)
                        {
                            await wsService.SaveProductionPhoto(ppiPhoto.ToWebService());

                            // The flag is cleared right after each photo is saved, so after a
                            // partial failure a later call resends only the remaining photos.
                            ppiPhoto.NeedsUpload = false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"There was an error uploading photos.\r\n\r\n{ex.Message}", "OK");
            }
            finally
            {
                // Runs even when no upload started.
                SetLoadingComplete();
            }

            return false;
        }
    }
}
