/*
 * Describes a contract with its name and description, the facility it is tied to, and its number
 * of documents.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyveTro.Models {
  public class Contract {
    public int ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int FacilityID { get; set; }
    public int DocumentCount { get; set; }
  }
}
