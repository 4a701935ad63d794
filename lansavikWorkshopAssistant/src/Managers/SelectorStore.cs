/* * * * * * * * * * *
 * SELECTORSTORE.cs *
 * * * * * * * * * * 
 *   22 K
 * * * * * * * * * */

using lansavik.WorkshopAssistant.Database.Models;

using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using System.IO;

namespace lansavik.WorkshopAssistant.Managers {
    /// <summary>
    /// Keeps each employee's last picker selections, keyed by Employee.ID, and writes them as JSON
    /// to UserSelections.json under local application data. All members are static except the inner
    /// StoreEntry; the UpdateConfig overloads change an entry and then rewrite the whole file.
    /// </summary>
    public class SelectorStore {
        //
        // STATIC
        //

        private const string STORAGE_FILE = "UserSelections.json";
        /// <summary>
        /// Created empty before Load runs, so a missing or unreadable file leaves an empty store.
        /// Load swaps in a new dictionary only when deserialising gives a non-null result.
        /// </summary>
        private static Dictionary<int, StoreEntry> ms_dicEntries;

        /// <summary>
        /// The runtime runs a static constructor once, before any static member is first used, so
        /// the file is read before GetConfig or UpdateConfig can touch the dictionary.
        /// </summary>
        static SelectorStore() {
            ms_dicEntries = new Dictionary<int, StoreEntry>();

            //
            // Load settings from Storage
            //

            Load();
        }

        /**
         * Gets (or creates) the store entry for a particular employee
         */
        internal static StoreEntry GetConfig(Employee eEmployee) {
            // The returned entry may be the stored instance or a detached one, depending on the
            // branch taken below.
            StoreEntry seConfig;

            // A null employee gets a new entry with every ID null that is never stored, so every
            // Get on it returns its default argument.
            if(eEmployee != null) {

                // This check has no ID > -1 guard like UpdateConfig's, so an employee with ID -1
                // still gets an entry kept in memory here.
                if(ms_dicEntries.ContainsKey(eEmployee.ID)) {

                    // Returned by reference, so anything the caller changes on it stays in the
                    // store and is written out on the next Save.
                    seConfig = ms_dicEntries[eEmployee.ID];
                }

                else {
                    seConfig = new StoreEntry();
                    // A plain lookup grows the dictionary. The new entry reaches disk only when
                    // some later UpdateConfig calls Save.
                    ms_dicEntries.Add(eEmployee.ID, seConfig);
                }
            }

            else {
                seConfig = new StoreEntry();
            }

            // Nothing here persists. GetConfig reads or adds to memory only.
            return seConfig;
        }

        /**
         * Updates the store entry for a particular employee, with selected
         * contract and process options
         *
         * Updates the current settings with those provided
         */
        internal static void UpdateConfig(Employee eEmployee, Contract cContract, Process pProcess) {

            // A null employee or a negative ID skips both the update and the save. ID 0 and above
            // is accepted.
            if(eEmployee != null && eEmployee.ID > -1) {

                //
                // Get the Config
                StoreEntry seConfig = GetConfig(eEmployee);

                //
                // Update it's values
                seConfig.ContractID = ((cContract != null) && !(cContract is ContractAll)) ? (int?) cContract.ID : null;
                // A null argument or the matching "All" subclass is stored as null, meaning no
                // specific selection. Any other object stores its ID. For example, a ContractAll
                // instance gives ContractID null, so a later Get returns its default.
                seConfig.ProcessID = ((pProcess != null) && !(pProcess is ProcessAll)) ? (int?) pProcess.ID : null;

                //
                // Save it back to the store
                Save();
            }
        }

        /**
          * Updates the store entry for a particular employee, with selected
          * mark, markitem, workorder, cuttingplan, bundle and phase options
          *
          * Updates the current settings with those provided
          */
        internal static void UpdateConfig(Employee eEmployee, Mark mMark, MarkItem miMarkItem, WorkOrder woWorkOrder, CuttingPlan cpCuttingPlan, Bundle bBundle,
                                          Phase pPhase) {

            // This overload writes only the mark-through-phase fields. ContractID and ProcessID
            // keep whatever they held before.
            if(eEmployee != null && eEmployee.ID > -1) {

                //
                // Get the Config
                StoreEntry seConfig = GetConfig(eEmployee);

                //
                // Update it's values
                seConfig.MarkID = ((mMark != null) && !(mMark is MarkAll)) ? (int?) mMark.ID : null;
                // MarkItem IDs are kept in ContractItemID, and the MarkItem overload of Get reads
                // them back from there.
                seConfig.ContractItemID = ((miMarkItem != null) && !(miMarkItem is MarkItemAll)) ? (int?) miMarkItem.ID : null;
                seConfig.WorkOrderID = ((woWorkOrder != null) && !(woWorkOrder is WorkOrderAll)) ? (int?) woWorkOrder.ID : null;
                seConfig.CuttingPlanID = ((cpCuttingPlan != null) && !(cpCuttingPlan is CuttingPlanAll)) ? (int?) cpCuttingPlan.ID : null;
                seConfig.BundleID = ((bBundle != null) && !(bBundle is BundleAll)) ? (int?) bBundle.ID : null;
                seConfig.PhaseID = ((pPhase != null) && !(pPhase is PhaseAll)) ? (int?) pPhase.ID : null;

                //
                // Save it back to the store
                Save();
            }
        }

