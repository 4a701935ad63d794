/*
 * Describes one job as a process on a production work order, with its contract, phase, mark,
 * bundle, quantity, length and notes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace SyveTro.Models {
  public class Job {
    public int ProductionWorkOrderProcessID { get; set; }
    public int ProductionWorkOrderContractID { get; set; }
    public int ProductionWorkOrderID { get; set; }
    public int ProcessID { get; set; }
    public int? ItemReservationID { get; set; }
    public int MarkID { get; set; }
    public int ContractID { get; set; }
    public int? PhaseID { get; set; }
    public int Quantity { get; set; }
    public string ContractName { get; set; }
    public string Bundle { get; set; }
    public string Phase { get; set; }
    public string MarkName { get; set; }
    public string ProcessName { get; set; }
    public string Description { get; set; }
    public double? Length { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// StartTime is nullable, so a job may carry no start time at all, and readers must handle
    /// null.
    /// </summary>
    public DateTime? StartTime { get; set; }
  }
}
