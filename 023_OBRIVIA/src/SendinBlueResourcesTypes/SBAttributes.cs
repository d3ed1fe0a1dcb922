/*
 * Serializable data holders for a contact attribute: a string value and type, plus an optional
 * list of labelled numeric choices. They have no behaviour, and the lowercase property names are
 * kept as written, so a serializer that uses member names sees the same field names.
 */
using System;
using System.Collections.Generic;

using OBRIVIA.Web;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using static OBRIVIA.Processing.ProcessManager;

namespace OBRIVIA.SendinBlueResourcesTypes
{
    [Serializable]
    public class SBContactAttribute
    {
        /// <summary>
        /// Attribute value.
        /// </summary>
        public string value { get; set; }
        /// <summary>
        /// Enumeration.
        /// </summary>
        public List<SBContactAttributeEnumeration> enumeration { get; set; }
        /// <summary>
        /// Type.
        /// </summary>
        public string type { get; set; }
    }

    /// <summary>
    /// Pairs an integer value with its display label, one entry for each choice in an enumeration
    /// list.
    /// </summary>
    [Serializable]
    public class SBContactAttributeEnumeration
    {
        /// <summary>
        /// Value.
        /// </summary>
        public int value { get; set; }
        /// <summary>
        /// Label.
        /// </summary>
        public string label { get; set; }
    }
}
