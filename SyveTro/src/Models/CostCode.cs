/*
 * Identifies a cost code by ID, with a short name and a description.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class CostCode {
    public int ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
  }
}
