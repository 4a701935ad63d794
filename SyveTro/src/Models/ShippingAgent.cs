/*
 * A shipping agent reduced to an integer ID and a name.
 */
namespace SyveTro.Models
{
	public class ShippingAgent
	{
		public int ID { get; set; }
		public string Name { get; set; }
	}
}
