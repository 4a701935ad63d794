/*
 * Holds a sync address, user name and password as three settable strings.
 */
namespace lansavik.WorkshopAssistant.Models
{
    class ProvisioningBarcode
    {
        public string SyncUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
