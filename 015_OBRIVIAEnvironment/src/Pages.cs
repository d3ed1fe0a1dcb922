/*
 * Loads page definitions from the configuration database into a collection keyed by page name, and
 * attaches each page's modules and each module's events. The three constructors differ only in
 * which filters they pass to _LoadPages: object name with page type, a single page name, or none.
 * _LoadPages reads pages first, then modules, then events, and each later step looks up what the
 * earlier one added, so that order must hold. UserSecurityConfig decides which modules and events
 * are kept. LoadPageTabModules is a separate static path that loads the modules of one tab without
 * building pages or events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.galriTia;
using OBRIVIA.Utilities.General;
using OBRIVIA.Data;
using OBRIVIA.Localization;
using OBRIVIA.Exceptions;
using OBRIVIA.Security;

namespace OBRIVIA.Environment
{
    /// <summary>
    /// Inherits from BaseCollection and adds read-only methods to expose Page objects collection
    /// </summary>
    [Serializable]
    public class Pages : ClassCollection<Page>
    {
        /// <summary>
        /// Initializes a new instance of the Pages class and returns a rowset from the database
        /// with page configurations for a given Page Type and Name.
        /// </summary>        
        /// <param name="ConfDBType">Type of Configuration database.</param>
        /// <param name="ConfConnStr">Configuration database Connection string.</param>
        /// <param name="ObjectName">Object for which all pages are required.</param>
        /// <param name="PageType">Value of the Page Type.</param>
        public Pages(string ConfConnStr, eDBType ConfDBType, UserSecurityConfig UserSecurity, ePageType PageType, string ObjectName)
        {            
            // Filters by object name and page type. The page name is passed as null, which
            // _LoadPages sends as DBNull.
            _LoadPages(ConfConnStr, ConfDBType, PageType, UserSecurity, ObjectName, null);
        }
        /// <summary>
        /// Initializes a new instance of the Pages class and returns a rowset from the database
        /// with page configurations for a Page Name.
        /// </summary>
        /// <param name="ConfConnStr">Configuration database Connection string.</param>
        /// <param name="ConfDBType">Type of Configuration database.</param>
        /// <param name="PageName">Value of the Page Name.</param>
        public Pages(string ConfConnStr, eDBType ConfDBType, UserSecurityConfig UserSecurity, string PageName)
        {            
            // Filters by page name only. The object name is null and the page type is
            // ePageType.Any.
            _LoadPages(ConfConnStr, ConfDBType, ePageType.Any, UserSecurity, null, PageName);
        }
        /// <summary>
        /// Initializes a new instance of the Pages class and returns a rowset from the database
        /// with page configurations for all the Pages.
        /// </summary>
        /// <param name="ConfConnStr">Configuration database Connection string.</param>
        /// <param name="ConfDBType">Type of Configuration database.</param>
        public Pages(string ConfConnStr, eDBType ConfDBType, UserSecurityConfig UserSecurity)
        {            
            // No name filters: both strings are null, so they reach the procedure as DBNull, and
            // the page type is ePageType.Any.
            _LoadPages(ConfConnStr, ConfDBType, ePageType.Any, UserSecurity, null, null);
        }
        /// <summary>
        /// Loads a collection of pages and their modules given a particular page name or object name and type 
        /// if one of the three is passed in. If none is passed in it returns all the pages.
        /// </summary>
        /// <param name="ConfConnStr"></param>
        /// <param name="ConfDBType"></param>
        /// <param name="PageType"></param>
        /// <param name="UserSecurity"></param>
        /// <param name="ObjectName"></param>
        /// <param name="PageName"></param>
        private void _LoadPages(string ConfConnStr, eDBType ConfDBType, ePageType PageType, UserSecurityConfig UserSecurity, string ObjectName, string PageName)
        {
            // Parameters are collected by name for the stored procedure. The dataset receives the
            // three result tables; it is disposed and the data manager is closed in the finally
            // block.
            BaseCollection lParams = new BaseCollection();            
            DataSet lPages = new DataSet();
            DataManager dataManager = new DataManager(ConfConnStr, ConfDBType, 0);
            try
            {
                // A blank filter is sent as DBNull rather than as an empty string, so an omitted
                // value and a given value reach the procedure differently. All three filters
                // follow this pattern.
                if (Util.IsBlank(PageName))
                {
                    lParams.Add("PageName", DBNull.Value);
                }
                else
                { 
                    lParams.Add("PageName", PageName); 
                }
                if (Util.IsBlank(ObjectName))
                {
                    lParams.Add("ObjectName", DBNull.Value);
                }
                else
                {
                    lParams.Add("ObjectName", ObjectName);
                } 
                if (Util.IsBlank(PageType))
                {
                    lParams.Add("PageType", DBNull.Value);
                }
                else
                {
                    lParams.Add("PageType", PageType);
                }

                // The procedure's result sets are named Pages, Modules and Events in that order,
                // and are read by those names below. If the call returns false, nothing is loaded
                // and the collection stays empty without an error.
                if (dataManager.ExecuteStoredResult("pNet_LoadPagesDefinition", lParams, ref lPages, "Pages,Modules,Events"))
                {
                    Page lPage;
                    PageModule lModule;
                    // One translator is shared by every page description, module title and preset
                    // text read below.
                    Translator tl = new Translator();

                    foreach (DataRow lPageRow in lPages.Tables["Pages"].Rows)
                    {
                        lPage = new Page();
                        lPage.PageName = lPageRow["PageName"].ToString();
                        // TypeId is parsed case-insensitively into ePageType. A value that does
                        // not parse throws, and the catch below wraps the exception.
                        lPage.Type = (ePageType)StringEnum.Parse(typeof(ePageType), lPageRow["TypeId"].ToString(), true);
                        lPage.ObjectName = lPageRow["ObjectName"].ToString();
                        lPage.InterfaceName = lPageRow["InterfaceName"].ToString();
                        lPage.LayoutName = lPageRow["LayoutName"].ToString();
                        lPage.Name = lPageRow["Name"].ToString();
                        lPage.IconCssClass = lPageRow["CSSClass"].ToString();
                        lPage.IconName = lPageRow["IconName"].ToString();
                        // Descrip is stored translated for display, and the untranslated text is
                        // kept in OriginalDescrip.
                        lPage.Descrip = tl.Translate(lPageRow["Descrip"].ToString(), eTranslation_Areas.Page);
                        lPage.OriginalDescrip = lPageRow["Descrip"].ToString();
                        lPage.UrlRewrite = lPageRow["UrlRewrite"].ToString();
                        lPage.ScriptActive = Util.ConvertToBoolean(lPageRow["ScriptActive"]);
                        // Script is read only when ScriptActive is true; otherwise the page keeps
                        // its default Script.
                        if (lPage.ScriptActive)
                        {
                            lPage.Script = lPageRow["Script"].ToString();
                        } 
                        lPage.Style = lPageRow["Style"].ToString();                        
                        lPage.Generic = Util.ConvertToBoolean(lPageRow["Generic"]);
                        // Convert.ToInt32 throws on DBNull, so a page row without a
                        // RefreshInterval ends the whole load through the catch.
                        lPage.RefreshInterval = Convert.ToInt32(lPageRow["RefreshInterval"]);
                        lPage.BodyCssClass = lPageRow["BodyCssClass"].ToString();
                        lPage.LayoutTemplate = lPageRow["LayoutTemplate"].ToString();

                        // The Boolean result of Add is not checked. A page that fails to add is
                        // dropped, and its modules and events are then skipped because Contains
                        // does not find its name.
                        Add(lPage);
                    }
                    foreach (DataRow lModuleRow in lPages.Tables["Modules"].Rows)
                    {
                        // A module with a blank TabName always passes this test. One with a
                        // TabName passes only if UserSecurity allows that tab: TabName "" passes,
                        // while TabName "Main" needs CanViewModule("Main") to be true.
                        if (!Util.IsBlank(lModuleRow["TabName"].ToString()) && UserSecurity.CanViewModule(lModuleRow["TabName"].ToString()) || Util.IsBlank(lModuleRow["TabName"].ToString()))
                        {
                            lModule = new PageModule();
                            lModule.PageName = lModuleRow["PageName"].ToString();
                            lModule.ModuleName = lModuleRow["ModuleName"].ToString();
                            lModule.LayoutPositionId = lModuleRow["LayoutPositionId"].ToString();
                            lModule.RelationWhere = lModuleRow["RelationWhere"].ToString();
                            lModule.SQLEnabled = lModuleRow["SqlEnabled"].ToString();
                            // The next WHERE is necessary to work with old V5 Objects. There are some without the ConnStringID field
                            if (lModuleRow.Table.Columns.Contains("ConnStringID")) { lModule.ConnStringID = lModuleRow["ConnStringID"].ToString(); }
                            // The next WHERE is necessary to work with old V5 Objects. There are some without the ManualInit field
                            if (lModuleRow.Table.Columns.Contains("ManualInit")) { lModule.ManualInit = Util.ConvertToBoolean(lModuleRow["ManualInit"]); }
                            lModule.ContainerTemplate = lModuleRow["ContainerTemplate"].ToString();
                            lModule.ContainerClass = lModuleRow["ContainerClass"].ToString();
                            lModule.WebComponent = lModuleRow["WebComponent"].ToString();
                            lModule.Title = tl.Translate(lModuleRow["Title"].ToString(), eTranslation_Areas.Module);
                            lModule.CanCollapse = Util.ConvertToBoolean(lModuleRow["CollapsibleButton"]);
                            lModule.CanEnlarge = Util.ConvertToBoolean(lModuleRow["FullscreenButton"]);
                            lModule.CanRefresh = Util.ConvertToBoolean(lModuleRow["RefreshButton"]);
                            lModule.IconName = lModuleRow["IconName"].ToString();
                            lModule.IconClass = lModuleRow["IconCSSClass"].ToString();
                            lModule.IconImage = lModuleRow["IconImagePath"].ToString();
                            lModule.Params = lModuleRow["Params"].ToString();
                            lModule.Order = Convert.ToInt32(lModuleRow["Order"]); 
                            lModule.HeaderClass = lModuleRow["HeaderClass"].ToString();
                            lModule.ModuleClass = lModuleRow["ModuleClass"].ToString();
                            lModule.TabName = lModuleRow["TabName"].ToString();
                            // TabOrder is set only when the column has a value; otherwise the
                            // module keeps its default order.
                            if (!Util.IsBlank(lModuleRow["TabOrder"])) { lModule.TabOrder = Convert.ToInt32(lModuleRow["TabOrder"]); }
                            lModule.JSAfterLoad = lModuleRow["JSAfterLoad"].ToString();
                            lModule.ShowWhenNew = Util.ConvertToBoolean(lModuleRow["ShowWhenNew"]);
                            lModule.ModuleObjectName = lModuleRow["ObjectName"].ToString();
                            // These optional columns are read only when the result set has them,
                            // so result sets without them still load.
                            if (lModuleRow.Table.Columns.Contains("PresetName")) { lModule.PresetName = lModuleRow["PresetName"].ToString(); }
                            if (lModuleRow.Table.Columns.Contains("PresetText")) { lModule.PresetText = tl.Translate(lModuleRow["PresetText"].ToString(), eTranslation_Areas.ModuleToolbar); }
                            if (lModuleRow.Table.Columns.Contains("PresetIconName")) { lModule.PresetIcon = lModuleRow["PresetIconName"].ToString(); }
                            // Convert.ToBoolean is used here, so a DBNull RemovePreset throws. The
                            // ModuleViewers and Active flags below are skipped when blank and keep
                            // their defaults.
                            if (lModuleRow.Table.Columns.Contains("RemovePreset")) { lModule.RemovePreset = Convert.ToBoolean(lModuleRow["RemovePreset"]); }
                            // HTMLInit goes through TranslateMarker rather than Translate.
                            // LoadPageTabModules stores it untranslated.
                            if (lModuleRow.Table.Columns.Contains("HTMLInit")) { lModule.HTMLInit = tl.TranslateMarker(lModuleRow["HTMLInit"].ToString()); }
                            if (lModuleRow.Table.Columns.Contains("ModuleViewers") && !Util.IsBlank(lModuleRow["ModuleViewers"])) { lModule.ModuleViewers = Util.ConvertToBoolean(lModuleRow["ModuleViewers"]); }
                            if (lModuleRow.Table.Columns.Contains("Active") && !Util.IsBlank(lModuleRow["Active"]))  { lModule.Active = Util.ConvertToBoolean(lModuleRow["Active"]);  } 
                            
                            // The list must exist before the events loop, which appends property
                            // names to it for Edit pages.
                            lModule.PropsEventDependant = new System.Collections.ArrayList(); 

                            if (lModuleRow.Table.Columns.Contains("Skeleton") && !Util.IsBlank(lModuleRow["Skeleton"]))  { lModule.Skeleton = lModuleRow["Skeleton"].ToString();  } 

                            // A module is attached only if its page was loaded above and the user
                            // may view the module name itself, which is a second check after the
                            // tab test.
                            if (Contains(lModule.PageName.ToString())  && UserSecurity.CanViewModule(lModule.ModuleName))
                            {
                                // Modules are keyed by ModuleName within their page.
                                this[lModule.PageName.ToString()].Modules.Add(lModule.ModuleName, lModule);
                            }
                        }
                    }

                    // Events are processed after all modules, so each event can find its module in
                    // the page's Modules.
                    foreach (DataRow lEvents in lPages.Tables["Events"].Rows)
                    {
                        ModuleEvent lEvent = new ModuleEvent();
                        lEvent.PageName = lEvents["PageName"].ToString();
                        lEvent.ModuleName = lEvents["ModuleName"].ToString();
                        lEvent.ModuleEventId = lEvents["ModuleEventId"].ToString();
                        lEvent.EventClass = lEvents["EventClass"].ToString();
                        lEvent.EventType = lEvents["EventType"].ToString();
                        lEvent.EventAction = lEvents["EventAction"].ToString();
                        lEvent.ProcessName = lEvents["ProcessName"].ToString();
                        lEvent.ObjectFilter = lEvents["ObjectFilter"].ToString();
                        lEvent.PropertyFilter = lEvents["PropertyFilter"].ToString();
                        lEvent.ProcessFilter = lEvents["ProcessFilter"].ToString();
                        lEvent.ModuleFilter = lEvents["ModuleFilter"].ToString();
                        lEvent.PageFilter = lEvents["PageFilter"].ToString();
                        lEvent.MethodFilter = lEvents["MethodFilter"].ToString();

                        // Events of pages that were not loaded, or of modules the user cannot
                        // view, are skipped.
                        if (Contains(lEvent.PageName.ToString()) && UserSecurity.CanViewModule(lEvent.ModuleName))
                        {
                            this[lEvent.PageName.ToString()].Modules.TryGetValue(lEvent.ModuleName, out PageModule lEventModule);
                            // TryGetValue leaves null when the module was filtered out above, for
                            // example by the tab permission test, so the event is skipped.
                            if (lEventModule == null) continue;
                            // Events are keyed by ModuleEventId within their module.
                            lEventModule.Events.Add(lEvent.ModuleEventId, lEvent);
                            
                            // On Edit pages, a property "changed" event adds its PropertyFilter to
                            // the module's PropsEventDependant list. The comparisons are
                            // case-sensitive, so "Property" would not match.
                            if (this[lEvent.PageName.ToString()].Type == ePageType.Edit && lEvent.EventClass == "property" && lEvent.EventType == "changed")
                            {
                                lEventModule.PropsEventDependant.Add(lEvent.PropertyFilter);
                            }
                        }
                    }
                }
                // Returning inside try still runs the finally block.
                return;
            }
            catch (Exception e)
            {                    
                // Any failure while building parameters, calling the procedure or reading rows is
                // rethrown as a LocalizedException that wraps the original exception.
                throw new LocalizedException(e, "Error Loading Pages And Modules.");
            }
            finally
            {
                // Runs on success and on failure, so the dataset is released and the data manager
                // closed either way.
                lPages.Dispose();
                dataManager.Close();
            }
        }
        
        /// <summary>
        /// Loads the modules of a single tab into a new PageModules keyed by module name. Unlike
        /// _LoadPages, it reads no pages or events, leaves PropsEventDependant unset, skips preset
        /// text and icon, and filters only by CanViewModule on the module name.
        /// </summary>
        public static PageModules LoadPageTabModules(string ConfConnStr, eDBType ConfDBType, string TabName, UserSecurityConfig UserSecurity)
        {
            BaseCollection lParams = new BaseCollection();
            DataSet lPages = new DataSet();
            DataManager dataManager = new DataManager(ConfConnStr, ConfDBType, 0);
            
            PageModules LPageModules = new PageModules();
            try
            {
                // TabName is passed as given, with no DBNull substitution for a blank value.
                lParams.Add("TabName", TabName);
                

                // Only a Modules result set is read. If the call returns false, the empty
                // collection is returned.
                if (dataManager.ExecuteStoredResult("pNet_LoadTabDefinition", lParams, ref lPages, "Modules"))
                {
                    PageModule lModule;
                    Translator tl = new Translator();

                    foreach (DataRow lModuleRow in lPages.Tables["Modules"].Rows)
                    {
                        lModule = new PageModule();
                        lModule.PageName = lModuleRow["PageName"].ToString();
                        lModule.ModuleName = lModuleRow["ModuleName"].ToString();
                        lModule.LayoutPositionId = lModuleRow["LayoutPositionId"].ToString();
                        lModule.RelationWhere = lModuleRow["RelationWhere"].ToString();
                        lModule.SQLEnabled = lModuleRow["SqlEnabled"].ToString();
                        lModule.ContainerTemplate = lModuleRow["ContainerTemplate"].ToString();
                        lModule.ContainerClass = lModuleRow["ContainerClass"].ToString();
                        lModule.WebComponent = lModuleRow["WebComponent"].ToString();
                        lModule.Title = tl.Translate(lModuleRow["Title"].ToString(), eTranslation_Areas.Module);
                        lModule.CanCollapse = Util.ConvertToBoolean(lModuleRow["CollapsibleButton"]);
                        lModule.CanEnlarge = Util.ConvertToBoolean(lModuleRow["FullscreenButton"]);
                        lModule.CanRefresh = Util.ConvertToBoolean(lModuleRow["RefreshButton"]);
                        lModule.IconName = lModuleRow["IconName"].ToString();
                        lModule.IconClass = lModuleRow["IconCSSClass"].ToString();
                        lModule.IconImage = lModuleRow["IconImagePath"].ToString();
                        lModule.Params = lModuleRow["Params"].ToString();
                        lModule.Order = Convert.ToInt32(lModuleRow["Order"]);
                        lModule.HeaderClass = lModuleRow["HeaderClass"].ToString();
                        lModule.ModuleClass = lModuleRow["ModuleClass"].ToString();
                        lModule.TabName = lModuleRow["TabName"].ToString();
                        if (!Util.IsBlank(lModuleRow["TabOrder"])) { lModule.TabOrder = Convert.ToInt32(lModuleRow["TabOrder"]); }
                        lModule.JSAfterLoad = lModuleRow["JSAfterLoad"].ToString();
                        lModule.ShowWhenNew = Util.ConvertToBoolean(lModuleRow["ShowWhenNew"]);
                        lModule.ModuleObjectName = lModuleRow["ObjectName"].ToString();
                        if (lModuleRow.Table.Columns.Contains("PresetName")) { lModule.PresetName = lModuleRow["PresetName"].ToString(); }
                        if (lModuleRow.Table.Columns.Contains("RemovePreset")) { lModule.RemovePreset = Convert.ToBoolean(lModuleRow["RemovePreset"]); }
                        if (lModuleRow.Table.Columns.Contains("ManualInit")) { lModule.ManualInit = Util.ConvertToBoolean(lModuleRow["ManualInit"]); }
                        if (lModuleRow.Table.Columns.Contains("HTMLInit")) { lModule.HTMLInit = lModuleRow["HTMLInit"].ToString();  }
                        if (lModuleRow.Table.Columns.Contains("ModuleViewers") && !Util.IsBlank(lModuleRow["ModuleViewers"])) { lModule.ModuleViewers = Util.ConvertToBoolean(lModuleRow["ModuleViewers"]); }
                        if (lModuleRow.Table.Columns.Contains("Active") && !Util.IsBlank(lModuleRow["Active"])) { lModule.Active = Util.ConvertToBoolean(lModuleRow["Active"]); }
                        // The next WHERE is necessary to work with old V5 Objects. There are some without the ConnStringID field
                        if (lModuleRow.Table.Columns.Contains("ConnStringID")) { lModule.ConnStringID = lModuleRow["ConnStringID"].ToString(); }
                        // The only permission check here is on the module name, not on the tab.
                        if (UserSecurity.CanViewModule(lModule.ModuleName))
                        {
                            LPageModules.Add(lModule.ModuleName, lModule);
                        }
                    }
                }
                // Returned from inside try; the finally block still disposes the dataset and
                // closes the manager before the caller receives the result.
                return LPageModules;
            }
            catch (Exception e)
            {
                // Failures are rethrown wrapped in a LocalizedException, so the caller gets no
                // partial collection.
                throw new LocalizedException(e, "Error Loading Tab Modules.");
            }
            finally
            {
                lPages.Dispose();
                dataManager.Close();
            }
        }

        /// <summary>
        /// Adds a Page object to the collection
        /// </summary>
        /// <param name="Page">Page Object</param>
        /// <returns></returns>
        public bool Add(Page Page)
        {
            
            // Adds the page under its PageName. Any exception, including the one raised by a null
            // Page or a null PageName, is caught and reported as false instead of propagating.
            try
            {
                // The two-argument call goes to the keyed Add of the base collection, not back to
                // this method.
                this.Add(Page.PageName.ToString(), Page);
                return true;
            }
            catch (Exception)
            {
                
                return false;
            }
        }
        /// <summary>
        /// Removes a Page object to the collection
        /// </summary>
        /// <param name="Page">Page Object</param>
        /// <returns></returns>
        public bool Remove(Page Page)
        {
            try
            {
                // Removes by PageName. Any exception, including one from a null Page, is turned
                // into false.
                this.Remove(Page.PageName.ToString());
                return true;
            }
            catch (Exception)
            {

                return false;
            }

        }
        /// <summary>
        /// Returns true if a Page is found in the collection
        /// </summary>
        /// <param name="PageName">Page Object</param>
        /// <returns></returns>
        public bool Contains(string PageName)
        {
            try
            {
                // Looks the name up among the collection's keys, which are the PageName strings
                // used by Add. Any exception yields false.
                return this.Keys.Contains(PageName);
            }
            catch (Exception)
            {

                return false;
            }

        }

    }
}