        /**
         * Updates the store entry for a particular employee, with selected
         * contract, process, mark, markitem, workorder, cuttingplan, bundle 
         * and phase options
         *
         * Updates the current settings with those provided
         */
        internal static void UpdateConfig(Employee eEmployee, Contract cContract, Process pProcess, Mark mMark, MarkItem miMarkItem,
                                                 WorkOrder woWorkOrder, CuttingPlan cpCuttingPlan, Bundle bBundle, Phase pPhase) {

            // Sets all eight fields at once, so each null argument clears its field rather than
            // leaving it unchanged.
            if(eEmployee != null && eEmployee.ID > -1) {

                //
                // Get the Config
                StoreEntry seConfig = GetConfig(eEmployee);

                //
                // Update it's values
                seConfig.ContractID = ((cContract != null) && !(cContract is ContractAll)) ? (int?) cContract.ID : null;
                seConfig.ProcessID = ((pProcess != null) && !(pProcess is ProcessAll)) ? (int?) pProcess.ID : null;
                seConfig.MarkID = ((mMark != null) && !(mMark is MarkAll)) ? (int?) mMark.ID : null;
                seConfig.ContractItemID = ((miMarkItem != null) && !(miMarkItem is MarkItemAll)) ? (int?) miMarkItem.ID : null;
                seConfig.WorkOrderID = ((woWorkOrder != null) && !(woWorkOrder is WorkOrderAll)) ? (int?) woWorkOrder.ID : null;
                seConfig.CuttingPlanID = ((cpCuttingPlan != null) && !(cpCuttingPlan is CuttingPlanAll)) ? (int?) cpCuttingPlan.ID : null;
                seConfig.BundleID = ((bBundle != null) && !(bBundle is BundleAll)) ? (int?) bBundle.ID : null;
                seConfig.PhaseID = ((pPhase != null) && !(pPhase is PhaseAll)) ? (int?) pPhase.ID : null;

                //
                // Save it back to the store
                Save();
            }
        }

        /**
         * Saves the current store to the local storage, allowing it to survive closure.
         */
        private static void Save() {

            // Any exception while serialising or writing is swallowed. The in-memory store stays
            // updated and the caller is not told that persistence failed.
            try {

                //
                // Serialise Settings to JSON
                string strJson = JsonConvert.SerializeObject(ms_dicEntries);

                // FileMode.Create truncates an existing file, so each save replaces the whole
                // file. FileShare.None blocks other opens while it is being written.
                using(FileStream fsFile = new FileStream(StorageFile, FileMode.Create, FileAccess.Write, FileShare.None)) {
                    using(StreamWriter swWriter = new StreamWriter(fsFile)) {
                        swWriter.Write(strJson);
                    }
                }
            }

            catch {

            }
        }

        /**
         * Loads all settings from the native storage, allowing use of previous settings not in this session
         */
        private static void Load() {

            // A read or parse failure is swallowed and leaves the empty dictionary made in the
            // static constructor.
            try {

                // 
                // Only load if the file exists
                if(File.Exists(StorageFile)) {
                    //
                    // Try to get all settings from the local file
                    string strJson;

                    // Only reached when File.Exists returned true just above.
                    using(FileStream fsFile = new FileStream(StorageFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                        using(StreamReader srReader = new StreamReader(fsFile)) {
                            strJson = srReader.ReadToEnd();
                        }
                    }

                    //
                    // Restore the loaded selections back into the selection store
                    ms_dicEntries = JsonConvert.DeserializeObject<Dictionary<int, StoreEntry>>(strJson) ?? ms_dicEntries;
                }
            }

            catch { }
        }

        /// <summary>
        /// Built again on every access from the platform's local application data folder.
        /// </summary>
        private static string StorageFile {
            get {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), STORAGE_FILE);
            }
        }

        //
        // INNER TYPES
        //

        /**
         * STORE ENTRY
         *
         * Ths class represents a store entry for a single employee
         */
        internal class StoreEntry {

            //
            // PROPERTIES
            //

            public int? ContractID { get; set; }
            public int? ProcessID { get; set; }

            /// <summary>
            /// This and the other nullable IDs use null to mean "no remembered choice". Each Get
            /// overload then falls back to its default argument.
            /// </summary>
            public int? MarkID { get; set; }
            public int? ContractItemID { get; set; }
            public int? WorkOrderID { get; set; }
            public int? CuttingPlanID { get; set; }
            public int? BundleID { get; set; }
            public int? PhaseID { get; set; }

            //
            // METHODS
            //

