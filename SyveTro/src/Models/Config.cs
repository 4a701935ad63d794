/*
 * Groups the settings into one object per feature area, with the license key kept at the top
 * level. Each section is created empty when a Config is built. Enum settings go through Json.NET's
 * string enum converter, so they are stored as names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyveTro.Models {
  public class Config {
    public string LicenseKey { get; set; }
    /// <summary>
    /// The section properties have no setter, so each section object lives as long as its Config
    /// and is filled in place rather than replaced.
    /// </summary>
    public GeneralConfig GeneralConfig { get; } = new GeneralConfig();
    public JobAssistantConfig JobAssistantConfig { get; } = new JobAssistantConfig();
    public ProductionDeliveryNoteConfig ProductionDeliveryNoteConfig { get; } = new ProductionDeliveryNoteConfig();
    public TimesheetsConfig TimesheetsConfig { get; } = new TimesheetsConfig();
    public ProductionPhotosConfig ProductionPhotosConfig { get; } = new ProductionPhotosConfig();
		public LoadingConfig LoadingConfig { get; } = new LoadingConfig();
  }

  public class GeneralConfig {
    public int ThumbnailImageSize { get; set; }
  }
  public class JobAssistantConfig {
    public int ColumnDisplayMode { get; set; }
    /// <summary>
    /// StringEnumConverter writes this value as the enum member's name and reads it back from that
    /// name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public Enums.JobSelectMethodEnum JobSelectMethod { get; set; }
    public bool EnableShiftOperations { get; set; }
    public bool EnableNotesEditing { get; set; }
  }
  public class ProductionDeliveryNoteConfig {
    public bool EnableAutoName { get; set; }
    /// <summary>
    /// The mask strings are stored exactly as given; nothing in this class checks or applies them.
    /// </summary>
    public string StorageMask { get; set; }
    public string WorkshopMask { get; set; }
    public string SubContractorMask { get; set; }
    public string ErectionSiteMask { get; set; }
		public string ContractOffSiteMask { get; set; }
		/// <summary>
		/// Both arrays stay null until a value is assigned.
		/// </summary>
		public string[] DeliveryItemFields { get; set; }
		public string[] ItemSearchResultFields { get; set; }

	public ProductionDeliveryNoteConfig() { }

  }
  public class TimesheetsConfig {
    public bool EnableFillerJob { get; set; }
    public int FillerContractID { get; set; }
    public int FillerProcessID { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public Enums.ContractTextSourceEnum ContractTextSource { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public Enums.TimesheetEntryModeEnum TimesheetEntryMode { get; set; }

  }
  public class ProductionPhotosConfig {
		public string[] ItemSearchResultFields { get; set; }

		public ProductionPhotosConfig() { }

	}
	public class LoadingConfig {
		public string[] LoadingItemFields { get; set; }
	}
}
