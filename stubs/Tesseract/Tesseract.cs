// Stand-in for the Tesseract OCR wrapper (namespace Tesseract), which no registry serves here.
// There is no OCR engine behind it: an engine opens without reading any trained data, and every
// page it "processes" gives back empty text with a mean confidence of 0.
namespace Tesseract
{
    public class TesseractEngine : IDisposable
    {
        public TesseractEngine(string datapath, string language)
        {
        }

        public OcrPage Process(Pix image)
        {
            return new OcrPage();
        }

        public void Dispose()
        {
        }
    }

    public class Pix : IDisposable
    {
        private Pix()
        {
        }

        public static Pix LoadFromMemory(byte[] bytes)
        {
            return new Pix();
        }

        public void Dispose()
        {
        }
    }

    public class OcrPage : IDisposable
    {
        internal OcrPage()
        {
        }

        public string GetText()
        {
            return string.Empty;
        }

        public float GetMeanConfidence()
        {
            return 0f;
        }

        public void Dispose()
        {
        }
    }
}
