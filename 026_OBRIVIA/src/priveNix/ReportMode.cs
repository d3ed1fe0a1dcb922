namespace OBRIVIA.priveNix
{
    /// <summary>
    /// Report output modes. The values cross the pipe to the report service (012_priveNix) as
    /// numbers, so they match its eReportModes.
    /// </summary>
    public static class ReportMode
    {
        public enum eReportModes
        {
            CRYSTAL = 0,
            WORD = 1,
            EXCEL = 2,
            EXCELR = 4,
            EXCELW = 5,
            PDF = 3
        }

        /// <summary>
        /// Reads a report mode as stored in sysReport.ReportMode; anything unknown is PDF.
        /// </summary>
        public static eReportModes getReportMode(string mode)
        {
            switch (mode.ToUpper())
            {
                case "CRYSTAL":
                    return eReportModes.CRYSTAL;
                case "WORD":
                    return eReportModes.WORD;
                case "EXCEL":
                    return eReportModes.EXCEL;
                case "EXCELR":
                    return eReportModes.EXCELR;
                case "EXCELW":
                    return eReportModes.EXCELW;
                default:
                    return eReportModes.PDF;
            }
        }
    }
}
