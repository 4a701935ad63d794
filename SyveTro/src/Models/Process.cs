/*
 * A process with code, name, sort position and a location type from LocationTypeEnum.
 */
using SyveTro.Enums;

namespace SyveTro.Models
{
	public class Process
	{
		public int ID { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public LocationTypeEnum LocationTypeID { get; set; }
		public int SortOrder { get; set; }
	}
}
