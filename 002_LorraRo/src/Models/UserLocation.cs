/*
 * Holds two plain data shapes for location details tied to an IP address. Each has a public
 * parameterless constructor and public settable properties, so an object can be created empty and
 * filled field by field. The types share no state and call nothing; they differ in their fields
 * and in how coordinates are typed.
 */
using System;

namespace LorraRo.Models
{
    public class UserLocation_IPAPI
    {
        /// <summary>
        /// An unfilled object keeps every string null, in_eu false and each Double at 0, so it
        /// reads as latitude 0, longitude 0 rather than as missing.
        /// </summary>
        public UserLocation_IPAPI() { }

        public string? ip { get; set; }
        public string? version { get; set; }
        public string? city { get; set; }
        public string? region { get; set; }
        public string? region_code { get; set; }
        public string? country { get; set; }
        public string? country_code { get; set; }
        public string? country_code_iso3 { get; set; }
        public string? country_capital { get; set; }
        public string? country_tld { get; set; }
        public string? country_name { get; set; }
        public string? continent_code { get; set; }
        public Boolean in_eu { get; set; }
        public string? postal { get; set; }
        /// <summary>
        /// These coordinates are Double, while UserLocation_IpWhoIs keeps them as strings, so code
        /// using both types must parse one side before comparing.
        /// </summary>
        public Double latitude { get; set; }
        public Double longitude { get; set; }
        public string? timezone { get; set; }
        public string? utc_offset { get; set; }
        public string? country_calling_code { get; set; }
        public string? currency { get; set; }
        public string? currency_name { get; set; }
        public string? languages { get; set; }
        public Double country_area { get; set; }
        public Double country_population { get; set; }
        public string? asn { get; set; }
        public string? org { get; set; }
    }

    public class UserLocation_IpWhoIs
    {
        public UserLocation_IpWhoIs() { }

        public string? ip { get; set; }
        /// <summary>
        /// Defaults to false, so an object whose success was never set looks the same as one
        /// reporting failure.
        /// </summary>
        public Boolean success { get; set; }
        public string? type { get; set; }
        public string? continent { get; set; }
        public string? continent_code { get; set; }
        public string? country { get; set; }
        public string? country_code { get; set; }
        public string? country_flag { get; set; }
        public string? country_capital { get; set; }
        public string? country_phone { get; set; }
        public string? country_neighbours { get; set; }
        public string? region { get; set; }
        public string? city { get; set; }
        public string? latitude { get; set; }
        public string? longitude { get; set; }
        public string? asn { get; set; }
        public string? org { get; set; }
        public string? isp { get; set; }
        public string? timezone { get; set; }
        public string? timezone_name { get; set; }
        public string? timezone_dstOffset { get; set; }
        public string? timezone_gmtOffset { get; set; }
        public string? timezone_gmt { get; set; }
        public string? currency { get; set; }
        public string? currency_code { get; set; }
        public string? currency_symbol { get; set; }
        public string? currency_rates { get; set; }
        public string? currency_plural { get; set; }
        /// <summary>
        /// Stays 0 when never set.
        /// </summary>
        public Int32 completed_requests { get; set; }
    }
}
