/*
 * Loads pager definitions from the configuration database via the pNet_LoadModulePagersDefinition
 * stored procedure into a collection keyed by PagerId. The file also defines ModuleDefinition, a
 * serializable settings record for a page module that can carry a pager, toolbars and per-page
 * filters.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Security;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Utilities.General;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Web;

namespace OBRIVIA.Environment
{
    /// <summary>
    /// Each field is filled from the column of the same name in the stored procedure's result.
    /// </summary>
    [Serializable]
    public class ModulePager
    {
        public string PagerId;
        public string Descrip;
        public int NumButtons;
        public string Template;
        public string Position;
    }
    [Serializable]
    public class ModulePagers : ClassCollection<ModulePager>
    {

        /// <summary>
        /// Passes a null id; _LoadModulePagers sends DBNull whenever the id is blank.
        /// </summary>
        public ModulePagers(string ConfConnstr, galriTia.eDBType ConfDBType)
        {
            _LoadModulePagers(ConfConnstr, ConfDBType, null);
        }
        public ModulePagers(string ConfConnstr, galriTia.eDBType ConfDBType, string ModulePagerId)
        {
            _LoadModulePagers(ConfConnstr, ConfDBType, ModulePagerId);
        }

        /// <summary>
        /// Both constructors always pass ModulePagerId explicitly, so the default value is not used
        /// by them. A blank id, as judged by Util.IsBlank, is sent as DBNull; otherwise the id
        /// itself is passed.
        /// </summary>
        private void _LoadModulePagers(string ConfConnstr, galriTia.eDBType ConfDBType, string ModulePagerId = "")
        {
            BaseCollection Params = new BaseCollection();
            DataTable Result = new DataTable();
            DataManager DM = new DataManager(ConfConnstr, ConfDBType);
            try
            {
                if (Util.IsBlank(ModulePagerId))
                {
                    Params.Add("PagerId", DBNull.Value);
                }
                else
                {
                    Params.Add("PagerId", ModulePagerId);
                }
                // When ExecuteStoredResult returns false, nothing is added and no exception is
                // raised here.
                if (DM.ExecuteStoredResult("pNet_LoadModulePagersDefinition", Params, ref Result))
                {
                    foreach (DataRow dr in Result.Rows)
                    {
                        // Convert.ToInt32 throws on a DBNull NumButtons value, and the catch below
                        // wraps that as a Critical LocalizedException that stops the load.
                        var Item = new ModulePager
                        {
                            PagerId = dr["PagerId"].ToString(),
                            Descrip = dr["Descrip"].ToString(),
                            NumButtons = Convert.ToInt32(dr["NumButtons"]),
                            Position = dr["Position"].ToString(),
                            Template = dr["Template"].ToString()
                        };
                        // Goes through the Add override below, which returns false instead of
                        // throwing if base.Add fails, so a failed row is skipped without stopping
                        // the load.
                        Add(Item);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error Loading Module pagers definition.", LocalizedException.SeverityTypes.Critical);
            }
            finally
            {
                // The result table is disposed after its values have been copied into ModulePager
                // objects.
                Result.Dispose();
                DM.Close();
            }
        }



        /// <summary>
        /// Hides the base Add with a version that keys by PagerId and turns any exception,
        /// including one from a null argument, into false.
        /// </summary>
        public new bool Add(ModulePager aModulePager)
        {
            try
            {
                base.Add(aModulePager.PagerId.ToString(), aModulePager);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Removes by PagerId and reports any exception as false rather than throwing.
        /// </summary>
        public bool Remove(ModulePager aModulePager)
        {
            try
            {
                base.Remove(aModulePager.PagerId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Looks the id up among the collection's keys, which Add set from PagerId.
        /// </summary>
        public bool Contains(string PagerId)
        {
            try
            {
                return Keys.Contains(PagerId);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Plain data record for one module's display, data and chart settings.
    /// </summary>
    [Serializable]
    public class ModuleDefinition
    {
        public string ModuleName;
        public string TypeId;
        public string ClassId;
        public string ObjectName;
        public string ObjectFilter;
        public string Descrip;
        public string Title;
        public bool CollapsibleButton;
        public bool FullScreenButton;
        public bool RefreshButton;
        public bool SearchButton;
        public string ContainerTemplate;
        public string ContainerClass;
        public string SQLSentence;
        public string Header;
        public string HTMLText;
        public string Footer;
        public string Empty;
        public string CssText;
        public string ScriptText;
        public string ChartTypeId;
        public string ChartSettingName;
        public string Params;
        public string JsonOptions;
        public string Path;
        public string TransformFilePath;
        public bool ManualInit;
        public string HTMLInit;
        public bool ModuleViewers;
        public string IconClass;
        public ModulePager Pager;
        public int PageSize;
        public string ConnStringID;
        public ModuleToolbar Toolbar;
        public ModuleToolbar GridBar;
        public string TemplateId;
        public string HeaderClass;
        public string ModuleClass;
        public string Series;
        public string Labels;
        public string ChartValues;
        public Boolean Searcher;
        public string SchedulerName;
        public string ChartBackground;
        public string ChartBorder;
        public string KanbanSettingsName;
        public string TimelineSettingName;
        public string PlannerSettings;
        public int Cache;
        public string PresetName;
        public bool RemovePreset;
        public string MixedChartTypes;
        public string MixedChartLabels;
        public bool ChartLineBorderDash;
        public bool ChartLineFill;
        /// <summary>
        /// Maps a page name to that page's filter text. It is internal, so only code in this
        /// assembly fills it.
        /// </summary>
        internal Dictionary<string, string> PageFilters = new Dictionary<string, string>();
        /// <summary>
        /// Returns an empty string, not null, when no filter is stored for the page, so callers can
        /// use the result directly.
        /// </summary>
        public string GetPageFilter(string PageName)
        {
            if (PageFilters.Keys.Contains(PageName))
            {
                return PageFilters[PageName];
            }
            else
            {
                return "";
            }
        }
    }
}
