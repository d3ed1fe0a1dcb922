/*
 * Manages image files attached to business objects, using Objects_Images records for the metadata
 * and a per-object settings row for the key column, root folder, size limit and naming options.
 * Each public method builds a filter from the object's identity and checks permissions on both the
 * image entity and the owning object. It then does its file and stored-procedure work inside an
 * Impersonate.startImpersonation delegate and reports the outcome through ImageResult flags.
 * Insert and delete can run in stages around configured process chains: when a chain returns
 * script code, the method stops early and hands back the last process name so the caller can pass
 * it on the next call. Errors are logged through Sentinel and rethrown.
 */
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.General;
using System;
using System.Data;
using System.IO.Compression;
using OBRIVIA.Web;
using OBRIVIA.Security;
using OBRIVIA.Environment;
using OBRIVIA.Processing;
using OBRIVIA.galtaVex;
using System.Collections.Generic;
using System.Linq;
using OBRIVIA.pelleNo;
using Microsoft.AspNetCore.Http;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities;
using OBRIVIA.Objects;
using System.IO;
using static norbeDor.Models.ui.ImageManagerControllerModel;
using System.Text.RegularExpressions;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Every member is static, and the methods share no state beyond the GlobalVars configuration
    /// token and the database tables they query.
    /// </summary>
    public class ImageManager_ELVAVEL : IImageManager
    {
        /// <summary>
        /// Download all images.
        /// </summary>
        /// <param name="objectName">Object name, e.g. 'adCatalogProduct'</param>
        /// <param name="objectId">Object identifier</param>
        /// <param name="additionalWhere">e.g. Test = 1 AND Example = 2</param>
        /// <param name="imageClassId">e.g. 'sysimg-generic'</param>
        /// <returns>ImageResult Model</returns>
        public static ImageResult DownloadAllImages(string objectName, string objectNameERP, string objectId, string additionalWhere = null, string imageClassId = "")
        {
            // The zip work runs inside imp.startImpersonation, and the delegate's return value is
            // cast back to ImageResult, so each return inside the delegate is the method's result.
            Impersonate imp = new Impersonate();
            ImageResult imageResult = new ImageResult();
            try
            {
                // The filter starts with the object id and name; SqlValue doubles single quotes,
                // so an id such as O'Neil becomes 'O''Neil' inside the literal.
                string sqlWhere = "Objects_Images.ObjectId = '" + SqlValue(objectId) + "' AND Objects_Images.ObjectName = '" + SqlValue(objectName) + "'";
                // additionalWhere takes precedence: when it is given, imageClassId is ignored. The
                // fragment is appended as written, wrapped in parentheses so that an OR inside it
                // stays grouped and does not widen the ObjectId/ObjectName condition.
                if (!Util.IsNull(additionalWhere))
                {
                    sqlWhere += " AND (" + additionalWhere + ")";

                }
                else if (!string.IsNullOrEmpty(imageClassId))
                {
                    sqlWhere += " AND Objects_Images.ImageClassId = '" + SqlValue(imageClassId) + "'";
                }
                EntityCollection images = new EntityCollection("sysObjectImages", sqlWhere, GlobalVars.ConfToken);
                // The settings row for this object name supplies KeyProperty, the column used to
                // find the owning record.
                EntityObject imagesSettings = new EntityObject("sysObjectImageSetting", "ObjectName = '" + SqlValue(objectName.ToString()) + "'", GlobalVars.ConfToken);
                // With KeyProperty "ProductId" and objectId 42, the owning record is looked up
                // with ProductId = '42'.
                EntityObject obj = new EntityObject(objectName.ToString(), imagesSettings["KeyProperty"].ToString() + " = '" + SqlValue(objectId.ToString()) + "'", GlobalVars.ConfToken);
                // The owner is checked before impersonation starts, so a user who cannot view it
                // gets both error flags and no file is read.
                if (!obj.CanView)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;
                    return imageResult;
                }
                string folder = GlobalVars.ConfToken.MapImagePath(@"~\Custom\downloads\");
                // The date and time parts come from separate DateTime.Now calls in yyyyMMdd and
                // HHmmss format; the GUID in "N" format adds 32 hex digits without hyphens, so two
                // requests in the same second still get different names.
                string name = "ImagesDownload_" + DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("HHmmss") + "_" + Guid.NewGuid().ToString("N") + ".zip";

                return (ImageResult)imp.startImpersonation(() =>
                {
                    // The archive is built fully in memory and only written to disk once it is
                    // complete.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // leaveOpen is true so that disposing the archive, which writes the zip's
                        // central directory, does not also close memoryStream; the stream must be
                        // closed from the archive's side before it is copied to the file.
                        using (ZipArchive zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                        {
                            foreach (EntityObject image in images)
                            {
                                // A single image the user may not view aborts the whole download
                                // from inside the loop, and no zip file is written.
                                if (!image.CanView)
                                {
                                    imageResult.imageError = true;
                                    imageResult.permissionError = true;
                                    return imageResult;
                                }
                                // Image paths are stored as virtual paths and resolved to physical
                                // ones through MapImagePath.
                                string path = GlobalVars.ConfToken.MapImagePath(image["Path"].ToString());
                                // Records whose file is missing on disk are skipped without an
                                // error. Each entry is named by file name only, so the zip is
                                // flat.
                                if (System.IO.File.Exists(path))
                                {
                                    zipArchive.CreateEntryFromFile(path, Path.GetFileName(path));
                                }
                            }
                        }
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                        // Any existing file with the same name is removed before FileMode.Create
                        // writes the new one.
                        if (System.IO.File.Exists(folder + name))
                        {
                            System.IO.File.Delete(folder + name);
                        }
                        using (FileStream file = new FileStream(folder + name, FileMode.Create))
                        {
                            // Writing the archive left the stream position at its end, and CopyTo
                            // copies from the current position, so the stream is rewound first or
                            // the file would be empty.
                            memoryStream.Seek(0, SeekOrigin.Begin);
                            memoryStream.CopyTo(file);
                        }
                    }
                    // DeleteAfterDownload makes the generated zip a one-time file rather than
                    // something kept in the downloads folder.
                    Download downloadImg = new Download()
                    {
                        Path = folder + name,
                        DeleteAfterDownload = true,
                    };
                    // The caller receives a window.open script instead of the bytes; "~" is
                    // stripped from the link so the URL the browser opens does not contain it.
                    imageResult.javacode = string.Format("window.open('{0}')", downloadImg.GetLink().Replace("~", ""));
                    imageResult.imageError = false;
                    return imageResult;
                });
            }
            catch (Exception exc)
            {
                // The failure is logged with the calling user's name and id, then wrapped in a
                // LocalizedException with a fixed message.
                Sentinel.logControllerErrors(exc, Sentinel.eErrorSeverity.Critical, "ImageManager", objectName, objectId, "ConfConnectionString", "DownloadAllImagesELVAVEL", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(exc, "Error downloading all images.", LocalizedException.SeverityTypes.Critical);
            }
        }

        /// <summary>
        /// Get images.
        /// </summary>
        /// <param name="imageId">If provided, gets only single image</param>
        /// <param name="objectName">Object name, e.g. 'adCatalogProduct'</param>
        /// <param name="objectId">Object identifier</param>
        /// <param name="additionalWhere">e.g. Test = 1 AND Example = 2</param>
        /// <param name="imageClassId">e.g. 'sysimg-generic'</param>
        /// <returns>ImageResult Model array</returns>
        public static ImageResult[] GetImages(string objectId, string objectName, string imageId = null, string additionalWhere = null, string imageClassId = "")
        {
            try
            {
                // This record is loaded without a filter and used only for its collection-level
                // view permission.
                EntityObject image = new EntityObject("sysObjectImage", GlobalVars.ConfToken);
                EntityObject imagesSettings = new EntityObject("sysObjectImageSetting", "ObjectName = '" + SqlValue(objectName) + "'", GlobalVars.ConfToken);
                EntityObject obj = new EntityObject(objectName, imagesSettings["KeyProperty"].ToString() + " = '" + SqlValue(objectId) + "'", GlobalVars.ConfToken);
                List<ImageResult> imagesArray = new List<ImageResult>();
                // On a permission failure the result is a one-element array holding only the error
                // flags, so callers have to inspect the first element rather than treat the array
                // as images.
                if (!image.CanViewCollection || !obj.CanView)
                {
                    imagesArray.Add(new ImageResult()
                    {
                        permissionError = true,
                        imageError = true
                    });
                    return imagesArray.ToArray();
                }
                string sqlWhere = "Objects_Images.ObjectId = '" + SqlValue(objectId) + "' AND Objects_Images.ObjectName = '" + SqlValue(objectName) + "'";
                // Filters are exclusive, in this order: imageId, then additionalWhere, then
                // imageClassId. Only the first one given is applied.
                if (!Util.IsNull(imageId))
                {
                    sqlWhere += " AND Objects_Images.ImageId = '" + SqlValue(imageId) + "'";

                }
                else if (!Util.IsNull(additionalWhere))
                {
                    sqlWhere += " AND (" + additionalWhere + ")";

                }
                else if (!string.IsNullOrEmpty(imageClassId))
                {
                    sqlWhere += " AND Objects_Images.ImageClassId = '" + SqlValue(imageClassId) + "'";
                }

                EntityCollection listImages = new EntityCollection("sysObjectImages", sqlWhere, GlobalVars.ConfToken);

                // Rows are read from the collection's default edit-list template, so the fields
                // used below must be present in that template's TableData.
                var table = listImages.GetDefaultEditListTemplate();
                foreach (BaseCollection record in table.TableData)
                {

                    // Each row becomes one ImageResult, in the order the template returns them.
                    var ImageResult = new ImageResult()
                    {
                        imageId = record["ImageId"].ToString(),
                        objectName = record["ObjectName"].ToString(),
                        objectId = record["ObjectId"].ToString(),
                        name = record["Name"].ToString(),
                        descrip = record["Descrip"].ToString(),
                        classId = Convert.ToString(record["ImageClassId"]),
                        classDescrip = Convert.ToString(listImages.DataManager.GetValue($"SELECT Descrip FROM Objects_Images_Classification WHERE ImageClassId = '{SqlValue(Convert.ToString(record["ImageClassId"]))}';")),
                        mainImage = Convert.ToBoolean(record["MainImage"]),
                        orderNumber = Convert.ToInt16(record["OrderNumber"])
                    };
                   // Links are reusable for one hour and the image file is not deleted after it is
                   // downloaded.
                   Download downloadImg = new Download()
                    {
                        Path = GlobalVars.ConfToken.MapImagePath(record["Path"].ToString()),
                        DeleteAfterDownload = false,
                        ExpiredDate = DateTime.Now.AddHours(1),
                        Name = Convert.ToBoolean(imagesSettings["DownloadBDName"]) == true ?
                        record["Name"].ToString().EndsWith(record["Path"].ToString().Substring(record["Path"].ToString().LastIndexOf(".")), StringComparison.OrdinalIgnoreCase) ? record["Name"].ToString() :
                        record["Name"].ToString() + record["Path"].ToString().Substring(record["Path"].ToString().LastIndexOf(".")) : "",
                    };

                    // The path returned to the client is the download link, not the stored file
                    // path.
                    ImageResult.path = downloadImg.GetLink();

                    imagesArray.Add(ImageResult);
                }

                return imagesArray.ToArray();
            }
            catch (Exception exc)
            {
                Sentinel.logControllerErrors(exc, Sentinel.eErrorSeverity.Critical, "ImageManager", objectName, objectId, "ConfConnectionString", "GetImagesELVAVEL", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(exc, "Error getting images.", LocalizedException.SeverityTypes.Critical);
            }
        }

        /// <summary>
        /// Remove all images.
        /// </summary>
        /// <param name="objectName">Object name, e.g. 'adCatalogProduct'</param>
        /// <param name="objectId">Object identifier</param>
        /// <param name="additionalWhere">e.g. Test = 1 AND Example = 2</param>
        /// <param name="imageClassId">e.g. 'sysimg-generic'</param>
        /// <returns>ImageResult Model</returns>
        public static ImageResult RemoveAllImages(string objectName, string objectNameERP, string objectId, string additionalWhere = null, string imageClassId = "")
        {
            // Same structure as DownloadAllImages: the filter and the owner check run before
            // impersonation, and the deletions run inside it.
            Impersonate imp = new Impersonate();
            ImageResult imageResult = new ImageResult();
            try
            {
                string sqlWhere = "Objects_Images.ObjectId = '" + SqlValue(objectId) + "' AND Objects_Images.ObjectName = '" + SqlValue(objectName) + "'";
                // As in the download, additionalWhere wins over imageClassId.
                if (!Util.IsNull(additionalWhere))
                {
                    sqlWhere += " AND (" + additionalWhere + ")";
                }
                else if (!string.IsNullOrEmpty(imageClassId))
                {
                    sqlWhere += " AND Objects_Images.ImageClassId = '" + SqlValue(imageClassId) + "'";
                }
                // The set of images is fixed here, before any record is removed.
                EntityCollection images = new EntityCollection("sysObjectImages", sqlWhere, GlobalVars.ConfToken);
                EntityObject imagesSettings = new EntityObject("sysObjectImageSetting", "ObjectName = '" + SqlValue(objectName.ToString()) + "'", GlobalVars.ConfToken);
                EntityObject obj = new EntityObject(objectName.ToString(), imagesSettings["KeyProperty"].ToString() + " = '" + SqlValue(objectId.ToString()) + "'", GlobalVars.ConfToken);
                if (!obj.CanView)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;
                    return imageResult;
                }
                return (ImageResult)imp.startImpersonation(() =>
                {
                    foreach (EntityObject image in images)
                    {
                        // Permission is checked per image while the loop is running, so images
                        // removed before a failing one stay removed.
                        if (!image.CanDelete)
                        {
                            imageResult.imageError = true;
                            imageResult.permissionError = true;
                            return imageResult;
                        }
                        // The path is read before the record is removed, because the record is
                        // gone once the stored procedure has run.
                        var path = image["Path"].ToString();
                        BaseCollection parameters = new BaseCollection();
                        // ImageId must parse as a GUID; otherwise Guid.Parse throws and the catch
                        // reports the error.
                        parameters.Add("ImageId", Guid.Parse(image["ImageId"].ToString()));

                        // If the stored procedure reports failure, the loop stops with imageError
                        // set and permissionError left unset, and earlier images stay deleted.
                        if (!image.DataManager.ExecuteStored("pNet_RemoveImage", parameters))
                        {
                            imageResult.imageError = true;
                            return imageResult;
                        }
                        // The file is deleted only when no remaining Objects_Images row refers to
                        // the same Path, because several records can share one physical file.
                        if ((int)image.DataManager.GetValue("Select COUNT(*) from Objects_Images Where Objects_Images.[Path] = '" + SqlValue(path) + "'") == 0)
                        {

                            if (System.IO.File.Exists(GlobalVars.ConfToken.MapImagePath(path)))
                            {
                                System.IO.File.Delete(GlobalVars.ConfToken.MapImagePath(path));
                            }
                        }
                    }
                    imageResult.imageError = false;
                    return imageResult;
                });

            }
            catch (Exception exc)
            {
                Sentinel.logControllerErrors(exc, Sentinel.eErrorSeverity.Critical, "ImageManager", objectName, objectId, "ConfConnectionString", "RemoveAllImagesELVAVEL", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(exc, "Error removing all images.", LocalizedException.SeverityTypes.Critical);
            }
        }


        /// <summary>
        /// Remove image.
        /// </summary>
        /// <param name="imageId">The image identifier</param>
        /// <param name="lastProcessName">The last of ProccessSetting executed.</param>
        /// <param name="lastAfterProcessName">The last of AfterProccessSetting executed.</param>
        /// <returns>ImageResult Model</returns>
        public static ImageResult RemoveImage(string imageId, string objectName, string lastProcessName = null, string lastAfterProcessName = null)
        {
            Impersonate imp = new Impersonate();
            try
            {
                // The image is found by id alone, and only its own delete permission is checked
                // below; the owning object is not consulted.
                EntityObject image = new EntityObject("sysObjectImage", "Objects_Images.ImageId = '" + SqlValue(imageId) + "'", GlobalVars.ConfToken);
                EntityObject imagesSettings = new EntityObject("sysObjectImageSetting", "ObjectName = '" + SqlValue(image["ObjectName"].ToString()) + "'", GlobalVars.ConfToken);
                ImageResult imageResult = new ImageResult();
                if (!image.CanDelete)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;
                    return imageResult;
                }

                // A blank lastAfterProcessName means this call is not resuming the after-delete
                // chain, so the pre-delete chain may run. Its start is derived from
                // lastProcessName through getNextProcess, and it stops at DeleteProcessName.
                if (Util.IsBlank(lastAfterProcessName))
                {
                    if (!Util.IsBlank(image.Configuration.DeleteProcessName))
                    {
                        ProcessManager pm = new ProcessManager(image.Configuration.DeleteProcessName);
                        ProcessManager.ProcessHelper process = pm.runProcessChainFromUntil(image, null, pm.getNextProcess(lastProcessName), image.Configuration.DeleteProcessName);
                        // A failed process chain is reported through permissionError only;
                        // imageError stays false.
                        if (!process.Success)
                        {
                            imageResult.permissionError = true;
                            return imageResult;
                        }
                        else if (!Util.IsBlank(process.JSCode))
                        {
                            imageResult.lastProcessName = process.LastProcessName;
                            imageResult.jsCode = process.JSCode;
                            return imageResult;
                        }
                    }
                }

                // Removal happens only on a call that is not resuming the after-delete chain, so a
                // resumed call does not try to delete an image that is already gone.
                if (Util.IsBlank(lastAfterProcessName))
                {
                    var path = image["Path"].ToString();
                    BaseCollection parameters = new BaseCollection();
                    parameters.Add("ImageId", Guid.Parse(imageId));
                    // The delegate's return value is not used; the outcome is passed back through
                    // the captured imageResult.
                    imp.startImpersonation(() =>
                    {
                        DataTable result = new DataTable();
                        if (!image.DataManager.ExecuteStoredResult("pNet_RemoveImage", parameters, ref result))
                        {
                            imageResult.imageError = true;
                            return imageResult;
                        }
                        // The stored procedure's first result row supplies the ImageId reported
                        // back.
                        imageResult.imageId = result.Rows[0]["ImageId"].ToString();
                        imageResult.imageError = false;
                        // As in RemoveAllImages, the file is kept while any other record still
                        // points at the same Path.
                        if ((int)image.DataManager.GetValue("Select COUNT(*) from Objects_Images Where Objects_Images.[Path] = '" + SqlValue(path) + "'") == 0)
                        {
                            if (System.IO.File.Exists(GlobalVars.ConfToken.MapImagePath(path)))
                            {
                                System.IO.File.Delete(GlobalVars.ConfToken.MapImagePath(path));
                            }
                        }
                        return true;
                    });
                    if (imageResult.imageError || imageResult.permissionError)
                    {
                        return imageResult;
                    }
                }

                // The after-delete stage runs after a completed removal or on a resumed call. It
                // starts at the process after DeleteProcessName the first time, or after
                // lastAfterProcessName when resuming.
                if (!Util.IsBlank(image.Configuration.DeleteProcessName))
                {
                    ProcessManager pm = new ProcessManager(image.Configuration.DeleteProcessName);
                    string process = null;
                    if (Util.IsBlank(lastAfterProcessName))
                    {
                        process = pm.getNextProcess(image.Configuration.DeleteProcessName);
                    }
                    else
                    {
                        process = pm.getNextProcess(lastAfterProcessName);
                    }
                    ProcessManager.ProcessHelper processAfter;
                    // When no further process exists, a successful empty ProcessHelper stands in,
                    // so the checks below pass.
                    if (!Util.IsBlank(process))
                    {
                        processAfter = pm.runProcessChainFromUntil(image, null, process);
                    }
                    else
                    {
                        processAfter = new ProcessManager.ProcessHelper();
                        processAfter.Success = true;
                    }
                    // A failure here sets permissionError even though the record and file are
                    // already removed.
                    if (!processAfter.Success)
                    {
                        imageResult.permissionError = true;
                    }
                    else if (!Util.IsBlank(processAfter.JSCode))
                    {
                        imageResult.lastAfterProcessName = processAfter.LastProcessName;
                        imageResult.jsCode = processAfter.JSCode;
                    }
                }
                return imageResult;

            }
            catch (Exception exc)
            {
                Sentinel.logControllerErrors(exc, Sentinel.eErrorSeverity.Critical, "ImageManager", "sysObjectImage", imageId, "ConfConnectionString", "RemoveImageELVAVEL", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(exc, "Error removing image.", LocalizedException.SeverityTypes.Critical);
            }
        }


        /// <summary>
        /// Save a image.
        /// </summary>
        /// <param name="objectName">Object name, e.g. 'adCatalogProduct'</param>
        /// <param name="objectId">Object identifier</param>
        /// <param name="name">Image name (filename). e.g. 'sportshoe.png'</param>
        /// <param name="base64">Base64 string</param>
        /// <param name="imageClassId">e.g. 'sysimg-generic'</param>
        /// <param name="ignoreIfExists">Ignore if Image already exists.</param>
        /// <param name="creationDate">The creation date</param>
        /// <param name="descrip">The description</param>
        /// <param name="confToken">ConfToken. e.g. GlobalVars.ConfToken</param>
        /// <param name="lastProcessName">The last of ProccessSetting executed.</param>
        /// <param name="lastAfterProcessName">The last of AfterProccessSetting executed.</param>
        /// <returns>ImageResult Model</returns>
        public static ImageResult SetImage(string objectName, string objectNameERP, string objectId, string name, string base64, bool ignoreIfExists = false, dynamic confToken = null, string imageClassId = "", string creationDate = "", string descrip = "", string lastProcessName = null, string lastAfterProcessName = null)
        {
            Impersonate imp = new Impersonate();
            // An explicit confToken, if given, is used for every lookup and file path. The catch
            // block still logs with GlobalVars.ConfToken.
            ConfToken currentConfToken = (confToken != null) ? (ConfToken)confToken : GlobalVars.ConfToken;
            try
            {
                EntityObject image = new EntityObject("sysObjectImage", currentConfToken);
                EntityObject imagesSettings = new EntityObject("sysObjectImageSetting", "ObjectName = '" + SqlValue(objectName) + "'", currentConfToken);
                EntityObject obj = new EntityObject(objectName, imagesSettings["KeyProperty"].ToString() + " = '" + SqlValue(objectId) + "'", currentConfToken);
                ImageResult imageResult = new ImageResult();
                // Saving requires insert permission on images and view permission on the owning
                // object.
                if (!image.CanInsert || !obj.CanView)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;
                    return imageResult;
                }
                // The allowed extensions come as one pipe-separated string, for example
                // ".jpg|.png", which is lowercased and split into [".jpg", ".png"]. The value ".*"
                // accepts any extension.
                string extensions = Convert.ToString(image.DataManager.GetValue($"SELECT Extensions.Extensions FROM Objects_Images_Settings INNER JOIN Extensions ON Objects_Images_Settings.ExtensionId = Extensions.ExtensionId WHERE ObjectName = '{SqlValue(objectName)}';"));
                string[] extensionsArray = extensions.ToLower().Split('|');
                // The pattern removes runs of characters it does not allow from the base name. For
                // example, "my photo!.png" keeps "my photo" as the name, since '!' is not a word
                // character, hyphen, space or dot.
                Regex rgx = new Regex("[^\\w- .]+");

                // The extension is everything from the last dot, lowercased: "sportshoe.PNG" gives
                // ".png", and "a.tar.gz" gives ".gz" with base name "a.tar". A name with no dot is
                // saved as "Image" with ".jpg".
                string fileExtension = name.LastIndexOf(".") == -1 ? ".jpg" : name.Substring(name.LastIndexOf(".")).ToLower();
                name = name.LastIndexOf(".") == -1 ? "Image" : rgx.Replace(name.Substring(0, name.LastIndexOf(".")), "");
                // newName starts as the cleaned base name and only changes if a file with that
                // name already exists.
                string newName = name;

                if (!extensionsArray.Contains(fileExtension) && extensions != ".*")
                {
                    throw new LocalizedException("File extension not accepted.", LocalizedException.SeverityTypes.Critical);
                }
                // A missing or empty RootPath setting ends the call with imageError set and no
                // permissionError.
                string rootPath = Convert.ToString(image.DataManager.GetValue($"SELECT RootPath FROM Objects_Images_Settings WHERE ObjectName = '{SqlValue(objectName)}';"));

                if (rootPath == null || rootPath.Length == 0)
                {
                    imageResult.imageError = true;
                    return imageResult;
                }
                // The pre-insert stage runs only when not resuming the after-insert chain, and
                // only when either BeforeInsert is set with a Standard or ERPStoredProcedure
                // insert type, or InsertProcessName is set.
                if (Util.IsBlank(lastAfterProcessName) && (!Util.IsBlank(image.Configuration.BeforeInsert) && (image.Configuration.InsertType == ObjectSettings.eUpdateType.Standard || image.Configuration.InsertType == ObjectSettings.eUpdateType.ERPStoredProcedure)
                    || !Util.IsBlank(image.Configuration.InsertProcessName)))
                {
                    ProcessManager.ProcessHelper process;
                    ProcessManager pm;

                    // InsertProcessName takes precedence: BeforeInsert is used only when no insert
                    // process chain is configured.
                    if (Util.IsBlank(image.Configuration.InsertProcessName))
                    {
                        pm = new ProcessManager(image.Configuration.BeforeInsert);
                        process = pm.runProcessChain(image, null, lastProcessName, true, true);

                    }
                    else
                    {
                        pm = new ProcessManager(image.Configuration.InsertProcessName);
                        // The chain is resumed from the process that getNextProcess gives for
                        // lastProcessName and runs until InsertProcessName.
                        process = pm.runProcessChainFromUntil(image, null, pm.getNextProcess(lastProcessName), image.Configuration.InsertProcessName);
                    }
                    if (!process.Success)
                    {
                        imageResult.permissionError = true;
                        return imageResult;
                    }
                    else if (!Util.IsBlank(process.JSCode))
                    {
                        imageResult.lastProcessName = process.LastProcessName;
                        imageResult.jsCode = process.JSCode;
                        return imageResult;
                    }
                }
                // Decoding and storing the upload are skipped on a call that resumes the
                // after-insert chain, because the image was stored by an earlier call.
                if (Util.IsBlank(lastAfterProcessName))
                {
                    // The decoded size is estimated as 3/4 of the base64 length, in MB of 1048576
                    // bytes. For example, 4,000,000 characters is about 3,000,000 bytes, roughly
                    // 2.86 MB, which fails a MaximumSize of 2. The thrown message includes the
                    // limit and reaches the caller unchanged through the rethrow below.
                    if (!Util.IsBlank(imagesSettings["MaximumSize"]) && (((base64.Length * (3.0 / 4.0)) / 1048576)) > int.Parse(imagesSettings["MaximumSize"].ToString()))
                    {
                        throw new Exception(new Translator().Translate("The file size exceeds the maximum allowed.", Localization.eTranslation_Areas.Controller) + " (" + imagesSettings["MaximumSize"].ToString() + " MB)");
                    }
                    // Decoding happens only after the size check; a malformed string throws
                    // FormatException.
                    var stream = Convert.FromBase64String(base64);
                    // The separator style follows the root path: any backslash in it means
                    // backslashes are used, otherwise forward slashes. For example,
                    // "Images/Products" becomes "Images/Products/" here.
                    if (!rootPath.EndsWith(@"/") && !rootPath.EndsWith(@"\"))
                    {
                        if (rootPath.Contains(@"\"))
                        {
                            rootPath += @"\";
                        }
                        else
                        {
                            rootPath += "/";
                        }
                    }

                    // The path is made app-relative, so "Images/Products/" becomes
                    // "~/Images/Products/".
                    if (!rootPath.StartsWith("~/") && !rootPath.StartsWith(@"~\"))
                    {
                        if (rootPath.Contains(@"\"))
                        {
                            rootPath = @"~\" + rootPath;
                        }
                        else
                        {
                            rootPath = "~/" + rootPath;
                        }
                    }
                    // With CreateObjectIDFolder on and objectId 42, the example becomes
                    // "~/Images/Products/42/".
                    if (Convert.ToBoolean(imagesSettings["CreateObjectIDFolder"]))
                    {
                        if (rootPath.Contains(@"\"))
                        {
                            rootPath += objectId + @"\";
                        }
                        else
                        {
                            rootPath += objectId + @"/";
                        }
                    }
                    // The finished root path is passed through the owning object's ParseString
                    // before it is mapped to disk.
                    rootPath = obj.ParseString(rootPath, false);
                    imp.startImpersonation(() =>
                    {
                        // The target folder is created if it does not exist, under the
                        // impersonated identity.
                        if (!Directory.Exists(currentConfToken.MapImagePath(rootPath)))
                        {
                            Directory.CreateDirectory(currentConfToken.MapImagePath(rootPath));
                        }

                        int count = 0;
                        // Name clashes are resolved by numbering: if sportshoe.png exists,
                        // sportshoe_1.png is tried, then sportshoe_2.png, and so on.
                        while (System.IO.File.Exists(currentConfToken.MapImagePath(rootPath + newName + fileExtension)))
                        {
                            // With ignoreIfExists, nothing is saved and no error flag is set, so
                            // the method continues to the after-insert stage with a result that
                            // carries no image data.
                            if (ignoreIfExists)
                            {
                                imageResult.imageError = false;
                                return false;
                            }
                            count++;
                            newName = name + "_" + count.ToString();
                        }

                        // Rotate and delete EXIF
                        try
                        {
                            // If rotation or EXIF removal throws, the exception is swallowed and
                            // the original decoded bytes are saved.
                            stream = Util.RotateAndDeleteExif(stream, fileExtension);
                        }
                        catch
                        {
                            // ignored
                        }
                        // The stored path is the virtual path, for example
                        // "~/Images/Products/42/sportshoe_1.png", not the mapped physical one.
                        string filePath = rootPath + newName + fileExtension;

                        BaseCollection parameters = new BaseCollection();
                        // The class falls back in order: the argument, then the settings'
                        // DefaultCategoryId, then "sysimg-generic".
                        if (string.IsNullOrEmpty(imageClassId))
                        {
                            imageClassId = imagesSettings["DefaultCategoryId"].ToString();
                            if (string.IsNullOrEmpty(imageClassId))
                            {
                                imageClassId = "sysimg-generic";
                            }
                        }

                        if (Util.IsBlank(creationDate))
                            creationDate = DateTime.Now.ToString();

                        if (Util.IsBlank(descrip))
                            descrip = "";

                        parameters.Add("ObjectName", objectName);
                        parameters.Add("ObjectId", objectId);
                        parameters.Add("Name", newName);
                        parameters.Add("Descrip", descrip);
                        parameters.Add("Path", filePath);
                        parameters.Add("ImageClassId", imageClassId);
                        parameters.Add("CreationDate", creationDate);

                        DataTable result = new DataTable();
                        // The record is inserted before the file is written, so a failing stored
                        // procedure leaves nothing on disk.
                        if (!image.DataManager.ExecuteStoredResult("pNet_SaveImage", parameters, ref result))
                        {
                            imageResult.imageError = true;
                            return false;
                        }

                        System.IO.File.WriteAllBytes(currentConfToken.MapImagePath(filePath), stream);

                        // The file's existence is checked after the write, and a missing file is
                        // reported as imageError.
                        if (!System.IO.File.Exists(currentConfToken.MapImagePath(filePath)))
                        {
                            imageResult.imageError = true;
                            return false;
                        }
                        // The returned fields come from the first row the stored procedure
                        // returns, not from the arguments, so any values it adjusts are the ones
                        // reported.
                        imageResult.imageId = result.Rows[0]["ImageId"].ToString();
                        imageResult.objectName = result.Rows[0]["ObjectName"].ToString();
                        imageResult.objectId = result.Rows[0]["ObjectId"].ToString();
                        imageResult.name = result.Rows[0]["Name"].ToString();
                        imageResult.descrip = result.Rows[0]["Descrip"].ToString();
                        imageResult.classId = Convert.ToString(result.Rows[0]["ImageClassId"]);
                        imageResult.classDescrip = Convert.ToString(image.DataManager.GetValue($"SELECT Descrip FROM Objects_Images_Classification WHERE ImageClassId = '{SqlValue(Convert.ToString(result.Rows[0]["ImageClassId"]))}';"));
                        imageResult.mainImage = Convert.ToBoolean(result.Rows[0]["MainImage"]);
                        imageResult.orderNumber = Convert.ToInt16(result.Rows[0]["OrderNumber"]);
                        // As in GetImages, the link lasts one hour and the file is kept after
                        // download.
                        Download downloadImg = new Download()
                        {
                            Path = currentConfToken.MapImagePath(result.Rows[0]["Path"].ToString()),
                            DeleteAfterDownload = false,
                            ExpiredDate = DateTime.Now.AddHours(1)
                        };
                        imageResult.path = downloadImg.GetLink();

                        imageResult.imageError = false;
                        return true;
                    });
                    // An error raised inside the delegate stops the call before any after-insert
                    // processes run.
                    if (imageResult.imageError || imageResult.permissionError)
                    {
                        return imageResult;
                    }
                }

                // Same configuration test as the pre-insert stage but without the
                // lastAfterProcessName check, so this stage runs both after a fresh save and on a
                // resumed call.
                if (!Util.IsBlank(image.Configuration.AfterInsert) && (image.Configuration.InsertType == ObjectSettings.eUpdateType.Standard || image.Configuration.InsertType == ObjectSettings.eUpdateType.ERPStoredProcedure)
                    || !Util.IsBlank(image.Configuration.InsertProcessName))
                {
                    ProcessManager.ProcessHelper process;
                    ProcessManager pm;

                    if (Util.IsBlank(image.Configuration.InsertProcessName))
                    {
                        pm = new ProcessManager(image.Configuration.AfterInsert);
                        process = pm.runProcessChain(image, null, lastAfterProcessName, true, true);
                    }
                    else
                    {
                        // With an insert process chain, the after stage starts at the process
                        // following InsertProcessName, or following lastAfterProcessName when
                        // resuming.
                        pm = new ProcessManager(image.Configuration.InsertProcessName);
                        string process2 = null;
                        if (Util.IsBlank(lastAfterProcessName))
                        {
                            process2 = pm.getNextProcess(image.Configuration.InsertProcessName);
                        }
                        else
                        {
                            process2 = pm.getNextProcess(lastAfterProcessName);
                        }
                        // No further process counts as success.
                        if (!Util.IsBlank(process2))
                        {
                            process = pm.runProcessChainFromUntil(image, null, process2);
                        }
                        else
                        {
                            process = new ProcessManager.ProcessHelper();
                            process.Success = true;
                        }
                    }
                    // A failure at this point sets permissionError although the image is already
                    // stored.
                    if (!process.Success)
                    {
                        imageResult.permissionError = true;
                    }
                    else if (!Util.IsBlank(process.JSCode))
                    {
                        imageResult.lastAfterProcessName = process.LastProcessName;
                        imageResult.jsCode = process.JSCode;
                    }
                }
                return imageResult;
            }
            catch (Exception exc)
            {
                Sentinel.logControllerErrors(exc, Sentinel.eErrorSeverity.Critical, "ImageManager", objectName, objectId, "ConfConnectionString", "SetImageELVAVEL", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);
                // Unlike the other methods, the original exception is rethrown unwrapped, so
                // messages such as the size-limit text reach the caller as they are.
                throw;
            }
        }

        /// <summary>
        /// Update Image main and order number
        /// </summary>
        /// <param name="imageId">The image identifier</param>
        /// <param name="mainImage">The value of MainImage</param>
        /// <param name="orderNumber">The value of OrderNumber</param>
        /// <param name="objectName">Object name, e.g. 'adCatalogProduct'</param>
        /// <returns>ImageResult Model</returns>
        public static ImageResult UpdateImage(string imageId, bool mainImage, int orderNumber, string objectName)
        {
            try
            {

                // Only the image id is used to find the record; the objectName argument is
                // replaced below by the record's own value.
                EntityObject image = new EntityObject("sysObjectImage", $"Objects_Images.ImageId = '{SqlValue(imageId)}'", GlobalVars.ConfToken);
                EntityObject imagesSettings = new EntityObject("sysObjectImageSetting", "ObjectName = '" + SqlValue(image["ObjectName"].ToString()) + "'", GlobalVars.ConfToken);
                EntityObject obj = new EntityObject(image["ObjectName"].ToString(), imagesSettings["KeyProperty"].ToString() + " = '" + SqlValue(image["ObjectId"].ToString()) + "'", GlobalVars.ConfToken);
                ImageResult imageResult = new ImageResult();
                // Updating needs update permission on the image and view permission on the object
                // it belongs to.
                if (!image.CanUpdate || !obj.CanView)
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;
                    return imageResult;
                }

                // Later queries use the object name and id stored on the record, not the caller's
                // values.
                objectName = image["ObjectName"].ToString();
                string objectId = image["ObjectId"].ToString();

                image["MainImage"] = mainImage;
                image["OrderNumber"] = orderNumber;

                // A failed Update returns imageError only, and the main-image query below is
                // skipped.
                if (!image.Update())
                {
                    imageResult.imageError = true;
                    return imageResult;
                }

                // The id returned is that of an image of the same object flagged MainImage = 1
                // after the update. When mainImage was false, this need not be the image that was
                // just updated.
                imageResult.imageId = Convert.ToString(image.DataManager.GetValue($"SELECT ImageId FROM Objects_Images WHERE ObjectName = '{SqlValue(objectName)}'  AND ObjectId = '{SqlValue(objectId)}' AND MainImage = 1"));

                return imageResult;
            }
            catch (Exception exc)
            {
                Sentinel.logControllerErrors(exc, Sentinel.eErrorSeverity.Critical, "ImageManager", "sysObjectImage", imageId, "ConfConnectionString", "UpdateImageELVAVEL", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(exc, "Error updating image.", LocalizedException.SeverityTypes.Critical);
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal.
        /// </summary>
        private static string SqlValue(string value)
        {
            // Only single quotes are doubled, so "it's" becomes "it''s". A null value stays null,
            // and concatenating it adds nothing to the SQL text.
            return value?.Replace("'", "''");
        }
    }
}
