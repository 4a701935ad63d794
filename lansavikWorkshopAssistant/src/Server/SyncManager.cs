/*
 * Keeps the device's local data in step with a web service from a single background loop. Init
 * starts a timer that requests every component every five minutes, including once right away, and
 * queues SyncThread on the thread pool. TriggerSync requests chosen components at any time. Both
 * OR their flags into a shared pending set under ms_objSyncRoot and signal an auto-reset event;
 * SyncThread wakes, takes and clears that set, and runs SyncAsync to completion on its own thread.
 * SyncAsync opens one WebService connection and calls the component methods in a fixed order, each
 * reporting progress through UpdateSyncStatus. Reference lists are fetched and passed to the model
 * classes, while deliveries and loadings get a two-way merge of local edits and server records,
 * with most model changes applied through OnMainThread, which waits until the UI thread has run
 * them.
 */
using SyveTro;
using SyveTro.Enums;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Models;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.ViewModels;

namespace lansavik.WorkshopAssistant.Server
{
    /// <summary>
    /// All sync state lives in static members, so there are no instances to create. Nothing is
    /// synced until Init has started the timer and the loop.
    /// </summary>
    public static class SyncManager
    {
        #region Constants

        /// <summary>
        /// Timer period in milliseconds, as System.Threading.Timer takes it: 300000 ms is five
        /// minutes between automatic full syncs.
        /// </summary>
        private const int SYNC_INTERVAL = 300000;

        #endregion

        #region Fields

        /// <summary>
        /// Guards the state, the status text, the facility ID and the pending component set. These
        /// are written by the sync thread and the timer callback, and read from other threads.
        /// </summary>
        private static readonly object ms_objSyncRoot = new object();
        /// <summary>
        /// Created once by Init. Because it is non-null after that, a later Init call returns
        /// without starting a second loop.
        /// </summary>
        private static Timer ms_tSyncTimer;
        /// <summary>
        /// Last state passed to UpdateSyncStatus, read through State. It starts as Idle, so readers
        /// see Idle before the loop has run.
        /// </summary>
        private static SyncState ms_ssState = SyncState.Idle;
        /// <summary>
        /// Status text paired with ms_ssState. When a pass throws, it holds the exception message.
        /// </summary>
        private static string ms_strSyncStatus = "Idle";
        /// <summary>
        /// Facility of the current web service connection, refreshed at the start of every
        /// SyncAsync call.
        /// </summary>
        private static int m_intUserFacilityID;
        /// <summary>
        /// Auto-reset, so several Set calls made before the loop wakes collapse into one wake-up.
        /// The flags those calls added are all kept in the pending set, so none of the requests is
        /// lost.
        /// </summary>
        private static AutoResetEvent ms_areTriggerSync;
        /// <summary>
        /// The sync thread tries to take this without waiting before each pass. If it is already
        /// held, that pass is skipped.
        /// </summary>
        private static Mutex ms_mSyncMutex = new Mutex();

        #endregion

        #region Public Enumerations

        /// <summary>
        /// Each member is a single bit so requests can be combined. For example, Contracts | Lots
        /// is 4 | 256 = 260, and SyncAsync tests each bit with HasFlag.
        /// </summary>
        [Flags]
        public enum SyncComponents : long
        {
            /// <summary>
            /// Bit 0. SyncAsync handles this one first, so the later checks that depend on
            /// capabilities see the values just fetched.
            /// </summary>
            Capabilities = 1 << 0,
            Config = 1 << 1,
            Contracts = 1 << 2,
            Processes = 1 << 3,
            Employees = 1 << 4,
            EmployeeHourlyRates = 1 << 5,
            CostCodes = 1 << 6,
            Bundles = 1 << 7,
            Lots = 1 << 8,
            Phases = 1 << 9,
            ShippingAgents = 1 << 10,
            Facilities = 1 << 11,
            ItemLocations = 1 << 12,
            Trailers = 1 << 13,
            ProductionPhotos = 1 << 14,
            Deliveries = 1 << 15,
            Loadings = 1 << 16,
            Addresses = 1 << 17,

            /// <summary>
            /// Empty set. The loop treats it as nothing to do and skips the pass.
            /// </summary>
            None = 0x0,
            /// <summary>
            /// Sets the low 32 bits, so every one of the 18 defined flags tests true with HasFlag.
            /// The timer callback uses it to request a full sync.
            /// </summary>
            All = 0xFFFFFFFF
        }

        /// <summary>
        /// Reported to the UI through UpdateSyncStatus. Syncing is set while a pass runs, Idle
        /// after it completes, and Errored when it throws.
        /// </summary>
        public enum SyncState
        {
            Idle,
            Syncing,
            Errored
        }

        #endregion

        #region Properties

        /// <summary>
        /// One shared instance that SyncCapabilitiesAsync updates in place. SyncAsync reads it to
        /// decide whether addresses, production photos, deliveries and loadings are synced at all.
        /// </summary>
        public static Capabilities Capabilities { get; } = new Capabilities();

        /// <summary>
        /// Pending components waiting for the next pass. TriggerSync and the timer callback OR
        /// flags into it under ms_objSyncRoot, and SyncThread swaps it back to None under the same
        /// lock.
        /// </summary>
        private static SyncComponents ms_scSyncComponents;

        /// <summary>
        /// Read under the lock because the sync thread writes it. State and SyncStatus are locked
        /// separately, so two reads in a row may come from different updates.
        /// </summary>
        public static SyncState State
        {
            get
            {
                lock (ms_objSyncRoot)
                {
                    return ms_ssState;
                }
            }
        }

        /// <summary>
        /// Text written with the state by UpdateSyncStatus, such as a progress line or an exception
        /// message.
        /// </summary>
        public static string SyncStatus
        {
            get
            {
                lock (ms_objSyncRoot)
                {
                    return ms_strSyncStatus;
                }
            }
        }

