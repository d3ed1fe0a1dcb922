using System;
using BrisaVio.Assistant;

namespace BrisaVio.Features
{
    /// <summary>
    /// Represents a document in the RAG (Retrieval-Augmented Generation) database.
    /// </summary>
    public class RAGDocument
    {
        /// <summary>
        /// Gets or sets the ID of the RAG (Retrieval-Augmented Generation) document.
        /// </summary>
        /// <value>
        /// The RAG ID.
        /// </value>
        public string RagId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the document.
        /// </summary>
        /// <value>
        /// The document ID.
        /// </value>
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the reference of the document.
        /// </summary>
        /// <value>
        /// The reference.
        /// </value>
        public string Reference { get; set; }

        /// <summary>
        /// Gets or sets the type of the document.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the text content of the document.
        /// </summary>
        /// <value>
        /// The text content.
        /// </value>
        public string TextContent { get; set; }

        /// <summary>
        /// Gets or sets the link to the document.
        /// </summary>
        /// <value>
        /// The link.
        /// </value>
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the warning message.
        /// </summary>
        /// <value>
        /// The warning message.
        /// </value>
        public string WarningMessage { get; set; }

        /// <summary>
        /// Gets or sets the vector content.
        /// </summary>
        /// <value>
        /// The vector content.
        /// </value>
        public float[] VectorContent { get; set; }
    }
}
