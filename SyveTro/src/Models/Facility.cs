/*
 * Identifies a facility by its numeric ID and name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class Facility {
    public int ID { get; set; }
    public string Name { get; set; }
  }
}
