/*
 * Report request shapes plus a few models built around DevExpress reporting. Most classes are
 * plain property bags. The DevExpress ones use property initializers, so a new instance already
 * has a title, language, mode, connection description, empty strings, an empty layout array and
 * AuditableErrors of 1 instead of nulls. DevExpressSaveLayout uses required members, so any object
 * initializer must set Name and Layout.
 */
using DevExpress.XtraReports.Web.ReportDesigner;
using OBRIVIA.galtaVex;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class ReportControllerModel
    {
        public class GetReportExcel
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ReportName { get; set; }
            public string? AdditionalWhere { get; set; }
        }
        public class GetExcelExport
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string TemplateId { get; set; }
            public string AdditionalWhere { get; set; }
            /// <summary>
            /// InactiveFields and OrderInfo are nullable and may be left null; Viewid is cased
            /// differently from ViewId in the list shapes.
            /// </summary>
            public string[]? InactiveFields { get; set; }
            public List<PropertyOrder>? OrderInfo { get; set; }
            public string Viewid { get; set; }
            public KeyValuePairs[]? Defaults { get; set; }
        }

        public class GetReportConfig
        {
            public string? ReportName { get; set; }
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
        }

        public class GetReportPDFBase64
        {
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public string? ReportName { get; set; }
            public string? ReportWhere { get; set; }
            public string? ReportTypeId { get; set; }
            /// <summary>
            /// Params and Defaults travel as strings here rather than KeyValuePairs arrays, with
            /// HasParams a separate bool that defaults to false.
            /// </summary>
            public string? Params { get; set; }//keyvaluepair[]
            public string? Defaults { get; set; }//keyvaluepair[]
            public bool HasParams { get; set; }
        }

        public class GetReport
        {
            public string id { get; set; }
        }

        public class DevExpressConnection
        {
            public string Description { get; set; } = "Generic Connection";
            public string Connection { get; set; } = "";
        }

        public class DevExpressSaveLayout
        {
            /// <summary>
            /// Omitting Name or Layout from an initializer is a compile error; ReportPath is
            /// optional and starts null.
            /// </summary>
            public required string Name { get; set; }
            public required byte[] Layout { get; set; }
            public string? ReportPath { get; set; } = null;
        }

        public class DevExpressDesignerModel
        {
            public string Title { get; set; } = "New Report";
            public string Language { get; set; } = "en";
            public string Mode { get; set; } = "light";
            public bool HasLicense { get; set; }
            /// <summary>
            /// DesignerModel holds the DevExpress ReportDesignerModel. It and HasLicense are the
            /// only properties here without initializers, so HasLicense starts false.
            /// </summary>
            public ReportDesignerModel? DesignerModel { get; set; }
        }

        public class DevExpressReport
        {
            public string ReportName { get; set; } = "";
            public byte[] Layout { get; set; } = [];
            public int AuditableErrors { get; set; } = 1;
            public string WhereKeys { get; set; } = "";
            public string ConnectionStringId { get; set; } = "";
            public string UserName { get; set; } = "";
            public string UserId { get; set; } = "";
        }
    }
}
