/*
 * Manages the photos of the delivery passed in through Init. Photos come from the camera or a
 * picker, are read fully into a byte array, and are appended with the next photo sort order. After
 * each add or delete, the delivery's Uploaded flag is cleared, Deliveries and DeliveryPhotos are
 * saved and a Deliveries sync is triggered. The most recently added photo becomes SelectedPhoto,
 * which DeletePhoto acts on and which enables that command. GoBack returns to the items page with
 * the same delivery; Done pops to the delivery list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Essentials;

using static lansavik.WorkshopAssistant.Database.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Views.Delivery;
using lansavik.WorkshopAssistant.Controls;
using lansavik.WorkshopAssistant.Server;

namespace lansavik.WorkshopAssistant.ViewModels.Delivery
{
    public class DeliveryEditPhotosViewModel : BaseViewModel
    {
        private Database.Models.Delivery m_dDelivery;
        private DeliveryPhoto m_dpSelectedPhoto;

        //  Public properties

        public Database.Models.Delivery Delivery
        {
            get => m_dDelivery;
            private set => this.SetValueRef(ref m_dDelivery, value);
        }

        public DeliveryPhoto SelectedPhoto
        {
            get => m_dpSelectedPhoto;
            set
            {
                // The refresh depends on SetValueRef's result, so DeletePhoto's enabled state is
                // re-evaluated only when the selection actually changes, e.g. from null to a
                // photo.
                if (this.SetValueRef(ref m_dpSelectedPhoto, value))
                    this.DeletePhoto.ChangeCanExecute();
            }
        }

        public Command TakePhoto { get; }
        public Command PickPhotoCommand { get; }
        public Command DeletePhoto { get; }
        public Command GoBack { get; }
        public Command Done { get; }

        //  Constructors

        public DeliveryEditPhotosViewModel() : base()
        {
            this.TakePhoto = new Command(this.DoTakePhoto);
            this.PickPhotoCommand = new Command(this.DoPickPhoto);
            // Enabled only while a photo is selected.
            this.DeletePhoto = new Command(this.DoDeletePhoto, () => { return this.SelectedPhoto != null; });
            this.GoBack = new Command(this.DoGoBack);
            this.Done = new Command(this.DoDone);
        }

        //  Public methods

        protected override void Init(object initData)
        {
            if (initData is Database.Models.Delivery delivery)
                this.Delivery = delivery;
        }

        //  Private methods

        private async void DoTakePhoto()
        {
            string strMimeType = null;
            byte[] abytPhoto = null;

            try
            {
                // A null result leaves abytPhoto null, so nothing is stored.
                FileResult fr = await MediaPicker.CapturePhotoAsync();

                if (fr != null)
                {
                    // The whole image is copied into memory because DeliveryPhoto is built from a
                    // byte array.
                    using (System.IO.MemoryStream msStream = new System.IO.MemoryStream())
                    {
                        using (System.IO.Stream sSource = await fr.OpenReadAsync())
                        {
                            await sSource.CopyToAsync(msStream);
                        }

                        abytPhoto = msStream.ToArray();
                        strMimeType = fr.ContentType;
                    }//using msStream
                }
            }
            catch (Exception exp)
            {
                await this.DisplayAlert("Error", "There was an error capturing photo.\n\n" + exp.Message, "OK");
                return;
            }

            // Capture failures and storage failures are reported with separate messages.
            if (abytPhoto != null)
            {
                try
                {
                    this.SelectedPhoto = this.AddPhoto(abytPhoto, strMimeType);
                }
                catch (Exception exp)
                    { await this.DisplayAlert("Error", "There was an error storing the photo.\n\n" + exp.Message, "OK"); }
            }
        }

        private async void DoPickPhoto()
        {
            string strMimeType;
            byte[] abytPhoto;

            // PickPhoto returns the MIME type and the bytes as a tuple; a null byte array means
            // nothing is stored.
            try
            {
                (strMimeType, abytPhoto) = await Helpers.PhotoPicker.PickPhoto();
            }
            catch (Exception exp)
            {
                await this.DisplayAlert("Error", "There was an error picking photo.\n\n" + exp.Message, "OK");
                return;
            }


            if (abytPhoto != null)
            {
                try
                {
                    this.SelectedPhoto = this.AddPhoto(abytPhoto, strMimeType);
                }
                catch (Exception exp)
                    { await this.DisplayAlert("Error", "There was an error storing the photo.\n\n" + exp.Message, "OK"); }
            }
        }

        /// <summary>
        /// Exceptions are not caught here; both callers catch them and show the storing-error
        /// alert.
        /// </summary>
        DeliveryPhoto AddPhoto(byte[] abytPhoto, string strMimeType)
        {
            DeliveryPhoto dpNew = new DeliveryPhoto(this.Delivery.ID, strMimeType, abytPhoto);
            dpNew.SortOrder = this.Delivery.NextPhotoSortOrder();
            this.Delivery.DeliveryPhotos.Add(dpNew);
            this.Delivery.Uploaded = false;

            Deliveries.Save();
            DeliveryPhotos.Save();
            SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);

            return dpNew;
        }

        private void DoDeletePhoto()
        {
            if (this.SelectedPhoto != null)
            {
                // The bytes are released before the photo is removed from the DeliveryPhotos store
                // and from the delivery's own collection.
                this.SelectedPhoto.PhotoBytes = null;
                DeliveryPhotos.Remove(this.SelectedPhoto);
                this.Delivery.DeliveryPhotos.Remove(this.SelectedPhoto);
                this.Delivery.Uploaded = false;

                Deliveries.Save();
                DeliveryPhotos.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
            }
        }

        private async void DoGoBack()
            => await this.ReplacePage<DeliveryEditItemsView>(this.Delivery);

        /// <summary>
        /// Pops back to the delivery list with no data; every change has already been saved as it
        /// was made.
        /// </summary>
        private async void DoDone()
            => await this.PopToPage<DeliveryListView>(null);
    }
}
