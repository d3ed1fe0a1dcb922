using System.Collections.Generic;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;
using static OBRIVIA.User.Interface.UserNavigateNodes;

namespace OBRIVIA.Objects
{
    /// <summary>
    /// What a single object (EntityObject) and a collection (EntityCollection) have in common: the
    /// object's configuration, its connection and the user's token.
    /// </summary>
    public interface IEntity
    {
        string Name { get; }
        string Where { get; }
        string Description { get; }
        bool IsCollection { get; }
        ObjectSettings Configuration { get; }
        ConfToken ConfToken { get; }
        DataManager DataManager { get; }

        string ParseString(string str, bool onlyIfNotBlank = false);
        ObjectProcessCollection ProcessCollection(string ProcessName = null);
        ObjectReportCollection Reports(string ReportName = null);
        NavigationNode NavigationNode(eNodeType NodeType, KeyValuePairs[] Defaults = null);
        OBRIVIA.priveNix.JSONCrystalReportDocument GetCrystalReportDocument(string ReportName, string Filter, OBRIVIA.priveNix.ReportMode.eReportModes ReportMode, List<KeyValuePairs> Params = null);
    }
}
