/*
 * Settable group template properties: label, header, footer, grouping field, order, order mode and
 * a user default flag.
 */
#region usings

using System.Xml.Serialization;

#endregion

namespace OBRIVIA.Objects.Settings
{
    public interface ITemplateGroup
    {
        bool UserDefault { get; set; }

        string Label { get; set; }
        string Footer { get; set; }
        string GroupField { get; set; }
        string Header { get; set; }
        int Order { get; set; }
        string OrderMode { get; set; }
    }
}
