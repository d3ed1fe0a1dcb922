using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrisaVio.Assistant;

namespace BrisaVio.Features
{
    /// <summary>
    /// Represents a processor for RAG search.
    /// </summary>
    public class RAGProcessor
    {
        /// <summary>
        /// The dataset list is held by reference, so items added to it after construction skip the
        /// dimension check.
        /// </summary>
        private readonly List<RAGVector> _dataset;
        private const int _vectorSize = 1536;
        private readonly float _similarityThreshold = 0.34f;

        /// <summary>
        /// Initializes a new instance of the <see cref="RAGProcessor"/> class.
        /// </summary>
        /// <param name="dataset">The dataset to be processed.</param>
        public RAGProcessor(List<RAGVector> dataset)
        {
            _dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));
            foreach (var item in _dataset)
            {
                // A null item or one whose embedding is not exactly 1536 long fails the whole
                // constructor; a null Embedding array throws NullReferenceException here instead.
                if (item == null || item.Embedding.Length != _vectorSize)
                {
                    throw new ArgumentException($"Todos los vectores en el conjunto de datos deben tener exactamente {_vectorSize} dimensiones.");
                }
            }
        }

        /// <summary>
        /// Searches the dataset for vectors that match the query vector using parallel processing.
        /// </summary>
        /// <param name="query">The query vector.</param>
        /// <param name="chunkSize">The size of each data chunk for parallel processing.</param>
        /// <param name="limit">The maximum number of results to return.</param>
        /// <returns>A list of the most similar vectors, ordered by similarity score.</returns>
        public List<RAGVector> ParallelSearchByDotProductThreshold(RAGVector query, int chunkSize = 0, int limit = 5)
        {
            var queryVector = query.Embedding;
            ValidateVector(queryVector); // Validar que queryVector tenga 1536 dimensiones

            // The default of 0 splits the dataset evenly across the available processors; 1000
            // vectors with chunkSize 300 give four tasks of 300, 300, 300 and 100.
            if (chunkSize == 0)
            {
                chunkSize = Math.Max(1, (int)Math.Ceiling(_dataset.Count / (double)Environment.ProcessorCount));
            }

            if (chunkSize < 0)
            {
                throw new ArgumentException("El tamaño del chunk debe ser mayor que 0.", nameof(chunkSize));
            }

            var tasks = new List<Task<List<RAGVector>>>();

            for (int i = 0; i < _dataset.Count; i += chunkSize)
            {
                // Copies of i are taken so each task reads its own range rather than the loop
                // variable as it advances.
                int start = i;
                int end = Math.Min(i + chunkSize, _dataset.Count);

                var task = Task.Run(() =>
                {
                    var results = new List<RAGVector>();

                    for (int j = start; j < end; j++)
                    {
                        // The raw dot product is compared with the threshold, so scores are only
                        // comparable if the stored and query vectors are normalised.
                        float dotProduct = VectorMath.DotProduct(queryVector, _dataset[j].Embedding);
                        if (dotProduct >= _similarityThreshold)
                        {
                            results.Add(new RAGVector
                            {
                                DocumentId = _dataset[j].DocumentId,
                                Score = dotProduct,
                                Embedding = _dataset[j].Embedding
                            });
                        }
                    }

                    return results;
                });

                tasks.Add(task);
            }

            // Esperar a que todas las tareas terminen
            var allTasks = tasks.ToArray();
            // Blocks the calling thread until every chunk finishes; an exception inside any task
            // surfaces here as an AggregateException.
            Task.WaitAll(allTasks);

            // Combinar los resultados de todos los chunks
            var finalResults = new List<RAGVector>();

            foreach (var task in tasks)
            {
                // Each chunk already kept only scores at or above the threshold, so this filter
                // removes nothing.
                var chunkResults = task.Result.Where(r => r.Score >= _similarityThreshold);
                finalResults.AddRange(chunkResults);
            }

            // Ordenar los resultados finales por Score en orden descendente y retornar el top N
            return finalResults
                .OrderByDescending(r => r.Score)
                .Take(limit)
                .ToList();
        }

        // Validar que el query_vector tenga exactamente 1536 dimensiones
        private void ValidateVector(float[] vector)
        {
            if (vector == null || vector.Length != _vectorSize)
            {
                throw new ArgumentException($"Todos los vectores en el conjunto de datos deben tener exactamente {_vectorSize} dimensiones.");
            }
        }
    }
}
