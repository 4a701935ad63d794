/*
 * Names a cutting plan and links it by ID to one contract.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class CuttingPlan {
    public int ID { get; set; }
    public int ContractID { get; set; }
    public string Name { get; set; }
  }
}
