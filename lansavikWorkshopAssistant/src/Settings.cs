/*
 * Persists app preferences as named key/value pairs through the Settings plugin, with no caching:
 * every getter reads CrossSettings.Current and falls back to a literal default when the key is
 * absent, and every setter writes immediately with AddOrUpdateValue. Enum settings are stored as
 * their int value and cast back on read, and field lists are stored as one pipe-delimited string
 * that is split on read. Three multi-scan properties share a single stored key.
 */
using System;
using lansavik.WorkshopAssistant.Enums;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace lansavik.WorkshopAssistant
{
    internal static class Settings
    {
        #region Settings

        /// <summary>
        /// Fetched on each access rather than stored, so every read and write goes to the
        /// platform's current settings store.
        /// </summary>
        private static ISettings Instance => CrossSettings.Current;

        /// <summary>
        /// Each key string is the only link to the stored value; renaming a key makes earlier saved
        /// values unreachable and the default is returned instead.
        /// </summary>
        public static string DeviceName
        {
            // A device that has never saved a name reports Unnamed Device.
            get { return Instance.GetValueOrDefault("DeviceName", "Unnamed Device"); }
            set { Instance.AddOrUpdateValue("DeviceName", value); }
        }

        public static string SyncUrl
        {
            get { return Instance.GetValueOrDefault("SyncUrl", string.Empty); }
            set { Instance.AddOrUpdateValue("SyncUrl", value); }
        }

        public static string Username
        {
            get { return Instance.GetValueOrDefault("Username", string.Empty); }
            set { Instance.AddOrUpdateValue("Username", value); }
        }

        public static string Password
        {
            get { return Instance.GetValueOrDefault("Password", string.Empty); }
            set { Instance.AddOrUpdateValue("Password", value); }
        }

        public static string SettingsPassword
        {
            get { return Instance.GetValueOrDefault("SettingsPassword", string.Empty); }
            set { Instance.AddOrUpdateValue("SettingsPassword", value); }
        }

        /// <summary>
        /// Stored as the enum's int value; an absent key reads as 0, and the cast does not check
        /// that the stored number is a defined ScannerMode member.
        /// </summary>
        public static ScannerMode ScannerMode
        {
            get { return (ScannerMode)Instance.GetValueOrDefault("ScannerMode", 0); }
            set { Instance.AddOrUpdateValue("ScannerMode", (int)value); }
        }

        /// <summary>
        /// Defaults to 60 when never set; the value is returned as stored, with no range check.
        /// </summary>
        public static int ScreenTimeout
        {
            get { return Instance.GetValueOrDefault("ScreenTimeout", 60); }
            set { Instance.AddOrUpdateValue("ScreenTimeout", value); }
        }

        public static int General_ThumbnailImageSize
        {
            // Defaults to 200 when never saved.
            get { return Instance.GetValueOrDefault("General_ThumbnailImageSize", 200); }
            set { Instance.AddOrUpdateValue("General_ThumbnailImageSize", value); }
        }

        public static bool JobAssistant_MultiSelectMode
        {
            get { return Instance.GetValueOrDefault("JobAssistant_MultiSelectMode", false); }
            set { Instance.AddOrUpdateValue("JobAssistant_MultiSelectMode", value); }
        }

        public static bool JobAssistant_FinishAssigned
        {
            get { return Instance.GetValueOrDefault("JobAssistant_FinishAssigned", false); }
            set { Instance.AddOrUpdateValue("JobAssistant_FinishAssigned", value); }
        }

        /// <summary>
        /// Reads as an empty string until a filter value is saved.
        /// </summary>
        public static string JobAssistant_ProcessCodeFilter
        {
            get { return Instance.GetValueOrDefault("JobAssistant_ProcessCodeFilter", string.Empty); }
            set { Instance.AddOrUpdateValue("JobAssistant_ProcessCodeFilter", value); }
        }

        public static string JobAssistant_EmployeeFilter
        {
            get { return Instance.GetValueOrDefault("JobAssistant_EmployeeFilter", string.Empty); }
            set { Instance.AddOrUpdateValue("JobAssistant_EmployeeFilter", value); }
        }

        /// <summary>
        /// The camera scanner flags and several other JobAssistant flags default to true, so they
        /// are on until explicitly turned off; the rest here default to false.
        /// </summary>
        public static bool JobAssistant_EnableCameraScannerProcess
        {
            get { return Instance.GetValueOrDefault("JobAssistant_EnableCameraScannerProcess", true); }
            set { Instance.AddOrUpdateValue("JobAssistant_EnableCameraScannerProcess", value); }
        }

        public static bool JobAssistant_EnableCameraScannerItem
        {
            get { return Instance.GetValueOrDefault("JobAssistant_EnableCameraScannerItem", true); }
            set { Instance.AddOrUpdateValue("JobAssistant_EnableCameraScannerItem", value); }
        }

        /// <summary>
        /// Kept as a plain int rather than an enum; reads as 0 until set.
        /// </summary>
        public static int JobAssistant_ColumnDisplayMode
        {
            get { return Instance.GetValueOrDefault("JobAssistant_ColumnDisplayMode", 0); }
            set { Instance.AddOrUpdateValue("JobAssistant_ColumnDisplayMode", value); }
        }

        /// <summary>
        /// Enum from SyveTro.Enums stored as int; reads as member value 0 when absent.
        /// </summary>
        public static SyveTro.Enums.JobSelectMethodEnum JobAssistant_JobSelectMethod
        {
            get { return (SyveTro.Enums.JobSelectMethodEnum)Instance.GetValueOrDefault("JobAssistant_JobSelectMethod", 0); }
            set { Instance.AddOrUpdateValue("JobAssistant_JobSelectMethod", (int)value); }
        }

        /// <summary>
        /// Unlike the other enum settings, the default stored number is 2, not 0; it is cast to
        /// ProcessSortMethod on read.
        /// </summary>
        public static ProcessSortMethod JobAssistant_ProcessSortMethod
        {
            get { return (ProcessSortMethod)Instance.GetValueOrDefault("JobAssistant_ProcessSortMethod", 2); }
            set { Instance.AddOrUpdateValue("JobAssistant_ProcessSortMethod", (int)value); }
        }

        public static bool JobAssistant_EnableShiftOperations
        {
            get { return Instance.GetValueOrDefault("JobAssistant_EnableShiftOperations", true); }
            set { Instance.AddOrUpdateValue("JobAssistant_EnableShiftOperations", value); }
        }

        public static bool JobAssistant_EnableNotesEditing
        {
            get { return Instance.GetValueOrDefault("JobAssistant_EnableNotesEditing", false); }
            set { Instance.AddOrUpdateValue("JobAssistant_EnableNotesEditing", value); }
        }

        /// <summary>
        /// This key is also read by ProductionDeliveryNote_EnableMultiScan and
        /// Loading_EnableMultiScan, so setting it changes all three.
        /// </summary>
        public static bool JobAssistant_EnableMultiScan
        {
            get { return Instance.GetValueOrDefault("JobAssistant_EnableMultiScan", false); }
            set { Instance.AddOrUpdateValue("JobAssistant_EnableMultiScan", value); }
        }

        public static bool JobAssistant_AllowFinish
        {
            get { return Instance.GetValueOrDefault("JobAssistant_AllowFinish", true); }
            set { Instance.AddOrUpdateValue("JobAssistant_AllowFinish", value); }
        }

        public static bool ProductionDeliveryNote_EnableAutoName
        {
            get { return Instance.GetValueOrDefault("ProductionDeliveryNote_EnableAutoName", false); }
            set { Instance.AddOrUpdateValue("ProductionDeliveryNote_EnableAutoName", value); }
        }

        /// <summary>
        /// The mask strings are stored and returned verbatim, empty until set; nothing here
        /// interprets them.
        /// </summary>
        public static string ProductionDeliveryNote_StorageMask
        {
            get { return Instance.GetValueOrDefault("ProductionDeliveryNote_StorageMask", string.Empty); }
            set { Instance.AddOrUpdateValue("ProductionDeliveryNote_StorageMask", value); }
        }

        public static string ProductionDeliveryNote_WorkshopMask
        {
            get { return Instance.GetValueOrDefault("ProductionDeliveryNote_WorkshopMask", string.Empty); }
            set { Instance.AddOrUpdateValue("ProductionDeliveryNote_WorkshopMask", value); }
        }

        public static string ProductionDeliveryNote_SubContractorMask
        {
            get { return Instance.GetValueOrDefault("ProductionDeliveryNote_SubContractorMask", string.Empty); }
            set { Instance.AddOrUpdateValue("ProductionDeliveryNote_SubContractorMask", value); }
        }

        public static string ProductionDeliveryNote_ErectionSiteMask
        {
            get { return Instance.GetValueOrDefault("ProductionDeliveryNote_ErectionSiteMask", string.Empty); }
            set { Instance.AddOrUpdateValue("ProductionDeliveryNote_ErectionSiteMask", value); }
        }

        public static string ProductionDeliveryNote_ContractOffSiteMask
        {
            get { return Instance.GetValueOrDefault("ProductionDeliveryNote_ContractOffSiteMask", string.Empty); }
            set { Instance.AddOrUpdateValue("ProductionDeliveryNote_ContractOffSiteMask", value); }
        }

        /// <summary>
        /// Read: the stored pipe-delimited string is split on '|'; if the key is absent the
        /// nine-name default is used, and a stored empty string yields an empty array rather than
        /// the default. For example, a saved value Item|Mark returns {Item, Mark}.
        /// </summary>
        public static string[] ProductionDeliveryNote_DeliveryItemFields
        {
            get
            {
                string szFields = Instance.GetValueOrDefault("ProductionDeliveryNote_DeliveryItemFields", "Quantity|Item|Description|ItemLocationID|ProcessID|Phase|Length|Mark|PaintFinish");
                // Split keeps empty entries, so a stored value like Item||Mark yields three
                // elements with an empty middle one.
                return string.IsNullOrEmpty(szFields) ? new string[] { } : szFields.Split('|');
            }
            set
            {
                // Write: a null or empty array is saved as an empty string, which afterwards reads
                // back as an empty array, not the default list; names containing '|' would be
                // split apart on the next read.
                string szFields = (value != null && value.Length > 0) ? string.Join("|", value) : string.Empty;
                Instance.AddOrUpdateValue("ProductionDeliveryNote_DeliveryItemFields", szFields);
            }
        }

        public static string[] ProductionDeliveryNote_ItemSearchResultFields
        {
            get
            {
                // Same format as the delivery item fields, but the default names ItemLocation and
                // Process where that list has ItemLocationID and ProcessID.
                string szFields = Instance.GetValueOrDefault("ProductionDeliveryNote_ItemSearchResultFields", "Quantity|Item|Description|ItemLocation|Process|Phase|Length|Mark|PaintFinish");
                return string.IsNullOrEmpty(szFields) ? new string[] { } : szFields.Split('|');
            }
            set
            {
                string szFields = (value != null && value.Length > 0) ? string.Join("|", value) : string.Empty;
                Instance.AddOrUpdateValue("ProductionDeliveryNote_ItemSearchResultFields", szFields);
            }
        }

        /// <summary>
        /// Read-only and backed by the JobAssistant_EnableMultiScan key, so it always returns the
        /// same value as that property and can only be changed through it.
        /// </summary>
        public static bool ProductionDeliveryNote_EnableMultiScan
        {
            get { return Instance.GetValueOrDefault("JobAssistant_EnableMultiScan", false); }
        }

        /// <summary>
        /// Shares the pipe-delimited format and the default list of the delivery note search result
        /// fields, under its own key.
        /// </summary>
        public static string[] ProductionPhotos_ItemSearchResultFields
        {
            get
            {
                string szFields = Instance.GetValueOrDefault("ProductionPhotos_ItemSearchResultFields", "Quantity|Item|Description|ItemLocation|Process|Phase|Length|Mark|PaintFinish");
                return string.IsNullOrEmpty(szFields) ? new string[] { } : szFields.Split('|');
            }
            set
            {
                string szFields = (value != null && value.Length > 0) ? string.Join("|", value) : string.Empty;
                Instance.AddOrUpdateValue("ProductionPhotos_ItemSearchResultFields", szFields);
            }
        }

        public static bool Timesheets_EnableFillerJob
        {
            get { return Instance.GetValueOrDefault("Timesheets_EnableFillerJob", false); }
            set { Instance.AddOrUpdateValue("Timesheets_EnableFillerJob", value); }
        }

        /// <summary>
        /// Both filler IDs read as 0 until saved; nothing here checks that they refer to existing
        /// records.
        /// </summary>
        public static int Timesheets_FillerContractID
        {
            get { return Instance.GetValueOrDefault("Timesheets_FillerContractID", 0); }
            set { Instance.AddOrUpdateValue("Timesheets_FillerContractID", value); }
        }

        public static int Timesheets_FillerProcessID
        {
            get { return Instance.GetValueOrDefault("Timesheets_FillerProcessID", 0); }
            set { Instance.AddOrUpdateValue("Timesheets_FillerProcessID", value); }
        }

        /// <summary>
        /// Both timesheet enums are stored as int and read back as member value 0 when absent.
        /// </summary>
        public static SyveTro.Enums.ContractTextSourceEnum Timesheets_ContractTextSource
        {
            get { return (SyveTro.Enums.ContractTextSourceEnum)Instance.GetValueOrDefault("Timesheets_ContractTextSource", 0); }
            set { Instance.AddOrUpdateValue("Timesheets_ContractTextSource", (int)value); }
        }

        public static SyveTro.Enums.TimesheetEntryModeEnum Timesheets_TimesheetEntryMode
        {
            get { return (SyveTro.Enums.TimesheetEntryModeEnum)Instance.GetValueOrDefault("Timesheets_TimesheetEntryMode", 0); }
            set { Instance.AddOrUpdateValue("Timesheets_TimesheetEntryMode", (int)value); }
        }

        /// <summary>
        /// Same pipe-delimited format; its seven-name default omits the location and process fields
        /// found in the delivery lists.
        /// </summary>
        public static string[] Loading_LoadingItemFields
        {
            get
            {
                string szFields = Instance.GetValueOrDefault("Loading_LoadingItemFields", "Quantity|Item|Description|Phase|Length|Mark|PaintFinish");
                return string.IsNullOrEmpty(szFields) ? new string[] { } : szFields.Split('|');
            }
            set
            {
                string szFields = (value != null && value.Length > 0) ? string.Join("|", value) : string.Empty;
                Instance.AddOrUpdateValue("Loading_LoadingItemFields", szFields);
            }
        }

        /// <summary>
        /// Another read-only view of JobAssistant_EnableMultiScan, with no setter of its own.
        /// </summary>
        public static bool Loading_EnableMultiScan
        {
            get { return Instance.GetValueOrDefault("JobAssistant_EnableMultiScan", false); }
        }

        #endregion
    }
}
