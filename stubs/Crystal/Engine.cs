// Stand-in for Crystal Reports' engine (namespace CrystalDecisions.CrystalReports.Engine), which no
// registry serves here; only the members that 012_priveNix calls. No report engine is behind it:
// Load only checks that the report file exists and reads nothing from it (so a report has no
// tables, subreports or parameters of its own), logons and SQL commands are kept nowhere, and every
// export (ExportToStream, ExportToDisk, ExportToHttpResponse) gives the bytes of a plain UTF-8 text
// that names the report and the format and says no Crystal Reports engine rendered it.
using System.Text;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.Shared;
using HttpResponse = Microsoft.AspNetCore.Http.HttpResponse;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private string _FileName;

        public Database Database { get; } = new Database();
        public List<ReportDocument> Subreports { get; } = new List<ReportDocument>();
        public ParameterFields ParameterFields { get; } = new ParameterFields();
        public string RecordSelectionFormula { get; set; } = "";
        public ISCDReportClientDocument ReportClientDocument { get; } = new ReportClientDocument();

        public void Load(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("Load report failed.", filename);
            }
            _FileName = filename;
        }

        public void SetDatabaseLogon(string user, string password, string server, string database)
        {
        }

        public void SetSQLCommandTable(ConnectionInfo connectionInfo, string tableName, string commandText)
        {
        }

        public Stream ExportToStream(ExportFormatType formatType)
        {
            return new MemoryStream(Export(formatType));
        }

        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            File.WriteAllBytes(fileName, Export(formatType));
        }

        public void ExportToHttpResponse(ExportFormatType formatType, HttpResponse response, bool asAttachment, string attachmentName)
        {
            byte[] data = Export(formatType);
            response.ContentType = "text/plain; charset=utf-8";
            response.Headers.ContentDisposition = (asAttachment ? "attachment" : "inline") + "; filename=\"" + attachmentName + ".txt\"";
            response.Body.WriteAsync(data, 0, data.Length).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
        }

        private byte[] Export(ExportFormatType formatType)
        {
            return Encoding.UTF8.GetBytes("Stand-in export (" + formatType + ") of " + Path.GetFileName(_FileName) + ": no Crystal Reports engine rendered this report.");
        }
    }

    public class Database
    {
        public List<Table> Tables { get; } = new List<Table>();
    }

    public class Table
    {
        public TableLogOnInfo LogOnInfo { get; } = new TableLogOnInfo();
    }
}
