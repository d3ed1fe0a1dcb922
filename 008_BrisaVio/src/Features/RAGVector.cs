using BrisaVio.Assistant;

namespace BrisaVio.Features
{
    /// <summary>
    /// Represents a RAG vector.
    /// </summary>
    public class RAGVector
    {
        /// <summary>
        /// Gets or sets the RagId.
        /// </summary>
        public string RagId { get; set; }

        /// <summary>
        /// Gets or sets the DocumentId.
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the Embedding vector.
        /// </summary>
        public float[] Embedding { get; set; }

        /// <summary>
        /// Gets or sets the Score.
        /// </summary>
        public float Score { get; set; }
    }
}
