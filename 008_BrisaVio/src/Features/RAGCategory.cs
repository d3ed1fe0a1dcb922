/*
 * Plain data holder with three settable properties: RagId, Descrip and NDocuments.
 */
namespace BrisaVio.Features
{
    public class RAGCategory  {
        public string RagId { get; set; }
        public string Descrip { get; set; }
        public int NDocuments { get; set; } 
    }
}
