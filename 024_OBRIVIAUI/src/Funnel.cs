/*
 * Produces the data for a funnel chart from a module's SQL. GetHTML resolves the object, with a
 * collection becoming its default child, and lets Utils.GetModuleInfo settle the module
 * definition. It builds an EntityObject only when both object name and filter are present.
 * GetFunnel fills placeholders in the SQL and filter from that record, appends the module filter
 * and the caller's extra condition, runs the query on the module's connection, and turns each row
 * into a FunnelData. The module's JsonOptions are returned alongside, unchanged.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using OBRIVIA.Data;
using OBRIVIA.Objects;
using OBRIVIA.Exceptions;
using OBRIVIA.Environment;

namespace OBRIVIA.UI
{
    public class Funnel
    {
        /// <summary>
        /// Data holds FunnelData items in query row order. Options is passed through unchanged from
        /// the module definition.
        /// </summary>
        [Serializable()]
        public class FunnelHelper
        {
            public ArrayList Data;
            public String Options;
        }

        /// <summary>
        /// One funnel step, filled from result columns named label, value and background, matched
        /// case-insensitively.
        /// </summary>
        [Serializable()]
        public class FunnelData
        {
            public String label;
            public decimal value;
            public string backgroundColor;
        }

        public static FunnelHelper GetHTML(String ObjectName, String ObjectWhere, String AdditionalWhere, String ModuleName, String PageName)
        {
            FunnelHelper ret = new FunnelHelper();

            try
            {
                String cObjectName = ObjectName;
                if (!Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    cObjectName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                }

                // Name and filter are both passed by ref, so the values used below are the ones
                // GetModuleInfo leaves, which may differ from the caller's.
                Environment.ModuleDefinition modDef = Utils.GetModuleInfo(ref cObjectName, ref ObjectWhere, ModuleName, PageName);

                string cEoObjectName = cObjectName;
                string cEoObjectWhere = ObjectWhere;

                if (!Util.IsBlank(cEoObjectName) && !Util.IsBlank(cEoObjectWhere))
                {
                    EntityObject eo = new EntityObject(cEoObjectName, cEoObjectWhere, GlobalVars.ConfToken);

                    ret.Data = GetFunnel(eo, modDef, AdditionalWhere);
                }
                else
                {
                    //static item
                    ret.Data = GetFunnel(null, modDef, AdditionalWhere);
                }

                ret.Options = modDef.JsonOptions;
                return ret;
            }
            catch (Exception ex)
            {
                OBRIVIA.Exceptions.LocalizedException.ThrowLocalizedException(ex, Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
            return ret;
        }

        /// <summary>
        /// With no SQL configured, the result is an empty list and no connection is opened. Without
        /// an EntityObject, the SQL runs as stored and the module filter is appended without
        /// placeholder parsing.
        /// </summary>
        private static ArrayList GetFunnel(EntityObject eo, ModuleDefinition modDef, String AdditionalWhere)
        {
            String sqlSentence = modDef.SQLSentence;
            String ObjectFilter = "";

            DataManager dm = null;
            DataTable SQLData;
            ArrayList result = new ArrayList();

            try
            {
                if (Util.IsBlank(sqlSentence))
                {
                    return result;
                }

                //parse the sql
                if (eo != null)
                {
                    sqlSentence = eo.ParseString(sqlSentence);
                }

                if (!Util.IsBlank(modDef.ObjectFilter))
                {
                    if (eo != null)
                    {
                        ObjectFilter = eo.ParseString(modDef.ObjectFilter);
                    }
                    else
                    {
                        ObjectFilter = modDef.ObjectFilter;
                    }
                }

                if (!Util.IsBlank(ObjectFilter))
                {
                    // The module filter is added before AdditionalWhere, and both go through
                    // SQLUtilities.AddWhere.
                    sqlSentence = SQLUtilities.AddWhere(sqlSentence, ObjectFilter);
                }

                if (!Util.IsBlank(AdditionalWhere))
                {
                    sqlSentence = SQLUtilities.AddWhere(sqlSentence, AdditionalWhere);
                }

                dm = new DataManager(modDef.ConnStringID);
                SQLData = dm.DataTable(sqlSentence);

                if (SQLData.Rows.Count > 0)
                {
                    foreach (DataRow dr in SQLData.Rows)
                    {
                        Funnel.FunnelData fn = new Funnel.FunnelData();
                        foreach (DataColumn dc in SQLData.Columns)
                        {
                            // Column names, not positions, decide the target field. A row with
                            // label 'Leads', Value '120' and background '#f00' becomes label
                            // 'Leads', value 120, backgroundColor '#f00'. Other columns are
                            // ignored, and a missing column leaves that field at its default.
                            switch (dc.ToString().ToLower())
                            {
                                case "label":
                                    fn.label = dr[dc].ToString();
                                    break;
                                case "value":
                                    // decimal.Parse uses the current culture. A null or
                                    // non-numeric value throws, and the whole call fails with
                                    // 'Error Get SQL Funnel'.
                                    fn.value = decimal.Parse(dr[dc].ToString());
                                    break;
                                case "background":
                                    fn.backgroundColor = dr[dc].ToString();
                                    break;
                                default:
                                    break;
                            }
                        }
                        result.Add(fn);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exceptions.LocalizedException(ex, "Error Get SQL Funnel", Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
            finally
            {
                // The finally also runs on the early return for blank SQL, where dm is still null
                // and nothing is closed.
                if (dm != null)
                {
                    dm.Close();
                }
            }
        }
    }
}
