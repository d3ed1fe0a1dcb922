using System;

namespace OBRIVIA.GoogleResourceTypes
{
    // Parts of a Google contact. The resource types name these classes as property types;
    // no code reads or sets their members, so they hold none.
    [Serializable]
    public class Name
    {
    }

    [Serializable]
    public class StructuredPostalAddress
    {
    }

    [Serializable]
    public class ContactName
    {
    }

    [Serializable]
    public class Addresses
    {
    }

    [Serializable]
    public class Organization
    {
    }
}
