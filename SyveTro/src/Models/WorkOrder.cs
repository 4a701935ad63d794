/*
 * A work order with name and description under a contract.
 */
namespace SyveTro.Models
{
	public class WorkOrder
	{
		public int ID { get; set; }
		public int ContractID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}
}
