using Microsoft.AspNetCore.Mvc;
using DevExpress.XtraReports.Services;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ReportController : ObriviaController
    {
        [HttpPost]
        public JsonResult GetReportExcel(ReportControllerModel.GetReportExcel parameters) =>
            Answer(() => Report.GetReportExcel(parameters.ObjectName, parameters.ObjectWhere, parameters.ReportName, parameters.AdditionalWhere));

        [HttpPost]
        public JsonResult GetExcelExport(ReportControllerModel.GetExcelExport parameters) =>
            Answer(() => Report.GetExcelExport(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.AdditionalWhere, parameters.InactiveFields, parameters.OrderInfo, parameters.Viewid, parameters.Defaults));

        [HttpPost]
        public JsonResult GetReportConfig(ReportControllerModel.GetReportConfig parameters) =>
            Answer(() => Report.GetReportConfig(parameters.ReportName, parameters.ObjectName, parameters.ObjectWhere));

        /// <summary>
        /// Eight values go on by position, ending with Defaults and HasParams; keep their order in
        /// step with GetReportPDFBase64.
        /// </summary>
        [HttpPost]
        public JsonResult GetReportPDFBase64(ReportControllerModel.GetReportPDFBase64 parameters) =>
            Answer(() => Report.GetReportPDFBase64(parameters.ObjectName, parameters.ObjectWhere, parameters.ReportName, parameters.ReportWhere, parameters.ReportTypeId, parameters.Params, parameters.Defaults, parameters.HasParams));

        /// <summary>
        /// Both services come from the request's container. GetRequiredService throws if Program
        /// stops registering IReportProvider or IApplicationInfoProvider.
        /// </summary>
        [HttpPost]
        public JsonResult GetReport(ReportControllerModel.GetReport parameters) =>
            Answer(() => Report.GetReport(HttpContext.RequestServices.GetRequiredService<IReportProvider>(), parameters.id, HttpContext.RequestServices.GetRequiredService<IApplicationInfoProvider>().ProcessId));

        // The report designer (ReportDevExpress).
        [HttpPost]
        public JsonResult GetDesignerModel() =>
            Answer(() => ReportDevExpress.GetDesignerModel());

        [HttpPost]
        public JsonResult GetAvailableConnections() =>
            Answer(() => ReportDevExpress.GetAvailableConnections());

        [HttpPost]
        public JsonResult GetConnectionSchemas() =>
            Answer(() => ReportDevExpress.GetConnectionSchemas());

        /// <summary>
        /// Under [ApiController] a plain string parameter is bound from the query string, so
        /// callers send ?reportName=… rather than a JSON body.
        /// </summary>
        [HttpPost]
        public JsonResult LoadReportLayout(string reportName) =>
            Answer(() => ReportDevExpress.LoadReportLayout(reportName));

        [HttpPost]
        public JsonResult SaveReportLayout(ReportControllerModel.DevExpressSaveLayout parameters) =>
            Answer(() => ReportDevExpress.SaveReportLayout(parameters.Name, parameters.Layout, parameters.ReportPath));

        [HttpPost]
        public JsonResult GetReportsInfo() =>
            Answer(() => ReportDevExpress.GetReportsInfo());
    }
}
