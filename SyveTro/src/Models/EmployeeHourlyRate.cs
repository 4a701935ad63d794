/*
 * Names one hourly rate linked to an employee by ID, with a flag for a default rate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class EmployeeHourlyRate {
    public int ID { get; set; }
    public int EmployeeID { get; set; }
    public string Name { get; set; }
    public bool IsDefault { get; set; }
  }
}
