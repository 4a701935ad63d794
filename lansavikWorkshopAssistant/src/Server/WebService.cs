/*
 * Wraps the base web service as one shared, reference-counted session. Create opens the session
 * for the first holder and hands every later caller the same instance; each Dispose gives back one
 * reference, and the session is closed when the count reaches zero. A single semaphore guards the
 * instance and the count on both paths. The search methods pass their arguments to the base class
 * and wrap each result in the local database model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;

namespace lansavik.WorkshopAssistant.Server
{
    public class WebService:
        SyveTro.WebService,
        IDisposable
    {
        private static WebService ms_wsInstance;
        private static SemaphoreSlim ms_ssCreationSemaphore = new SemaphoreSlim(1);
        private static int          ms_intInstanceCount     = 0;

        /// <summary>
        /// Needs a non-empty sync URL and user name, but only a non-null password, so an empty
        /// password still counts as configured.
        /// </summary>
        public static bool Configured
        {
            get
            {
                return Settings.SyncUrl != null &&
                    Settings.SyncUrl.Length > 0 &&
                    Settings.Username != null &&
                    Settings.Username.Length > 0 &&
                    Settings.Password != null;
            }
        }

        /// <summary>
        /// Example: two callers give counts 1 then 2 with one session opened; after both dispose
        /// the count is 0 and the next Create opens a new session. If opening throws, the count is
        /// not raised, the semaphore is still released and the exception reaches the caller.
        /// </summary>
        public static async Task<WebService> Create()
        {
            await ms_ssCreationSemaphore.WaitAsync();
            try
            {
                if (ms_intInstanceCount <= 0)
                {
                    ms_wsInstance = new WebService(Settings.SyncUrl);
                    await ms_wsInstance.SessionOpenAsync(Settings.Username, Settings.Password);
                }

                ms_intInstanceCount++;
            }
            finally
            {
                ms_ssCreationSemaphore.Release();
            }

            return ms_wsInstance;
        }

        private WebService(string strBaseUri)
            : base(strBaseUri)
        {
        }

        /// <summary>
        /// async void, so Dispose returns before the release completes. Errors from closing the
        /// session are ignored, and the count is clamped back to zero, so an extra release cannot
        /// push it negative for the next Create.
        /// </summary>
        private async void ReleaseWebService()
        {
            await ms_ssCreationSemaphore.WaitAsync();
            try
            {
                ms_intInstanceCount--;

                if (ms_intInstanceCount <= 0)
                {
                    try
                    {
                        await ms_wsInstance.SessionCloseAsync();
                    }
                    catch
                    {
                    }

                    ms_intInstanceCount = 0;
                }
            }
            catch
            {
            }
            finally
            {
                ms_ssCreationSemaphore.Release();
            }
        }

        public async Task<List<Database.Models.ItemSearchResult>> SearchItems(
            int? intHasProcessID = null,
            int? intProcessID = null,
            int? intContractID = null,
            int? intWorkOrderID = null,
            int? intPhaseID = null,
            int? intLotID = null,
            int? intBundleID = null,
            int? intItemLocationID = null,
            string strName = null,
            int? intLimit = null)
        {
            List<Database.Models.ItemSearchResult> lstOutput = new List<Database.Models.ItemSearchResult>();

            // Null filters are passed on unchanged; any exception from the base call reaches the
            // caller.
            IEnumerable<SyveTro.Models.ItemSearchResult> isrResults = await base.ItemSearchParams(
                intHasProcessID,
                intProcessID,
                intContractID,
                intWorkOrderID,
                intPhaseID,
                intLotID,
                intBundleID,
                intItemLocationID,
                strName,
                intLimit);

            foreach (SyveTro.Models.ItemSearchResult isrResult in isrResults)
            {
                lstOutput.Add(new Database.Models.ItemSearchResult(isrResult));
            }

            return lstOutput;
        }

        public async Task<List<Database.Models.ItemSearchResult>> SearchItemsBarcode(
            string strBarcode,
            int? intLimit = null)
        {
            List<Database.Models.ItemSearchResult> lstOutput = new List<Database.Models.ItemSearchResult>();

            // Same conversion as SearchItems, for a single barcode lookup.
            IEnumerable<SyveTro.Models.ItemSearchResult> isrResults = await base.ItemSearchBarcode(
                strBarcode,
                intLimit);

            foreach (SyveTro.Models.ItemSearchResult isrResult in isrResults)
            {
                lstOutput.Add(new Database.Models.ItemSearchResult(isrResult));
            }

            return lstOutput;
        }

        /// <summary>
        /// Every holder gets the same shared instance, so each Dispose releases one holder's count.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseWebService();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
