/*
 * Gathers the data, JSON options and toolbar that a pie-chart module needs, all in one
 * serializable helper. GetHTML works out the target object and module. When a name and filter are
 * both available, it builds an EntityObject, and GetSQLData uses that entity to parse the module's
 * SQL and filter before running them on the module's connection. Errors at either step are
 * rethrown as Important LocalizedExceptions.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using OBRIVIA.Security;
using OBRIVIA.Environment;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Data;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    public class EasyPie
    {
        /// <summary>
        /// Marked Serializable so the whole result (rows, options, buttons) can travel as one
        /// object.
        /// </summary>
        [Serializable]
        public class EasyPieHelper
        {
            public List<BaseCollection> Data;             
            public string Options;
            public ModuleToolbar Buttons;
        }

        /// <summary>
        /// Despite its name, returns the EasyPieHelper of rows, options and toolbar rather than
        /// HTML.
        /// </summary>
        public static EasyPieHelper GetHTML(string ObjectName, string ObjectWhere, string ModuleName, string PageName)
        {
            try
            {
                string strTarget = ObjectName;

                // For an object configured as a collection, its DefaultChild becomes the query
                // target instead of the object itself.
                if (!Util.IsBlank(ObjectName))
                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                        strTarget = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;

                // The ref arguments let GetModuleInfo rewrite strTarget and ObjectWhere before
                // they are copied below.
                ModuleDefinition modDef = Utils.GetModuleInfo(ref strTarget, ref ObjectWhere, ModuleName, PageName);

                string strChartObjName = strTarget;
                string strWhere = ObjectWhere;

                EntityObject eo;
                EasyPieHelper ret = new EasyPieHelper();
                

                // Needs both values to build an EntityObject; if either is blank, GetSQLData gets
                // null and the toolbar comes straight from the module.
                if (!Util.IsBlank(strChartObjName) && !Util.IsBlank(strWhere))
                {
                    eo = new EntityObject(strChartObjName, strWhere, GlobalVars.ConfToken);
                    ret.Options = modDef.JsonOptions;

                    ret.Data = SQLUtilities.DataTableToList(GetSQLData(eo, modDef), GlobalVars.ConfToken, false);

                    // With an entity present, the module toolbar is passed through eo.GetToolBar
                    // instead of being returned as is.
                    ret.Buttons = eo.GetToolBar(modDef.Toolbar);
                }
                else
                {
                    ret.Options = modDef.JsonOptions;
                    ret.Data = SQLUtilities.DataTableToList(GetSQLData(null, modDef), GlobalVars.ConfToken, false);
                    ret.Buttons = modDef.Toolbar;
                }

                return ret;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Important);
            }
        }
        
        private static DataTable GetSQLData(EntityObject eo, ModuleDefinition modDef)
        {
            // A module without SQL fails here, before any connection is opened.
            if (Util.IsBlank(modDef.SQLSentence))
                throw new LocalizedException("No SQL Sentence in EasyPie", LocalizedException.SeverityTypes.Important);

            string strSQL = modDef.SQLSentence;
            string strWhere = "";

            DataManager dm = null;
            try
            {
                if (eo != null)
                    strSQL = eo.ParseString(strSQL, false);

                if (!Util.IsBlank(modDef.ObjectFilter))
                {
                    // The filter is parsed by the same entity as the SQL so both see the same
                    // values.
                    if (eo != null)
                        strWhere = eo.ParseString(modDef.ObjectFilter, false);
                    else
                        strWhere = modDef.ObjectFilter;
                }

                if (!Util.IsBlank(strWhere))
                    strSQL = SQLUtilities.AddWhere(strSQL, strWhere, true);
                
                // Opened only after the query text is complete, so errors in building it never
                // leave a connection open.
                dm = new DataManager(modDef.ConnStringID);

                return dm.DataTable(strSQL);
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Important);
            }
            finally
            {
                if (dm != null) dm.Close();
            }
        }
    }
}
