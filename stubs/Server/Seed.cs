// Stand-in for the workshop's REST server: the shape of its seed data file (SeedData/seed.json). Reference lists use
// the SyveTro models as they are; the records below carry what the server keeps beyond what the client sees.
using SyveTro.Enums;
using SyveTro.Models;

namespace WorkshopServer
{
    public class Seed
    {
        public List<User> Users { get; set; } = new();
        public Config Config { get; set; } = new();
        public List<string> Capabilities { get; set; } = new();
        /// <summary>Delivery StatusID values that count as completed (left out of the open list).</summary>
        public List<int> CompletedDeliveryStatuses { get; set; } = new() { (int)DeliveryStatusEnum.Complete };
        public List<Facility> Facilities { get; set; } = new();
        public List<EmployeeRecord> Employees { get; set; } = new();
        public List<EmployeeHourlyRate> EmployeeRates { get; set; } = new();
        public List<CostCode> CostCodes { get; set; } = new();
        public List<ContractRecord> Contracts { get; set; } = new();
        public List<Phase> Phases { get; set; } = new();
        public List<Lot> Lots { get; set; } = new();
        public List<Bundle> Bundles { get; set; } = new();
        public List<Mark> Marks { get; set; } = new();
        public List<MarkItem> MarkItems { get; set; } = new();
        public List<WorkOrder> WorkOrders { get; set; } = new();
        public List<CuttingPlan> CuttingPlans { get; set; } = new();
        public List<Process> Processes { get; set; } = new();
        public List<ItemLocation> ItemLocations { get; set; } = new();
        public List<ShippingAgent> ShippingAgents { get; set; } = new();
        public List<Trailer> Trailers { get; set; } = new();
        public List<Address> Addresses { get; set; } = new();
        public List<ProductionPhotosHeading> ProductionPhotosHeadings { get; set; } = new();
        public List<ItemRecord> Items { get; set; } = new();
        public List<DocumentRecord> Documents { get; set; } = new();
        public List<PhotoRecord> ProductionPhotos { get; set; } = new();
        public List<AssignedRecord> AssignedJobs { get; set; } = new();
    }

    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int FacilityID { get; set; }
    }

    public class EmployeeRecord
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int CostCodeID { get; set; }
        public bool IsSupervisor { get; set; }
        public decimal ExpectedHoursPerDay { get; set; }
        public bool Active { get; set; } = true;
    }

    public class ContractRecord
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int FacilityID { get; set; }
        /// <summary>How the app is told to present the jobs a work-order barcode of this contract finds.</summary>
        public ItemUsageEnum ItemUsage { get; set; }
    }

    /// <summary>A work-order item (ProductionWorkOrderContract) and its route of process steps.</summary>
    public class ItemRecord
    {
        public int ID { get; set; }
        public int WorkOrderID { get; set; }
        public int MarkID { get; set; }
        public int? MarkItemID { get; set; }
        public int? PhaseID { get; set; }
        public int? LotID { get; set; }
        public int? BundleID { get; set; }
        public int? CuttingPlanID { get; set; }
        public int ItemLocationID { get; set; }
        public string ItemType { get; set; }
        public string Item { get; set; }
        public string Description { get; set; }
        public double? Length { get; set; }
        public double? Width { get; set; }
        public double? Weight { get; set; }
        public string PaintFinish { get; set; }
        public int Quantity { get; set; }
        public List<StepRecord> Route { get; set; } = new();
    }

    /// <summary>One process step of an item (ProductionWorkOrderProcess).</summary>
    public class StepRecord
    {
        public int ID { get; set; }
        public int ProcessID { get; set; }
        public int QuantityComplete { get; set; }
    }

    public class DocumentRecord
    {
        public int DocumentID { get; set; }
        public int ContractID { get; set; }
        public int? PhaseID { get; set; }
        public int? DocumentTypeID { get; set; }
        public int? DocumentStatusID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<RevisionRecord> Revisions { get; set; } = new();
    }

    public class RevisionRecord
    {
        public int DocumentRevisionID { get; set; }
        public int Version { get; set; }
        public string FileName { get; set; }
        /// <summary>Seed file holding the bytes, relative to the seed file.</summary>
        public string File { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public byte[] Bytes { get; set; }
    }

    public class PhotoRecord
    {
        public Guid ProductionPhotoID { get; set; }
        public int ProductionWorkOrderContractID { get; set; }
        public int ProductionProcessID { get; set; }
        public string HeadingText { get; set; }
        public string BodyText { get; set; }
        public DateTime Timestamp { get; set; }
        public string MimeType { get; set; }
        public string File { get; set; }
    }

    public class AssignedRecord
    {
        public int EmployeeID { get; set; }
        public int ProductionWorkOrderProcessID { get; set; }
        public int Quantity { get; set; }
    }
}
