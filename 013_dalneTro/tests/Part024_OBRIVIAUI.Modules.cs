using System.Data.Common;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using OBRIVIA.Backend.Controllers.ui;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Caching;
using OBRIVIA.Data;
using OBRIVIA.Models;
using OBRIVIA.UI;
using OBRIVIA.Utilities.General;
using Xunit;
using DownloadControllerModel = OBRIVIA.Models.ui.DownloadControllerModel;
using ImageControllerModel = norbeDor.Models.ui.ImageControllerModel;
using static dalneTro.Tests.Part024_OBRIVIAUI;

namespace dalneTro.Tests
{
    /// <summary>
    /// The UI modules of 024 (widgets, calendars, files, images, downloads) through their
    /// controllers. Each test makes the configuration rows it needs and removes them after.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part024_OBRIVIAUI_Modules
    {
        // Rows the configuration ships: the planner system objects.
        const string PlannerObjects = "SELECT ObjectName AS Label, LENGTH(ObjectName) AS Value FROM Objects WHERE ObjectName LIKE 'sysPlannerMode%' ORDER BY ObjectName";

        public Part024_OBRIVIAUI_Modules(TestConfToken fixture)
        {
        }

        static void Insert(string table, (string Column, object Value)[] columns)
        {
            Sql($"INSERT INTO {table} ({string.Join(",", columns.Select(c => c.Column))}) VALUES ({string.Join(",", columns.Select((c, i) => "@p" + i))})", columns.Select(c => c.Value).ToArray());
        }

        // Runs the test with a module row of its own, on the configuration connection.
        static void WithModule(string moduleName, (string Column, object Value)[] columns, Action test)
        {
            Sql("DELETE FROM Modules WHERE ModuleName=@p0", moduleName);
            Insert("Modules", new[] { ("ModuleName", (object)moduleName), ("ConnStringID", "ConfConnectionString") }.Concat(columns).ToArray());
            try
            {
                test();
            }
            finally
            {
                Sql("DELETE FROM Modules WHERE ModuleName=@p0", moduleName);
            }
        }

        // Runs the test with a process whose one parameter takes files: the extensions given,
        // saved under rootPath the way rootPathType says.
        static void WithFileParameter(string rootPath, string rootPathType, string extensions, Action test)
        {
            Insert("Extensions", new[] { ("ExtensionId", (object)"Part024.Files"), ("Extensions", extensions) });
            Insert("Processes", new[] { ("ProcessName", (object)"Part024.Files"), ("ProcessDescrip", "Files") });
            Insert("Processes_Params", new[] { ("ProcessName", (object)"Part024.Files"), ("ParamName", "File"), ("TypeId", "file"), ("RootPath", rootPath), ("RootPathType", rootPathType), ("ExtensionId", "Part024.Files") });
            try
            {
                test();
            }
            finally
            {
                Sql("DELETE FROM Processes_Params WHERE ProcessName=@p0", "Part024.Files");
                Sql("DELETE FROM Processes WHERE ProcessName=@p0", "Part024.Files");
                Sql("DELETE FROM Extensions WHERE ExtensionId=@p0", "Part024.Files");
            }
        }

        static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "part024-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string Base64(string text) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));

        // Serves a link that Download.GetLink made, through the DownloadController.
        static IActionResult Serve(string link)
        {
            string id = System.Web.HttpUtility.ParseQueryString(new Uri("http://localhost" + link).Query)["id"];
            return new DownloadController().Download(new DownloadControllerModel.DownloadParams { id = id });
        }

        #region Dashboard widgets

        [Fact]
        public void SparkLineGivesEachRowsNumbers()
        {
            WithModule("Part024.Spark", new[] { ("SQLSentence", (object)"SELECT COUNT(*) AS Total, SUM(Iscollection) AS Collections FROM Objects WHERE ObjectName LIKE 'sysPlannerMode%'"), ("JsonOptions", "{\"type\":\"bar\"}") }, () =>
            {
                var spark = Result<SparkLine.SparkLineHelper>(new SparkLineController().GetHTML(new SparkLineControllerModel.GetHTML { ModuleName = "Part024.Spark" }));
                Assert.Equal(new[] { "4", "2" }, ((System.Collections.ArrayList)Assert.Single(spark.Values)).Cast<string>());
                Assert.Equal("{\"type\":\"bar\"}", spark.Options);
            });
        }

        [Fact]
        public void SparkLineWithoutSqlIsAnError()
        {
            WithModule("Part024.Spark", Array.Empty<(string, object)>(), () =>
            {
                Assert.Contains("No SQL Sentence in Sparkline", Error(new SparkLineController().GetHTML(new SparkLineControllerModel.GetHTML { ModuleName = "Part024.Spark" })));
            });
        }

        [Fact]
        public void FunnelReadsLabelsAndValues()
        {
            WithModule("Part024.Funnel", new[] { ("SQLSentence", (object)PlannerObjects) }, () =>
            {
                var funnel = Result<Funnel.FunnelHelper>(new FunnelController().GetHTML(new FunnelControllerModel.GetHTML { ModuleName = "Part024.Funnel" })).Data.Cast<Funnel.FunnelData>();
                Assert.Equal(new[] { "sysPlannerMode", "sysPlannerModeCard", "sysPlannerModeCards", "sysPlannerModes" }, funnel.Select(d => d.label));
                Assert.Equal(new[] { 14m, 18m, 19m, 15m }, funnel.Select(d => d.value));
            });
        }

        [Fact]
        public void HtmlModuleFillsTheUserAndTheDefaults()
        {
            WithModule("Part024.Html", new[] { ("HTMLText", (object)"<p>{{currentUserLogin}} {{Colour}}</p><flx-code>"), ("Header", "<h1>{{Colour}}</h1>"), ("Footer", ""), ("CssText", ""), ("ScriptText", "") }, () =>
            {
                var html = Result<Html.HtmlHelper>(new HtmlController().GetHTML(new HtmlControllerModel.GetHTML
                {
                    ModuleName = "Part024.Html",
                    Defaults = new[] { new KeyValuePairs { Key = "Colour", Value = "red" } }
                }));
                Assert.Equal("<p>admin red</p><flx-code template=\"true\">", html.HtmlText);
                Assert.Equal("<h1>red</h1>", html.HtmlHeader);
            });
        }

        [Fact]
        public void SqlFeedGivesTheRowsAsXml()
        {
            // A parameter value may hold a space.
            WithModule("Part024.Feed", new[] { ("SQLSentence", (object)PlannerObjects), ("Params", "Title=two words") }, () =>
            {
                var feed = Result<SQLFeed.SQLFeedHelper>(new SQLFeedController().GetHTML(new SQLFeedControllerModel.GetHTML { ModuleName = "Part024.Feed" }));
                Assert.Contains("<Label>sysPlannerModeCard</Label>", feed.Html);
                Assert.Equal(4, System.Xml.Linq.XDocument.Parse(feed.Html).Root.Elements().Count());
            });
        }

        [Fact]
        public void RssReadsTheFeedAndTheProductVersions()
        {
            string folder = TempFolder();
            System.IO.File.WriteAllText(folder + "feed.xml", "<rss><channel><title>News</title></channel></rss>");
            WithModule("Part024.Rss", new[] { ("Path", (object)new Uri(folder + "feed.xml").AbsoluteUri) }, () =>
            {
                var rss = Result<Rss.RssHelper>(new RssController().GetHTML(new RssControllerModel.GetHTML { ModuleName = "Part024.Rss" }));
                Assert.Equal("<rss><channel><title>News</title></channel></rss>", rss.Html);
            });

            // The version registry: Obrivia has two versions; the package of the setting AutoUpdatePackageId is not there.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string registry = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(registry);
            listener.Start();
            var serving = Task.Run(async () =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var context = await listener.GetContextAsync();
                    if (context.Request.Url.AbsolutePath == "/Obrivia/index.json")
                    {
                        var body = System.Text.Encoding.UTF8.GetBytes("{\"items\":[{\"items\":[{\"catalogEntry\":{\"id\":\"Obrivia\",\"version\":\"1.9.0\",\"iconUrl\":\"icon.png\"}},{\"catalogEntry\":{\"id\":\"Obrivia\",\"version\":\"1.10.0\",\"iconUrl\":\"icon.png\"}},{\"catalogEntry\":{\"id\":\"Obrivia\",\"version\":\"2.0.0-beta.1\",\"iconUrl\":\"icon.png\"}}]}]}");
                        context.Response.OutputStream.Write(body);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
            WithModule("Part024.Rss", new[] { ("Path", (object)registry) }, () =>
            {
                var versions = Result<Rss.RssVersionInfoHelper>(new RssController().GetVersionInfo(new RssControllerModel.GetVersionInfo { ModuleName = "Part024.Rss" }));
                Assert.Equal(new[] { "Obrivia", "" }, versions.Products.Select(p => p.Id));
                Assert.Equal("icon.png", versions.Products[0].IconUrl);
                // The newest versions first, a prerelease by its version number.
                Assert.Equal(new[] { "2.0.0-beta.1", "1.10.0", "1.9.0" }, Newtonsoft.Json.Linq.JArray.Parse(versions.Products[0].Versions.ToString()).Select(v => v["version"].ToString()));
                Assert.Null(versions.Products[1].Versions);
            });
            serving.Wait(5000);
            Directory.Delete(folder, true);
        }

        #endregion

        #region Files, images and downloads

        [Fact]
        public void UploadSavesTheFileAndGivesTheModulesConfig()
        {
            string folder = TempFolder();
            WithFileParameter("unused", "FullPath", ".txt|.csv", () =>
            {
                var request = new UploadControllerModel.Upload { Mode = "process", ObjectName = "Part024.Files", PropertyName = "File", Path = folder + "{{Folder}}", Name = "notes.txt", Base64 = Base64("uploaded"), FormValues = new[] { new KeyValuePairs { Key = "Folder", Value = "in" } } };
                var upload = Result<OBRIVIA.UI.Upload.UploadResult>(new UploadController().Upload(request));
                Assert.Equal(folder + "in/notes.txt", upload.path);
                Assert.Equal("uploaded", System.IO.File.ReadAllText(upload.path));
                // The same name again is numbered.
                Assert.Equal(folder + "in/notes_1.txt", Result<OBRIVIA.UI.Upload.UploadResult>(new UploadController().Upload(request)).path);

                request.Name = "notes.exe";
                Assert.Contains("File extension not accepted.", Error(new UploadController().Upload(request)));
                request.Name = "../notes.txt";
                Assert.Contains("Invalid file name", Error(new UploadController().Upload(request)));
                request.Name = "notes.txt";
                request.Path = "";
                Assert.True(Result<OBRIVIA.UI.Upload.UploadResult>(new UploadController().Upload(request)).uploadError);
            });
            WithModule("Part024.Upload", new[] { ("Path", (object)"~/custom/uploads"), ("CssText", ".a{}"), ("ScriptText", "init();") }, () =>
            {
                var config = Result<OBRIVIA.UI.Upload.UploadConfig>(new UploadController().GetConfig(new UploadControllerModel.GetConfig { ModuleName = "Part024.Upload" }));
                Assert.Equal(("~/custom/uploads", ".a{}", "init();"), (config.path, config.cssText, config.scriptText));
            });
            Directory.Delete(folder, true);
        }

        // Outside a field the administrator's extension list (sysWhiteListAdmin) decides, and the
        // file goes under the front end's folder.
        [Fact]
        public void AnUploadOutsideAFieldTakesTheListedExtensions()
        {
            string folder = TempFolder();
            OBRIVIA.Caching.MyCache.AddItem("AppFrontPath", folder);
            try
            {
                var request = new UploadControllerModel.Upload { Name = "notes.txt", Path = "in", Base64 = Base64("outside") };
                Assert.Equal("~/in/notes.txt", Result<OBRIVIA.UI.Upload.UploadResult>(new UploadController().Upload(request)).path);
                Assert.Equal("outside", System.IO.File.ReadAllText(folder + "in/notes.txt"));
                request.Name = "notes.exe";
                Assert.Contains("File extension not accepted.", Error(new UploadController().Upload(request)));
            }
            finally
            {
                OBRIVIA.Caching.MyCache.RemoveItem("AppFrontPath");
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ImageIsSavedAndServedByItsLink()
        {
            string folder = TempFolder();
            WithFileParameter(folder, "AbsolutePath", ".png", () =>
            {
                var image = Result<ImageControllerModel.ImageRetHelper>(new ImageController().SaveFile(new ImageControllerModel.SaveFile { Mode = "process", ObjectName = "Part024.Files", PropertyName = "File", Name = "photo.png", FileName = "my photo!", Base64 = Base64("png bytes") }));
                Assert.Equal("my photo.png", image.Value);
                Assert.StartsWith("/api/ui/Download?id=", image.Text);
                var served = Assert.IsType<PhysicalFileResult>(Serve(image.Text));
                Assert.Equal(folder + "my photo.png", served.FileName);
                Assert.Equal("image/png", served.ContentType);
                Assert.Equal("png bytes", System.IO.File.ReadAllText(served.FileName));
            });
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DownloadLinksAreCheckedBeforeServing()
        {
            string folder = TempFolder();
            System.IO.File.WriteAllText(folder + "report.txt", "report");
            var expired = new OBRIVIA.Utilities.Download { Path = folder + "report.txt", ExpiredDate = DateTime.Now.AddMinutes(-1) };
            Assert.Equal(Microsoft.AspNetCore.Http.StatusCodes.Status410Gone, Assert.IsType<StatusCodeResult>(Serve(expired.GetLink())).StatusCode);
            Assert.IsType<NotFoundResult>(Serve(new OBRIVIA.Utilities.Download { Path = folder + "other.txt" }.GetLink()));
            Assert.IsType<BadRequestResult>(new DownloadController().Download(new DownloadControllerModel.DownloadParams { id = "not a link" }));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FileBrowserKeepsTheModulesFolder()
        {
            // The module's folder is under the front end's folder, which the program caches as AppFrontPath.
            string front = TempFolder();
            MyCache.AddItem("AppFrontPath", front.TrimEnd('/'), -1);
            try
            {
                WithModule("Part024.Browser", new[] { ("Path", (object)"~/custom/browser") }, () =>
                {
                    var browser = new FileBrowserController();
                    Assert.Empty(Result<List<FileBrowser.DirEntriesResult>>(browser.GetData(new FileBrowserControllerModel.GetData { ModuleName = "Part024.Browser", ActionType = "list", Path = "" })));

                    var listed = Result<List<FileBrowser.DirEntriesResult>>(browser.GetData(new FileBrowserControllerModel.GetData { ModuleName = "Part024.Browser", ActionType = "add", NewFolderName = "docs", Path = "" }));
                    Assert.Equal(("docs", 0, ""), (Assert.Single(listed).Name, listed[0].Type, listed[0].Url));

                    Result<FileBrowser.DocumentResult>(browser.SetDocument(new FileBrowserControllerModel.SetDocument { ModuleName = "Part024.Browser", DocumentType = "diskfile", DocumentName = "a.txt", CurrentPath = "/docs/", Base64 = Base64("first ") }));
                    Assert.True(Result<bool>(browser.AppendToDocument(new FileBrowserControllerModel.AppendToDocument { ModuleName = "Part024.Browser", DocumentName = "a.txt", CurrentPath = "/docs/", Base64 = Base64("second"), LastAppend = true })));
                    var file = Assert.Single(Result<List<FileBrowser.DirEntriesResult>>(browser.GetData(new FileBrowserControllerModel.GetData { ModuleName = "Part024.Browser", ActionType = "list", Path = "/docs" })));
                    Assert.Equal(("a.txt", 1), (file.Name, file.Type));
                    Assert.Equal("first second", System.IO.File.ReadAllText(Assert.IsType<PhysicalFileResult>(Serve(file.Url)).FileName));

                    // Download zips the entries chosen; the zip is served once, then removed.
                    var zip = Result<List<FileBrowser.DirEntriesResult>>(browser.GetData(new FileBrowserControllerModel.GetData { ModuleName = "Part024.Browser", ActionType = "download", SelectedEntries = new List<string> { "/docs" }, Path = "/" })).Single(e => e.Name == "flx-download.zip");
                    var served = Assert.IsType<FileStreamResult>(Serve(zip.Url));
                    using (var archive = new ZipArchive(served.FileStream))
                    {
                        Assert.Equal("first second", new StreamReader(archive.GetEntry("docs/a.txt").Open()).ReadToEnd());
                    }
                    Assert.False(System.IO.File.Exists(front + "custom/browser/flx-download.zip"));

                    Assert.Contains("Unknown Error", Error(browser.GetData(new FileBrowserControllerModel.GetData { ModuleName = "Part024.Browser", ActionType = "list", Path = "/../.." })));
                    Assert.Empty(Result<List<FileBrowser.DirEntriesResult>>(browser.GetData(new FileBrowserControllerModel.GetData { ModuleName = "Part024.Browser", ActionType = "remove", SelectedEntries = new List<string> { "/docs" }, Path = "" })));
                });
            }
            finally
            {
                MyCache.RemoveItem("AppFrontPath");
                Directory.Delete(front, true);
            }
        }

        #endregion

        #region Timeline

        // The timeline of an object with no rows gives its setting (Timeline_Settings) and no items.
        [Fact]
        public void ATimelineGivesItsSetting()
        {
            Insert("Timeline_Settings", new[] { ("TimelineSettingName", (object)"Part024.Timeline"), ("ObjectName", "sysMenu"), ("ItemViewName", "Part024.Items"), ("OnMovingFunction", "moving"), ("CustomOptions", "{\"by\":\"{{currentUserLogin}}\"}"), ("DefaultTime", 7) });
            try
            {
                WithModule("Part024.Timeline", new[] { ("ObjectName", (object)"sysMenu"), ("TimelineSettingName", "Part024.Timeline") }, () =>
                {
                    var timeline = Result<Timeline.TimelineHelper>(new TimelineController().GetTimeline(new TimelineControllerModel.GetTimeline { ModuleName = "Part024.Timeline", ObjectName = "sysMenu" }));
                    var setting = timeline.TimelineSetting;
                    Assert.Equal(("Part024.Items", "moving", "{\"by\":\"admin\"}", 7, 5000), (setting.ItemViewName, setting.OnMovingFunction, setting.CustomOptions, setting.DefaultTime, setting.MaxItems));
                    Assert.Empty(timeline.Items);
                });
            }
            finally
            {
                Sql("DELETE FROM Timeline_Settings WHERE TimelineSettingName=@p0", "Part024.Timeline");
            }
        }

        #endregion

        #region Reports

        // A report row that leaves FilterReportReplacingSentence unset loads into its parameters form.
        [Fact]
        public void AReportsParametersFormLoads()
        {
            Insert("Reports", new[] { ("ReportName", (object)"Part024.Report"), ("ReportDescrip", "Menus report") });
            try
            {
                WithModule("Part024.Report", Array.Empty<(string, object)>(), () =>
                {
                    var form = Result<Edit.ReportParamsHelper>(new EditController().GetReportParamsTemplate(new EditControllerModel.GetReportParamsTemplate { ModuleName = "Part024.Report", ReportName = "Part024.Report" }));
                    Assert.Equal(("Part024.Report", "Menus report"), (form.ReportName, form.Title));
                });
            }
            finally
            {
                Sql("DELETE FROM Reports WHERE ReportName=@p0", "Part024.Report");
            }
        }

        [Fact]
        public void TheReportDesignerOffersTheConnections()
        {
            var connections = Result<Dictionary<string, ReportControllerModel.DevExpressConnection>>(new ReportController().GetAvailableConnections());
            Assert.Equal("Configuration database", connections["ConfConnectionString"].Description);
            Assert.StartsWith("XpoProvider=MySql;", connections["ConfConnectionString"].Connection);
        }

        #endregion
    }
}
