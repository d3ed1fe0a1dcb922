using OBRIVIA.Utilities.General;


namespace OBRIVIA.Environment
{ 
    /// <summary>
        /// Defines possible values for ePageType
        /// </summary>
    public enum ePageType
    {
        /// <summary>
        /// View Page
        /// </summary>
        [StringValue("view")]
        View = 0,
        /// <summary>
        /// Edit Page
        /// </summary>
        [StringValue("edit")]
        Edit = 1,
        /// <summary>
        /// List Page
        /// </summary>
        [StringValue("list")]
        List = 2,
        /// <summary>
        /// Edit Table Page
        /// </summary>
        [StringValue("edit_table")]
        EditTable = 3,
        /// <summary>
        /// Generic Page
        /// </summary>
        [StringValue("generic")]
        Generic = 4,
        /// <summary>
        /// Process Params
        /// </summary>
        [StringValue("process_params")]
        ProcessParams = 5,
        /// <summary>
        /// Report Params
        /// </summary>
        [StringValue("report_params")]
        ReportParams = 6,
        /// <summary>
        /// Search Page
        /// </summary>
        [StringValue("search")]
        Search = 7,
        /// <summary>
        /// Any page type
        /// </summary>
        Any = -1
    }
}
