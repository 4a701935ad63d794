/*
 * A loading record with status, creation and update times and an optional row version; UpdateFrom
 * lets an existing object take fresh values in place.
 */
using System;
using SyveTro.Enums;
namespace SyveTro.Models
{
	[System.Diagnostics.DebuggerDisplay("{ID} - {Name} ({Status})")]
	public class Loading
	{
		public Guid ID { get; set; }
		public string Name { get; set; }
		public int EmployeeID { get; set; }
		public int TrailerID { get; set; }
		public LoadingStatusEnum Status { get; set; }
		public DateTime CreatedUtc { get; set; }
		public DateTime? UpdatedUtc { get; set; }
		public long? RowVersion { get; set; }

		/// <summary>
		/// Copies all eight properties, ID and RowVersion included; a null argument throws on the
		/// first line.
		/// </summary>
		internal void UpdateFrom(Loading lLoading)
		{
			this.ID = lLoading.ID;
			this.Name = lLoading.Name;
			this.EmployeeID = lLoading.EmployeeID;
			this.TrailerID = lLoading.TrailerID;
			this.Status = lLoading.Status;
			this.CreatedUtc = lLoading.CreatedUtc;
			this.UpdatedUtc = lLoading.UpdatedUtc;
			this.RowVersion = lLoading.RowVersion;
		}
	}
}
