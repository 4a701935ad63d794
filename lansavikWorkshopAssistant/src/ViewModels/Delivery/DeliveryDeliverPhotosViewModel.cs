/*
 * Backs the photo step of delivering a delivery note: Init receives the Delivery, and the page can
 * capture a photo with the camera, pick one, or delete the selected one. Each added photo is read
 * fully into memory, attached to the delivery's DeliveryPhotos as a DeliveryPhoto and saved with
 * the Deliveries table straight away, and deletions are saved the same way. Sign marks the
 * delivery as not uploaded, saves, triggers a delivery sync and replaces this page with the
 * signature page.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Delivery;

namespace lansavik.WorkshopAssistant.ViewModels.Delivery
{
    public class DeliveryDeliverPhotosViewModel : BaseViewModel
    {
        #region Private variables

        private lansavik.WorkshopAssistant.Database.Models.Delivery m_dDelivery;
        private DeliveryPhoto m_dpSelectedPhoto;

        #endregion

        #region Properties

        /// <summary>Delivery</summary>
        public lansavik.WorkshopAssistant.Database.Models.Delivery Delivery
        {
            get { return m_dDelivery; }
            private set { this.SetValueRef(ref m_dDelivery, value, "Delivery"); }
        }

        /// <summary>Selected photo</summary>
        public DeliveryPhoto SelectedPhoto
        {
            get { return m_dpSelectedPhoto; }
            set
            {
                if (this.SetValueRef(ref m_dpSelectedPhoto, value, "SelectedPhoto"))
                    this.DeletePhotoCommand.ChangeCanExecute();
            }
        }

        /// <summary>Take photo command</summary>
        public Command TakePhotoCommand { get; }

        /// <summary>Pick photo command</summary>
        public Command PickPhotoCommand { get; }

        /// <summary>Delete photo command</summary>
        public Command DeletePhotoCommand { get; }

        /// <summary>Back command</summary>
        public Command BackCommand { get; }

        /// <summary>Sign command</summary>
        public Command SignCommand { get; }

        #endregion

        #region Constructor

        /// <summary>Constructor</summary>
        public DeliveryDeliverPhotosViewModel()
        {
            this.TakePhotoCommand = new Command(this.DoTakePhoto);
            this.PickPhotoCommand = new Command(this.DoPickPhoto);
            // Delete is enabled only while a photo is selected; the SelectedPhoto setter
            // re-queries it.
            this.DeletePhotoCommand = new Command(this.DoDeletePhoto, () => this.SelectedPhoto != null);
            this.BackCommand = new Command(this.DoBack);
            this.SignCommand = new Command(this.DoSign);
        }
        #endregion

        #region Functions

        /// <summary>Initialisation</summary>
        /// <param name="initData">Initialisation data</param>
        protected override void Init(object initData)
        {
            if (initData is lansavik.WorkshopAssistant.Database.Models.Delivery dDelivery)
                this.Delivery = dDelivery;
        }

        /// <summary>Take photo command</summary>
        private async void DoTakePhoto()
        {
            // Both stay null when the user cancels the camera, so nothing is attached.
            string strMimeType = null;
            byte[] abytPhoto = null;

            try
            {
                // MediaPicker.CapturePhotoAsync returns null when the capture is cancelled.
                FileResult frPhoto = await MediaPicker.CapturePhotoAsync();

                if (frPhoto != null)
                {
                    using (System.IO.MemoryStream msStream = new System.IO.MemoryStream())
                    {
                        // The whole photo stream is copied into memory so it can be stored as a
                        // byte array.
                        using (System.IO.Stream sSource = await frPhoto.OpenReadAsync())
                            await sSource.CopyToAsync(msStream);

                        abytPhoto = msStream.ToArray();
                        // The file's content type is kept as the MIME type stored with the photo.
                        strMimeType = frPhoto.ContentType;
                    }
                }
            }
            catch (Exception e) { await this.DisplayAlert("Error", "There was an error capturing photo.\n\n" + e.Message, "OK"); return; }

            // Attach to delivery
            if (abytPhoto != null)
            {
                try
                {
                    // Relies on Init having set Delivery; if it has not, the exception is caught
                    // and shown as a storing error.
                    DeliveryPhoto dpPhoto = new DeliveryPhoto(this.Delivery.ID, strMimeType, abytPhoto);

                    this.Delivery.DeliveryPhotos.Add(dpPhoto);
                    // Saving the Deliveries table is how the new photo, added through the
                    // delivery's collection, is persisted.
                    Database.Database.Deliveries.Save();

                    // The new photo is selected, which also enables the delete command.
                    this.SelectedPhoto = dpPhoto;
                }
                catch (Exception e) { await this.DisplayAlert("Error", "There was an error storing the photo.\n\n" + e.Message, "OK"); }
            }
        }

        /// <summary>Pick photo command</summary>
        private async void DoPickPhoto()
        {
            string strMimeType;
            byte[] abytPhoto;

            // A failed pick shows an alert and returns before anything is attached.
            try
            {
                (strMimeType, abytPhoto) = await PhotoPicker.PickPhoto();
            }
            catch (Exception e) { await this.DisplayAlert("Error", "There was an error picking photo.\n\n" + e.Message, "OK"); return; }

            // Attach to delivery
            if (abytPhoto != null)
            {
                try
                {
                    DeliveryPhoto dpPhoto = new DeliveryPhoto(this.Delivery.ID, strMimeType, abytPhoto);

                    this.Delivery.DeliveryPhotos.Add(dpPhoto);
                    Database.Database.Deliveries.Save();

                    this.SelectedPhoto = dpPhoto;
                }
                catch (Exception e) { await this.DisplayAlert("Error", "There was an error storing the photo.\n\n" + e.Message, "OK"); }
            }
        }

        /// <summary>Delete photo command</summary>
        private void DoDeletePhoto()
        {
            if (this.SelectedPhoto != null)
            {
                // The photo's bytes are cleared before it is removed from the photos table and
                // from the delivery's collection, then the change is saved.
                this.SelectedPhoto.PhotoBytes = null;
                Database.Database.DeliveryPhotos.Remove(this.SelectedPhoto);
                this.Delivery.DeliveryPhotos.Remove(this.SelectedPhoto);
                Database.Database.Deliveries.Save();
            }
        }

        /// <summary>Back command</summary>
        private async void DoBack() { await this.PopToPage<DeliveryListView>(this.Delivery); }

        /// <summary>Sign command</summary>
        private async void DoSign()
        {
            // The loading indicator is cleared in finally whether the save succeeds or fails.
            this.SetLoadingRunning("Saving data...");

            try
            {
                // Record delivery and trigger a sync
                this.Delivery.Uploaded = false;
                // Saved and synced before navigating, so the photos are stored even if the
                // signature step is left unfinished.
                Database.Database.Deliveries.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);

                // Proceed to sign off
                await this.ReplacePage<DeliveryDeliverSignatureView>(this.Delivery);
            }
            catch (Exception e) { await this.DisplayAlert("Error", e.Message, "OK"); }
            finally { this.SetLoadingComplete(); }
        }
        #endregion
    }
}
