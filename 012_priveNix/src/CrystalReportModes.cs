/*
 * Maps a report mode name to eReportModes, ignoring letter case, with PDF for any name it does not
 * recognise.
 */
namespace priveNix
{
    public class CrystalReportModes
    {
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
                // An empty or unknown name falls through here, so it yields PDF rather than an
                // error.
                default:
                    return eReportModes.PDF;
            }
        }

    }
}
