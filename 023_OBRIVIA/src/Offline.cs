/*
 * Serves the back end of an offline mobile app. Devices upload table data page by page, and that
 * data is stored through stored procedures. SyncData later rebuilds the pages into three JSON
 * payloads, runs the app's configured process chain on them, imports any received documents and
 * images, and marks the sync record finished. GetAppConfig returns the per-app configuration,
 * translated and with file paths resolved, and GetAPPDataSchema turns it into object and view
 * schemas. Other methods send push messages, return files as Base64, store locations and forward
 * assistant requests. Public methods report failure through a ProcessHelper passed by ref, setting
 * Success and LastException.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBRIVIA.Processing;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Data;
using OBRIVIA.Configuration;
namespace OBRIVIA
{
    /// <summary>
    /// Holds only static members and nested data types, so there is no per-instance state; the only
    /// shared state is the static lock object below.
    /// </summary>
    public class Offline
    {
        /// <summary>
        /// Process-wide lock around pOffline_CreateSync. Requests running at the same time in this
        /// process never execute the create procedure together. The lock does not reach other
        /// processes or servers.
        /// </summary>
        public static object LockCreateSync = new Object();

        /// <summary>
        /// Stores one page of a table's JSON for a sync. First it registers the sync with its id,
        /// app, user, type and device token, inside the lock. Then it stores the page with its
        /// table name and page number. Failures of either stored procedure are rethrown and end in
        /// the catch, which sets Ret.Success to false.
        /// </summary>
        public static bool sysOfflineSendTable(EntityObject Entity, string AppName, string JsonValue, string SyncId, string TableName, string UserName, int PageNumber, object SyncType, string DeviceToken, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // One DataManager is reused for both procedure calls. After each call the code
                // checks LastException and rethrows it, so a failure in the create step stops the
                // page from being stored.
                Data.DataManager DM = new Data.DataManager("ConfConnectionString");
                // A blank SyncType falls back to "Send". GetAppConfig uses "Sync" as its fallback
                // instead.
                string SyncTypeParsed = "Send";
                if (!Util.IsBlank(SyncType))
                {
                    SyncTypeParsed = SyncType.ToString();
                }

                Utilities.General.BaseCollection Colt = new Utilities.General.BaseCollection();
                Colt.Add("SyncId", SyncId);
                Colt.Add("AppName", AppName);
                Colt.Add("UserName", UserName);
                Colt.Add("SyncType", SyncTypeParsed);
                Colt.Add("DeviceToken", DeviceToken);

                // Only the create call is serialized. Storing the page runs outside the lock, so
                // pages of one sync can be written in parallel.
                lock (LockCreateSync)
                {
                    DM.ExecuteStored("pOffline_CreateSync", Colt);
                    if (DM.LastException != null)
                    {
                        throw DM.LastException;
                    }
                }

                // A fresh collection is built for the page call. Reusing the first one would also
                // pass DeviceToken, and would lack TableName, PageNumber and JsonValue.
                Colt = new Utilities.General.BaseCollection();
                Colt.Add("SyncId", SyncId);
                Colt.Add("AppName", AppName);
                Colt.Add("UserName", UserName);
                Colt.Add("TableName", TableName);
                Colt.Add("PageNumber", PageNumber);
                Colt.Add("JsonValue", JsonValue);
                Colt.Add("SyncType", SyncTypeParsed);
                DM.ExecuteStored("pOffline_SendTable", Colt);
                if (DM.LastException != null)
                {
                    throw DM.LastException;
                }

                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }
            return Ret.Success;
        }

        /// <summary>
        /// Builds the configuration an app needs on the device. It rejects inactive apps and loads
        /// thirteen named result sets from pOffline_GetAppConfig into Ret.Data, one list of rows
        /// per name. It then rewrites rows in place: translation, avatar as a data URI, parsed SQL,
        /// script and style file contents, resolved filters, a Menus table and the user's holidays
        /// view. Any exception fails the whole call, except errors while reading the avatar.
        /// </summary>
        public static bool GetAppConfig(EntityObject Entity, string AppName, object SyncType, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                OBRIVIA.Localization.Translator Tr = new OBRIVIA.Localization.Translator();
                // Single quotes in AppName are doubled so the name fits inside the quoted filter
                // literal; for example O'Neil becomes O''Neil. The Active value is cast straight
                // to bool.
                if (!(bool)new EntityObject("sysOfflineApp", "AppName='" + AppName?.Replace("'", "''") + "'", Ret.ConfToken)["Active"])
                {
                    throw new Exception(Tr.Translate("This app is currently innactive", Localization.eTranslation_Areas.OFFLINE));
                }
                // User and UserName come from the caller's token, not from parameters, so the
                // configuration is always built for the signed-in user.
                string User = "";
                string UserName = "";
                string avat = "";
                string SyncTypeParsed = "Sync";
                if (!Util.IsBlank(SyncType))
                {
                    SyncTypeParsed = SyncType.ToString();
                }
                User = Ret.ConfToken.UserSecurity.UserId;
                UserName = Ret.ConfToken.UserSecurity.UserName;
                Data.DataManager DM = new Data.DataManager("ConfConnectionString");

                DataSet DS = new DataSet();
                string StoredName = "pOffline_GetAppConfig";
                Utilities.General.BaseCollection Col = new Utilities.General.BaseCollection();
                Col.Add("AppName", AppName);
                Col.Add("User", User);
                Col.Add("UserName", UserName);
                Col.Add("SyncType", SyncTypeParsed);
                // The later code looks up the comma-separated names in Ret.Data ("Objects",
                // "Profile", "Templates" and so on), so they must stay in the same order as the
                // procedure's result sets.
                DM.ExecuteStoredResult(StoredName, Col, ref DS, "Objects,Views,Templates,Relations,Scripts,Styles,DocConfig,ImgConfig,Resources,TemplatesGroups,Profile,Tracking,GeneralConf");
                // Each result table becomes a list of BaseCollection rows keyed by its table name.
                // The loops below therefore change those rows in place, and the caller receives
                // the changes.
                foreach (DataTable DT in DS.Tables)
                {
                    Ret.Data.Add(DT.TableName, SQLUtilities.DataTableToList(DT));
                }

                // Object descriptions are translated with no specific area, unlike templates and
                // menus, which use their own areas.
                foreach (Utilities.General.BaseCollection Row in (List<Utilities.General.BaseCollection>)Ret.Data["Objects"])
                {
                    Row["Descrip"] = Tr.Translate(Row["Descrip"].ToString(), Localization.eTranslation_Areas.NONE);
                    Row["ParsedDescrip"] = Tr.Translate(Row["ParsedDescrip"].ToString(), Localization.eTranslation_Areas.NONE);
                }

                List<Utilities.General.BaseCollection> Perfil = (List<Utilities.General.BaseCollection>)Ret.Data["Profile"];

                // Only the first profile row is used. The avatar path is mapped under the front
                // path and read as Base64.
                if (Perfil.Count > 0)
                {
                    // Any error while reading the avatar is swallowed. avat then stays empty, and
                    // Avatar becomes only the data URI prefix with no payload.
                    try
                    {
                        string AvatarFile = Perfil[0]["Avatar"].ToString();

                        AvatarFile = Ret.ConfToken.MapFrontPath(AvatarFile);

                        if (System.IO.File.Exists(AvatarFile))
                        {
                            using (FileStream fs = new FileStream(AvatarFile, FileMode.Open, FileAccess.Read))
                            {
                                // Reads the whole file in one call. Files over Int32.MaxValue
                                // bytes make Convert.ToInt32 throw, which the empty catch absorbs.
                                avat = Convert.ToBase64String(new BinaryReader(fs).ReadBytes(Convert.ToInt32(fs.Length)));

                                fs.Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    

                    ((List<Utilities.General.BaseCollection>)Ret.Data["Profile"])[0]["Avatar"] = "data:image/jpeg;base64," + avat;
                }

                // Titles are translated as user-defined content, while body, header, footer and
                // the empty-state text go through marker translation.
                foreach (Utilities.General.BaseCollection Row in (List<Utilities.General.BaseCollection>)Ret.Data["Templates"])
                {
                    Row["Title"] = Tr.Translate(Row["Title"].ToString(), Localization.eTranslation_Areas.USERDEFINEDCONTENT);
                    Row["Body"] = Tr.TranslateMarker(Row["Body"].ToString());
                    Row["Header"] = Tr.TranslateMarker(Row["Header"].ToString());
                    Row["Footer"] = Tr.TranslateMarker(Row["Footer"].ToString());
                    Row["Empty"] = Tr.TranslateMarker(Row["Empty"].ToString());

                    // Both checks are evaluated because & is used. A template's SQL is parsed only
                    // when it has both a sentence and an object name.
                    if (!Util.IsBlank(Row["SQLSentence"]) & !Util.IsBlank(Row["ObjectName"]))
                    {
                        // The template's SQL is parsed by a collection of the configured object's
                        // ParentName, so the device receives it already parsed.
                        var oEntity = new EntityCollection(Ret.ConfToken.ObjectsConfiguration[Row["ObjectName"].ToString()].ParentName, Ret.ConfToken);
                        Row["SQLSentence"] = oEntity.ParseString(Row["SQLSentence"].ToString());
                    }
                }

                // When UseJSFile is present and true, the script comes from the JSFile path under
                // the front path; otherwise the inline JSScript is used. A missing column counts
                // as false. A file read failure here fails the whole configuration, unlike the
                // avatar.
                foreach (Utilities.General.BaseCollection Row in (List<Utilities.General.BaseCollection>)Ret.Data["Scripts"])
                {
                    if (Row.ContainsKey("UseJSFile") && Util.ConvertToBoolean(Row["UseJSFile"]))
                    {
                        Row["JSScript"] = Tr.TranslateMarker(System.IO.File.ReadAllText(Ret.ConfToken.MapFrontPath(Row["JSFile"].ToString())));
                    }
                    else
                    {
                        Row["JSScript"] = Tr.TranslateMarker(Row["JSScript"].ToString());
                    }
                }

                // Styles follow the same rule as scripts, using UseCSSFile, CSSFile and CSSCode.
                foreach (Utilities.General.BaseCollection Row in (List<Utilities.General.BaseCollection>)Ret.Data["Styles"])
                {
                    if (Row.ContainsKey("UseCSSFile") && Util.ConvertToBoolean(Row["UseCSSFile"]))
                    {
                        Row["CSSCode"] = Tr.TranslateMarker(System.IO.File.ReadAllText(Ret.ConfToken.MapFrontPath(Row["CSSFile"].ToString())));
                    }
                    else
                    {
                        Row["CSSCode"] = Tr.TranslateMarker(Row["CSSCode"].ToString());
                    }
                }


                // Menus come from a data view instead of the stored procedure, with the same 0 and
                // 5000 arguments used elsewhere in this file. The entry is stored as a DataTable,
                // not as a list like the other entries.
                DataTable DV = new EntityCollection("sysOfflineMenus", "AppName='" + AppName?.Replace("'", "''") + "'", Ret.ConfToken).GetDataView("SysOfflineMenuAppSync", 0, 5000);
                foreach (DataRow Row in DV.Rows)
                {
                    Row["Title"] = Tr.Translate(Row["Title"].ToString(), Localization.eTranslation_Areas.MENUS);
                }

                Ret.Data["Menus"] = DV;

                foreach (Utilities.General.BaseCollection Row in (List<Utilities.General.BaseCollection>)Ret.Data["TemplatesGroups"])
                {
                    Row["Header"] = Tr.TranslateMarker(Row["Header"].ToString());
                    Row["Footer"] = Tr.TranslateMarker(Row["Footer"].ToString());
                }

                // OfflineFilter values have the user's default variables resolved on the server,
                // so the device gets a filter bound to the current user. The image settings loop
                // below does the same.
                foreach (Utilities.General.BaseCollection Row in (List<Utilities.General.BaseCollection>)Ret.Data["DocConfig"])
                {
                    if (!Util.IsBlank(Row["OfflineFilter"]))
                    {
                        Row["OfflineFilter"] = Ret.ConfToken.UserSecurity.ParseDefaultVars(Row["OfflineFilter"].ToString());
                    }
                }

                foreach (Utilities.General.BaseCollection Row in (List<Utilities.General.BaseCollection>)Ret.Data["ImgConfig"])
                {
                    if (!Util.IsBlank(Row["OfflineFilter"]))
                    {
                        Row["OfflineFilter"] = Ret.ConfToken.UserSecurity.ParseDefaultVars(Row["OfflineFilter"].ToString());
                    }
                }

                // Assumes Tracking has at least one row. An empty list throws an out-of-range
                // exception, and the catch turns it into a failed configuration.
                if (!Util.IsBlank(((List<Utilities.General.BaseCollection>)Ret.Data["Tracking"])[0]["HolidaysView"]))
                {
                    // When HolidaysView names a view, the string is replaced by that view's data
                    // for the current user's sysUsers record, so the device receives rows instead
                    // of a view name.
                    EntityCollection USer = new EntityCollection("sysUsers", "aspnetusers.id='" + User + "'", Ret.ConfToken);
                    string HolidaysView = ((List<Utilities.General.BaseCollection>)Ret.Data["Tracking"])[0]["HolidaysView"].ToString();
                    ((List<Utilities.General.BaseCollection>)Ret.Data["Tracking"])[0]["HolidaysView"] = USer.GetDataView(HolidaysView, 0, 5000);
                }

                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }
            return Ret.Success;
        }        

        /// <summary>
        /// Runs SyncData for each record in order and stops at the first failure. The error message
        /// is prefixed with that record's SyncId, for example "Sync 42: ...". Records processed
        /// earlier stay as they were saved. An empty collection succeeds.
        /// </summary>
        public static bool SyncDataCollection(EntityCollection Entity, ref ProcessManager.ProcessHelper Ret, bool OnlyDocs = false)
        {
            try
            {
                if (Entity.Count > 0)
                {
                    foreach (EntityObject Row in Entity)
                    {
                        if (!SyncData(Row, ref Ret, OnlyDocs))
                        {
                            throw new ArgumentException("Sync " + Row["SyncId"] + ": " + Ret.LastException.Message);
                        }
                    }
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Processes one received sync. It loads the app's process chain name and the stored pages,
        /// and joins them into three JSON payloads: ordinary tables, flxImages and flxDocuments. It
        /// runs the chain, records the outcome on the entity, imports documents and images, and
        /// continues the chain if it succeeded. Finally it sets Finished and FinishDate. OnlyDocs
        /// skips the ordinary tables payload.
        /// </summary>
        public static bool SyncData(EntityObject Entity, ref ProcessManager.ProcessHelper Ret, bool OnlyDocs = false)
        {
            try
            {
                // Set first because the later steps check Ret.Success to decide whether to import
                // documents and images and whether to continue the chain.
                Ret.Success = true;
                
                EntityObject oApp = new EntityObject("sysOfflineApp", string.Format("AppName='{0}'", Entity["AppName"]?.ToString().Replace("'", "''")), Ret.ConfToken);
                // Without a process name the sync cannot run, so the method fails before any page
                // is read.
                if (Util.IsBlank(oApp["SyncDataProcessName"])) throw new ArgumentException("Can't find any sync process name to in app " + Entity["AppName"]);

                // Pages are sorted by table name and then page number. The joining below depends
                // on this: all pages of a table are consecutive and in order.
                DataView DataTables = new DataView(Entity.RelatedObjects("sysOfflineSyncTables").GetPageData(0, 5000, false, "Order by TableName asc, PageNumber asc", false, false));

                StringBuilder Json1 = new StringBuilder();
                StringBuilder Json2 = new StringBuilder();
                StringBuilder Json3 = new StringBuilder();

                if (!OnlyDocs)
                {
                    string TableName = "";
                    // The two binary tables are excluded here and collected into their own
                    // payloads below.
                    DataTables.RowFilter = "not TableName in ('flxImages','flxDocuments')";
                    if (DataTables.Count > 0)
                    {
                        foreach (DataRowView DataView in DataTables)
                        {

                            // Example with pages Customers 1 = [{"a":1}], Customers 2 = [{"a":2}]
                            // and Orders 1 = [{"b":1}]. The first page gives {"Customers":
                            // [{"a":1}. The next gives , {"a":2}. The new table gives ],"Orders":
                            // [{"b":1}. The closing ]} completes {"Customers": [{"a":1},
                            // {"a":2}],"Orders": [{"b":1}]}.
                            if (TableName == "")
                            {
                                Json1.Append("{\"" + DataView["TableName"] + "\": " + DataView["JsonValue"].ToString().TrimEnd(']'));
                                TableName = DataView["TableName"].ToString();
                            }
                            else if (TableName != DataView["TableName"].ToString())
                            {
                                Json1.Append("],\"" + DataView["TableName"] + "\": " + DataView["JsonValue"].ToString().TrimEnd(']'));
                                TableName = DataView["TableName"].ToString();
                            }
                            else
                            {
                                // A continuation page loses both outer brackets, so its items join
                                // the array opened by the table's first page.
                                Json1.Append(", " + DataView["JsonValue"].ToString().TrimStart('[').TrimEnd(']'));
                            }
                        }
                        Json1.Append("]}");
                    }
                }

                // All flxImages pages are merged into a single array under one flxImages key. The
                // same pattern is used for flxDocuments below.
                bool FirstTable = true;
                DataTables.RowFilter = "TableName = 'flxImages'";
                if (DataTables.Count > 0)
                {
                    foreach (DataRowView DataView in DataTables)
                    {
                        if (FirstTable)
                        {
                            Json2.Append("{\"" + DataView["TableName"] + "\": " + DataView["JsonValue"].ToString().TrimEnd(']'));
                            FirstTable = false;
                        }
                        else
                        {
                            Json2.Append(", " + DataView["JsonValue"].ToString().TrimStart('[').TrimEnd(']'));
                        }
                    }
                    Json2.Append("]}");
                }


                FirstTable = true;
                DataTables.RowFilter = "TableName = 'flxDocuments'";
                if (DataTables.Count > 0)
                {
                    foreach (DataRowView DataView in DataTables)
                    {
                        if (FirstTable)
                        {
                            Json3.Append("{\"" + DataView["TableName"] + "\": " + DataView["JsonValue"].ToString().TrimEnd(']'));
                            FirstTable = false;
                        }
                        else
                        {
                            Json3.Append(", " + DataView["JsonValue"].ToString().TrimStart('[').TrimEnd(']'));
                        }
                    }
                    Json3.Append("]}");
                }
                
                // The order of the parameters matters: later code reads PK[1] as the images JSON
                // and PK[2] as the documents JSON. An empty payload is passed as DBNull, not as an
                // empty string.
                string ProcessChainName = oApp["SyncDataProcessName"].ToString();
                OBRIVIA.Utilities.General.KeyValuePairs[] PK = new[]{
                    new Utilities.General.KeyValuePairs("JsonValue", Json1.ToString() == "" ? DBNull.Value : (object)Json1.ToString()),
                    new Utilities.General.KeyValuePairs("JsonImages", Json2.ToString() == "" ? DBNull.Value : (object)Json2.ToString()),
                    new Utilities.General.KeyValuePairs("JsonDocuments", Json3.ToString() == "" ? DBNull.Value : (object)Json3.ToString())
                };
                // The chain helper is called with no start and the chain name as its end. Then run
                // executes the process with PK passed by ref, and the document and image steps
                // read PK after that.
                ProcessManager P = new ProcessManager(ProcessChainName, Ret.ConfToken);
                P.runProcessChainFromUntil(Entity, PK, null, ProcessChainName);
                ProcessManager.ProcessHelper Rt = P.run(Entity, ref PK, true);
                // The chain's result is stored on the sync record. A failure does not throw: it
                // clears Ret.Success, which skips the imports and the continuation, but the record
                // is still marked finished below.
                if (Rt.Success)
                {
                    Entity["Error"] = false;
                    Entity["ErrorDesc"] = DBNull.Value;
                }
                else
                {
                    Entity["Error"] = true;
                    Entity["ErrorDesc"] = Rt.LastException.Message;
                    Ret.Success = false;
                    Ret.LastException = Rt.LastException;
                }

                //Envio de datos recibidos
                //***********************************
                try
                {
                    // Documents and images are handled in their own try block. Errors here become
                    // a warning and an ErrorDesc, and do not fail the sync.
                    OBRIVIA.Data.DataManager DM = new Data.DataManager("ConfConnectionString");
                    // For the first typeid value, pending Base64 rows are read from a view and
                    // written to disk. For the second value, the device's JSON payload is
                    // imported.
                    if (DM.DataTable("select C.* from Documents_Objects_Config C inner join Offline_Objects O on C.ObjectName=O.ObjectName where typeid='ahoraerp'").Rows.Count > 0)
                    {
                        //Documentos Recibidos RENRAVIA
                        EntityCollection DocsReceived = new EntityCollection("RENRAVIA_Documentos", Ret.ConfToken);
                        // Each pending row is written to its Folder and Name. If a write throws,
                        // the delete below is skipped and the rows remain.
                        foreach (DataRow Doc in DocsReceived.GetDataView("VDocsPendingB64", 0, 5000).Rows)
                        {
                            SaveFile(Doc["Base64"].ToString(), Doc["Folder"].ToString(), Doc["Name"].ToString());
                        }
                        DocsReceived.DataManager.ExecuteSql("delete Documentos_Documento_B64 where temporal=1");
                    }

                    // Runs only when the chain succeeded and a documents payload exists.
                    if(Ret.Success && DM.DataTable("select C.* from Documents_Objects_Config C inner join Offline_Objects O on C.ObjectName=O.ObjectName where typeid='obrivia'").Rows.Count > 0
                        && !Util.IsBlank(PK[2].Value))
                    {
                        // Only the first property named flxDocuments is handled; the loop breaks
                        // after it.
                        JObject JObj = (JObject)JsonConvert.DeserializeObject<dynamic>((string)PK[2].Value);
                        foreach(dynamic Doc in JObj.Children())
                        {
                            if (Doc.Name == "flxDocuments")
                            {
                                // System.Text.Json is used with its defaults, which match property
                                // names case-sensitively and require JSON strings for the string
                                // flags. A numeric 1 or a JSON true in _isInserted makes
                                // deserialization throw.
                                List<MobileDocument> oList = System.Text.Json.JsonSerializer.Deserialize<List<MobileDocument>>(Doc.Value.ToString());
                                foreach (var i in oList)
                                {
                                    string object_Name = i.ObjectName;

                                    // If an ERP object name is configured for the mobile object,
                                    // it replaces the mobile name. Otherwise the mobile name is
                                    // used unchanged.
                                    object oObjectName = DM.GetValue($"select ERPObjectName from Documents_Objects_Config where Objectname = '{i.ObjectName.ToString().Replace("'", "''")}'");
                                    if (!Util.IsBlank(oObjectName))
                                    {
                                        object_Name = oObjectName.ToString();
                                    }
                                    
                                    // The flags count when they are "1" or "true" in any case.
                                    // Insert and delete are checked separately, so a row flagged
                                    // as both is stored and then removed.
                                    if (i._isInserted == "1" || i._isInserted.ToLower() == "true")
                                    {
                                        // Strips a leading data URI header; for example
                                        // "data:image/png;base64,AAAA" becomes "AAAA". The type
                                        // and subtype may contain only letters and hyphens for the
                                        // header to be removed.
                                        i.B64 = System.Text.RegularExpressions.Regex.Replace(i.B64, @"^data:[a-zA-Z\-]+\/[a-zA-Z\-]+;base64,", string.Empty);
                                        OBRIVIA.UI.DocumentManager_ELVAVEL.SetDocument(object_Name, "", i.ObjectId, i.Name, "diskfile", i.B64, null, null, null, "upload", i.CategoryId, false, false, Ret.ConfToken);
                                    }
                                    if (i._isDeleted == "1" || i._isDeleted.ToLower() == "true")
                                    {
                                        OBRIVIA.UI.DocumentManager.RemoveDocument(i.DocGuid, object_Name, i.ObjectId, null, null);
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // Images follow the same two paths as documents. The first-type path writes
                    // pending Base64 rows to disk and then runs a delete joining the two image
                    // tables where Tipo is 2.
                    if (DM.DataTable("select C.* from Objects_Images_Settings C inner join Offline_Objects O on C.ObjectName=O.ObjectName where typeid='ahoraerp'").Rows.Count > 0)
                    {
                        //Imagenes Recibidas RENRAVIA
                        EntityCollection ImgReceived = new EntityCollection("RENRAVIA_Imagenes", Ret.ConfToken);
                        foreach (DataRow Img in ImgReceived.GetDataView("VImagesPendingB64", 0, 5000).Rows)
                        {
                            SaveFile(Img["Base64"].ToString(), Img["Folder"].ToString(), Img["Name"].ToString());
                        }
                        ImgReceived.DataManager.ExecuteSql("Delete I from Catalogos_Imagenes I inner join Objetos_Imagenes ON Objetos_Imagenes.Objeto=I.Objeto and  Objetos_Imagenes.NombreFichero=I.NombreFichero and  Objetos_Imagenes.IdDocObjeto=I.IdDocObjeto where Objetos_Imagenes.Tipo=2");
                    }

                    if (Ret.Success && DM.DataTable("select C.* from Objects_Images_Settings C inner join Offline_Objects O on C.ObjectName=O.ObjectName where typeid='obrivia'").Rows.Count > 0
                        && !Util.IsBlank(PK[1].Value))
                    {
                        // Parses PK[1], the joined flxImages payload, and handles only its
                        // flxImages property.
                        JObject JObj = (JObject)JsonConvert.DeserializeObject<dynamic>((string)PK[1].Value);
                        foreach (dynamic Doc in JObj.Children())
                        {
                            if (Doc.Name == "flxImages")
                            {
                                List<MobileImage> oList = System.Text.Json.JsonSerializer.Deserialize<List<MobileImage>>(Doc.Value.ToString());
                                foreach (var i in oList)
                                {
                                    string object_Name = i.ObjectName;

                                    object oObjectName = DM.GetValue($"select ERPObjectName from Objects_Images_Settings where Objectname = '{i.ObjectName.ToString().Replace("'", "''")}'");
                                    if (!Util.IsBlank(oObjectName))
                                    {
                                        object_Name = oObjectName.ToString();
                                    }


                                    if (i._isInserted == "1" || i._isInserted.ToLower() == "true")
                                    {
                                        i.B64 = System.Text.RegularExpressions.Regex.Replace(i.B64, @"^data:[a-zA-Z\-]+\/[a-zA-Z\-]+;base64,", string.Empty);
                                        // The image is stored with its class, creation date and
                                        // description. Removal below uses ImageId together with
                                        // the mapped object name.
                                        OBRIVIA.UI.ImageManager_ELVAVEL.SetImage(object_Name, "", i.ObjectId, i.Name, i.B64, false, Ret.ConfToken, i.ImageClassId, i.CreationDate, i.Descrip);
                                    }
                                    if (i._isDeleted == "1" || i._isDeleted.ToLower() == "true")
                                    {
                                        OBRIVIA.UI.ImageManager.RemoveImage(i.ImageId, object_Name);
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // Looks up the process that follows the sync chain. It runs only if the sync
                    // has succeeded so far and a next process exists.
                    string Continue = P.getNextProcess(ProcessChainName);
                    if (Ret.Success && !Util.IsBlank(Continue))
                    {
                        P.runProcessChainFromUntil(Entity, PK, Continue, null);
                    }
                }
                catch (Exception ex)
                {
                    // The warning overwrites ErrorDesc, even when the chain had set an error
                    // message above.
                    Ret.WarningMessage = "Error on documents or images: " + ex.Message;
                    Entity["ErrorDesc"] = Ret.WarningMessage;                    
                }

                //***********************************

                Entity["Finished"] = true;
                // FinishDate comes from the database server's clock through getdate(), not from
                // this machine's clock.
                Entity["FinishDate"] = Entity.DataManager.GetValue("select getdate() as FinishDate");
                // A failed update fails the whole sync, even if every earlier step succeeded.
                if (!Entity.Update())
                {
                    Ret.LastException = Entity.LastException;
                    Ret.Success = false;
                }
                return Ret.Success;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Describes the data layout for the device. It runs the GetAppConfig process chain for the
        /// app. For each returned object it lists the configured properties and flags the key
        /// fields. For each matching view registered on the object it lists the view schema's
        /// fields and flags the view's primary keys. Any view error fails the whole schema.
        /// </summary>
        public static bool GetAPPDataSchema(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                ProcessManager P = new ProcessManager("GetAppConfig", Ret.ConfToken);
                OBRIVIA.Utilities.General.KeyValuePairs[] PK = new[]{
                    new Utilities.General.KeyValuePairs("AppName", Entity["AppName"])
                };
                // The chain's result is read from Rt.Data. The caller's Ret is used only for its
                // token until the end.
                ProcessManager.ProcessHelper Rt = P.run(Entity, ref PK, true);

                List<MobileObjectSchema> oList = new List<MobileObjectSchema>();
                foreach (var i in (List<Utilities.General.BaseCollection>)Rt.Data["Objects"])
                {
                    MobileObjectSchema obj = new MobileObjectSchema();
                    obj.ObjectName = (string)((dynamic)i)["ObjectName"];
                    obj.Table = new MobileTableSchema();
                    obj.Table.TableName = (string)((dynamic)i)["TableName"];
                    obj.Table.Properties = new List<MobilePropertySchema>();
                    // Properties come from the object's configuration, not from the database, and
                    // IsPrimary marks the configured KeyFields.
                    foreach (var fd in Ret.ConfToken.ObjectsConfiguration[obj.ObjectName].PropertiesWithDefinitionAndKeys.Values)
                    {
                        MobilePropertySchema prop = new MobilePropertySchema();
                        prop.PropertyName = fd.Name;
                        prop.IsPrimary = Ret.ConfToken.ObjectsConfiguration[obj.ObjectName].KeyFields.Contains(fd.Name);
                        prop.DataType = fd.DataType.ToString();
                        obj.Table.Properties.Add(prop);
                    }

                    obj.Views = new List<MobileTableSchema>();
                    // Every view row is scanned for every object. A view is included only when it
                    // names this object and is registered in the object's DataViews.
                    foreach (var i2 in (List<Utilities.General.BaseCollection>)Rt.Data["Views"])
                    {
                        string ViewName = (string)((dynamic)i2)["TableName"];
                        if (((string)((dynamic)i2)["ObjectName"] == obj.ObjectName) && Ret.ConfToken.ObjectsConfiguration[obj.ObjectName].DataViews.Contains(ViewName))
                        {
                            MobileTableSchema ViewProp = new MobileTableSchema();
                            ViewProp.TableName = ViewName;
                            ViewProp.Properties = new List<MobilePropertySchema>();

                            // A view registered with a null definition stops the whole method,
                            // because its primary keys cannot be read.
                            if (Ret.ConfToken.ObjectsConfiguration[obj.ObjectName].DataViews[ViewName] == null)
                            {
                                throw new Exception("Error with primary keys on view " + ViewName);
                            }
                            string[] ViewPrimaryKeys = Ret.ConfToken.ObjectsConfiguration[obj.ObjectName].DataViews[ViewName].PrimaryKeys;
                            var o = new EntityCollection(Ret.ConfToken.ObjectsConfiguration[obj.ObjectName].ParentName, Ret.ConfToken);
                            try
                            {
                                List<SQLUtilities.FieldData> ViewData = o.GetDataViewSchema(ViewName);
                                if (ViewData == null)
                                {
                                    throw new Exception("Error with schema on view " + ViewName);
                                }
                                //Recuperamos los campos de las vistas que hemos encontrado en la configuración del objeto
                                foreach (var fd in ViewData)
                                {
                                    MobilePropertySchema prop = new MobilePropertySchema();
                                    prop.PropertyName = fd.FieldName;
                                    // View fields are matched against the view's own PrimaryKeys,
                                    // not the object's KeyFields.
                                    prop.IsPrimary = ViewPrimaryKeys.Contains<string>(fd.FieldName);
                                    prop.DataType = fd.FieldType;
                                    ViewProp.Properties.Add(prop);
                                }
                                obj.Views.Add(ViewProp);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Error with schema on view " + ViewName, ex);
                            }
                        }
                    }

                    oList.Add(obj);

                }

                // Ret.Data is replaced, not extended, so the caller receives only the Schema
                // entry.
                Ret.Data = new Utilities.General.BaseCollection();
                Ret.Data.Add("Schema", oList);
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.LastException = ex;
                Ret.Success = false;
                return false;
            }
        }

        /// <summary>
        /// Sends every pending push message one device at a time. Each row's outcome is written
        /// back through pNet_SetPushMessageSent with NoticeId, UserId, CurrentReference,
        /// NoticeUserId, AllUsers and ErrorMsg. A failure on one row is recorded and the loop
        /// continues.
        /// </summary>
        public static bool SendAllPushMessages (ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // The push sender comes from the service provider. The API key comes from the
                // PushAPIKey setting, and a blank key fails before any database access.
                Interfaces.Push.IPush Push = (Interfaces.Push.IPush)ServiceProvider.GetService(typeof(Interfaces.Push.IPush));

                string APIToken = Config.AppSettings["PushAPIKey"].Value;

                if (Util.IsBlank(APIToken))
                {
                    throw new LocalizedException("Error sending push message, PushAPIKey is not configured", Exceptions.LocalizedException.SeverityTypes.Error);
                }

                // Connects with the token's configuration connection string and database type, not
                // the named "ConfConnectionString" used by the other methods.
                Data.DataManager DM = new Data.DataManager(Ret.ConfToken.ConfConnString, Ret.ConfToken.ConfDBType);
                DataTable DT = new DataTable();
                DM.ExecuteStoredResult("pNet_GetPendingPushMessages", new Utilities.General.BaseCollection(), ref DT);
                if (DT.Rows.Count > 0)
                {
                    foreach (DataRow Row in DT.Rows)
                    {
                        Utilities.General.BaseCollection colt = new Utilities.General.BaseCollection();
                        colt.Add("NoticeId", Row["NoticeId"]);
                        colt.Add("UserId", Row["UserId"]);
                        colt.Add("CurrentReference", Row["CurrentReference"]);
                        colt.Add("NoticeUserId", Row["NoticeUserId"]);
                        colt.Add("AllUsers", Row["AllUsers"]);
                        try
                        {
                            string[] Tokens = new string[] { Row["DeviceToken"].ToString() };

                            string Ret_Str = Push.sendMessage(Tokens, Row["Platform"].ToString(), Row["NoticeId"].ToString(), Row["Title"].ToString(),
                                Row["Message"].ToString(), Row["JavaFunction"].ToString(), Util.ConvertToBoolean(Row["causesSync"]), APIToken, 60);

                            // A non-blank return from sendMessage is treated as an error text. A
                            // blank return stores ErrorMsg as null.
                            if (!Util.IsBlank(Ret_Str))
                            {
                                colt.Add("ErrorMsg", Ret_Str);
                            }
                            else
                            {
                                colt.Add("ErrorMsg", DBNull.Value);
                            }

                            DM.ExecuteStored("pNet_SetPushMessageSent", colt);
                        }
                        catch (Exception ex)
                        {
                            // If the send throws, the exception message is stored as the row's
                            // error, so the row is still reported through pNet_SetPushMessageSent.
                            colt.Add("ErrorMsg", ex.Message);
                            DM.ExecuteStored("pNet_SetPushMessageSent", colt);
                        }
                    }
                }
                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.LastException = ex;
                Ret.Success = false;
            }
            return Ret.Success;
        }

        /// <summary>
        /// Sends one push message to one device token. The text returned by sendMessage is not
        /// checked, so Success means only that no exception was thrown. A null jscode makes
        /// ToString throw and the call fail.
        /// </summary>
        public static bool SendPushMessage(string token, string platform, string id, string title, string text, object jscode, bool causesSync, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                string APIToken = Config.AppSettings["PushAPIKey"].Value;

                Interfaces.Push.IPush Push = (Interfaces.Push.IPush)ServiceProvider.GetService(typeof(Interfaces.Push.IPush));

                if (Util.IsBlank(APIToken))
                {
                    throw new LocalizedException("Error sending push message, Apptoken is not configured", Exceptions.LocalizedException.SeverityTypes.Error);
                }
                
                string [] PushToken = new string[] { token };
                Push.sendMessage(PushToken, platform, id, title, text, jscode.ToString(), causesSync, APIToken, 60);

                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }
            return Ret.Success;
        }
        
        /// <summary>
        /// Returns a file as Base64 together with a MIME type. How the path is resolved depends on
        /// the RootPathType of the FileName property in the sysOfflineFile configuration. The file
        /// is read under impersonation. A missing file is not an error: B64 stays empty and the
        /// call succeeds.
        /// </summary>
        public static bool GetAPPFileResource(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            OBRIVIA.Security.Impersonate Impersonate = new Impersonate();

            try
            {
                OBRIVIA.Objects.Settings.ObjectProperty oProp = Ret.ConfToken.ObjectsConfiguration["sysOfflineFile"].Properties["FileName"];
                string Path = Entity["FilePath"].ToString();
                string B64 = "";
                string PathType = oProp.RootPathType;
                switch (PathType)
                {
                    case "SettingsPath":
                        Path = Ret.ConfToken.MapDocumentPath(Path);
                        break;
                    // The configured root gets a trailing backslash and its default variables
                    // resolved, and the entity's path is appended. For example, a RootPath of
                    // D:\Files plus a\b.txt gives D:\Files\a\b.txt.
                    case "AbsolutePath":
                        string applicationPath = oProp.RootPath;
                        if (!applicationPath.EndsWith(@"\"))
                        {
                            applicationPath += @"\";
                        }
                        Path = Ret.ConfToken.UserSecurity.ParseDefaultVars(applicationPath) + Path;
                        break;
                    // A FullPath value is used exactly as stored on the entity.
                    case "FullPath":
                        //Mientra funciona, no es cambia la ruta
                        break;
                    // Any other or blank RootPathType maps the path under the front path.
                    default:
                        Path = Ret.ConfToken.MapFrontPath(Path);
                        break;
                }

                string MimeType = "";
                Impersonate.startImpersonation(() =>
                {
                    if (System.IO.File.Exists(Path))
                    {
                        using (FileStream fs = new FileStream(Path, FileMode.Open, FileAccess.Read))
                        {
                            byte[] bytes = new BinaryReader(fs).ReadBytes(Convert.ToInt32(fs.Length));
                            B64 = Convert.ToBase64String(bytes);
                            fs.Close();
                        }
                    }
                    // The MIME type is chosen from the file extension only, even when the file
                    // does not exist; for example a .pdf path gives application/pdf. Unknown
                    // extensions fall back to application/octet-stream.
                    Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider provider = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider();
                    if (!provider.TryGetContentType(Path, out string ContentType))
                    {
                        ContentType = "application/octet-stream";
                    }
                    MimeType = ContentType;
                    return true;
                });
                try
                {
                    Ret.Data.Add("MimeType", MimeType);
                }
                catch (Exception)
                {
                    Ret.Data.Add("MimeType", "application/octet-stream");
                }

                // B64 is empty when the file was not found.
                Ret.Data.Add("B64", B64);
                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.LastException = ex;
                Ret.Success = false;
            }
            return Ret.Success;
        }       

        /// <summary>
        /// Writes Base64 content to folder plus name. Decoding happens first, so invalid Base64
        /// throws before anything touches the disk. The directory is created when needed and an
        /// existing file is overwritten. Exceptions reach the caller, where SyncData turns them
        /// into a warning.
        /// </summary>
        private static void SaveFile(string base64, string folder, string name)
        {
            Impersonate Impersonate = new Impersonate();

            byte[] bt64;
            try
            {
                bt64 = Convert.FromBase64String(base64);

                Impersonate.startImpersonation(new Func<object>(() =>
                    {
                        if (!Directory.Exists(folder))
                        {
                            // Create the directory it does not exist.
                            Directory.CreateDirectory(folder);
                        }

                        // The backslash is appended after the directory check, and name is
                        // concatenated directly, so name must be a bare file name or a path
                        // relative to folder.
                        if (!folder.EndsWith(@"\"))
                        {
                            folder += @"\";
                        }

                        // Write the byte array to the file.
                        FileStream fs = new FileStream(folder + name, FileMode.Create);
                        fs.Write(bt64, 0, bt64.Length);

                        // Close file stream.
                        fs.Close();
                        fs.Dispose();
                        return true;
                    }));                               
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// One location row for pOffline_SendLocationData. The numeric readings are kept as
        /// strings, with commas replaced by dots so the decimal separator is always a dot.
        /// </summary>
        [Serializable]
        public class Location
        {
            public DateTime Date { get; set; }
            public string Latitude { get; set; }
            public string Longitude { get; set; }
            public string Altitude { get; set; }
            public int Accuracy { get; set; }
            public string Speed { get; set; }
            public string ActivityType { get; set; }
            public string Battery { get; set; }
            public string UserId { get; set; }
        }

        /// <summary>
        /// Stores a batch of device locations. The caller needs the Tracking module, or the user
        /// name must be admin in any case. Each item of the JSON array is read into a Location and
        /// the list goes to the stored procedure as one table. A missing path makes SelectToken
        /// return null and its ToString throw, so one incomplete item fails the whole batch.
        /// </summary>
        public static bool SendLocationData(object Locations, string UserId, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                List<string> ActiveModules = (List<string>)((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).LGetValue("activemodules");

                if ((ActiveModules != null && ActiveModules.Count > 0 && ActiveModules.Contains<string>("Tracking")) || Ret.ConfToken.UserSecurity.UserName.ToLower() == "admin")
                {
                    Data.DataManager DM = new Data.DataManager(Ret.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);

                    JArray Arr = JArray.Parse(Locations.ToString());
                    List<Location> oList = new List<Location>();
                    foreach (JToken item in Arr)
                    {
                        Location oLoc = new Location();
                        oLoc.Longitude = item.SelectToken("coords.longitude").ToString().Replace(",", ".");
                        oLoc.Latitude = item.SelectToken("coords.latitude").ToString().Replace(",", ".");
                        oLoc.Speed = item.SelectToken("coords.speed").ToString().Replace(",", ".");
                        oLoc.Accuracy = (int)item.SelectToken("coords.accuracy");
                        oLoc.Altitude = item.SelectToken("coords.altitude").ToString().Replace(",", ".");
                        // The timestamp is treated as UTC and converted to this server's local
                        // time zone.
                        oLoc.Date = TimeZoneInfo.ConvertTimeFromUtc((DateTime.Parse(item.SelectToken("timestamp").ToString())), TimeZoneInfo.Local);
                        oLoc.ActivityType = item.SelectToken("activity.type").ToString();
                        oLoc.Battery = item.SelectToken("battery.level").ToString().Replace(",", ".");
                        // UserId is taken from the token, not from the UserId argument.
                        oLoc.UserId = Ret.ConfToken.UserSecurity.UserId;
                        oList.Add(oLoc);
                    }

                    Utilities.General.BaseCollection Colt = new Utilities.General.BaseCollection();
                    // The list is turned into a DataTable so the procedure receives all locations
                    // in a single call.
                    Colt.Add("Locations", SQLUtilities.ArrayToDatatable(oList));
                    if (!DM.ExecuteStored("pOffline_SendLocationData", Colt))
                    {
                        throw DM.LastException;
                    }

                    Ret.Success = true;
                }
                else
                {
                    Ret.LastException = new ArgumentException("Tracking module license not found");
                    Ret.Success = false;
                }
                
            }
            catch (Exception ex)
            {
                Ret.LastException = ex;
                Ret.Success = false;
            }
            return Ret.Success;
        }

        /// <summary>
        /// Stores the ping and location text on the entity, and reports a failed update through
        /// Ret.
        /// </summary>
        public static bool SendErrorData(EntityObject Entity, string Ping, string Location, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                //ErrorPing, ErrorLocation
                Entity["ErrorPing"] = Ping;
                Entity["ErrorLocation"] = Location;
                if (!Entity.Update())
                {
                    Ret.LastException = Entity.LastException;
                    Ret.Success = false;
                }
                else
                {
                    Ret.Success = true;
                }
            }
            catch (Exception ex)
            {
                Ret.LastException = ex;
                Ret.Success = false;
            }
            return Ret.Success;
        }

        /// <summary>
        /// Schema returned to devices by GetAPPDataSchema: the object's own table plus the views
        /// included for it.
        /// </summary>
        [Serializable]
        public class MobileObjectSchema
        {   
            public string ObjectName;
            public MobileTableSchema Table;
            public List<MobileTableSchema> Views;

        }

        /// <summary>
        /// A table or view name together with its columns.
        /// </summary>
        public class MobileTableSchema
        {

            public string TableName;
            public List<MobilePropertySchema> Properties;
        }

        /// <summary>
        /// One column: its name, its data type as text, and whether it is a key.
        /// </summary>
        public class MobilePropertySchema
        {
            
            public string PropertyName;
            public string DataType;
            public bool IsPrimary;
        }

        #region ERP

        /// <summary>
        /// One document entry from the device's flxDocuments array, read by System.Text.Json in
        /// SyncData. The underscore fields carry sync state as strings, except _readyToSend, which
        /// is an int and therefore has to arrive as a JSON number.
        /// </summary>
        [Serializable]
        public class MobileDocument
        {
            public string DocGuid { get; set; }
            public string ObjectName { get; set; }
            public string ObjectId { get; set; }
            public string ObjectGUID { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string CategoryId { get; set; }
            public string CreationDate { get; set; }
            public string URL { get; set; }
            public string B64 { get; set; }

            public string _isInserted { get; set; }
            public string _isUpdated { get; set; }
            public string _isDeleted { get; set; }
            public string _syncDate { get; set; }
            public int _readyToSend { get; set; }
            public string _lastSendError { get; set; }
            public string _insertDate { get; set; }
            public string _updatedDate { get; set; }
            public string _deletedDate { get; set; }
            public string _rowguid { get; set; }
        }

        /// <summary>
        /// One image entry from the device's flxImages array, with the same rules for the sync
        /// state fields as documents.
        /// </summary>
        public class MobileImage
        {
            public string ImageId { get; set; }
            public string ObjectName { get; set; }
            public string ObjectId { get; set; }
            public string ObjectGUID { get; set; }
            public string Name { get; set; }
            public string Descrip { get; set; }
            public string ImageClassId { get; set; }
            public string MainImage { get; set; }
            public string OrderNumber	 { get; set; }
            public string CreationDate	 { get; set; }
            public string URL { get; set; }

            public string B64 { get; set; }

            public string _isInserted { get; set; }
            public string _isUpdated { get; set; }
            public string _isDeleted { get; set; }
            public string _syncDate { get; set; }
            public int _readyToSend { get; set; }
            public string _lastSendError { get; set; }
            public string _insertDate { get; set; }
            public string _updatedDate { get; set; }
            public string _deletedDate { get; set; }
            public string _rowguid { get; set; }
        }

        #endregion

        /// <summary>
        /// Hands the image straight to the recognition manager with the caller's token. Any
        /// exception becomes a failed result.
        /// </summary>
        public static bool SetRecognitionImage(EntityObject Entity, string ObjectName, string ObjectId, string Name, string Base64, string ImageClassId, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                UI.ImageRecognitionManager.SetImage(ObjectName, ObjectId, Name, Base64, false, Ret.ConfToken, ImageClassId);

                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.LastException = ex;
                Ret.Success = false;
            }
            return Ret.Success;
        }

        /// <summary>
        /// Form action for the JSScript field. Without a Name the field cannot take new values.
        /// With a Name and an empty script it is filled with a template that declares the
        /// namespace, a class object and a sample myFunction. An existing script is never replaced.
        /// </summary>
        public static List<ProcessManager.FormAction> SetDefaultJSFunction(ProcessManager.FormSender aSender, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                ProcessManager.FormAction JSScript = new ProcessManager.FormAction();
                JSScript.PropertyName = "JSScript";
                JSScript.changeEnabled = true;
                // Hyphens are removed because they cannot appear in a JavaScript identifier. For
                // example, AppName sales-app with Name Orders produces salesapp.Orders.myFunction.
                string AppNameSpace = aSender.FormValues["AppName"].ToString().Replace("-", "");

                if (Util.IsBlank(aSender.FormValues["Name"]))
                {
                    JSScript.newEnabled = false;
                }
                else
                {
                    JSScript.newEnabled = true;
                    if (Util.IsBlank(aSender.FormValues["JSScript"]))
                    {
                        JSScript.changeValue = true;
                        JSScript.newValue = "\r\n" +
                            "/**\r\n* @namespace " + AppNameSpace + "\r\n*/\r\nvar " + AppNameSpace + "=" + AppNameSpace + " || {};\r\n\r\n" +
                            "/**\r\n* @class " + AppNameSpace + "." + aSender.FormValues["Name"] + "\r\n*/\r\n" + AppNameSpace + "." + aSender.FormValues["Name"] + " = " + AppNameSpace + "." + aSender.FormValues["Name"] + " || {};\r\n\r\n" +
                            "/**\r\n* Says hello world And returns the sum of two parameters.\r\n* @method myFunction\r\n* @param {number} param1 - The first param for the sum.\r\n" +
                            "* @param {number} param2 - The second param for the sum.\r\n* @return {number} - The sum of two params.\r\n*/\r\n" +
                            AppNameSpace + "." + aSender.FormValues["Name"] + ".myFunction = function (param1, param2){\r\n \t\r\n  " +
                            "\talert('Hello flexyworld!'); \r\n\r\n   return (param1 + param2);\r\n};\r\n";
                    }
                }

                Ret.Success = true;
                return new List<ProcessManager.FormAction> { JSScript };
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return null;
            }
        }
        #region BRISAVIO
        /// <summary>
        /// Loads assistant settings by id. A non-blank Defaults string is converted into key-value
        /// pairs first; otherwise null is passed. The result is stored under "Setting".
        /// </summary>
        public static bool sysOfflineGetChatGPTSetting(string SettingId, ref ProcessManager.ProcessHelper Ret, string Defaults = null)
        {
            try
            {
                OBRIVIA.Utilities.General.KeyValuePairs[] DefaultsArray = null;
                if (!Util.IsBlank(Defaults))
                {
                    DefaultsArray = Util.StringObjectToKeyValuePairs(Defaults);
                }

                Ret.Data.Add("Setting", Obrivia.BrisaVioProvider.LoadAssistantSettings(SettingId, null, DefaultsArray));
                
                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }
            return Ret.Success;
        }

        /// <summary>
        /// Deserializes the Chat JSON into assistant settings with Newtonsoft and forwards it with
        /// the messages and conversation details. The answer is stored under "Result". A null Chat
        /// makes ToString throw and the call fail.
        /// </summary>
        public static bool sysOfflineRequestChatGPT(object Chat, string  Messages, string ConversationId, string  ConversationType, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                BrisaVio.Assistant.ChatGPTAssistant ChatSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<BrisaVio.Assistant.ChatGPTAssistant>(Chat.ToString());

                Ret.Data.Add("Result", AI.RequestChatGPT(ChatSettings, Messages, ConversationId, ConversationType));

                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }
            return Ret.Success;
        }

        #endregion
    }
}
