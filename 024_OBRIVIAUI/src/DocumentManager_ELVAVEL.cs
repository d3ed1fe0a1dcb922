/*
 * Manages documents attached to business objects: listing them, linking, uploading, updating,
 * removing, zipping them for download and mailing them as attachments. Most operations first read
 * the Documents_Object_Config row for the object name. Its ObjectPK column names the key used to
 * load the owning record and check its permissions. SQL filters are built from values with their
 * single quotes escaped. Uploads go through SetDocument: GenerateDocument validates the file and
 * computes the target folder, then SaveDocument writes the record through pNet_SaveDocument and
 * the file to disk. Save, update and remove run optional before and after process chains; when a
 * chain returns JavaScript, the method returns early with the last process name, and a call that
 * passes that name back continues from the process after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using OBRIVIA.Configuration.Tokens;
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
using OBRIVIA.Security;
using OBRIVIA.UI;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Clase <c>DocumentManager</c>
    /// Proporciona funcionalidades para gestionar y descargar documentos asociados a objetos en el sistema.
    /// </summary>
    public class DocumentManager_ELVAVEL : IDocumentManager
    {
        /// <summary>
        /// Método encargado de descargar todos los documentos asociados a un objeto.
        /// </summary>
        /// <param name="objectName">Nombre del objeto al que pertenecen los documentos.</param>
        /// <param name="objectId">ID del objeto al que pertenecen los documentos.</param>
        /// <param name="additionalWhere">Filtro adicional para la consulta SQL (opcional).</param>
        /// <param name="categoryId">ID de la categoría de los documentos (por defecto, vacío).</param>
        /// <returns>Objeto <see cref="DocumentManagerControllerModel.DocumentResult"/> con información sobre la descarga.</returns>
        public static DocumentManagerControllerModel.DocumentResult DownloadAllDocuments(string objectName, string objectId, string additionalWhere = null, string categoryId = "")
        {
            // Declared outside the try so the impersonated lambda below can capture them; all
            // three are assigned before the lambda is built.
            EntityCollection? DocumentsObjects;
            string? folder;
            string? name;
            // Shared result. The permission checks and the lambda all write to this one instance,
            // and it is what the method returns on every path that does not throw.
            DocumentManagerControllerModel.DocumentResult docResult = new DocumentManagerControllerModel.DocumentResult();
            Impersonate impersonate = new Impersonate();
            try
            {
                // Loads the configuration row for the object name. Its ObjectPK column names the
                // key column of the owning table, so ObjectPK CustomerId with objectId 42 gives
                // the filter CustomerId = '42' on the next line.
                EntityObject documentsObjectConfig = new EntityObject("Documents_Object_Config", "ObjectName = '" + EscapeSqlValue(objectName) + "'", GlobalVars.ConfToken);
                EntityObject entityObject = new EntityObject(objectName, documentsObjectConfig["ObjectPK"].ToString() + " = '" + EscapeSqlValue(objectId) + "'", GlobalVars.ConfToken);

                // Checks view permission on the owning record before any document is read; without
                // it, both error flags are set and no link is produced.
                if (!entityObject.CanView)
                {
                    docResult.documentError = true;
                    docResult.permissionError = true;
                    return docResult;
                }

                // Selects every link row between documents and this object. A non-blank
                // additionalWhere is appended in parentheses as given and takes precedence.
                // categoryId is used only when additionalWhere is blank, and limits the rows to
                // documents of that category through a subquery on Documents.
                string where = "Documents_Objects.ObjectId = '" + EscapeSqlValue(objectId) + "' AND Documents_Objects.ObjectName = '" + EscapeSqlValue(objectName) + "'";
                if (!Util.IsBlank(additionalWhere))
                {
                    where = where + " AND (" + additionalWhere + ")";
                }
                else if (!string.IsNullOrEmpty(categoryId))
                {
                    where = where + " AND (Documents_Objects.DocGuid IN (Select DocGuid From Documents Where Documents.CategoryId = '" + EscapeSqlValue(categoryId) + "'))";
                }

                DocumentsObjects = new EntityCollection("Documents_Object", where, GlobalVars.ConfToken);
                // Zip target folder under the document root, mapped to a physical path.
                folder = GlobalVars.ConfToken.MapDocumentPath("~\\custom\\downloads\\");
                // The file name combines the current date (yyyyMMdd), the time (HHmmss) and a
                // 32-hex-digit GUID, so two downloads in the same second still get different
                // names.
                name = "DocumentsDownload_" + DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("HHmmss") + "_" + Guid.NewGuid().ToString("N") + ".zip";

                // The archive build and file write both run inside the impersonation. The lambda's
                // return value comes back as object and is cast to the result type, so the early
                // permission return and the normal return both pass through here.
                return (DocumentManagerControllerModel.DocumentResult)impersonate.startImpersonation(() =>
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // leaveOpen is true so the memory stream outlives the archive. The archive
                        // writes its central directory only when disposed, which is why the copy
                        // to disk happens after this using block closes.
                        using (System.IO.Compression.ZipArchive zip = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Create, true))
                        {
                            foreach (EntityObject documentObject in DocumentsObjects)
                            {
                                // Each link row is checked as well. One row that cannot be viewed
                                // aborts the whole download, returning before any zip file is
                                // written to disk.
                                if (!documentObject.CanView)
                                {
                                    docResult.documentError = true;
                                    docResult.permissionError = true;
                                    return docResult;
                                }

                                // GetDocumentPath repeats the permission checks and queries the
                                // document again. It throws if no row is found, and that exception
                                // reaches the outer catch.
                                string docPath = GetDocumentPath(objectName, objectId, documentObject["DocGuid"].ToString());
                                // Documents whose file is missing on disk are skipped silently, so
                                // the archive may hold fewer entries than there are link rows, or
                                // none at all.
                                if (System.IO.File.Exists(docPath))
                                {
                                    // The entry name is the file name only, with no folders.
                                    zip.CreateEntryFromFile(docPath, Path.GetFileName(docPath));
                                }
                            }
                        }

                        // CreateDirectory does nothing when the folder already exists.
                        Directory.CreateDirectory(folder);
                        using (FileStream zipFile = new FileStream(folder + name, FileMode.Create))
                        {
                            // Rewinds because writing the archive left the stream position at its
                            // end.
                            memoryStream.Seek(0, SeekOrigin.Begin);
                            memoryStream.CopyTo(zipFile);
                        }
                    }

                    // Builds a download link for the zip with DeleteAfterDownload set.
                    var fDownload = new Download()
                    {
                        Path = folder + name,
                        DeleteAfterDownload = true
                    };

                    // Returned to the client as script that opens the download link in a new
                    // window; the tilde is removed from the link first.
                    docResult.javacode = string.Format("window.open('{0}')", fDownload.GetLink(false, null).Replace("~", ""));
                    docResult.documentError = false;
                    return docResult;
                }) as DocumentManagerControllerModel.DocumentResult;
            }
            catch (Exception err)
            {
                // Any failure, including those from GetDocumentPath or the file write, is logged
                // with the current user's name and id. It is then rethrown wrapped in a
                // LocalizedException, so callers never see the raw exception type.
                Sentinel.logControllerErrors(err, Sentinel.eErrorSeverity.Critical, "DocumentManager", objectName, objectId, "ConfConnectionString", "DownloadAllDocumentsELVAVEL", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(err, "Error downloading all documents.", LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Genera la estructura del documento basada en su configuración.
        /// </summary>
        /// <param name="objectName">Nombre del objeto asociado.</param>
        /// <param name="objectId">ID del objeto asociado.</param>
        /// <param name="documentName">Nombre del documento.</param>
        /// <param name="documentType">Tipo del documento.</param>
        /// <param name="base64">Contenido del documento en Base64.</param>
        /// <param name="cloudId">ID en la nube (si aplica).</param>
        /// <param name="cloudLink">Enlace en la nube (si aplica).</param>
        /// <param name="downloadLink">Enlace de descarga.</param>
        /// <param name="docAction">Acción del documento.</param>
        /// <param name="defaultCategory">Categoría por defecto del documento.</param>
        /// <param name="partialUpload">Si es parcialmente subido o no.</param>
        /// <param name="ignoreIfExists">Si ignora la verificación de existencia del documento.</param>
        /// <param name="confToken">Token de configuración.</param>
        /// <param name="categoryId">ID de la categoría.</param>
        /// <param name="lastProcessName">Último proceso.</param>
        /// <param name="lastAfterProcessName">Último proceso posterior.</param>
        /// <param name="FileSizeBytes">Tamaño del archivo en bytes.</param>
        /// <returns>Objeto <see cref="DocumentManagerControllerModel.DocumentResult"/> con detalles del documento generado.</returns>
        private static DocumentManagerControllerModel.DocumentResult GenerateDocument(string objectName, string objectId, string documentName, string documentType, string base64, string cloudId, string cloudLink, string downloadLink, string docAction, string defaultCategory, bool partialUpload, bool ignoreIfExists = false, ConfToken confToken = null, string categoryId = "", string lastProcessName = null, string lastAfterProcessName = null, double? FileSizeBytes = null)
        {
            // Validates an incoming document against the object's configuration and computes its
            // target folder without writing anything; SaveDocument consumes the result.
            try
            {
                DocumentManagerControllerModel.DocumentResult docResult = new DocumentManagerControllerModel.DocumentResult();
                // Empty Document_Object entity, used only for its DataManager to run the extension
                // query.
                EntityObject entityObject = new EntityObject("Document_Object", confToken);
                EntityObject documentsObjectConfig = new EntityObject("Documents_Object_Config", "ObjectName = '" + EscapeSqlValue(objectName) + "'", confToken);
                EntityObject objectConfig = new EntityObject(objectName, documentsObjectConfig["ObjectPK"].ToString() + " = '" + EscapeSqlValue(objectId) + "'", confToken);

                string documentTypeCanCreate;

                //Validación de la extensionm
                string extensions = Convert.ToString(entityObject.DataManager.GetValue(string.Format("SELECT Extensions.Extensions FROM Documents_Objects_Config INNER JOIN Extensions ON Documents_Objects_Config.ExtensionId = Extensions.ExtensionId WHERE ObjectName = '{0}';", EscapeSqlValue(objectName))));
                // The allowed extensions come from a join of the object's config with Extensions
                // as one pipe-separated string. For example, .pdf|.docx splits into .pdf and
                // .docx, and both sides are compared in lower case.
                string[] arrayExtensions = extensions.ToLower().Split('|');
                // Takes everything from the last dot, so report.v2.PDF gives .pdf. A name with no
                // dot makes Substring receive -1 and throw, and the catch at the end wraps that
                // exception.
                string ext = documentName.Substring(documentName.LastIndexOf(".")).ToLower();
                // A stored value of exactly .* accepts any extension.
                if (!arrayExtensions.Contains(ext) && extensions != ".*")
                {
                    throw new LocalizedException("File extension not accepted.", LocalizedException.SeverityTypes.Error, null);
                }

                // Checked even when the extension list allows the name, so a .* configuration
                // still rejects names that File.IsServerExecutable flags.
                if (File.IsServerExecutable(documentName))
                {
                    throw new LocalizedException("You cannot upload a file with a server executable extension", LocalizedException.SeverityTypes.Error, null);
                }


                //Validacion del espacio
                if (!Util.IsBlank(documentsObjectConfig["MaximumSize"]))
                {
                    // Size in MB comes from FileSizeBytes when given, otherwise from the Base64
                    // length times 3/4. For example, 8,000,000 Base64 characters estimate
                    // 6,000,000 bytes, about 5.72 MB, which exceeds a MaximumSize of 5.
                    // MaximumSize must parse as an int or int.Parse throws.
                    var fileSizeMB = (Util.IsBlank(FileSizeBytes) ? base64.Length * 3.0 / 4.0 : FileSizeBytes.Value) / 1024.0 / 1024.0;
                    if (fileSizeMB > int.Parse(documentsObjectConfig["MaximumSize"].ToString()))
                    {
                        // The message is translated and ends with the limit, for example (5 MB);
                        // like every exception here, the catch below wraps it.
                        throw new Exception(new Translator().Translate("The file size exceeds the maximum allowed.", eTranslation_Areas.CustomWebSite) + " (" + documentsObjectConfig["MaximumSize"].ToString() + " MB)");
                    }
                }



                //Recogemos los dato del Documento.
                switch (docAction)
                {
                    // The action picks which config column grants creation. An upload with
                    // documentType diskfile reads the diskfilecreate column, and a link reads
                    // diskfilelink.
                    case "upload":
                        {
                            documentTypeCanCreate = documentType + "create";
                            break;
                        }

                    case "link":
                        {
                            documentTypeCanCreate = documentType + "link";
                            break;
                        }

                    // Any other action returns a result with only documentError set, before the
                    // permission column is read.
                    default:
                        {
                            docResult.documentError = true;
                            return docResult;
                        }
                }

                //si no está permitido crear ya sale del metodo
                if (!Convert.ToBoolean(documentsObjectConfig[documentTypeCanCreate]))
                {
                    // The config column named by documentTypeCanCreate must convert to true;
                    // otherwise the same error-only result is returned.
                    docResult.documentError = true;
                    return docResult;
                }

                // El nombre del documento no puede contener los caracteres \ / : * ? " < > |
                string extension = documentName.Substring(documentName.LastIndexOf(".")).ToLower();
                // Removes runs of characters outside word characters and the few punctuation marks
                // in the class, so my:file?.pdf keeps the name myfile. The extension was split off
                // first, so its dot survives.
                Regex rgx = new Regex(@"[^\w- .,]+");
                string name = rgx.Replace(documentName.Substring(0, documentName.LastIndexOf(".")), "");
                string path;

                switch (documentType)
                {
                    case "diskfile": case "diskfolder":
                        {
                            // Disk documents take their folder from the config's Path; an empty
                            // Path returns an error result.
                            path = Convert.ToString(documentsObjectConfig["Path"]);
                            if (path.Length == 0)
                            {
                                docResult.documentError = true;
                                return docResult;
                            }
                            else
                            {
                                // Normalises the folder, choosing the separator style by whether
                                // the value already has a backslash. For example, Docs\Clients
                                // becomes ~\Docs\Clients\, and with CreateObjectIDFolder and
                                // objectId 42 it becomes ~\Docs\Clients\42\.
                                if (!path.EndsWith("/") && !path.EndsWith(@"\"))
                                {
                                    if (path.Contains(@"\"))
                                        path += @"\";
                                    else
                                        path += "/";
                                }

                                if (!path.StartsWith(@"~/") && !path.StartsWith(@"~\"))
                                {
                                    if (path.Contains(@"\"))
                                        path = "~\\" + path;
                                    else
                                        path = "~/" + path;
                                }

                                if (Convert.ToBoolean(documentsObjectConfig["CreateObjectIDFolder"]))
                                {
                                    if (path.Contains(@"\"))
                                        path = path + objectId + "\\";
                                    else
                                        path = path + objectId + "/";
                                }

                                // The final path is run through ParseString on the owning record
                                // loaded at the start. SaveDocument relies on it ending in a
                                // separator, because it appends name and extension directly.
                                path = objectConfig.ParseString(path, false);
                            }

                            break;
                        }

                    // Cloud types use the supplied cloudLink as the path and skip the disk
                    // settings.
                    case "dropboxfile": case "dropboxfolder": case "drivefile": case "drivefolder":
                        {
                            path = cloudLink;
                            break;
                        }

                    // Unknown document types return an error result.
                    default:
                        {
                            docResult.documentError = true;
                            return docResult;
                        }
                }

                // Only these fields are filled here; the GUID, category and links are filled by
                // SaveDocument.
                docResult.objectName = objectName;
                docResult.objectId = objectId;
                docResult.path = path;
                docResult.name = name;
                docResult.extension = extension;
                // mode carries the config's TypeId as text.
                docResult.mode = documentsObjectConfig["TypeId"].ToString();
                return docResult;
            }
            catch (Exception ex)
            {
                // Every failure, including the LocalizedExceptions thrown above, is wrapped again
                // in a LocalizedException.
                throw new LocalizedException(ex);
            }
        }

        /// <summary>
        /// Obtiene una lista de categorias que se pueden filtrar
        /// </summary>
        /// <param name="filter">Filtro</param>
        public static DocumentManagerControllerModel.CategoryResult[] GetCategories(string filter)
        {
            try
            {
                //Obtenemos las Categorias de los documentss
                DataManager dmLocal = new DataManager("ConfConnectionString");

                // Starts as an empty array, so a query with no rows returns an empty array rather
                // than null.
                DocumentManagerControllerModel.CategoryResult[] categories = new DocumentManagerControllerModel.CategoryResult[0];
                int i = 0;

                string strQuery = "SELECT * from Documents_Category ORDER BY Documents_Category.Category ASC";
                // A non-blank filter is merged into the query through SQLUtilities.AddWhere, and
                // the ORDER BY on Category keeps the list alphabetical.
                if (!Util.IsBlank(filter))
                {
                    strQuery = SQLUtilities.AddWhere(strQuery, filter);
                }

                var elem = dmLocal.DataTable(strQuery);
                foreach (DataRow rw in elem.Rows)
                {
                    var aCat = new DocumentManagerControllerModel.CategoryResult();
                    aCat.categoryId = rw["CategoryId"].ToString();
                    aCat.category = rw["Category"].ToString();

                    // Grows the array by one element per row. The previous i elements are copied
                    // into a new array of size i+1, and the new category goes in the last slot, so
                    // three rows allocate arrays of 1, 2 and 3 elements. aux is never null because
                    // the array starts non-null.
                    DocumentManagerControllerModel.CategoryResult[] aux = categories;
                    categories = new DocumentManagerControllerModel.CategoryResult[i + 1];
                    if (aux != null)
                        Array.Copy(aux, categories, Math.Min(i + 1, aux.Length));
                    categories.SetValue(aCat, i);
                    i++;
                }

                return categories;
            }
            catch (Exception ex)
            {
                // Any query or conversion failure is wrapped in a LocalizedException.
                throw new LocalizedException(ex);
            }
        }

        /// <summary>
        /// Obtiene los documentos asociados a un objeto, se pueden aplicar filtros como docGuid, additionalWhere o categoryId.
        /// </summary>
        /// <param name="objectId">ID del objeto.</param>
        /// <param name="objectName">Nombre del objeto.</param>
        /// <param name="docGuid">Filtrar por GUID del documento (opcional).</param>
        /// <param name="additionalWhere">Filtro adicional (opcional).</param>
        /// <param name="categoryId">Filtrar por categoría (por defecto, vacío).</param>
        /// <returns>Lista de documentos encontrados.</returns>
        public static DocumentManagerControllerModel.DocumentResult[] GetDocument(string objectId, string objectName, string docGuid = null, string additionalWhere = null, string categoryId = "")
        {
            try
            {
                // Empty Document_Object entity, used only for its collection-level view
                // permission.
                EntityObject docObject = new EntityObject("Document_Object", GlobalVars.ConfToken);
                EntityObject documentsObjectConfig = new EntityObject("Documents_Object_Config", "ObjectName = '" + EscapeSqlValue(objectName) + "'", GlobalVars.ConfToken);
                EntityObject objectConfig = new EntityObject(objectName, documentsObjectConfig["ObjectPK"].ToString() + " = '" + EscapeSqlValue(objectId) + "'", GlobalVars.ConfToken);

                List<DocumentManagerControllerModel.DocumentResult> docResults = new List<DocumentManagerControllerModel.DocumentResult>();
                // Needs both view permission on the document link collection and view permission
                // on the owning record. Otherwise it returns a one-element array carrying both
                // error flags, not an empty array.
                if (!docObject.CanViewCollection || !objectConfig.CanView)
                {
                    docResults.Add(new DocumentManagerControllerModel.DocumentResult() { permissionError = true, documentError = true });
                    return docResults.ToArray();
                }

                // Only one extra filter applies, in this order of precedence: docGuid when it is
                // not null per Util.IsNull, else a non-blank additionalWhere as given, else a
                // non-empty categoryId.
                string strWhere = "(Documents_Objects.ObjectId = '" + EscapeSqlValue(objectId) + "' AND Documents_Objects.ObjectName = '" + EscapeSqlValue(objectName) + "')";
                if (!Util.IsNull(docGuid))
                {
                    strWhere = strWhere + " AND (Documents_Objects.DocGuid = '" + EscapeSqlValue(docGuid) + "')";
                }
                else if (!Util.IsBlank(additionalWhere))
                {
                    strWhere = strWhere + " AND (" + additionalWhere + ")";
                }
                else if (!string.IsNullOrEmpty(categoryId))
                {
                    strWhere = strWhere + " AND (Documents_Objects.DocGuid IN (Select DocGuid From Documents Where Documents.CategoryId = '" + EscapeSqlValue(categoryId) + "'))";
                }

                var documents = new EntityCollection("Documents_Object", strWhere, GlobalVars.ConfToken);
                // Rows are read through GetDataView over vNet_Documents with arguments 0 and 5000,
                // and the loop maps each returned row to one result.
                var tb = documents.GetDataView("vNet_Documents", 0, 5000, "", "");
                foreach (DataRow rw in tb.Rows)
                {
                    var docResult = new DocumentManagerControllerModel.DocumentResult();
                    docResult.docGuid = rw["DocGuid"].ToString();
                    docResult.name = rw["Name"].ToString();
                    docResult.creationDate = Convert.ToDateTime(rw["CreationDate"]);
                    docResult.category = rw["Category"].ToString();
                    docResult.categoryId = rw["CategoryId"].ToString();
                    docResult.description = rw["Description"].ToString();
                    docResult.origin = rw["Origin"].ToString();
                    docResult.iconClass = rw["CSSClass"].ToString();
                    // These two mapped file paths are provisional; both are replaced with the
                    // download link further down.
                    docResult.path = GlobalVars.ConfToken.MapDocumentPath(rw["FilePath"].ToString());
                    docResult.downloadLink = GlobalVars.ConfToken.MapDocumentPath(rw["FilePath"].ToString());
                    // DownloadDbName passes the config's DownloadBDName flag on to the client.
                    docResult.DownloadDbName = Convert.ToBoolean(documentsObjectConfig["DownloadBDName"]);
                    // DbName is the stored name with the file's extension ensured. If DownloadLink
                    // has no dot, Name is kept as is. Otherwise Name is kept if it already ends
                    // with DownloadLink's extension, ignoring case, else that extension is
                    // appended. For example, Name Contract with a DownloadLink ending in
                    // contract_1.PDF gives Contract.PDF.
                    docResult.DbName = !rw["DownloadLink"].ToString().Contains(".") ? rw["Name"].ToString() : rw["Name"].ToString().EndsWith(rw["DownloadLink"].ToString().Substring(rw["DownloadLink"].ToString().LastIndexOf(".")), StringComparison.OrdinalIgnoreCase) ? rw["Name"].ToString() : rw["Name"].ToString() + rw["DownloadLink"].ToString().Substring(rw["DownloadLink"].ToString().LastIndexOf("."));

                    // Reads inProgress only when the returned table has that column; otherwise the
                    // field keeps its default.
                    if (tb.Columns.Contains("inProgress"))
                    {//This column does not exist in older versions of vNet
                        docResult.inProgress = Convert.ToBoolean(rw["inProgress"]);
                    }

                    // The extension is whatever follows the last dot of DownloadLink, dot
                    // included; without a dot it stays unset.
                    if (rw["DownloadLink"].ToString().Contains("."))
                    {
                        docResult.extension = rw["DownloadLink"].ToString().Substring(rw["DownloadLink"].ToString().LastIndexOf("."));
                    }

                    docResult.documentType = rw["DocumentTypeName"].ToString();
                    // The link expires one hour from now and does not delete the file after
                    // download. When DownloadBDName is true, the download is named after the
                    // stored name, with the extension appended unless the name already ends with
                    // it; otherwise Name is empty.
                    var download = new Download()
                    {
                        Path = GlobalVars.ConfToken.MapDocumentPath(rw["DownloadLink"].ToString()),
                        DeleteAfterDownload = false,
                        ExpiredDate = DateTime.Now.AddHours(1),
                        Name = (Convert.ToBoolean(documentsObjectConfig["DownloadBDName"]) ? rw["Name"].ToString().EndsWith(docResult.extension, StringComparison.OrdinalIgnoreCase) ? rw["Name"].ToString() : rw["Name"].ToString() + docResult.extension : "")
                    };

                    // Both the path and the link returned to the client become this download link,
                    // so the result carries no physical file location.
                    docResult.downloadLink = download.GetLink(false, null);
                    docResult.path = download.GetLink(false, null);

                    docResults.Add(docResult);
                }

                return docResults.ToArray();
            }
            catch (Exception err)
            {
                throw new LocalizedException(err);
            }
        }

        /// <summary>  
        /// Obtiene la ruta de un documento específico basado en su <c>objectName</c>, <c>objectId</c> y <c>docGuid</c>.  
        /// </summary>  
        /// <param name="objectName">Nombre del objeto asociado al documento.</param>  
        /// <param name="objectId">ID del objeto asociado al documento.</param>  
        /// <param name="docGuid">GUID único del documento.</param>  
        /// <returns>Ruta completa del documento si es encontrado, de lo contrario lanza una excepción.</returns>  
        public static string GetDocumentPath(string objectName, string objectId, string docGuid)
        {
            try
            {
                // Used only for its collection-level view permission.
                EntityObject docObject = new EntityObject("Document_Object", GlobalVars.ConfToken);
                EntityObject documentsObjectConfig = new EntityObject("Documents_Object_Config", "ObjectName = '" + EscapeSqlValue(objectName) + "'", GlobalVars.ConfToken);
                EntityObject objectConfig = new EntityObject(objectName, documentsObjectConfig["ObjectPK"].ToString() + " = '" + EscapeSqlValue(objectId) + "'", GlobalVars.ConfToken);

                // Both permissions are required; the query then matches the exact object, id and
                // GUID.
                if (docObject.CanViewCollection && objectConfig.CanView)
                {
                    string strWhere = "Documents_Objects.ObjectId = '" + EscapeSqlValue(objectId) + "' AND Documents_Objects.ObjectName = '" + EscapeSqlValue(objectName) + "'";
                    strWhere = strWhere + " AND Documents_Objects.DocGuid = '" + EscapeSqlValue(docGuid) + "'";
                    var documents = new EntityCollection("Documents_Object", strWhere, GlobalVars.ConfToken);
                    var tb = documents.GetDataView("vNet_Documents", 0, 5000, "", "");
                    // The answer is the first row's DownloadLink, mapped to a physical path.
                    // DownloadAllDocuments and SendSelectedDocuments read the file from this path.
                    if (tb.Rows.Count > 0)
                        return GlobalVars.ConfToken.MapDocumentPath(tb.Rows[0]["DownloadLink"].ToString());
                    else
                        throw new LocalizedException("Can't find current document to document", LocalizedException.SeverityTypes.Error, null);
                }
                else
                {
                    // No access and no matching row each throw; both pass through the catch below.
                    throw new LocalizedException("Can't access to document", LocalizedException.SeverityTypes.Error, null);
                }
            }
            catch (Exception ex)
            {
                // Both the not-found and the no-access exceptions come out wrapped in a further
                // LocalizedException.
                throw new LocalizedException(ex);
            }
        }

        /// <summary>
        /// Enlaza un documento existente a un objeto específico creando una asociación.
        /// </summary>
        /// <param name="docGuid">GUID del documento a enlazar.</param>
        /// <param name="objectName">Nombre del objeto al que se enlazará el documento.</param>
        /// <param name="objectId">ID del objeto al que se enlazará el documento.</param>
        /// <exception cref="LocalizedException">Se lanza si ocurre un error al intentar enlazar el documento.</exception>
        /// <remarks>
        /// Este método verifica que la inserción en la base de datos sea exitosa y lanza una excepción si no lo es.
        /// </remarks>
        public static void LinkDocument(string docGuid, string objectName, string objectId)
        {
            try
            {
                // Creates a new link row between an existing document GUID and an object; this
                // method itself checks no permissions and reads no config.
                EntityObject doc = new EntityObject("Document_Object", GlobalVars.ConfToken);
                doc["DocGuid"] = docGuid;
                doc["ObjectName"] = objectName;
                doc["ObjectId"] = objectId;

                // A false return from Insert(true) means failure, and its LastException is thrown
                // so the catch handles it. If LastException were null, throw would raise a
                // NullReferenceException instead.
                if (!doc.Insert(true))
                {
                    throw doc.LastException;
                }
            }
            catch (Exception e)
            {
                // Failures are handed to ThrowLocalizedException rather than rethrown here.
                LocalizedException.ThrowLocalizedException(e);
            }
        }

        /// <summary>
        /// Elimina un documento de un objeto específico y ejecuta procesos asociados antes o después de la eliminación si están configurados.
        /// </summary>
        /// <param name="docGuid">GUID único del documento a eliminar.</param>
        /// <param name="objectName">Nombre del objeto al que pertenece el documento.</param>
        /// <param name="objectId">ID único del objeto.</param>
        /// <param name="lastProcessName">Nombre del último proceso ejecutado (opcional).</param>
        /// <param name="lastAfterProcessName">Nombre del último proceso ejecutado después de la eliminación (opcional).</param>
        /// <returns>
        /// Un objeto <see cref="DocumentManagerControllerModel.RemoveDocument"/> que indica el resultado de la operación.
        /// </returns>
        /// <exception cref="OBRIVIA.Exceptions.LocalizedException">
        /// Se lanza si ocurre un error durante la eliminación del documento o la ejecución de procesos asociados.
        /// </exception>
        public static DocumentManagerControllerModel.RemoveDocument RemoveDocument(string docGuid, string objectName, string objectId, string lastProcessName = null, string lastAfterProcessName = null)
        {
            // Created up front, but used only when the last link to the document is removed and
            // its file must be deleted.
            Impersonate impersonate = new Impersonate();
            try
            {
                EntityObject document;
                string rootPath = "";

                // Loads the specific link row for this document, object and id; its CanDelete
                // decides whether the caller may remove it.
                EntityObject entityObject = new EntityObject("Document_Object", "Documents_Objects.DocGuid ='" + EscapeSqlValue(docGuid) + "' AND Documents_Objects.ObjectName ='" + EscapeSqlValue(objectName) + "' AND Documents_Objects.ObjectId ='" + EscapeSqlValue(objectId) + "'", GlobalVars.ConfToken);
                EntityObject documentsObjectConfig = new EntityObject("Documents_Object_Config", "ObjectName = '" + entityObject["ObjectName"].ToString() + "'", GlobalVars.ConfToken);
                DocumentManagerControllerModel.RemoveDocument docResult = new DocumentManagerControllerModel.RemoveDocument();

                // Without delete permission, both error flags are set and no process or deletion
                // runs.
                if (!entityObject.CanDelete)
                {
                    docResult.permissionError = true;
                    docResult.documentError = true;
                    return docResult;
                }

                var configuration = entityObject.Configuration;
                // The before-delete chain runs only on a first call, when lastAfterProcessName is
                // blank, and only if a DeleteProcessName is configured. It runs from
                // getNextProcess(lastProcessName) up to DeleteProcessName.
                if (Util.IsBlank(lastAfterProcessName) && !Util.IsBlank(configuration.DeleteProcessName))
                {
                    var process = new ProcessManager(configuration.DeleteProcessName, GlobalVars.ConfToken);
                    var result = process.runProcessChainFromUntil(entityObject, null, process.getNextProcess(lastProcessName), configuration.DeleteProcessName);
                    // A failed chain reports permissionError without documentError. A chain that
                    // produced JavaScript returns it with LastProcessName, and nothing has been
                    // deleted yet.
                    if (!result.Success)
                    {
                        docResult.permissionError = true;
                        return docResult;
                    }
                    else if (!Util.IsBlank(result.JSCode))
                    {
                        docResult.LastProcessName = result.LastProcessName;
                        docResult.JsCode = result.JSCode;
                        return docResult;
                    }
                }

                // Deletion also happens only when lastAfterProcessName is blank, so a call that
                // resumes the after-delete chain does not delete again.
                if (Util.IsBlank(lastAfterProcessName))
                {
                    // If more than one object links to this GUID, only this link row is deleted;
                    // the document and its file stay for the other objects.
                    if (new EntityCollection("Documents_Object", "Documents_Objects.DocGuid ='" + EscapeSqlValue(docGuid) + "'", GlobalVars.ConfToken).Count > 1)
                    {
                        if (!entityObject.DeleteProcess(entityObject.TableName, ObjectSettings.eUpdateType.Standard, null))
                        {
                            docResult.documentError = true;
                            return docResult;
                        }
                    }
                    else
                    {
                        // Eliminamos el Documento en su fisico.
                        document = new EntityObject("Document", "Documents.DocGuid ='" + EscapeSqlValue(docGuid) + "'", GlobalVars.ConfToken);
                        // Otherwise this is the last link, so the document itself goes. Its file
                        // path is read from Documents_Versions for the GUID.
                        rootPath = Convert.ToString(document.DataManager.GetValue(string.Format("SELECT FilePath FROM Documents_Versions WHERE DocGuid = '{0}'", EscapeSqlValue(docGuid))));
                        // The file deletion runs impersonated. The lambda's return value is not
                        // used, so the outcome is reported only through documentError.
                        impersonate.startImpersonation(() =>
                        {

                            // A missing file is not an error; the delete is attempted only when
                            // the mapped path exists.
                            if (System.IO.File.Exists(GlobalVars.ConfToken.MapDocumentPath(rootPath)))
                                System.IO.File.Delete(GlobalVars.ConfToken.MapDocumentPath(rootPath));

                            // Fails if the file is still there afterwards or the Document record
                            // cannot be deleted with audits. Because of the ||, the record is
                            // deleted only when the file no longer exists.
                            if (System.IO.File.Exists(GlobalVars.ConfToken.MapDocumentPath(rootPath)) || !document.Delete(doAudits: true))
                            {
                                docResult.documentError = true;
                            }
                            return true;
                        });
                    }
                }

                // The after-delete chain runs when deletion reported no error and a
                // DeleteProcessName exists. A first call starts after DeleteProcessName, and a
                // resumed call starts after lastAfterProcessName. With no next process, success is
                // assumed.
                if (!docResult.documentError && !Util.IsBlank(configuration.DeleteProcessName))
                {
                    ProcessManager.ProcessHelper result;
                    var process = new ProcessManager(configuration.DeleteProcessName, GlobalVars.ConfToken);
                    string nextProcess = null;

                    if (Util.IsBlank(lastAfterProcessName))
                    {
                        nextProcess = process.getNextProcess(configuration.DeleteProcessName);
                    }
                    else
                    {
                        nextProcess = process.getNextProcess(lastAfterProcessName);
                    }

                    if (!Util.IsBlank(nextProcess))
                    {
                        result = process.runProcessChainFromUntil(entityObject, null, nextProcess);
                    }
                    else
                    {
                        result = new ProcessManager.ProcessHelper();
                        result.Success = true;
                    }

                    // Failure sets permissionError even though the deletion is already done.
                    // JavaScript sets LastAfterProcessName and JsCode; passing that name back as
                    // lastAfterProcessName skips both the before chain and the deletion.
                    if (!result.Success)
                    {
                        docResult.permissionError = true;
                    }
                    else if (!Util.IsBlank(result.JSCode))
                    {
                        docResult.LastAfterProcessName = result.LastProcessName;
                        docResult.JsCode = result.JSCode;
                    }
                }

                // A result with no flags set means the link or document was removed and every
                // chain finished.
                return docResult;
            }
            catch (Exception e)
            {
                // Any failure, including those from process chains, is wrapped in a
                // LocalizedException.
                throw new LocalizedException(e);
            }
        }

        /// <summary>
        /// Guarda un documento en la base de datos y en el sistema de archivos según la configuración especificada.
        /// </summary>
        /// <param name="docResult">Objeto que contiene información del documento a guardar.</param>
        /// <param name="base64">Contenido del archivo en formato Base64.</param>
        /// <param name="documentType">Tipo de documento (por ejemplo, "diskfile" o "diskfolder").</param>
        /// <param name="ignoreIfExists">Si se establece a <c>true</c>, ignora si el documento ya existe.</param>
        /// <param name="confToken">Token de configuración y contexto del usuario.</param>
        /// <returns>
        /// Un objeto <see cref="DocumentManagerControllerModel.DocumentResult"/> con el resultado de la operación.
        /// </returns>
        
        private static DocumentManagerControllerModel.DocumentResult SaveDocument(
          DocumentManagerControllerModel.DocumentResult docResult,
          string base64,
          string documentType,
          bool ignoreIfExists,
          ConfToken confToken)
        {
            try
            {
                Impersonate impersonate = new Impersonate();
                EntityObject documentObject = new EntityObject("Document_Object", confToken);
                EntityObject documentsObjectConfig = new EntityObject("Documents_Object_Config", "ObjectName = '" + EscapeSqlValue(docResult.objectName) + "'", confToken);
                EntityObject objectConfig = new EntityObject(docResult.objectName, documentsObjectConfig["ObjectPK"].ToString() + " = '" + EscapeSqlValue(docResult.objectId?.ToString()) + "'", confToken);
                // Needs insert permission on document links and view permission on the owning
                // record. On failure both flags are set, and the method falls through to the final
                // return without running anything.
                if (!documentObject.CanInsert || !objectConfig.CanView)
                {
                    docResult.documentError = true;
                    docResult.permissionError = true;
                }
                else
                {
                    ObjectSettings configuration = documentObject.Configuration;
                    // Because & binds tighter than ||, the before-insert step runs when
                    // lastAfterProcessName is blank and either BeforeInsert is set with an
                    // InsertType of Standard or ERPStoredProcedure, or an InsertProcessName is
                    // set.
                    if (Util.IsBlank(docResult.lastAfterProcessName) && (!Util.IsBlank(configuration.BeforeInsert) & (configuration.InsertType == ObjectSettings.eUpdateType.Standard || configuration.InsertType == ObjectSettings.eUpdateType.ERPStoredProcedure) || !Util.IsBlank(configuration.InsertProcessName)))
                    {
                        ProcessManager.ProcessHelper processHelper;
                        // Without InsertProcessName, the BeforeInsert chain runs from
                        // lastProcessName. With one, the InsertProcessName chain runs from
                        // getNextProcess(lastProcessName) up to InsertProcessName.
                        if (Util.IsBlank(configuration.InsertProcessName))
                        {
                            ProcessManager processManager = new ProcessManager(configuration.BeforeInsert, confToken);
                            processHelper = processManager.runProcessChain(documentObject, null, docResult.lastProcessName, true, true);
                        }
                        else
                        {
                            ProcessManager processManager = new ProcessManager(configuration.InsertProcessName, confToken);
                            processHelper = processManager.runProcessChainFromUntil(documentObject, null, processManager.getNextProcess(docResult.lastProcessName), configuration.InsertProcessName);
                        }
                        // Failure returns permissionError alone. JavaScript returns
                        // lastProcessName and jsCode before anything is stored, so neither a file
                        // nor a record exists yet.
                        if (!processHelper.Success)
                        {
                            docResult.permissionError = true;
                            return docResult;
                        }

                        if (!Util.IsBlank(processHelper.JSCode))
                        {
                            docResult.lastProcessName = processHelper.LastProcessName;
                            docResult.jsCode = processHelper.JSCode;
                            return docResult;
                        }
                    }

                    // Storage happens only when lastAfterProcessName is blank; a resumed call goes
                    // straight to the after-insert chain.
                    if (Util.IsBlank(docResult.lastAfterProcessName))
                    {
                        // The lambda's true or false return is ignored; the outcome is read from
                        // the flags afterwards.
                        impersonate.startImpersonation(() =>
                        {
                            string name = docResult.name;
                            // docResult.path still holds the folder from GenerateDocument, ending
                            // in a separator.
                            string folderPath = confToken.MapDocumentPath(docResult.path);
                            if (documentType == "diskfile" || documentType == "diskfolder")
                            {
                                if (!Directory.Exists(folderPath))
                                    Directory.CreateDirectory(folderPath);
                                // Finds a free file name: the body increments index, then the
                                // iterator sets name to the base plus _index. For example, with
                                // report.pdf taken, the next check is report_1.pdf, then
                                // report_2.pdf. With ignoreIfExists true, the first clash instead
                                // ends the save with documentError.
                                for (int index = 0; System.IO.File.Exists(folderPath + name + docResult.extension); name = docResult.name + "_" + index.ToString())
                                {
                                    if (ignoreIfExists)
                                    {
                                        docResult.documentError = true;
                                        return false;
                                    }
                                    else
                                        ++index;
                                }

                                // The path becomes folder plus chosen file name and extension, and
                                // downloadLink gets the same value.
                                docResult.path += name + docResult.extension;
                                docResult.downloadLink = docResult.path;
                            }
                            // Parameters for pNet_SaveDocument. DocumentName is docResult.name,
                            // which still holds the unnumbered name; the numbered variant appears
                            // only in Path and DownloadLink. CloudId is always sent as DBNull.
                            BaseCollection baseCollection = new BaseCollection();
                            baseCollection.Add("DocumentName", docResult.name);
                            baseCollection.Add("DocumentExtension", docResult.extension);
                            baseCollection.Add("ObjectName", docResult.objectName);
                            baseCollection.Add("DocumentType", documentType);
                            baseCollection.Add("ObjectId", docResult.objectId);
                            baseCollection.Add("Path", docResult.path);
                            baseCollection.Add("DownloadLink", docResult.downloadLink);
                            baseCollection.Add("InProgress", docResult.inProgress);
                            baseCollection.Add("CloudId", DBNull.Value);
                            // A blank categoryId is sent as DBNull.
                            if (!Util.IsBlank(docResult.categoryId))
                                baseCollection.Add("DefaultCategory", docResult.categoryId);
                            else
                                baseCollection.Add("DefaultCategory", DBNull.Value);
                            DataTable table = new DataTable();
                            // The record is saved before the file is written; a false return sets
                            // documentError and writes nothing to disk.
                            if (!documentObject.DataManager.ExecuteStoredResult("pNet_SaveDocument", baseCollection, ref table))
                            {
                                docResult.documentError = true;
                                return false;
                            }
                            if (documentType == "diskfile" || documentType == "diskfolder")
                                System.IO.File.WriteAllBytes(confToken.MapDocumentPath(docResult.path), Convert.FromBase64String(base64));
                            // The link is valid for one hour; with DownloadBDName, the download is
                            // named after the chosen name plus the extension.
                            var download = new Download()
                            {
                                Path = confToken.MapDocumentPath(docResult.path),
                                DeleteAfterDownload = false,
                                ExpiredDate = DateTime.Now.AddHours(1),
                                Name = (Convert.ToBoolean(documentsObjectConfig["DownloadBDName"]) ? name + docResult.extension : "")
                            };
                            // From here, path and downloadLink hold the link rather than the
                            // stored path. The remaining fields come from the first row returned
                            // by the procedure, which must contain DocGuid, CreationDate,
                            // Category, CategoryId, Description, Origin and CSSClass.
                            docResult.path = download.GetLink(false, null);
                            docResult.downloadLink = download.GetLink(false, null);
                            docResult.name = name;
                            docResult.documentType = documentType;
                            docResult.docGuid = table.Rows[0]["DocGuid"].ToString();
                            docResult.creationDate = Convert.ToDateTime(table.Rows[0]["CreationDate"]);
                            docResult.category = table.Rows[0]["Category"].ToString();
                            docResult.categoryId = table.Rows[0]["CategoryId"].ToString();
                            docResult.description = table.Rows[0]["Description"].ToString();
                            docResult.origin = table.Rows[0]["Origin"].ToString();
                            docResult.iconClass = table.Rows[0]["CSSClass"].ToString();
                            return true;
                        });

                        // Stops before the after-insert chain if storage failed, for example on a
                        // name clash with ignoreIfExists or a failed stored procedure.
                        if (docResult.documentError || docResult.permissionError)
                        {
                            return docResult;
                        }
                    }

                    // Same condition shape as the before step, but with AfterInsert and without
                    // the lastAfterProcessName guard. With InsertProcessName set, the chain
                    // restarts after InsertProcessName on a first call or after
                    // lastAfterProcessName on a resumed one; no next process counts as success.
                    if (!Util.IsBlank(configuration.AfterInsert) & (configuration.InsertType == ObjectSettings.eUpdateType.Standard || configuration.InsertType == ObjectSettings.eUpdateType.ERPStoredProcedure) || !Util.IsBlank(configuration.InsertProcessName))
                    {
                        ProcessManager.ProcessHelper processHelper;
                        if (Util.IsBlank(configuration.InsertProcessName))
                        {
                            ProcessManager processManager = new ProcessManager(configuration.AfterInsert, confToken);
                            processHelper = processManager.runProcessChain(documentObject, null, docResult.lastAfterProcessName, true, true);
                        }
                        else
                        {
                            ProcessManager processManager = new ProcessManager(configuration.InsertProcessName, confToken);
                            string nextProcess = null;
                            if (Util.IsBlank(docResult.lastAfterProcessName))
                            {
                                nextProcess = processManager.getNextProcess(configuration.InsertProcessName);
                            }
                            else
                            {
                                nextProcess = processManager.getNextProcess(docResult.lastAfterProcessName);
                            }

                            if (!Util.IsBlank(nextProcess))
                            {
                                processHelper = processManager.runProcessChainFromUntil(documentObject, null, nextProcess);
                            }
                            else
                            {
                                processHelper = new ProcessManager.ProcessHelper();
                                processHelper.Success = true;
                            }
                        }
                        // Failure sets permissionError on a document that is already stored.
                        // JavaScript records lastAfterProcessName, so a later call passing it
                        // resumes here without storing again.
                        if (!processHelper.Success)
                        {
                            docResult.permissionError = true;
                        }
                        else if (!Util.IsBlank(processHelper.JSCode))
                        {
                            docResult.lastAfterProcessName = processHelper.LastProcessName;
                            docResult.jsCode = processHelper.JSCode;
                        }
                    }


                    return docResult;
                }

                // Reached only when the permission check failed.
                return docResult;
            }
            catch
            {
                // Rethrows the original exception unchanged, keeping its stack.
                throw;
            }
        }

        /// <summary>
        /// Envía por correo los documentos seleccionados junto con un mensaje definido.
        /// </summary>
        /// <param name="objectName">Nombre del objeto asociado a los documentos.</param>
        /// <param name="objectId">ID del objeto asociado a los documentos.</param>
        /// <param name="attachments">Lista de IDs de los documentos seleccionados.</param>
        /// <param name="mailTo">Correo electrónico del destinatario.</param>
        /// <param name="mailSubject">Asunto del correo.</param>
        /// <param name="mailBody">Cuerpo del correo.</param>
        /// <param name="CC">Correos en copia (opcional).</param>
        /// <returns>Objeto <see cref="DocumentManagerControllerModel.DocumentResult"/> con el resultado del envío.</returns>
        public static DocumentManagerControllerModel.DocumentResult SendSelectedDocuments(string objectName, string objectId, string attachments, string mailTo, string mailSubject, string mailBody, Object CC = null)
        {
            try
            {
                EntityObject doc;
                DocumentManagerControllerModel.DocumentResult docResult = new DocumentManagerControllerModel.DocumentResult();
                List<Attachment> mAttachments = new List<Attachment>();

                // attachments is a comma-separated list of document GUIDs; a blank list sends the
                // mail without attachments.
                if (!Util.IsBlank(attachments))
                {
                    foreach (string docGuid in attachments.Split(','))
                    {
                        // Each GUID is looked up as a link of this object. The GUID read back from
                        // that row goes to GetDocumentPath, which checks view permissions and
                        // throws if the document is unknown.
                        doc = new EntityObject("Document_Object", "Documents_Objects.DocGuid ='" + EscapeSqlValue(docGuid) + "' AND Documents_Objects.ObjectName ='" + EscapeSqlValue(objectName) + "' AND Documents_Objects.ObjectId ='" + EscapeSqlValue(objectId) + "'", GlobalVars.ConfToken);
                        string path = GetDocumentPath(objectName, objectId, doc["DocGuid"].ToString());
                        try
                        {
                            // The attachment is named with the file name only; a failure creating
                            // it becomes an InvalidOperationException carrying the original.
                            mAttachments.Add(new Attachment(path.ToString()) { Name = Path.GetFileName(path).ToString() });
                        }
                        catch (Exception ex)
                        {
                            throw new InvalidOperationException("Error in attacment", ex);
                        }
                    }
                }

                // mailBody is passed in two argument positions, and CC is converted to text only
                // when it is given.
                if (!Mail.SendTemplateMail(mailTo.ToString(), mailSubject.ToString(), mailBody.ToString(), mailBody.ToString(), "", mAttachments, "", null, CC: CC != null ? CC.ToString() : null))
                {
                    docResult.documentError = true;
                    // This exception, like any other here, is caught below, logged and wrapped
                    // again.
                    throw new LocalizedException("No se ha podido enviar el correo");
                }
                else
                {
                    docResult.documentError = false;
                }

                return docResult;
            }
            catch (Exception er)
            {
                // Logs the failure with the current user's name and id, then throws a
                // LocalizedException with a fixed message.
                Sentinel.logControllerErrors(er, Sentinel.eErrorSeverity.Critical, "DocumentManager", objectName, objectId, "confconnectionstring", "sendSelectedDocumentsELVAVEL", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(er, "Error sending document.", LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Establece un documento para un objeto, generando su estructura y guardándolo en la base de datos.
        /// </summary>
        /// <param name="objectName">Nombre del objeto asociado.</param>
        /// <param name="objectNameERP">Nombre del objeto en el sistema ERP.</param>
        /// <param name="objectId">ID del objeto asociado.</param>
        /// <param name="documentName">Nombre del documento.</param>
        /// <param name="documentType">Tipo del documento.</param>
        /// <param name="base64">Contenido del documento en Base64.</param>
        /// <param name="cloudId">ID en la nube (si aplica).</param>
        /// <param name="cloudLink">Enlace en la nube (si aplica).</param>
        /// <param name="downloadLink">Enlace de descarga.</param>
        /// <param name="docAction">Acción del documento (subida, enlace, etc.).</param>
        /// <param name="defaultCategory">Categoría por defecto.</param>
        /// <param name="partialUpload">Indica si el archivo se sube por partes.</param>
        /// <param name="ignoreIfExists">Si ignora la verificación de existencia del documento.</param>
        /// <param name="confToken">Token de configuración del sistema.</param>
        /// <param name="categoryId">ID de la categoría del documento.</param>
        /// <param name="lastProcessName">Último proceso ejecutado.</param>
        /// <param name="lastAfterProcessName">Último proceso posterior.</param>
        /// <param name="FileSizeBytes">Tamaño del archivo en bytes (opcional).</param>
        /// <returns>Objeto <see cref="DocumentManagerControllerModel.DocumentResult"/> con información del documento guardado.</returns>
        public static DocumentManagerControllerModel.DocumentResult SetDocument(string objectName, string objectNameERP, string objectId, string documentName, string documentType, string base64, string cloudId, string cloudLink, string downloadLink, string docAction, string defaultCategory, bool partialUpload, bool ignoreIfExists = false, Object confToken = null, string categoryId = "", string lastProcessName = null, string lastAfterProcessName = null, double? FileSizeBytes = null)
        {
            // Upload entry point: GenerateDocument validates the file and computes the folder,
            // then SaveDocument stores the record and the file. The dynamic casts let confToken,
            // typed as Object here, bind to the ConfToken parameters at runtime, so it must hold a
            // ConfToken or null.
            DocumentManagerControllerModel.DocumentResult docResult = GenerateDocument(objectName, objectId, documentName, documentType, base64, cloudId, cloudLink, downloadLink, docAction, defaultCategory, partialUpload, ignoreIfExists, (dynamic)confToken, categoryId, lastProcessName, lastAfterProcessName, FileSizeBytes);

            // The same base64 goes to both calls: first for the size check when FileSizeBytes is
            // absent, then for the bytes written to disk.
            docResult = SaveDocument(docResult, base64, documentType, ignoreIfExists, (dynamic)confToken);
            return docResult;
        }

        /// <summary>
        /// Actualiza la información de un documento existente en un objeto específico.
        /// </summary>
        /// <param name="docGuid">GUID único del documento a actualizar.</param>
        /// <param name="objectName">Nombre del objeto al que pertenece el documento.</param>
        /// <param name="objectId">ID único del objeto.</param>
        /// <param name="name">Nuevo nombre del documento.</param>
        /// <param name="description">Nueva descripción del documento.</param>
        /// <param name="categoryId">Nuevo ID de la categoría del documento.</param>
        /// <param name="lastProcessName">>Nombre del último proceso ejecutado (opcional).</param>
        /// <param name="LastAfterProcessName">Nombre del último proceso ejecutado después de la actualización (opcional).</param>
        /// <returns>
        /// Un objeto <see cref="DocumentManagerControllerModel.DocumentResult"/> que indica el resultado de la operación.
        /// </returns>
        public static DocumentManagerControllerModel.DocumentResult UpdateDocument(string docGuid, string objectName, string objectId, string name, string description, string categoryId, string lastProcessName = null, string LastAfterProcessName = null)
        {
            try
            {
                EntityObject docObject;
                EntityObject documentsObjectConfig;
                EntityObject objectconfig;

                // Obtiene el objeto de documento y su configuración.
                docObject = new EntityObject("Document_Object", "Documents_Objects.DocGuid ='" + EscapeSqlValue(docGuid) + "' AND Documents_Objects.ObjectName ='" + EscapeSqlValue(objectName) + "' AND Documents_Objects.ObjectId ='" + EscapeSqlValue(objectId) + "'", GlobalVars.ConfToken);
                // The config and owning record are found through the object name stored on the
                // link row loaded above.
                documentsObjectConfig = new EntityObject("Documents_Object_Config", "ObjectName = '" + docObject["ObjectName"].ToString() + "'", GlobalVars.ConfToken);
                objectconfig = new EntityObject(docObject["ObjectName"].ToString(), documentsObjectConfig["ObjectPK"].ToString() + " = '" + EscapeSqlValue(objectId) + "'", GlobalVars.ConfToken);
                // Shared result. Every early return and the final return hand back this instance,
                // with flags set or not.
                DocumentManagerControllerModel.DocumentResult docResult = new DocumentManagerControllerModel.DocumentResult();

                // Procesamiento previo a la actualización, si está configurado.
                var configuration = docObject.Configuration;
                // First-call path, taken when LastAfterProcessName is blank: run the before-update
                // step, check permissions, then update the Document record. A resumed call skips
                // all of this and runs only the after-update chain.
                if (Util.IsBlank(LastAfterProcessName))
                {
                    // Because & binds tighter than ||, this runs when BeforeUpdate is set with an
                    // InsertType of Standard or ERPStoredProcedure, or whenever UpdateProcessName
                    // is set.
                    if (!Util.IsBlank(configuration.BeforeUpdate) & (configuration.InsertType == ObjectSettings.eUpdateType.Standard || configuration.InsertType == ObjectSettings.eUpdateType.ERPStoredProcedure) || !Util.IsBlank(configuration.UpdateProcessName))
                    {
                        ProcessManager.ProcessHelper ph;
                        // Without UpdateProcessName, the BeforeUpdate chain runs from
                        // lastProcessName. With one, the UpdateProcessName chain runs from
                        // getNextProcess(lastProcessName) up to UpdateProcessName.
                        if (Util.IsBlank(configuration.UpdateProcessName))
                        {
                            var process = new ProcessManager(configuration.BeforeUpdate, GlobalVars.ConfToken);
                            ph = process.runProcessChain(docObject, null, lastProcessName, true, true);
                        }
                        else
                        {
                            var process = new ProcessManager(configuration.UpdateProcessName, GlobalVars.ConfToken);
                            ph = process.runProcessChainFromUntil(docObject, null, process.getNextProcess(lastProcessName), configuration.UpdateProcessName);
                        }

                        // Failure returns permissionError. JavaScript returns lastProcessName and
                        // jsCode before any change is made.
                        if (!ph.Success)
                        {
                            docResult.permissionError = true;
                            return docResult;
                        }

                        if (!Util.IsBlank(ph.JSCode))
                        {
                            docResult.lastProcessName = ph.LastProcessName;
                            docResult.jsCode = ph.JSCode;
                            return docResult;
                        }
                    }

                    // Validación de permisos de lectura y escritura en el documento.

                    if (docObject.CanUpdate && objectconfig.CanView)
                    {
                        // Permissions are checked only after the before-update chain has run. The
                        // Document row is loaded by GUID alone, so the new name, description and
                        // category apply for every object linked to it.
                        EntityObject documentUpdate = new EntityObject("Document", "Documents.DocGuid ='" + EscapeSqlValue(docGuid) + "'", GlobalVars.ConfToken);

                        documentUpdate["Name"] = name;
                        documentUpdate["Description"] = description;
                        documentUpdate["CategoryId"] = categoryId;

                        // Updates with audits; a false return sets documentError and stops before
                        // the after chain.
                        if (!documentUpdate.Update(doAudits: true))
                        {
                            docResult.documentError = true;
                            return (docResult);
                        }
                    }
                    else
                    {
                        // Without update permission on the link or view permission on the owning
                        // record, both flags are set.
                        docResult.documentError = true;
                        docResult.permissionError = true;
                        return docResult;
                    }
                }

                // Procesamiento posterior a la actualización, si está configurado.
                if (!Util.IsBlank(configuration.AfterUpdate) & (configuration.UpdateType == ObjectSettings.eUpdateType.Standard || configuration.UpdateType == ObjectSettings.eUpdateType.ERPStoredProcedure) || !Util.IsBlank(configuration.UpdateProcessName))
                {
                    // After-update step. Because & binds tighter than ||, it runs when AfterUpdate
                    // is set with an UpdateType of Standard or ERPStoredProcedure, or when
                    // UpdateProcessName is set. It also runs on resumed calls.
                    ProcessManager.ProcessHelper ph;
                    // Without UpdateProcessName, the AfterUpdate chain runs from
                    // LastAfterProcessName. With one, the chain resumes after UpdateProcessName on
                    // a first call, or after LastAfterProcessName on a resumed one; no next
                    // process counts as success.
                    if (Util.IsBlank(configuration.UpdateProcessName))
                    {
                        var process = new ProcessManager(configuration.AfterUpdate, GlobalVars.ConfToken);
                        ph = process.runProcessChain(docObject, null, LastAfterProcessName, true, true);
                    }
                    else
                    {
                        var process = new ProcessManager(configuration.UpdateProcessName, GlobalVars.ConfToken);
                        string nextProcess = null;
                        if (Util.IsBlank(LastAfterProcessName))
                        {
                            nextProcess = process.getNextProcess(configuration.UpdateProcessName);
                        }
                        else
                        {
                            nextProcess = process.getNextProcess(LastAfterProcessName);
                        }

                        if (!Util.IsBlank(nextProcess))
                        {
                            ph = process.runProcessChainFromUntil(docObject, null, nextProcess);
                        }
                        else
                        {
                            ph = new ProcessManager.ProcessHelper();
                            ph.Success = true;
                        }
                    }

                    // A failed after chain reports permissionError although the record is already
                    // updated; JavaScript sets lastAfterProcessName for resuming.
                    if (!ph.Success)
                    {
                        docResult.permissionError = true;
                    }
                    else if (!Util.IsBlank(ph.JSCode))
                    {
                        docResult.lastAfterProcessName = ph.LastProcessName;
                        docResult.jsCode = ph.JSCode;
                    }
                }

                // No flags set means the update and every configured chain finished.
                return docResult;
            }
            catch (Exception e)
            {
                // Any failure is wrapped in a LocalizedException.
                throw new LocalizedException(e);
            }
        }

        /// <summary>
        /// Escapa las comillas simples de un valor para usarlo dentro de un literal SQL.
        /// </summary>
        /// <param name="value">Valor a escapar.</param>
        /// <returns>Valor con las comillas simples duplicadas.</returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal; for
            // example, O'Brien becomes O''Brien. null comes back as null, and concatenating it
            // adds nothing to the string.
            return value?.Replace("'", "''");
        }
    }
}
