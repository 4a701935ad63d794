/*
 * A photo linked to a production work order contract and a process, held as raw bytes with its
 * MIME type, heading and body text, timestamp and optional width and height.
 */
using System;

namespace SyveTro.Models
{
	public class ProductionPhoto
	{
		public Guid ProductionPhotoID { get; set; }
		public int ProductionWorkOrderContractID { get; set; }
		public int ProductionProcessID { get; set; }
		public string HeadingText { get; set; }
		public string BodyText { get; set; }
		public DateTime Timestamp { get; set; }
		public string MimeType { get; set; }
		public int? Width { get; set; }
		public int? Height { get; set; }
		public byte[] PhotoBytes { get; set; }
	}
}
