namespace priveNix
{
    /// <summary>
    /// Enumeration of report modes.
    /// </summary>
    public enum eReportModes
    {
        /// <summary>
        /// Exports match these names as text, and PDF also covers any unmatched name.
        /// </summary>
        CRYSTAL = 0,
        WORD = 1,
        EXCEL = 2,
        EXCELR = 4,
        EXCELW = 5,
        PDF = 3
    }
}
