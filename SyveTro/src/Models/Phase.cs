/*
 * A named phase tied to the contract given by ContractID.
 */
namespace SyveTro.Models
{
	public class Phase
	{
		public int ID { get; set; }
		public int ContractID { get; set; }
		public string Name { get; set; }
	}
}
