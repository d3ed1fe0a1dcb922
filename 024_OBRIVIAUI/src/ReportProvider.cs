using DevExpress.XtraReports.Services;

namespace OBRIVIA.UI
{
    /// <summary>
    /// The report provider the program hands to Report.GetReport, which puts it into each
    /// DevExpress report's services before the report is exported.
    /// </summary>
    public class ReportProvider : IReportProvider
    {
    }
}
