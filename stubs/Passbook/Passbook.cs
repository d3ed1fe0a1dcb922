// Stand-in for dotnet-passbook (namespaces Passbook.Generator and Passbook.Generator.Fields),
// which no registry serves here. The request takes the values, fields and images set on it; no pass
// is built or signed from them: PassGenerator.Generate throws NotSupportedException.
using System.Security.Cryptography.X509Certificates;
using Passbook.Generator.Fields;

namespace Passbook.Generator
{
    public enum PassbookImage
    {
        Icon,
        Icon2X,
        Icon3X,
        Logo,
        Logo2X,
        Logo3X,
        Thumbnail,
        Thumbnail2X,
        Thumbnail3X
    }

    public enum BarcodeType
    {
        PKBarcodeFormatQR
    }

    public class PassGeneratorRequest
    {
        public string PassTypeIdentifier { get; set; }
        public string TeamIdentifier { get; set; }
        public X509Certificate2 PassbookCertificate { get; set; }
        public X509Certificate2 AppleWWDRCACertificate { get; set; }
        public string SerialNumber { get; set; }
        public string Description { get; set; }
        public string OrganizationName { get; set; }
        public string LogoText { get; set; }
        public string BackgroundColor { get; set; }
        public string LabelColor { get; set; }
        public string ForegroundColor { get; set; }
        public Dictionary<PassbookImage, byte[]> Images { get; } = new Dictionary<PassbookImage, byte[]>();

        /// <summary>
        /// This stub keeps no field or barcode, unlike dotnet-passbook, which adds each one to the
        /// pass it generates.
        /// </summary>
        public void AddPrimaryField(StandardField field)
        {
        }

        public void AddSecondaryField(StandardField field)
        {
        }

        public void AddAuxiliaryField(StandardField field)
        {
        }

        public void AddBackField(StandardField field)
        {
        }

        public void AddHeaderField(StandardField field)
        {
        }

        public void AddBarcode(BarcodeType type, string message, string encoding)
        {
        }
    }

    public class PassGenerator
    {
        public byte[] Generate(PassGeneratorRequest request)
        {
            throw new NotSupportedException("No pass generator is available in this build.");
        }
    }
}

namespace Passbook.Generator.Fields
{
    public class StandardField
    {
        public StandardField(string key, string label, string value)
        {
        }
    }
}
