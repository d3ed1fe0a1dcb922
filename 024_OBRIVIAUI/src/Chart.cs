/*
 * Builds the data a chart needs from a module definition. GetHTML resolves the module, runs its
 * SQL through GetSQLValues and copies the module's chart properties and the matching
 * sysChartSettings row into one ChartHelper. GetSQLValues splits the SQL on semicolons, runs each
 * query on its own DataManager, and turns every result row into a ChartData tagged with that
 * query's chart type and label. GetSettings loads only the settings row. Every failure is rethrown
 * as a LocalizedException.
 */
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using OBRIVIA.Data;

namespace OBRIVIA.UI
{
    public class Chart
    {
        /// <summary>
        /// One point per result row; the fields are plain strings copied from column values with
        /// ToString.
        /// </summary>
        [Serializable]
		public class ChartData
        {
			public string label;
            public string value;
			public string serie;
            public string backgroundColor;
            public string borderColor;
            public string chartType;
            public string chartLabel;
        }

        /// <summary>
        /// Serializable container returned to callers; Values holds ChartData items from all
        /// queries, in query order.
        /// </summary>
        [Serializable]
        public class ChartHelper
        {
            public ArrayList Values;
            public string Options;
            public OBRIVIA.Environment.ModuleToolbar Buttons;
            public ArrayList columNames;
            public string Params;
            /// <summary>
            /// Column name to value pairs taken from the first row of the sysChartSettings lookup.
            /// </summary>
            public BaseCollection Settings;
			public string Labels;
			public string Series;
			public string Value;
			public string ChartBackground;
            public string ChartBorder;

            public string Title;
			public string ChartType;
			public int Cache; 

			public string MixedChartTypes;
			public string MixedChartLabels; 
			public bool ChartLineBorderDash;
			public bool ChartLineFill;
        }

        /// <summary>
        /// Resolves the module, builds the chart values and toolbar, then copies display properties
        /// from the module definition; the settings row is looked up by modDef.ChartSettingName.
        /// </summary>
        public static ChartHelper GetHTML(String ObjectName, String ObjectWhere, string AdditionalWhere, String ModuleName, String PageName)
        {
            try
            {
                // Obtenemos el modulo correspondiente
                ModuleDefinition modDef = OBRIVIA.UI.Utils.GetModuleInfo(ref ObjectName, ref ObjectWhere, ModuleName, PageName);

				// GetModuleInfo takes both names by ref, so these locals hold the values it
				// resolved, not necessarily the ones passed in.
				String objectName = ObjectName;
				String objectWhere = ObjectWhere;

                // Obtenemos las settings del grafico

                DataSet dsets = new EntityObject("sysChartSettings", "ChartSettingName=" + SQLUtilities.FormatField(typeof(string), modDef.ChartSettingName), GlobalVars.ConfToken).GetData;

                EntityObject eo;
                // Obtenemos el objeto del chart que va a devover y nos creamos un Helper

                ChartHelper retval = new ChartHelper();
                
                Translator tr = new Translator();

                // An entity is built only when both name and where clause are present; otherwise
                // the module's own toolbar is used unchanged.
                if (!Util.IsBlank(objectName) && !Util.IsBlank(objectWhere))
                {
                    eo = new EntityObject(objectName, objectWhere, GlobalVars.ConfToken);
                    retval.Values = Chart.GetSQLValues(eo, modDef, AdditionalWhere);
                    retval.Buttons = eo.GetToolBar(modDef.Toolbar);
                }
                else
                {
                    retval.Values = Chart.GetSQLValues(null, modDef, AdditionalWhere);
                    retval.Buttons = modDef.Toolbar;
                }

				retval.Options = modDef.JsonOptions;
				retval.Labels = modDef.Labels;
				retval.Series = modDef.Series;
				retval.Value = modDef.ChartValues;
                retval.Params = modDef.Params;
                retval.Title = tr.Translate(modDef.Title.ToString(), Localization.eTranslation_Areas.eModuleName);
                retval.ChartType = modDef.ChartTypeId;
                retval.ChartBackground = modDef.ChartBackground;
                retval.ChartBorder = modDef.ChartBorder;
                retval.Cache = modDef.Cache; // si es 0 no se cachea, si > 0 indica el tiempo que se cacheará
				retval.MixedChartLabels = modDef.MixedChartLabels; // separados por |
				retval.MixedChartTypes = modDef.MixedChartTypes; // separados por |
                retval.ChartLineBorderDash = modDef.ChartLineBorderDash;
				retval.ChartLineFill = modDef.ChartLineFill;

				// Only Rows[0] is read, so a missing settings row raises an index error, which the
				// catch below wraps.
				BaseCollection bcoll = new BaseCollection();
				foreach (DataColumn column in dsets.Tables[0].Columns)
					bcoll.Add(column.ColumnName, dsets.Tables[0].Rows[0][column]);

				retval.Settings = bcoll;

                return retval;
            }
            catch (Exception e)
            {
                // Also wraps the exceptions already raised by GetSQLValues, so they may arrive
                // nested.
                throw new LocalizedException(e, LocalizedException.SeverityTypes.Error);
            }

        }

