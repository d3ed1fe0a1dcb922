/*
 * Holds one part of a chat message, either inline text, image or audio content checked when it is
 * built, or a reference by id, and turns inline parts into a JSON object for a request.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

namespace BrisaVio.Assistant
{
    public class ChatMessageContent
    {
        public string Type { get; set; }
        public string Content { get; set; }
        public string Id { get; set; }
        public string FileName { get; set; }

        public string FileType { get; set; }

        /// <summary>
        /// The type must be the text, image or audio value, and image or audio content must match
        /// the base64 pattern unless it is empty.
        /// </summary>
        public ChatMessageContent(string type, string content, string filename = null, string filetype = null)
        {
            if (type != Strings.Text() && type != Strings.Image() && type != Strings.Audio())
            {
                throw new ArgumentException(Strings.InvalidMessageType());
            }

            Regex base64Regex = new Regex(Strings.Base64Pattern());
            // A null content makes the Match call throw before the length check runs.
            if (!base64Regex.Match(content).Success && content.Length > 0 && (type == Strings.Image() || type == Strings.Audio()))
            {
                throw new ArgumentException(Strings.InvalidMessageContent());
            }
            Content = content;
            Type = type;
            FileName = filename; 
            FileType = filetype;   
        }
        /// <summary>
        /// This constructor checks the type against the file key pattern rather than the three
        /// content types, and leaves Content null.
        /// </summary>
        public ChatMessageContent(string type, string id)
        {
            if (!Regex.Match(type, Strings.FileKeyPattern()).Success)
            {
                throw new ArgumentException(Strings.InvalidFileKey());
            }
            Type = type;
            Id = id;
        }
        public JObject ToJson()
        {
            if (Content != null)
            {
                var jsonContent = new JObject
                {
                    { Strings.RequestConstantsMessagesRole(), Type }
                };

                if (Type == Strings.Text())
                {
                    // Text content goes directly under the type key, while image and audio content
                    // is nested inside an object.
                    jsonContent.Add(Type, Content);
                }
                else if (Type == Strings.Image())
                {
                    jsonContent.Add(Type, new JObject
                    {
                        { Strings.Data(), Content}
                    });
                }
                else if (Type == Strings.Audio())
                {
                    // The format field is filled from FileName, not FileType.
                    jsonContent.Add(Type, new JObject
                    {
                        { Strings.Format(), FileName},
                        { Strings.AudioData(), Content }
                    });
                }
                return jsonContent;
            }
            // Id-based parts have no Content, so they reach this line and produce no JSON.
            return null;

        }
    }
}
