/*
 * Plain data holder for one user's account and profile fields: ids, email and password, names,
 * postal address, company and business type, phone and web site, IP address, consent flags,
 * language, country code and a profile picture as raw bytes. It has no behavior, and every member
 * is a settable property.
 */
using System;

namespace RenraRa.AllaBex.Common.Model
{
    public class B2CUserDetail
    {
        public System.Guid B2CUserId { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Country { get; set; }
        public string StateProvince { get; set; }
        public string Region { get; set; }
        public string TownCity { get; set; }
        public string StreetAddress { get; set; }
        public string ZipPostcode { get; set; }
        public string CompanyName { get; set; }
        public string TelNo { get; set; }
        /// <summary>
        /// These four flags are nullable, so null marks a choice that was never given, which is
        /// different from false.
        /// </summary>
        public bool? OnEmailList { get; set; }
        public bool? HasAcceptedEULA { get; set; }
        public bool? On3rdPartyList { get; set; }
        public bool? OnProfiling { get; set; }
        public string WebSite { get; set; }
        public string IPAddress { get; set; }
        public System.Guid BusinessTypeId { get; set; }
        public string BusinessType { get; set; }
        public string OtherBusiness { get; set; }
        public string PreferredLanguage { get; set; }
        public string CountryCode { get; set; }
        public byte[] ProfilePicture { get; set; }
    }
}
