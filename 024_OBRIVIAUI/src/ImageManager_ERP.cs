/*
 * Lists, zips, uploads, reorders and deletes the image rows stored in Objetos_Imagenes for a
 * record, together with the files they name under the folder held in the PATHIMAGENES
 * configuration value. Every public method loads the sysObjectImageSetting row for the object
 * name: its KeyProperty column locates the target record, and its other columns supply the ERP
 * object name, size limit, default category and download-name flag. Permission checks on the image
 * entity and the target record gate each call, and a denial is reported through the
 * permissionError and imageError flags rather than by throwing. File-system work runs inside
 * Impersonate.startImpersonation delegates. Errors are logged through Sentinel and rethrown;
 * SetImage rethrows as is, while the other methods wrap the error in a LocalizedException.
 */
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.Security;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using OBRIVIA.pelleNo;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Although it implements IImageManager, every member shown is static and uses the shared
    /// Web.GlobalVars.ConfToken, except SetImage, which can be given its own token.
    /// </summary>
    public class ImageManager_ERP : IImageManager
    {
        /// <summary>
        /// Process-wide lock held by SetImage while it reads the next Orden and the Principal
        /// count, inserts the row and writes the file. Without it, two uploads to the same record
        /// in this process could read the same maximum and get the same order number.
        /// </summary>
        private static object ImageLock = new object();

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; for example it's
        /// becomes it''s. Null comes back as null, which string concatenation treats as empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Gathers every image file of one record into a single zip under Custom/downloads and
        /// returns JavaScript that opens a download link for it. The link deletes the zip after it
        /// is served.
        /// </summary>
        public static norbeDor.Models.ui.ImageManagerControllerModel.ImageResult DownloadAllImages(string objectName, string objectNameERP, string objectId, string additionalWhere = null, string imageClassId = "")
        {
            Impersonate impersonate = new Impersonate();

            norbeDor.Models.ui.ImageManagerControllerModel.ImageResult imageResult = new norbeDor.Models.ui.ImageManagerControllerModel.ImageResult();

            try
            {
                // Filters image rows by the ERP object name and the record id passed by the
                // caller.
                string where = "Objetos_Imagenes.Objeto = '" + EscapeSql(objectNameERP) + "' AND Objetos_Imagenes.IdDocObjeto = '" + EscapeSql(objectId) + "'";

                // When both are given, additionalWhere takes priority and imageClassId is ignored.
                // The parentheses keep any OR inside additionalWhere from widening the object and
                // id filter.
                if (!Util.IsNull(additionalWhere))
                    where += " AND (" + additionalWhere + ")";
                else if (!string.IsNullOrEmpty(imageClassId))
                    where += " AND Objetos_Imagenes.IdClasificacion = '" + EscapeSql(imageClassId) + "'";

                EntityCollection images = new EntityCollection("RENRAVIA_Imagenes", where, Web.GlobalVars.ConfToken);

                // The settings row supplies KeyProperty, the name of the target table's key
                // column.
                EntityObject _OBImageSetting = new EntityObject("sysObjectImageSetting", "ObjectName = '" + EscapeSql(objectName) + "'", Web.GlobalVars.ConfToken);
                // The key column and the id form the lookup; for example KeyProperty Id and
                // objectId 42 give Id = '42'.
                EntityObject targetObject = new EntityObject(objectName, _OBImageSetting["KeyProperty"] + " = '" + EscapeSql(objectId.ToString()) + "'", Web.GlobalVars.ConfToken);

                // Only the target record is checked here; each image's own view right is checked
                // inside the loop.
                if (!targetObject.CanView)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;

                    return imageResult;
                }

                // Root folder of the stored image files. It is read from configuration on every
                // call.
                string pathImage = images.DataManager.GetValue("select valor from Lornevan_configuracion where Parametro like 'PATHIMAGENES'").ToString();
                if (string.IsNullOrEmpty(pathImage))
                    throw new InvalidOperationException("Asegurese de tener configurado el parámetro PATHIMAGENES en la BD");
                // Adds a trailing separator in the style the path already uses, so file names can
                // be appended directly: C:\imgs becomes C:\imgs\ and /srv/imgs becomes /srv/imgs/.
                if ((!pathImage.EndsWith("/")) && (!pathImage.EndsWith("\\")))
                {
                    if (pathImage.Contains("\\"))
                        pathImage = pathImage + "\\";
                    else
                        pathImage = pathImage + "/";
                }

                string folder = Web.GlobalVars.ConfToken.MapFrontPath("~\\Custom\\downloads\\");
                // The date, the time of day and a 32-character GUID keep zip names from colliding
                // between concurrent requests.
                string name = "ImagesDownload_" + DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("HHmmss") + "_" + Guid.NewGuid().ToString("N") + ".zip";

                // The delegate's return value is cast back to ImageResult and becomes the method's
                // result, so early returns inside it reach the caller.
                return (norbeDor.Models.ui.ImageManagerControllerModel.ImageResult)impersonate.startImpersonation(delegate
                {
                    // The whole archive is built in memory before anything is written to disk, so
                    // memory use grows with the total size of the images.
                    using (MemoryStream compressedFileStream = new MemoryStream())
                    {
                        // leaveOpen is true because disposing the archive writes the zip's central
                        // directory while the MemoryStream must stay readable for the copy below.
                        // Copying before this using block ends would produce an incomplete zip.
                        using (ZipArchive archive = new ZipArchive(compressedFileStream, ZipArchiveMode.Create, true))
                        {
                            foreach (EntityObject image in images)
                            {
                                // A single image the user may not view aborts the whole download,
                                // and no zip file is written.
                                if (!image.CanView)
                                {
                                    imageResult.imageError = true;
                                    imageResult.permissionError = true;

                                    return imageResult;
                                }

                                string fileName = pathImage + image["NombreFichero"].ToString();

                                // Rows whose file is missing are skipped silently. Each entry is
                                // named by the file name alone, without folders.
                                if (System.IO.File.Exists(fileName))
                                    archive.CreateEntryFromFile(fileName, Path.GetFileName(fileName));
                            }
                        }

                        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                        if (System.IO.File.Exists(folder + name))
                            System.IO.File.Delete(folder + name);

                        using (var fileStream = new FileStream(folder + name, FileMode.Create))
                        {
                            // Writing the archive left the stream position at the end, so it must
                            // be rewound or nothing would be copied.
                            compressedFileStream.Seek(0, SeekOrigin.Begin);
                            compressedFileStream.CopyTo(fileStream);
                        }
                    }

                    // DeleteAfterDownload removes the zip from the downloads folder once it has
                    // been served.
                    Download download = new Download()
                    {
                        Path = folder + name,
                        DeleteAfterDownload = true,
                    };

                    // Any tilde is stripped from the link before it is embedded in the window.open
                    // call returned to the browser.
                    imageResult.javacode = string.Format("window.open('{0}')", download.GetLink(false).Replace("~", ""));
                    imageResult.imageError = false;

                    return imageResult;
                });
            }
            catch (Exception ex)
            {
                // The method name is logged with an ERP suffix so these errors can be told apart
                // in the log.
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Error, "ImageManager", objectName, objectId, "ConfConnectionString", "DownloadAllImagesERP", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(ex, "Error downloading all images.", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Returns one ImageResult per matching image row, each carrying a download link valid for
        /// one hour. When permission is denied it returns a one-element array holding only the
        /// error flags.
        /// </summary>
        public static norbeDor.Models.ui.ImageManagerControllerModel.ImageResult[] GetImages(string objectId, string objectName, string imageId = null, string additionalWhere = null, string imageClassId = "")
        {
            try
            {
                // A blank image entity, used only for its CanViewCollection right and its
                // DataManager.
                EntityObject images = new EntityObject("RENRAVIA_Imagen", Web.GlobalVars.ConfToken);
                EntityObject _OBImageSetting = new EntityObject("sysObjectImageSetting", "ObjectName = '" + EscapeSql(objectName) + "'", Web.GlobalVars.ConfToken);
                EntityObject targetObject = new EntityObject(objectName, _OBImageSetting["KeyProperty"] + " = '" + EscapeSql(objectId) + "'", Web.GlobalVars.ConfToken);
                List<norbeDor.Models.ui.ImageManagerControllerModel.ImageResult> imageResult = new List<norbeDor.Models.ui.ImageManagerControllerModel.ImageResult>();


                if (!images.CanViewCollection || !targetObject.CanView)
                {
                    imageResult.Add(new norbeDor.Models.ui.ImageManagerControllerModel.ImageResult
                    {
                        permissionError = true,
                        imageError = true
                    });

                    return imageResult.ToArray();
                }

                // Same path lookup and separator normalisation as the other methods.
                string path = images.DataManager.GetValue("select valor from Lornevan_configuracion where Parametro like 'PATHIMAGENES'").ToString();
                if (string.IsNullOrEmpty(path))
                    throw new InvalidOperationException("Asegurese de tener configurado el parámetro PATHIMAGENES en la BD");
                if ((!path.EndsWith("/")) && (!path.EndsWith("\\")))
                {
                    if (path.Contains("\\"))
                        path = path + "\\";
                    else
                        path = path + "/";
                }
                // Here the ERP object name comes from the settings row's ERPObjectName column
                // instead of a parameter.
                string where = "Objetos_Imagenes.IdDocObjeto = '" + EscapeSql(objectId) + "' AND Objetos_Imagenes.Objeto = '" + _OBImageSetting["ERPObjectName"].ToString() + "'";

                // Filters are chosen by priority: a specific imageId first, then additionalWhere,
                // then the class id; only one of them is applied.
                if (!Util.IsNull(imageId))
                    where += " AND Objetos_Imagenes.IdDoc = '" + EscapeSql(imageId) + "'";
                else if (!Util.IsNull(additionalWhere))
                    where += " AND (" + additionalWhere + ")";
                else if (!string.IsNullOrEmpty(imageClassId))
                    where += " AND Objetos_Imagenes.IdClasificacion = '" + EscapeSql(imageClassId) + "'";

                // Rows are read from the TableData of the collection's default edit-list template
                // rather than from EntityObjects.
                foreach (var item in new EntityCollection("RENRAVIA_Imagenes", where, Web.GlobalVars.ConfToken).GetDefaultEditListTemplate(0, 100, "", null).TableData)
                {
                    // Principal must read as True or False and Orden must fit in an Int16, or the
                    // conversion throws and the whole call fails. classDescrip runs one extra
                    // query per row.
                    norbeDor.Models.ui.ImageManagerControllerModel.ImageResult imageItem = new norbeDor.Models.ui.ImageManagerControllerModel.ImageResult
                    {
                        imageId = item["IdDoc"].ToString(),
                        objectName = item["Objeto"].ToString(),
                        objectId = item["IdDocObjeto"].ToString(),
                        name = item["NombreFichero"].ToString(),
                        descrip = item["Descrip"].ToString(),
                        classId = item["IdClasificacion"].ToString(),
                        classDescrip = Convert.ToString(images.DataManager.GetValue(string.Format("SELECT Descrip FROM Objetos_Imagenes_Clasificacion WHERE IdClasificacion = '{0}';", item["IdClasificacion"].ToString()))),
                        mainImage = Convert.ToBoolean(item["Principal"].ToString()),
                        orderNumber = Convert.ToInt16(item["Orden"].ToString()),
                        DownloadDbName = Convert.ToBoolean(_OBImageSetting["DownloadBDName"]),
                        DbName = item["NombreFichero"].ToString()
                    };
                    // The link expires after one hour and keeps the file on disk. When
                    // DownloadBDName is set, the stored file name is used as the download name;
                    // otherwise Name is left empty.
                    Download download = new Download()
                    {
                        Path = path + item["NombreFichero"].ToString(),
                        DeleteAfterDownload = false,
                        ExpiredDate = DateTime.Now.AddHours(1),
                        Name = Convert.ToBoolean(_OBImageSetting["DownloadBDName"]) ? item["NombreFichero"].ToString() : ""
                    };
                    imageItem.path = download.GetLink(false);
                    imageResult.Add(imageItem);
                }
                return imageResult.ToArray();
            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Error, "ImageManager", objectName, objectId, "ConfConnectionString", "GetImagesERP", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);
                // The original exception is wrapped without a message of its own.
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Deletes every matching image row of a record and its file, one at a time. It stops at
        /// the first row the user may not delete or that fails to delete, and rows deleted before
        /// that point stay deleted.
        /// </summary>
        public static norbeDor.Models.ui.ImageManagerControllerModel.ImageResult RemoveAllImages(string objectName, string objectNameERP, string objectId, string additionalWhere = null, string imageClassId = "")
        {
            Impersonate impersonate = new Impersonate();

            norbeDor.Models.ui.ImageManagerControllerModel.ImageResult imageResult = new norbeDor.Models.ui.ImageManagerControllerModel.ImageResult();

            try
            {
                // Same filter rules as DownloadAllImages: additionalWhere wins over imageClassId.
                string where = "Objetos_Imagenes.Objeto = '" + EscapeSql(objectNameERP) + "' AND Objetos_Imagenes.IdDocObjeto = '" + EscapeSql(objectId) + "'";

                if (!Util.IsNull(additionalWhere))
                    where += " AND (" + additionalWhere + ")";
                else if (!string.IsNullOrEmpty(imageClassId))
                    where += " AND Objetos_Imagenes.IdClasificacion = '" + EscapeSql(imageClassId) + "'";

                EntityCollection images = new EntityCollection("RENRAVIA_Imagenes", where, Web.GlobalVars.ConfToken);

                EntityObject _OBImageSetting = new EntityObject("sysObjectImageSetting", "ObjectName = '" + EscapeSql(objectName) + "'", Web.GlobalVars.ConfToken);
                EntityObject targetObject = new EntityObject(objectName, _OBImageSetting["KeyProperty"] + " = '" + EscapeSql(objectId.ToString()) + "'", Web.GlobalVars.ConfToken);

                // The target record only needs view rights; the delete right is checked per image
                // inside the loop.
                if (!targetObject.CanView)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;

                    return imageResult;
                }

                string path = images.DataManager.GetValue("select valor from Lornevan_configuracion where Parametro like 'PATHIMAGENES'").ToString();
                if (string.IsNullOrEmpty(path))
                    throw new InvalidOperationException("Asegurese de tener configurado el parámetro PATHIMAGENES en la BD");
                if ((!path.EndsWith("/")) && (!path.EndsWith("\\")))
                {
                    if (path.Contains("\\"))
                        path = path + "\\";
                    else
                        path = path + "/";
                }

                // Row deletes and file deletes both run under impersonation, and the delegate's
                // result is returned.
                return (norbeDor.Models.ui.ImageManagerControllerModel.ImageResult)impersonate.startImpersonation(delegate
                {
                    foreach (EntityObject image in images)
                    {
                        // The file name is captured before Delete, while the row is still loaded.
                        string fileName = image["NombreFichero"].ToString();

                        // Images processed before a denied one have already been removed along
                        // with their files.
                        if (!image.CanDelete)
                        {
                            imageResult.imageError = true;
                            imageResult.permissionError = true;

                            return imageResult;
                        }

                        // A main image has Principal cleared and saved before it is deleted. The
                        // comparison relies on the boolean rendering as the text True.
                        if (image["Principal"].ToString() == "True")
                        {
                            image["Principal"] = 0;
                            image.Update();
                        }

                        // On failure the loop stops and this row's file is kept, so an existing
                        // row never points to a deleted file.
                        if (!image.Delete())
                        {
                            imageResult.imageError = true;

                            return imageResult;
                        }

                        // The file is removed only after its row has been deleted successfully.
                        if (System.IO.File.Exists(path + fileName))
                            System.IO.File.Delete(path + fileName);
                    }

                    imageResult.imageError = false;

                    return imageResult;
                });
            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Error, "ImageManager", objectName, objectId, "ConfConnectionString", "RemoveAllImagesERP", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(ex, "Error removing all images.", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Deletes a single image: it promotes another image when the deleted one was the main
        /// image, closes the gap it leaves in Orden and removes its file. Any JavaScript produced
        /// by the entity's delete processes is returned together with the process names needed to
        /// resume them.
        /// </summary>
        public static norbeDor.Models.ui.ImageManagerControllerModel.ImageResult RemoveImage(string imageId, string objectName, string lastProcessName = null, string lastAfterProcessName = null)
        {
            Impersonate impersonate = new Impersonate();

            try
            {
                // Loads the row by IdDoc; objectName is used only to load the settings row.
                EntityObject image = new EntityObject("RENRAVIA_Imagen", String.Format("Objetos_Imagenes.IdDoc = '{0}'", EscapeSql(imageId)), Web.GlobalVars.ConfToken);

                EntityObject _OBImageSetting = new EntityObject("sysObjectImageSetting", "ObjectName = '" + EscapeSql(objectName) + "'", Web.GlobalVars.ConfToken);

                norbeDor.Models.ui.ImageManagerControllerModel.ImageResult imageResult = new norbeDor.Models.ui.ImageManagerControllerModel.ImageResult();

                // Only the image's delete right is checked; the target record is not loaded here.
                if (!image.CanDelete)
                {
                    imageResult.imageError = true;

                    imageResult.permissionError = true;
                    return imageResult;
                }

                string path = image.DataManager.GetValue("select valor from Lornevan_configuracion where Parametro like 'PATHIMAGENES'").ToString();
                if (string.IsNullOrEmpty(path))
                    throw new InvalidOperationException("Asegurese de tener configurado el parámetro PATHIMAGENES en la BD");
                if ((!path.EndsWith("/")) && (!path.EndsWith("\\")))
                {
                    if (path.Contains("\\"))
                        path = path + "\\";
                    else
                        path = path + "/";
                }

                // Captured before Delete, because the row's values are needed afterwards to locate
                // the file.
                string fileName = image["NombreFichero"].ToString();

                // For a main image, Principal is cleared first. If that update succeeds, the row
                // whose Orden is MIN(Orden)+1 becomes main; with orders 1, 2 and 3 and the main
                // image at 1, the image at order 2 takes over.
                if (image["Principal"].ToString() == "True")
                {
                    image["Principal"] = 0;

                    if (image.Update())
                        image.DataManager.ExecuteSql($"UPDATE Objetos_Imagenes SET Principal = 1 WHERE Objeto = '{image["Objeto"].ToString()}' AND IdDocObjeto = {image["IdDocObjeto"].ToString()} AND Orden = (SELECT MIN(Orden) + 1 AS Orden FROM Objetos_Imagenes WHERE Objeto ='{image["Objeto"].ToString()}' AND IdDocObjeto = {image["IdDocObjeto"].ToString()})");
                }

                // The process names are passed through so a delete interrupted by client-side
                // JavaScript can resume where it stopped. When Delete fails, the file and the
                // other images' orders are left unchanged.
                if (!image.Delete(lastProcessName: lastProcessName, lastAfterProcessName: lastAfterProcessName))
                {
                    imageResult.imageError = true;
                    return imageResult;
                }

                return (norbeDor.Models.ui.ImageManagerControllerModel.ImageResult)impersonate.startImpersonation(delegate
                {
                    // JavaScript from the before-delete chain is reported only when both the code
                    // and the process name are present.
                    if (!Util.IsBlank(image.LastReturnvalues.JSCode) && !Util.IsBlank(image.LastReturnvalues.LastProcessName))
                    {
                        imageResult.lastProcessName = image.LastReturnvalues.LastProcessName;
                        imageResult.jsCode = image.LastReturnvalues.JSCode;
                    }

                    // Closes the gap left by the deleted image: with orders 1, 2 and 3 and image 2
                    // removed, the image at 3 becomes 2.
                    image.DataManager.ExecuteSql($"UPDATE Objetos_Imagenes SET Orden = Orden - 1 WHERE Objeto = '{image["Objeto"].ToString()}' AND IdDocObjeto = {image["IdDocObjeto"].ToString()} AND Orden > {image["Orden"].ToString()}");

                    if (System.IO.File.Exists(path + fileName))
                        System.IO.File.Delete(path + fileName);

                    // JavaScript from the after-delete chain overwrites any earlier jsCode and
                    // reports lastAfterProcessName so the client can resume that chain.
                    if (!Util.IsBlank(image.LastReturnvalues.JSCode))
                    {
                        imageResult.lastAfterProcessName = image.LastReturnvalues.LastAfterProcessName;
                        imageResult.jsCode = image.LastReturnvalues.JSCode;
                    }

                    return imageResult;
                });
            }
            catch (Exception ex)
            {
                // Logged under the image entity and the image id, because no target record is
                // involved.
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Error, "ImageManager", "RENRAVIA_Imagen", imageId, "ConfConnectionString", "RemoveImageERP", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(ex, "Error removing image.", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Uploads one image for a record in up to three phases: a before-insert process chain, the
        /// row insert plus file write inside a transaction, and an after-insert process chain.
        /// Either chain can stop with JavaScript for the client. A later call passing
        /// lastProcessName resumes the before-insert chain; passing lastAfterProcessName skips
        /// straight to the after-insert chain without inserting again.
        /// </summary>
        public static norbeDor.Models.ui.ImageManagerControllerModel.ImageResult SetImage(string objectName, string objectNameERP, string objectId, string name, string base64, bool ignoreIfExists = false, object confToken = null, string imageClassId = "", string creationDate = "", string descrip = "", string lastProcessName = null, string lastAfterProcessName = null)
        {
            Impersonate impersonate = new Impersonate();
            // A token passed in must be a ConfToken, or the cast throws InvalidCastException
            // before the try block.
            OBRIVIA.Configuration.Tokens.ConfToken conftoken = confToken == null ? Web.GlobalVars.ConfToken : (OBRIVIA.Configuration.Tokens.ConfToken)confToken;
            // Declared outside the try block so the finally block can roll back its transaction.
            EntityObject image = null;

            try
            {
                image = new EntityObject("RENRAVIA_Imagen", conftoken);
                EntityObject _OBImageSetting = new EntityObject("sysObjectImageSetting", "ObjectName = '" + EscapeSql(objectName) + "'", conftoken);
                EntityObject targetObject = new EntityObject(objectName, _OBImageSetting["KeyProperty"] + " = '" + EscapeSql(objectId) + "'", conftoken);
                norbeDor.Models.ui.ImageManagerControllerModel.ImageResult imageResult = new norbeDor.Models.ui.ImageManagerControllerModel.ImageResult();

                // Needs the right to insert images and the right to view the target record.
                if (!image.CanInsert || !targetObject.CanView)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;
                    return imageResult;
                }

                // Allowed extensions are stored pipe-separated; for example .jpg|.png splits into
                // .jpg and .png after lowercasing.
                string extesions = Convert.ToString(_OBImageSetting.DataManager.GetValue(string.Format("SELECT Extensions.Extensions FROM Objects_Images_Settings INNER JOIN Extensions ON Objects_Images_Settings.ExtensionId = Extensions.ExtensionId WHERE ObjectName = '{0}';", EscapeSql(objectName))));
                string[] fileExtensions = extesions.ToLower().Split('|');

                // Matches any run of characters other than word characters, hyphens, spaces and
                // dots, so those runs are removed from the base name.
                Regex rgx = new Regex("[^\\w- .]+");

                // The extension is taken from the last dot and lowercased, defaulting to .jpg when
                // there is no dot. For example, My Photo(1).JPG gives .jpg and the base name My
                // Photo1, while a name with no dot becomes Image.jpg.
                string fileExtension = name.LastIndexOf(".") == -1 ? ".jpg" : name.Substring(name.LastIndexOf(".")).ToLower();
                name = name.LastIndexOf(".") == -1 ? "Image" : rgx.Replace(name.Substring(0, name.LastIndexOf(".")), "");
                string newName = name;

                // Only a setting of exactly .* accepts every extension; otherwise the lowercased
                // extension must match one of the listed entries exactly.
                if (!fileExtensions.Contains(fileExtension) && extesions != ".*")
                    throw new LocalizedException("File extension not accepted.", Exceptions.LocalizedException.SeverityTypes.Error, null);

                // Read before the transaction starts; it gets its trailing separator later, inside
                // the lock.
                string rootPath = image.DataManager.GetValue("select valor from Lornevan_configuracion where Parametro like 'PATHIMAGENES'").ToString();
                if (string.IsNullOrEmpty(rootPath))
                    throw new InvalidOperationException("Asegurese de tener configurado el parámetro PATHIMAGENES en la BD");

                // Because && binds tighter than ||, the chain runs only when no after-insert
                // resume is pending and either BeforeInsert is set with a Standard or
                // ERPStoredProcedure insert type, or InsertProcessName is set.
                if (Util.IsBlank(lastAfterProcessName) && (!Util.IsBlank(image.Configuration.BeforeInsert) && (image.Configuration.InsertType == ObjectSettings.eUpdateType.Standard || image.Configuration.InsertType == ObjectSettings.eUpdateType.ERPStoredProcedure) || !Util.IsBlank(image.Configuration.InsertProcessName)))
                {
                    ProcessManager.ProcessHelper beforeInsertAttachResult;
                    ProcessManager processManager;

                    // Without InsertProcessName, the BeforeInsert chain runs, resuming after
                    // lastProcessName. Otherwise the InsertProcessName chain runs from the process
                    // after lastProcessName until InsertProcessName itself.
                    if (Util.IsBlank(image.Configuration.InsertProcessName))
                    {
                        processManager = new ProcessManager(image.Configuration.BeforeInsert, Web.GlobalVars.ConfToken);
                        beforeInsertAttachResult = processManager.runProcessChain(image, lastProcessName: lastProcessName);
                    }
                    else
                    {
                        processManager = new ProcessManager(image.Configuration.InsertProcessName, Web.GlobalVars.ConfToken);
                        beforeInsertAttachResult = processManager.runProcessChainFromUntil(image, processKey: processManager.getNextProcess(lastProcessName), until: image.Configuration.InsertProcessName);
                    }

                    // A failed chain is reported as a permission error, and nothing has been
                    // inserted yet.
                    if (!beforeInsertAttachResult.Success)
                    {
                        imageResult.permissionError = true;
                        return imageResult;
                    }

                    // JavaScript ends this call before any insert. Sending LastProcessName back
                    // later resumes the chain through the branches above.
                    if (!Util.IsBlank(beforeInsertAttachResult.JSCode))
                    {
                        imageResult.lastProcessName = beforeInsertAttachResult.LastProcessName;
                        imageResult.jsCode = beforeInsertAttachResult.JSCode;
                        return imageResult;
                    }
                }

                // Skipped on an after-insert resume, so the row and file from the earlier call are
                // not created twice.
                if (Util.IsBlank(lastAfterProcessName))
                {
                    // Base64 encodes 3 bytes in 4 characters, so length times 3/4 estimates the
                    // decoded size, and dividing by 1048576 converts it to megabytes. For example,
                    // 4,000,000 characters is about 2.86 MB, which a MaximumSize of 2 rejects.
                    // MaximumSize must parse as an int.
                    if (!Util.IsBlank(_OBImageSetting["MaximumSize"]) && (base64.Length * (3.0 / 4.0)) / 1048576 > int.Parse(_OBImageSetting["MaximumSize"].ToString()))
                        throw new Exception(new Translator().Translate("The file size exceeds the maximum allowed.") + " (" + _OBImageSetting["MaximumSize"].ToString() + " MB)");

                    // Decoded outside the lock; invalid base64 throws FormatException, which is
                    // logged and rethrown.
                    byte[] stream = Convert.FromBase64String(base64);
                    lock (ImageLock)
                    {
                        // Opens a transaction so the finally block can roll the row back if
                        // anything after the insert fails or returns early.
                        image.DataManager.BeginTrans();

                        // The next Orden is the record's highest plus one, or 1 when the record
                        // has no images yet.
                        int orden = int.Parse(image.DataManager.GetValue("select isnull(max(Orden),0)+1 as Orden from Objetos_Imagenes where IdDocObjeto='" + EscapeSql(objectId) + "' AND Objeto='" + EscapeSql(objectNameERP) + "'").ToString());
                        // The number of main images already present; zero makes this upload the
                        // main image below.
                        int principal = int.Parse(image.DataManager.GetValue("select count(*) as Count from Objetos_Imagenes where IdDocObjeto='" + EscapeSql(objectId) + "' AND Objeto='" + EscapeSql(objectNameERP) + "' and Principal = 1").ToString());

                        // Falls back to the settings' DefaultCategoryId and then to 0. The value
                        // must parse as an int where IdClasificacion is set.
                        if (string.IsNullOrEmpty(imageClassId))
                        {
                            imageClassId = _OBImageSetting["DefaultCategoryId"].ToString();

                            if (string.IsNullOrEmpty(imageClassId))
                                imageClassId = "0";
                        }

                        if ((!rootPath.EndsWith("/")) && (!rootPath.EndsWith("\\")))
                        {
                            if (rootPath.Contains("\\"))
                                rootPath = rootPath + "\\";
                            else
                                rootPath = rootPath + "/";
                        }

                        // The delegate's boolean result is ignored; the outcome is read back from
                        // imageResult's flags after it returns.
                        impersonate.startImpersonation(delegate
                        {
                            if (!Directory.Exists(rootPath))
                                Directory.CreateDirectory(rootPath);

                            int imageCount = 0;

                            // Adds a numeric suffix until the name is free; if photo.jpg exists,
                            // photo_1.jpg and then photo_2.jpg are tried. With ignoreIfExists, the
                            // first clash ends the upload with no insert and no path, and the open
                            // transaction is rolled back by the finally block.
                            while (System.IO.File.Exists(rootPath + newName + fileExtension))
                            {
                                if (ignoreIfExists)
                                {
                                    imageResult.imageError = false;

                                    return false;
                                }

                                imageCount++;
                                newName = name + "_" + imageCount.ToString();
                            }

                            // A failure to rotate or strip metadata keeps the original bytes and
                            // does not stop the upload.
                            try
                            {
                                stream = Util.RotateAndDeleteExif(stream, fileExtension);
                            }
                            catch
                            {

                            }

                            string fileName = rootPath + newName + fileExtension;

                            // Descrip always starts empty, even though a descrip parameter is
                            // accepted.
                            image["Objeto"] = objectNameERP;
                            image["NombreFichero"] = newName + fileExtension;
                            image["IdDocObjeto"] = objectId;
                            image["Orden"] = orden;
                            image["Descrip"] = "";
                            image["IdClasificacion"] = int.Parse(imageClassId);

                            if (principal == 0)
                                image["Principal"] = 1;
                            else
                                image["Principal"] = 0;

                            // A failed insert sets imageError, and the transaction is rolled back
                            // by the finally block.
                            if (!image.Insert(true, null, null, true))
                            {
                                imageResult.imageError = true;

                                return false;
                            }

                            // The file is written only after the row is inserted, so a failed
                            // insert leaves no file. If this write throws, the finally block rolls
                            // the row back.
                            System.IO.File.WriteAllBytes(fileName, stream);

                            if (!System.IO.File.Exists(fileName))
                            {
                                imageResult.imageError = true;
                                return false;
                            }

                            // Commits only after both the row and the file exist, so the database
                            // never keeps a row without its file.
                            if (image.DataManager.InTrans)
                                image.DataManager.CommitTrans();

                            // The returned link is valid for one hour and leaves the file in
                            // place.
                            Download dl = new Download()
                            {
                                Path = fileName,
                                DeleteAfterDownload = false,
                                ExpiredDate = DateTime.Now.AddHours(1),
                            };

                            imageResult.path = dl.GetLink(false);
                            imageResult.name = newName + fileExtension;
                            // IdDoc is read after Insert, which is when the new row's key is
                            // available.
                            imageResult.imageId = image["IdDoc"].ToString();
                            imageResult.objectName = objectNameERP;
                            imageResult.objectId = objectId;
                            imageResult.descrip = "";
                            imageResult.classId = image["IdClasificacion"].ToString();
                            imageResult.classDescrip = Convert.ToString(image.DataManager.GetValue(string.Format("SELECT Descrip FROM Objetos_Imagenes_Clasificacion WHERE IdClasificacion = '{0}';", image["IdClasificacion"].ToString())));
                            imageResult.mainImage = Convert.ToBoolean(image["Principal"]);
                            imageResult.orderNumber = orden;

                            return true;
                        });

                        // An error flagged inside the delegate returns before the after-insert
                        // chain. The finally block then rolls back the uncommitted row.
                        if (imageResult.imageError || imageResult.permissionError)
                            return imageResult;
                    }
                }

                // Runs both on a fresh upload and on an after-insert resume, under the same type
                // conditions as the before-insert chain.
                if (!Util.IsBlank(image.Configuration.AfterInsert) && (image.Configuration.InsertType == ObjectSettings.eUpdateType.Standard || image.Configuration.InsertType == ObjectSettings.eUpdateType.ERPStoredProcedure) || !Util.IsBlank(image.Configuration.InsertProcessName))
                {
                    ProcessManager.ProcessHelper afterInsertAttachResult;
                    ProcessManager processManager;
                    // Without InsertProcessName, the AfterInsert chain runs, resuming after
                    // lastAfterProcessName, which is null on the first pass.
                    if (Util.IsBlank(image.Configuration.InsertProcessName))
                    {
                        processManager = new ProcessManager(image.Configuration.AfterInsert, Web.GlobalVars.ConfToken);
                        afterInsertAttachResult = processManager.runProcessChain(image, lastProcessName: lastAfterProcessName);
                    }
                    else
                    {
                        processManager = new ProcessManager(image.Configuration.InsertProcessName, Web.GlobalVars.ConfToken);
                        string keyProcess = null;

                        // On the first pass, the chain continues after InsertProcessName, where
                        // the before-insert run stopped; on a resume, it continues after
                        // lastAfterProcessName.
                        if (Util.IsBlank(lastAfterProcessName))
                            keyProcess = processManager.getNextProcess(image.Configuration.InsertProcessName);
                        else
                            keyProcess = processManager.getNextProcess(lastAfterProcessName);

                        // When no process follows, the phase counts as successful.
                        if (!Util.IsBlank(keyProcess))
                            afterInsertAttachResult = processManager.runProcessChainFromUntil(image, processKey: keyProcess);
                        else
                        {
                            afterInsertAttachResult = new ProcessManager.ProcessHelper();
                            afterInsertAttachResult.Success = true;
                        }
                    }

                    // A failed after-insert chain is flagged as a permission error, but the row
                    // and file stay committed.
                    if (!afterInsertAttachResult.Success)
                        imageResult.permissionError = true;
                    else if (!Util.IsBlank(afterInsertAttachResult.JSCode))
                    {
                        // Sending LastProcessName back as lastAfterProcessName skips the upload
                        // block and resumes this chain.
                        imageResult.lastAfterProcessName = afterInsertAttachResult.LastProcessName;
                        imageResult.jsCode = afterInsertAttachResult.JSCode;
                    }
                }

                return imageResult;
            }
            catch (Exception ex)
            {
                // Logged with the token actually in use, and the original exception is rethrown
                // unchanged.
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Error, "ImageManager", objectName, objectId, "ConfConnectionString", "SetImageERP", conftoken.UserSecurity.UserName, conftoken.UserSecurity.UserId);
                throw;
            }
            finally
            {
                // Rolls back anything not committed: early returns and exceptions after BeginTrans
                // both land here.
                if (image != null && image.DataManager.InTrans)
                    image.DataManager.RollbackTrans();
            }
        }

        /// <summary>
        /// Sets one image's main flag and position, then adjusts the record's other images so
        /// exactly one stays main and orders stay contiguous. It returns the IdDoc of the record's
        /// main image after the change.
        /// </summary>
        public static norbeDor.Models.ui.ImageManagerControllerModel.ImageResult UpdateImage(string imageId, bool mainImage, int orderNumber, string objectName)
        {
            try
            {
                EntityObject image = new EntityObject("RENRAVIA_Imagen", String.Format("Objetos_Imagenes.IdDoc = '{0}'", EscapeSql(imageId)), Web.GlobalVars.ConfToken);

                EntityObject _OBImageSetting = new EntityObject("sysObjectImageSetting", "ObjectName = '" + EscapeSql(objectName) + "'", Web.GlobalVars.ConfToken);
                // The target record is found through the image row's own IdDocObjeto, so
                // objectName only selects the settings row and table.
                EntityObject targetObject = new EntityObject(objectName, _OBImageSetting["KeyProperty"] + " = '" + image["IdDocObjeto"].ToString() + "'", Web.GlobalVars.ConfToken);

                norbeDor.Models.ui.ImageManagerControllerModel.ImageResult imageResult = new norbeDor.Models.ui.ImageManagerControllerModel.ImageResult();

                // The incoming position is shifted by one to match Orden, so position 0 becomes
                // Orden 1, the order SetImage gives a record's first image.
                orderNumber++;

                if (!image.CanUpdate || !targetObject.CanView)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;
                    return imageResult;
                }

                string objectNameERP = image["Objeto"].ToString();
                string objectId = image["IdDocObjeto"].ToString();

                // The old values are read before they are overwritten; they decide which
                // adjustments follow.
                bool currentMainImage = Convert.ToBoolean(image["Principal"].ToString());
                short currentOrderNumber = Convert.ToInt16(image["Orden"].ToString());

                string orderShift;
                string orderRange;

                image["Principal"] = mainImage;
                image["Orden"] = orderNumber;

                // When the update fails, the other images are left untouched.
                if (!image.Update())
                {
                    imageResult.imageError = true;
                    return imageResult;
                }

                if (mainImage != currentMainImage)
                {
                    // Making this image main clears Principal on every other image of the record.
                    if (mainImage)
                        image.DataManager.ExecuteSql(string.Format("UPDATE Objetos_Imagenes SET Principal = 0 WHERE Objeto = '{0}' AND IdDocObjeto = '{1}' AND Principal = 1 AND IdDoc <> '{2}'", objectNameERP, objectId, EscapeSql(imageId)));
                    else if (Convert.ToInt16(image.DataManager.GetValue(string.Format("SELECT COUNT(IdDoc) AS IdDoc FROM Objetos_Imagenes WHERE Objeto = '{0}' AND IdDocObjeto = '{1}' AND Principal = 1", objectNameERP, objectId))) == 0)
                        image.DataManager.ExecuteSql(string.Format("UPDATE TOP (1) Objetos_Imagenes SET Principal = 1 WHERE Objeto = '{0}' AND IdDocObjeto = '{1}' AND Orden = (SELECT MIN(Orden) AS Orden FROM Objetos_Imagenes WHERE Objeto = '{0}' AND IdDocObjeto = '{1}' AND IdDoc <> '{2}') AND IdDoc <> '{2}'", objectNameERP, objectId, EscapeSql(imageId)));
                }

                // Shifts the other images inside the moved range by one. Moving from 5 to 2 turns
                // 2, 3 and 4 into 3, 4 and 5; moving from 2 to 5 turns 3, 4 and 5 into 2, 3 and 4.
                if (orderNumber != currentOrderNumber)
                {
                    if (orderNumber < currentOrderNumber)
                    {
                        orderShift = "+";
                        orderRange = orderNumber.ToString() + " AND " + currentOrderNumber.ToString();
                    }
                    else
                    {
                        orderShift = "-";
                        orderRange = currentOrderNumber.ToString() + " AND " + orderNumber.ToString();
                    }

                    image.DataManager.ExecuteSql(string.Format("UPDATE Objetos_Imagenes SET Orden = Orden {0} 1 WHERE Objeto = '{1}' AND IdDocObjeto = '{2}' AND IdDoc <> '{3}' AND Orden BETWEEN {4}", orderShift, objectNameERP, objectId, EscapeSql(imageId), orderRange));
                }

                // The client learns which image is main after any demotion or promotion.
                imageResult.imageId = Convert.ToString(image.DataManager.GetValue(string.Format("SELECT IdDoc FROM Objetos_Imagenes WHERE Objeto = '{0}'  AND IdDocObjeto = '{1}' AND Principal = 1", objectNameERP, objectId)));

                return imageResult;
            }
            catch (Exception ex)
            {
                // Logged under the image entity and the image id, not the target object.
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Error, "ImageManager", "RENRAVIA_Imagen", imageId, "ConfConnectionString", "UpdateImageERP", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(ex, "Error updating image.", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }
    }
}
