using System;

namespace OBRIVIA.GoogleResourceTypes
{
    /// <summary>
    /// Name in the older contact format.
    /// </summary>
    [Serializable]
    public class Name
    {
        public string fullName { get; set; }
        public string givenName { get; set; }
        public string familyName { get; set; }
    }

    /// <summary>
    /// Postal address in the older contact format.
    /// </summary>
    [Serializable]
    public class StructuredPostalAddress
    {
        public string formattedAddress { get; set; }
        public string street { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string postcode { get; set; }
        public string country { get; set; }
        public string rel { get; set; }
        public bool primary { get; set; }
    }

    //from https://developers.google.com/people/api/rest/v1/
    [Serializable]
    public class ContactName
    {
        public string displayName { get; set; }
        public string givenName { get; set; }
        public string middleName { get; set; }
        public string familyName { get; set; }
        public string honorificPrefix { get; set; }
        public string honorificSuffix { get; set; }
    }
    [Serializable]
    public class Addresses
    {
        public string formattedValue { get; set; }
        public string type { get; set; }
        public string streetAddress { get; set; }
        public string extendedAddress { get; set; }
        public string poBox { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string postalCode { get; set; }
        public string country { get; set; }
        public string countryCode { get; set; }
    }
    /// <summary>
    /// Serves both contact formats.
    /// </summary>
    [Serializable]
    public class Organization
    {
        public string name { get; set; }
        public string title { get; set; }
        public string department { get; set; }
        public string type { get; set; }
    }
}
