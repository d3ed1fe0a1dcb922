/*
 * Routes document operations for a named business object to one of two backends, chosen on each
 * call from the TypeId column of that object's configuration row. Each public method first calls
 * GetConfigObj, which reads the matching row from Documents_Objects_Config joined to Extensions
 * and lowercases its text fields into a ConfigResult. The method then forwards its arguments to
 * DocumentManager_ELVAVEL when the mode is "obrivia", or to DocumentManager_ERP otherwise. No
 * state is kept between calls, and every call queries the configuration again. AppendToDocument
 * does its own work: it writes chunks to the resolved file path and, on the final chunk, finishes
 * and re-reads the document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.IO;
using System.Net.Http;

using Newtonsoft.Json;

using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using OBRIVIA.Security;
using OBRIVIA.Data;
using OBRIVIA.Models.ui;
using System.Data.SqlClient;
using System.Collections.Concurrent;

namespace OBRIVIA.UI
{
    /// <summary>
    /// DocumentManager class that handles operations related to document management such as getting, setting, removing, updating, and linking documents.
    /// </summary>
    public class DocumentManager
    {       

        #region Methods
        // Method to get a document based on various parameters like ObjectId, ObjectName, etc.
        public static DocumentManagerControllerModel.DocumentResult[] GetDocument(string ObjectId, string ObjectName, string DocGuid = null, string AdditionalWhere = null, string CategoryId = "")
        {
            // Retrieves the service mode based on ObjectName
            string serviceMode = GetConfigObj(ObjectName).mode;

            // Replaces double quotes with single quotes in AdditionalWhere
            if (!Util.IsBlank(AdditionalWhere) && AdditionalWhere.Contains("\""))
            {
                // Double quotes become single quotes so the filter reaches the backend in one
                // quoting style; for example, Name = "a" becomes Name = 'a'. This happens only
                // when the string is non-blank and contains a double quote.
                AdditionalWhere = AdditionalWhere.Replace("\"", "'");
            }

            // Redirects to the appropriate method based on the service mode
            if (serviceMode == "obrivia")
            {
                // The comparison is exact, but GetConfigObj lowercases the mode, so a TypeId of
                // "OBRIVIA" also matches. Any other value, including an empty TypeId, takes the
                // ERP branch.
                return DocumentManager_ELVAVEL.GetDocument(ObjectId, ObjectName, DocGuid, AdditionalWhere, CategoryId);
            }
            else
            {
                return DocumentManager_ERP.GetDocument(ObjectId, ObjectName, DocGuid, AdditionalWhere, CategoryId);
            }
        }

        // Method to append a Base64 encoded string to a document
        public static DocumentManagerControllerModel.DocumentResult AppendToDocument(string ObjectName, string ObjectId, string DocumentId, string Base64, bool LastAppend)
        {
            Impersonate imp = new Impersonate();
            try
            {
                // The delegate runs inside startImpersonation, and its dynamic result is cast back
                // to DocumentResult; the catch below covers failures from both the impersonation
                // and the delegate.
                return (DocumentManagerControllerModel.DocumentResult)imp.startImpersonation((Func<dynamic>)delegate
                {
                    ConfigResult modePath = GetConfigObj(ObjectName);
                    // The path is resolved with the same mode switch as the other methods. Because
                    // FileMode.Append writes at the current end of the file, chunks must arrive in
                    // order. FileShare.ReadWrite lets other handles keep the file open meanwhile.
                    string path = GetDocumentPath(ObjectName, ObjectId, DocumentId, modePath.mode);

                    // Decode the Base64 string
                    byte[] fileContent = Convert.FromBase64String(Base64);

                    // Append to the document
                    FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    // A malformed Base64 chunk throws from FromBase64String before the file is
                    // opened, so nothing is written for that chunk.
                    fs.Write(fileContent, 0, fileContent.Length);
                    fs.Close();

                    // If it's the last append, update document status
                    if (LastAppend && modePath.mode == "obrivia")
                    {
                        // Only in obrivia mode, and only on the final chunk, does the stored
                        // procedure pNet_FinishDocument receive the DocumentId. This runs before
                        // the re-read below.
                        OBRIVIA.Data.DataManager dm = new OBRIVIA.Data.DataManager("ConfConnectionString");
                        BaseCollection bc = new BaseCollection();
                        bc.Add("DocumentId", DocumentId);
                        dm.ExecuteStored("pNet_FinishDocument", bc);
                    }

                    // If it's the last append, retrieve the document details
                    if (LastAppend)
                    {
                        // DocumentId is passed in the DocGuid position, narrowing the lookup to
                        // this document; only the first result is used.
                        DocumentManagerControllerModel.DocumentResult[] x = DocumentManager.GetDocument(ObjectId, ObjectName, DocumentId);

                        DocumentManagerControllerModel.DocumentResult documentResult = new DocumentManagerControllerModel.DocumentResult();

                        if (x.Length > 0 && x[0] != null)
                        {
                            documentResult = x[0];
                        }
                        else
                        {
                            // An empty result array or a null first entry yields a result flagged
                            // with documentError instead of throwing.
                            documentResult.documentError = true;
                            
                        }

                        // The final chunk returns the re-read document. Earlier chunks fall
                        // through to a result with only inProgress set.
                        return documentResult;
                    }

                    // Return a default DocumentResult if not the last append
                    return new DocumentManagerControllerModel.DocumentResult()
                    {
                        inProgress = true
                    };
                });
            }
            catch (Exception ex)
            {
                // The exception is passed to ThrowLocalizedException with Error severity. The
                // return below runs only if that call returns instead of throwing, and it yields a
                // result with documentError set.
                LocalizedException.ThrowLocalizedException(ex, LocalizedException.SeverityTypes.Error);
                return new DocumentManagerControllerModel.DocumentResult()
                {
                    documentError = true
                };
            }
        }

        // Helper method to get the document path
        private static string GetDocumentPath(string objectName, string objectId, string documentId, string mode)
        {
            // Mode is passed in by the caller rather than looked up again, so AppendToDocument
            // needs only one configuration query for both the path and the finish step.
            if (mode == "obrivia")
            {
                return DocumentManager_ELVAVEL.GetDocumentPath(objectName, objectId, documentId);
            }
            else
            {
                return DocumentManager_ERP.GetDocumentPath(objectName, objectId, documentId);
            }
        }

        // Method to set a document based on various parameters like ObjectName, ObjectId, DocumentName, DocumentType, etc.
        public static DocumentManagerControllerModel.DocumentResult SetDocument(string ObjectName, string ObjectId, string DocumentName, string DocumentType, string Base64, string CloudId, string CloudLink, string DownloadLink, string DocAction, bool PartialUpload, bool IgnoreIfExists = false, ConfToken ConfToken = null, string CategoryId = "", string LastProcessName = null, string LastAfterProcessName = null, double? FileSizeBytes = null)
        {
            try
            {
                // Retrieves the service mode based on ObjectName
                ConfigResult configResult = GetConfigObj(ObjectName);

                // Redirects to the appropriate method based on the service mode
                if (configResult.mode == "obrivia")
                {
                    // The ELVAVEL branch passes an empty ERP object name and honours the caller's
                    // PartialUpload. The configuration's DefaultCategoryId travels alongside the
                    // caller's CategoryId.
                    return DocumentManager_ELVAVEL.SetDocument(ObjectName, "", ObjectId, DocumentName, DocumentType, Base64, CloudId, CloudLink, DownloadLink, DocAction, configResult.DefaultCategoryId, PartialUpload, ignoreIfExists: IgnoreIfExists, confToken: ConfToken, categoryId: CategoryId,LastProcessName, LastAfterProcessName, FileSizeBytes);
                }
                else
                {
                    // The ERP branch passes the configured ERPObjectName and always sends false
                    // for partial upload, whatever the caller asked.
                    return DocumentManager_ERP.SetDocument(ObjectName, configResult.ERPObjectName, ObjectId, DocumentName, DocumentType, Base64, CloudId, CloudLink, DownloadLink, DocAction, configResult.DefaultCategoryId, false, ignoreIfExists: IgnoreIfExists, confToken: ConfToken, categoryId: CategoryId, LastProcessName, LastAfterProcessName, FileSizeBytes);
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace kept.
                throw;
            }
        }

        // Method to remove a document based on DocGuid, ObjectName, and ObjectId
        public static DocumentManagerControllerModel.RemoveDocument RemoveDocument(string DocGuid, string ObjectName, string ObjectId, string LastProcessName = null, string LastAfterProcessName = null)
        {
            // Determines whether to use OBRIVIA document manager or ERP document manager
            if (GetConfigObj(ObjectName).mode == "obrivia")
            {
                // Both backends receive the caller's ObjectName unchanged here, unlike
                // LinkDocument, where the ERP branch gets the mapped name.
                return DocumentManager_ELVAVEL.RemoveDocument(DocGuid, ObjectName, ObjectId, LastProcessName, LastAfterProcessName);
            }
            else
            {
                return DocumentManager_ERP.RemoveDocument(DocGuid, ObjectName, ObjectId, LastProcessName, LastAfterProcessName);
            }
        }

        // Method to update a document based on various parameters like DocGuid, ObjectName, ObjectId, Name, Description, etc.
        public static DocumentManagerControllerModel.DocumentResult UpdateDocument(string DocGuid, string ObjectName, string ObjectId, string Name, string Description, string CategoryId, string LastProcessName = null, string LastAfterProcessName = null)
        {
            // Determines whether to use OBRIVIA document manager or ERP document manager
            if (GetConfigObj(ObjectName).mode == "obrivia")
            {
                return DocumentManager_ELVAVEL.UpdateDocument(DocGuid, ObjectName, ObjectId, Name, Description, CategoryId, LastProcessName, LastAfterProcessName);
            }
            else
            {
                return DocumentManager_ERP.UpdateDocument(DocGuid, ObjectName, ObjectId, Name, Description, CategoryId, LastProcessName, LastAfterProcessName);
            }
        }

        // Method to link a document to an object based on DocGuid, ObjectName, and ObjectId
        public static void LinkDocument(string DocGuid, string ObjectName, string ObjectId)
        {
            // Retrieves the service mode based on ObjectName
            ConfigResult configResult = GetConfigObj(ObjectName);

            // Redirects to the appropriate method based on the service mode
            if (configResult.mode == "obrivia")
            {
                DocumentManager_ELVAVEL.LinkDocument(DocGuid, ObjectName, ObjectId);
            }
            else
            {
                // The ERP backend is given ERPObjectName from the configuration instead of the
                // caller's ObjectName.
                DocumentManager_ERP.LinkDocument(DocGuid, configResult.ERPObjectName, ObjectId);
            }
        }

        // Method to get categories based on Mode and ObjectName
        public static DocumentManagerControllerModel.CategoryResult[] GetCategories(string Mode, string Objectname)
        {
            // Only the exact empty string short-circuits to an empty array; a null Objectname goes
            // on to the configuration lookup.
            if (Objectname == "")
            {
                return Array.Empty<DocumentManagerControllerModel.CategoryResult>();
            }
            else {
                // Unlike the other methods, the backend is chosen from the caller's Mode argument.
                // The configuration is read only for its CategoryFilter, which is lowercased.
                if (Mode == "obrivia")
                    return DocumentManager_ELVAVEL.GetCategories(GetConfigObj(Objectname).CategoryFilter);
                else
                    return DocumentManager_ERP.GetCategories(GetConfigObj(Objectname).CategoryFilter);
            }            
        }

        // Method to get configuration based on ObjectName
        public static ConfigResult GetConfig(string ObjectName)
        {
            // Public entry point that returns the same result as GetConfigObj.
            return GetConfigObj(ObjectName);
        }

        // Main static method to get the configuration for a given ObjectName
        public static ConfigResult GetConfigObj(string ObjectName)
        {
            try
            {
		        // Uses the connection string name "ConfConnectionString", the same one
		        // AppendToDocument uses for pNet_FinishDocument.
		        DataManager dm = new DataManager("ConfConnectionString");

                // The object name is bound as a parameter, and a null name is sent as an empty
                // string.
                List<DbParameter> parameters = new List<DbParameter> { new SqlParameter("@ObjectName", ObjectName ?? string.Empty) };
                // Because of the INNER JOIN, a configuration row whose ExtensionId has no
                // Extensions row is not returned. TOP 1 keeps a single row if several share the
                // ObjectName.
                DataTable dt = dm.DataTable("SELECT TOP 1 Documents_Objects_Config.*,Extensions.Extensions FROM Documents_Objects_Config INNER JOIN Extensions ON Documents_Objects_Config.ExtensionId = Extensions.ExtensionId WHERE ObjectName = @ObjectName;", parameters);

                if (dt.Rows.Count > 0)
                {
                    // Flag columns go through Convert.ToBoolean, which throws on DBNull; that
                    // error is wrapped by the catch below. Text columns are converted with
                    // ToString and lowercased, so a DBNull becomes an empty string.
                    ConfigResult config = new ConfigResult()
                    {
                        mode = dt.Rows[0]["TypeId"].ToString().ToLower(),
                        dropboxFolderCreate = Convert.ToBoolean(dt.Rows[0]["DropboxFolderCreate"]),
                        dropboxFolderLink = Convert.ToBoolean(dt.Rows[0]["DropboxFolderLink"]),
                        dropboxFileCreate = Convert.ToBoolean(dt.Rows[0]["DropboxFileCreate"]),
                        dropboxFileLink = Convert.ToBoolean(dt.Rows[0]["DropboxFileLink"]),
                        driveFolderCreate = Convert.ToBoolean(dt.Rows[0]["DriveFolderCreate"]),
                        driveFolderLink = Convert.ToBoolean(dt.Rows[0]["DriveFolderLink"]),
                        driveFileCreate = Convert.ToBoolean(dt.Rows[0]["DriveFileCreate"]),
                        driveFileLink = Convert.ToBoolean(dt.Rows[0]["DriveFileLink"]),
                        diskFolderCreate = Convert.ToBoolean(dt.Rows[0]["DiskFolderCreate"]),
                        diskFolderLink = Convert.ToBoolean(dt.Rows[0]["DiskFolderLink"]),
                        diskFileCreate = Convert.ToBoolean(dt.Rows[0]["DiskFileCreate"]),
                        diskFileLink = Convert.ToBoolean(dt.Rows[0]["DiskFileLink"]),
                        ERPObjectName = dt.Rows[0]["ERPObjectName"].ToString().ToLower(),
                        DefaultCategoryId = dt.Rows[0]["DefaultCategoryId"].ToString().ToLower(),
                        CategoryFilter = dt.Rows[0]["CategoryFilter"].ToString().ToLower(),
                        ExtensionId = dt.Rows[0]["ExtensionId"].ToString().ToLower(),
                        Extensions = dt.Rows[0]["Extensions"].ToString().ToLower()
                    };

                    return config;
                }
                else
                {
                    // No configuration row for the object name gives null.
                    return null;
                }
            }
            catch (Exception ex)
            {
               // Any failure in the query or in the conversions is wrapped in a LocalizedException
               // with Error severity.
               throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }
            
       

        // Method for getting a Google Drive account
        public static bool GetDriveAccount(string Code = null)
        {
            return true;
        }

        // Method for getting a Google Drive token
        public static string GetDriveToken()
        {
            return null;
        }        

        // Method for downloading all documents
        public static DocumentManagerControllerModel.DocumentResult DownloadAllDocuments(string ObjectName, string ObjectId, string AdditionalWhere = null, string CategoryId = "")
        {

            // The configuration is fetched once, before the quote replacement, and its mode picks
            // the backend.
            ConfigResult config = GetConfigObj(ObjectName);

            if (!Util.IsBlank(AdditionalWhere) && AdditionalWhere.Contains("\""))
            {
                AdditionalWhere = AdditionalWhere.Replace("\"", "'");
            }

            if (config.mode == "obrivia")
            {
                return DocumentManager_ELVAVEL.DownloadAllDocuments(ObjectName, ObjectId, AdditionalWhere, CategoryId);
            }
            else
            {
                return DocumentManager_ERP.DownloadAllDocuments(ObjectName, ObjectId, AdditionalWhere, CategoryId);
            }
        }

        // Method for sending selected documents
        public static DocumentManagerControllerModel.DocumentResult SendSelectedDocuments(string ObjectName, string ObjectId, string Attachments, string mailTo, string mailSubject, string mailBody, object CC = null)
        {
            // Attachments and CC are forwarded unchanged; how they are parsed is left to the
            // chosen backend.
            if (GetConfigObj(ObjectName).mode == "obrivia")
            {
                return DocumentManager_ELVAVEL.SendSelectedDocuments(ObjectName, ObjectId, Attachments, mailTo, mailSubject, mailBody, CC);
            }
            else
            {
                return DocumentManager_ERP.SendSelectedDocuments(ObjectName, ObjectId, Attachments, mailTo, mailSubject, mailBody, CC);
            }
        }

        /// <summary>
        /// Carries one configuration row in lowercased form; the Serializable attribute allows the
        /// runtime serializers to persist it.
        /// </summary>
        [Serializable]
        public class ConfigResult
        {
            /// <summary>
            /// Holds the lowercased TypeId. It is internal, so only code in this assembly can read
            /// it, and the value "obrivia" selects the ELVAVEL backend.
            /// </summary>
            internal string mode;
            /// <summary>
            /// The lowercased object name that the ERP branches of SetDocument and LinkDocument
            /// send in place of the caller's name.
            /// </summary>
            public string ERPObjectName;
            public string DefaultCategoryId;
            public string CategoryFilter;
            /// <summary>
            /// The twelve flags copy the Create and Link columns for Dropbox, Drive and disk from
            /// the configuration row.
            /// </summary>
            public bool dropboxFolderCreate;
            public bool dropboxFolderLink;
            public bool dropboxFileCreate;
            public bool dropboxFileLink;
            public bool driveFolderCreate;
            public bool driveFolderLink;
            public bool driveFileCreate;
            public bool driveFileLink;
            public bool diskFolderCreate;
            public bool diskFolderLink;
            public bool diskFileCreate;
            public bool diskFileLink;
            public string ExtensionId;
            /// <summary>
            /// The lowercased Extensions column from the joined Extensions table, matched by
            /// ExtensionId.
            /// </summary>
            public string Extensions;
        }

        #endregion
    }

}
