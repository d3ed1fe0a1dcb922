/*
 * Contract for storing documents linked to an object, identified by object name and id, with
 * operations to list categories, fetch, download, update, link, remove, send by mail and upload
 * documents and resolve a document's path. All members are static abstract, so an implementing
 * type supplies static methods and callers reach them through a generic parameter constrained to
 * this interface, as T.GetCategories(filter), not through an instance.
 */
using System;
using OBRIVIA.Models.ui;
using static OBRIVIA.Models.ui.DocumentManagerControllerModel;

namespace OBRIVIA.pelleNo
{
    /// <summary>
    /// Represents a document Manager that saves documents between the application and the file system
    /// </summary>

    public interface IDocumentManager
    {
        static abstract CategoryResult[] GetCategories(string filter);
        /// <summary>
        /// Takes objectId before objectName, while most members here take objectName first; both
        /// are strings, so swapping them still compiles.
        /// </summary>
        static abstract DocumentResult[] GetDocument(string objectId, string objectName, string docGuid = null, string additionalWhere = null, string categoryId = "");
        static abstract DocumentResult DownloadAllDocuments(string objectName, string objectId, string additionalWhere = null, string categoryId = "");
        static abstract DocumentResult UpdateDocument(string docGuid, string objectName, string objectId, string name, string description, string categoryId, string lastProcessName = null, string LastAfterProcessName = null);
        static abstract void LinkDocument(string docGuid, string objectName, string objectId);
        static abstract RemoveDocument RemoveDocument(string docGuid, string objectName, string objectId, string lastProcessName = null, string lastAfterProcessName = null);
        static abstract DocumentResult SendSelectedDocuments(string objectName, string objectId, string attachments, string mailTo, string mailSubject, string mailBody, Object CC = null);
        /// <summary>
        /// Uploads a document from base64 content or cloud links; optional arguments cover
        /// category, process names and file size, which may stay null.
        /// </summary>
        static abstract DocumentResult SetDocument(string objectName, string objectNameERP, string objectId, string documentName, string documentType, string base64, string cloudId, string cloudLink, string downloadLink, string docAction, string defaultCategory, bool partialUpload, bool ignoreIfExists = false, Object confToken = null, string categoryId = "", string lastProcessName = null, string lastAfterProcessName = null, double? FileSizeBytes = null);
        static abstract string GetDocumentPath(string objectName, string objectId, string docGuid);
    }
}
