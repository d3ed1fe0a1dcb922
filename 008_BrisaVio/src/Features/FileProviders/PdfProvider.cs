/*
 * Extracts text from a PDF with PdfPig and splits it into RAGDocument fragments that copy the
 * source document's metadata. GetContent walks the pages in order and builds one shared
 * StringBuilder. A page is added either as a single line of words or as Docstrum layout blocks,
 * followed by Tesseract OCR of its images when a tesseract path is given. The combined text then
 * goes to GenerateDocuments with a limit of three times MaxTokens characters. OCR failures are
 * written to doc.WarningMessage instead of being thrown, so the remaining pages are still
 * processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrisaVio.Assistant;
using Tesseract;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;

namespace BrisaVio.Features.FileProviders
{
    /// <summary>
    /// Provides methods for extracting content from PDF files.
    /// </summary>
    public static class PdfProvider
    {
        /// <summary>
        /// Gets the content of a PDF file and splits it into documents.
        /// </summary>
        public static List<RAGDocument> GetContent(BrisaVio mind, ChatGPTAssistant asst, RAGDocument doc, string tesseractPath = null)
        {
            var minWordsSegment = asst.RagIds?[0].MinWordsPerSegment;
            var content = new StringBuilder();
            // Link is passed to PdfDocument.Open as a string, which PdfPig treats as a file path.
            var pdfData = doc.Link;

            // SkipMissingFonts lets parsing continue when a page refers to fonts that are absent,
            // instead of failing the whole file.
            ParsingOptions parsingOptions = new()
            {
                SkipMissingFonts = true
            };

            using (PdfDocument pdfDocument = PdfDocument.Open(pdfData, parsingOptions))
            {
                for (int i = 0; i < pdfDocument.NumberOfPages; i++)
                {
                    // PdfPig page numbers are 1-based, so the zero-based loop index is shifted by
                    // one.
                    Page page = pdfDocument.GetPage(i + 1);
                    var words = page.GetWords();

                    // Pages with words whose count fits MaxTokens are kept as one flat line when
                    // full-document embedding is on; others go through layout block detection.
                    if (mind.FullDocumentEmbeddingEnabled && words.Any() && words.Count() <= mind.MaxTokens)
                    {
                        content.AppendLine(string.Join(" ", words.Select(w => w.Text)));
                    }
                    else
                    {
                        // Docstrum groups the page's words into blocks by spatial layout, so
                        // columns and paragraphs come out as separate runs of text.
                        var blocks = DocstrumBoundingBoxes.Instance.GetBlocks(words);
                        foreach (var block in blocks)
                        {
                            // Blank lines inside a block are dropped, and the remaining lines are
                            // joined with CRLF; each block then ends with its own line break.
                            var text = block.TextLines.Select(line => line.Text).Where(text => !string.IsNullOrWhiteSpace(text));
                            content.AppendLine(string.Join("\r\n", text));
                        }
                        // Only the OCR step is inside the try, so block text already appended for
                        // this page is kept if an image fails.
                        try
                        {
                            if (!string.IsNullOrEmpty(tesseractPath))
                            {
                                var images = page.GetImages();
                                foreach (var image in images)
                                {
                                    string text = GetTextFromImage(image, tesseractPath);

                                    content.AppendLine(text);
                                }
                            }
                        }catch(Exception exc)
                        {
                            // The inner exception's message is preferred when there is one, and a
                            // later failure on another page overwrites this warning.
                            doc.WarningMessage = "Tesseract or other OCR engine is not working correctly: "+(exc.InnerException?.Message ?? exc.Message);
                        }
                    }
                }

                // The size limit is in characters, not tokens: with MaxTokens 500 each fragment
                // stays under 1500 characters.
                return GenerateDocuments(content.ToString(), (mind.MaxTokens * 3), doc);
            }
        }

        private static List<RAGDocument> GenerateDocuments(string texto, int length, RAGDocument doc)
        {
            List<RAGDocument> fragmentos = new List<RAGDocument>();
            // Splitting on '\n' leaves any '\r' at the end of each line, and AppendLine below adds
            // a new line break after it.
            string[] lineas = texto.Split('\n');
            StringBuilder fragmento = new StringBuilder();

            foreach (string linea in lineas)
            {
                // The check is strictly less-than: with a limit of 1500, a fragment of 1400 plus a
                // 120-character line gives 1520, so the fragment is flushed and that line starts
                // the next one. A single line longer than the limit ends up as an oversized
                // fragment of its own.
                if ((fragmento.Length + linea.Length) < length)
                {
                    fragmento.AppendLine(linea);
                }
                else
                {
                    fragmentos.Add(new RAGDocument
                    {
                        DocumentId = doc.DocumentId,
                        TextContent = fragmento.ToString(),
                        Link = doc.Link,
                        RagId = doc.RagId,
                        Reference = doc.Reference,
                        Type = doc.Type
                    });
                    fragmento.Clear();
                    fragmento.AppendLine(linea);
                }
            }

            // Si hay que agregar el último fragmento
            if (fragmento.Length > 0)
            {
                // The text left after the loop becomes the final fragment.
                fragmentos.Add(new RAGDocument
                {
                    DocumentId = doc.DocumentId,
                    TextContent = fragmento.ToString(),
                    Link = doc.Link,
                    RagId = doc.RagId,
                    Reference = doc.Reference,
                    Type = doc.Type
                });
            }

            return fragmentos;
        }

        public static string GetTextFromImage(IPdfImage image, string tesseractPath)
        {
            byte[] pngBytes;

            // Bytes are taken in order of preference: a PNG conversion, then PdfPig's decoded
            // bytes, then the raw stream bytes.
            if (image.TryGetPng(out var correctPng))
            {
                pngBytes = correctPng;
            }
            else
            {
                if (image.TryGetBytesAsMemory(out var imageBytes))
                {
                    pngBytes = imageBytes.ToArray();
                }
                else
                {
                    pngBytes = image.RawBytes.ToArray();
                }
            }

            // A new engine is created for every image, using the "spa" language data found under
            // tesseractPath.
            using (TesseractEngine tesseractEngine = new TesseractEngine(tesseractPath, "spa"))
            {
                using (var memoryStream = new MemoryStream(pngBytes))
                {
                    // Leptonica loads the image from the byte array, and the format is detected
                    // from the bytes.
                    using (var tesseractImg = Pix.LoadFromMemory(memoryStream.ToArray()))
                    {
                        using (var page = tesseractEngine.Process(tesseractImg))
                        {
                            // Extraemos el texto
                            string text = page.GetText().Trim();

                            // Confianza media de la página OCR
                            float mediaConfidence = page.GetMeanConfidence();

                            // Line breaks are replaced by spaces, so words at line ends stay
                            // apart.
                            return text.Replace("\n"," ").Replace("\r", string.Empty);
                        }
                    }
                }
            }
        }
    }
}
