/*
 * Prepares everything an org chart needs from a module definition: its JSON options, toolbar,
 * template texts and row data. GetNodes resolves the module through Utils.GetModuleInfo and
 * requires both an SQL sentence and a connection id. It fills a Template whose texts are parsed
 * with the given defaults, then calls GetSQLData. GetSQLData runs the module's SQL, with an
 * optional extra where condition, against the module's own connection. The result comes back in a
 * serializable OrgChartHelper.
 */
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using System;
using System.Data;
using static OBRIVIA.Exceptions.LocalizedException;

namespace OBRIVIA.UI
{
    public class OrgChart
    {
        #region GetNodes

        /// <summary>
        /// Load the org chart options, toolbar, template and data
        /// </summary>
        /// <returns></returns>
        public static OrgChartHelper GetNodes(string ObjectName, string ObjectWhere, string ModuleName, string PageName, KeyValuePairs[] Defaults = null, string AdditionalWhere = null)
        {
            try
            {
                string m_obj = ObjectName;

                if (!Util.IsBlank(ObjectName))
                {
                    // A collection object is replaced by its default child before the module
                    // lookup.
                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                        m_obj = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;

                }


                // Defaults are passed to the module lookup as well, and m_obj and ObjectWhere may
                // be rewritten through ref.
                ModuleDefinition modDef = Utils.GetModuleInfo(ref m_obj, ref ObjectWhere, ModuleName, PageName, Defaults);
                OrgChartHelper m_orgChart = new OrgChartHelper();

                m_orgChart.Options = modDef.JsonOptions;
                m_orgChart.Buttons = modDef.Toolbar;

                // Both checks run before any data access, so a misconfigured module fails with a
                // LocalizedException whose message names the missing setting.
                if (Util.IsBlank(modDef.SQLSentence))
                    throw new LocalizedException("SQL sentence can not be blank", SeverityTypes.Error);

                if (Util.IsBlank(modDef.ConnStringID))
                    throw new LocalizedException("Module ConnStringID can not be blank", SeverityTypes.Error);



                // Header, body, footer and empty text go through ParseTextWithDefaults only when
                // Defaults is not blank. Script and CSS are always copied as they are.
                Template template = new Template()
                {
                    Body = !Util.IsBlank(Defaults) ? Utils.ParseTextWithDefaults(modDef.HTMLText, Defaults) : modDef.HTMLText,
                    TemplateType = "orgChart",
                    Header = !Util.IsBlank(Defaults) ? Utils.ParseTextWithDefaults(modDef.Header, Defaults) : modDef.Header,
                    Footer = !Util.IsBlank(Defaults) ? Utils.ParseTextWithDefaults(modDef.Footer, Defaults) : modDef.Footer,
                    Empty = !Util.IsBlank(Defaults) ? Utils.ParseTextWithDefaults(modDef.Empty, Defaults) : modDef.Empty,
                    ScriptText = modDef.ScriptText,
                    CSSText = modDef.CssText
                };

                // The query result is converted to a list of collections before it is stored in
                // TableData.
                template.TableData = GetSQLData(modDef, AdditionalWhere).DataTableToList(GlobalVars.ConfToken);
                m_orgChart.Template = template;

                return m_orgChart;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }


        private static DataTable GetSQLData(ModuleDefinition modDef, string AdditionalWhere)
        {
            // The sentence is checked here as well, so a blank one fails before any connection is
            // created.
            if (Util.IsBlank(modDef.SQLSentence))
                throw new LocalizedException("No SQL Sentence in orgChart", SeverityTypes.Error);


            string m_str = modDef.SQLSentence;

            DataManager m_DataMgr = null;
            try
            {
                // AddWhere appends the extra condition to the module's SQL, and a blank
                // AdditionalWhere leaves the sentence unchanged.
                if (!Util.IsBlank(AdditionalWhere))
                    m_str = m_str.AddWhere(AdditionalWhere);

                // The query runs on the module's own connection id rather than on
                // "ConfConnectionString".
                m_DataMgr = new DataManager(modDef.ConnStringID);
                return m_DataMgr.DataTable(m_str);

            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
            finally
            {
                if (m_DataMgr != null)
                    m_DataMgr.Close();

            }
        }

        #endregion


        #region Helper Objects

        [Serializable]
        public class OrgChartHelper
        {
            /// <summary>
            /// Holds the module's JSON option text as a string.
            /// </summary>
            public string Options;
            public ModuleToolbar Buttons;
            public Template Template;
        }

        #endregion
    }
}
