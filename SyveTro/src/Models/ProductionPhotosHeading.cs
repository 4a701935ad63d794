/*
 * A heading text identified by a Guid.
 */
using System;

namespace SyveTro.Models
{
	public class ProductionPhotosHeading
	{
		public Guid ID { get; set; }
		public string Text { get; set; }
	}
}
