using System;
using System.Collections.Generic;
using BrisaVio.Assistant;

namespace BrisaVio.Features.FileProviders
{
    /// <summary>
    /// Represents a provider for text files.
    /// </summary>
    public class TextProvider
    {
        /// <summary>
        /// Gets the content of a text file based on the specified parameters.
        /// </summary>
        public static List<RAGDocument> GetContent(BrisaVio mind, ChatGPTAssistant asst, RAGDocument doc)
        {
            try
            {
                using var readObj = System.IO.File.OpenText(doc.Link);
                                
                string content = readObj.ReadToEnd();
                // One chunk starts every MaxTokens characters; MaxTokens of zero throws
                // DivideByZeroException here.
                int numDocs = content.Length / mind.MaxTokens;


                // Short files, under three characters per token, are returned as the single input
                // document with its text filled in.
                if (content.Length < (mind.MaxTokens * 3))
                {
                    doc.TextContent = content;
                    return new List<RAGDocument> { doc };
                }


                var docs = new List<RAGDocument>();
                

                if ((content.Length % mind.MaxTokens) != 0)
                {
                    numDocs++;
                }

                // Chunks start every MaxTokens characters but span three times that, so neighbours
                // overlap; the last ones end with the text.
                for (int i = 0; i < numDocs; i++)
                {
                    // Los documnetos se generan en dos porciones para evitar perder informacion en el limite de tokens
                    RAGDocument ragDocument = new RAGDocument
                    {
                        DocumentId = doc.DocumentId,
                        TextContent = content.Substring(i * mind.MaxTokens, Math.Min(mind.MaxTokens * 3, content.Length - i * mind.MaxTokens)),
                        Link = doc.Link,
                        RagId = doc.RagId,
                        Reference = doc.Reference,
                        Type = doc.Type
                    };
                    docs.Add(ragDocument);
                }
                
                return docs;
            }
            catch (Exception)
            {
                throw;
            }
            
        }
    }
}
