/*
 * An employee's shift with a start time and an optional end.
 */
using System;

namespace SyveTro.Models
{
	public class Shift
	{
		public int ID { get; set; }
		public int EmployeeID { get; set; }
		public DateTime ShiftStart { get; set; }
		public DateTime? ShiftEnd { get; set; }
	}
}
