/*
 * Edits the list of items on a Loading that Init receives. Items arrive from search results
 * returned through ReverseInit, from hardware scans via OnBarcodeScanned, from a repeated
 * ScannerManager.ManualScan loop, and from typed barcodes. The three barcode paths go through
 * HandleBarcodeScan, which parses the code and builds an item. AddLoadingItem merges duplicates by
 * adding their quantities. After each change the Loading's Uploaded flag is cleared, the Loadings
 * and LoadingItems tables are saved, and a Loadings sync is triggered. Every handler dereferences
 * Loading, so Init must have supplied one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lansavik.WorkshopAssistant.Controls;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views;
using lansavik.WorkshopAssistant.Views.Loading;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.ViewModels.Loading
{
    public class LoadingEditItemsViewModel : BaseViewModel
    {

        string m_strManualBarcode = string.Empty;
        Database.Models.Loading m_lLoading = null;

        public Database.Models.Loading Loading
        {
            get => m_lLoading;
            private set
            {
                m_lLoading = value;
                NotifyPropertyChanged(nameof(Loading));
            }
        }

        public string ManualBarcode
        {
            get => m_strManualBarcode;
            set
            {
                if (m_strManualBarcode != value)
                {
                    m_strManualBarcode = value;
                    NotifyPropertyChanged(nameof(ManualBarcode));
                }
            }
        }

        public Command SearchItemsCommand { get; }
        public Command ScanBarcodeCommand { get; }
        public Command AddManualBarcodeCommand { get; }
        public Command<LoadingItem> DeleteItemCommand { get; }
        public Command<LoadingItem> EditQuantityCommand { get; }
        public Command GoBackCommand { get; }
        public Command CompleteLoadingCommand { get; }

        public LoadingEditItemsViewModel()
        {

            SearchItemsCommand = new Command(DoSearchItems);
            ScanBarcodeCommand = new Command(DoScanBarcode);
            AddManualBarcodeCommand = new Command(DoAddManualBarcode);
            DeleteItemCommand = new Command<LoadingItem>(DoDeleteItem);
            EditQuantityCommand = new Command<LoadingItem>(DoEditQuantity);
            GoBackCommand = new Command(DoGoBack);
            CompleteLoadingCommand = new Command(DoCompleteLoading);
        }

        protected override void Init(object initData)
        {
            if (initData is Database.Models.Loading lLoading)
            {
                Loading = lLoading;
            }
        }

        protected override void ReverseInit(object returnedData)
        {
            if (returnedData is ItemSearchResult isrResult)
            {
                // A single search result is appended directly as a new item, without the duplicate
                // merge that AddLoadingItem performs.
                LoadingItem liItem = LoadingItem.FromWebService(Loading.ID, isrResult);
                liItem.SortOrder = Loading.NextItemSortOrder();
                liItem.Uploaded = false;
                Loading.LoadingItems.Add(liItem);

                Loading.Uploaded = false;

                Database.Database.Loadings.Save();
                Database.Database.LoadingItems.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
            }
            else if (returnedData is List<ItemSearchResult> lResults)
            {
                // An empty list changes nothing, and saving and sync are skipped.
                if(lResults != null && lResults.Count > 0)
                {
                    foreach (ItemSearchResult isrSub in lResults)
                    {
                        LoadingItem diNewDItem = LoadingItem.FromWebService(Loading.ID, isrSub);
                        AddLoadingItem(diNewDItem);
                    }

                    Loading.Uploaded = false;

                    Database.Database.Loadings.Save();
                    Database.Database.LoadingItems.Save();
                    SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
                }
            }
        }

        protected override async void OnBarcodeScanned(string strBarcode)
        {
            await HandleBarcodeScan(strBarcode);
        }

        private async void DoSearchItems()
        {
            await PushPage<ItemSearchView>(Loading);
        }

        private async void DoScanBarcode()
        {
            try
            {
                // Scanning repeats while HandleBarcodeScan returns true. A null scan result or a
                // false return ends the loop.
                while (true)
                {
                    string strResult = await ScannerManager.ManualScan();
                    if (strResult == null)
                    {
                        return;
                    }

                    if(!await HandleBarcodeScan(strResult))
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error initiating barcode scan.\n\n" + ex.Message, "OK");
            }
        }

        private async void DoAddManualBarcode()
        {
            if(!string.IsNullOrEmpty(ManualBarcode))
            {
                // The typed text is upper-cased before parsing. The field is cleared afterwards
                // whether or not anything was parsed.
                await HandleBarcodeScan(ManualBarcode.ToUpper());
            }

            ManualBarcode = string.Empty;
        }

        private void DoDeleteItem(LoadingItem liItem)
        {
            // An item that is not in the collection is ignored, with no save or sync.
            if(Loading.LoadingItems.Contains(liItem))
            {
                Loading.LoadingItems.Remove(liItem);

                Loading.Uploaded = false;

                Database.Database.Loadings.Save();
                Database.Database.LoadingItems.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
            }
        }

        private async void DoEditQuantity(LoadingItem liItem)
        {
            int? intOrigQuantity = liItem.Quantity.HasValue ? (int?)liItem.Quantity.Value : null;

            try
            {
                int? intQuantity = await EnterQuantity.Invoke(null, intOrigQuantity);

                // Saves only when a value comes back and it differs from the original. For
                // example, original 5 and entered 5 gives no save, and a null return leaves the
                // item unchanged.
                if (intQuantity != null && !Object.Equals(intOrigQuantity, intQuantity))
                {
                    liItem.Quantity =  intQuantity.Value;

                    Loading.Uploaded = false;

                    Database.Database.Loadings.Save();
                    Database.Database.LoadingItems.Save();
                    SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
                }
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", "There was an error adjusting item quantity.\n\n" + ex.Message, "OK");
            }
        }

        private async void DoGoBack()
        {
            await ReplacePage<LoadingActionView>(Loading);
        }

        private async void DoCompleteLoading()
        {
            // DisplayAlert with two buttons returns true for the first ("Yes, complete it").
            if (await DisplayAlert("Complete Loading", "Are you sure you want to complete this loading? You will no longer be able to edit this loading.", "Yes, complete it", "No, keep it open"))
            {
                // This writes through the backing field, which holds the same object as Loading.
                m_lLoading.Status = SyveTro.Enums.LoadingStatusEnum.Complete;
                m_lLoading.Uploaded = false;

                m_lLoading.Save();

                SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
                await PopToPage<LoadingListView>();
            }
        }

        /// <summary>
        /// Returns true only when the barcode has both a contract ID and a quantity and
        /// Loading_EnableMultiScan is on. This holds even if the quantity prompt returned null and
        /// nothing was added. Every other outcome, including errors, returns false. The finally
        /// block clears the busy state before either return.
        /// </summary>
        private async Task<bool> HandleBarcodeScan(string strBarcode)
        {
            try
            {
                SetLoadingRunning("Adding barcode");

                Barcode bBarcode = new Barcode(strBarcode);

                if (bBarcode.ProductionWorkOrderContractID != null && bBarcode.Quantity != null)
                {
                    int? intQuantity = bBarcode.Quantity;
                    // A scanned quantity of 1 is used directly. Any quantity above 1 prompts for a
                    // value with no default, and a null answer adds nothing.
                    if (bBarcode.Quantity > 1)
                    {
                        intQuantity = await EnterQuantity.Invoke(null, null);
                    }

                    if (intQuantity != null)
                    {
                        // The stored barcode is rebuilt from the chosen quantity. For example,
                        // contract 123 with 4 entered becomes "C123Q4", whatever quantity the
                        // scanned code carried.
                        strBarcode = "C" + bBarcode.ProductionWorkOrderContractID.ToString() + "Q" + intQuantity.Value.ToString();

                        LoadingItem liItem = new LoadingItem(Loading.ID, strBarcode, bBarcode.ProductionWorkOrderContractID.Value, intQuantity.Value);

                        AddLoadingItem(liItem);

                        Loading.Uploaded = false;

                        Database.Database.Loadings.Save();
                        Database.Database.LoadingItems.Save();
                        SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
                    }

                    if (Settings.Loading_EnableMultiScan)
                    {
                        return true;
                    }
                }
                else
                {
                    await DisplayAlert("Barcode Error", "This barcode structure was not understood.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error adding this barcode to the load event.\n\n" + ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }

            return false;
        }

        /// <summary>
        /// Matches by LoadingItem.Equals against the current items. For example, an existing match
        /// with quantity 3 plus an incoming 2 becomes 5, and the incoming object is discarded. A
        /// new item gets the next sort order and is appended. Saving and sync are left to the
        /// caller.
        /// </summary>
        void AddLoadingItem(LoadingItem liItem)
        {
            LoadingItem liFound = null;
            foreach (LoadingItem l in m_lLoading.LoadingItems)
            {
                if (LoadingItem.Equals(l, liItem))
                {
                    liFound = l;
                    break;
                }
            }

            if (liFound != null)
            {
                liFound.SetQuantity(liFound.GetQuantity() + liItem.GetQuantity());
            }
            else
            {
                liItem.SortOrder = Loading.NextItemSortOrder();
                liItem.Uploaded = false;
                Loading.LoadingItems.Add(liItem);
            }
        }
    }
}
