using System;

namespace BrisaVio.Features
{
    /// <summary>
    /// Provides vector math operations.
    /// </summary>
    public static class VectorMath
    {
        private const int VectorSize = 1536;

        /// <summary>
        /// Calculates the length of a vector.
        /// </summary>
        public static float Length(float[] vector)
        {
            float sum = 0;
              // Loops over a fixed 1536 entries, not vector.Length, so shorter arrays throw
              // IndexOutOfRangeException and extra entries are ignored.
              for (int i = 0; i < VectorSize; i++)
              {
                  sum += vector[i] * vector[i];
              }
            return (float)Math.Sqrt(sum);
        }

        /// <summary>
        /// Calculates the dot product of two vectors.
        /// </summary>
        public static float DotProduct(float[] a, float[] b)
        {
            float dot = 0;
               for (int i = 0; i < VectorSize; i++)
               {
                   dot += a[i] * b[i];
               }
            return dot;
        }

        /// <summary>
        /// Calculates the cosine similarity between two vectors.
        /// </summary>
        public static float CosineSimilarity(float[] a, float[] b)
        {
            // Divides by the product of the two lengths, so the
            // result is the cosine of the angle between them.
            return DotProduct(a, b) / (Length(a) * Length(b));
        }

        /// <summary>
        /// Calculates the Euclidean distance between two vectors.
        /// </summary>
        public static float EuclideanDistance(float[] a, float[] b)
        {
            float sum = 0;
              for (int i = 0; i < VectorSize; i++)
              {
                  float diff = a[i] - b[i];
                  sum += diff * diff;
              }
            return (float)Math.Sqrt(sum);
        }
    }
}
