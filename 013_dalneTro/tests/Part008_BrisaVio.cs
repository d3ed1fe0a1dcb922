using BrisaVio.Assistant;
using BrisaVio.Features;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using PageSize = UglyToad.PdfPig.Content.PageSize;

namespace dalneTro.Tests
{
    /// <summary>
    /// The knowledge base: files read by their providers, cut into RAG documents, embedded by the
    /// engine's embedding handler and matched by dot product. The handler here gives each
    /// document a unit vector over the keywords it holds, in place of the model service.
    /// </summary>
    public class Part008_BrisaVio : IDisposable
    {
        static readonly string[] Keywords = { "alpha", "beta", "gamma" };

        readonly string folder = Directory.CreateTempSubdirectory("Part008_").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        static float[] Embed(string text)
        {
            var vector = new float[1536];
            for (int i = 0; i < Keywords.Length; i++)
                vector[i] = text.Contains(Keywords[i]) ? 1 : 0;
            float length = (float)Math.Sqrt(vector.Sum(v => v * v));
            return length == 0 ? vector : vector.Select(v => v / length).ToArray();
        }

        static BrisaVio.BrisaVio Mind(int maxTokens, int minWords = 3)
        {
            return new BrisaVio.BrisaVio
            {
                Assistant = new ChatGPTAssistant { AssistantId = "Part008", RagIds = new List<RAGConfig> { new RAGConfig { EmbeddingContext = maxTokens, MinWordsPerSegment = minWords } } },
                FileEmbeddingHandler = (assistant, doc) => new RAGVector { RagId = doc.RagId, DocumentId = doc.DocumentId, Embedding = Embed(doc.TextContent) }
            };
        }

        void WriteWord(string file, params string[] paragraphs)
        {
            using var word = WordprocessingDocument.Create(Path.Combine(folder, file), WordprocessingDocumentType.Document);
            word.AddMainDocumentPart().Document = new Document(new Body(paragraphs.Select(p => new Paragraph(new Run(new Text(p))))));
        }

        List<RAGDocument> Process(BrisaVio.BrisaVio mind, string file)
        {
            Assert.True(mind.ProcessRAGDocument(new RAGDocument { DocumentId = "doc1", RagId = "rag1", Link = Path.Combine(folder, file) }, out var documents, out var error), error);
            Assert.All(documents, d => Assert.Equal(("doc1", "rag1"), (d.DocumentId, d.RagId)));
            Assert.All(documents, d => Assert.Equal(Embed(d.TextContent), d.VectorContent));
            return documents;
        }

        [Fact]
        public void TextFilesAreCutIntoOverlappingChunks()
        {
            // 239 characters: 10 tokens a chunk gives chunks of up to 30 characters, starting every
            // 10, that together hold the whole text.
            string text = string.Join(" ", Enumerable.Range(0, 40).Select(i => i < 20 ? "alpha" : "gamma"));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), text);

            var chunks = Process(Mind(10), "notes.txt");

            Assert.Equal(24, chunks.Count);
            Assert.Equal(text.Substring(10, 30), chunks[1].TextContent);
            Assert.Equal(text.Substring(230), chunks[23].TextContent);
            Assert.Equal(text, string.Concat(chunks.Select(c => c.TextContent.Substring(0, Math.Min(10, c.TextContent.Length)))));

            // A text shorter than three characters a token is one document.
            File.WriteAllText(Path.Combine(folder, "short.md"), "beta gamma");
            Assert.Equal("beta gamma", Assert.Single(Process(Mind(10), "short.md")).TextContent);
        }

        [Fact]
        public void WordParagraphsBecomeChunks()
        {
            string[] paragraphs = { "alpha one two three", "beta four five six", "gamma seven eight nine" };
            WriteWord("report.docx", paragraphs);

            Assert.Equal(paragraphs, Process(Mind(100), "report.docx").Select(c => c.TextContent));

            // With full-document embedding a document that fits is one chunk.
            var mind = Mind(100);
            mind.FullDocumentEmbeddingEnabled = true;
            Assert.Equal(string.Join(" ", paragraphs), Assert.Single(Process(mind, "report.docx")).TextContent);
        }

        [Fact]
        public void PdfTextIsReadPageByPage()
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(PageSize.A4).AddText("alpha on the first page", 12, new PdfPoint(50, 700), font);
            builder.AddPage(PageSize.A4).AddText("gamma on the second page", 12, new PdfPoint(50, 700), font);
            File.WriteAllBytes(Path.Combine(folder, "scan.pdf"), builder.Build());

            var chunks = Process(Mind(100), "scan.pdf");

            string all = string.Concat(chunks.Select(c => c.TextContent));
            Assert.Contains("alpha on the first page", all);
            Assert.True(all.IndexOf("alpha") < all.IndexOf("gamma"));

            // Chunks hold at most MaxTokens * 3 characters: here one line each.
            Assert.Equal(2, Process(Mind(8), "scan.pdf").Count(c => c.TextContent.Trim().Length > 0));
        }

        [Fact]
        public void UnsupportedFilesAreRefused()
        {
            File.WriteAllText(Path.Combine(folder, "table.xlsx"), "alpha");
            Assert.False(Mind(10).ProcessRAGDocument(new RAGDocument { Link = Path.Combine(folder, "table.xlsx") }, out var documents, out var error));
            Assert.Empty(documents);
            Assert.Contains("'xlsx'", error);

            // An analysis that fails, here of an image without its data prefix, gives no result
            // and reports its error.
            var mind = Mind(10);
            var reported = new List<string>();
            mind.ErrorMessageProvider = (kind, text) => { reported.Add(text); return text; };
            Assert.Null(mind.AnalyzeDocument(mind, "alpha", "{}").Result);
            Assert.Single(reported);
        }

        [Fact]
        public void ChunksAreMatchedByDotProduct()
        {
            WriteWord("faq.docx", "gamma one two three", "alpha beta four five", "alpha six seven", "beta eight nine ten");
            var vectors = Process(Mind(100), "faq.docx").Select((c, i) => new RAGVector { DocumentId = i.ToString(), Embedding = c.VectorContent }).ToList();

            var best = new RAGProcessor(vectors).ParallelSearchByDotProductThreshold(new RAGVector { Embedding = Embed("alpha") }, 1, 5);

            // Ranked by score; the "gamma" and "beta" chunks are under the 0.34 threshold.
            Assert.Equal(new[] { "2", "1" }, best.Select(v => v.DocumentId));
            Assert.Equal(1f, best[0].Score, 5);
            Assert.Equal((float)Math.Sqrt(0.5), best[1].Score, 5);

            Assert.Single(new RAGProcessor(vectors).ParallelSearchByDotProductThreshold(new RAGVector { Embedding = Embed("alpha") }, 3, 1));
            Assert.Throws<ArgumentException>(() => new RAGProcessor(new List<RAGVector> { new RAGVector { Embedding = new float[3] } }));
            // The default chunk size splits the vectors across the processors.
            Assert.Equal(new[] { "2", "1" }, new RAGProcessor(vectors).ParallelSearchByDotProductThreshold(new RAGVector { Embedding = Embed("alpha") }).Select(v => v.DocumentId));
        }
    }
}
