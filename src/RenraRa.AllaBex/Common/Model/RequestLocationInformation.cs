/*
 * Location details for a request: city, region and region code, country, continent, metro and
 * postal codes, timezone, and coordinates. Every value, longitude and latitude included, is kept
 * as a string.
 */
namespace RenraRa.AllaBex.Common.Model
{
    public class RequestLocationInformation
    {
        public string City { get; set; }
        public string Country { get; set; }
        public string Continent { get; set; }
        public string Longitude { get; set; }
        public string Latitude { get; set; }
        public string Region { get; set; }
        public string RegionCode { get; set; }
        public string MetroCode { get; set; }
        public string PostalCode { get; set; }
        public string Timezone { get; set; }
    }
}
