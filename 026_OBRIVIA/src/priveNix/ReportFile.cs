/*
 * Generated report output: raw bytes, name, output mode and inline flag; Name starts as "Test".
 */
namespace OBRIVIA.priveNix
{
    public class ReportFile
    {
        #region Properties

        public string Name { get; set; } = "Test";
        public byte[] Data { get; set; }
        public ReportMode.eReportModes ContentType { get; set; }
        public bool Inline { get; set; }
        public string ReportDescrip { get; set; }

        #endregion
    }
}
