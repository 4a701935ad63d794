/*
 * Holds a postal address with contact details for one person at it, and links it to an item
 * location by number. There is no logic here, so values are read and written directly through the
 * properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.NetworkInformation;

namespace SyveTro.Models {
  public class Address {
    public int ID { get; set; }
    public int ItemLocationID { get; set; }
    public string Name { get; set; }
    public string Line1 { get; set; }
    public string Line2 { get; set; }
    public string Line3 { get; set; }
    public string Line4 { get; set; }
    public string Postcode { get; set; }
    public string Country { get; set; }
    public string FirstName { get; set; }
    public string Surname { get; set; }
    public string JobTitle { get; set; }
    public string CompanyNumber { get; set; }
    public string MobileNumber { get; set; }
    public string FaxNumber { get; set; }
    public string Email { get; set; }
  }
}
