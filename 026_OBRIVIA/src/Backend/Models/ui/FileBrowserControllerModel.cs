/*
 * Four nested holders for folder listing, document upload, appending to a document and removal;
 * each carries the object, where and module strings, and three add members for paths, names or
 * Base64 content.
 */
using OBRIVIA.Utilities.General;
using System.Collections.Generic;

namespace OBRIVIA.Backend.Models.ui
{
    public class FileBrowserControllerModel
    {
        public FileBrowserControllerModel() { }

        /// <summary>
        /// ActionType is a free string; SelectedEntries is a list that stays null unless assigned,
        /// and NewFolderName and Path are null when not sent.
        /// </summary>
        public class GetData
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string ActionType { get; set; }
            public List<string> SelectedEntries { get; set; }
            public string NewFolderName { get; set; }
            public string Path { get; set; }
        }

        public class SetDocument
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string DocumentName { get; set; }
            public string DocumentType { get; set; }
            public string Base64 { get; set; }
            public string DocAction { get; set; }
            /// <summary>
            /// PartialUpload defaults to false; CurrentPath carries the folder string as given.
            /// </summary>
            public bool PartialUpload { get; set; }
            public string CurrentPath { get; set;}
        }

        public class AppendToDocument
        {
            public string ObjectName { get; set; }
            public string ObjectWhere{ get; set; }
            public string ModuleName { get; set; }
            public string DocumentName { get; set; }
            public string CurrentPath { get; set; }
            public string Base64 { get; set; }
            /// <summary>
            /// LastAppend defaults to false, so only a sender that sets it marks the final piece.
            /// </summary>
            public bool LastAppend { get; set; }
        }

        public class RemoveDocument
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
        }
    }
}
