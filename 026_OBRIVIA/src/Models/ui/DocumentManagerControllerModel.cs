/*
 * Nested request and result shapes for document operations: get, append, set, link, remove,
 * update, categories, config, drive account and download-all. Each is a flat property bag, most of
 * them identifying the target by object name and id. DocumentResult describes one stored document
 * as returned to the caller, and CategoryResult pairs a category id with its name.
 */
using System;

namespace OBRIVIA.Models.ui
{
    /// <summary>
    /// Serves only as a container; it has no members of its own besides the nested classes.
    /// </summary>
    public class DocumentManagerControllerModel
    {
        public class GetDocument
        {
            /// <summary>
            /// Typed object so either a number or a string id fits; with System.Text.Json an object
            /// property receives a JsonElement, so code reading it must convert it.
            /// </summary>
            public object? ObjectId { get; set; }
            public string? ObjectName { get; set; }
            public string? DocGuid { get; set; }
            public string? AdditionalWhere { get; set; }
            public string? CategoryId { get; set; }
        }

        /// <summary>
        /// Carries one Base64 segment for an existing document id, with LastAppend set on the final
        /// segment.
        /// </summary>
        public class AppendToDocument
        {
            public string? ObjectName { get; set; }
            public object? ObjectId { get; set; }
            public string? DocumentId { get; set; }
            public string? Base64 { get; set; }
            public bool LastAppend { get; set; }
        }

        /// <summary>
        /// Content can arrive as Base64 or as cloud id and link fields. PartialUpload and
        /// IgnoreIfExists are plain flags that default to false.
        /// </summary>
        public class SetDocument
        {
            public string? ObjectName { get; set; }
            public object? ObjectId { get; set; }
            public string? DocumentName { get; set; }
            public string? DocumentType { get; set; }
            public string? Base64 { get; set; }
            public string? CloudId { get; set; }
            public string? CloudLink { get; set; }
            public string? DownloadLink { get; set; }
            public string? DocAction { get; set; }
            public bool PartialUpload { get; set; }
            public bool IgnoreIfExists { get; set; }
            public string? CategoryId { get; set; }
            public string? LastProcessName { get; set; }
            public string? LastAfterProcessName { get; set; }
        }

        public class LinkDocument
        {
            public string? ObjectName { get; set; }
            public object? ObjectId { get; set; }
            public string? DocGuid { get; set; }
        }

        /// <summary>
        /// Mixes request fields with result-style fields, such as the lowercase documentError,
        /// permissionError and mode, which share names with DocumentResult.
        /// </summary>
        public class RemoveDocument
        {
            public string? DocGuid { get; set; }
            public string? ObjectName { get; set; }
            public object? ObjectId { get; set; }
            public string? LastProcessName { get; set; }
            public string? LastAfterProcessName { get; set; }
            public string? Path { get; set; }
            public string? JsCode { get; set; }
            public bool documentError { get; set; }
            public bool permissionError { get; set; }
            public string? mode { get; set; }
        }

        public class UpdateDocument
        {
            public string? DocGuid { get; set; }
            public string? ObjectName { get; set; }
            public object? ObjectId { get; set; }
            public string? Name { get; set; }
            public string? Description { get; set; }
            public string? CategoryId { get; set; }
            public string? LastProcessName { get; set; }
            public string? LastAfterProcessName { get; set; }
        }

        public class GetCategories
        {
            public string? Mode { get; set; }
            public string? ObjectName { get; set; }
        }

        public class GetConfig
        {
            public string? ObjectName { get; set; }
        }

        public class GetDriveAccount
        {
            public string? Code { get; set; }
        }

        /// <summary>
        /// Uses the same object, filter and category fields as GetDocument, without a document
        /// guid.
        /// </summary>
        public class DownloadAllDocuments
        {
            public string? ObjectName { get; set; }
            public object? ObjectId { get; set; }
            public string? AdditionalWhere { get; set; }
            public string? CategoryId { get; set; }
        }

        /// <summary>
        /// Property names are mostly camelCase, but DownloadDbName and DbName are PascalCase.
        /// Without a naming policy each serializes under its own spelling.
        /// </summary>
        public class DocumentResult
        {
            public string? objectName { get; set; }
            public object? objectId { get; set; }
            public string? cloudid { get; set; }
            public string? docGuid { get; set; }
            public DateTime creationDate { get; set; }
            public string? category { get; set; }
            public string? categoryId { get; set; }
            public string? description { get; set; }
            public string? downloadLink { get; set; }
            public string? name { get; set; }
            public string? path { get; set; }
            public string? origin { get; set; }
            public string? iconClass { get; set; }
            public string? documentType { get; set; }
            public bool documentError { get; set; }
            public bool permissionError { get; set; }
            public bool inProgress { get; set; }
            public string? javacode { get; set; }
            public string? jsCode { get; set; }
            public string? lastProcessName { get; set; }
            public string? lastAfterProcessName { get; set; }
            public string? mode { get; set; }
            public bool DownloadDbName { get; set; }
            public string? DbName { get; set; }
            /// <summary>
            /// The @ only escapes the identifier; the property is named extension and starts as an
            /// empty string rather than null.
            /// </summary>
            public string @extension { get; set; } = "";
        }

        /// <summary>
        /// Uses public fields rather than properties, which System.Text.Json skips unless field
        /// serialization is enabled in its options.
        /// </summary>
        public class CategoryResult
        {
            public string? categoryId;
            public string? category;
        }
    }
}
