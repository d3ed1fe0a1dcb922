// Stands in for Limilabs Mail.dll's MIME part (namespace Limilabs.Mail.MIME), which no registry
// serves here; only what 018_OBRIVIAMails (Reception.cs, Sending.cs) calls. It wraps a MimeKit
// MimePart: a parsed attachment or inline image, or an attachment added to a MailBuilder.
using MimeKit;

namespace Limilabs.Mail.MIME
{
    public class MimeData
    {
        internal MimePart Part { get; }

        internal MimeData(MimePart part)
        {
            Part = part;
        }

        /// <summary>The media type, e.g. "image/png".</summary>
        public string ContentType
        {
            get { return Part.ContentType.MimeType; }
        }

        /// <summary>The Content-ID without angle brackets, or null.</summary>
        public string ContentId
        {
            get { return Part.ContentId; }
        }

        /// <summary>
        /// The file name; setting it also sets the media type from the extension, so an
        /// attachment added from bytes alone gets its type once it is named.
        /// </summary>
        public string FileName
        {
            get { return Part.FileName; }
            set
            {
                Part.FileName = value;
                string[] type = MimeTypes.GetMimeType(value ?? "").Split('/');
                Part.ContentType.MediaType = type[0];
                Part.ContentType.MediaSubtype = type[1];
            }
        }

        /// <summary>
        /// The file name with the characters a path cannot hold removed; a part without a name
        /// is called "attachment" with the extension of its media type.
        /// </summary>
        public string SafeFileName
        {
            get
            {
                string name = Part.FileName;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }))
                        name = name.Replace(c.ToString(), "");
                    name = name.Trim();
                }
                if (string.IsNullOrEmpty(name))
                {
                    string extension;
                    name = "attachment" + (MimeTypes.TryGetExtension(ContentType, out extension) ? extension : "");
                }
                return name;
            }
        }

        /// <summary>The decoded content.</summary>
        public byte[] Data
        {
            get
            {
                if (Part.Content == null)
                    return new byte[0];
                using (MemoryStream stream = new MemoryStream())
                {
                    Part.Content.DecodeTo(stream);
                    return stream.ToArray();
                }
            }
        }

        public long Size
        {
            get { return Data.LongLength; }
        }

        /// <summary>Writes the decoded content to a file.</summary>
        public void Save(string path)
        {
            File.WriteAllBytes(path, Data);
        }
    }
}
