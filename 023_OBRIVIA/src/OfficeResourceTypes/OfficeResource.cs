/*
 * Serializable data classes describing a calendar event with its attendees, organizer, body,
 * location, online meeting details and recurrence, using lowercase property names so a serializer
 * that maps by name can read and write the JSON unchanged. OfficeEvent is the root and nests the
 * other types: DateTimeTimeZone for start and end, Attendee and Recipient around EmailAddress, and
 * PatternedRecurrence for repeats. The classes hold data only, with no validation or conversion.
 * This EmailAddress belongs to its own namespace and is a separate type from the Google one with
 * the same name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace OBRIVIA.OfficeResourceTypes
{
    [Serializable]
    public class EmailAddress
    {
        public string address { get; set; }
        public string name { get; set; }
    }

    [Serializable]
    public class OfficeEvent
    {
        public bool allowNewTimeProposals { get; set; }
        public List<Attendee> attendees { get; set; }
        public ItemBody body { get; set; }
        public string bodyPreview { get; set; }
        public List<string> categories { get; set; }
        public string changeKey { get; set; }
        /// <summary>
        /// The timestamp properties are nullable DateTimeOffset, so an absent value stays null
        /// instead of becoming a default date.
        /// </summary>
        public DateTimeOffset? createdDateTime { get; set; }
        public DateTimeTimeZone end { get; set; }
        public bool hasAttachments { get; set; }
        public string iCalUId { get; set; }
        public string id { get; set; }
        public string importance { get; set; }
        public bool isAllDay { get; set; }
        public bool isCancelled { get; set; }
        public bool isOnlineMeeting { get; set; }
        public bool isOrganizer { get; set; }
        public bool isReminderOn { get; set; }
        public DateTimeOffset? lastModifiedDateTime { get; set; }
        /// <summary>
        /// location holds a single place and locations a list; the two are separate properties, and
        /// nothing here keeps them in step.
        /// </summary>
        public Location location { get; set; }
        public List<Location> locations { get; set; }
        public OnlineMeetingInfo onlineMeeting { get; set; }
        public string onlineMeetingProvider { get; set; }
        public string onlineMeetingUrl { get; set; }
        public Recipient organizer { get; set; }
        public string originalEndTimeZone { get; set; }
        public DateTimeOffset? originalStart { get; set; }
        public string originalStartTimeZone { get; set; }
        public PatternedRecurrence recurrence { get; set; }
        /// <summary>
        /// As a non-nullable int, reminderMinutesBeforeStart reads 0 when unset, the same as a
        /// reminder at the start time.
        /// </summary>
        public int reminderMinutesBeforeStart { get; set; }
        public bool responseRequested { get; set; }
        public ResponseStatus responseStatus { get; set; }
        public string sensitivity { get; set; }
        public string seriesMasterId { get; set; }
        public string showAs { get; set; }
        public DateTimeTimeZone start { get; set; }
        public string subject { get; set; }
        public string transactionId { get; set; }
        public string type { get; set; }
        public string webLink { get; set; }
    }

    [Serializable]
    public class Attendee
    {
        public EmailAddress emailAddress { get; set; }
        public TimeSlot proposedNewTime { get; set; }
        public ResponseStatus status { get; set; }
        public string type { get; set; }
    }

    [Serializable]
    public class TimeSlot
    {
        public DateTimeTimeZone end { get; set; }
        public DateTimeTimeZone start { get; set; }
    }

    [Serializable]
    public class DateTimeTimeZone
    {
        /// <summary>
        /// dateTime is kept as a string with the zone name beside it, so no offset is applied here
        /// and each consumer must combine the two itself.
        /// </summary>
        public string dateTime { get; set; }
        public string timeZone { get; set; }
    }

    [Serializable]
    public class ItemBody
    {
        public string content { get; set; }
        public string contentType { get; set; }
    }

    [Serializable]
    public class OutlookGeoCoordinates
    {
        /// <summary>
        /// The coordinates are non-nullable doubles, so a missing latitude or longitude reads as
        /// 0.0, which is also a valid position.
        /// </summary>
        public double accuracy { get; set; }
        public double altitude { get; set; }
        public double altitudeAccuracy { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    [Serializable]
    public class OnlineMeetingInfo
    {
        public string onferenceId { get; set; }
        public string joinUrl { get; set; }
        public List<Phone> phones { get; set; }
        public string quickDial { get; set; }
        public string tollFreeNumbers { get; set; }
        public string tollNumber { get; set; }
    }

    [Serializable]
    public class Phone
    {
        public string number { get; set; }
        public string type { get; set; }
    }

    [Serializable]
    public class Recipient
    {
        public EmailAddress emailAddress { get; set; }
    }

    [Serializable]
    public class PatternedRecurrence
    {
        public RecurrencePattern pattern { get; set; }
        public RecurrenceRange range { get; set; }
    }

    [Serializable]
    public class RecurrenceRange
    {
        /// <summary>
        /// endDate and startDate are non-nullable DateTime, unlike the nullable offsets on
        /// OfficeEvent, so a missing value becomes DateTime.MinValue.
        /// </summary>
        public DateTime endDate { get; set; }
        public int numberOfOccurrences { get; set; }
        public string recurrenceTimeZone { get; set; }
        public DateTime startDate { get; set; }
        public string type { get; set; }
    }

    [Serializable]
    public class ResponseStatus
    {
        public string response { get; set; }
        /// <summary>
        /// time is nullable, so a response that has not been made yet can carry no timestamp.
        /// </summary>
        public DateTimeOffset? time { get; set; }
    }
}