        /// <summary>
        /// Returns a flat ArrayList of ChartData for every row of every query, with both the result
        /// table and the DataManager closed on exit.
        /// </summary>
        private static ArrayList GetSQLValues(EntityObject eo, ModuleDefinition modDef, string AdditionalWhere)
		{

			// Obtenemos las filas
            if (Util.IsBlank(modDef.SQLSentence))
				throw new LocalizedException("No SQL Sentence in Chart", OBRIVIA.Exceptions.LocalizedException.SeverityTypes.Error);

			// The blank-SQL check above sits outside the try, so its exception is not wrapped with
			// "Error Get SQL Chart" here.
			List<Dictionary<string, string>> sqls = new List<Dictionary<string, string>>();

            DataTable dtRes = null;
            DataManager dm = null;
			ArrayList retval = new ArrayList();
            try
            {
				// separamos la SQL en trozos por el punto y coma (;). Si no lo hay, solo hay una sql
                if (modDef.SQLSentence.Contains(';'))
                {
					// With SQL "A;B;C", types "bar|line" and labels "X", the queries get types
					// bar, line, line and labels X, "No label 1", "No label 2". Types and labels
					// are paired with queries by index.
					string[] chartsql = modDef.SQLSentence.Split(';', System.StringSplitOptions.None);
					string[] charttypes = modDef.MixedChartTypes.Split('|', System.StringSplitOptions.None);
                    string[] chartlabels = modDef.MixedChartLabels.Split('|', System.StringSplitOptions.None);

					for (int i = 0; i <= chartsql.Length - 1; i++)
					{
                        Dictionary<string, string> sqlchart = new Dictionary<string, string>();
						sqlchart.Add("sql",chartsql[i]);
                        // Queries beyond the listed types fall back to "line"; missing labels get
                        // "No label" plus the zero-based index.
                        sqlchart.Add("charttype", i <= charttypes.Length - 1 ? charttypes[i] : "line");
						sqlchart.Add("chartlabel", i <= chartlabels.Length-1 ? chartlabels[i] : "No label " + i.ToString());
						sqls.Add(sqlchart);
					}
				}
				else
				{
                    // no hay que separar las sentencias. Solo hay una.
                    Dictionary<string, string> sqlchart = new Dictionary<string, string>();
					// In the single-query case the module's ChartTypeId and its Labels value
					// become the type and label of every point.
					sqlchart.Add("sql", modDef.SQLSentence);
					sqlchart.Add("charttype", modDef.ChartTypeId);
					sqlchart.Add("chartlabel", modDef.Labels);
					sqls.Add(sqlchart);
				}

				if (sqls.Count > 0)
                {
					foreach (Dictionary<string, string> dic in sqls)
					{

						string sqlSentence = dic["sql"];

                        // The extra filter is added to each query separately, from the untouched
                        // text in dic["sql"].
                        if (!Util.IsBlank(AdditionalWhere))
                            sqlSentence = SQLUtilities.AddWhere(dic["sql"], AdditionalWhere);

                        // Releases the previous query's table and connection before opening the
                        // next, so at most one DataManager is open at a time.
                        if (dtRes != null)
                        {
                            dtRes.Dispose();
                            dtRes = null;
                        }
                        if (dm != null)
                        {
                            dm.Close();
                            dm = null;
                        }

                        // A new DataManager is created per query from the module's connection
                        // string id.
                        dm = new DataManager(modDef.ConnStringID, false, null);
                        dtRes = dm.DataTable(sqlSentence);


                        if (dtRes.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dtRes.Rows)
                            {
                                ChartData cData = new ChartData();

                                foreach (DataColumn dc in dtRes.Columns)
                                {
									// Column names are compared case-insensitively. The checks run
									// in order, so a column matching ChartValues is never used as
									// series or label even if those names coincide. Columns
									// matching none of the five names are ignored.
									if (dc.ToString().ToLower() == modDef.ChartValues.ToString().ToLower())
									{
										cData.value = dr[dc].ToString();
									}
									else if (dc.ToString().ToLower() == modDef.Series.ToString().ToLower())
									{
										cData.serie = dr[dc].ToString();
                                    }
									else if (dc.ToString().ToLower() == modDef.Labels.ToString().ToLower())
									{
										cData.label = dr[dc].ToString();
                                    }
                                    else if (dc.ToString().ToLower() == "backgroundColor".ToString().ToLower())
                                    {
                                        cData.backgroundColor = dr[dc].ToString();
                                    }
                                    else if (dc.ToString().ToLower() == "borderColor".ToString().ToLower())
                                    {
                                        cData.borderColor = dr[dc].ToString();
                                    }
                                    // Set on every column pass with the same query-level values; a
                                    // row thus always carries its query's type and label when the
                                    // table has columns.
                                    cData.chartType = dic["charttype"];
                                    cData.chartLabel = dic["chartlabel"];

                                }

                                // Rows from later queries are appended after earlier ones, so
                                // callers tell queries apart by chartType and chartLabel.
                                retval.Add(cData);
                            }
                        }

                    }
					

                    
                }
                
				return retval;
            }
            catch (Exception e)
            {
                throw new LocalizedException(e, "Error Get SQL Chart", LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                // Covers the last query, which the loop does not release, and any query that
                // failed midway.
                if (dtRes != null)
                {
                    dtRes.Dispose();
                }
                if (dm != null)
                {
                    dm.Close();
                }
            }
        }

        /// <summary>
        /// Returns a ChartHelper whose only populated member is Settings, taken from the first
        /// sysChartSettings row with this name; an empty result fails on Rows[0] and is wrapped.
        /// </summary>
        public static ChartHelper GetSettings(String ChartSettingName)
        {
            try {

				DataSet dsets = new EntityObject("sysChartSettings", "ChartSettingName=" + SQLUtilities.FormatField(typeof(string), ChartSettingName), GlobalVars.ConfToken).GetData;
				ChartHelper retval = new ChartHelper();
				BaseCollection bcoll = new BaseCollection();
				foreach (DataColumn column in dsets.Tables[0].Columns)
					bcoll.Add(column.ColumnName, dsets.Tables[0].Rows[0][column]);

				retval.Settings = bcoll;
				return retval;

            }
            catch (Exception e)
            {
                throw new LocalizedException(e, LocalizedException.SeverityTypes.Error);
            }

        }
    }
}
