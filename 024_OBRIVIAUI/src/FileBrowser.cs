/*
 * Backs a per-module file browser and document store, rooted in a folder that GetRootPath resolves
 * from the module's configured path and the current object. GetData is the browser's entry point:
 * it rejects paths containing '..', creates the root folder if needed, performs one action (list,
 * remove, add folder or download as zip) and answers with a fresh listing built by ListDir,
 * ProcessDirectory and AddEntry. SetDocument, AppendToDocument and RemoveDocument write a whole
 * file, append a base64 chunk, or delete the file at the root path. Paths are joined by plain
 * string concatenation, so any separators must come from the strings passed in.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using OBRIVIA.Utilities;
using OBRIVIA.Exceptions;
using OBRIVIA.Web;
using OBRIVIA.Security;
using OBRIVIA.Data;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Objects;
using OBRIVIA.Environment;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.IO.Pipes;
using HttpUtility = System.Web.HttpUtility;

namespace OBRIVIA.UI
{
    public class FileBrowser
    {
        /// <summary>
        /// One listing row. Name is the bare file or folder name, and Type holds a DirEntryType
        /// value (0 folder, 1 file). Url is a download link for files and empty for folders.
        /// </summary>
        [Serializable()]
        public class DirEntriesResult
        {
            public String Name;
            public String Url;
            public Int32 Type;
        }

        //type of directory entry
        private enum DirEntryType
        {
            Dir = 0,
            /// <summary>
            /// Implicitly 1. The value is sent as an Int32 in DirEntriesResult.Type.
            /// </summary>
            File
        }

        /// <summary>
        /// Builds flx-download.zip in the current folder from the selected files and folders. Each
        /// entry is copied by its last path segment into a flx-temp folder, which is then zipped
        /// and removed. The zip stays on disk, and AddEntry gives its link delete-after-download
        /// with a 30-second expiry.
        /// </summary>
        private static void DownloadEntries(String RootPath, String CurrentPath, List<String> SelectedEntries)
        {
            CheckEntriesAreSecure(SelectedEntries);

            //Create temp directory
            string tempDirName = "flx-temp";
            string tempDirPath = RootPath + CurrentPath + tempDirName;
            String tempZipPath = RootPath + CurrentPath + "flx-download.zip";

            // Leftovers from an earlier download are removed first, because
            // ZipFile.CreateFromDirectory throws if the zip already exists.
            if (System.IO.Directory.Exists(tempDirPath))
            {
                System.IO.Directory.Delete(tempDirPath, true);
            }
            if (System.IO.File.Exists(tempZipPath))
            {
                System.IO.File.Delete(tempZipPath);
            }
            System.IO.Directory.CreateDirectory(tempDirPath);

            foreach (string entry in SelectedEntries)
            {
                String filePath = RootPath + entry;
                if (System.IO.File.Exists(filePath))
                {
                    // Only the last segment is kept, so 'docs/q1/report.pdf' lands at
                    // flx-temp/report.pdf. Two selected entries with the same final name collide,
                    // and File.Copy without overwrite throws on the second.
                    String[] paths = entry.Split(new char[] { '/' });
                    String destFile = "/" + paths[paths.Length - 1] ;

                    String destPath = RootPath + CurrentPath + tempDirName + destFile;
                    System.IO.File.Copy(filePath, destPath);
                }
                else if (System.IO.Directory.Exists(filePath))
                {
                    String[] paths = entry.Split(new char[] { '/' });
                    String destDir = "/" + paths[paths.Length - 1];

                    String destPath = RootPath + CurrentPath + tempDirName + destDir;
                    // A folder is copied whole through Util.DirCopy and keeps its own name under
                    // flx-temp.
                    Util.DirCopy(new DirectoryInfo(filePath), new DirectoryInfo(destPath));
                }
            }
            // The zip is written in the same folder that GetData lists afterwards, so the returned
            // listing includes flx-download.zip.
            ZipFile.CreateFromDirectory(tempDirPath, tempZipPath);

            if (System.IO.Directory.Exists(tempDirPath))
            {
                System.IO.Directory.Delete(tempDirPath, true);
            }
        }

        /// <summary>
        /// Throws a generic 'Unknown Error' if any entry contains '..'. Callers run this before
        /// their loops, so one bad entry stops the whole batch before anything on disk is touched.
        /// </summary>
        private static void CheckEntriesAreSecure(List<String> SelectedEntries)
        {
            int unSecureEntries = 0;

            foreach (string entry in SelectedEntries)
            {
                if (entry.Contains(".."))
                {
                    unSecureEntries++;
                }
            }

            if (unSecureEntries > 0)
            {
                throw new OBRIVIA.Exceptions.LocalizedException("Unknown Error", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

        //remove entries (les de la llista)
        private static void RemoveEntries(String RootPath, List<String> SelectedEntries)
        {
            CheckEntriesAreSecure(SelectedEntries);

            foreach (string entry in SelectedEntries)
            {
                // Entries are resolved against the root, not the current folder, so each entry
                // carries its path from the root. A file is deleted, a folder is deleted with its
                // contents, and a path that is neither is skipped without error.
                String fullPath = RootPath + entry;
                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                } else if (System.IO.Directory.Exists(fullPath))
                {
                    System.IO.Directory.Delete(fullPath, true);
                }
            }
        }

        /// <summary>
        /// Creates one folder under RootPath, which GetData passes as root + '/' + current path. A
        /// name containing '..' is refused before any disk access.
        /// </summary>
        private static void AddFolder(String RootPath, String NewFolderName)
        {
            if (NewFolderName.Contains(".."))
            {
                throw new OBRIVIA.Exceptions.LocalizedException("Unknown Error", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }

            try
            {
                String fullPath = System.IO.Path.Combine(RootPath, NewFolderName);
                if(System.IO.Directory.Exists(fullPath))
                {
                    throw new OBRIVIA.Exceptions.LocalizedException("Folder already exists", Exceptions.LocalizedException.SeverityTypes.Error, null);
                }
                System.IO.Directory.CreateDirectory(fullPath);
            } catch (Exception ex)
            {
                // Every failure here reaches the caller with the message 'Folder already exists',
                // whether it came from the existence check or from CreateDirectory itself.
                throw new OBRIVIA.Exceptions.LocalizedException(ex, "Folder already exists", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Rejects only the substring '..'. GetData and the document methods call it before
        /// building a path from caller input.
        /// </summary>
        private static void CheckPathIsSecure(String Path)
        {
            if (Path.Contains(".."))
            {
                throw new OBRIVIA.Exceptions.LocalizedException("Unknown Error", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Lists the direct contents of root + Path. A file path yields a single entry, and a
        /// folder yields its files and then its subfolders, without recursion. A missing path
        /// yields an empty list. The root is resolved again here rather than passed in.
        /// </summary>
        private static List<DirEntriesResult> ListDir(String ObjectName, String ObjectWhere, String ModuleName, String Path = "")
        {
            try
            {
                var entries = new List<DirEntriesResult>();

                string RootPath = GetRootPath(ObjectName, ObjectWhere, ModuleName);

                var targets = new String[]{ RootPath + Path };

                foreach (var target in targets)
                {
                    if (System.IO.File.Exists(target))
                    {
                        ProcessFile(target, entries);
                    }
                    else if (System.IO.Directory.Exists(target))
                    {
                        ProcessDirectory(target, entries);
                    }
                }

                return entries;
            } 
            catch (Exception ex) {
                OBRIVIA.Exceptions.LocalizedException.ThrowLocalizedException(ex, Exceptions.LocalizedException.SeverityTypes.Error,null);
            }
            return null;
        }

        /// <summary>
        /// Path is checked before anything else. The root folder is created on first use, so
        /// listing a new module returns an empty list instead of failing. Every action answers with
        /// the listing of the current Path. An unknown ActionType throws 'Unknown Error', which the
        /// catch rewraps.
        /// </summary>
        public static List<DirEntriesResult> GetData(String ObjectName, String ObjectWhere, String ModuleName, string ActionType, List<String> SelectedEntries, String NewFolderName, String Path = "")
        {
            try
            {
                CheckPathIsSecure(Path);
                
                string RootPath = GetRootPath(ObjectName, ObjectWhere, ModuleName);

                //Directory creation
                if (!System.IO.Directory.Exists(RootPath))
                {
                    System.IO.Directory.CreateDirectory(RootPath);
                }

                switch (ActionType)
                {
                    case "list": return ListDir(ObjectName, ObjectWhere, ModuleName, Path);
                    case "remove":
                        RemoveEntries(RootPath, SelectedEntries);
                        return ListDir(ObjectName, ObjectWhere, ModuleName, Path);
                    case "add":
                        AddFolder(RootPath + "/" + Path, NewFolderName);
                        return ListDir(ObjectName, ObjectWhere, ModuleName, Path);
                    case "download":
                        DownloadEntries(RootPath, Path, SelectedEntries);
                        return ListDir(ObjectName, ObjectWhere, ModuleName, Path);
                    default: throw new OBRIVIA.Exceptions.LocalizedException("Unknown Error", Exceptions.LocalizedException.SeverityTypes.Error, null);
                }

            }
            catch (Exception ex)
            {
                OBRIVIA.Exceptions.LocalizedException.ThrowLocalizedException(ex, Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
            return null;
        }

        /// <summary>
        /// SetDocument and RemoveDocument return a new instance without setting any field. Callers
        /// therefore receive only the defaults: null strings, an empty extension and false flags.
        /// </summary>
        [Serializable()]
        public class DocumentResult
        {
            public String docGuid;
            public DateTime creationDate;
            public String category;
            public String categoryId;
            public String description;
            public String downloadLink;
            public String name;
            public String extension = "";
            public String path;
            public String origin;
            public String iconClass;
            public String documentType;
            public Boolean documentError;
            public Boolean permissionError;
            public Boolean inProgress;
        }

        /// <summary>
        /// Writes a complete file at root + CurrentPath + DocumentName, replacing any existing
        /// file, but only when DocumentType is 'diskfile' or 'diskfolder'. Any other type returns
        /// an empty result and writes nothing. Invalid base64 fails inside the 'Error
        /// saving/linking Document.' wrapper. Unlike the append and remove methods, this one runs
        /// without impersonation.
        /// </summary>
        public static DocumentResult SetDocument(String ObjectName, String ObjectWhere, String ModuleName, String DocumentName, String DocumentType, String Base64, String DocAction, Boolean PartialUpload, String CurrentPath)
        {
            try
            {
                DocumentResult results = new DocumentResult();
                byte[] decFile = null;

                string RootPath = GetRootPath(ObjectName, ObjectWhere, ModuleName);

                if (DocumentType == "diskfile" || DocumentType == "diskfolder")
                {
                    // The check covers the combined relative part, so '..' in either CurrentPath
                    // or DocumentName is refused.
                    CheckPathIsSecure(CurrentPath + DocumentName);
                    decFile = System.Convert.FromBase64String(Base64);
                    System.IO.File.WriteAllBytes(RootPath + CurrentPath + DocumentName, decFile);

                    return results;
                } else
                {
                    return results;
                }
            } catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error saving/linking Document.", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Under impersonation, adds one decoded chunk to the end of root + CurrentPath +
        /// DocumentName, creating the file if it is missing, and returns true. Chunks land in call
        /// order, so a multi-part upload must send them in sequence, and a chunk sent twice
        /// duplicates its bytes.
        /// </summary>
        public static Boolean AppendToDocument(String ObjectName, String ObjectWhere, String ModuleName, String DocumentName, String CurrentPath, String Base64, Boolean LastAppend)
        {
            OBRIVIA.Security.Impersonate ip = new OBRIVIA.Security.Impersonate();

            try
            {
                return (Boolean)ip.startImpersonation(() =>
                {
                    CheckPathIsSecure(CurrentPath + DocumentName);
                    string RootPath = GetRootPath(ObjectName, ObjectWhere, ModuleName) + CurrentPath + DocumentName;

                    byte[] decFile = System.Convert.FromBase64String(Base64);

                    // FileShare.ReadWrite lets other handles keep reading or writing the file
                    // while this chunk is appended.
                    System.IO.FileStream stream = new FileStream(RootPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    stream.Write(decFile, 0, decFile.Length);
                    stream.Close();

                    return true;
                });

            } catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error getting documents. " + ex.Message, LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Under impersonation, deletes the file found at the module's resolved root path itself.
        /// If that path is a folder or does not exist, nothing is removed and an empty result is
        /// still returned.
        /// </summary>
        public static DocumentResult RemoveDocument(String ObjectName, String ObjectWhere, String ModuleName)
        {
            OBRIVIA.Security.Impersonate ip = new OBRIVIA.Security.Impersonate();

            try
            {
                DocumentResult results = new DocumentResult();

                return (DocumentResult)ip.startImpersonation(() => {

                    string RootPath = GetRootPath(ObjectName, ObjectWhere, ModuleName);

                    if (System.IO.File.Exists(RootPath))
                    {
                        System.IO.File.Delete(RootPath);
                    }

                    return results;
                });

            } catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error removing Document.", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

        /// <summary>
        /// Maps the module's configured path to a disk path. The configured path must start with
        /// '~/custom' and contain no '..', otherwise 'Config error.' is thrown. User default
        /// variables are substituted first. If '{{' placeholders remain, the module's own object
        /// name and filter are resolved, and an EntityObject built from them fills in the path
        /// before MapDocumentPath maps it.
        /// </summary>
        private static string GetRootPath(String ObjectName, String ObjectWhere, String ModuleName)
        {
            String RootPath = "";

            ModuleDefinition modDef = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);

            if (modDef.Path.StartsWith("~/custom") && !modDef.Path.Contains(".."))
            {
                //Parse the Path
                String sPath;

                sPath = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(modDef.Path);
                //map
                if (sPath.Contains("{{")) //default vars
                {
                    string cObjectName = ObjectName;
                    // A collection object is replaced by its default child before any placeholder
                    // uses it.
                    if(!Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                    {
                        cObjectName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                    }

                    if(ObjectWhere == null)
                    {
                        ObjectWhere = "";
                    }

                    String cModuleObjectName = modDef.ObjectName;
                    String cModuleObjectWhere = modDef.ObjectFilter;
                        
                    // The exact values '{{objectname}}' and '{{objectwhere}}', in any case, stand
                    // for the caller's object and filter. With ObjectName 'Customer', a module
                    // object name '{{ObjectName}}' becomes 'Customer'.
                    if (cModuleObjectName.ToLower() == "{{objectname}}")
                    {
                        cModuleObjectName = cObjectName;
                    }
                    if (cModuleObjectWhere.ToLower() == "{{objectwhere}}")
                    {
                        cModuleObjectWhere = ObjectWhere;
                    }

                    // Any other placeholders in the module's name or filter are filled from the
                    // caller's record when an object name is known, and from user default
                    // variables otherwise.
                    if (cModuleObjectName.Contains("{{") || cModuleObjectWhere.Contains("{{"))
                    {
                        if (!Util.IsBlank(cObjectName))
                        {
                            Objects.EntityObject eo = new Objects.EntityObject(cObjectName,ObjectWhere,GlobalVars.ConfToken);
                            if (cModuleObjectName.Contains("{{"))
                            {
                                cModuleObjectName = eo.ParseString(cModuleObjectName);
                            }
                            if (cModuleObjectWhere.Contains("{{"))
                            {
                                cModuleObjectWhere = eo.ParseString(cModuleObjectWhere);
                            }
                        } else
                        {
                            if (cModuleObjectName.Contains("{{"))
                            {
                                cModuleObjectName = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(cModuleObjectName);
                            }
                            if (cModuleObjectWhere.Contains("{{"))
                            {
                                cModuleObjectWhere = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(cModuleObjectWhere);
                            }
                        }
                    }

                    // The path's remaining placeholders are filled from the record selected by the
                    // module's resolved name and filter.
                    sPath = new Objects.EntityObject(cModuleObjectName, cModuleObjectWhere, GlobalVars.ConfToken).ParseString(sPath);

                }

                RootPath = GlobalVars.ConfToken.MapDocumentPath(sPath);
            } else
            {
                throw new OBRIVIA.Exceptions.LocalizedException("Config error.", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }

            return RootPath;
        }

        /// <summary>
        /// Files are added before subfolders, and both lists cover one directory level only.
        /// </summary>
        private static void ProcessDirectory(string targetDirectory, List<DirEntriesResult> entries)
        {
            // Process the list of files found in the directory.
            IEnumerable<string> targetFiles = System.IO.Directory.EnumerateFiles(targetDirectory);
            // Process the list of subdirectories found in the directory.
            IEnumerable<string> subdirectoryEntries = System.IO.Directory.EnumerateDirectories(targetDirectory);

            foreach (string fileName in targetFiles)
            {
                ProcessFile(fileName, entries);
            }
            foreach (string subdirectory in subdirectoryEntries)
            {
                AddEntry(subdirectory, (Int32)DirEntryType.Dir, entries);
            }
        }

        /// <summary>
        /// Builds one listing row and, for files, a download link to the mapped path. The generated
        /// zip's link deletes the file after download and expires in 30 seconds. Any other file's
        /// link expires in 8 hours.
        /// </summary>
        private static void AddEntry(string path, Int32 Type, List<DirEntriesResult> entries)
        {
            var entry = new DirEntriesResult()
            {
                Name = System.IO.Path.GetFileName(path),
                Type = Type 
            };
            

            var Dl = new Download();
            Dl.Path = GlobalVars.ConfToken.MapDocumentPath(path);
            if (entry.Name == "flx-download.zip")
            {
                Dl.DeleteAfterDownload = true;
                Dl.ExpiredDate = DateTime.Now.AddSeconds(30);
            } else
            {
                Dl.DeleteAfterDownload = false;
                Dl.ExpiredDate = DateTime.Now.AddHours(8);
            }

            if(Type == (Int32)DirEntryType.Dir)
            {
                // Folders get an empty Url, so only files are downloadable from the listing.
                entry.Url = "";
            }else if(Type == (Int32)DirEntryType.File)
            {
                entry.Url = Dl.GetLink(false);
            }
            entries.Add(entry);
        }

        /// <summary>
        /// Files found directly by ListDir and files found inside a folder by ProcessDirectory both
        /// go through AddEntry the same way.
        /// </summary>
        private static void ProcessFile(string path, List<DirEntriesResult> entries)
        {
            AddEntry(path, (Int32)DirEntryType.File, entries);
        }
    }
}
