using System.Data;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Localization;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Column headers of a list whose rows come from a module's own SQL sentence.
    /// </summary>
    public static class ColumnUtils
    {
        /// <summary>
        /// Every column of Data keyed by its name, with the label of the object's property of the
        /// same name (the default child's, for a collection), or else the column name, translated.
        /// </summary>
        public static BaseCollection TranslateColumnNames(string ObjectName, DataTable Data, ConfToken ConfToken)
        {
            BaseCollection columns = new BaseCollection();
            Translator translator = new Translator();
            ObjectSettings settings = null;

            if (!Util.IsBlank(ObjectName) && ConfToken.ObjectsConfiguration.AllObjects().Contains(ObjectName))
            {
                settings = ConfToken.ObjectsConfiguration.Objects(ObjectName);
                if (settings.IsCollection && ConfToken.ObjectsConfiguration.AllObjects().Contains(settings.DefaultChild))
                {
                    settings = ConfToken.ObjectsConfiguration.Objects(settings.DefaultChild);
                }
            }

            foreach (DataColumn column in Data.Columns)
            {
                string label = column.ColumnName;
                if (settings != null && settings.Properties.ContainsKey(column.ColumnName))
                {
                    label = settings.Properties[column.ColumnName].Label;
                }
                columns[column.ColumnName] = translator.Translate(label, eTranslation_Areas.Properties);
            }

            return columns;
        }
    }
}
