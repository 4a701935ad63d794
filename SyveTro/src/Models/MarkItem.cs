/*
 * A named mark item, tied to a contract through ContractID.
 */
namespace SyveTro.Models
{
	public class MarkItem
	{
		public int ID { get; set; }
		public int ContractID { get; set; }
		public string Name { get; set; }
	}
}
