/*
 * Manages documents attached to records of configured objects. Documents_Object_Config maps each
 * object name to its ERP table name, its key column and its download settings, and document rows
 * are found through the link table by that ERP name plus the record id. Most public methods first
 * check view, insert, update or delete rights on the owning record and the document entities, and
 * report a denial through the result's error flags instead of throwing. File contents sit on disk
 * under the PATHFICHEROS configuration value, and disk reads and writes run inside
 * Impersonate.startImpersonation. Insert, update and remove can stop partway to hand JavaScript to
 * the client, returning the last process name so the caller can call again and resume from that
 * step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Net.Mail;
using System.Web;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.pelleNo;
using OBRIVIA.Localization;
using OBRIVIA.Mails;
using OBRIVIA.Models.ui;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using OBRIVIA.Security;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;


namespace OBRIVIA.UI
{
    /// <summary>
    /// Every member is static, so callers never create an instance; the only state shared between
    /// calls is the insert lock.
    /// </summary>
    public class DocumentManager_ERP : IDocumentManager
    {
        /// <summary>
        /// Process-wide lock around the document insert in SetDocument, so two uploads in the same
        /// process never run that Insert call at the same time.
        /// </summary>
        static object InsertDocumentERPLock = new object();

        /// <summary>
        /// Doubles each single quote so a caller's value stays inside the quoted SQL literal it is
        /// placed into, for example O'Brien becomes O''Brien; null comes back as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value?.Replace("'", "''");
        }

        #region Métodos sobreescritos
        /// <summary>
        /// Zips every file linked to one record into a uniquely named archive in the custom
        /// downloads folder, and returns JavaScript that opens a one-time download link for it.
        /// </summary>
        public static DocumentManagerControllerModel.DocumentResult DownloadAllDocuments(string objectName, string objectId, string additionalWhere = null, string categoryId ="")
        {

           

            DocumentManagerControllerModel.DocumentResult _result = new DocumentManagerControllerModel.DocumentResult();
            EntityCollection DocumentsObjects;
            string folder;
            string name;
          

            Impersonate imp = new Impersonate();

            try
            {
                

                // The config row supplies the record's key column name and its ERP table name,
                // which are used to build the next two filters.
                EntityObject currentObject = new EntityObject("Documents_Object_Config", "ObjectName = '" + SqlEscape(objectName) + "'", GlobalVars.ConfToken);
                EntityObject dataObject1 = new EntityObject(objectName, currentObject["ObjectPK"] + " = '" + SqlEscape(objectId) + "'", GlobalVars.ConfToken);
                // A user who cannot see the owning record gets both error flags and no archive.
                if (!dataObject1.CanView)
                {
                    _result.documentError = true;
                    _result.permissionError = true;
                    return _result;
                }
                
                // additionalWhere, when given, is appended as raw SQL inside parentheses;
                // categoryId is only used when additionalWhere is blank, so the two filters never
                // combine.
                string additionalWhere1 = "Documentos_Tablas_LORNEVAN.IdDoc = '" + SqlEscape(objectId) + "' AND Documentos_Tablas_LORNEVAN.Tabla = '" + currentObject["ERPObjectName"] + "'";
                if (!Util.IsBlank(additionalWhere))
                {
                    additionalWhere1 = additionalWhere1 + " AND (" + additionalWhere + ")";
                }
                else if (!string.IsNullOrEmpty(categoryId))
                {
                    additionalWhere1 = additionalWhere1 + $" AND (Documents_Objects.DocGuid IN (Select DocGuid From Documents Where Documents.CategoryId = '{SqlEscape(categoryId)}'))";
                }
                DocumentsObjects = new EntityCollection("RENRAVIA_Documentos_Tablas", additionalWhere1, GlobalVars.ConfToken);

                folder = GlobalVars.ConfToken.MapDocumentPath("~\\" + "custom" + "\\" + "downloads" + "\\");
                // Date, time and a 32-character GUID in the name keep simultaneous downloads from
                // overwriting one another, for example
                // DocumentsDownload_<yyyyMMdd>_<HHmmss>_<guid>.zip.
                name = "DocumentsDownload_" + System.DateTime.Now.ToString("yyyyMMdd") + "_" + System.DateTime.Now.ToString("HHmmss") + "_" + Guid.NewGuid().ToString("N") + ".zip";

                // startImpersonation returns object, so the lambda's result is cast back to
                // DocumentResult.
                return (DocumentManagerControllerModel.DocumentResult)imp.startImpersonation(() =>
                {
                    using (MemoryStream mem = new MemoryStream())
                    {
                        // leaveOpen is true so the memory stream stays usable after the archive is
                        // disposed; disposing the archive first is what writes the zip's central
                        // directory, so the copy below has to happen after this block.
                        using (ZipArchive arc = new ZipArchive(mem, ZipArchiveMode.Create, true))
                        {
                            foreach (EntityObject doc in DocumentsObjects)
                            {
                                // One unreadable document aborts the whole download: the early
                                // return leaves both using blocks before anything is written to
                                // disk.
                                if (!doc.CanView)
                                {
                                    _result.documentError = true;
                                    _result.permissionError = true;
                                    return _result;
                                }
                                // GetDocumentPath checks the rights again and runs a fresh query
                                // for each document, then returns the mapped path of that
                                // document's first revision by Orden.
                                string path = GetDocumentPath(objectName, objectId, doc["Id"].ToString());
                                // Links whose file is not on disk are skipped silently, so the
                                // archive can hold fewer entries than there are linked documents,
                                // or none at all.
                                if (System.IO.File.Exists(path))
                                {
                                    ZipFileExtensions.CreateEntryFromFile(arc, path, Path.GetFileName(path));
                                }
                            }
                        }
                        Directory.CreateDirectory(folder);
                        using (var fileStream = new FileStream(folder + name, FileMode.Create))
                        {
                            // The stream's position is at the end after writing the zip, so it
                            // must be rewound before copying or nothing would be written.
                            mem.Seek(0, SeekOrigin.Begin);
                            mem.CopyTo(fileStream);
                        }
                    }

                    // DeleteAfterDownload means the archive on disk only lasts until the link is
                    // used.
                    Download download = new Download() { Path = folder + name, DeleteAfterDownload = true };
                    // The "~" prefix is removed from the link so window.open receives a path the
                    // browser can resolve.
                    _result.javacode = string.Format("window.open('{0}')", download.GetLink().Replace("~", ""));
                    _result.documentError = false;
                    return _result;
                });
            }
            catch (Exception ex)
            {
                // The error is logged with the user and the record before it is wrapped, so the
                // caller only sees the generic localized message.
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Error, "DocumentManager", objectName, objectId, "ConfConnectionString", "DownloadAllDocumentsERP", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(ex, "Error downloading all documents.", LocalizedException.SeverityTypes.Alert);
            }
        }

        /// <summary>
        /// Builds the full disk path of a stored file name by joining the PATHFICHEROS setting with
        /// the folder that dbo.DamePathFicheros returns for that name. A missing setting makes
        /// ToString throw, and that error is wrapped like any other.
        /// </summary>
        private static string GetPathFromName(DataManager dm, string name)
        {
            try
            {
                return dm.GetValue(string.Format("select top 1 Valor+dbo.DamePathFicheros('{0}') from lornevan_configuracion where parametro='PATHFICHEROS'", SqlEscape(name)), null).ToString();
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error getting path", LocalizedException.SeverityTypes.Alert);
            }
        }

        /// <summary>
        /// Maps a file extension, given without its dot, to its Origen category from
        /// Documentos_Tipo, and falls back to "Fichero" when nothing matches or the query fails, so
        /// an upload never stops at this step.
        /// </summary>
        private static string GetTypeFromExtension(DataManager dm, string DocumentType)
        {
            object result;
            try
            {
                result = dm.GetValue($"Select Origen from Documentos_Tipo Where extension='{SqlEscape(DocumentType)}'", null);
                if (Util.IsBlank(result))
                {
                    result = "Fichero";
                }
            }
            catch (Exception)
            {
                result = "Fichero";
            }
            return result.ToString();
        }
        /// <summary>
        /// Returns every document category ordered by description, optionally narrowed by a raw SQL
        /// filter added through SQLUtilities.AddWhere.
        /// </summary>
        public static DocumentManagerControllerModel.CategoryResult[] GetCategories(string filter)
        {

            DocumentManagerControllerModel.CategoryResult[] categories;
            int counter = 0;
            try
            {
                DataManager dm = new DataManager("DataConnectionString", false, null, null, null);
                string strSQLCommand = "SELECT IdClasificacion,Descrip from Documentos_Clasificacion ORDER BY Documentos_Clasificacion.Descrip ASC";
                // Starts as an empty array, so a query that returns no rows yields a zero-length
                // result and not null.
                categories = new DocumentManagerControllerModel.CategoryResult[0];

                if (!Util.IsBlank(filter))
                {
                    strSQLCommand = SQLUtilities.AddWhere(strSQLCommand, filter);

                }
                DataTable dt = dm.DataTable(strSQLCommand, null);
                foreach (DataRow item in dt.Rows)
                {
                    DocumentManagerControllerModel.CategoryResult category = new DocumentManagerControllerModel.CategoryResult() { categoryId = item["IdClasificacion"].ToString(), category = item["Descrip"].ToString() };
                    // The array grows by one slot per row. When counter is 2, the old array has 2
                    // items, a new array of 3 is made, Math.Min(3, 2) copies the 2 old items, and
                    // the new category goes into index 2.
                    DocumentManagerControllerModel.CategoryResult[] new_categories = new DocumentManagerControllerModel.CategoryResult[0];
                    new_categories = categories;
                    categories = new DocumentManagerControllerModel.CategoryResult[counter + 1];
                    if (new_categories != null)
                    {
                        System.Array.Copy(new_categories, categories, Math.Min((counter + 1), new_categories.Length));
                    }
                    categories.SetValue(category, counter);
                    counter++;
                }


                return categories;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Alert);
            }
        }
        /// <summary>
        /// Lists the documents linked to one record as download-ready results, narrowed to one
        /// document, a raw filter or a category.
        /// </summary>
        public static DocumentManagerControllerModel.DocumentResult[] GetDocument(string objectId, string objectName, string docGuid = null, string additionalWhere = null, string categoryId = "")
        {
            try
            {
                EntityObject _doc = new EntityObject("RENRAVIA_Documento_Tabla", GlobalVars.ConfToken);
                 EntityObject _object1 = new EntityObject("Documents_Object_Config", "ObjectName = '" + SqlEscape(objectName) + "'", GlobalVars.ConfToken);
                 EntityObject dataObject = new EntityObject(objectName, _object1["ObjectPK"] + " = '" + SqlEscape(objectId) + "'", GlobalVars.ConfToken);
                List<DocumentManagerControllerModel.DocumentResult> _documents = new List<DocumentManagerControllerModel.DocumentResult>();

                // Needs both the right to view link rows and the right to view the owning record;
                // otherwise it returns a one-item array that carries only the error flags.
                if (!_doc.CanViewCollection || !dataObject.CanView )
                {
                    _documents.Add(new DocumentManagerControllerModel.DocumentResult() {
                        permissionError = true,
                        documentError = true
                    });
                    return _documents.ToArray();
                }

                string AdditionalWhere = "(Documentos_Tablas_LORNEVAN.IdDoc = '" + SqlEscape(objectId) + "' AND Documentos_Tablas_LORNEVAN.Tabla = '" + _object1["ERPObjectName"] + "')";
                // The filters take priority in order: a docGuid wins over additionalWhere, which
                // wins over categoryId, and only one of them is appended.
                if (!Util.IsNull(docGuid))
                {
                    AdditionalWhere = AdditionalWhere + " AND (Documentos_Tablas_LORNEVAN.Id = '" + SqlEscape(docGuid) + "')";
                }
                else if (!Util.IsBlank(additionalWhere))
                {
                    AdditionalWhere = AdditionalWhere + " AND (" + additionalWhere + ")";
                }
                else if (!string.IsNullOrEmpty(categoryId))
                {
                    AdditionalWhere = AdditionalWhere + $" AND (Documentos_Tablas_LORNEVAN.Id IN (Select Id From Documentos_LORNEVAN Where Documentos_LORNEVAN.IdClasificacion = '{SqlEscape(categoryId)}'))";
                }


                foreach (DataRow item in new EntityCollection("RENRAVIA_Documentos_Tablas", AdditionalWhere, GlobalVars.ConfToken).GetDataView("vNet_Documents").Rows)
                {
                    // Only rows whose Orden is "1" produce a result, so each document shows up
                    // once however many rows the view returns for it.
                    if (item["Orden"].ToString() == "1") { _documents.Add(
                            new DocumentManagerControllerModel.DocumentResult() {
                                docGuid = item["Id"].ToString(),
                                name = item["Nombre"].ToString(),
                                creationDate = Convert.ToDateTime(item["FechaDocumento"]),
                                category = item["Clasificacion"].ToString(),
                                categoryId = item["IdClasificacion"].ToString(),
                                description = item["Descrip"].ToString(),
                                origin = item["Origen"].ToString(),
                                iconClass = item["CssClass"].ToString(),
                                documentType = item["OrigenName"].ToString(),
                                path = GlobalVars.ConfToken.MapDocumentPath(item["FilePath"].ToString()),
                                downloadLink = GlobalVars.ConfToken.MapDocumentPath(item["DownloadLink"].ToString()),
                                DownloadDbName = System.Convert.ToBoolean(_object1["DownloadBDName"]),
                                DbName = !item["DownloadLink"].ToString().Contains(".") ? item["Nombre"].ToString() : item["Nombre"].ToString().EndsWith(item["DownloadLink"].ToString().Substring(item["DownloadLink"].ToString().LastIndexOf(".")), StringComparison.OrdinalIgnoreCase) ?  item["Nombre"].ToString() : item["Nombre"].ToString() + item["DownloadLink"].ToString().Substring(item["DownloadLink"].ToString().LastIndexOf("."))

                            });
                        // extension is only set when the link contains a dot, and it includes the
                        // dot itself.
                        if (item["DownloadLink"].ToString().Contains("."))
                        {
                            _documents.Last().extension = item["DownloadLink"].ToString().Substring(item["DownloadLink"].ToString().LastIndexOf("."));
                        }
                           
                        // The download name is only filled when the config's DownloadBDName is
                        // true; a blank Name is passed otherwise.
                        var _download = new Download() {
                            Path = item["DownloadLink"].ToString(),
                            DeleteAfterDownload = false,
                            ExpiredDate = DateTime.Now.AddHours(1),
                            Name = System.Convert.ToBoolean(_object1["DownloadBDName"]) ? item["Nombre"].ToString().EndsWith(_documents.Last().extension, StringComparison.OrdinalIgnoreCase) ? item["Nombre"].ToString() : item["Nombre"].ToString() + _documents.Last().extension : ""
                        };
                        
                        // Both path and downloadLink are replaced by the expiring link, so the
                        // mapped paths set above never reach the caller.
                        _documents.Last().downloadLink = _download.GetLink();
                        _documents.Last().path = _download.GetLink();
                    }
                }

                return _documents.ToArray();                
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Alert);
            }
        }

        /// <summary>
        /// Resolves the mapped disk path of a document linked to a record, taking the first row by
        /// Orden. Both a missing document and missing rights throw, and the outer catch wraps that
        /// exception again.
        /// </summary>
        public static string GetDocumentPath(string objectName, string objectId, string docGuid)
        {

            try
            {
                 EntityObject dataObject = new EntityObject("RENRAVIA_Documento_Tabla", GlobalVars.ConfToken);
                 EntityObject _object1 = new EntityObject("Documents_Object_Config", "ObjectName = '" + SqlEscape(objectName) + "'", GlobalVars.ConfToken);
                 EntityObject dataObject1 = new EntityObject(objectName, _object1["ObjectPK"] + " = '" + SqlEscape(objectId) + "'", GlobalVars.ConfToken);
                if (dataObject.CanViewCollection && dataObject1.CanView )
                {
                    string additionalWhere1 = "Documentos_Tablas_LORNEVAN.IdDoc = '" + SqlEscape(objectId) + "' AND Documentos_Tablas_LORNEVAN.Tabla = '" + _object1["ERPObjectName"] + "'";
                    additionalWhere1 = additionalWhere1 + " AND Documentos_Tablas_LORNEVAN.Id = '" + SqlEscape(docGuid) + "'"; 
                    DataView dv = new DataView(new EntityCollection("RENRAVIA_Documentos_Tablas", additionalWhere1, GlobalVars.ConfToken).GetDataView("vNet_Documents"));
                    // Sorting by Orden makes dv[0] the lowest-ordered row for the document.
                    dv.Sort = "Orden";
                    if (dv.Count > 0)
                    {
                        return GlobalVars.ConfToken.MapDocumentPath(dv[0]["DownloadLink"].ToString());
                    }
                    else
                    {
                        throw new LocalizedException("Can't find current document to document", LocalizedException.SeverityTypes.Alert);
                    }
                }
                else
                {
                    throw new LocalizedException("Can't access to document", LocalizedException.SeverityTypes.Alert);
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Alert);
            }
        }

        /// <summary>
        /// Adds one link row between an existing document and a record, with no rights check in
        /// this method. Tabla stores objectName exactly as passed, while the lookups in this class
        /// filter Tabla by the config's ERPObjectName, so they only find this link when the caller
        /// passes that value.
        /// </summary>
        public static void LinkDocument(string docGuid, string objectName, string objectId)
        {
            try
            {
                
                EntityObject dataObject = new EntityObject("RENRAVIA_Documento_Tabla", GlobalVars.ConfToken);
                dataObject["Id"] = docGuid;
                dataObject["Tabla"] = objectName;
                dataObject["IdDoc"] = objectId;
                // Insert's false result is turned into its LastException, so the catch handles
                // every failure through ThrowLocalizedException.
                if (!dataObject.Insert(true))
                {
                    throw dataObject.LastException;
                }
            }
            catch (Exception ex)
            {
                LocalizedException.ThrowLocalizedException(ex, LocalizedException.SeverityTypes.Alert);
            }
        }

        /// <summary>
        /// Removes a document's link to a record and deletes its revision files, running the
        /// configured before and after delete process chains around the deletion. It can stop and
        /// return JsCode so the client runs that code and calls again.
        /// </summary>
        public static DocumentManagerControllerModel.RemoveDocument RemoveDocument(string docGuid, string objectName, string objectId, string lastProcessName = null, string lastAfterProcessName = null)
        {

            Impersonate imp = new Impersonate();
            

            try
            {
                
                EntityObject _object1 = new EntityObject("Documents_Object_Config", "ObjectName = '" + SqlEscape(objectName) + "'", GlobalVars.ConfToken);
                // dataObject is the link row that gets deleted and receives the after-delete
                // chain; dataObject2 is the document row, which supplies the settings and receives
                // the before-delete chain.
                EntityObject dataObject = new EntityObject("RENRAVIA_Documento_Tabla", "Documentos_Tablas_LORNEVAN.Id ='" + SqlEscape(docGuid) + "' AND Documentos_Tablas_LORNEVAN.Tabla ='" + _object1["ERPObjectName"] + "' AND Documentos_Tablas_LORNEVAN.IdDoc ='" + SqlEscape(objectId) + "'", GlobalVars.ConfToken);
                EntityObject dataObject2 = new EntityObject("RENRAVIA_Documento", "Documentos_LORNEVAN.Id ='" + SqlEscape(docGuid) + "'", GlobalVars.ConfToken);
                var result = new DocumentManagerControllerModel.RemoveDocument();

                if (!dataObject.CanDelete) {
                    result.documentError = true;
                    result.permissionError = true;
                    return result;
                }
                ObjectSettings objCfg = dataObject2.Configuration;
                // The before phase only runs on a call without lastAfterProcessName, either the
                // first call or one resuming the before chain. It needs a BeforeDelete chain with
                // a Standard or ERPStoredProcedure insert type, or a DeleteProcessName.
                if (Util.IsBlank(lastAfterProcessName) && ((!Util.IsBlank(objCfg.BeforeDelete) && (objCfg.InsertType == ObjectSettings.eUpdateType.Standard | objCfg.InsertType == ObjectSettings.eUpdateType.ERPStoredProcedure)) || !Util.IsBlank(objCfg.DeleteProcessName)))
                {

                    ProcessManager.ProcessHelper ph;
                    ProcessManager pr;

                    if (Util.IsBlank(objCfg.DeleteProcessName)) {
                        pr = new ProcessManager(objCfg.BeforeDelete, GlobalVars.ConfToken);
                        ph = pr.runProcessChain(dataObject2, null, lastProcessName);
                    } else {
                        pr = new ProcessManager(objCfg.DeleteProcessName, GlobalVars.ConfToken);
                        // With DeleteProcessName set, the chain starts at the step after
                        // lastProcessName and runs until DeleteProcessName itself, so only the
                        // steps before the delete run here.
                        ph = pr.runProcessChainFromUntil(dataObject2, null, pr.getNextProcess(lastProcessName), objCfg.DeleteProcessName);
                    }

                    // A failed chain is reported as a permission error and nothing is deleted.
                    if (!ph.Success)
                    {
                        result.permissionError = true;
                        return result;
                     }
                    else
                    {
                        // Returned JavaScript pauses the removal; the caller runs it and calls
                        // again with LastProcessName so the chain continues from there.
                        if (!Util.IsBlank(ph.JSCode))
                        {
                            result.LastProcessName = ph.LastProcessName;
                            result.JsCode = ph.JSCode;
                            return result;
                        }
                    }
                }

                // A call resuming the after phase skips the delete and the file cleanup, because
                // both already ran on an earlier call.
                if (Util.IsBlank(lastAfterProcessName))
                {
                    if (!dataObject.Delete(true))
                    {
                        result.documentError = true;
                        return result;
                    }

                    // Every revision row of the document gives one disk path, built the same way
                    // as in GetPathFromName, and the file at each path is removed.
                    DataTable listado = dataObject.DataManager.DataTable(string.Format("select (select top 1 Valor from lornevan_configuracion where parametro='PATHFICHEROS')+dbo.DamePathFicheros(Documento) as DownloadLink from Documentos_Documento_LORNEVAN where Id='{0}'", SqlEscape(docGuid)), null);
                    imp.startImpersonation(() =>
                    {
                        foreach (DataRow r in listado.Rows)
                        {
                            string oldpath = r["DownloadLink"].ToString();
                            // Blank paths and files already gone are skipped, so running the
                            // cleanup twice does not fail.
                            if (!Util.IsBlank(oldpath))
                            {
                                if (System.IO.File.Exists(oldpath))
                                {
                                    System.IO.File.Delete(oldpath);
                                }
                            }
                        }
                        return true;
                    });
                }


                // The after phase runs when an AfterDelete chain with a Standard or
                // ERPStoredProcedure update type is set, or a DeleteProcessName is set.
                if ((!Util.IsBlank(objCfg.AfterDelete) && (objCfg.UpdateType == ObjectSettings.eUpdateType.Standard || objCfg.UpdateType == ObjectSettings.eUpdateType.ERPStoredProcedure)) || !Util.IsBlank(objCfg.DeleteProcessName))
                {

                    ProcessManager.ProcessHelper ph;
                    ProcessManager pr;

                    if (Util.IsBlank(objCfg.DeleteProcessName))
                    {
                        pr = new ProcessManager(objCfg.AfterDelete, GlobalVars.ConfToken);
                        ph = pr.runProcessChain(dataObject, null, lastAfterProcessName);
                    }
                    else
                    {
                        pr = new ProcessManager(objCfg.DeleteProcessName, GlobalVars.ConfToken);
                        string nextproc = null;
                        // On the first pass the after chain starts at the step following
                        // DeleteProcessName; when resuming, it starts at the step following
                        // lastAfterProcessName.
                        if (Util.IsBlank(lastAfterProcessName))
                        {
                            nextproc = pr.getNextProcess(objCfg.DeleteProcessName);
                        }
                        else
                        {
                            nextproc = pr.getNextProcess(lastAfterProcessName);
                        }
                        if (!Util.IsBlank(nextproc))
                        {
                            ph = pr.runProcessChainFromUntil(dataObject, null, nextproc);
                        }
                        else
                        {

                            // No steps left means the after phase counts as successful.
                            ph = new ProcessManager.ProcessHelper();
                            ph.Success = true;
                        }
                    }
                    // The deletion has already happened at this point, so a failing after chain
                    // only sets permissionError on the returned result.
                    if (!ph.Success)
                    {
                        result.permissionError = true;

                    }
                    else
                    {
                        if (!Util.IsBlank(ph.JSCode))
                        {
                            result.LastAfterProcessName = ph.LastProcessName;
                            result.JsCode = ph.JSCode;
                        }
                    }

                    
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Alert);
            }

        }
        /// <summary>
        /// Emails documents linked to a record: attachments is a comma-separated list of document
        /// ids, each one resolved to its disk path and attached under its file name.
        /// </summary>
        public static DocumentManagerControllerModel.DocumentResult SendSelectedDocuments(string objectName, string objectId, string attachments, string mailTo, string mailSubject, string mailBody, object CC = null)
        {
            try
            {

                EntityObject _object2;
                EntityObject _object1;
                
                var result = new DocumentManagerControllerModel.DocumentResult();

                List<Attachment> attach = new List<Attachment>();

                // A blank list still sends the mail, just with no attachments.
                if (!Util.IsBlank(attachments))
                {
                    foreach (string guid in attachments.Split(','))
                    {
                        _object1 = new EntityObject("Documents_Object_Config", "ObjectName = '" + SqlEscape(objectName) + "'", GlobalVars.ConfToken);
                        _object2 = new EntityObject("RENRAVIA_Documento_Tabla", "Documentos_Tablas_LORNEVAN.Id ='" + SqlEscape(guid) + "' AND Documentos_Tablas_LORNEVAN.Tabla ='" + _object1["ERPObjectName"] + "' AND Documentos_Tablas_LORNEVAN.IdDoc ='" + SqlEscape(objectId) + "'", GlobalVars.ConfToken);
                        // GetDocumentPath checks the rights for each id, so one inaccessible
                        // document stops the whole send.
                        string path = GetDocumentPath(objectName, objectId, _object2["Id"].ToString());
                        
                        try
                        {
                            attach.Add(new Attachment(path.ToString()) { Name = System.IO.Path.GetFileName(path).ToString() });
                        }
                        catch (Exception ex)
                        {
                            throw new InvalidOperationException("Error in attacment", ex);
                        }
                    }
                }

                // The body is passed for both body arguments of the template mail, and CC is
                // turned to text only when it is given.
                if (!Mail.SendTemplateMail(mailTo.ToString(), mailSubject.ToString(), mailBody.ToString(), mailBody.ToString(), "", attach, null, null, null, null, (CC != null ? CC.ToString() : null) , "", null))
                {
                    result.documentError = true;
                    // A false result from sending becomes an exception; the outer catch logs it
                    // and rethrows it with the generic send error.
                    throw new LocalizedException("No se ha podido enviar el correo", LocalizedException.SeverityTypes.Alert);
                }

                result.documentError = false;

                return result;

            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Error, "DocumentManager", objectName, objectId, "confconnectionstring", "sendSelectedDocumentsERP", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);

                throw new LocalizedException(ex, "Error sending document.", LocalizedException.SeverityTypes.Alert);
            }
        }

        /// <summary>
        /// Uploads a base64 file for a record. It checks rights, extension and size, inserts the
        /// document, its first revision and its link in one transaction, writes the file to disk,
        /// and returns an expiring download link. Process chains can pause it so the client can run
        /// JavaScript and resume.
        /// </summary>
        public static DocumentManagerControllerModel.DocumentResult SetDocument(string objectName, string objectNameERP, string objectId, string documentName, string documentType, string base64, string cloudId, string cloudLink, string downloadLink, string docAction, string defaultCategory, bool partialUpload, bool ignoreIfExists = false, object confToken = null, string categoryId = "", string lastProcessName = null, string lastAfterProcessName = null, double? FileSizeBytes = null)
        {

            Impersonate imp = new Impersonate();


            DataManager tran = null;
            try
            {
                // confToken is passed as dynamic, so the EntityObject constructor overload is
                // picked at run time from the token's real type.
                EntityObject _object = new EntityObject("RENRAVIA_Documento", (dynamic)confToken);
                EntityObject _object1 = new EntityObject("Documents_Object_Config", "ObjectName = '" + SqlEscape(objectName) + "'", (dynamic)confToken);
                EntityObject dataObject1 = new EntityObject( objectName, _object1["ObjectPK"] + " = '" + SqlEscape(objectId) + "'", (dynamic)confToken);
                DocumentManagerControllerModel.DocumentResult result = new DocumentManagerControllerModel.DocumentResult();

                // tran is the document entity's own DataManager, and the revision and link rows
                // are created on it, so all three inserts share its transaction.
                tran = _object.DataManager;

                if (!_object.CanInsert || !dataObject1.CanView)
                {
                    result.documentError = true;
                    result.permissionError = true;
                    return result;
                }

                // Obtenemos los formatos aceptados
    

                string strAcceptedExtensions = Convert.ToString(_object1.DataManager.GetValue($"SELECT Extensions.Extensions FROM Documents_Objects_Config INNER JOIN Extensions ON Documents_Objects_Config.ExtensionId = Extensions.ExtensionId WHERE ObjectName = '{SqlEscape(objectName)}';", null));
                // Extensions are stored separated by "|". Both sides are lowercased, so with
                // ".pdf|.docx" a file named "Report.PDF" gives ".pdf" and passes; ".*" accepts any
                // extension.
                string[] acceptedExtensions = strAcceptedExtensions.ToLower().Split('|');
                // A name without a dot makes LastIndexOf return -1, and Substring throws; the
                // outer catch wraps that error.
                string extension = documentName.Substring(documentName.LastIndexOf(".")).ToLower();

                if (!acceptedExtensions.Contains(extension) && strAcceptedExtensions != ".*")
                    throw new LocalizedException("File extension not accepted.", LocalizedException.SeverityTypes.Alert);

                if (File.IsServerExecutable(documentName))
                {
                    throw new LocalizedException("You cannot upload a file with a server executable extension", LocalizedException.SeverityTypes.Alert);
                }

                
                if (!Util.IsBlank(_object1["MaximumSize"]))
                {
                    // The size is in megabytes. Without FileSizeBytes it is estimated from the
                    // base64 text at 3 bytes per 4 characters, so 4,194,304 characters is
                    // 3,145,728 bytes, or 3 MB, which fails a MaximumSize of "2".
                    var tamaño = !Util.IsBlank(FileSizeBytes) ? FileSizeBytes / (1024 * 1024) : (base64.Length * 3.0 / 4.0) / (1024 * 1024);

                    if(tamaño > int.Parse(_object1["MaximumSize"].ToString()))
                    {
                        throw new Exception(new Translator().Translate("The file size exceeds the maximum allowed.", eTranslation_Areas.General) + " (" + _object1["MaximumSize"].ToString() + " MB)"); ;
                    }
                }

                // Insertamos el documento
                string ext = documentName.Substring(documentName.LastIndexOf(".") + 1);

                _object["Nombre"] = documentName;
                // ext has no leading dot, which is the form GetTypeFromExtension looks up.
                _object["Origen"] = GetTypeFromExtension(tran, ext);
                _object["FechaDocumento"] = DateTime.Now;
                // An explicit categoryId wins over defaultCategory; if both are blank, no category
                // is set.
                if (!Util.IsBlank(categoryId))
                {
                    _object["IdClasificacion"] = categoryId;
                } else if (!Util.IsBlank(defaultCategory))
                {
                    _object["IdClasificacion"] = defaultCategory;
                }
                // The transaction starts before the document insert, so the later rows and the
                // commit are all covered by it.
                tran.BeginTrans();
                var inserted = false;
                lock (InsertDocumentERPLock)
                {
                    inserted = _object.Insert(true, lastProcessName, lastAfterProcessName);
                }
                // The insert error is wrapped with its own message, then wrapped again by the
                // outer catch.
                if (!inserted) throw new LocalizedException(_object.LastException, "Error insertando el documento", LocalizedException.SeverityTypes.Alert);
                
                // A before-insert process that returns JavaScript ends the call here, with the
                // process name needed to resume; the transaction has not been committed, so the
                // finally block rolls it back.
                if (!Util.IsBlank(_object.LastReturnvalues.JSCode) && !Util.IsBlank(_object.LastReturnvalues.LastProcessName))
                {
                    
                    result.lastProcessName = _object.LastReturnvalues.LastProcessName;
                    result.jsCode = _object.LastReturnvalues.JSCode;
                    return result;
                }

                // The revision row, the link row and the file are only created on a call without
                // lastAfterProcessName; a call resuming the after chain returns only the process
                // output.
                if (Util.IsBlank(lastAfterProcessName))
                {
                    // Insertamos en Documentos_Documento
                    var _object1_1_1 = new EntityObject("RENRAVIA_Documento_Documento", (dynamic)confToken, tran);
                    // The stored file name is the document id plus revision 1.0, for example id
                    // 123 and ext "pdf" give "123_1_0.pdf".
                    string fileName = _object["Id"] + "_1_0." + ext;
                    _object1_1_1["Id"] = _object["Id"];
                    _object1_1_1["Revision_Entero"] = "1";
                    _object1_1_1["Cerrado"] = true;
                    _object1_1_1["Revision_Decimal"] = "0";
                    _object1_1_1["Documento"] = fileName;
                    if (!_object1_1_1.Insert(true)) throw new LocalizedException(_object1_1_1.LastException, "Error insertando el fichero", LocalizedException.SeverityTypes.Alert);

                    // Insertamos en Documentos_Tablas
                    var _object1_2 = new EntityObject("RENRAVIA_Documento_Tabla", (dynamic)confToken, tran);

                    _object1_2["Id"] = _object["id"];
                    _object1_2["Tabla"] = objectNameERP;
                    _object1_2["IdDoc"] = objectId;
                    if (!_object1_2.Insert(true)) throw new LocalizedException(_object1_2.LastException, "Error vinculando el documento", LocalizedException.SeverityTypes.Alert);


                    // The target path comes from the same PATHFICHEROS lookup that RemoveDocument
                    // uses to find files, so deletion finds what was written here.
                    string path = GetPathFromName(tran, fileName);
                    try
                    {
                        var folder = path.Substring(0, path.LastIndexOf("\\") + 1);
                        // The base64 is decoded before impersonation starts, so invalid input
                        // fails before any folder is created.
                        var stream = Convert.FromBase64String(base64);
                        imp.startImpersonation(() => {
                            if (!Directory.Exists(folder))
                            {
                                Directory.CreateDirectory(folder);
                            }
                            System.IO.File.WriteAllBytes(path, stream);
                            return true;
                        });

                    }
                    catch (Exception ex)
                    {
                        throw new LocalizedException(ex, "Error escribiendo el fichero en disco", LocalizedException.SeverityTypes.Alert);
                    }

                    // The commit is reached only after the file is written; any exception before
                    // it leaves the rollback to the finally block.
                    if (tran.InTrans)
                    {
                        tran.CommitTrans();
                    }
                    var _download = new Download()
                    {
                        Path = path,
                        DeleteAfterDownload = false,
                        ExpiredDate = DateTime.Now.AddHours(1),
                        Name = System.Convert.ToBoolean(_object1["DownloadBDName"]) ? documentName : ""
                    };

                    result.downloadLink = _download.GetLink();
                    result.path = _download.GetLink();
                    result.name = documentName;
                    result.documentType = documentType;
                    // docGuid comes from the revision row, whose Id was copied from the new
                    // document's Id.
                    result.docGuid = _object1_1_1["Id"].ToString();
                    result.creationDate = Convert.ToDateTime(_object["FechaDocumento"]);
                    result.categoryId = _object["IdClasificacion"].ToString();
                    result.origin = _object["Origen"].ToString();
                    result.iconClass = "fa fa-file-o";
                    result.mode = _object1["TypeId"].ToString();


            }

                // JavaScript returned by the after-insert process is passed back with its process
                // name, so the caller can resume the after chain with lastAfterProcessName.
                if (!Util.IsBlank(_object.LastReturnvalues.JSCode))
                {
                    result.lastAfterProcessName = _object.LastReturnvalues.LastAfterProcessName;
                    result.jsCode = _object.LastReturnvalues.JSCode;
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Alert);
            }
            finally
            {
                // Rolls back any transaction still open on exit, whether the method returned early
                // or threw.
                if (tran != null && tran.InTrans)
                {
                    tran.RollbackTrans();
                }

            }
        }
        /// <summary>
        /// Updates a document's name, description and category after checking three rights: viewing
        /// the owning record, updating the link row and updating the document. Process chains may
        /// return JavaScript together with both process names for resuming.
        /// </summary>
        public static DocumentManagerControllerModel.DocumentResult UpdateDocument(string docGuid, string objectName, string objectId, string name, string description, string categoryId, string lastProcessName = null, string LastAfterProcessName = null)
        {
            EntityObject _object;
            try
            {
                var result = new DocumentManagerControllerModel.DocumentResult();

                 EntityObject objContAdco = new EntityObject();
                 _object = new EntityObject("Documents_Object_Config", "ObjectName = '" + SqlEscape(objectName) + "'", GlobalVars.ConfToken);
                 EntityObject dataObject1 = new EntityObject("RENRAVIA_Documento", "Documentos_LORNEVAN.Id ='" + SqlEscape(docGuid) + "'", GlobalVars.ConfToken);
                 EntityObject dataObject = new EntityObject("RENRAVIA_Documento_Tabla", "Documentos_Tablas_LORNEVAN.Id ='" + SqlEscape(docGuid) + "' AND Documentos_Tablas_LORNEVAN.Tabla ='" + _object["ERPObjectName"] + "' AND Documentos_Tablas_LORNEVAN.IdDoc ='" + SqlEscape(objectId) + "'", GlobalVars.ConfToken);
                EntityObject dataObject2 = new EntityObject( objectName, _object["ObjectPK"] + " = '" + SqlEscape(objectId) + "'", GlobalVars.ConfToken);

                var viewogres = dataObject2.CanView;
                var editDocOb = dataObject.CanUpdate;
                var editdoc = dataObject1.CanUpdate;

                if (editDocOb && editdoc && viewogres)
                {
                    
                    // The document is loaded again before the fields are changed, so the update
                    // starts from a new instance.
                    dataObject1 = new EntityObject("RENRAVIA_Documento", "Documentos_LORNEVAN.Id ='" + SqlEscape(docGuid) + "'", GlobalVars.ConfToken);
                    dataObject1["Nombre"] = name;
                    dataObject1["Descrip"] = description;
                    // categoryId is assigned even when it is blank, so the call always overwrites
                    // the stored category.
                    dataObject1["IdClasificacion"] = categoryId;

                    // Update false is reported as documentError without a permission flag, so the
                    // caller can tell it apart from a denial.
                    if (dataObject1.Update(true,lastProcessName,LastAfterProcessName))
                    {
                        if (!Util.IsBlank(dataObject1.LastReturnvalues.JSCode))
                        {

                            result.lastProcessName = dataObject1.LastReturnvalues.LastProcessName;
                            result.lastAfterProcessName = dataObject1.LastReturnvalues.LastAfterProcessName;
                            result.jsCode = dataObject1.LastReturnvalues.JSCode;
                        }

                        return result;

                    }
                    else
                    {
                        result.documentError = true;
                        return result;
                    }
                }
                else
                {
                    result.documentError = true;
                    result.permissionError = true;
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Alert);
            }
    
        }
        #endregion
    }
}
