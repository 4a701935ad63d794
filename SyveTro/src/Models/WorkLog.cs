/*
 * A work log entry tying employee, rate, cost code, contract and process to a start time; ID, work
 * order, production process and finish may be null.
 */
using System;

namespace SyveTro.Models
{
	public class WorkLog
	{
		public int? ID { get; set; }
		public int EmployeeID { get; set; }
		public int RateID { get; set; }
		public int CostCodeID { get; set; }
		public int ContractID { get; set; }
		public int ProcessID { get; set; }
		public int? WorkOrderID { get; set; }
		public int? ProductionWorkOrderProcessID { get; set; }
		public DateTime StartDateTime { get; set; }
		public DateTime? FinishDateTime { get; set; }
	}
}
