using System;

namespace OBRIVIA.OfficeResourceTypes
{
    // Parts of an event or contact in the online office service's shape. The resource types name these classes as property types;
    // no code reads or sets their members, so they hold none.
    [Serializable]
    public class Location
    {
    }

    [Serializable]
    public class RecurrencePattern
    {
    }

    [Serializable]
    public class Contact
    {
    }
}
