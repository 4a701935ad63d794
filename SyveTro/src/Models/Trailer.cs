/*
 * A trailer known by integer ID and name, as referenced by Loading.TrailerID.
 */
namespace SyveTro.Models
{
	public class Trailer
	{
		public int ID { get; set; }
		public string Name { get; set; }
	}
}
