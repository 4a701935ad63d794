/*
 * Lets the user build the item list of the delivery passed in through Init, adding items from a
 * search page, from scans or from a typed barcode, and editing or removing them. Every change
 * follows the same sequence: update the delivery's DeliveryItems, clear Uploaded on the delivery,
 * call Deliveries.Save() and DeliveryItems.Save(), then trigger a Deliveries sync. Scanned
 * barcodes and multi-result searches go through AddDeliveryItem, which merges into a matching item
 * by summing quantities instead of adding a second line. GoBack and GoNext replace the page,
 * handing the same delivery to the action or photos view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using static lansavik.WorkshopAssistant.Database.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Views;
using lansavik.WorkshopAssistant.Views.Delivery;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;

using lansavik.WorkshopAssistant.Managers;

namespace lansavik.WorkshopAssistant.ViewModels.Delivery
{
    public class DeliveryEditItemsViewModel : BaseViewModel
    {
        private string m_strManualBarcode = string.Empty;
        /// <summary>
        /// Set only by Init; the handlers below dereference it without checking, so Init must have
        /// received a Delivery before any command runs.
        /// </summary>
        private Database.Models.Delivery m_dDelivery;

        //  Public properties

        public Database.Models.Delivery Delivery
        {
            get => m_dDelivery;
            private set
            {
                m_dDelivery = value;
                NotifyPropertyChanged();
            }
        }

        public string ManualBarcode
        {
            get => m_strManualBarcode;
            set
            {
                // Notifies only when the text really differs, so clearing an already empty field
                // after a manual add raises no change.
                if (!object.Equals(m_strManualBarcode, value))
                {
                    m_strManualBarcode = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public Command SearchItemsCommand { get; }
        public Command ScanBarcodeCommand { get; }
        public Command AddManualBarcodeCommand { get; }
        public Command<DeliveryItem> DeleteItemCommand { get; }
        public Command<DeliveryItem> EditQuantityCommand { get; }
        public Command GoBackCommand { get; }
        public Command GoNextCommand { get; }

        //  Constructors

        public DeliveryEditItemsViewModel() : base()
        {
            this.SearchItemsCommand = new Command(this.DoSearchItems);
            this.ScanBarcodeCommand = new Command(this.DoScanBarcode);
            this.AddManualBarcodeCommand = new Command(this.DoAddManualBarcode);
            this.DeleteItemCommand = new Command<DeliveryItem>(this.DoDeleteItem);
            this.EditQuantityCommand = new Command<DeliveryItem>(this.DoEditQuantity);
            this.GoBackCommand = new Command(this.DoGoBack);
            this.GoNextCommand = new Command(this.DoGoNext);
        }

        //  Public methods

        protected override void Init(object initData)
        {
            if (initData is Database.Models.Delivery delivery)
                this.Delivery = delivery;
        }

        protected override void ReverseInit(object returnedData)
        {
            DeliveryItem diNew;

            // A single search result is appended as a new item with the next sort order, without
            // being merged into an existing matching item.
            if (returnedData is ItemSearchResult iResult)
            {
                diNew = DeliveryItem.FromWebService(this.Delivery.ID, iResult);
                diNew.SortOrder = this.Delivery.NextItemSortOrder();
                diNew.Uploaded = false;
                this.Delivery.DeliveryItems.Add(diNew);
                this.Delivery.Uploaded = false;

                Deliveries.Save();
                DeliveryItems.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
            }
            else if (returnedData is List<ItemSearchResult> lstResults && lstResults != null && lstResults.Count > 0)
            {
                foreach (ItemSearchResult iSub in lstResults)
                {
                    diNew = DeliveryItem.FromWebService(this.Delivery.ID, iSub);
                    this.AddDeliveryItem(diNew);
                }

                this.Delivery.Uploaded = false;

                Deliveries.Save();
                DeliveryItems.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
            }
        }

        /// <summary>
        /// Scans reported through the base class use the same handler as the scan command, but the
        /// multi-scan return value is ignored here.
        /// </summary>
        protected override async void OnBarcodeScanned(string strBarcode)
            => await this.HandleBarcodeScan(strBarcode);

        //  Private methods

        private async void DoSearchItems()
            => await this.PushPage<ItemSearchView>(this.Delivery);

        private async void DoScanBarcode()
        {
            try
            {
                string strRead = await ScannerManager.ManualScan();

                // A null read ends scanning without any alert.
                if (strRead != null)
                {
                    // Reopens the scanner as long as each barcode is added and the multi-scan
                    // setting is on; a rejected barcode or a null read ends the loop.
                    while (await HandleBarcodeScan(strRead))
                    {
                        strRead = await ScannerManager.ManualScan();

                        if (strRead == null)
                            break;
                    }
                }
            }
            catch (Exception exp)
                { await this.DisplayAlert("Error", "There was an error initiating barcode scan.\n\n" + exp.Message, "OK"); }
        }

        private async void DoAddManualBarcode()
        {
            if (!string.IsNullOrEmpty(this.ManualBarcode))
            {
                // Typed barcodes are upper-cased before parsing, so "abc" is handled as "ABC".
                await this.HandleBarcodeScan(this.ManualBarcode.ToUpper());
            }
            // The field is cleared whether or not the barcode was accepted.
            this.ManualBarcode = string.Empty;
        }

        private void DoDeleteItem(DeliveryItem diItem)
        {
            // An item that is not in the list is ignored and nothing is saved.
            if (this.Delivery.DeliveryItems.Contains(diItem))
            {
                this.Delivery.DeliveryItems.Remove(diItem);
                this.Delivery.Uploaded = false;

                Deliveries.Save();
                DeliveryItems.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
            }
        }

        private async void DoEditQuantity(DeliveryItem diItem)
        {
            // The stored quantity is truncated to an int for the prompt, e.g. 2.7 is offered as 2.
            int? intOrigQuantity = diItem.Quantity.HasValue ? (int?)(int)diItem.Quantity.Value : (int?)null;

            try
            {
                int? intQuantity = await Controls.EnterQuantity.Invoke(null, intOrigQuantity);
                
                // Nothing is saved when no value comes back or it equals the truncated original;
                // with an original of 2.7, entering 2 counts as unchanged and 2.7 is kept.
                if (intQuantity.HasValue && !object.Equals(intOrigQuantity, intQuantity))
                {
                    diItem.Quantity = intQuantity.Value;
                    this.Delivery.Uploaded = false;

                    Deliveries.Save();
                    DeliveryItems.Save();
                    SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);
                }
            }
            catch (Exception exp)
            {
                await this.DisplayAlert("Error", "There was an error adjusting item quantity.\n\n" + exp.Message, "OK");
            }
        }

        private async void DoGoBack()
            => await this.ReplacePage<DeliveryActionView>(this.Delivery);

        private async void DoGoNext()
            => await this.ReplacePage<DeliveryEditPhotosView>(this.Delivery);

        /// <summary>
        /// Returns true only when the barcode was added and the multi-scan setting is on, which
        /// tells DoScanBarcode to scan again; every failure path shows an alert and returns false.
        /// The loading indicator is cleared in finally, after any alert has been awaited.
        /// </summary>
        private async Task<bool> HandleBarcodeScan(string strBarcode)
        {
            try
            {
                this.SetLoadingRunning("Adding barcode");

                Helpers.Barcode bCode = new Helpers.Barcode(strBarcode);

                // A barcode is accepted only when it yields both a contract ID and a quantity;
                // missing either falls through to the "not understood" alert.
                if (bCode.ProductionWorkOrderContractID.HasValue)
                {
                    if (bCode.Quantity.HasValue)
                    {
                        // The parsed quantity is stored as a double, and the original barcode text
                        // is kept on the item.
                        DeliveryItem diItem = new DeliveryItem(this.Delivery.ID, bCode.OrigBarcode, bCode.ProductionWorkOrderContractID.Value, (double)bCode.Quantity.Value);
                        this.AddDeliveryItem(diItem);

                        this.Delivery.Uploaded = false;

                        Deliveries.Save();
                        DeliveryItems.Save();
                        SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);

                        return Settings.ProductionDeliveryNote_EnableMultiScan;
                    }
                }

                await this.DisplayAlert("Barcode Error", "This barcode structure was not understood.", "OK");
            }
            catch (Exception exp)
            {
                await this.DisplayAlert("Error", "There was an error adding this barcode to the delivery.\n\n" + exp.Message, "OK");
            }
            finally
            {
                this.SetLoadingComplete();
            }

            return false;
        }

        /// <summary>
        /// Does not save; callers clear Uploaded and save afterwards. Each existing item is
        /// compared through DeliveryItem.Equals and the first match wins.
        /// </summary>
        private void AddDeliveryItem(DeliveryItem diItem)
        {
            //  Consolidate this item into any matching item already on the list.
            DeliveryItem diFound = null;

            foreach (DeliveryItem diMatch in m_dDelivery.DeliveryItems)
            {
                if (DeliveryItem.Equals(diMatch, diItem))
                {
                    diFound = diMatch;
                    break;
                }
            }

            // On a match the new quantity is added to the existing one (3 plus 2 gives 5) and the
            // new item is dropped, so it never receives a sort order.
            if (diFound != null)
            {
                //  Update the count of the matching one.
                diFound.SetQuantity(diFound.GetQuantity() + diItem.GetQuantity());
            }
            else
            {
                //  Add new
                diItem.SortOrder = m_dDelivery.NextItemSortOrder();
                diItem.Uploaded = false;
                // Only a genuinely new item gets the next sort order and is added to the delivery.
                m_dDelivery.DeliveryItems.Add(diItem);
            }
        }
    }
}
