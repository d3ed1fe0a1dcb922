/*
 * Static process handlers that take an entity and a ProcessHelper, set Ret.Success and
 * Ret.LastException to match the bool they return, and may set Ret.JSCode for the browser to run
 * afterwards. One handler imports uploaded DevExpress .repx report files into a target folder,
 * rewrites subreport references to the imported names and registers a sysReport record for each.
 * Three handlers wrap insert, update and delete of import settings with permission checks, cache
 * and session clearing and a page reload. Two push local-storage changes to the owning user over
 * SignalR once the row is saved or deleted, and the last one only reports a Visual Studio flag in
 * Ret.Data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBRIVIA.Localization;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Objects;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Security;
using System.Xml.Linq;
using System.Linq;
using RestSharp;
using OBRIVIA.Utilities.General;
using System.Web;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Caching;
using OBRIVIA.Exceptions;
using System.Data.Common;

namespace OBRIVIA
{
    public partial class SysProcess
    {
        /// <summary>
        /// Reports is a JSON array whose elements each expose a path property pointing to an
        /// uploaded file; Path is the destination folder in unmapped form. The finally block
        /// deletes every uploaded source that is still in place, whether the import succeeds or
        /// fails.
        /// </summary>
        public static bool ImportDevExpressERP(EntityObject Entity, string Path, bool Overwrite, ProcessHelper Ret, string Reports = null)
        {
            Localization.Translator Translator = new Localization.Translator();
            // A missing or empty list counts as success with a translated warning, and nothing on
            // disk is touched.
            if (Util.IsBlank(Reports) || Reports == "[]") { Ret.Success = true; Ret.WarningMessage = Translator.Translate("No DevExpress file specified", eTranslation_Areas.Processes); return true; }
            dynamic reports = JsonConvert.DeserializeObject(Reports);
            string warnings = "";
            try
            {
                // Make sure the target directory exists
                if (!Path.EndsWith("/") && !Path.EndsWith("\\")) { Path += Path.Contains("\\") ? "\\" : "/"; }
                // The physical folder is derived only after the trailing separator is added, while
                // the unmapped Path keeps that separator for the ReportPath stored at the end.
                string Input = Ret.ConfToken.MapBackPath(Path);
                if (!Directory.Exists(Input))
                {
                    Directory.CreateDirectory(Input);
                }

                foreach (var report in reports)
                {
                    string originalReportPath = Ret.ConfToken.MapBackPath(report.path.ToString());
                    // For example, an upload named "My Report.repx" becomes "My_Report" here and
                    // is moved to the target folder as "My_Report.repx".
                    string reportName = System.IO.Path.GetFileNameWithoutExtension(originalReportPath).Replace(" ", "_");
                    string extension = System.IO.Path.GetExtension(originalReportPath);
                    string newReportPath = System.IO.Path.Combine(Input, reportName + extension);

                    // Only .repx files are moved and registered; other uploads are skipped here
                    // and then removed by the finally cleanup.
                    if (extension == ".repx")
                    {
                        // Update ReportSourceUrl for subreports

                        XDocument doc = XDocument.Load(originalReportPath);

                        // Subreport controls are found anywhere in the XML by their ControlType
                        // attribute rather than by element name.
                        var subReports = doc.Descendants().Where(x => (string)x.Attribute("ControlType") == "XRSubreport");

                        // Update ReportSourceUrl for each XRSubreport
                        foreach (var subReport in subReports)
                        {
                            // Subreports with no ReportSourceUrl have nothing to rewrite and are
                            // left unchanged.
                            if (subReport.Attribute("ReportSourceUrl") == null) { continue; }
                            string Path_ = Ret.ConfToken.MapBackPath(subReport.Attribute("ReportSourceUrl").Value);
                            string newFileName = System.IO.Path.GetFileNameWithoutExtension(Path_).Replace(" ", "_");
                            // The reference is reduced to the bare file name with underscores, the
                            // same form used for imported reports. For example, "Sub/Sales
                            // Detail.repx" becomes "Sales_Detail", so it points at the name the
                            // subreport gets when it is imported too.
                            subReport.Attribute("ReportSourceUrl").Value = newFileName;
                        }

                        // Save changes to the DevExpress file
                        doc.Save(originalReportPath);

                        // Move the updated DevExpress file to the target path
                        new Impersonate().startImpersonation(() =>
                        {
                            // With Overwrite set, an existing target is deleted first because
                            // File.Move fails when the destination already exists.
                            if (Overwrite)
                            {
                                if (System.IO.File.Exists(newReportPath)) { System.IO.File.Delete(newReportPath); }
                                System.IO.File.Move(originalReportPath, newReportPath);
                            }
                            else if (!System.IO.File.Exists(newReportPath))
                            {
                                System.IO.File.Move(originalReportPath, newReportPath);
                            }
                            else
                            {
                                // The lambda appends to the captured warnings string, and entries
                                // are separated by "</br>" so they render as HTML lines in the
                                // alert.
                                warnings += string.Format(Translator.Translate("Report {0} already exists in the specified path", eTranslation_Areas.Processes) + "</br>", reportName);
                            }

                            return true;
                        });

                        //create report
                        EntityObject report_ = new EntityObject("sysReport", "Reports.ReportName='" + reportName.Replace("'", "''") + "'", Ret.ConfToken);
                        // A record is created only when no sysReport with this name exists. An
                        // existing record is never updated, and a record is created even when the
                        // move was skipped because the file already existed.
                        if (report_.IsNew)
                        {
                            report_["ReportName"] = reportName;
                            report_["ReportDescrip"] = reportName;

                            report_["TypeId"] = "devexpressfile";
                            // The stored path is the unmapped folder plus the sanitized name, for
                            // example "Reports/" + "My_Report" + ".repx".
                            report_["ReportPath"] = Path + reportName + extension;
                            report_["IconName"] = "report";

                            if (!report_.Insert(true, null, null))
                            {
                                // Throwing sends control to the catch below, so reports handled
                                // earlier in the loop stay moved and registered.
                                throw new LocalizedException(report_.LastException, "Error Creating object {0}", "sysReport");
                            }
                        }
                    }

                }

                if (!Util.IsBlank(warnings))
                {
                    // The accumulated warnings are escaped for a single-quoted JavaScript literal
                    // before being embedded in the alert call.
                    Ret.JSCode = "obrivia.msg.alert('" + HttpUtility.JavaScriptStringEncode(warnings) + "')";
                }
                Ret.Success = true;
                return true;

            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
            finally
            {
                // Clean Up
                foreach (var o in reports)
                {
                    // Files that were moved no longer exist at their source path and are skipped;
                    // uploads that remain, such as non-.repx files or reports that were not
                    // overwritten, are deleted.
                    string path = Ret.ConfToken.MapBackPath(o.path.ToString());
                    if (File.Exists(path))
                        File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Inserts an import setting after a permission check. On success it clears cached data and
        /// returns script that reopens the new record and reloads the page.
        /// </summary>
        public static bool InsertImportSetting(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                // The permission failure returns false without assigning Ret.Success.
                if (!Entity.CanInsert)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to insert this Object.", LocalizedException.SeverityTypes.Error);
                    return false;
                }

                else if (Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard))
                {
                    // Cache and session are cleared so the next reads pick up the changed import
                    // settings instead of stale copies.
                    MyCache.Clear();
                    MySession.Clear();
                    // The ImportId is wrapped in escaped single quotes inside the JavaScript
                    // string. For example, id 42 yields the filter
                    // Import_Settings.ImportId=\'42\', and the page reloads after 1.5 seconds.
                    Ret.JSCode = "obrivia.nav.openPage('edit','sysImportSettings','Import_Settings.ImportId=\\'" + Entity["ImportId"] + "\\'',null,'current',false,null);setTimeout(function(){document.location.reload()}, 1500);";
                    Ret.Success = true;
                    return true;

                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Mirrors InsertImportSetting for updates, using the update permission and a 2 second
        /// reload delay.
        /// </summary>
        public static bool UpdateImportSetting(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanUpdate)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to update this Object.", LocalizedException.SeverityTypes.Error);
                    return false;
                }

                else if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard))
                {
                    MyCache.Clear();
                    MySession.Clear();
                    Ret.JSCode = "obrivia.nav.openPage('edit','sysImportSettings','Import_Settings.ImportId=\\'" + Entity["ImportId"] + "\\'',null,'current',false,null);setTimeout(function(){document.location.reload()}, 2000);";
                    Ret.Success = true;
                    return true;

                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Deletes an import setting, then removes its template folder and its uploaded-file
        /// folder, clears caches and returns to the list page.
        /// </summary>
        public static bool DeleteImportSetting(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanDelete)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to delete this Object.", LocalizedException.SeverityTypes.Error);
                    return false;
                }

                else if (Entity.DeleteProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard))
                {
                    new Impersonate().startImpersonation(() =>
                        {
                            // Both folder locations are read as RootPath templates containing
                            // {{ImportId}}. For example, "Imports/{{ImportId}}/" with ImportId 7
                            // gives "Imports/7/".
                            string template = Entity.DataManager.GetValue("select RootPath from Objects_Properties where ObjectName = '" + Entity.Name.ToString().Replace("'", "''") + "' and PropertyName = 'TemplateFile'").ToString().Replace("{{ImportId}}", Entity["ImportId"].ToString());
                            string filePath = Entity.DataManager.GetValue("select RootPath from Processes_Params where ProcessName = 'sysImportsSettings' and ParamName = 'FileName'").ToString().Replace("{{ImportId}}", Entity["ImportId"].ToString());

                            // The folders are deleted recursively and only if they exist, so a
                            // setting with no files on disk still completes.
                            if (Directory.Exists(Ret.ConfToken.MapFrontPath(template))) { Directory.Delete(Ret.ConfToken.MapFrontPath(template), true); }
                            if (Directory.Exists(Ret.ConfToken.MapFrontPath(filePath))) { Directory.Delete(Ret.ConfToken.MapFrontPath(filePath), true); }

                            return true;
                        });

                    MyCache.Clear();
                    MySession.Clear();

                    // The deleted record can no longer be opened, so the script navigates to the
                    // list view before reloading.
                    Ret.JSCode = "obrivia.nav.openPage('list','sysImportSettings','',null,'current',false,null);setTimeout(function(){document.location.reload()}, 1500);";
                    Ret.Success = true;
                    return true;

                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Saves a local-storage entry and, only after the save succeeds, notifies the user
        /// identified by its UserId with the interface name, key and new value.
        /// </summary>
        public static bool UpdateLocalStorage(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanUpdate)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to update this Object.", LocalizedException.SeverityTypes.Error);
                    return false;
                }

                else if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard))
                {
                    // The user is looked up by the AspNetUsers Id so the event can be addressed by
                    // UserName, which FireGenericUserEvent takes.
                    var user_ = new EntityObject("sysUser", "AspNetUsers.Id='" + Entity["UserId"].ToString().Replace("'", "''") + "'", Ret.ConfToken);

                    // masterIdentity tells the receiving client which action this is; the delete
                    // variant sends "DeleteLocalStorage" and omits Value.
                    var evt = new OBRIVIA.Interfaces.SignalR.Events.EventHelper(OBRIVIA.Interfaces.SignalR.Events.eEventClass.Push, OBRIVIA.Interfaces.SignalR.Events.eEventType.Notify)
                    {
                        sender = new Dictionary<string, object>
                        {
                            { "UserId", Entity["UserId"].ToString() },
                            { "InterfaceName",Entity["InterfaceName"].ToString() },
                            { "Key", Entity["Key"] .ToString()},
                            { "Value",Entity["Value"].ToString()}
                        },
                        masterIdentity = "UpdateLocalStorage"
                    };
                    OBRIVIA.SignalR.Events.FireGenericUserEvent(evt, user_["UserName"].ToString());

                    Ret.Success = true;
                    return true;

                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Same flow as UpdateLocalStorage, but it runs after the row is deleted and the payload
        /// carries no Value.
        /// </summary>
        public static bool DeleteLocalStorage(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanDelete)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to delete this Object.", LocalizedException.SeverityTypes.Error);
                    return false;
                }

                else if (Entity.DeleteProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard))
                {
                    var user_ = new EntityObject("sysUser", "AspNetUsers.Id='" + Entity["UserId"].ToString().Replace("'", "''") + "'", Ret.ConfToken);

                    var evt = new OBRIVIA.Interfaces.SignalR.Events.EventHelper(OBRIVIA.Interfaces.SignalR.Events.eEventClass.Push, OBRIVIA.Interfaces.SignalR.Events.eEventType.Notify)
                    {
                        sender = new Dictionary<string, object>
                        {
                            { "UserId", Entity["UserId"].ToString() },
                            { "InterfaceName",Entity["InterfaceName"].ToString() },
                            { "Key", Entity["Key"] .ToString()}
                        },
                        masterIdentity = "DeleteLocalStorage"
                    };
                    OBRIVIA.SignalR.Events.FireGenericUserEvent(evt, user_["UserName"].ToString());

                    Ret.Success = true;
                    return true;

                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Stores the Visual Studio flag in Ret.Data under "running_on_vs" and always reports
        /// success.
        /// </summary>
        public static bool IsRunningInVisualStudio(ref ProcessHelper Ret)
        {
            var visualStudio = Util.IsRunningInVisualStudio();
            Ret.Data["running_on_vs"] = visualStudio;
            Ret.Success = true;
            return true;
        }
    }
}
