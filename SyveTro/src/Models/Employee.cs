/*
 * Gives a snapshot of one employee: job counts, supervisor, shift, break and open work-log flags,
 * expected daily hours, and hours for seven numbered days starting from FirstDay.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class Employee {
    public int ID { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public int CostCodeID { get; set; }
    public int ActiveJobCount { get; set; }
    public int AssignedJobCount { get; set; }
    public int StoppedJobCount { get; set; }
    public bool IsSupervisor { get; set; }
    public bool HasOpenWorkLog { get; set; }
    public DateTime FirstDay { get; set; }
    public decimal ExpectedHoursPerDay { get; set; }
    /// <summary>
    /// CurrentHoursDay0 through CurrentHoursDay6 are seven separate decimal fields rather than an
    /// array, so any code that totals them must name each one.
    /// </summary>
    public decimal CurrentHoursDay0 { get; set; }
    public decimal CurrentHoursDay1 { get; set; }
    public decimal CurrentHoursDay2 { get; set; }
    public decimal CurrentHoursDay3 { get; set; }
    public decimal CurrentHoursDay4 { get; set; }
    public decimal CurrentHoursDay5 { get; set; }
    public decimal CurrentHoursDay6 { get; set; }
    public bool IsOnShift { get; set; }
    public bool IsOnBreak { get; set; }
  }
}
