/*
 * Supplies the data and options for a sparkline module. GetHTML resolves the module and target
 * object in the same way as the SQL feed, and loads an EntityObject only when both name and where
 * clause remain. GetSQLValues fills in the module's SQL with the entity's values, adds the module
 * filter, runs it and converts each cell to an integer string. The caller gets those values, the
 * module's JSON options and a toolbar.
 */
using System;
using System.Collections;
using System.Data;

using OBRIVIA.Web;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Environment;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;

namespace OBRIVIA.UI
{
    public class SparkLine
    {

        /// <summary>
        /// Values holds one entry per result row, either a string or a list of strings; Options is
        /// the module's JSON text passed through untouched.
        /// </summary>
        [Serializable]
        public class SparkLineHelper
        {
            public ArrayList Values;
            public string Options;
            public ModuleToolbar Buttons;
        }

        public static SparkLineHelper GetHTML(string ObjectName, string ObjectWhere, string ModuleName, string PageName)
        {
            try
            {
                string strOnlyObjectName = ObjectName;
                // A collection object is replaced by its default child before GetModuleInfo, which
                // may also rewrite the name and where clause by reference.
                if (Util.IsBlank(ObjectName) == false && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection == true)
                {
                    strOnlyObjectName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                }
                ModuleDefinition modDef = Utils.GetModuleInfo(ref strOnlyObjectName, ref ObjectWhere, ModuleName, PageName);
                string strNObjectName = strOnlyObjectName;
                string strObjectWhere = ObjectWhere;

                SparkLineHelper Item = new SparkLineHelper();
                if (Util.IsBlank(strNObjectName) == false && Util.IsBlank(strObjectWhere) == false)
                {

                    EntityObject eo = new EntityObject(strNObjectName, strObjectWhere);

                    Item.Values = GetSQLValues(eo, modDef);
                    // The toolbar is built from the module's toolbar through the loaded entity.
                    Item.Buttons = (Util.IsBlank(eo) == false) ? eo.GetToolBar(modDef.Toolbar) : modDef.Toolbar;
                }
                else
                {
                    Item.Values = GetSQLValues(null, modDef);
                    Item.Buttons = modDef.Toolbar;
                }
                Item.Options = modDef.JsonOptions;

                return Item;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }

        /// <summary>
        /// Returns row values as integer strings; an empty result gives an empty list.
        /// </summary>
        private static ArrayList GetSQLValues(Objects.EntityObject eo, ModuleDefinition modDef)
        {
            if (Util.IsBlank(modDef.SQLSentence))
            {
                // Thrown before the try, so it is not wrapped a second time.
                throw new LocalizedException("No SQL Sentence in Sparkline");
            }

            string sql = modDef.SQLSentence;
            string filter = "";

            try
            {
                if (eo != null)
                {
                    // Placeholders are filled only when an entity is loaded; the filter gets the
                    // same treatment before it is appended.
                    sql = eo.ParseString(sql, false);
                }
                if (Util.IsBlank(modDef.ObjectFilter) == false)
                {

                    if (eo != null)
                    {
                        filter = eo.ParseString(modDef.ObjectFilter);
                    }
                    else
                    {
                        filter = modDef.ObjectFilter;
                    }
                }
                if (Util.IsBlank(filter) == false)
                {
                    sql = SQLUtilities.AddWhere(sql, filter);
                }

                DataManager dm = new DataManager(modDef.ConnStringID);
                DataTable dt = dm.DataTable(sql);
                // The connection is closed once the table is read, before any conversion.
                dm.Close();

                ArrayList list = new ArrayList();
                ArrayList values = new ArrayList();


                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        values = new ArrayList();
                        foreach (DataColumn col in dt.Columns)
                        {
                            // Each cell goes through Convert.ToInt32, so decimals are rounded (2.5
                            // becomes 2, 3.5 becomes 4). A null or non-numeric cell throws and
                            // becomes a LocalizedException.
                            values.Add(Convert.ToInt32(row[col.ColumnName]).ToString());
                        }
                        // A single-column row adds its value directly; with two or more columns
                        // the row's list is added, so a two-column row 3, 7 adds the list
                        // ["3","7"].
                        if (values.Count > 1)
                        {
                            list.Add(values);
                        }
                        else
                        {
                            list.Add(values[0]);
                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }
    }
}