        /// <summary>
        /// Assigned only inside SyncAsync, from the connection. It keeps its last value between
        /// passes and after a failed pass.
        /// </summary>
        public static int UserFacilityID
        {
            get
            {
                lock (ms_objSyncRoot)
                {
                    return m_intUserFacilityID;
                }
            }
            private set
            {
                lock (ms_objSyncRoot)
                {
                    m_intUserFacilityID = value;
                }
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// The timer's due time of 0 makes its first callback fire at once, so the first pass after
        /// Init is a full sync. Repeated calls find the timer already set and do nothing.
        /// </summary>
        public static void Init()
        {
            if (ms_tSyncTimer == null)
            {
                // The event is created before the timer starts because the immediate first
                // callback calls Set on it.
                ms_areTriggerSync = new AutoResetEvent(false);
                ms_tSyncTimer = new Timer(ms_tSyncTimer_Timeout, null, 0, SYNC_INTERVAL);

                // The loop runs on a pool thread and only leaves on a ThreadAbortException, so it
                // holds that thread for the life of the process.
                ThreadPool.QueueUserWorkItem(delegate
                    {
                        SyncThread();
                    });
            }
        }

        /// <summary>
        /// Adds components to the pending set and wakes the loop. A request made while a pass is
        /// running stays in the set, because the loop clears the set only when it takes it, and the
        /// next pass serves it. Before Init the event is null: the flags are stored but nothing
        /// wakes until Init's first timer callback.
        /// </summary>
        public static void TriggerSync(SyncComponents scComponents)
        {
            lock (ms_objSyncRoot)
            {
                // OR rather than assignment keeps flags that earlier callers added and the loop
                // hasn't taken yet.
                ms_scSyncComponents |= scComponents;
                ms_areTriggerSync?.Set();
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Timer callback, called on a pool thread every SYNC_INTERVAL. It requests every component
        /// in the same way TriggerSync does.
        /// </summary>
        private static void ms_tSyncTimer_Timeout(object state)
        {
            lock (ms_objSyncRoot)
            {
                ms_scSyncComponents |= SyncComponents.All;
                ms_areTriggerSync?.Set();
            }
        }

        /// <summary>
        /// Stores the pair under the lock and then notifies view models. The notification is made
        /// after the lock is released, so the lock isn't held while view-model code runs.
        /// </summary>
        private static void UpdateSyncStatus(SyncState ssState, string strSyncStatus)
        {
            lock (ms_objSyncRoot)
            {
                ms_ssState = ssState;
                ms_strSyncStatus = strSyncStatus;
            }

            BaseViewModel.DispatchSyncStatusUpdated(ssState, strSyncStatus);
        }

        /// <summary>
        /// The loop waits for a signal, takes the pending components, and runs one pass. Every
        /// exception except a thread abort is caught, so a failure in one pass never stops later
        /// passes.
        /// </summary>
        private static void SyncThread()
        {
            // Publishes Idle once when the loop starts.
            UpdateSyncStatus(SyncState.Idle, "Idle");
            while (true)
            {
                try
                {
                    // Blocks until TriggerSync or the timer callback sets the event.
                    ms_areTriggerSync.WaitOne();

                    SyncComponents scSyncComponents;
                    // Taking and clearing the set under the lock means a request that arrives
                    // during the pass goes into a fresh set and gets its own pass.
                    lock (ms_objSyncRoot)
                    {
                        scSyncComponents = ms_scSyncComponents;
                        ms_scSyncComponents = SyncComponents.None;
                    }

                    // A pass runs only when something was requested, the web service is
                    // configured, and the mutex is free. In every other case the components taken
                    // above are cleared without being synced, and the timer requests All again
                    // within five minutes.
                    if ((scSyncComponents != SyncComponents.None) && WebService.Configured && ms_mSyncMutex.WaitOne(0))
                    {
                        try
                        {
                            try
                            {
                                // Blocks this thread on the async work. The mutex belongs to the
                                // thread that acquired it, so ReleaseMutex in the finally below
                                // must run on this same thread.
                                SyncAsync(scSyncComponents).GetAwaiter().GetResult();
                                // Reached only when every requested component finished without
                                // throwing.
                                UpdateSyncStatus(SyncState.Idle, "Idle");
                            }
                            catch (ThreadAbortException)
                            {
                                // Rethrown so an abort ends the loop instead of being reported as
                                // a sync error.
                                throw;
                            }
                            catch (Exception e)
                            {
                                // Any failure from SyncAsync ends the pass. Components that had
                                // not run yet are not put back into the pending set.
                                UpdateSyncStatus(SyncState.Errored, e.Message);
                            }
                        }
                        finally
                        {
                            // Runs on success or failure, so the next pass can take the mutex.
                            ms_mSyncMutex.ReleaseMutex();
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Same as above, for an abort raised outside the inner block, such as during
                    // WaitOne.
                    throw;
                }
                catch
                {
                    // Something has failed within our error catching -- we'll just ignore this for now and see what 
                    // happens to the connectivity of the app
                }
            }
        }

        /// <summary>
        /// Runs each requested component once, in the fixed order below, over one connection,
        /// whatever order the flags were combined in. A component that throws stops the rest of the
        /// pass. Addresses and ProductionPhotos swallow their own lookup failures, so those two
        /// never stop it.
        /// </summary>
        private static async Task SyncAsync(SyncComponents scCommands)
        {
            // Shown while WebService.Create is connecting.
            UpdateSyncStatus(SyncState.Syncing, "Connecting...");

            // The connection is disposed when the pass ends, including when a component throws.
            using (WebService wsService = await WebService.Create())
            {
                // Set before any component runs, so code reading UserFacilityID during the pass
                // sees this connection's facility.
                UserFacilityID = wsService.FacilityID;

                // Runs before the capability-gated components, so a full sync decides about
                // addresses, photos, deliveries and loadings using fresh values.
                if (scCommands.HasFlag(SyncComponents.Capabilities))
                {
                    await SyncCapabilitiesAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Config))
                {
                    await SyncConfigAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Contracts))
                {
                    await SyncContractsAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Processes))
                {
                    await SyncProcessesAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Employees))
                {
                    await SyncEmployeesAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.EmployeeHourlyRates))
                {
                    await SyncEmployeeHourlyRatesAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.CostCodes))
                {
                    await SyncCostCodesAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Bundles))
                {
                    await SyncBundlesAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Lots))
                {
                    await SyncLotsAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Phases))
                {
                    await SyncPhasesAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.ShippingAgents))
                {
                    await SyncShippingAgentsAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Facilities))
                {
                    await SyncFacilitiesAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.ItemLocations))
                {
                    await SyncItemLocationsAsync(wsService);
                }

                if (scCommands.HasFlag(SyncComponents.Trailers))
                {
                    await SyncTrailersAsync(wsService);
                }

                // Both the flag and the capability must be set. A TriggerSync(Addresses) on its
                // own uses the capabilities from the last pass that fetched them.
                if (scCommands.HasFlag(SyncComponents.Addresses) && Capabilities.Addresses)
                {
                    await SyncAddressesAsync(wsService);
                }

                // Gated in the same way as addresses, on the ProductionPhotos capability.
                if (scCommands.HasFlag(SyncComponents.ProductionPhotos) && Capabilities.ProductionPhotos)
                {
                    await SyncProductionPhotosAsync(wsService);
                }

                // Deliveries are two-way, so when the capability is off, local notes are neither
                // uploaded nor refreshed.
                if (scCommands.HasFlag(SyncComponents.Deliveries) && Capabilities.Deliveries)
                {
                    await SyncDeliveriesAsync(wsService);
                }

                // Loadings are gated in the same way, on the Loadings capability.
                if (scCommands.HasFlag(SyncComponents.Loadings) && Capabilities.Loadings)
                {
                    await SyncLoadingsAsync(wsService);
                }
            }
        }

        /// <summary>
        /// Fetches capabilities and applies them to the shared instance. Any failure is swallowed,
        /// so the previous values stay in force and the pass continues.
        /// </summary>
        private static async Task SyncCapabilitiesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Checking capabilities...");

            try
            {
                // Takes the shared instance through the property, so Update changes the object
                // that SyncAsync checks afterwards.
                Capabilities capabilities = Capabilities;
                SyveTro.Models.Capabilities c = await wsService.GetCapabilities();
                capabilities.Update(c);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies server configuration into Settings, then applies the server's licence key when it
        /// differs from the current one. A failure from GetConfig propagates and ends the pass
        /// before any setting is changed.
        /// </summary>
        private static async Task SyncConfigAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing config...");

            SyveTro.Models.Config cConfig = await wsService.GetConfig();

            // Settings
            Settings.General_ThumbnailImageSize = cConfig.GeneralConfig.ThumbnailImageSize;
            // Settings are assigned one at a time, so a failure partway through leaves some values
            // updated and some not.
            Settings.JobAssistant_ColumnDisplayMode = cConfig.JobAssistantConfig.ColumnDisplayMode;
            Settings.JobAssistant_JobSelectMethod = cConfig.JobAssistantConfig.JobSelectMethod;
            Settings.JobAssistant_EnableShiftOperations = cConfig.JobAssistantConfig.EnableShiftOperations;
            Settings.JobAssistant_EnableNotesEditing = cConfig.JobAssistantConfig.EnableNotesEditing;
            Settings.Timesheets_EnableFillerJob = cConfig.TimesheetsConfig.EnableFillerJob;
            Settings.Timesheets_FillerContractID = cConfig.TimesheetsConfig.FillerContractID;
            Settings.Timesheets_FillerProcessID = cConfig.TimesheetsConfig.FillerProcessID;
            Settings.Timesheets_ContractTextSource = cConfig.TimesheetsConfig.ContractTextSource;
            Settings.Timesheets_TimesheetEntryMode = cConfig.TimesheetsConfig.TimesheetEntryMode;
            Settings.ProductionDeliveryNote_EnableAutoName = cConfig.ProductionDeliveryNoteConfig.EnableAutoName;
            Settings.ProductionDeliveryNote_StorageMask = cConfig.ProductionDeliveryNoteConfig.StorageMask;
            Settings.ProductionDeliveryNote_WorkshopMask = cConfig.ProductionDeliveryNoteConfig.WorkshopMask;
            Settings.ProductionDeliveryNote_SubContractorMask = cConfig.ProductionDeliveryNoteConfig.SubContractorMask;
            Settings.ProductionDeliveryNote_ErectionSiteMask = cConfig.ProductionDeliveryNoteConfig.ErectionSiteMask;
            Settings.ProductionDeliveryNote_ContractOffSiteMask = cConfig.ProductionDeliveryNoteConfig.ContractOffSiteMask;
            // Null lists are skipped, so the stored field lists stay as they were when the server
            // sends none.
            if (cConfig.ProductionDeliveryNoteConfig.DeliveryItemFields != null)
            {
                Settings.ProductionDeliveryNote_DeliveryItemFields = cConfig.ProductionDeliveryNoteConfig.DeliveryItemFields;
            }
            if (cConfig.ProductionDeliveryNoteConfig.ItemSearchResultFields != null)
            {
                Settings.ProductionDeliveryNote_ItemSearchResultFields = cConfig.ProductionDeliveryNoteConfig.ItemSearchResultFields;
            }
            Settings.ProductionPhotos_ItemSearchResultFields = cConfig.ProductionPhotosConfig.ItemSearchResultFields;
            // The null-conditional covers a missing LoadingConfig as well as a missing list;
            // either case leaves the stored loading fields unchanged.
            if (cConfig.LoadingConfig?.LoadingItemFields != null)
            {
                Settings.Loading_LoadingItemFields = cConfig.LoadingConfig.LoadingItemFields;
            }

            // Check licence against the config
            if (!string.IsNullOrEmpty(cConfig.LicenseKey) && Regex.IsMatch(cConfig.LicenseKey, "^[0-9]{5}-[0-9]{5}-[0-9]{5}-[0-9]{5}-[0-9]{5}$"))
            {
                // Only keys made of five groups of five digits reach this check. When no key is
                // installed, the right-hand side is null, so the keys differ and activation runs.
                // An empty or malformed key from the server leaves the current licence alone.
                if (cConfig.LicenseKey.ToLower() != Managers.LicenceManager.Licensing.LicenseKey?.ToLower())
                {
                    UpdateSyncStatus(SyncState.Syncing, "Applying device license...");

                    // A failed activation propagates and ends the pass, after the settings above
                    // have already been stored.
                    await Managers.LicenceManager.Licensing.ActivateLicenseAsync(cConfig.LicenseKey);
                }
            }
        }

        /// <summary>
        /// Fetches on the sync thread, then applies the list on the UI thread and waits for it. A
        /// lookup failure ends the pass, while an exception inside SyncFromWebService is swallowed
        /// by OnMainThread.
        /// </summary>
        private static async Task SyncContractsAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing contracts...");

            List<SyveTro.Models.Contract> lstContracts = await wsService.LookupContracts();
            OnMainThread(() =>
                {
                    Contract.SyncFromWebService(lstContracts);
                });
        }

        /// <summary>
        /// Same fetch-then-apply pattern as contracts, for processes.
        /// </summary>
        private static async Task SyncProcessesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing processes...");

            List<SyveTro.Models.Process> lstProcesses = await wsService.LookupProcesses();
            OnMainThread(() =>
                {
                    Process.SyncFromWebService(lstProcesses);
                });
        }

        /// <summary>
        /// Same pattern, for employees. The false argument is passed through to LookupEmployees
        /// unchanged.
        /// </summary>
        private static async Task SyncEmployeesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing employees...");

            List<SyveTro.Models.Employee> lstEmployees = await wsService.LookupEmployees(false);
            OnMainThread(() =>
                {
                    Employee.SyncFromWebService(lstEmployees);
                });
        }

        /// <summary>
        /// Same pattern, for employee hourly rates.
        /// </summary>
        private static async Task SyncEmployeeHourlyRatesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing rates...");

            List<SyveTro.Models.EmployeeHourlyRate> lstEmployeeHourlyRates = await wsService.LookupEmployeeRates();
            OnMainThread(() =>
                {
                    EmployeeHourlyRate.SyncFromWebService(lstEmployeeHourlyRates);
                });
        }

        /// <summary>
        /// Same pattern, for cost codes.
        /// </summary>
        private static async Task SyncCostCodesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing cost codes...");

            List<SyveTro.Models.CostCode> lstCostCodes = await wsService.LookupCostCodes();
            OnMainThread(() =>
                {
                    CostCode.SyncFromWebService(lstCostCodes);
                });
        }

        /// <summary>
        /// Same pattern, for bundles.
        /// </summary>
        private static async Task SyncBundlesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing bundles...");

            List<SyveTro.Models.Bundle> lstBundles = await wsService.LookupBundles();
            OnMainThread(() =>
                {
                    Bundle.SyncFromWebService(lstBundles);
                });
        }

        /// <summary>
        /// Same pattern, for lots.
        /// </summary>
        private static async Task SyncLotsAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing lots...");

            List<SyveTro.Models.Lot> lstLots = await wsService.LookupLots();
            OnMainThread(() =>
                {
                    Lot.SyncFromWebService(lstLots);
                });
        }

        /// <summary>
        /// Same pattern, for phases.
        /// </summary>
        private static async Task SyncPhasesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing phases...");

            List<SyveTro.Models.Phase> lstPhases = await wsService.LookupPhases();
            OnMainThread(() =>
                {
                    Phase.SyncFromWebService(lstPhases);
                });
        }

        /// <summary>
        /// Same pattern, for shipping agents.
        /// </summary>
        private static async Task SyncShippingAgentsAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing shipping agents...");

            List<SyveTro.Models.ShippingAgent> lstShippingAgents = await wsService.LookupShippingAgents();
            OnMainThread(() =>
                {
                    ShippingAgent.SyncFromWebService(lstShippingAgents);
                });
        }

        /// <summary>
        /// Same pattern, for facilities.
        /// </summary>
        private static async Task SyncFacilitiesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing facilities...");

            List<SyveTro.Models.Facility> lstFacilities = await wsService.LookupFacilities();
            OnMainThread(() =>
                {
                    Facility.SyncFromWebService(lstFacilities);
                });
        }

        /// <summary>
        /// Same pattern, for item locations.
        /// </summary>
        private static async Task SyncItemLocationsAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing item locations...");

            List<SyveTro.Models.ItemLocation> lstItemLocations = await wsService.LookupItemLocations();
            OnMainThread(() =>
                {
                    ItemLocation.SyncFromWebService(lstItemLocations);
                });
        }

        /// <summary>
        /// Same pattern, for trailers.
        /// </summary>
        private static async Task SyncTrailersAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing trailers...");

            List<SyveTro.Models.Trailer> lstTrailers = await wsService.LookupTrailers();
            OnMainThread(() =>
                {
                    Trailer.SyncFromWebService(lstTrailers);
                });
        }

        /// <summary>
        /// Unlike the lookups above, a failed address lookup is swallowed. Local addresses stay
        /// untouched and the rest of the pass goes on.
        /// </summary>
        private static async Task SyncAddressesAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing addresses...");

            List<SyveTro.Models.Address> lstAddresses;
            try
            {
                lstAddresses = await wsService.LookupAddresses();
            }
            catch
            {
                // Returning here skips the apply step, so a failed fetch never reaches
                // SyncFromWebService with an empty list.
                return;
            }

            OnMainThread(() =>
            {
                Address.SyncFromWebService(lstAddresses);
            });
        }

        /// <summary>
        /// Same fetch-then-apply pattern, for production photo headings. A lookup failure ends the
        /// pass.
        /// </summary>
        private static async Task SyncProductionPhotosAsync(WebService wsService)
        {
            UpdateSyncStatus(SyncState.Syncing, "Syncing production photo headings...");

            List<SyveTro.Models.ProductionPhotosHeading> lstProductionPhotoHeadings = await wsService.LookupProductionPhotosHeadings();
            OnMainThread(() =>
                {
                    ProductionPhotosHeading.SyncFromWebService(lstProductionPhotoHeadings);
                });
        }

        /// <summary>
        /// Merges delivery notes in four phases. First it sends local deletions, then it uploads
        /// new or changed notes with their items and photos. Next it fetches the server's open
        /// notes and works out which to insert, update or drop. Last it applies those downloads and
        /// removes the dropped records.
        /// </summary>
        private static async Task SyncDeliveriesAsync(WebService wsService)
        {
            // IDs whose items and photos are removed at the end. It collects deleted notes,
            // submitted notes and notes the server no longer lists; an ID may appear twice, which
            // Contains handles.
            List<Guid> lstToRemoveIDs = new List<Guid>();

            List<Delivery> lstToDelete = new List<Delivery>();
            List<Delivery> lstToUpload = new List<Delivery>();
            List<Delivery> lstToInsert = new List<Delivery>();
            List<Delivery> lstToUpdate = new List<Delivery>();
            // Only notes in this list lose their Delivery row at the end. A deleted or submitted
            // note is dropped only once the server stops listing it as open.
            List<Delivery> lstToRemove = new List<Delivery>();

            UpdateSyncStatus(SyncState.Syncing, "Syncing deliveries...");

            List<SyveTro.Models.Delivery> lstOpenDeliveries;
            
            #region Build Changes Lists

            // Put all Deliveries that are marked for delete into a list
            foreach (Delivery dDelivery in Database.Database.Deliveries)
            {
                // A note marked deleted locally is never uploaded; it is only sent to
                // DeleteDelivery.
                if (dDelivery.Deleted == true)
                {
                    lstToDelete.Add(dDelivery);
                }
            }

            // Send the list of to be deleted Deliveries to the web service
            for (int intIndex = 0; intIndex < lstToDelete.Count; intIndex++)
            {
                Delivery dDelivery = lstToDelete[intIndex];
                // Progress counts from 1. With 3 notes to delete, the status reads "Deleting 1/3"
                // through "Deleting 3/3".
                UpdateSyncStatus(SyncState.Syncing, string.Format("Syncing deliveries (Deleting {0}/{1})...", intIndex + 1, lstToDelete.Count));

                try
                {
                    await wsService.DeleteDelivery(dDelivery.ID);
                }
                catch (Exception e)
                {
                    // The error is recorded on the note, and its ID is still queued below, so its
                    // items and photos are removed either way.
                    dDelivery.Error = e.Message;
                    dDelivery.Save();
                }

                lstToRemoveIDs.Add(dDelivery.ID);
            }

            // Put all Deliveries that are marked for upload into a list
            foreach (Delivery dDelivery in Database.Database.Deliveries)
            {
                if (dDelivery.Deleted == false)
                {
                    // A note qualifies when its header was never uploaded, or when any item or
                    // photo is still pending. A header-only change after upload needs Uploaded set
                    // back to false to be picked up.
                    if ((dDelivery.Uploaded == false) || (dDelivery.AllItemsUploaded() == false) || (dDelivery.AllPhotosUploaded() == false))
                    {
                        lstToUpload.Add(dDelivery);
                    }
                }
            }

            // Send the list of Deliveries that need to be uploaded to the web service
            for (int intIndex = 0; intIndex < lstToUpload.Count; intIndex++)
            {
                Delivery dDelivery = lstToUpload[intIndex];
                UpdateSyncStatus(SyncState.Syncing, string.Format("Syncing deliveries (Uploading {0}/{1})...", intIndex + 1, lstToUpload.Count));

                // Only a header the server hasn't accepted goes through this create step. Notes
                // already on the server skip straight to sending their items and photos.
                if (dDelivery.Uploaded == false)
                {
                    // The local status is restored after the save, so a note the user submitted
                    // stays Complete and is submitted later in this loop.
                    DeliveryStatusEnum dseOldStatusID = dDelivery.StatusID;

                    // Built from the local note before its status is changed, so dseOldStatusID
                    // and the object sent start from the same value.
                    SyveTro.Models.Delivery wdDelivery = dDelivery.ToWebService();

                    // The note is created on the server as ReadyToShip, not Complete. Its items
                    // and photos then reach the server before the note is submitted.
                    if (wdDelivery.StatusID == DeliveryStatusEnum.Complete)
                    {
                        wdDelivery.StatusID = DeliveryStatusEnum.ReadyToShip;
                    }

                    try
                    {
                        // Create the new Delivery on the server
                        await wsService.SaveDelivery(wdDelivery);

                        // Runs only when SaveDelivery didn't throw. OnMainThread waits for it, so
                        // the note is updated before its items are sent.
                        OnMainThread(() =>
                        {
                            // Update the local database to use the web service information
                            dDelivery.UpdateFromWebService(wdDelivery);
                            dDelivery.StatusID = dseOldStatusID;
                        });
                    }
                    catch (WebServiceException wseWebServiceException)
                    {
                        // The status is restored and Uploaded stays false, so the next pass tries
                        // the create step again. None of this note's items or photos are sent in
                        // this pass.
                        OnMainThread(() =>
                        {
                            dDelivery.StatusID = dseOldStatusID;
                            dDelivery.Error = wseWebServiceException.InnerMessage;
                            dDelivery.Uploaded = false;
                            dDelivery.Save();
                        });

                        // Once we've had an error uploading we can't do anything else with this Delivery this sync, so move onto the next one
                        continue;
                    }
                    catch (Exception eException)
                    {
                        OnMainThread(() =>
                        {
                            dDelivery.StatusID = dseOldStatusID;
                            dDelivery.Error = eException.Message;
                            dDelivery.Uploaded = false;
                            dDelivery.Save();
                        });

                        // Once we've had an error uploading we can't do anything else with this Delivery this sync, so move onto the next one
                        continue;
                    }
                }

                // Reached both for notes just created and for notes already on the server with
                // pending items or photos. The items and photos calls have no try block, so a
                // failure here ends the whole pass and the remaining notes wait for the next one.
                List<SyveTro.Models.DeliveryItem> lstDeliveryItems = DeliveryItem.ToWebService(dDelivery.DeliveryItems);

                // Upload the items
                long lngNewRowVersion = await wsService.SyncDeliveryItems(dDelivery.ID, lstDeliveryItems);

                // OnMainThread waits until this runs, so the lambda reads the items' row version
                // before the photos call below reassigns lngNewRowVersion.
                OnMainThread(() =>
                {
                    dDelivery.RowVersion = lngNewRowVersion;
                    dDelivery.SyncItemsFromWebService(lstDeliveryItems);
                });

                // Photos are sent after items, and each call returns the row version that the
                // local note then takes.
                List<SyveTro.Models.DeliveryPhoto> lstDeliveryPhotos = DeliveryPhoto.ToWebService(dDelivery.DeliveryPhotos);

                // Upload the photos
                lngNewRowVersion = await wsService.SyncDeliveryPhotos(dDelivery.ID, lstDeliveryPhotos);

                OnMainThread(() =>
                {
                    dDelivery.RowVersion = lngNewRowVersion;
                    // The items and photos the server answered for were marked uploaded as they were
                    // updated; an item added while this pass ran stays pending for the next.
                    dDelivery.SyncPhotosFromWebService(lstDeliveryPhotos);
                });

                // The note is submitted only after its items and photos have been accepted. If the
                // submit fails, the note goes back to ReadyToShip and is marked for another
                // upload.
                if (dDelivery.StatusID == DeliveryStatusEnum.Complete)
                {
                    // Convert the Delivery to a web service Delivery
                    SyveTro.Models.Delivery wdDelivery = dDelivery.ToWebService();

                    // Try to update the Delivery record on the server
                    try
                    {
                        // Sends the header again, this time with its Complete status, now that
                        // items and photos have been accepted.
                        await wsService.SaveDelivery(wdDelivery);
                    }
                    catch (WebServiceException wseWebServiceException)
                    {
                        OnMainThread(() =>
                        {
                            // Once set to ReadyToShip, the note isn't submitted again until its
                            // status is set back to Complete.
                            dDelivery.StatusID = DeliveryStatusEnum.ReadyToShip;
                            dDelivery.Error = wseWebServiceException.InnerMessage;
                            dDelivery.Uploaded = false;
                            dDelivery.Save();
                        });

                        // Once we've had an error uploading we can't do anything else with this Delivery this sync, so move onto the next one
                        continue;
                    }
                    catch (Exception eException)
                    {
                        OnMainThread(() =>
                        {
                            dDelivery.StatusID = DeliveryStatusEnum.ReadyToShip;
                            dDelivery.Error = eException.Message;
                            dDelivery.Uploaded = false;
                            dDelivery.Save();
                        });

                        // Once we've had an error uploading we can't do anything else with this Delivery this sync, so move onto the next one
                        continue;
                    }

                    // Once it's been submitted it will get closed on the server, so remove it from the local database
                    lstToRemoveIDs.Add(dDelivery.ID);
                }

                // Reached only when every upload step for this note succeeded. Clearing Error
                // drops a message left by an earlier failed pass, and setting Uploaded true makes
                // a submitted note eligible for removal once the server stops listing it.
                OnMainThread(() =>
                {
                    dDelivery.Error = null;
                    dDelivery.Uploaded = true;

                    dDelivery.Save();
                });
            }

            // Get open Deliveries from the web service to be downloaded
            lstOpenDeliveries = await wsService.GetOpenDeliveries();

            // Build up the required download changes
            Dictionary<Guid, SyveTro.Models.Delivery> dicDownloadedDeliveries = new Dictionary<Guid, SyveTro.Models.Delivery>();
            // Indexes the open notes by ID. Dictionary.Add throws if the server lists the same ID
            // twice, and that ends the pass.
            foreach (SyveTro.Models.Delivery awsdDelivery in lstOpenDeliveries)
            {
                dicDownloadedDeliveries.Add(awsdDelivery.ID, awsdDelivery);
            }

            // Put all Deliveries that have been closed into a list because they need removing
            foreach (Delivery dDelivery in Database.Database.Deliveries)
            {
                // A note the server no longer lists is dropped only if it was uploaded or deleted.
                // A note created offline whose upload failed has Uploaded false, so it is kept for
                // the next upload attempt.
                if (!dicDownloadedDeliveries.ContainsKey(dDelivery.ID) && (dDelivery.Uploaded || dDelivery.Deleted))
                {
                    lstToRemove.Add(dDelivery);
                    lstToRemoveIDs.Add(dDelivery.ID);
                }
            }

            // Check for changes in the database
            Dictionary<Guid, Delivery> dicLocalDeliveries = new Dictionary<Guid, Delivery>();
            // Built before any removal is applied, so notes queued for removal still count as
            // local here. That is harmless because those notes are absent from the open list.
            foreach (Delivery dDelivery in Database.Database.Deliveries)
            {
                dicLocalDeliveries.Add(dDelivery.ID, dDelivery);
            }

            // See if there are any Deliveries to insert -- ones that the web service has that the local database doesn't
            foreach (SyveTro.Models.Delivery awsdDelivery in lstOpenDeliveries)
            {
                // Open notes that don't exist locally are inserted. Their headers come from the
                // open list, and their items and photos are fetched in the download phase.
                if (!dicLocalDeliveries.ContainsKey(awsdDelivery.ID))
                {
                    lstToInsert.Add(Delivery.FromWebService(awsdDelivery));
                }
            }

            // See if there are any Deliveries to update -- ones that the web service has a different row version on to the local database
            foreach (Delivery dDelivery in Database.Database.Deliveries)
            {
                if (dicDownloadedDeliveries.ContainsKey(dDelivery.ID))
                {
                    // A note is refreshed only when the server's row version differs from the
                    // local one. Equal versions mean no download.
                    if (dicDownloadedDeliveries[dDelivery.ID].RowVersion != dDelivery.RowVersion)
                    {
                        if (!lstToUpdate.Contains(dDelivery))
                        {
                            lstToUpdate.Add(dDelivery);
                        }
                    }
                }
            }

            #endregion

            #region Make Changes

            // Download all the to be inserted Deliveries
            for (int intIndex = 0; intIndex < lstToInsert.Count; intIndex++)
            {
                // Get the next Delivery to insert
                Delivery dDelivery = lstToInsert[intIndex];
                // Inserts and updates share one counter. With 2 inserts and 3 updates, inserts
                // show 1/5 and 2/5 and updates continue from 3/5 to 5/5.
                UpdateSyncStatus(SyncState.Syncing, string.Format("Syncing deliveries (Downloading {0}/{1})...", intIndex + 1, lstToInsert.Count + lstToUpdate.Count));

                // Get the Delivery items and photos
                List<SyveTro.Models.DeliveryItem> lstDeliveryItems;
                List<SyveTro.Models.DeliveryPhoto> lstDeliveryPhotos;
                try
                {
                    lstDeliveryItems = await wsService.GetDeliveryItems(dDelivery.ID);
                    lstDeliveryPhotos = await wsService.GetDeliveryPhotos(dDelivery.ID, true);
                }
                catch
                {
                    // A failed fetch skips the note without adding it locally. It is still missing
                    // on the next pass, so the insert is tried again.
                    continue;
                }

                OnMainThread(() =>
                {
                    dDelivery.SyncItemsFromWebService(lstDeliveryItems);
                    dDelivery.SyncPhotosFromWebService(lstDeliveryPhotos);

                    dDelivery.Error = null;
                    // Marked uploaded so the next pass's upload selection, which picks notes with
                    // Uploaded false, doesn't send a downloaded note back.
                    dDelivery.Uploaded = true;
                    dDelivery.MarkChildrenUploaded();

                    // Added to the in-memory collection before Save, so later passes see it in
                    // Database.Database.Deliveries.
                    Database.Database.Deliveries.Add(dDelivery);
                    dDelivery.Save();
                });
            }

            // Update all the local Deliveries that were also in the web service changes list
            for (int intIndex = 0; intIndex < lstToUpdate.Count; intIndex++)
            {
                // Get the next Delivery to update
                Delivery dDelivery = lstToUpdate[intIndex];
                // Continues the shared counter after the inserts, as worked through above.
                UpdateSyncStatus(SyncState.Syncing, string.Format("Syncing deliveries (Downloading {0}/{1})...", lstToInsert.Count + intIndex + 1, lstToInsert.Count + lstToUpdate.Count));

                // Get the Delivery items and photos
                List<SyveTro.Models.DeliveryItem> lstDeliveryItems;
                List<SyveTro.Models.DeliveryPhoto> lstDeliveryPhotos;
                try
                {
                    lstDeliveryItems = await wsService.GetDeliveryItems(dDelivery.ID);
                    lstDeliveryPhotos = await wsService.GetDeliveryPhotos(dDelivery.ID, true);
                }
                catch (WebServiceException wseWebServiceException)
                {
                    OnMainThread(() =>
                    {
                        dDelivery.Error = wseWebServiceException.InnerMessage;
                        // Uploaded false sends this note through the header save step in the next
                        // pass, instead of refreshing it from the server.
                        dDelivery.Uploaded = false;
                        dDelivery.Save();
                    });

                    continue;
                }
                catch (Exception eException)
                {
                    OnMainThread(() =>
                    {
                        dDelivery.Error = eException.Message;
                        dDelivery.Uploaded = false;
                        dDelivery.Save();
                    });

                    continue;
                }

                OnMainThread(() =>
                {
                    // Takes the header from the open-list entry fetched earlier in this pass, then
                    // replaces the items and photos with the ones just downloaded.
                    dDelivery.UpdateFromWebService(dicDownloadedDeliveries[dDelivery.ID]);
                    dDelivery.SyncItemsFromWebService(lstDeliveryItems);
                    dDelivery.SyncPhotosFromWebService(lstDeliveryPhotos);

                    dDelivery.Uploaded = true;
                    dDelivery.MarkChildrenUploaded();

                    dDelivery.Save();
                });
            }

            // Remove unused records
            if (lstToRemoveIDs.Count > 0)
            {
                // The photo and item lists are gathered on the sync thread. Only the removal
                // itself runs on the UI thread.
                List<DeliveryPhoto> lstToRemovePhoto = new List<DeliveryPhoto>();
                foreach (DeliveryPhoto dpPhoto in Database.Database.DeliveryPhotos)
                {
                    if (lstToRemoveIDs.Contains(dpPhoto.DeliveryID))
                    {
                        lstToRemovePhoto.Add(dpPhoto);
                    }
                }

                List<DeliveryItem> lstToRemoveItem = new List<DeliveryItem>();
                foreach (DeliveryItem diItem in Database.Database.DeliveryItems)
                {
                    if (lstToRemoveIDs.Contains(diItem.DeliveryID))
                    {
                        lstToRemoveItem.Add(diItem);
                    }
                }

                // Photos and items are removed before the notes that own them. Only the Deliveries
                // collection is saved explicitly afterwards.
                OnMainThread(() =>
                {
                    Database.Database.DeliveryPhotos.RemoveAll(lstToRemovePhoto);

                    // Delete the items and Deliveries out of the database
                    Database.Database.DeliveryItems.RemoveAll(lstToRemoveItem);
                    Database.Database.Deliveries.RemoveAll(lstToRemove);
                    Database.Database.Deliveries.Save();
                });
            }

            #endregion
        }

        /// <summary>
        /// Same four-phase merge as deliveries, for loadings. Open takes the place of ReadyToShip,
        /// and loadings carry items but no photos.
        /// </summary>
        private static async Task SyncLoadingsAsync(WebService wsService)
        {
            List<Guid> lstToRemoveIDs = new List<Guid>();

            List<Loading> lstToDelete = new List<Loading>();
            List<Loading> lstToUpload = new List<Loading>();
            List<Loading> lstToInsert = new List<Loading>();
            List<Loading> lstToUpdate = new List<Loading>();
            List<Loading> lstToRemove = new List<Loading>();

            UpdateSyncStatus(SyncState.Syncing, "Syncing loadings...");

            List<SyveTro.Models.Loading> lstOpenLoadings;

            #region Build Changes Lists

            // Put all Loadings that are marked for delete into a list
            foreach (Loading lLoading in Database.Database.Loadings)
            {
                // A loading marked deleted locally is only sent to DeleteLoading, never uploaded.
                if (lLoading.Deleted == true)
                {
                    lstToDelete.Add(lLoading);
                }
            }

            // Send the list of to be deleted Loadings to the web service
            for (int intIndex = 0; intIndex < lstToDelete.Count; intIndex++)
            {
                Loading lLoading = lstToDelete[intIndex];
                UpdateSyncStatus(SyncState.Syncing, string.Format("Syncing loadings (Deleting {0}/{1})...", intIndex + 1, lstToDelete.Count));

                try
                {
                    // Failed or not, the ID is queued below, so the loading's items are removed at
                    // the end.
                    await wsService.DeleteLoading(lLoading.ID);
                }
                catch (Exception e)
                {
                    lLoading.Error = e.Message;
                    lLoading.Save();
                }

                lstToRemoveIDs.Add(lLoading.ID);
            }

            // Put all Loadings that are marked for upload into a list
            foreach (Loading lLoading in Database.Database.Loadings)
            {
                if (lLoading.Deleted == false)
                {
                    // Selected when the header was never uploaded or any item is still pending.
                    // There are no photos to check.
                    if ((lLoading.Uploaded == false) || (lLoading.AllItemsUploaded() == false))
                    {
                        lstToUpload.Add(lLoading);
                    }
                }
            }

            // Send the list of Loadings that need to be uploaded to the web service
            for (int intIndex = 0; intIndex < lstToUpload.Count; intIndex++)
            {
                Loading lLoading = lstToUpload[intIndex];
                UpdateSyncStatus(SyncState.Syncing, string.Format("Syncing loadings (Uploading {0}/{1})...", intIndex + 1, lstToUpload.Count));

                if (lLoading.Uploaded == false)
                {
                    // Saved so the local status can be restored after the save and on failure. A
                    // Complete loading then reaches the submit step below in the same pass.
                    LoadingStatusEnum lseOldStatus = lLoading.Status;

                    SyveTro.Models.Loading wlLoading = lLoading.ToWebService();

                    // A Complete loading is created on the server as Open, so its items are
                    // accepted before it is submitted.
                    if (wlLoading.Status == LoadingStatusEnum.Complete)
                    {
                        wlLoading.Status = LoadingStatusEnum.Open;
                    }

                    try
                    {
                        // Create the new Loading on the server
                        await wsService.SaveLoading(wlLoading);

                        OnMainThread(() =>
                        {
                            // Update the local database to use the web service information
                            lLoading.UpdateFromWebService(wlLoading);
                            lLoading.Status = lseOldStatus;
                        });
                    }
                    catch (WebServiceException wseWebServiceException)
                    {
                        // The status is restored and Uploaded stays false, so the create step is
                        // retried next pass and this loading's items are not sent now.
                        OnMainThread(() =>
                        {
                            lLoading.Status = lseOldStatus;
                            lLoading.Error = wseWebServiceException.InnerMessage;
                            lLoading.Uploaded = false;
                            lLoading.Save();
                        });

                        // Once we've had an error uploading we can't do anything else with this Loading this sync, so move onto the next one
                        continue;
                    }
                    catch (Exception eException)
                    {
                        OnMainThread(() =>
                        {
                            lLoading.Status = lseOldStatus;
                            lLoading.Error = eException.Message;
                            lLoading.Uploaded = false;
                            lLoading.Save();
                        });

                        // Once we've had an error uploading we can't do anything else with this Loading this sync, so move onto the next one
                        continue;
                    }
                }

                // No try block around the items call, so a failure here ends the whole pass.
                List<SyveTro.Models.LoadingItem> lstLoadingItems = LoadingItem.ToWebService(lLoading.LoadingItems);

                // Upload the items
                long lngNewRowVersion = await wsService.SyncLoadingItems(lLoading.ID, lstLoadingItems);

                OnMainThread(() =>
                {
                    lLoading.RowVersion = lngNewRowVersion;
                    // Marks the items the server answered for uploaded; one added while this pass
                    // ran stays pending for the next.
                    lLoading.SyncItemsFromWebService(lstLoadingItems);
                });
                
                // Submitted only after its items were accepted. On success its ID joins the
                // removal list, and the loading row goes once the server stops listing it as open.
                if (lLoading.Status == LoadingStatusEnum.Complete)
                {
                    // Convert the Loading to a web service Loading
                    SyveTro.Models.Loading wlLoading = lLoading.ToWebService();

                    // Try to update the Loading record on the server
                    try
                    {
                        await wsService.SaveLoading(wlLoading);
                    }
                    catch (WebServiceException wseWebServiceException)
                    {
                        OnMainThread(() =>
                        {
                            // Dropped to Open and marked for another upload. It isn't submitted
                            // again until its status is set back to Complete.
                            lLoading.Status = LoadingStatusEnum.Open;
                            lLoading.Error = wseWebServiceException.InnerMessage;
                            lLoading.Uploaded = false;
                            lLoading.Save();
                        });

                        // Once we've had an error uploading we can't do anything else with this Loading this sync, so move onto the next one
                        continue;
                    }
                    catch (Exception eException)
                    {
                        OnMainThread(() =>
                        {
                            lLoading.Status = LoadingStatusEnum.Open;
                            lLoading.Error = eException.Message;
                            lLoading.Uploaded = false;
                            lLoading.Save();
                        });

                        // Once we've had an error uploading we can't do anything else with this Loading this sync, so move onto the next one
                        continue;
                    }

                    // Once it's been submitted it will get closed on the server, so remove it from the local database
                    lstToRemoveIDs.Add(lLoading.ID);
                }

                // Reached only when every upload step succeeded. It clears any earlier error and
                // marks the loading uploaded.
                OnMainThread(() =>
                {
                    lLoading.Error = null;
                    lLoading.Uploaded = true;

                    lLoading.Save();
                });
            }
            
            // Get open Loadings from the web service to be downloaded
            lstOpenLoadings = await wsService.GetOpenLoadings();

            // Build up the required download changes
            Dictionary<Guid, SyveTro.Models.Loading> dicDownloadedLoadings = new Dictionary<Guid, SyveTro.Models.Loading>();
            foreach (SyveTro.Models.Loading awslLoading in lstOpenLoadings)
            {
                // Dictionary.Add throws on a duplicate ID from the server, which ends the pass.
                dicDownloadedLoadings.Add(awslLoading.ID, awslLoading);
            }

            // Put all Loadings that have been closed into a list because they need removing
            foreach (Loading lLoading in Database.Database.Loadings)
            {
                // Loadings that were never uploaded and not deleted are kept even when the server
                // doesn't list them.
                if (!dicDownloadedLoadings.ContainsKey(lLoading.ID) && (lLoading.Uploaded || lLoading.Deleted))
                {
                    lstToRemove.Add(lLoading);
                    lstToRemoveIDs.Add(lLoading.ID);
                }
            }

            // Check for changes in the database
            Dictionary<Guid, Loading> dicLocalLoadings = new Dictionary<Guid, Loading>();
            foreach (Loading lLoading in Database.Database.Loadings)
            {
                dicLocalLoadings.Add(lLoading.ID, lLoading);
            }

            // See if there are any Loadings to insert -- ones that the web service has that the local database doesn't
            foreach (SyveTro.Models.Loading awslLoading in lstOpenLoadings)
            {
                // Server loadings not held locally are queued for insert. Their items are fetched
                // in the download phase.
                if (!dicLocalLoadings.ContainsKey(awslLoading.ID))
                {
                    lstToInsert.Add(Loading.FromWebService(awslLoading));
                }
            }

            // See if there are any Loadings to update -- ones that the web service has a different row version on to the local database
            foreach (Loading lLoading in Database.Database.Loadings)
            {
                if (dicDownloadedLoadings.ContainsKey(lLoading.ID))
                {
                    // Refreshed only when the row versions differ.
                    if (dicDownloadedLoadings[lLoading.ID].RowVersion != lLoading.RowVersion)
                    {
                        if (!lstToUpdate.Contains(lLoading))
                        {
                            lstToUpdate.Add(lLoading);
                        }
                    }
                }
            }

            #endregion

            #region Make Changes

            // Download all the to be inserted Loadings
            for (int intIndex = 0; intIndex < lstToInsert.Count; intIndex++)
            {
                // Get the next Loading to insert
                Loading lLoading = lstToInsert[intIndex];
                // Same shared counter as deliveries: inserts first, then updates, out of the
                // combined total.
                UpdateSyncStatus(SyncState.Syncing, string.Format("Syncing loadings (Downloading {0}/{1})...", intIndex + 1, lstToInsert.Count + lstToUpdate.Count));

                // Get the Loading items
                List<SyveTro.Models.LoadingItem> lstLoadingItems;
                try
                {
                    lstLoadingItems = await wsService.GetLoadingItems(lLoading.ID);
                }
                catch
                {
                    // A failed item fetch skips the insert, and the next pass tries again because
                    // the loading is still missing locally.
                    continue;
                }

                OnMainThread(() =>
                {
                    lLoading.SyncItemsFromWebService(lstLoadingItems);

                    lLoading.Error = null;
                    // Marked uploaded so the next pass's upload selection doesn't send a
                    // downloaded loading back.
                    lLoading.Uploaded = true;
                    lLoading.MarkChildrenUploaded();

                    Database.Database.Loadings.Add(lLoading);
                    lLoading.Save();
                });
            }

            // Update all the local Loadings that were also in the web service changes list
            for (int intIndex = 0; intIndex < lstToUpdate.Count; intIndex++)
            {
                // Get the next Loading to update
                Loading lLoading = lstToUpdate[intIndex];
                UpdateSyncStatus(SyncState.Syncing, string.Format("Syncing loadings (Downloading {0}/{1})...", lstToInsert.Count + intIndex + 1, lstToInsert.Count + lstToUpdate.Count));

                // Get the Loading items
                List<SyveTro.Models.LoadingItem> lstLoadingItems;
                try
                {
                    lstLoadingItems = await wsService.GetLoadingItems(lLoading.ID);
                }
                catch (WebServiceException wseWebServiceException)
                {
                    OnMainThread(() =>
                    {
                        lLoading.Error = wseWebServiceException.InnerMessage;
                        // Uploaded false routes this loading through the header save step next
                        // pass instead of a refresh.
                        lLoading.Uploaded = false;
                        lLoading.Save();
                    });

                    continue;
                }
                catch (Exception eException)
                {
                    OnMainThread(() =>
                    {
                        lLoading.Error = eException.Message;
                        lLoading.Uploaded = false;
                        lLoading.Save();
                    });

                    continue;
                }

                OnMainThread(() =>
                {
                    // Header from this pass's open list, items from the fetch just made.
                    lLoading.UpdateFromWebService(dicDownloadedLoadings[lLoading.ID]);
                    lLoading.SyncItemsFromWebService(lstLoadingItems);

                    lLoading.Uploaded = true;
                    lLoading.MarkChildrenUploaded();

                    lLoading.Save();
                });
            }

            // Remove unused records
            if (lstToRemoveIDs.Count > 0)
            {
                // Items are collected on the sync thread for every queued ID, including deleted
                // and submitted loadings.
                List<LoadingItem> lstToRemoveItem = new List<LoadingItem>();
                foreach (LoadingItem liItem in Database.Database.LoadingItems)
                {
                    if (lstToRemoveIDs.Contains(liItem.LoadingID))
                    {
                        lstToRemoveItem.Add(liItem);
                    }
                }

                // Items are removed before the loadings that own them, and then the Loadings
                // collection is saved.
                OnMainThread(() =>
                {
                    // Delete the items and Loadings out of the database
                    Database.Database.LoadingItems.RemoveAll(lstToRemoveItem);
                    Database.Database.Loadings.RemoveAll(lstToRemove);
                    Database.Database.Loadings.Save();
                });
            }

            #endregion
        }

        #endregion

        #region Dispatch Helper

        /// <summary>
        /// Queues the action on the UI thread and blocks the calling thread until it has run. Code
        /// after each call therefore sees the change, and locals the action captures can't be
        /// reassigned before it reads them. Exceptions from the action are swallowed, so a failing
        /// model update doesn't stop the sync.
        /// </summary>
        private static void OnMainThread(Action aAction)
        {
            // Signals completion from the UI thread back to the waiting sync thread, and is
            // disposed only after Wait returns.
            using (ManualResetEventSlim mresComplete = new ManualResetEventSlim())
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // Any exception here is dropped, so callers can't tell whether the
                            // update succeeded.
                            aAction.Invoke();
                        }
                        catch
                        {
                            // Ignore any errors
                        }
                        finally
                        {
                            // Set in finally, so the waiting thread is released even when the
                            // action throws.
                            mresComplete.Set();
                        }
                    });
                // Blocks until the UI thread has run the action.
                mresComplete.Wait();
            }
        }

        #endregion
    }
}
