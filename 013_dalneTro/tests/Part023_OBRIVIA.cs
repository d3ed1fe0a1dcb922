using System.Data;
using System.Data.Common;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Moq;
using MySql.Data.MySqlClient;
using OBRIVIA.Data;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.QuartzSheduler;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Quartz;
using Xunit;

namespace dalneTro.Tests
{
    /// <summary>
    /// 023's process methods, run by name through ProcessManager as a process of the
    /// configuration (ClassName, MethodName) calls them, and its scheduled job.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part023_OBRIVIA
    {
        private readonly TestConfToken _fixture;

        public Part023_OBRIVIA(TestConfToken fixture)
        {
            _fixture = fixture;
        }

        private static List<DbParameter> Params((string Name, object Value)[] values) =>
            values.Select(v => (DbParameter)new MySqlParameter(v.Name, v.Value ?? DBNull.Value)).ToList();

        private static void Sql(string sentence, params (string Name, object Value)[] values)
        {
            var dm = new DataManager("ConfConnectionString");
            try
            {
                dm.ExecuteSql(sentence, Params(values));
                Assert.Null(dm.LastException);
            }
            finally
            {
                dm.Close();
            }
        }

        private static DataTable Rows(string sentence, params (string Name, object Value)[] values)
        {
            var dm = new DataManager("ConfConnectionString");
            try
            {
                return dm.DataTable(sentence, Params(values));
            }
            finally
            {
                dm.Close();
            }
        }

        // A process of the configuration (TypeId 1, Dllprocess) that calls ClassName.MethodName.
        private static void AddProcess(string name, string className, string methodName)
        {
            Sql("DELETE FROM Processes WHERE ProcessName=@n", ("@n", name));
            Sql("INSERT INTO Processes (ProcessName, ProcessDescrip, TypeId, ClassName, MethodName, ConnStringId) VALUES (@n, @n, 1, @c, @m, 'ConfConnectionString')",
                ("@n", name), ("@c", className), ("@m", methodName));
        }

        private static void RemoveProcess(string name) => Sql("DELETE FROM Processes WHERE ProcessName=@n", ("@n", name));

        private ProcessManager.ProcessHelper Run(string name, params (string Key, object Value)[] values)
        {
            KeyValuePairs[] pars = values.Select(v => new KeyValuePairs(v.Key, v.Value)).ToArray();
            return new ProcessManager(name, _fixture._conftoken).runProcessChain(null, pars);
        }

        [Fact]
        public void ContextVariableIsSetByNameAndANullNameFails()
        {
            AddProcess("Part023.UpdateContextVar", "OBRIVIA.SysProcess", "UpdateContextVar");
            try
            {
                var ret = Run("Part023.UpdateContextVar", ("contextName", "Part023"), ("Value", "it's"));
                Assert.True(ret.Success);
                Assert.Equal("it's", _fixture._conftoken.UserSecurity.DefaultVars["Part023"]);
                Assert.Equal("obrivia.context[\"Part023\"]=\"it's\"", ret.JSCode);

                var failed = Run("Part023.UpdateContextVar", ("Value", "x"));
                Assert.False(failed.Success);
                Assert.IsType<ArgumentNullException>(failed.LastException);
            }
            finally
            {
                _fixture._conftoken.UserSecurity.DefaultVars.Remove("Part023");
                RemoveProcess("Part023.UpdateContextVar");
            }
        }

        // The positions a device sends are stored, each at its own time.
        [Fact]
        public void ADevicesLocationsAreStoredWithTheirTime()
        {
            AddProcess("Part023.SendLocationData", "OBRIVIA.Offline", "SendLocationData");
            try
            {
                var ret = Run("Part023.SendLocationData", ("Locations", "[{\"coords\":{\"longitude\":2.5,\"latitude\":41.25,\"speed\":0,\"accuracy\":5,\"altitude\":10},\"timestamp\":\"2026-12-13T10:00:00Z\",\"activity\":{\"type\":\"still\"},\"battery\":{\"level\":0.5}}]"), ("UserId", "1"));
                Assert.True(ret.Success);
                DataRow row = Rows("SELECT Date, Longitude, ActivityType FROM Offline_Locations WHERE UserId='1' AND Latitude='41.25'").Rows.Cast<DataRow>().Single();
                Assert.Equal(TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2026, 12, 13, 10, 0, 0), TimeZoneInfo.Local), row["Date"]);
                Assert.Equal("2.5", row["Longitude"]);
                Assert.Equal("still", row["ActivityType"]);
            }
            finally
            {
                Sql("DELETE FROM Offline_Locations WHERE Latitude='41.25'");
                RemoveProcess("Part023.SendLocationData");
            }
        }

        [Fact]
        public void CronExpressionIsChecked()
        {
            AddProcess("Part023.CheckCronExpression", "OBRIVIA.CronProcesses", "CheckCronExpression");
            try
            {
                var valid = Run("Part023.CheckCronExpression", ("cronExpression", "0 0/5 * * * ?"));
                Assert.True(valid.Success);
                Assert.Equal(true, valid.Data["Result"]);

                // An invalid expression is an answer, not a failure of the process.
                var invalid = Run("Part023.CheckCronExpression", ("cronExpression", "every five minutes"));
                Assert.True(invalid.Success);
                Assert.Equal(false, invalid.Data["Result"]);
                Assert.False(Util.IsBlank(invalid.Data["Error"]));
            }
            finally
            {
                RemoveProcess("Part023.CheckCronExpression");
            }
        }

        // A Google call puts its content header (Content-Type) on the request's content and the
        // others on the request.
        [Fact]
        public async Task AGoogleCallCarriesItsContentTypeOnItsContent()
        {
            var headers = new List<OBRIVIA.Google.HeaderApi> { new() { Name = "Content-Type", Value = "application/x-www-form-urlencoded" }, new() { Name = "Authorization", Value = "Bearer t1" } };
            var request = (await ReceivedCall(url => OBRIVIA.Google.APIActions(url, headers, new List<OBRIVIA.Google.ParamApi>(), "GET"))).Request;
            Assert.Equal(("application/x-www-form-urlencoded", "Bearer t1"), (request.ContentType, request.Headers["Authorization"]));
        }

        // A Google call sends its payload as the body itself, and any other param on the query
        // string.
        [Fact]
        public async Task AGoogleCallSendsItsPayloadAsTheBodyAndOtherParamsInTheQuery()
        {
            var read = await ReceivedCall(url => OBRIVIA.Google.APIActions(url, new List<OBRIVIA.Google.HeaderApi>(), new List<OBRIVIA.Google.ParamApi> { new() { Name = "personFields", Value = "names,emailAddresses" } }, "GET"));
            Assert.Equal("names,emailAddresses", read.Request.QueryString["personFields"]);
            string contacts = "{\"contacts\":[{\"contactPerson\":{\"names\":[{\"givenName\":\"Ana\"}]}}]}";
            var create = await ReceivedCall(url => OBRIVIA.Google.APIActions(url, new List<OBRIVIA.Google.HeaderApi> { new() { Name = "Content-Type", Value = "application/json" } }, new List<OBRIVIA.Google.ParamApi> { new() { Name = "application/json", Value = contacts } }, "POST"));
            Assert.Equal(contacts, Encoding.UTF8.GetString(create.Body));
        }

        // A contact's section is well-formed XML that reads back the values as given: its
        // attributes are quoted and its values escaped.
        [Fact]
        public void AGoogleContactSectionReadsBackItsValues()
        {
            System.Xml.Linq.XNamespace gd = "http://schemas.google.com/g/2005";
            System.Xml.Linq.XElement Section(object values, string section, List<string> properties, List<string> labels) =>
                System.Xml.Linq.XElement.Parse("<entry xmlns:gd='http://schemas.google.com/g/2005'>" + OBRIVIA.Google.GetSectionContactXML(values, section, properties, labels) + "</entry>").Element(gd + section);
            var email = Section(new { rel = "http://schemas.google.com/g/2005#work", address = "ana@example.test" }, "email", new() { "rel", "address" }, new());
            Assert.Equal(("http://schemas.google.com/g/2005#work", "ana@example.test"), ((string)email.Attribute("rel"), (string)email.Attribute("address")));
            var name = Section(new { givenName = "Ana", familyName = "O'Neil & \"Sons\"" }, "name", new(), new() { "givenName", "familyName" });
            Assert.Equal(("Ana", "O'Neil & \"Sons\""), ((string)name.Element(gd + "givenName"), (string)name.Element(gd + "familyName")));
            var phone = Section(new { rel = "http://schemas.google.com/g/2005#mobile", text = "+34 600 000 000" }, "phoneNumber", new() { "rel" }, new());
            Assert.Equal(("http://schemas.google.com/g/2005#mobile", "+34 600 000 000"), ((string)phone.Attribute("rel"), phone.Value));
        }

        // A storage upload sends the file itself under its own type, an analysis its JSON as
        // given, and a call without params an empty body.
        [Fact]
        public async Task AFormRecognizerCallSendsItsBodyAsGiven()
        {
            byte[] file = Encoding.ASCII.GetBytes("%PDF-1.4 part023");
            var upload = await ReceivedCall(url => OBRIVIA.FormRecognizer.APIActions(url, new List<OBRIVIA.FormRecognizer.HeaderApi>(), new List<OBRIVIA.FormRecognizer.ParamApi> { new() { Name = "application/pdf", ValueBytes = file } }, "PUT"));
            Assert.Equal("application/pdf", upload.Request.ContentType);
            Assert.Equal(file, upload.Body);
            string source = "{\"source\": \"http://127.0.0.1/part023.pdf\"}";
            var analyze = await ReceivedCall(url => OBRIVIA.FormRecognizer.APIActions(url, new List<OBRIVIA.FormRecognizer.HeaderApi>(), new List<OBRIVIA.FormRecognizer.ParamApi> { new() { Name = "application/json", Value = source } }, "POST"));
            Assert.Equal(source, Encoding.UTF8.GetString(analyze.Body));
            var list = await ReceivedCall(url => OBRIVIA.FormRecognizer.APIActions(url, new List<OBRIVIA.FormRecognizer.HeaderApi>(), new List<OBRIVIA.FormRecognizer.ParamApi>(), "GET"));
            Assert.Equal(("application/json", 0), (list.Request.ContentType, list.Body.Length));
        }

        // The demo uploads the file under its own name, reads it with the layout model and
        // removes the upload; the storage and recognizer calls are answered here as the services
        // answer them.
        [Fact]
        public void AFormRecognizerDemoReadsTheUploadedFile()
        {
            AddProcess("Part023.FormRecognizer", "OBRIVIA.FormRecognizer", "HelpDemo");
            string key = Convert.ToBase64String(Encoding.ASCII.GetBytes("part023"));
            var settings = new Dictionary<string, string> { ["Azure_FormRecognizer_EndPoint"] = "https://recognizer.part023.test/", ["Azure_FormRecognizer_SubscriptionKey"] = "part023",
                ["Azure_StorageName"] = "part023", ["Azure_StorageKey"] = key, ["Azure_ContainerName"] = "docs" };
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4 part023");
            string files = "[{\"name\":\"Año ω\",\"extension\":\".pdf\",\"base64\":\"data:application/pdf;base64," + Convert.ToBase64String(pdf) + "\"}]";
            string result = "{\"status\":\"succeeded\",\"analyzeResult\":{\"version\":\"2.1.0\"}}";
            Answering Azure(HttpStatusCode upload, string status) => new Answering(request => request.Method.Method switch
            {
                "PUT" => new HttpResponseMessage(upload),
                "POST" => new HttpResponseMessage(HttpStatusCode.Accepted) { Headers = { { "Operation-Location", "https://recognizer.part023.test/operations/1" } } },
                "GET" => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(status) },
                _ => new HttpResponseMessage(HttpStatusCode.Accepted),
            });
            try
            {
                foreach (var setting in settings)
                {
                    OBRIVIA.Config.AppSettings[setting.Key].Value = setting.Value;
                }
                var azure = Azure(HttpStatusCode.Created, result);
                var ret = RunAnswered(azure, "Part023.FormRecognizer", ("Files", files));
                Assert.True(ret.Success, ret.LastException?.ToString());
                // The page shows the analysis the recognizer answered.
                Assert.Equal("$('#formRecognizer-response').text(" + System.Text.Json.JsonSerializer.Serialize(result) + ");", ret.JSCode);
                // The name is escaped into the blob's URL, and the upload is signed over that URL.
                HttpRequestMessage put = azure.Requests.Single(r => r.Method == HttpMethod.Put);
                Assert.Equal("https://part023.blob.core.windows.net/docs/A%C3%B1o%20%CF%89.pdf", put.RequestUri.AbsoluteUri);
                string signed = "x-ms-blob-type:BlockBlob" + Environment.NewLine + "x-ms-date:" + put.Headers.GetValues("x-ms-date").Single() + Environment.NewLine + "x-ms-version:2020-02-10";
                Assert.Equal("SharedKey part023:" + OBRIVIA.FormRecognizer.GetSharedKey(key, "PUT", pdf.Length.ToString(), "application/pdf", signed, "/part023" + put.RequestUri.AbsolutePath), put.Headers.GetValues("Authorization").Single());
                Assert.StartsWith("{\"source\": \"https://part023.blob.core.windows.net/docs/A%C3%B1o%20%CF%89.pdf?", azure.Requests.Single(r => r.Method == HttpMethod.Post).Content.ReadAsStringAsync().Result);
                Assert.Equal(put.RequestUri, azure.Requests.Single(r => r.Method == HttpMethod.Delete).RequestUri);

                // A refused upload fails the process with its error.
                var refused = RunAnswered(Azure(HttpStatusCode.Forbidden, result), "Part023.FormRecognizer", ("Files", files));
                Assert.False(refused.Success);
                Assert.StartsWith("Error creating file", refused.LastException?.Message);

                // An analysis still running after the polls fails the process and keeps the upload.
                var running = Azure(HttpStatusCode.Created, "{\"status\":\"running\"}");
                Assert.False(RunAnswered(running, "Part023.FormRecognizer", ("Files", files)).Success);
                Assert.DoesNotContain(running.Requests, r => r.Method == HttpMethod.Delete);
            }
            finally
            {
                foreach (var setting in settings)
                {
                    OBRIVIA.Config.AppSettings[setting.Key].Value = "";
                }
                RemoveProcess("Part023.FormRecognizer");
            }
        }

        // Answers the calls made through the GenericClient and keeps them.
        private sealed class Answering : HttpMessageHandler
        {
            private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;
            public readonly List<HttpRequestMessage> Requests = new();

            public Answering(Func<HttpRequestMessage, HttpResponseMessage> answer) => _answer = answer;

            protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Requests.Add(request);
                return _answer(request);
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) => Task.FromResult(Send(request, cancellationToken));
        }

        // Runs the process with its outgoing calls answered by the given handler.
        private ProcessManager.ProcessHelper RunAnswered(Answering answering, string name, params (string Key, object Value)[] values)
        {
            var factory = new Mock<IHttpClientFactory>();
            factory.Setup(f => f.CreateClient(It.IsAny<string>())).Returns(() => new HttpClient(answering, false));
            var provider = new Mock<IServiceProvider>();
            provider.Setup(p => p.GetService(It.IsAny<Type>())).Returns((Type t) => t == typeof(IHttpClientFactory) ? factory.Object : _fixture.ServiceProvider.GetService(t));
            OBRIVIA.ServiceProvider.Initialize(provider.Object);
            try
            {
                return Run(name, values);
            }
            finally
            {
                OBRIVIA.ServiceProvider.Initialize(_fixture.ServiceProvider);
            }
        }

        // Makes the call against a listener on a free local port and returns what it received.
        private async Task<(HttpListenerRequest Request, byte[] Body)> ReceivedCall(Func<string, HttpResponseMessage> call)
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            OBRIVIA.ServiceProvider.Initialize(new ServiceCollection().AddHttpClient().BuildServiceProvider());
            try
            {
                var sent = Task.Run(() => call(url));
                var received = listener.GetContextAsync();
                await Task.WhenAny(received, sent);
                Assert.True(received.IsCompleted, sent.Exception?.ToString());
                var request = (await received).Request;
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var result = (request, body.ToArray());
                (await received).Response.Close();
                await sent;
                return result;
            }
            finally
            {
                OBRIVIA.ServiceProvider.Initialize(_fixture.ServiceProvider);
            }
        }

        [Fact]
        public void ScheduledJobRunsItsProcessAndLogsTheOutcome()
        {
            AddProcess("Part023.JobProcess", "OBRIVIA.SysProcess", "UpdateContextVar");
            var context = new Mock<IJobExecutionContext>();
            try
            {
                // The job's parameters are a JSON object, one process parameter per property.
                context.Setup(c => c.JobDetail).Returns(JobScheduler.CreateJob("Part023Job", "Part023", "Part023.JobProcess", "{\"contextName\":\"Part023Job\",\"Value\":\"1\"}", "", "", "admin"));
                new ProcessJob().Execute(context.Object).Wait();
                var log = Rows("SELECT JobStart, JobEnd, HasError, Descrip FROM Jobs_Log WHERE JobName='Part023Job'");
                Assert.Single(log.Rows);
                Assert.NotEqual(DBNull.Value, log.Rows[0]["JobStart"]);
                Assert.NotEqual(DBNull.Value, log.Rows[0]["JobEnd"]);
                Assert.False(Util.ConvertToBoolean(log.Rows[0]["HasError"]));
                Assert.Equal("Process Part023.JobProcess executed successfully.", log.Rows[0]["Descrip"]);

                Sql("DELETE FROM Jobs_Log WHERE JobName='Part023Job'");
                context.Setup(c => c.JobDetail).Returns(JobScheduler.CreateJob("Part023Job", "Part023", "Part023.NoSuchProcess", "", "", "", "admin"));
                new ProcessJob().Execute(context.Object).Wait();
                log = Rows("SELECT HasError, Descrip FROM Jobs_Log WHERE JobName='Part023Job'");
                Assert.True(Util.ConvertToBoolean(log.Rows[0]["HasError"]));
                Assert.Equal("Fail executing process Part023.NoSuchProcess: Process Part023.NoSuchProcess not found", log.Rows[0]["Descrip"]);
            }
            finally
            {
                Sql("DELETE FROM Jobs_Log WHERE JobName='Part023Job'");
                RemoveProcess("Part023.JobProcess");
            }
        }

        [Fact]
        public void PendingScriptsRunInOrderUntilOneFails()
        {
            AddProcess("Part023.ExecScripts", "OBRIVIA.ScriptJob", "ExecScripts");
            Sql("DELETE FROM Scripts_Jobs WHERE ScriptId LIKE 'Part023.%'");
            Sql("INSERT INTO Scripts_Jobs (ScriptId, Script, ConnStringId, OriginId, ExecuteOrder, State) VALUES " +
                "('Part023.1', @ok, 'ConfConnectionString', 0, 1, 'P'), ('Part023.2', @bad, 'ConfConnectionString', 0, 2, 'P'), ('Part023.3', @ok, 'ConfConnectionString', 0, 3, 'P')",
                ("@ok", "UPDATE Scripts_Jobs SET OriginId = 0 WHERE 1 = 0\nGO\nUPDATE Scripts_Jobs SET OriginId = 0 WHERE 1 = 0"), ("@bad", "UPDATE Part023_NoSuchTable SET a = 1"));
            try
            {
                var ret = Run("Part023.ExecScripts");
                Assert.False(ret.Success);
                Assert.Contains("Part023.2", ret.LastException.Message);
                var scripts = Rows("SELECT ScriptId, State, EndDate, ErrorMessage FROM Scripts_Jobs WHERE ScriptId LIKE 'Part023.%' ORDER BY ScriptId");
                Assert.Equal("S", scripts.Rows[0]["State"]);
                Assert.NotEqual(DBNull.Value, scripts.Rows[0]["EndDate"]);
                Assert.Equal("E", scripts.Rows[1]["State"]);
                Assert.Contains("part023_nosuchtable", scripts.Rows[1]["ErrorMessage"].ToString(), StringComparison.OrdinalIgnoreCase);
                Assert.Equal("P", scripts.Rows[2]["State"]);

                // A script in error runs again on the next run.
                Sql("UPDATE Scripts_Jobs SET Script = 'UPDATE Scripts_Jobs SET OriginId = 0 WHERE 1 = 0' WHERE ScriptId = 'Part023.2'");
                Assert.True(Run("Part023.ExecScripts").Success);
                Assert.Equal(3, Rows("SELECT ScriptId FROM Scripts_Jobs WHERE ScriptId LIKE 'Part023.%' AND State = 'S'").Rows.Count);
            }
            finally
            {
                Sql("DELETE FROM Scripts_Jobs WHERE ScriptId LIKE 'Part023.%'");
                RemoveProcess("Part023.ExecScripts");
            }
        }

        // A structure is installed after the uninstalled structure it depends on: the scripts run
        // in that order and both are flagged installed.
        [Fact]
        public void AStructureIsInstalledAfterItsDependency()
        {
            AddProcess("Part023.CreateObject", "OBRIVIA.StructuresObjects", "CreateObject");
            // App depends on Base and on Mid, and Mid on Base too: Base runs first, then Mid.
            Sql("INSERT INTO Structures (StructureId) VALUES ('Part023.Base'), ('Part023.Mid'), ('Part023.App')");
            Sql("INSERT INTO Structures_Relations (StructureId, StructureRelationId) VALUES ('Part023.App', 'Part023.Base'), ('Part023.App', 'Part023.Mid'), ('Part023.Mid', 'Part023.Base')");
            Sql("INSERT INTO Structures_Scripts (StructureScriptId, StructureId, Script, ConnStringId, ExecuteOrder) VALUES " +
                "('Part023.App', 'Part023.App', 'UPDATE _Test SET Descrip = CONCAT(Descrip, ''+app'') WHERE testId = 2301', 'ConfConnectionString', 1), ('Part023.Base', 'Part023.Base', 'INSERT INTO _Test (testId, Descrip) VALUES (2301, ''base'')', 'ConfConnectionString', 1), " +
                "('Part023.Mid', 'Part023.Mid', 'UPDATE _Test SET Descrip = CONCAT(Descrip, ''+mid'') WHERE testId = 2301', 'ConfConnectionString', 1)");
            try
            {
                var ret = Run("Part023.CreateObject", ("StructureId", "Part023.App"));
                Assert.True(ret.Success, ret.LastException?.ToString());
                Assert.Equal("base+mid+app", Rows("SELECT Descrip FROM _Test WHERE testId = 2301").Rows[0][0]);
                Assert.Equal(3, Rows("SELECT StructureId FROM Structures WHERE StructureId LIKE 'Part023.%' AND IsInstalled = 1 AND InstalledDate IS NOT NULL").Rows.Count);
            }
            finally
            {
                Sql("DELETE FROM _Test WHERE testId = 2301");
                Sql("DELETE FROM Structures_Scripts WHERE StructureId LIKE 'Part023.%'");
                Sql("DELETE FROM Structures_Relations WHERE StructureId LIKE 'Part023.%'");
                Sql("DELETE FROM Structures WHERE StructureId LIKE 'Part023.%'");
                RemoveProcess("Part023.CreateObject");
            }
        }

        [Fact]
        public void ExcelSheetIsImportedAsJsonAndTheFileRemoved()
        {
            AddProcess("Part023.ExcelToJSON", "OBRIVIA.SysImports", "ExcelToJSON");
            string folder = Path.Combine(Path.GetTempPath(), "Part023_" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "import.xlsx");
            Directory.CreateDirectory(folder);
            WriteSheet(file, "Año 1", new[] { new[] { "Name", "Año" }, new[] { "first", "1" }, new[] { "second", "" } });
            try
            {
                var ret = Run("Part023.ExcelToJSON", ("Path", file), ("SuccessDeleteFile", true), ("ErrorDeleteFile", false));
                Assert.True(ret.Success);
                Assert.Equal("{\"Ano1\": [{\"Name\":\"first\",\"Ano\":\"1\"},{\"Name\":\"second\",\"Ano\":null}]}", ret.Data["Result"]);
                Assert.False(Directory.Exists(folder));

                var missing = Run("Part023.ExcelToJSON", ("Path", file), ("SuccessDeleteFile", true), ("ErrorDeleteFile", true));
                Assert.False(missing.Success);
                Assert.StartsWith("Error import file", missing.LastException.Message);

                // A header cell absent from the sheet leaves its column blank: each header and
                // value stays in the column of its reference.
                Directory.CreateDirectory(folder);
                WriteSheet(file, "Gap", new[] { new[] { "Name", null, "Code" }, new[] { "first", "x", "1" } });
                var gap = Run("Part023.ExcelToJSON", ("Path", file), ("SuccessDeleteFile", true), ("ErrorDeleteFile", true));
                Assert.True(gap.Success);
                Assert.Equal("{\"Gap\": [{\"Name\":\"first\",\"Column1\":\"x\",\"Code\":\"1\"}]}", gap.Data["Result"]);
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                RemoveProcess("Part023.ExcelToJSON");
            }
        }

        // A date cell keeps its time of day: 45000.5 is noon on 15 March 2023.
        [Fact]
        public void ADateCellWithATimeIsImportedAsThatDateAndTime()
        {
            AddProcess("Part023.ExcelDates", "OBRIVIA.SysImports", "ExcelToJSON");
            string folder = Path.Combine(Path.GetTempPath(), "Part023_" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "import.xlsx");
            Directory.CreateDirectory(folder);
            WriteSheet(file, "Dates", new[] { new[] { "When" }, new[] { "45000.5" } });
            using (var doc = SpreadsheetDocument.Open(file, true))
            {
                // The value becomes a number in the built-in date and time format 22.
                doc.WorkbookPart.AddNewPart<WorkbookStylesPart>().Stylesheet = new Stylesheet(new CellFormats(new CellFormat(), new CellFormat { NumberFormatId = 22 }));
                Cell cell = doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>().Last();
                cell.DataType = null;
                cell.StyleIndex = 1;
            }
            try
            {
                var ret = Run("Part023.ExcelDates", ("Path", file), ("SuccessDeleteFile", true), ("ErrorDeleteFile", true));
                Assert.True(ret.Success);
                Assert.Equal("{\"Dates\": [{\"When\":\"" + new DateTime(2023, 3, 15, 12, 0, 0) + "\"}]}", ret.Data["Result"]);
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                RemoveProcess("Part023.ExcelDates");
            }
        }

        private static void WriteSheet(string file, string sheetName, string[][] rows)
        {
            using var doc = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook);
            var workbook = doc.AddWorkbookPart();
            workbook.Workbook = new Workbook();
            var worksheet = workbook.AddNewPart<WorksheetPart>();
            var data = new SheetData();
            for (int r = 0; r < rows.Length; r++)
            {
                var row = new Row { RowIndex = (uint)(r + 1) };
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] == null)
                    {
                        continue;
                    }
                    row.Append(new Cell { CellReference = (char)('A' + c) + (r + 1).ToString(), DataType = CellValues.String, CellValue = new CellValue(rows[r][c]) });
                }
                data.Append(row);
            }
            worksheet.Worksheet = new Worksheet(data);
            workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(worksheet), SheetId = 1, Name = sheetName }));
        }

        [Fact]
        public void CardPaymentFormIsUnsigned()
        {
            AddProcess("Part023.RedsysPayment", "OBRIVIA.PaymentsProcess", "RedsysPayment");
            try
            {
                var ret = Run("Part023.RedsysPayment", ("id", "1001"), ("amount", "1250"), ("url", "http://127.0.0.1/Webhooks/RedSys"), ("urlOK", "http://127.0.0.1/ok"), ("urlKO", "http://127.0.0.1/ko"));
                Assert.True(ret.Success);
                Assert.Contains("$('body').find('#redsysformpost').submit();", ret.JSCode);
                // The order and amount go to the gateway in the merchant parameters; with no
                // signature no gateway takes the payment, so it stays unpaid.
                string merchant = ret.JSCode.Split("id=\"Ds_MerchantParameters\" size=\"100\" value=\"")[1].Split('"')[0];
                string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(merchant));
                Assert.Contains("\"DS_MERCHANT_ORDER\":\"1001\"", decoded);
                Assert.Contains("\"DS_MERCHANT_AMOUNT\":\"1250\"", decoded);
                Assert.Contains("id=\"Ds_Signature\" size=\"50\" value=\"\"", ret.JSCode);
            }
            finally
            {
                RemoveProcess("Part023.RedsysPayment");
            }
        }

        [Fact]
        public void QueuedMailWithAMissingAttachmentIsMarkedFailed()
        {
            AddProcess("Part023.SendMails", "OBRIVIA.CronProcesses", "SendMails");
            string attachment = Path.Combine(Path.GetTempPath(), "Part023_" + Guid.NewGuid().ToString("N") + ".pdf");
            Sql("DELETE FROM Outbox_Mails_Attachments WHERE MailId='Part023'");
            Sql("DELETE FROM Outbox_Mails WHERE Id='Part023'");
            Sql("INSERT INTO Outbox_Mails (Id, `To`, Subject, Body, FromEmail, Status) VALUES ('Part023', 'to@example.invalid', 'Part023', 'Body', 'from@example.invalid', 0)");
            Sql("INSERT INTO Outbox_Mails_Attachments (Id, MailId, Path, FileName) VALUES ('Part023', 'Part023', @p, 'missing.pdf')", ("@p", attachment));
            try
            {
                // One mail failing does not fail the run; the mail keeps its error.
                Assert.True(Run("Part023.SendMails").Success);
                var mail = Rows("SELECT Status, ErrorMsg FROM Outbox_Mails WHERE Id='Part023'");
                Assert.Equal(2, Convert.ToInt32(mail.Rows[0]["Status"]));
                Assert.Contains(attachment, mail.Rows[0]["ErrorMsg"].ToString());
            }
            finally
            {
                Sql("DELETE FROM Outbox_Mails_Attachments WHERE MailId='Part023'");
                Sql("DELETE FROM Outbox_Mails WHERE Id='Part023'");
                RemoveProcess("Part023.SendMails");
            }
        }

        [Fact]
        public void OfflineDeviceSendsTablePagesIntoOneSync()
        {
            AddProcess("Part023.sysOfflineSendTable", "OBRIVIA.Offline", "sysOfflineSendTable");
            try
            {
                foreach (int page in new[] { 0, 1 })
                {
                    var ret = Run("Part023.sysOfflineSendTable", ("AppName", "Part023App"), ("JsonValue", "[{\"Id\":" + page + "}]"), ("SyncId", "Part023"),
                        ("TableName", "Customers"), ("UserName", "admin"), ("PageNumber", page), ("DeviceToken", "device"));
                    Assert.True(ret.Success, ret.LastException?.Message);
                }
                var sync = Rows("SELECT AppName, UserName, SyncType, DeviceToken FROM Offline_Syncs WHERE SyncId='Part023'");
                Assert.Single(sync.Rows);
                Assert.Equal("Send", sync.Rows[0]["SyncType"]);
                Assert.Equal("Part023App", sync.Rows[0]["AppName"]);
                var pages = Rows("SELECT PageNumber, JsonValue FROM Offline_Syncs_Tables WHERE SyncId='Part023' AND TableName='Customers' ORDER BY PageNumber");
                Assert.Equal(2, pages.Rows.Count);
                Assert.Equal("[{\"Id\":1}]", pages.Rows[1]["JsonValue"]);
            }
            finally
            {
                Sql("DELETE FROM Offline_Syncs_Tables WHERE SyncId='Part023'");
                Sql("DELETE FROM Offline_Syncs WHERE SyncId='Part023'");
                RemoveProcess("Part023.sysOfflineSendTable");
            }
        }

        [Fact]
        public void UserModeTogglesBetweenDarkAndDefault()
        {
            AddProcess("Part023.ChangeCurrentUserMode", "OBRIVIA.SysProcess", "ChangeCurrentUserMode");
            string userId = _fixture._conftoken.UserSecurity.UserId;
            object mode = Rows("SELECT Mode FROM AspnetUsers WHERE Id=@id", ("@id", userId)).Rows[0]["Mode"];
            try
            {
                Sql("UPDATE AspnetUsers SET Mode = NULL WHERE Id=@id", ("@id", userId));
                var ret = Run("Part023.ChangeCurrentUserMode");
                Assert.True(ret.Success);
                Assert.Equal("document.location.reload();", ret.JSCode);
                Assert.Equal("dark", Rows("SELECT Mode FROM AspnetUsers WHERE Id=@id", ("@id", userId)).Rows[0]["Mode"]);

                Assert.True(Run("Part023.ChangeCurrentUserMode").Success);
                Assert.Equal("", Rows("SELECT Mode FROM AspnetUsers WHERE Id=@id", ("@id", userId)).Rows[0]["Mode"]);
            }
            finally
            {
                Sql("UPDATE AspnetUsers SET Mode = @m WHERE Id=@id", ("@m", mode), ("@id", userId));
                RemoveProcess("Part023.ChangeCurrentUserMode");
            }
        }

        // Without a mail account of the user, each contact of the object's vcard view goes as a
        // card to the installation's mail server (MailSettings), from its sender.
        [Fact]
        public void VCardsGoThroughTheInstallationsMailServer()
        {
            AddProcess("Part023.Envia_Vcard", "OBRIVIA.VCard", "Envia_Vcard");
            Sql("INSERT INTO Objects_Views (ObjectName, ViewName, SqlSentence, NoFilter) VALUES ('systmpTest', 'vcard', @sql, 1)",
                ("@sql", "SELECT n AS FirstName, 'Part023' AS LastName, '' AS CompanyName, '' AS JobTitle, '' AS StreetAdress, '' AS Zip, '' AS City, '' AS CountryName, '' AS Phone, '' AS Mobile, '' AS Fax, '' AS Email, '' AS HomePage, '' AS guid FROM (SELECT 'Ada' AS n UNION ALL SELECT 'Alan') c"));
            _fixture._conftoken.ObjectsConfiguration.Reload("systmpTest", ObjectSettings.eReloadType.Views);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var mail = new OBRIVIA.Mails.SmtpMailClient(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                { ["MailSettings:Host"] = "127.0.0.1", ["MailSettings:Port"] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), ["MailSettings:From"] = "part023@localhost" }).Build());
            var provider = new Mock<IServiceProvider>();
            provider.Setup(p => p.GetService(It.IsAny<Type>())).Returns((Type t) => t == typeof(IMailClient) ? mail : _fixture.ServiceProvider.GetService(t));
            OBRIVIA.ServiceProvider.Initialize(provider.Object);
            OBRIVIA.Security.EmailAccount account = GlobalVars.ConfToken.UserSecurity.EmailAccountSettings;
            GlobalVars.ConfToken.UserSecurity.EmailAccountSettings = null;
            try
            {
                Task<string> received = Task.Run(async () => await Part004_OBRIVIAIdentity.ReceiveOneMail(listener) + await Part004_OBRIVIAIdentity.ReceiveOneMail(listener));
                var ret = new ProcessManager("Part023.Envia_Vcard", _fixture._conftoken).runProcessChain(new EntityObject("systmpTest", _fixture._conftoken), new[] { new KeyValuePairs("email", "to@example.test") });
                Assert.True(ret.Success, ret.LastException?.Message);
                Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(2, received.Result.Split("From: part023@localhost").Length - 1);
                Assert.Contains("Subject: Contact:Ada Part023", received.Result);
                Assert.Contains("Subject: Contact:Alan Part023", received.Result);
                Assert.Contains("name=card.vcf", received.Result);
            }
            finally
            {
                GlobalVars.ConfToken.UserSecurity.EmailAccountSettings = account;
                OBRIVIA.ServiceProvider.Initialize(_fixture.ServiceProvider);
                listener.Stop();
                Sql("DELETE FROM Objects_Views WHERE ObjectName='systmpTest' AND ViewName='vcard'");
                _fixture._conftoken.ObjectsConfiguration.Reload("systmpTest", ObjectSettings.eReloadType.Views);
                RemoveProcess("Part023.Envia_Vcard");
            }
        }

        // The token webhook's process saves the token the query carries, expiring expires_in
        // seconds on; a request without access_token is refused.
        [Fact]
        public void TokenWebhookSavesTheTokenOfTheRequest()
        {
            AddProcess("Part023.SaveObriviaAuth", "OBRIVIA.SysProcess", "SaveObriviaAuth");
            try
            {
                var request = new DefaultHttpContext().Request;
                request.QueryString = new QueryString("?sender_Id=1&access_token=Part023a&refresh_token=Part023r&expires_in=3600");
                var ret = Run("Part023.SaveObriviaAuth", ("WebhookId", "Part023"), ("Request", request));
                Assert.True(ret.Success, ret.LastException?.Message);
                DataRow row = Rows("SELECT AccessToken, RefreshToken, ExpiryDate FROM AspNetUsers_Tokens WHERE Id='1' AND TokenType='external_obrivia' AND AppName='Part023'").Rows.Cast<DataRow>().Single();
                Assert.Equal("Part023a", row["AccessToken"]);
                Assert.Equal("Part023r", row["RefreshToken"]);
                Assert.InRange((DateTime)row["ExpiryDate"], DateTime.Now.AddSeconds(3590), DateTime.Now.AddSeconds(3600));

                request.QueryString = new QueryString("?sender_Id=1&expires_in=3600");
                var refused = Run("Part023.SaveObriviaAuth", ("WebhookId", "Part023"), ("Request", request));
                Assert.False(refused.Success);
                Assert.Equal("Can't find access_token in current request", refused.LastException.Message);
            }
            finally
            {
                Sql("DELETE FROM AspNetUsers_Tokens WHERE AppName='Part023'");
                RemoveProcess("Part023.SaveObriviaAuth");
            }
        }
    }
}
