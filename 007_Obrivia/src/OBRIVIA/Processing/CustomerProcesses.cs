namespace OBRIVIA.Processing
{
    /// <summary>
    /// Names the assistant code (BrisaVioProvider) shares with the configuration database: the
    /// names of the built-in assistant tools (the CG_TOOL_ID of their tool rows), the names of
    /// their parameters and values, and the separators it puts into cache keys and prompts.
    /// </summary>
    public static class CustomerProcesses
    {
        public const string DocumentContextToolName = "DocumentContext";
        public const string TranslateToolName = "Translate";
        public const string ProcessToolName = "Process";
        public const string SQLQueryToolName = "SQLQuery";
        public const string CreateObjectToolName = "CreateObject";
        public const string SearchWebToolName = "SearchWeb";
        public const string GetTemplateToolName = "GetTemplate";
        public const string CreateTemplateToolName = "CreateTemplate";
        public const string ConsultTemplateToolName = "ConsultTemplate";
        public const string AssistantCallingToolName = "AssistantCalling";
        public const string ExcelExportToolName = "ExcelExport";

        /// <summary>
        /// Marks an assistant description that names a template function.
        /// </summary>
        public const string TemplateFunctionPrefix = "Template_";

        /// <summary>
        /// Joins the parts of a cache key (connection and table or column).
        /// </summary>
        public const string CacheValuesSeparator = "-";

        public const string DbParamsInjectionChar = "@";

        public static class ToolParameterNames
        {
            public const string SampleCode = "SampleCode";
            public const string AssistantId = "AssistantId";
        }

        public static class ToolParameterValues
        {
            public const string Print = "Print";
            public const string Consult = "Consult";
        }

        /// <summary>
        /// Conversation types written with the assistant's log (CG_CONVERSATIONTYPE).
        /// </summary>
        public static class LogType
        {
            public const string Training = "Training";
        }
    }
}
