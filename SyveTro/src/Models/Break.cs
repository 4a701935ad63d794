/*
 * Records one break an employee took within a shift, from a start time to an end time that may be
 * null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class Break {
    public int ID { get; set; }
    public int EmployeeID { get; set; }
    public int ShiftID { get; set; }
    public DateTime BreakStart { get; set; }
    public DateTime? BreakEnd { get; set; }
  }
}
