/*
 * Names and describes one bundle, linked to a single contract by the contract's ID.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class Bundle {
    public int ID { get; set; }
    public int ContractID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
  }
}
