using BrisaVio.Assistant;

namespace BrisaVio.Features
{
    /// <summary>
    /// Represents the configuration settings for the RAG model.
    /// </summary>
    public class RAGConfig
    {
        /// <summary>
        /// Gets or sets the RAG ID.
        /// </summary>
        public string RagId { get; set; }

        /// <summary>
        /// Gets or sets the configuration ID.
        /// </summary>
        public string ConfigId { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Descrip { get; set; }

        /// <summary>
        /// Gets or sets the embedding model.
        /// </summary>
        public string EmbeddingModel { get; set; }

        /// <summary>
        /// Gets or sets the embedding dimensions.
        /// </summary>
        public int EmbeddingDimensions { get; set; }

        /// <summary>
        /// Gets or sets the embedding context.
        /// </summary>
        public int EmbeddingContext { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use full document embedding.
        /// </summary>
        public bool FullDocumentEmbedding { get; set; }

        /// <summary>
        /// Gets or sets the minimum words per segment.
        /// </summary>
        public int MinWordsPerSegment { get; set; }

        /// <summary>
        /// Gets or sets the vector threshold.
        /// </summary>
        public float VectorThreshold { get; set; }

        /// <summary>
        /// Gets or sets the object name.
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Gets or sets the search properties.
        /// </summary>
        public string SearchProperties { get; set; }
    }
}
