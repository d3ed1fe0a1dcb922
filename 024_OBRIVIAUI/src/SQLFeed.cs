/*
 * Builds the markup for an SQL-driven module. GetHTML resolves the module definition and target
 * object, and loads an EntityObject only when both an object name and a where clause remain.
 * CreateHtmlFromXML then takes the module's SQL sentence, fills in entity placeholders and appends
 * the module filter. It runs the query on the module's connection and returns the DataSet XML,
 * either as is or passed through the module's XSLT file. Any failure reaches the caller as a
 * LocalizedException.
 */
using System;
using System.Data;
using System.Linq;
using OBRIVIA.Web;
using OBRIVIA.Utilities.General;
using OBRIVIA.Environment;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;

using System.Xml.Xsl;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    public class SQLFeed
    {

        /// <summary>
        /// Value returned to the page: Html carries the query output (raw XML or transformed
        /// markup) and Buttons the toolbar to show with it.
        /// </summary>
        [Serializable]
        public class SQLFeedHelper
        {
            public string Html;
            public ModuleToolbar Buttons;
        }

        public static SQLFeedHelper GetHTML(string ObjectName, string ObjectWhere, string ModuleName, string PageName)
        {
            try
            {
                // A collection object is swapped for its configured default child before the
                // module lookup, so the module works on a single entity type.
                string strOnlyObjectName = ObjectName;
                if (Util.IsBlank(ObjectName) == false && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection == true)
                {
                    strOnlyObjectName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                }
                // GetModuleInfo receives the name and where clause by reference, and the values it
                // leaves behind decide whether an entity is loaded below.
                ModuleDefinition modDef = Utils.GetModuleInfo(ref strOnlyObjectName, ref ObjectWhere, ModuleName, PageName);
                string strNObjectName = strOnlyObjectName;
                string strObjectWhere = ObjectWhere;

                SQLFeedHelper Item = new SQLFeedHelper();
                // Both values must be non-blank to load a record; otherwise the SQL is used
                // without placeholder parsing and the module toolbar is returned unchanged.
                if (Util.IsBlank(strNObjectName) == false && Util.IsBlank(strObjectWhere) == false)
                {

                    EntityObject eo = new EntityObject(strNObjectName, strObjectWhere);

                    Item.Html = CreateHtmlFromXML(eo, modDef);
                    // The toolbar is built from the module's toolbar through the loaded entity
                    // rather than used as is.
                    Item.Buttons = eo.GetToolBar(modDef.Toolbar);
                }
                else
                {
                    Item.Html = CreateHtmlFromXML(null, modDef);
                    Item.Buttons = modDef.Toolbar;
                }

                return Item;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }


        private static string CreateHtmlFromXML(EntityObject eo, ModuleDefinition modDef)
        {
            // This check sits outside the try, so the message is thrown directly instead of being
            // wrapped in a second LocalizedException.
            if (Util.IsBlank(modDef.SQLSentence))
            {
                throw new LocalizedException("No SQL Sentence in SQL Feed");
            }

            string sql = modDef.SQLSentence;
            string filter = "";
            string transformFile = "";

            try
            {
                if (eo != null)
                {
                    // Placeholders in the SQL sentence are filled from the loaded record before
                    // the filter is appended.
                    sql = eo.ParseString(sql, false);
                }
                if (Util.IsBlank(modDef.ObjectFilter) == false)
                {

                    if (eo != null)
                    {
                        // The filter gets the same placeholder parsing; without an entity it is
                        // appended verbatim.
                        filter = eo.ParseString(modDef.ObjectFilter);
                    }
                    else
                    {
                        filter = modDef.ObjectFilter;
                    }
                }
                if (Util.IsBlank(filter) == false)
                {
                    // Skipped when no filter is configured or parsing yields blank text, leaving
                    // the SQL sentence as written.
                    sql = SQLUtilities.AddWhere(sql, filter);
                }
                if (Util.IsBlank(modDef.TransformFilePath) == false)
                {
                    transformFile = modDef.TransformFilePath;
                }

                XsltArgumentList args = new XsltArgumentList();
                string AppPath = GlobalVars.ConfToken.AppFullPath;
                // AppPath and ModuleName are always passed, even when no transform file is set and
                // the argument list goes unused.
                args.AddParam("AppPath", "", AppPath);
                Utils.XSLHelper Helper = new Utils.XSLHelper();

                //Crear parametro extensión
                args.AddExtensionObject("urn:Translator", Helper);

                //Parametro con nombre del módulo
                args.AddParam("ModuleName", "", modDef.ModuleName);

                //Agregar parametros extras
                if (Util.IsBlank(modDef.Params) == false)
                {
                    string Params = modDef.Params;
                    if (Util.IsNull(eo) == false)
                    {
                        Params = eo.ParseString(Params);
                    }

                    // Params is split on spaces, and any token without '=' is glued back onto the
                    // previous one, so quoted values may contain spaces. For Title="Sales report"
                    // Rows=10 the tokens are Title="Sales, report" and Rows=10; the first two
                    // merge into Title="Sales report", giving Title = Sales report and Rows = 10.
                    // A first token with no '=' has no par[1] and fails.
                    string[] aParams = Params.Split(' ');
                    for (int i = 0; i <= aParams.Count() - 1; i++)
                    {
                        string current = aParams[i];
                        while (i + 1 <= aParams.Count() - 1 && aParams[i + 1].IndexOf('=') < 0)
                        {
                            i++;
                            current += " " + aParams[i];
                        }
                        string[] par = current.Split('=');
                        // Only the text between the first and second '=' becomes the value, and
                        // every double quote is removed from it.
                        args.AddParam(par[0].Trim(), "", par[1].Replace("\"", "").Trim());
                    }
                }


                DataManager dm = new DataManager(modDef.ConnStringID);
                DataSet ds = dm.DataSet(sql);
                // The connection is closed before the XSLT step, which works only on the XML
                // string.
                dm.Close();

                string strXSLTResult = ds.GetXml();

                string strResult;
                // With no transform file the DataSet XML itself is returned as the Html.
                if (Util.IsBlank(transformFile))
                {
                    strResult = strXSLTResult.ToString();
                }
                else
                {
                    strResult = Util.GetHtmlFromXML(GlobalVars.ConfToken.MapFrontPath(transformFile), args, strXSLTResult.ToString());
                }

                return strResult;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }

    }
}
