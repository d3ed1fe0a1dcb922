/*
 * Loads a named toolbar's buttons from the configuration database and keeps them keyed by
 * ButtonId. The constructor calls _loadToolbar, which runs pNet_LoadToolbar and maps each row to a
 * ToolBarButton with translated text and tooltip. For each button, _checkToolbarButtonSqlDisable
 * decides whether the admin-only rule or the button's own SQL query disables it. After all rows
 * are added, checkParentButtonsVisibility disables parents that have no enabled children and then
 * drops every disabled button, so a loaded toolbar holds only enabled buttons.
 * TemplateToolbarCollection stores TemplateToolbar entries, each pairing a ToolbarId with a
 * ModuleToolbar, keyed by ToolbarId.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;
using OBRIVIA.Exceptions;
using OBRIVIA.Data;
using OBRIVIA.galriTia;
using OBRIVIA.Localization;

namespace OBRIVIA.Environment
{
    [Serializable]
    public class ModuleToolbar : OBRIVIA.Utilities.General.ClassCollection<ToolBarButton>
    {
        /// <summary>
        /// Builds and fills the toolbar in one step; securityConfig and Defaults are handed on to
        /// the per-button enable check.
        /// </summary>
        public ModuleToolbar(string ToolbarName, string ConfConnstr, eDBType ConfDBType, UserSecurityConfig securityConfig, KeyValuePairs[] Defaults = null)
        {
            _loadToolbar(ToolbarName, ConfConnstr, ConfDBType, securityConfig, Defaults);
        }
        /// <summary>
        /// Creates an empty toolbar that can be filled through Add or Set.
        /// </summary>
        public ModuleToolbar()
        {
        }
        private void _loadToolbar(string ToolbarName, string ConfConnstr, eDBType ConfDBType, UserSecurityConfig aUserSecurityConfig, KeyValuePairs[] Defaults = null)
        {
            DataManager wDataManager = null;

            // A blank name skips the query entirely and leaves the collection empty, and no
            // connection is opened.
            if (!Util.IsBlank(ToolbarName))
            {
                wDataManager = new DataManager(ConfConnstr, ConfDBType, 0);
                DataTable wResults = new DataTable();
                try
                {
                    BaseCollection wParams = new BaseCollection();
                    wParams.Add("ToolbarName", ToolbarName);

                    // The stored procedure fills wResults with one row per button.
                    wDataManager.ExecuteStoredResult("pNet_LoadToolbar", wParams, ref wResults);

                    ToolBarButton wToolButton;
                    Translator wTranslator = new Translator();

                    foreach (DataRow row in wResults.Rows)
                    {
                        wToolButton = new ToolBarButton();
                        wToolButton.ButtonId = row["ButtonId"].ToString();
                        wToolButton.ParentButtonId = row["ParentButtonId"].ToString();
                        wToolButton.Order = Convert.ToInt32(row["Order"]);
                        // Text and tooltip pass through the translator in the Mods area before
                        // they are stored on the button.
                        wToolButton.Text = wTranslator.Translate(row["Text"].ToString(),eTranslation_Areas.Mods);
                        wToolButton.ToolTip = wTranslator.Translate(row["Tooltip"].ToString(), eTranslation_Areas.Mods);
                        wToolButton.TypeId = row["TypeId"].ToString();
                        wToolButton.HideText = Util.ConvertToBoolean(row["HideText"]);
                        wToolButton.CssClass = row["CssClass"].ToString();
                        wToolButton.SQlSentence = row["SQlSentence"].ToString();
                        wToolButton.ProcessName = row["ProcessName"].ToString();
                        wToolButton.TargetId = row["TargetId"].ToString();
                        wToolButton.ReportName = row["ReportName"].ToString();
                        wToolButton.HelpId = row["HelpId"].ToString();
                        wToolButton.SettingId = row["SettingId"].ToString();
                        wToolButton.Disabled = Util.ConvertToBoolean(row["Disabled"]);
                        wToolButton.PositionId = row["PositionId"].ToString();
                        wToolButton.IconClass = row["IconClass"].ToString();
                        wToolButton.ImagePath = row["ImagePath"].ToString();
                        wToolButton.ReportHasParams = Util.ConvertToBoolean(row["ReportHasParams"]);
                        // These columns are optional; when the result set lacks them the button
                        // keeps its field defaults, false for bools and null for strings.
                        if (row.Table.Columns.Contains("ExcludeHist"))
                            wToolButton.ExcludeHist = Util.ConvertToBoolean(row["ExcludeHist"]);
                        if (row.Table.Columns.Contains("SQLEnabledDescrip"))
                            wToolButton.SQLEnabledDescrip = row["SQLEnabledDescrip"].ToString();
                        if (row.Table.Columns.Contains("SQLEnabled"))
                            wToolButton.SQLEnabled = row["SQLEnabled"].ToString();
                        if (row.Table.Columns.Contains("ConnStringId"))
                            wToolButton.ConnStringId = row["ConnStringId"].ToString();

                        // A button disabled in configuration stays disabled; the role check or the
                        // SQL check may disable the others.
                        wToolButton.Disabled = wToolButton.Disabled || _checkToolbarButtonSqlDisable(wToolButton, aUserSecurityConfig, Defaults, Util.ConvertToBoolean(row["ProcessAdminOnly"]));

                        // The bool result is ignored, so a button that the keyed Add rejects is
                        // left out without error.
                        Add(wToolButton);
                    }
                    // Runs only after every row is added, because judging a parent needs the full
                    // set of its children.
                    checkParentButtonsVisibility();
                    // The return still passes through finally, which disposes the table and closes
                    // the configuration connection.
                    return;
                }
                catch (Exception ex)
                {
                    // Any failure while loading, including one raised by the enable check, is
                    // rethrown wrapped with the toolbar name.
                    throw new LocalizedException(ex, "Error Tool bar with Id {0}.", ToolbarName);
                }
                finally
                {
                    wResults.Dispose();
                    wDataManager.Close();
                }
            }
        }

        /// <summary>
        /// Returns true when the button must be disabled. First, a button that runs a process
        /// flagged admin-only is disabled for a non-administrator without touching the database.
        /// Next, a blank ConnStringId means there is no SQL check, and the button stays enabled.
        /// Otherwise SQLEnabled runs on that connection and its result decides.
        /// </summary>
        public static bool _checkToolbarButtonSqlDisable(ToolBarButton toolBarButton, UserSecurityConfig aUserSecurityConfig, KeyValuePairs[] Defaults = null, bool ProcessAdminOnly = false)
        {
            try
            {
                if (!Util.IsBlank(toolBarButton.ProcessName))
                {
                    if (ProcessAdminOnly && !aUserSecurityConfig.IsAdministrator)
                        return true;
                }
                if (Util.IsBlank(toolBarButton.ConnStringId))
                    return false;

                DataManager objectDM = new DataManager(toolBarButton.ConnStringId);
                try
                {
                // Placeholders marked by "{{" are resolved first from the user's default
                // variables, then, only if some remain, from the Defaults pairs. The resolved text
                // is written back onto the button.
                if (toolBarButton.SQLEnabled.Contains("{{"))
                {
                    toolBarButton.SQLEnabled = aUserSecurityConfig.ParseDefaultVars(toolBarButton.SQLEnabled);
                    if (toolBarButton.SQLEnabled.Contains("{{"))
                        toolBarButton.SQLEnabled = aUserSecurityConfig.ParseKeyPairsValues(toolBarButton.SQLEnabled, Defaults);
                }
                // The scalar result decides: "0" or "false" in any letter case disables the
                // button, while a blank result or any other value, such as 1 or "True", leaves it
                // enabled.
                object wDbGetValue = objectDM.GetValue(toolBarButton.SQLEnabled);
                if (!Util.IsBlank(wDbGetValue))
                {
                    if (wDbGetValue.ToString() == "0" || wDbGetValue.ToString().ToLower() == "false")
                        return true;
                }
                return false;
                }
                finally
                {
                    // Closes the per-button connection even when substitution or the query throws.
                    objectDM.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown wrapped with the ButtonId, and _loadToolbar wraps them again
                // with the toolbar name.
                throw new LocalizedException(ex, "Error in CheckSQLEnable ButtonId={0}", toolBarButton.ButtonId);
            }
        }
        /// <summary>
        /// Keys the button by its ButtonId and returns false instead of throwing when the keyed Add
        /// fails.
        /// </summary>
        public bool Add(ToolBarButton aToolBarButton)
        {
            try
            {
                Add(aToolBarButton.ButtonId.ToString(), aToolBarButton);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Replaces the whole content with the dictionary's buttons, keyed by each button's own
        /// ButtonId rather than by the dictionary key. On failure it returns false, leaving only
        /// the buttons added before the failure.
        /// </summary>
        public bool Set(Dictionary<string, ToolBarButton> toolbar)
        {
            try
            {
                Clear();
                foreach (ToolBarButton wButton in toolbar.Values)
                {
                    Add(wButton.ButtonId.ToString(), wButton);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Disables each parent whose children are all disabled, then keeps only enabled buttons.
        /// For example, if A and B both have ParentButtonId "P" and both are disabled, P is
        /// disabled and all three are removed; if B were enabled, P and B would stay. Parent ids
        /// with no matching key are ignored. Each id is checked once, so a parent disabled during
        /// the loop affects its own parent only if that id is visited later.
        /// </summary>
        public void checkParentButtonsVisibility()
        {
            List<string> ParentIds = this.Select(button => button.Value.ParentButtonId).Distinct().ToList();

            foreach(string id in ParentIds)
            {
                if(!this.Where(button => button.Value.ParentButtonId == id).Any(button => !button.Value.Disabled))
                {
                    if (this.ContainsKey(id))
                        this[id].Disabled = true;
                }
            }

            // The enabled buttons are first copied into a new dictionary, because Set clears this
            // collection before refilling it.
            Dictionary<string, ToolBarButton> enabled = this.Where(button => !button.Value.Disabled).ToDictionary(button => button.Key, button => button.Value);

            Set(enabled);
        }

        /// <summary>
        /// Removes by ButtonId and returns false instead of throwing when the keyed Remove fails.
        /// </summary>
        public bool Remove(ToolBarButton aToolBarButton)
        {
            try
            {
                Remove(aToolBarButton.ButtonId.ToString());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Looks the id up among the keys, which are ButtonIds.
        /// </summary>
        public bool Contains(string ButtonId)
        {
            try
            {
                return this.Keys.Contains(ButtonId);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

    }
    /// <summary>
    /// Plain data for one button as _loadToolbar fills it; that loader never sets ObjectName,
    /// ObjectWhere, BagOnly or BagObject.
    /// </summary>
    [Serializable]
    public class ToolBarButton
    {
        public string ButtonId;
        public string ParentButtonId;
        public Int32 Order;
        public string Text;
        public string ToolTip;
        public string TypeId;
        public bool HideText;
        public string CssClass;
        public string SQlSentence;
        public string ProcessName;
        public string TargetId;
        public string ReportName;
        public string HelpId;
        public string SettingId;
        /// <summary>
        /// When true, checkParentButtonsVisibility removes the button from the toolbar.
        /// </summary>
        public bool Disabled;
        public string PositionId;
        public string IconClass;
        public string ImagePath;
        public string ObjectName;
        public string ObjectWhere;
        public bool ReportHasParams;
        public bool BagOnly;
        public string BagObject;
        public string SQLEnabledDescrip;
        /// <summary>
        /// Query whose scalar result enables or disables the button; _checkToolbarButtonSqlDisable
        /// overwrites it with the placeholder-resolved text.
        /// </summary>
        public string SQLEnabled;
        /// <summary>
        /// Connection used for the SQLEnabled query; when blank, that query is never run.
        /// </summary>
        public string ConnStringId;
        public bool ExcludeHist;

        public ToolBarButton()
        {

        }
    }

    /// <summary>
    /// Pairs a toolbar id with its loaded ModuleToolbar.
    /// </summary>
    public class TemplateToolbar
    {
        public string ToolbarId;
        public ModuleToolbar Toolbar;
        public TemplateToolbar()
        {

        }
    }

    [Serializable]
    public class TemplateToolbarCollection : OBRIVIA.Utilities.General.ClassCollection<TemplateToolbar>
    {
        /// <summary>
        /// An entry whose ToolbarId is already present is skipped, and true is still returned;
        /// false comes only from an exception.
        /// </summary>
        public bool Add(TemplateToolbar aTemplateToolbar)
        {
            try
            {
                if (!Contains(aTemplateToolbar.ToolbarId))
                    Add(aTemplateToolbar.ToolbarId, aTemplateToolbar);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes by ToolbarId and returns false instead of throwing on failure.
        /// </summary>
        public bool Remove(TemplateToolbar aTemplateToolbar)
        {
            try
            {
                Remove(aTemplateToolbar.ToolbarId);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Checks the keys, which are ToolbarIds, and returns false on any exception.
        /// </summary>
        public bool Contains(string ToolbarId)
        {
            try
            {
                return this.Keys.Contains(ToolbarId);
            }
            catch
            {
                return false;
            }
        }
    }
}
