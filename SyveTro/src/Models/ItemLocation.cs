/*
 * Describes an item location of a given type at one facility, optionally tied to a single
 * contract.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class ItemLocation {
    public int ID { get; set; }
    public string Name { get; set; }
    public Enums.LocationTypeEnum TypeID { get; set; }
    public int FacilityID { get; set; }
    public int? ContractID { get; set; }
  }

}