            public Contract Get(List<Contract> lstContracts, Contract cDefault, Contract cNone = null) {

                // Lookup order: if no ID is stored, return cDefault. If the ID is -1 and cNone was
                // given, return cNone. Otherwise return the first list item with a matching ID, or
                // cDefault if there is none. For example, ContractID 7 with items of IDs 3 and 7
                // returns the second item; with items 3 and 5 it returns cDefault.
                if(ContractID.HasValue) {

                    // When cNone is null, -1 is not special and is searched for in the list like
                    // any other ID.
                    if(ContractID.Value == -1 && cNone != null)
                        return cNone;

                    // A linear scan that stops at the first match, so with duplicate IDs the
                    // earliest entry wins.
                    foreach(Contract cCurrent in lstContracts) {

                        if(cCurrent.ID == ContractID.Value) {
                            return cCurrent;
                        }
                    }
                }

                return cDefault;
            }

            /// <summary>
            /// Same lookup as the Contract overload, driven by ProcessID.
            /// </summary>
            public Process Get(List<Process> lstProcesses, Process pDefault, Process pNone = null) {

                if(ProcessID.HasValue) {

                    if(ProcessID.Value == -1 && pNone != null)
                        return pNone;

                    foreach(Process pCurrent in lstProcesses) {

                        if(pCurrent.ID == ProcessID.Value) {
                            return pCurrent;
                        }
                    }
                }

                return pDefault;
            }

            /// <summary>
            /// Same lookup, driven by MarkID. mNone is returned only for a stored -1.
            /// </summary>
            public Mark Get(List<Mark> lstMarks, Mark mDefault, Mark mNone = null) {

                if(MarkID.HasValue) {

                    if(MarkID.Value == -1 && mNone != null)
                        return mNone;

                    foreach(Mark mCurrent in lstMarks) {

                        if(mCurrent.ID == MarkID.Value) {
                            return mCurrent;
                        }
                    }
                }

                return mDefault;
            }

            /// <summary>
            /// Driven by ContractItemID, the field UpdateConfig fills from a MarkItem's ID.
            /// </summary>
            public MarkItem Get(List<MarkItem> lstMarkItems, MarkItem miDefault, MarkItem miNone = null) {

                if(ContractItemID.HasValue) {

                    if(ContractItemID.Value == -1 && miNone != null)
                        return miNone;

                    foreach(MarkItem miCurrent in lstMarkItems) {

                        if(miCurrent.ID == ContractItemID.Value) {
                            return miCurrent;
                        }
                    }
                }

                return miDefault;
            }

            /// <summary>
            /// Same lookup for work orders. A stored ID missing from lstWorkOrders yields
            /// woDefault.
            /// </summary>
            public WorkOrder Get(List<WorkOrder> lstWorkOrders, WorkOrder woDefault, WorkOrder woNone = null) {

                if(WorkOrderID.HasValue) {

                    if(WorkOrderID.Value == -1 && woNone != null)
                        return woNone;

                    foreach(WorkOrder woCurrent in lstWorkOrders) {

                        if(woCurrent.ID == WorkOrderID.Value) {
                            return woCurrent;
                        }
                    }
                }

                return woDefault;
            }

            /// <summary>
            /// Same lookup for cutting plans, using CuttingPlanID.
            /// </summary>
            public CuttingPlan Get(List<CuttingPlan> lstCuttingPlans, CuttingPlan cpDefault, CuttingPlan cpNone = null) {

                if(CuttingPlanID.HasValue) {

                    if(CuttingPlanID.Value == -1 && cpNone != null)
                        return cpNone;

                    foreach(CuttingPlan cpCurrent in lstCuttingPlans) {

                        if(cpCurrent.ID == CuttingPlanID.Value) {
                            return cpCurrent;
                        }
                    }
                }

                return cpDefault;
            }

            /// <summary>
            /// Same lookup for bundles, using BundleID. A stale ID falls back to bDefault.
            /// </summary>
            public Bundle Get(List<Bundle> lstBundles, Bundle bDefault, Bundle bNone = null) {

                if(BundleID.HasValue) {

                    if(BundleID.Value == -1 && bNone != null)
                        return bNone;

                    foreach(Bundle bCurrent in lstBundles) {

                        if(bCurrent.ID == BundleID.Value) {
                            return bCurrent;
                        }
                    }
                }

                return bDefault;
            }

            /// <summary>
            /// Same lookup for phases, using PhaseID. A stored -1 with no pNone is searched for in
            /// the list.
            /// </summary>
            public Phase Get(List<Phase> lstPhases, Phase pDefault, Phase pNone = null) {

                if(PhaseID.HasValue) {

                    if(PhaseID.Value == -1 && pNone != null)
                        return pNone;

                    foreach(Phase pCurrent in lstPhases) {

                        if(pCurrent.ID == PhaseID.Value) {
                            return pCurrent;
                        }
                    }
                }

                return pDefault;
            }
        }
    }
}
