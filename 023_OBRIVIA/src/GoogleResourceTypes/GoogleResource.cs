/*
 * Plain serializable data classes whose lowercase property names follow the field names of Google
 * event and contact JSON, so a serializer that maps by name can read and write them unchanged. The
 * event parts hold dates and times as raw strings, and nothing here parses them. Two contact
 * shapes are kept side by side: OldGoogleContact holds single values in numbered slots, while
 * GoogleContact holds lists of entries. GoogleContactCreateRequest and GoogleContactUpdateRequest
 * wrap GoogleContact instances together with the mask strings that a batch create or update call
 * carries. The classes carry no behaviour or validation, so any empty or inconsistent value passes
 * through as it is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace OBRIVIA.GoogleResourceTypes
{
    /// <summary>
    /// StartEvent, EndEvent and OriginalStartTime have the same three string fields, so an all-day
    /// value and a timed value are both kept exactly as received.
    /// </summary>
    [Serializable]
    public class StartEvent
    {
        public string date { get; set; }
        public string dateTime { get; set; }
        public string timeZone { get; set; }
    }

    [Serializable]
    public class EndEvent
    {
        public string date { get; set; }
        public string dateTime { get; set; }
        public string timeZone { get; set; }
    }


    [Serializable]
    public class OriginalStartTime
    {
        public string date { get; set; }
        public string dateTime { get; set; }
        public string timeZone { get; set; }
    }

    [Serializable]
    public class ConferenceSolutionKey
    {
        public string type { get; set; }
    }


    [Serializable]
    public class Status
    {
        public string statusCode { get; set; }
    }

    [Serializable]
    public class Key
    {
        public string type { get; set; }
    }

    [Serializable]
    public class Override
    {
        public string method { get; set; }
        /// <summary>
        /// As an int, minutes reads 0 when never set, so "no value" and "zero minutes before" look
        /// the same.
        /// </summary>
        public int minutes { get; set; }
    }

    [Serializable]
    public class Reminders
    {
        /// <summary>
        /// useDefault and overrides are independent properties, so nothing here stops a caller from
        /// setting both at once.
        /// </summary>
        public bool useDefault { get; set; }
        public List<Override> overrides { get; set; }
    }

    [Serializable]
    public class Source
    {
        public string url { get; set; }
        public string title { get; set; }
    }

    [Serializable]
    public class Category
    {
        public string scheme { get; set; }
        public string term { get; set; }
    }

    [Serializable]
    public class EmailContact
    {
        //email 1 and 2
        public string address { get; set; }
        public string displayName { get; set; }
        public string label { get; set; }
        public string rel { get; set; }
        /// <summary>
        /// primary is a bool and defaults to false, so an entry that never received a value reads
        /// as not primary.
        /// </summary>
        public bool primary { get; set; }
    }


    [Serializable]
    public class ExtendedProperty
    {
        public string name { get; set; }
        public string value { get; set; }
        public string realm { get; set; }

    }

    [Serializable]
    public class Im
    {
        public string address { get; set; }
        public string label { get; set; }
        public string rel { get; set; }
        public string protocol { get; set; }
        public bool primary { get; set; }

    }

    [Serializable]
    public class where
    {
        public string label { get; set; }
        public string rel { get; set; }
        public string valueString { get; set; }

    }

    [Serializable]
    public class OldGoogleContact
    {
        /// <summary>
        /// Multiple addresses and numbers fit only into the fixed pairs email1/email2 and
        /// phoneNumber1/phoneNumber2, so a third entry has no slot in this shape.
        /// </summary>
        public string id { get; set; }
        public string idFlx { get; set; }
        public Category category { get; set; }
        public string content { get; set; }
        public string link { get; set; }
        public string title { get; set; }
        public EmailContact email1 { get; set; }
        public EmailContact email2 { get; set; }
        public ExtendedProperty extendedProperty { get; set; }
        public bool deleted { get; set; }
        public Im im { get; set; }
        public Name name { get; set; }
        public Organization organization { get; set; }
        public PhoneNumber phoneNumber1 { get; set; }
        public PhoneNumber phoneNumber2 { get; set; }
        public StructuredPostalAddress structuredPostalAddress { get; set; }
        public where where { get; set; }
    }

    [Serializable]
    public class GoogleContact
    {
        /// <summary>
        /// Each collection stays null until it is assigned, so code that walks these lists must
        /// handle null as well as empty.
        /// </summary>
        public string id { get; set; }
        public string idFlx { get; set; }
        //Create and update property for latest api(people.google.com)
        public string etag { get; set; }
        public List<Addresses> addresses { get; set; }
        public List<Biography> biographies { get; set; }
        public List<Birthday> birthdays { get; set; }
        public List<EmailAddress> emailAddresses { get; set; }
        public List<Gender> genders { get; set; }
        public List<ContactName> names { get; set; }
        public List<Nickname> nicknames { get; set; }
        public List<Occupation> occupations { get; set; }
        public List<Organization> organizations { get; set; }
        public List<PhoneNumber> phoneNumbers { get; set; }
    }
    //from https://developers.google.com/people/api/rest/v1/
    [Serializable]
    public class AgeRangeType
    {
        public string ageRange { get; set; }
    }
    [Serializable]
    public class Biography
    {
        public string value { get; set; }
        public string contentType { get; set; }
    }
    [Serializable]
    public class Birthday
    {
        public ContactDate date { get; set; }
    }
    [Serializable]
    public class ContactDate
    {
        /// <summary>
        /// All three parts are non-nullable ints, so an absent year, for example a birthday stored
        /// only as month and day, reads as 0 rather than null.
        /// </summary>
        public int year { get; set; }
        public int month { get; set; }
        public int day { get; set; }
    }
    [Serializable]
    public class EmailAddress
    {
        public string value { get; set; }
        public string type { get; set; }
        public string displayName { get; set; }
    }
    [Serializable]
    public class Gender
    {
        public string value { get; set; }
        public string addressMeAs { get; set; }
        //Options: female, male, other unknown, <custom_gender>
    }
    [Serializable]
    public class Nickname
    {
        public string value { get; set; }
        public string type { get; set; }
        //Options: default, alternate
    }
    [Serializable]
    public class Occupation
    {
        public string value { get; set; }
    }
    [Serializable]
    public class PhoneNumber
    {
        public string value { get; set; }
        public string type { get; set; }
        //Options: mobile, home, work, homeFAX, workFAX, otherFAX, pager, workMobile, workPager, main, googleVoice, or other
    }

    [Serializable]
    public class GoogleContactCreateRequest
    {
        /// <summary>
        /// contacts wraps each GoogleContact in a ContactPerson, so one request can carry several
        /// new contacts, and readMask names the fields to return.
        /// </summary>
        public string readMask { get; set; }
        public List<ContactPerson> contacts { get; set; }
    }

    [Serializable]
    public class GoogleContactUpdateRequest
    {
        public string updateMask { get; set; }
        public string readMask { get; set; }
        /// <summary>
        /// The dictionary keys are strings, so each key can appear only once per request and adding
        /// a duplicate key throws.
        /// </summary>
        public Dictionary<String, GoogleContact> contacts { get; set; }
    }

    [Serializable]
    public class ContactPerson
    {
        /// <summary>
        /// This wrapper adds one level of nesting around a GoogleContact and holds nothing else.
        /// </summary>
        public GoogleContact contactPerson { get; set; }
    }
    [Serializable]
    public class ContactsResource
    {
        /// <summary>
        /// resourceNames lists the identifiers of existing contacts as plain strings.
        /// </summary>
        public List<string> resourceNames { get; set; }
    }
}
