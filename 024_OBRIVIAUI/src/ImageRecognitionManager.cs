/*
 * Stores, lists, reorders, deletes and zips image files attached to rows of other entities,
 * keeping a database record for each file. Each public method cleans its input and hands off to a
 * private or public counterpart. The counterpart first loads the settings row for the owning
 * entity name, which supplies the key column used to find the owning row and, when saving, the
 * allowed extensions, the size limit and the root folder. It then checks permissions on the image
 * entity and the owning row before touching the database or the disk. Failures that come from
 * permissions or stored procedures are reported through the imageError and permissionError flags
 * of ImageResult, while exceptions are logged with Sentinel and thrown again. Saving, single and
 * bulk removal, and zipping run inside an impersonation callback, whereas listing and reordering
 * do not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Every member is static, so callers never create an instance and no state is kept between
    /// calls apart from the static fields.
    /// </summary>
    public class ImageRecognitionManager
    {

        private static object ImageLock = new object();

        #region Functions

        /// <summary>
        /// Obtains all the images stored for an object, it can be used to filter to a specific image.
        /// </summary>
        /// <param name="ObjectId">Fullkey to the path of the object</param>
        /// <param name="ObjectName">Table Name where the data is saved</param>
        /// <param name="ImageId">(Optional) id of the image, but we obtain all the images just send ''</param>
        /// <param name="AdditionalWhere"></param>
        /// <param name="imageClassId">not used for now</param>
        /// <returns>Array of Image Result</returns>
        public static ImageResult[] GetImages(string ObjectId, string ObjectName, string ImageId = null, string AdditionalWhere = null, string imageClassId = "")
        {
            // Util.IsNull is checked first because calling Contains on a null string would throw.
            // Double quotes are turned into single quotes, so a caller may write Name = "a" and
            // the database receives Name = 'a'. The fragment is otherwise passed through as raw
            // SQL and is not escaped.
            if (!Util.IsNull(AdditionalWhere))
            {
                if (AdditionalWhere.Contains("\""))
                    AdditionalWhere = AdditionalWhere.Replace("\"", "'");
            }

            // Every argument is passed through unchanged, and the quote-normalized AdditionalWhere
            // replaces the original.
            return ImageRecognitionManager.GetImagesELVAVEL(ObjectId, ObjectName, ImageId, AdditionalWhere, imageClassId);
        }

        /// <summary>
        /// Builds one ImageResult per stored image row, each with a download link that expires
        /// after one hour. If the caller lacks view rights, the result is a single element with
        /// both error flags set. Exceptions are logged and rethrown wrapped in a
        /// LocalizedException.
        /// </summary>
        private static ImageResult[] GetImagesELVAVEL(string ObjectId, string ObjectName, string ImageId = null, string AdditionalWhere = null, string imageClassId = "")
        {
            try
            {
                // Starts as an empty array, so an object with no images yields a zero-length array
                // and not null.
                ImageResult[] ImageList = new ImageResult[0];
				// The settings row for this entity name supplies KeyProperty, the column that
				// identifies the owning row by ObjectId. It is uses the process-wide token from
				// Web.GlobalVars.
				EntityObject sysObjectImagesSettings = new EntityObject("sysObjectImageRecognitionSetting",
                                                           string.Format("{0} = '{1}'", 
                                                                         "ObjectName",
                                                                         EscapeSqlValue(ObjectName)), Web.GlobalVars.ConfToken);
                

				// The owning row is loaded only so that its CanView permission can be checked
				// below. Its column name comes from the settings row, and only the ObjectId value
				// is escaped.
				EntityObject entityObj = new EntityObject(ObjectName,
																	string.Format("{0} = '{1}'",
																					sysObjectImagesSettings["KeyProperty"].ToString(),
																					EscapeSqlValue(ObjectId)), Web.GlobalVars.ConfToken);
				// This image entity is created without a filter and is used only for its
				// collection-level CanViewCollection permission.
				EntityObject oImage = new EntityObject("sysObjectImageRecognition", Web.GlobalVars.ConfToken);

                // The caller needs both view permissions, on the image collection and on the
                // owning row, or the method returns the single permission-error element built in
                // the else branch.
                if (oImage.CanViewCollection && entityObj.CanView)
                {
                
                    // As an example, ObjectId 42 and ObjectName Orders give
                    // Objects_Images_Recognition.ObjectId = '42' AND
                    // Objects_Images_Recognition.ObjectName = 'Orders'.
                    string where = string.Format("{0}.{1} = '{2}' AND {0}.{3} = '{4}'",
                                                "Objects_Images_Recognition",
                                                "ObjectId",
                                                EscapeSqlValue(ObjectId),
                                                "ObjectName",
                                                EscapeSqlValue(ObjectName));

                    // A specific ImageId takes precedence over AdditionalWhere, so the extra
                    // condition is ignored whenever an ImageId is given.
                    if (!Util.IsNull(ImageId))
                    {
                        where += string.Format(" AND {0}.{1} = '{2}'",
                                                "Objects_Images_Recognition",
                                                "ImageId",
                                                EscapeSqlValue(ImageId));
                    }
                    else if (!Util.IsNull(AdditionalWhere))
                    {
                        where += string.Format(" AND ({0})", AdditionalWhere);
                    }
                    
                    // The plural collection entity is queried here with the combined filter,
                    // unlike the singular image entity used for the permission check.
                    EntityCollection collection =
                        new EntityCollection("sysObjectImagesRecognition",
                                              where, Web.GlobalVars.ConfToken);
                    // The arguments 0 and 100 are passed to the default edit-list template, and
                    // the rows of its TableData are converted one by one below.
                    var buffer = collection.GetDefaultEditListTemplate(0, 100, "", null, "");

                    int cont = 0;
                    foreach (BaseCollection row in buffer.TableData)
                    {
                        // Holds 0 when the FaceEncodings column is empty and 1 otherwise, and is
                        // set explicitly because ImageResult defaults this field to 1.
                        int haveFaceEncodingsItem = 0;
                        if (row["FaceEncodings"].ToString().Length > 0)
                            haveFaceEncodingsItem = 1;
                        // Convert.ToInt16 throws when OrderNumber is not numeric or lies outside
                        // -32768 to 32767. Such an exception ends up in the catch block and is
                        // wrapped there.
                        ImageResult imageResult = new ImageResult
                        {
                            imageId = row["ImageId"].ToString(),
                            objectName = row["ObjectName"].ToString(),
                            objectId = row["ObjectId"].ToString(),
                            name = row["Name"].ToString(),
                            orderNumber = Convert.ToInt16(row["OrderNumber"]),
							haveFaceEncoding = haveFaceEncodingsItem,
                            lastError = row["LastError"].ToString(),
                        };
                        // The stored virtual path is mapped to a physical path for the download
                        // handler. DeleteAfterDownload false keeps the stored image on disk after
                        // it is served.
                        Download DownloadImage = new Download { Path = Web.GlobalVars.ConfToken.MapImagePath(row["Path"].ToString()), DeleteAfterDownload = false };

                        //Expiration time for download 

                        DateTime dtNow = DateTime.Now;
                        // Local server time is used, so each link stays valid for one hour from
                        // the moment this listing is built.
                        DownloadImage.ExpiredDate = dtNow.AddHours(1);

                        // The link is relative because no base address is included, and the client
                        // resolves it against the current site.
                        imageResult.path = DownloadImage.GetLink(withBaseAddress: false);


                        // The array grows by one for each row by copying the old contents into a
                        // new array. For example, when cont is 2, a new array of length 3 receives
                        // the 2 earlier results, and the new result goes into slot 2.
                        ImageResult[] oldList = ImageList;
                        ImageList = new ImageResult[cont + 1];
                        // oldList is never null here because the array starts empty, and Math.Min
                        // always resolves to oldList.Length, which equals cont.
                        if (oldList != null)
                            Array.Copy(oldList, ImageList, Math.Min(cont + 1, oldList.Length));
                        ImageList.SetValue(imageResult, cont);
                        cont++;
                    }

                    // The array length equals the number of rows returned by the template.
                    return ImageList;
                }
                else
                {
                    // Only the two flags are set, so all other fields keep their defaults, and
                    // haveFaceEncoding stays 1.
                    ImageResult imageResult = new ImageResult
                    {
                        permissionError = true,
                        imageError = true
                    };

                    // Repeats the same growth pattern with an empty starting array, which gives a
                    // one-element array that holds only the error result.
                    ImageResult[] oldList = ImageList;
                    ImageList = new ImageResult[1];
                    if (oldList != null)
                        Array.Copy(oldList, ImageList, Math.Min(1, oldList.Length));
                    ImageList.SetValue(imageResult, 0);

                    return ImageList;
                }
            }
            catch (Exception error)
            {
                // The user name and id come from the global token, and the literal
                // ConfConnectionString is passed along with the entity name and id for context.
                Sentinel.logControllerErrors(error, Sentinel.eErrorSeverity.Error,
                  "ImageRecognitionManager", ObjectName, ObjectId, "ConfConnectionString",
                  "GetImagesELVAVEL", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);

                // The original exception becomes the inner exception, so callers see the generic
                // localized message with the details kept underneath.
                throw new OBRIVIA.Exceptions.LocalizedException(error, "Error getting images.", LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Push an image to an object, we need the object name (table of the row), the id of the selected row in the table
        /// and the base64 data of the image (the function will do the precess to save it).
        /// 
        /// This function is used in the image manager too.
        /// </summary>
        /// <param name="ObjectName">Table Name where the data is saved</param>
        /// <param name="ObjectId">FullKey of the object</param>
        /// <param name="Name">Name of the file, including the file extension</param>
        /// <param name="Base64">Base64 data of the image</param>
        /// <param name="ConfToken">Connection Token, can be null, just the first time</param>
        /// <param name="IgnoreIfExists">If the image already exists don't create a new one</param>
        /// <returns>Image Result</returns>
        public static ImageResult SetImage(string ObjectName, string ObjectId, string Name, string Base64,
                                            bool IgnoreIfExists = false, Configuration.Tokens.ConfToken ConfToken = null, string imageClassId = "")
        {
            // Forwards all arguments unchanged to the public counterpart.
            return ImageRecognitionManager.SetImageELVAVEL(ObjectName, ObjectId, Name, Base64, IgnoreIfExists, ConfToken, imageClassId);
        }

        /// <summary>
        /// Cleans the file name, checks permissions, the allowed extension and the size limit, and
        /// decodes the Base64 data. It then writes the file under RootPath/ObjectId with a unique
        /// name and records it through a stored procedure. On success it starts face-encoding
        /// generation in the background. Unlike the other counterparts it rethrows the original
        /// exception instead of wrapping it.
        /// </summary>
        public static ImageResult SetImageELVAVEL(string ObjectName, string ObjectId, string Name,
                                                string Base64, bool IgnoreIfExists = false, Configuration.Tokens.ConfToken ConfToken = null, string imageClassId = "")
        {

            // startImpersonation runs the lambda below under the impersonated identity, and its
            // object return value is cast back to ImageResult.
            OBRIVIA.Security.Impersonate impersonate = new OBRIVIA.Security.Impersonate();

            // Declared outside the lambda and captured by it, where it is assigned the decoded
            // bytes and then the rotated bytes.
            byte[] stream;

            

            try
            {
                // Keeps only ASCII letters, digits, hyphen, underscore and dot. It is applied
                // after the accented vowels are replaced, so Fotó.png becomes Foto.png and not
                // Fot.png.
                Regex oRemoveBadCharsRegex = new Regex("[^A-Za-z0-9\\-_.]");
                // Only the acute-accented vowels are mapped, so other characters such as ñ or
                // spaces are simply removed by the regex at the next steps. For example, Mi foto
                // ñ.jpg becomes Mifoto.jpg.
                Name = Name.Replace("á", "a").Replace("é", "e").Replace("í", "i").Replace("ó", "o").Replace("ú", "u");
                Name = Name.Replace("Á", "A").Replace("É", "E").Replace("Í", "I").Replace("Ó", "O").Replace("Ú", "U");
                Name = oRemoveBadCharsRegex.Replace(Name, "");

                

                // Numeric suffix used to make the file name unique when a file of that name
                // already exists.
                int contador = 0;
                String extension;
                String newName;
                BaseCollection oParams = new BaseCollection();
                DataTable dtResult = new DataTable();
                ImageResult imageResult = new ImageResult();
                // Applied later only to the part of the name before the last dot.
                Regex rgxBadChars = new Regex(@"[^\w- .]+");

                // Every permission check, query, file write and stored-procedure call happens
                // inside the impersonated callback.
                return (ImageResult)impersonate.startImpersonation(() =>
                {
					// ConfToken may still be null at this point when the caller did not pass one,
					// and it is passed to the constructor as it stands.
					EntityObject sysObjectImages_Recognition_Settings = new EntityObject("sysObjectImageRecognitionSetting",
                                                            string.Format("{0} = '{1}'", 
                                                                         "ObjectName",
                                                                         EscapeSqlValue(ObjectName)), ConfToken);

					EntityObject oImage = new EntityObject("sysObjectImageRecognition", ConfToken);
					
					EntityObject relatedObject = new EntityObject(ObjectName,
																		string.Format("{0} = '{1}'",
																						sysObjectImages_Recognition_Settings["KeyProperty"].ToString(),
                                                                                        EscapeSqlValue(ObjectId)), ConfToken);

                    // When no token was supplied, the image entity's token is used from here on,
                    // for path mapping and for the stored procedure.
                    if (ConfToken == null)
                        ConfToken = oImage.ConfToken;

                    // Inserting needs CanInsert on the image entity and CanView on the owning row,
                    // and any other combination returns a permission-error result.
                    if (oImage.CanInsert && relatedObject.CanView)
                    {
                        // Reads the allowed extensions linked to this entity's settings through
                        // ExtensionId, stored as a pipe-separated string such as .jpg|.png.
                        string extensionImages_Recognition_Settings = Convert.ToString(oImage.DataManager.GetValue(String.Format("SELECT Extensions.Extensions FROM Objects_Images_Recognition_Settings INNER JOIN Extensions ON Objects_Images_Recognition_Settings.ExtensionId = Extensions.ExtensionId WHERE ObjectName = '{0}';", EscapeSqlValue(ObjectName)), null));
                        // The list is lowercased so that it matches the lowercased extension taken
                        // from the file name.
                        string[] allowExtensionImages_Recognition_Settings = extensionImages_Recognition_Settings.ToLower().Split('|');
                        // Takes the text from the last dot onward, lowercased, so scan.PNG gives
                        // .png, and a name with no dot is treated as .jpg.
                        string currentExtension = Name.LastIndexOf(".") == -1 ? ".jpg" : Name.Substring(Name.LastIndexOf(".")).ToLower();
                        // The non-short-circuit | evaluates both sides. A setting of exactly .*
                        // accepts any extension, and any other mismatch throws File extension not
                        // accepted.
                        if (((IList)allowExtensionImages_Recognition_Settings).Contains(currentExtension) | extensionImages_Recognition_Settings == ".*")

                        {
							// Estimates the decoded size from the Base64 length as three bytes for
							// every four characters. For example, 4,194,304 characters give
							// 3,145,728 bytes, which is 3.0 MB and is rejected when MaximumSize is
							// 2. A blank MaximumSize means no limit, and a non-integer value makes
							// int.Parse throw.
							if (!Util.IsBlank(sysObjectImages_Recognition_Settings["MaximumSize"]) && (Base64.Length * 3.0 / 4.0 / 1048576) >
								int.Parse(sysObjectImages_Recognition_Settings["MaximumSize"].ToString()))
								throw new Exception(new Translator().Translate("The file size exceeds the maximum allowed.", eTranslation_Areas.Question) + 
                                                    " (" + sysObjectImages_Recognition_Settings["MaximumSize"].ToString() + " MB)");

							// Invalid Base64 makes this throw a FormatException, which the outer
							// catch logs and rethrows.
							stream = Convert.FromBase64String(Base64);
                            // With no dot, the whole name is kept as the base, .jpg is appended,
                            // and a blank name becomes Image.
                            if (Name.LastIndexOf(".") == -1)
                            {
                                extension = ".jpg";
                                if (Util.IsBlank(Name))
                                    Name = "Image";
                                newName = Name;
                            }
                            else
                            {
                                // Splits the name at the last dot into a lowercased extension and
                                // a base name cleaned once more with rgxBadChars.
                                extension = Name.Substring(Name.LastIndexOf(".")).ToLower();
                                Name = rgxBadChars.Replace(Name.Substring(0, Name.LastIndexOf(".")), "");
                                newName = Name;
                            }

                            // RootPath is read directly from the settings table for this entity
                            // name.
                            String rootPath = Convert.ToString(oImage.DataManager.GetValue(String.Format("SELECT RootPath FROM Objects_Images_Recognition_Settings WHERE ObjectName = '{0}';", EscapeSqlValue(ObjectName)), null));

                            // An empty RootPath leaves no place to store the file, so the else
                            // branch returns imageError without writing anything.
                            if (!String.IsNullOrEmpty(rootPath))
                            {
                                // Adds a trailing separator in the style the path already uses, a
                                // backslash if it contains one and a slash otherwise. For example,
                                // images becomes images/, then ~/images/, then ~/images/42/ for
                                // ObjectId 42.
                                if (!rootPath.EndsWith("/") && !rootPath.EndsWith("\\"))
                                {
                                    if (rootPath.Contains("\\"))
                                        rootPath += "\\";
                                    else
                                        rootPath += "/";
                                }

                                // The ~ prefix marks the path as application-relative for
                                // MapImagePath.
                                if (!rootPath.StartsWith("~/") && !rootPath.StartsWith("~\\"))
                                {
                                    if (rootPath.Contains("\\"))
                                        rootPath = "~\\" + rootPath;
                                    else
                                        rootPath = "~/" + rootPath;
                                }


                                // Each owning row gets its own subfolder named after ObjectId, so
                                // file-name collisions are only checked within that row's images.
                                if (rootPath.Contains("\\"))
                                    rootPath = rootPath + ObjectId + "\\";
                                else
                                    rootPath = rootPath + ObjectId + "/";
                                
                                // The folder is created on first use so that the file write below
                                // does not fail for a missing directory.
                                if (!System.IO.Directory.Exists(ConfToken.MapImagePath(rootPath)))
                                    System.IO.Directory.CreateDirectory(ConfToken.MapImagePath(rootPath));

                                // Tries photo.jpg, then photo_1.jpg, then photo_2.jpg, and so on
                                // until it finds a free name. With IgnoreIfExists set, an existing
                                // photo.jpg instead returns a success result with no id and no
                                // path.
                                while (System.IO.File.Exists(ConfToken.MapImagePath(rootPath + newName + extension)))
                                {
                                    if (IgnoreIfExists)
                                    {
                                        imageResult.imageError = false;
                                        return imageResult;
                                    }

                                    contador++;
                                    newName = Name + "_" + contador.ToString();
                                }

                                //Save Image
                                
                                String path = rootPath + newName + extension;

                                //Rotate Image
                                stream = Util.RotateAndDeleteExif(stream, extension);

                                // The bytes written here have already been passed through
                                // Util.RotateAndDeleteExif using the extension. WriteAllBytes
                                // replaces any existing file, but the loop above has already
                                // chosen a free name.
                                System.IO.File.WriteAllBytes(ConfToken.MapImagePath(path), stream);


                                // The database record is created only when the file is actually
                                // present after the write, and otherwise the method falls through
                                // to the imageError result.
                                if (System.IO.File.Exists(ConfToken.MapImagePath(path)))
                                {


                                    // Name is the final unique base name without its extension,
                                    // and Path is the virtual ~ path, which is the form GetImages
                                    // later maps again.
                                    oParams.Add("ObjectName", ObjectName);
                                    oParams.Add("ObjectId", ObjectId);
                                    oParams.Add("Name", newName);
                                    oParams.Add("Path", path);

                                    // The stored procedure fills dtResult with the saved row. If
                                    // it reports failure, the file just written is deleted so that
                                    // no file exists without a record.
                                    if (oImage.DataManager.ExecuteStoredResult("pNet_SaveImageRecognition", oParams, ref dtResult))
                                    {
                                        // Each returned row overwrites the result fields, so the
                                        // last row wins. If there are no rows, the result keeps
                                        // imageError false and carries no id.
                                        foreach (DataRow row in dtResult.Rows)
                                        {
                                            imageResult.imageId = row["ImageId"].ToString();
                                            imageResult.objectName = row["ObjectName"].ToString();
                                            imageResult.objectId = row["ObjectId"].ToString();
                                            imageResult.name = row["Name"].ToString();
                                            imageResult.orderNumber = Convert.ToInt16(row["OrderNumber"]);


                                            // Builds the same one-hour, keep-file download link as
                                            // GetImages does.
                                            Download DownloadImage = new Download { Path = ConfToken.MapImagePath(row["Path"].ToString()), DeleteAfterDownload = false };

                                            //Expiration time for download 
                                            DownloadImage.ExpiredDate = DateTime.Now.AddHours(1);

                                            imageResult.path = DownloadImage.GetLink(withBaseAddress: false);

                                            imageResult.imageError = false;
                                        }

                                        // Fire-and-forget: the save returns without waiting for
                                        // encoding generation, and any exception thrown there is
                                        // not seen by this method.
                                        System.Threading.Tasks.Task.Run(() =>
                                        {
                                            GenerateEncodings(oImage.ConfToken);
                                        });

                                        return imageResult;

                                        
                                    }
                                    else
                                    {
                                        // Removes the file written above after a failed
                                        // stored-procedure call, so disk and table stay
                                        // consistent.
                                        if (System.IO.File.Exists(ConfToken.MapImagePath(path)))
                                            System.IO.File.Delete(ConfToken.MapImagePath(path));

                                        imageResult.imageError = true;
                                        return imageResult;
                                    }
                                }
                                

                                // Reached only when the file was not found right after writing it.
                                imageResult.imageError = true;
                                return imageResult;
                            }
                            else
                            {
                                // Reached only when RootPath is empty.
                                imageResult.imageError = true;
                                return imageResult;

                            }

                        }
                        else
                            throw new LocalizedException("File extension not accepted.", LocalizedException.SeverityTypes.Error);
                    }
                    else
                    {
                        
                        // The permission failure carries both flags, which is the same convention
                        // the other methods use.
                        imageResult.imageError = true;
                        imageResult.permissionError = true;
                        

                        return imageResult;
                    }
                });

            }
            catch (Exception error)
            {
                // The log uses the global token's user, not the ConfToken argument.
                Sentinel.logControllerErrors(error, Sentinel.eErrorSeverity.Error,
                  "ImageRecognitionManager", ObjectName, ObjectId, "ConfConnectionString",
                  "SetImageELVAVEL", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);

                // The original exception is rethrown unwrapped, so callers receive the size-limit
                // or extension message directly.
                throw error;
            }

        }

        /// <summary>
        /// Runs the named GenerateEncodings process with the given token and returns after run
        /// finishes. SetImageELVAVEL calls it on a pool thread.
        /// </summary>
        public static void GenerateEncodings(Configuration.Tokens.ConfToken ConfToken)
        {
            ProcessManager oProcessManager;

            // The process is looked up by the name GenerateEncodings under the given token.
            oProcessManager = new ProcessManager("GenerateEncodings", ConfToken);


            oProcessManager.run();
        }

        /// <summary>
        /// Remove an image from an object.
        /// We need the object name (table of the row), the id of the selected row in the table
        /// 
        /// This function is used in the image manager too.
        /// </summary>
        /// <param name="ImageId">Id of the Image, we can obtain in get image function</param>
        /// <param name="ObjectName">Table Name where the data is saved</param>
        /// <returns>Image Result</returns>
        public static ImageResult RemoveImage(String ImageId, string ObjectName)
        {
            // ObjectName is not passed on, because the counterpart reads the owning entity name
            // from the image row itself.
            return ImageRecognitionManager.RemoveImageELVAVEL(ImageId);
        }

        /// <summary>
        /// Deletes one image record through a stored procedure and then deletes its file. It
        /// requires only CanDelete on that image row.
        /// </summary>
        private static ImageResult RemoveImageELVAVEL(String ImageId)
        {
            OBRIVIA.Security.Impersonate impersonate = new OBRIVIA.Security.Impersonate();

            try
            {
                BaseCollection oParams = new BaseCollection();
                DataTable dtResult = new DataTable();
                ImageResult imageResult = new ImageResult();

                return (ImageResult)impersonate.startImpersonation(() =>
                {
                    // The image row is loaded by ImageId, and its Path, ObjectName and CanDelete
                    // permission are all used below.
                    EntityObject oImage = new EntityObject("sysObjectImageRecognition",
                                                            string.Format("{0}.{1} = '{2}'",
                                                                          "Objects_Images_Recognition",
                                                                          "ImageId",
                                                                          EscapeSqlValue(ImageId)), Web.GlobalVars.ConfToken);

                    // The settings row is found through the ObjectName stored on the image row
                    // rather than through a caller argument.
                    EntityObject oImage_Recognition_Settings = new EntityObject("sysObjectImageRecognitionSetting",
                                                            string.Format("{0} = '{1}'", 
                                                                         "ObjectName",
                                                                         EscapeSqlValue(oImage["ObjectName"].ToString())), Web.GlobalVars.ConfToken);

                    // Only delete permission on the image is checked here, with no view check on
                    // the owning row.
                    if (oImage.CanDelete)
                    {
                        // The path is read before the stored procedure runs, because the row no
                        // longer exists afterwards.
                        String path = oImage["Path"].ToString();

                        // Guid.Parse throws a FormatException for a non-GUID ImageId, and the
                        // outer catch wraps that exception.
                        oParams.Add("ImageId", Guid.Parse(ImageId));

                        // The file is deleted only after the database removal succeeds, so a
                        // failed procedure call leaves the file in place.
                        if (oImage.DataManager.ExecuteStoredResult("pNet_RemoveImageRecognition", oParams, ref dtResult))
                        {
                            // The id comes from the last returned row. If there are no rows, the
                            // result is success with a null id.
                            foreach (DataRow row in dtResult.Rows)
                            {
                                imageResult.imageId = row["ImageId"].ToString();
                                imageResult.imageError = false;
                            }

                            //Delete the file of the image
                            if (System.IO.File.Exists(Web.GlobalVars.ConfToken.MapImagePath(path)))
                                System.IO.File.Delete(Web.GlobalVars.ConfToken.MapImagePath(path));


                            return imageResult;
                        }
                        else
                        {
                            imageResult.imageError = true;
                            return imageResult;
                        }
                    }
                    else
                    {
                        imageResult.imageError = true;
                        imageResult.permissionError = true;

                        return imageResult;
                    }
                });
            }
            catch (Exception error)
            {
                // The log names ImageManagerRecognition and the entity sysObjectImage, with the
                // ImageId as the record id.
                Sentinel.logControllerErrors(error, Sentinel.eErrorSeverity.Error,
                  "ImageManagerRecognition", "sysObjectImage", ImageId, "ConfConnectionString",
                  "RemoveImageELVAVEL", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);

                throw new OBRIVIA.Exceptions.LocalizedException(error, "Error removing image.", LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Update Image information
        /// </summary>
        /// <param name="ImageId">Id of the Image, fullkey of the path</param>
        /// <param name="MainImage">True if the image is the principal image</param>
        /// <param name="OrderNumber">Number of order, from 1 to the end, 0 to foreced the principal image to top</param>
        /// <param name="ObjectName">Table Name where the data is saved</param>
        /// <returns>Image Result</returns>
        public static ImageResult UpdateImage(String ImageId, bool MainImage, int OrderNumber, string ObjectName)
        {
            // Only OrderNumber is applied, and the MainImage and ObjectName arguments are not
            // passed on.
            return ImageRecognitionManager.UpdateImageELVAVEL(ImageId, OrderNumber);
        }

        /// <summary>
        /// Changes the OrderNumber of one image and returns the id of the owner's main image. It
        /// runs without impersonation, under the global token.
        /// </summary>
        private static ImageResult UpdateImageELVAVEL(String ImageId, int OrderNumber)
        {
            try
            {
                ImageResult imageResult = new ImageResult();

                // The image row is loaded by ImageId, and its ObjectName and ObjectId lead to the
                // settings row and the owning row below.
                EntityObject oImage = new EntityObject("sysObjectImageRecognition",
                                                        string.Format("{0}.{1} = '{2}'",
                                                                      "Objects_Images_Recognition",
                                                                      "ImageId",
                                                                      EscapeSqlValue(ImageId)), Web.GlobalVars.ConfToken);

                EntityObject oImage_Recognition_Settings = new EntityObject("sysObjectImageRecognitionSetting",
                                                        string.Format("{0} = '{1}'", 
                                                                         "ObjectName",
                                                                         EscapeSqlValue(oImage["ObjectName"].ToString())), Web.GlobalVars.ConfToken);

                // The owning row is loaded only for the CanView check.
                EntityObject oObject = new EntityObject(oImage["ObjectName"].ToString(),
                                                        string.Format("{0} = '{1}'", 
                                                                         oImage_Recognition_Settings["KeyProperty"].ToString(),
                                                                         EscapeSqlValue(oImage["ObjectId"].ToString())), Web.GlobalVars.ConfToken);

                // Updating needs CanUpdate on the image and CanView on its owning row.
                if (oImage.CanUpdate && oObject.CanView)
                {
                    // The owner's name and id are read before the update so that the follow-up
                    // query can use them.
                    string objectName = oImage["ObjectName"].ToString();
                    string objectId = oImage["ObjectId"].ToString();
                    // The new order value is set on the loaded entity, and Update writes it back
                    // to the database.
                    oImage["OrderNumber"] = OrderNumber;

                    if (oImage.Update())
                    {
                        // Returns the id of the image flagged MainImage = 1 for the same owner,
                        // which may differ from the ImageId that was updated. Convert.ToString
                        // turns a null result into an empty string.
                        imageResult.imageId = Convert.ToString(oImage.DataManager.GetValue(string.Format("SELECT ImageId FROM Objects_Images_Recognition WHERE ObjectName = '{0}'  AND ObjectId = '{1}' AND {2} = 1", EscapeSqlValue(objectName), EscapeSqlValue(objectId), "MainImage"), null));
                        

                        return imageResult;
                    }
                    else
                    {
                        // A failed Update sets only imageError, not permissionError.
                        imageResult.imageError = true;
                        return imageResult;
                    }

                }
                else
                {
                    imageResult.imageError = true;
                    imageResult.permissionError = true;

                    return imageResult;
                }
            }
            catch (Exception error)
            {
                Sentinel.logControllerErrors(error, Sentinel.eErrorSeverity.Error,
                "ImageRecognitionManager", "sysObjectImageRecognition", ImageId, "ConfConnectionString",
                "UpdateImageELVAVEL", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);

                // The original exception is kept as the inner exception of the localized error.
                throw new OBRIVIA.Exceptions.LocalizedException(error, "Error updating image.", LocalizedException.SeverityTypes.Error);
            }

        }

        /// <summary>
        /// Remove all image of an object.
        /// We need the object name (table of the row), the id of the selected row in the table
        /// 
        /// This function is used in the image manager too.
        /// </summary>
        /// <param name="ObjectName">Table Name where the data is saved</param>
        /// <param name="ObjectId">Fukllkey ObjectId</param>
        /// <param name="AdditionalWhere"></param>
        /// <param name="imageClassId">not used for now</param>
        /// <returns>Image Result</returns>
        public static ImageResult RemoveAllImages(string ObjectName, string ObjectId, string AdditionalWhere = null, string imageClassId = "")
        {
            // Normalizes quotes the same way as GetImages does before passing the raw fragment on.
            if (!Util.IsNull(AdditionalWhere))
            {
                if (AdditionalWhere.Contains("\""))
                    AdditionalWhere = AdditionalWhere.Replace("\"", "'");
            }

            return ImageRecognitionManager.RemoveAllImagesELVAVEL(ObjectName, ObjectId, AdditionalWhere, imageClassId);
        }

        /// <summary>
        /// Deletes every matching image one at a time through the same stored procedure as
        /// RemoveImage, each followed by deleting its file. It stops at the first failure without
        /// restoring the images already removed.
        /// </summary>
        private static ImageResult RemoveAllImagesELVAVEL(string ObjectName, string ObjectId, string AdditionalWhere = null, string imageClassId = "")
        {
            OBRIVIA.Security.Impersonate impersonate = new OBRIVIA.Security.Impersonate();
            try
            {
                ImageResult imageResult = new ImageResult();

                return (ImageResult)impersonate.startImpersonation(() =>
                {
                    // The ObjectId and ObjectName values are escaped, while the caller's
                    // AdditionalWhere is appended in parentheses as given.
                    String where = "Objects_Images_Recognition.ObjectId = '" + EscapeSqlValue(ObjectId) + "' AND Objects_Images_Recognition.ObjectName = '" + EscapeSqlValue(ObjectName) + "'";
                    if (!Util.IsNull(AdditionalWhere))
                    {
                        where += " AND (" + AdditionalWhere + ")";
                    }
                    // The collection holds every image matching the filter, and each one is
                    // deleted in turn below.
                    EntityCollection oImages = new EntityCollection("sysObjectImagesRecognition", where, Web.GlobalVars.ConfToken);

                    EntityObject oImages_Recognition_Settings = new EntityObject("sysObjectImageRecognitionSetting",
                                                                            "ObjectName = '" + EscapeSqlValue(ObjectName.ToString()) + "'", Web.GlobalVars.ConfToken);

                    // The owning row is loaded once and its CanView permission is checked for
                    // every image.
                    EntityObject oObject = new EntityObject(ObjectName.ToString(),
                                                            oImages_Recognition_Settings["KeyProperty"].ToString() + " = '" + EscapeSqlValue(ObjectId.ToString()) + "'", Web.GlobalVars.ConfToken);
                    // A single image that lacks permission, or a single failed procedure call,
                    // ends the loop with an error result. Any images removed before that point
                    // stay removed.
                    foreach (EntityObject oImage in oImages)
                    {
                        if (oImage.CanDelete && oObject.CanView)
                        {
                            String path = oImage["Path"].ToString();

                            // The procedure takes the image id as a Guid, so Guid.Parse throws if
                            // the stored ImageId is not a GUID.
                            BaseCollection oParams = new BaseCollection
                            {
                                { "ImageId", Guid.Parse(oImage["ImageId"].ToString()) }
                            };
                            // ExecuteStored returns only a success flag, unlike
                            // ExecuteStoredResult, which also returns the deleted row.
                            if (oImage.DataManager.ExecuteStored("pNet_RemoveImageRecognition", oParams))
                            {
                                //Delete the file of the image

                                if (System.IO.File.Exists(Web.GlobalVars.ConfToken.MapImagePath(path)))
                                    System.IO.File.Delete(Web.GlobalVars.ConfToken.MapImagePath(path));

                            }
                            else
                            {
                                imageResult.imageError = true;

                                return imageResult;
                            }
                        }
                        else
                        {
                            imageResult.imageError = true;
                            imageResult.permissionError = true;

                            return imageResult;
                        }
                    }

                    // Also reached when the filter matched no images, so an empty set counts as
                    // success.
                    imageResult.imageError = false;
                    return imageResult;
                });
            }
            catch (Exception error)
            {
                // The error is logged under the entity name and ObjectId and then rethrown as a
                // LocalizedException.
                Sentinel.logControllerErrors(error, Sentinel.eErrorSeverity.Error,
                    "ImageRecognitionManager", ObjectName, ObjectId, "ConfConnectionString",
                    "RemoveAllImagesELVAVEL", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);

                throw new OBRIVIA.Exceptions.LocalizedException(error, "Error removing all images.", LocalizedException.SeverityTypes.Error);
            }

        }

        /// <summary>
        /// Download all image of an object.
        /// We need the object name (table of the row), the id of the selected row in the table
        /// 
        /// This function is used in the image manager too.
        /// </summary>
        /// <param name="ObjectName">Table Name where the data is saved</param>
        /// <param name="ObjectId">Fukllkey ObjectId</param>
        /// <param name="AdditionalWhere"></param>
        /// <param name="imageClassId">not used for now</param>
        /// <returns>Image Result</returns>
        public static ImageResult DownloadAllImages(string ObjectName, string ObjectId, string AdditionalWhere = null, string imageClassId = "")
        {
            // Normalizes quotes the same way as GetImages does before passing the raw fragment on.
            if (!Util.IsNull(AdditionalWhere))
            {
                if (AdditionalWhere.Contains("\""))
                    AdditionalWhere = AdditionalWhere.Replace("\"", "'");
            }

            return ImageRecognitionManager.DownloadAllImagesELVAVEL(ObjectName, ObjectId, AdditionalWhere, imageClassId);
        }

        /// <summary>
        /// Packs every matching image file into one zip file in the downloads folder. It returns a
        /// JavaScript snippet that opens a one-time download link for it.
        /// </summary>
        private static ImageResult DownloadAllImagesELVAVEL(string ObjectName, string ObjectId, string AdditionalWhere = null, string imageClassId = "")
        {
            ImageResult imageResult = new ImageResult();

            OBRIVIA.Security.Impersonate impersonate = new OBRIVIA.Security.Impersonate();

            try
            {

                return (ImageResult)impersonate.startImpersonation(() =>
               {
                   // The filter is built the same way as in RemoveAllImagesELVAVEL, with escaped
                   // ObjectId and ObjectName and the raw AdditionalWhere in parentheses.
                   String where = "Objects_Images_Recognition.ObjectId = '" + EscapeSqlValue(ObjectId) + "' AND Objects_Images_Recognition.ObjectName = '" + EscapeSqlValue(ObjectName) + "'";
                   if (!Util.IsNull(AdditionalWhere))
                   {
                       where += " AND (" + AdditionalWhere + ")";
                   }
                   EntityCollection oImages = new EntityCollection("sysObjectImagesRecognition", where, Web.GlobalVars.ConfToken);

                   EntityObject oImages_Recognition_Settings = new EntityObject("sysObjectImageRecognitionSetting",
                                                                           "ObjectName = '" + EscapeSqlValue(ObjectName.ToString()) + "'", Web.GlobalVars.ConfToken);

                   EntityObject oObject = new EntityObject(ObjectName.ToString(),
                                                           oImages_Recognition_Settings["KeyProperty"].ToString() + " = '" + EscapeSqlValue(ObjectId.ToString()) + "'", Web.GlobalVars.ConfToken);


                   // The zip file goes to the front-end Custom\downloads folder, which is separate
                   // from the image storage path.
                   String path = Web.GlobalVars.ConfToken.MapFrontPath("~\\Custom\\downloads\\");

                //make temp path
                String tempPath = "ImagesDownload_" + DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("HHmmss") + "_" + Guid.NewGuid().ToString("N") + ".zip";

                   // The file name has the form ImagesDownload_yyyyMMdd_HHmmss_ followed by 32 hex
                   // digits and .zip, so concurrent requests do not collide. The archive is built
                   // in memory first and written to disk in one step.
                   using (var ms = new MemoryStream())
                   {
                       // leaveOpen true keeps the MemoryStream usable after the archive is
                       // disposed. The archive must be disposed before the copy below, because the
                       // zip directory is written only at that point.
                       using (var zipArchive = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
                       {
                           // Each entry is named by the file name alone, and image rows whose file
                           // is missing on disk are skipped silently.
                           foreach (EntityObject oImage in oImages)
                           {
                               if (oImage.CanView && oObject.CanView)
                               {

                                   string oImagePath = Web.GlobalVars.ConfToken.MapImagePath(oImage["Path"].ToString());
                                   if (System.IO.File.Exists(oImagePath))
                                   {
                                       //Save file inside zip
                                       zipArchive.CreateEntryFromFile(oImagePath, System.IO.Path.GetFileName(oImagePath));
                                   }
                               }
                               else
                               {
                                   // A single image without view permission returns at once, and
                                   // no zip file is written.
                                   imageResult.imageError = true;
                                   imageResult.permissionError = true;

                                   return imageResult;
                               }
                           }
                       }

                       // The downloads folder is created on first use.
                       if (!System.IO.Directory.Exists(path))
                           System.IO.Directory.CreateDirectory(path);

                       // A file that already has this name is removed so that FileMode.Create
                       // starts from a clean file.
                       if (System.IO.File.Exists(path + tempPath))
                           System.IO.File.Delete(path + tempPath);

                       using (var fileStream = new FileStream(path + tempPath, FileMode.Create))
                       {
                           // The stream is rewound to the start, because it was left at the end
                           // after the archive wrote its data.
                           ms.Seek(0, SeekOrigin.Begin);
                           ms.CopyTo(fileStream);
                       }
                   }

                   // DeleteAfterDownload true removes the temporary zip file after it has been
                   // served.
                   Download DownloadImages = new Download { Path = path + tempPath, DeleteAfterDownload = true };

                   // The link is resolved to a site URL and wrapped in window.open, and this field
                   // is the only place where javacode is set.
                   imageResult.javacode = string.Format("window.open('{0}')", oImages.ConfToken.ResolveUrl(DownloadImages.GetLink(withBaseAddress: false)));
                   imageResult.imageError = false;

                   return imageResult;
               });
            }
            catch (Exception error)
            {
                Sentinel.logControllerErrors(error, Sentinel.eErrorSeverity.Error,
                    "ImageRecognitionManager", ObjectName, ObjectId, "ConfConnectionString",
                    "DownloadAllImagesELVAVEL", Web.GlobalVars.ConfToken.UserSecurity.UserName, Web.GlobalVars.ConfToken.UserSecurity.UserId);

                throw new OBRIVIA.Exceptions.LocalizedException(error, "Error downloading all images.", LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Doubles single quotes so that a value stays inside its quoted SQL literal, so O'Brien
        /// becomes O''Brien, and null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

        #region Objects

        /// <summary>
        /// Result of the action, can be an error or a success
        /// </summary>
        [Serializable]
        public class ImageResult
        {
            /// <summary>
            /// Holds the image id as text, filled from the ImageId column of the returned database
            /// rows.
            /// </summary>
            public string imageId;
            public string objectName;
            public string objectId;
            public string name;
            /// <summary>
            /// Holds the OrderNumber column after conversion through Int16.
            /// </summary>
            public int orderNumber;
            /// <summary>
            /// Holds a relative download link that expires after one hour, not the stored file
            /// path.
            /// </summary>
            public string path;
            /// <summary>
            /// Set to true by every failure path, including every permission failure.
            /// </summary>
            public bool imageError;
            /// <summary>
            /// Set to true only together with imageError, whenever a permission check fails.
            /// </summary>
            public bool permissionError;
            /// <summary>
            /// Holds a JavaScript snippet that only DownloadAllImages fills.
            /// </summary>
            public string javacode;
            /// <summary>
            /// Filled only by GetImages, from the LastError column.
            /// </summary>
            public string lastError;
            /// <summary>
            /// Defaults to 1. Only GetImages sets it from the data, using 0 for an empty
            /// FaceEncodings column and 1 otherwise.
            /// </summary>
            public int haveFaceEncoding = 1;
        }



        #endregion
    }
}
