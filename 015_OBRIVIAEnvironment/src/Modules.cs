/*
 * Loads module definitions from the configuration database and keeps them keyed by ModuleName. The
 * constructor calls _LoadModules, which runs pNet_LoadModulesDefinition to get two tables, Modules
 * and PageFilters, and maps each Modules row into a ModuleDefinition. While mapping, it attaches a
 * pager from a ModulePagers set loaded up front. It also builds ModuleToolbar objects for the
 * named toolbar and grid bar, and each of these runs its own toolbar query and enable checks with
 * the same security config and Defaults. Page filters are applied last, because they attach to
 * modules already in the collection, found by name.
 */
using System;
using System.Data;
using System.Linq;

namespace OBRIVIA.Environment
{
    [Serializable]
    public class Modules : OBRIVIA.Utilities.General.ClassCollection<ModuleDefinition>
    {
        public Modules(string ConfConnstr, OBRIVIA.galriTia.eDBType ConfDBType, OBRIVIA.Security.UserSecurityConfig securityConfig, string ModuleName = "", OBRIVIA.Utilities.General.KeyValuePairs[] Defaults = null)
        {
            _LoadModules(ConfConnstr, ConfDBType, ModuleName, securityConfig, Defaults);
        }
        private void _LoadModules(string ConfConnstr, OBRIVIA.galriTia.eDBType ConfDBType, string ModuleName, OBRIVIA.Security.UserSecurityConfig securityConfig, OBRIVIA.Utilities.General.KeyValuePairs[] Defaults = null)
        {
            OBRIVIA.Data.DataManager wDataManager = null;
            OBRIVIA.Utilities.General.BaseCollection wParamsCollection = new OBRIVIA.Utilities.General.BaseCollection();
            DataSet wResults = new DataSet();

            wDataManager = new OBRIVIA.Data.DataManager(ConfConnstr, ConfDBType, 0);

            try
            {
                // A blank name is sent as DBNull rather than as an empty string, so the procedure
                // receives no name at all.
                if (OBRIVIA.Utilities.General.Util.IsBlank(ModuleName))
                    wParamsCollection.Add("ModuleName", System.DBNull.Value);
                else
                    wParamsCollection.Add("ModuleName", ModuleName);

                ModuleDefinition wModuleDef;
                // Pagers are loaded once, before the loop, from the same configuration connection,
                // and each module then looks its pager up by PagerId.
                ModulePagers wPagers = new ModulePagers(ConfConnstr, ConfDBType);

                // The table names map the two result sets to Modules and PageFilters. If the call
                // returns false, nothing is loaded and no error is raised.
                if (wDataManager.ExecuteStoredResult("pNet_LoadModulesDefinition", wParamsCollection, ref wResults, "Modules,PageFilters"))
                {
                    foreach (DataRow row in wResults.Tables["Modules"].Rows)
                    {
                        wModuleDef = new ModuleDefinition();
                        wModuleDef.ModuleName = row["ModuleName"].ToString();
                        wModuleDef.TypeId = row["TypeId"].ToString();
                        wModuleDef.ClassId= row["ClassId"].ToString();
                        wModuleDef.ObjectName = row["ObjectName"].ToString();
                        wModuleDef.ObjectFilter= row["ObjectFilter"].ToString();
                        wModuleDef.Descrip= row["Descrip"].ToString();
                        wModuleDef.Title = row["Title"].ToString();
                        wModuleDef.CollapsibleButton= OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["CollapsibleButton"]);
                        wModuleDef.FullScreenButton = OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["FullScreenButton"]);
                        wModuleDef.RefreshButton = OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["RefreshButton"]);
                        wModuleDef.SearchButton = OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["SearchButton"]);
                        wModuleDef.ContainerTemplate= row["ContainerTemplate"].ToString();
                        wModuleDef.ContainerClass= row["ContainerClass"].ToString();
                        wModuleDef.SQLSentence= row["SQLSentence"].ToString();
                        wModuleDef.Header = row["Header"].ToString();
                        wModuleDef.HTMLText = row["HTMLText"].ToString();
                        wModuleDef.Footer= row["Footer"].ToString();
                        wModuleDef.Empty= row["Empty"].ToString();
                        wModuleDef.CssText= row["CssText"].ToString();
                        wModuleDef.ScriptText= row["ScriptText"].ToString();
                        wModuleDef.ChartTypeId= row["ChartTypeId"].ToString();
                        wModuleDef.ChartSettingName= row["ChartSettingName"].ToString();
                        wModuleDef.Series= row["Series"].ToString();
                        wModuleDef.Labels= row["Labels"].ToString();
                        wModuleDef.ChartValues= row["Value"].ToString();
                        wModuleDef.Searcher = OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["Searcher"]);
                        wModuleDef.Params= row["Params"].ToString();
                        wModuleDef.JsonOptions= row["JsonOptions"].ToString();
                        wModuleDef.Path= row["Path"].ToString();
                        wModuleDef.TransformFilePath= row["TransformFilePath"].ToString();
                        wModuleDef.IconClass = row["IconClass"].ToString();
                        // A blank PageSize becomes 0; for example, DBNull gives 0 and 25 gives 25.
                        wModuleDef.PageSize= Convert.ToInt32(OBRIVIA.Utilities.General.Util.IsBlank(row["PageSize"]) ? 0 : row["PageSize"]);
                        wModuleDef.TemplateId= row["TemplateId"].ToString();
                        wModuleDef.HeaderClass= row["HeaderClass"].ToString();
                        wModuleDef.ModuleClass= row["ModuleClass"].ToString();
                        wModuleDef.ConnStringID = row["ConnStringID"].ToString();
                        
