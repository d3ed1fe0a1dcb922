namespace OBRIVIA.Web
{
    public static class Utilities
    {
        /// <summary>
        /// Expands the button markup of a dialog template. No button markup is defined anywhere in
        /// this code base (configuration, templates or scripts), so a template comes back as it is.
        /// </summary>
        public static string TemplateButtonParser(string template)
        {
            return template;
        }
    }
}
