/*
 * Splits a Word file into RAGDocument chunks for retrieval. If whole-document embedding is on and
 * the text has no more words than MaxTokens, the whole text becomes one chunk. Otherwise the
 * top-level paragraphs are walked. Short paragraphs are pooled in remainder, and long ones are cut
 * by runs into buffer. A chunk is cut once it reaches MaxTokens * 3 characters or has at least the
 * minimum word count. Every chunk copies the source's id, link, RAG id, reference and type.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.Linq;
using BrisaVio.Assistant;

using Document = DocumentFormat.OpenXml.Wordprocessing.Document;
using Resources;

namespace BrisaVio.Features.FileProviders
{
	public class WordProvider
	{
		public static List<RAGDocument> GetContent(global::BrisaVio.BrisaVio mind, ChatGPTAssistant asst, RAGDocument doc)
		{
			List<RAGDocument> contents = new List<RAGDocument>();

			// Uses the first RAG config's minimum, or 40 when RagIds is null; an empty list
			// throws.
			int minWordsPerSegment = asst.RagIds?[0].MinWordsPerSegment ?? 40;
			string path = doc.Link;

			// Open a WordprocessingDocument based on a filepath.
			using (WordprocessingDocument ewdDoc = WordprocessingDocument.Open(path, false))
			{
				RAGDocument ragDoc = null;
				Body? body = null;

				DocumentFormat.OpenXml.Wordprocessing.Document? wordDocument = ewdDoc.MainDocumentPart.Document;
				string fullText = string.Join(" ", wordDocument.Descendants<Paragraph>().Select(p => p.InnerText).Where(t => t.Length > 0));
				// Words are counted by splitting on single spaces and compared to MaxTokens, while
				// the chunking below measures characters against MaxTokens * 3.
				if (fullText.Split(' ').Length <= mind.MaxTokens && mind.FullDocumentEmbeddingEnabled)
				{
					ragDoc = new RAGDocument
					{
						DocumentId = doc.DocumentId,
						TextContent = fullText,
						Link = doc.Link,
						RagId = doc.RagId,
						Reference = doc.Reference,
						Type = doc.Type,
					};
					contents.Add(ragDoc);
				}
				else
				{
					string remainder = string.Empty;
					string buffer = string.Empty;

					body = wordDocument.Body;

					// Only direct children of the body are visited, so paragraphs nested in tables
					// are skipped.
					foreach (OpenXmlElement item in body)
					{
						if (item.GetType() == typeof(Paragraph) && item.InnerText.Length > 0)
						{
							if (item.InnerText.Split(' ').Length < minWordsPerSegment)
							{
								remainder += string.Concat(item.InnerText, StringTable.GetString78());
								// With MaxTokens 500, short paragraphs pile up in remainder until
								// it holds 1500 characters, and are then emitted as one chunk.
								if (remainder.Length >= mind.MaxTokens * 3)
								{
									ragDoc = new RAGDocument
									{
										DocumentId = doc.DocumentId,
										TextContent = remainder,
										Link = doc.Link,
										RagId = doc.RagId,
										Reference = doc.Reference,
										Type = doc.Type,
									};
									remainder = string.Empty;

									contents.Add(ragDoc);
								}
							}
							else
							{
								if (item.InnerText.Length >= mind.MaxTokens * 3)
								{
									// Pending short text goes in front of the long paragraph,
									// which is then cut each time its accumulated run text reaches
									// the character limit.
									buffer += remainder;
									foreach (OpenXmlElement element in item.Descendants())
									{
										if (element is Run run)
										{
											buffer += run.InnerText;
										}
										if (buffer.Length >= mind.MaxTokens * 3)
										{
											ragDoc = new RAGDocument
											{
												DocumentId = doc.DocumentId,
												TextContent = buffer,
												Link = doc.Link,
												RagId = doc.RagId,
												Reference = doc.Reference,
												Type = doc.Type,
											};
											buffer = string.Empty;

											contents.Add(ragDoc);
										}
									}
								}
								else
								{
									// Appends the paragraph to remainder first and then appends
									// that combined text to buffer, which is empty here, so buffer
									// ends up as remainder plus the paragraph.
									buffer += remainder += item.InnerText;
								}

								// A piece still under the minimum word count is not emitted alone;
								// it is carried into remainder so that it joins the next text.
								// Otherwise it is emitted and both pools are reset.
								if (buffer.Split(' ').Length < minWordsPerSegment)
								{
									remainder = string.Concat(buffer, StringTable.GetString78());
									buffer = string.Empty;
								}
								else
								{
									ragDoc = new RAGDocument
									{
										DocumentId = doc.DocumentId,
										TextContent = buffer,
										Link = doc.Link,
										RagId = doc.RagId,
										Reference = doc.Reference,
										Type = doc.Type,
									};
									buffer = string.Empty;
									remainder = string.Empty;

									contents.Add(ragDoc);
								}

							}
						}
					}

					// Emits any text that never reached a cut point, so the tail of the document
					// is not lost.
					if (buffer.Length > 0 || remainder.Length > 0)
					{
						string finalChunk = remainder + buffer;
						ragDoc = new RAGDocument
						{
							DocumentId = doc.DocumentId,
							TextContent = finalChunk,
							Link = doc.Link,
							RagId = doc.RagId,
							Reference = doc.Reference,
							Type = doc.Type,
						};

						contents.Add(ragDoc);
					}
				}
			}
			return contents;
		}
	}
}