                        // Optional columns are read only when the result set has them; otherwise
                        // the field keeps the value ModuleDefinition gives it.
                        if (row.Table.Columns.Contains("ManualInit"))
                            wModuleDef.ManualInit = OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["ManualInit"]);

                        if (row.Table.Columns.Contains("SchedulerName"))
                            wModuleDef.SchedulerName = row["SchedulerName"].ToString();

                        if (row.Table.Columns.Contains("ChartBackground"))
                            wModuleDef.ChartBackground = row["ChartBackground"].ToString();

                        if (row.Table.Columns.Contains("ChartBorder"))
                            wModuleDef.ChartBorder = row["ChartBorder"].ToString();

                        // A pager is attached only when PagerId is non-blank.
                        if (OBRIVIA.Utilities.General.Util.IsBlank(row["PagerId"].ToString()) == false)
                            wModuleDef.Pager = wPagers[row["PagerId"].ToString()];
                        // Each named toolbar is loaded here, so a module with a toolbar or grid
                        // bar costs one more toolbar query plus any per-button SQL checks.
                        if (OBRIVIA.Utilities.General.Util.IsBlank(row["ToolbarName"].ToString()) == false)
                            wModuleDef.Toolbar = new ModuleToolbar(row["ToolbarName"].ToString(), ConfConnstr, ConfDBType, securityConfig, Defaults);
                        if (OBRIVIA.Utilities.General.Util.IsBlank(row["GridbarName"].ToString()) == false)
                            wModuleDef.GridBar = new ModuleToolbar(row["GridbarName"].ToString(), ConfConnstr, ConfDBType, securityConfig, Defaults);

                        if (row.Table.Columns.Contains("KanbanSettingsName"))
                            wModuleDef.KanbanSettingsName = row["KanbanSettingsName"].ToString();
                        if (row.Table.Columns.Contains("TimelineSettingName"))
                            wModuleDef.TimelineSettingName = row["TimelineSettingName"].ToString();
                        if (row.Table.Columns.Contains("PlannerSettings"))
                            wModuleDef.PlannerSettings = row["PlannerSettings"].ToString();
                        // Converted directly with Convert.ToInt32, so the column must hold a
                        // number, unlike PageSize, where a blank becomes 0.
                        if (row.Table.Columns.Contains("Cache"))
                            wModuleDef.Cache = Convert.ToInt32(row["Cache"]);
                        if (row.Table.Columns.Contains("PresetName"))
                            wModuleDef.PresetName = row["PresetName"].ToString();
                        if (row.Table.Columns.Contains("RemovePreset"))
                            wModuleDef.RemovePreset = Convert.ToBoolean(row["RemovePreset"]);
                        if (row.Table.Columns.Contains("MixedChartTypes"))
                            wModuleDef.MixedChartTypes = row["MixedChartTypes"].ToString();
                        if (row.Table.Columns.Contains("MixedChartLabels"))
                            wModuleDef.MixedChartLabels = row["MixedChartLabels"].ToString();
                        if (row.Table.Columns.Contains("ChartLineBorderDash"))
                            wModuleDef.ChartLineBorderDash = OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["ChartLineBorderDash"]);
                        if (row.Table.Columns.Contains("ChartLineFill"))
                            wModuleDef.ChartLineFill = OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["ChartLineFill"]);
                        if (row.Table.Columns.Contains("HTMLInit"))
                            wModuleDef.HTMLInit = row["HTMLInit"].ToString();
                        // ModuleViewers is set only when the column exists and holds a non-blank
                        // value.
                        if (row.Table.Columns.Contains("ModuleViewers"))
                        {
                            if (!OBRIVIA.Utilities.General.Util.IsBlank(row["ModuleViewers"]))
                                wModuleDef.ModuleViewers = OBRIVIA.Utilities.General.Util.ConvertToBoolean(row["ModuleViewers"]);
                        }

                        // The result is not checked, so a module that the keyed Add rejects is
                        // skipped silently.
                        Add(wModuleDef);

                    }
                    // Runs after all modules are added, because each filter row attaches to the
                    // module named in its ModuleName column. Rows with a blank RelationWhere are
                    // skipped.
                    foreach (DataRow dr in wResults.Tables["PageFilters"].Rows)
                    {
                        if (OBRIVIA.Utilities.General.Util.IsBlank(dr["RelationWhere"].ToString()) == false)
                        {
                            // Adds the page name with its relation condition to that module's
                            // PageFilters.
                            this[dr["ModuleName"].ToString()].PageFilters.Add(dr["PageName"].ToString(), dr["RelationWhere"].ToString());
                        }
                    }
                }
                // The return still passes through finally, so the data set is disposed and the
                // connection closed.
                return;
            }
            catch (Exception ex)
            {
                // Any failure, including one from a nested toolbar load, is rethrown wrapped in a
                // general module-loading message.
                throw new OBRIVIA.Exceptions.LocalizedException(ex, "Error Loading Module definition.");
            }
            finally
            {
                // Runs on success and on error alike, releasing the result set and the
                // configuration connection.
                wResults.Dispose();
                wDataManager.Close();
            }
        }
        /// <summary>
        /// Keys the module by ModuleName and returns false instead of throwing when the keyed Add
        /// fails.
        /// </summary>
        public bool Add(ModuleDefinition aModule)
        {
            try
            {
                Add(aModule.ModuleName.ToString(), aModule);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Removes by ModuleName and returns false instead of throwing on failure.
        /// </summary>
        public bool Remove(ModuleDefinition aModule)
        {
            try
            {
                Remove(aModule.ModuleName.ToString());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Checks the keys, which are module names, and returns false on any exception.
        /// </summary>
        public bool Contains(string ModuleName)
        {
            try
            {
                return this.Keys.Contains(ModuleName);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

    }
}
