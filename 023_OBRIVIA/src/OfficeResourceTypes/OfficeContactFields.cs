using System;
using System.Collections.Generic;

namespace OBRIVIA.OfficeResourceTypes
{
    /// <summary>
    /// Place of an event in the online office service's shape.
    /// </summary>
    [Serializable]
    public class Location
    {
        public string displayName { get; set; }
        public string locationEmailAddress { get; set; }
        public string locationType { get; set; }
        public string locationUri { get; set; }
        public string uniqueId { get; set; }
        public string uniqueIdType { get; set; }
        public OutlookGeoCoordinates coordinates { get; set; }
    }

    /// <summary>
    /// How often an event repeats; plain ints read as 0 when absent.
    /// </summary>
    [Serializable]
    public class RecurrencePattern
    {
        public int dayOfMonth { get; set; }
        public List<string> daysOfWeek { get; set; }
        public string firstDayOfWeek { get; set; }
        public string index { get; set; }
        public int interval { get; set; }
        public int month { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Contact in the online office service's shape, as a batch request body carries it.
    /// </summary>
    [Serializable]
    public class Contact
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public string givenName { get; set; }
        public string middleName { get; set; }
        public string surname { get; set; }
        public string companyName { get; set; }
        public string department { get; set; }
        public string jobTitle { get; set; }
        public List<EmailAddress> emailAddresses { get; set; }
        public List<string> businessPhones { get; set; }
        public List<string> homePhones { get; set; }
        public string mobilePhone { get; set; }
        public string personalNotes { get; set; }
    }
}
