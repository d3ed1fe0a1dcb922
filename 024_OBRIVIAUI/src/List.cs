using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Filtering;
using OBRIVIA.galriTia;
using OBRIVIA.galtaVex;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    public class List
    {
        #region Methods

        #region GetList
        /// <summary>
        /// Builds a full list model with dynamic columns, filtering, sorting, paging, templates, group toolbars, and
        /// collection presets from a module definition or explicit collection parameters.
        /// </summary>
        /// <remarks>When a module name and page name are supplied, the method resolves list settings from
        /// the module configuration; a template defined in the module overrides the template and view requested by the
        /// caller. Encrypted <c>ObjectWhere</c> and <c>AdditionalWhere</c> values are decrypted before use and error
        /// metadata are logged before a localized exception is thrown.</remarks>
        /// <param name="ObjectName">The collection or object name used to resolve the list columns and rows.</param>
        /// <param name="ObjectWhere">An SQL filter that is combined with any preset or search filters.</param>
        /// <param name="ModuleName">An optional module name used to load the list configuration from <c>sysModules</c>.</param>
        /// <param name="PageName">An optional page name used together with <paramref name="ModuleName"/> to resolve the module configuration.</param>
        /// <param name="Page">The current page number.</param>
        /// <param name="OrderInfo">The sorting instructions that control the order of the returned rows.</param>
        /// <param name="AdditionalWhere">An additional SQL filter that is applied to the list query.</param>
        /// <param name="Mode">The list mode; <c>edit</c> builds an editable list.</param>
        /// <param name="SearchId">The saved search identifier that supplies generic filter values.</param>
        /// <param name="FilterValues">The filter criteria used to build the search WHERE clause.</param>
        /// <param name="TemplateId">The template identifier to use when building the list.</param>
        /// <param name="ViewId">The view identifier to use when building the list.</param>
        /// <param name="PageSize">The page size to use; when omitted, the profile default or module page size is used.</param>
        /// <param name="PresetId">The collection preset identifier whose filter is applied.</param>
        /// <param name="GroupsInfo">The group configuration that drives grouped list generation.</param>
        /// <param name="Defaults">Default key/value pairs used to populate parameter placeholders.</param>
        /// <returns>A <see cref="ListHelper"/> instance that contains the list template, rows, properties, pager, filters,
        /// searches, viewers, and related UI metadata for rendering the list.</returns>
        public static ListHelper GetList(string ObjectName, string ObjectWhere, string ModuleName, string PageName, int Page, List<PropertyOrder> OrderInfo, string AdditionalWhere, string Mode, object SearchId, bradeVik.filterHelper[] FilterValues, string TemplateId, string ViewId, int? PageSize = null, string PresetId = null, Dictionary<string, ListControllerModel.TemplateGroup> GroupsInfo = null, KeyValuePairs[] Defaults = null)
        {
            try
            {
                Encryption cryptography = new Encryption();
                //Decrypt object Where if it is encrypted
                if (!Util.IsBlank(ObjectWhere) && cryptography.IsEncrypted(ObjectWhere))
                {
                    ObjectWhere = cryptography.DeCrypt(ObjectWhere);
                }
                //Decrypt addwhere if it is encrypted
                if (!Util.IsBlank(AdditionalWhere) && cryptography.IsEncrypted(AdditionalWhere))
                {
                    AdditionalWhere = cryptography.DeCrypt(AdditionalWhere);
                }

                //Load module data if ModuleName and pagename is specified
                ModuleDefinition module = Utils.GetModuleInfo(ref ObjectName, ref ObjectWhere, ModuleName, PageName, Defaults);

                // A template defined in the module overrides the caller's template and clears the
                // view, so the module choice always wins.
                if (!Util.IsBlank(module.TemplateId))
                {
                    TemplateId = module.TemplateId;
                    ViewId = "";
                }

                // These copies accumulate preset and search filters, while ObjectWhere keeps the
                // value resolved by the module for the viewers lookup and error logging.
                string _objectName = ObjectName;
                string _objectWhere = ObjectWhere;
                string PresetFilter = "";
                EntityCollection objCollection = null;

                //Collection preset filter
                if (!Util.IsBlank(PresetId))
                {
                    if (!Util.IsBlank(ObjectName))
                    {
                        // This collection is built without a filter only to resolve the child
                        // object name that presets are stored under.
                        objCollection = new EntityCollection(_objectName,
                            null, GlobalVars.ConfToken);
                        PresetFilter =
                            (new EntityObject("sysObjectPreset",
                    "presetName = " + SQLUtilities.FormatField(typeof(string),
                         PresetId, eDBType.Unknown,
                         true, true, "")
                         + " and ObjectName = " +
                             SQLUtilities.FormatField(typeof(string),
                              objCollection.ChildConfiguration.ObjectName,
                              eDBType.Unknown, true, true, ""), GlobalVars.ConfToken)["Filter"]).ToString();
                        // Placeholders are resolved in two passes, user default variables first
                        // and then the caller's Defaults key pairs.
                        if (PresetFilter.Contains("{{"))
                        {
                            PresetFilter = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(PresetFilter);
                            PresetFilter = GlobalVars.ConfToken.UserSecurity.ParseKeyPairsValues(PresetFilter, Defaults);
                        }
                        if (!Util.IsBlank(PresetFilter))
                        {
                            if (Util.IsBlank(_objectWhere))
                            {
                                _objectWhere = PresetFilter;
                            }
                            else
                            {
                                // Each side is parenthesised so an OR inside either filter cannot
                                // bind across the AND; "a=1 or b=2" with preset "c=3" gives "(a=1
                                // or b=2) and (c=3)".
                                _objectWhere = "(" + _objectWhere + ") and (" + PresetFilter + ")";
                            }
                        }
                    }
                }

                //Search filter with user filter values
                if (!Util.IsBlank(SearchId) && FilterValues != null)
                {
                    EntityObject objSearch = new EntityObject("sysGenericSearch",
                        "SearchId = " + SQLUtilities.FormatField(typeof(string),
                         SearchId, eDBType.Unknown, true, true, ""), GlobalVars.ConfToken);
                    // PresetFilter is reused here, so the preset condition has already been merged
                    // into _objectWhere; object filter W, preset P and search S end up as "((W)
                    // and (P)) and (S)".
                    PresetFilter = Search.GetSearchWhere(Convert.ToString(SearchId),
                        objSearch["Type"].ToString(), FilterValues, _objectName,
                        GlobalVars.ConfToken.UserSecurity.UserId);
                    if (!Util.IsBlank(PresetFilter))
                    {
                        if (Util.IsBlank(_objectWhere))
                        {
                            _objectWhere = PresetFilter;
                        }
                        else
                        {
                            _objectWhere = "(" + _objectWhere + ") and (" + PresetFilter + ")";
                        }
                    }
                }

                //PageSize Definition
                if (PageSize == null)
                {
                    PageSize = GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().DefaultPageSize;
                    if (module.PageSize > 0)
                    {
                        //Module has a define pages size
                        PageSize = module.PageSize;
                    }
                }

                //Instantiate ListHelper object to contain the lists with templates and remove keys attached for security management
                ListHelper returnObjects = new ListHelper();
                //Instantiate a collection based on _objectName
                EntityCollection collection = null;
                if (!Util.IsBlank(_objectName))
                {
                    // Only configurations marked as collections get an EntityCollection; for a
                    // plain object or a blank name, collection stays null.
                    if (GlobalVars.ConfToken.ObjectsConfiguration[_objectName].IsCollection)
                    {
                        collection = new EntityCollection(_objectName, _objectWhere, GlobalVars.ConfToken);
                        DataManager newdm = new DataManager(collection.Configuration.ConnStringId, false);

                        // Template and view lists are filled only when the module has no template,
                        // so a module template is never checked against the list below.
                        if (Util.IsBlank(module.TemplateId))
                        {
                            returnObjects.TemplateList = collection.GetBasicTemplateList("list");
                            returnObjects.ViewList = collection.GetBasicViewList();
                        }

                    }
                }

                if (returnObjects != null)
                {
                    // A requested template unknown to the collection is dropped so the default
                    // list template is used; the check is skipped when both lists are empty.
                    if (returnObjects.TemplateList.Count > 0 || returnObjects.ViewList.Count > 0)
                    {
                        if (!Util.IsBlank(TemplateId))
                        {
                            if (!returnObjects.TemplateList.ContainsKey(TemplateId))
                            {
                                TemplateId = "";
                            }
                        }
                    }
                }

                // "generic" is the id given to the synthesized default grid below, so a client
                // sending it back gets the default template path.
                if (TemplateId == "generic")
                {
                    TemplateId = "";
                }

                //Load dm template or module template
                if (Mode == "edit")
                {
                    // Edit mode loads list values for every property so the editable grid has its
                    // lookup options, and passes the collection's insert, update and delete rights
                    // to the client.
                    returnObjects.Template = collection.GetDefaultEditListTemplate(Page, Convert.ToInt32(PageSize), AdditionalWhere, OrderInfo, "");

                    foreach (ObjectProperty properties in collection.Properties().Values)
                    {
                        properties.LoadListvalues(GlobalVars.ConfToken);
                    }
                    returnObjects.Properties = collection.Properties();
                    returnObjects.CanInsert = collection.CanInsert;
                    returnObjects.CanUpdate = collection.CanUpdate;
                    returnObjects.CanDelete = collection.CanDelete;
                }
                else
                {
                    //Get template from software dinamic template if sqlsentence is blank
                    if (Util.IsBlank(module.SQLSentence))
                    {
                        if (Util.IsBlank(TemplateId))
                        {
                            if (Util.IsBlank(ViewId))
                            {

                                if (!Util.IsBlank(module.TemplateId))
                                {
                                    // Get collection with TemplateId defined in a module
                                    returnObjects.Template = collection.GetTemplate(module.TemplateId, false, ref OrderInfo, Page, Convert.ToInt32(PageSize), AdditionalWhere, GroupsInfo);
                                }
                                else
                                {
                                    //Get Default list for ObjectName
                                    returnObjects.Template = collection.GetTemplateType("list", Page, Convert.ToInt32(PageSize), AdditionalWhere, OrderInfo, null, false, GroupsInfo, Defaults);
                                }
                            }
                            else
                            {
                                returnObjects.Template = collection.GetTemplateType("list", Page, Convert.ToInt32(PageSize), AdditionalWhere, OrderInfo, ViewId, false, GroupsInfo, Defaults);
                            }
                        }
                        else
                        {
                            //Get collection with TemplateId specified
                            if (collection == null)
                            {
                                throw new LocalizedException("ObjectName field in module must contains a collection", LocalizedException.SeverityTypes.High);
                            }
                            returnObjects.Template = collection.GetTemplate(TemplateId, false, ref OrderInfo, Page, Convert.ToInt32(PageSize), AdditionalWhere, GroupsInfo, Defaults);
                        }
                    }
                    else
                    {
                        //Get raw template from sysModule
                        if (Util.IsBlank(module.ConnStringID))
                        {
                            // GetData resolves the connection by this id, so raw SQL cannot run
                            // without it.
                            throw new LocalizedException("Module ConnStringID can not be blank", LocalizedException.SeverityTypes.High);
                        }
                        Encryption cryp = new Encryption();
                        string modSQLsentence = module.SQLSentence;
                        if (!Util.IsBlank(AdditionalWhere))
                        {
                            // AdditionalWhere is always appended to the raw sentence; the object
                            // filter is added only for flx-sqllist modules that also name an
                            // object.
                            modSQLsentence = modSQLsentence.AddWhere(AdditionalWhere, true);
                        }
                        if (module.TypeId.ToLower() == "flx-sqllist" && !Util.IsBlank(_objectWhere) && !Util.IsBlank(_objectName))
                        {
                            modSQLsentence = modSQLsentence.AddWhere(_objectWhere, true);
                        }

                        if (Util.IsBlank(module.TemplateId))
                        {
                            if (Util.IsBlank(module.HTMLText))
                            {
                                // Without a collection a grid is synthesized from the
                                // environment's default list template and flagged IsDefaultGrid,
                                // which later decides key removal.
                                if (collection == null)
                                {
                                    DefaultTemplate defaulttemplate = GlobalVars.ConfToken.EnvironmentSettings.DefaultTemplates["list"];
                                    Template final = new Template();
                                    final.PageSize = PageSize.Value;
                                    final.Id = "generic";
                                    final.TemplateType = defaulttemplate.TemplateType;
                                    final.Body = defaulttemplate.Body;
                                    final.Header = defaulttemplate.Header;
                                    final.Footer = defaulttemplate.Footer;
                                    final.Description = defaulttemplate.Description;
                                    final.IsDefaultGrid = true;
                                    returnObjects.Template = final;

                                    // GetData takes the sentence by ref, so any ORDER BY it
                                    // appends ends up in the encrypted TableSQL below, and later
                                    // paging through GetPageList and GetCount reuses the sorted
                                    // sentence.
                                    DataTable modSqlDataTable = GetData(ref modSQLsentence, module.ConnStringID, Page, Convert.ToInt32(PageSize), OrderInfo);
                                    returnObjects.Template.TableColumns = ColumnUtils.TranslateColumnNames(ObjectName, modSqlDataTable, GlobalVars.ConfToken);

                                    returnObjects.Template.TableData = modSqlDataTable.DataTableToList(GlobalVars.ConfToken);
                                    // The sentence is returned encrypted; GetPageList and GetCount
                                    // decrypt it to fetch further pages and the row count.
                                    returnObjects.Template.TableSQL = cryp.Encrypt(modSQLsentence);
                                }
                                else
                                {
                                    // The collection template supplies layout only; its columns
                                    // and rows are replaced with the results of the module SQL.
                                    returnObjects.Template = collection.GetTemplateType("list", Page, Convert.ToInt32(PageSize), AdditionalWhere, OrderInfo, "", true, null, Defaults);

                                    DataTable modSqlDataTable = GetData(ref modSQLsentence, module.ConnStringID, Page, Convert.ToInt32(PageSize), OrderInfo);
                                    returnObjects.Template.TableColumns = ColumnUtils.TranslateColumnNames(ObjectName, modSqlDataTable, GlobalVars.ConfToken);

                                    returnObjects.Template.TableData = modSqlDataTable.DataTableToList(GlobalVars.ConfToken);
                                    returnObjects.Template.TableSQL = cryp.Encrypt(modSQLsentence);
                                }
                            }
                            else
                            {
                                DataTable modSqlDataTable = GetData(ref modSQLsentence, module.ConnStringID, Page, Convert.ToInt32(PageSize), OrderInfo);

                                // Module HTML text becomes an htmlmodule template whose header,
                                // footer, empty text, script and CSS all come from the module.
                                returnObjects.Template = new Template
                                {
                                    Body = module.HTMLText,
                                    TemplateType = "htmlmodule",
                                    Header = module.Header,
                                    Footer = module.Footer,
                                    Empty = module.Empty,
                                    ScriptText = module.ScriptText,
                                    CSSText = module.CssText,
                                    TableData = modSqlDataTable.DataTableToList(GlobalVars.ConfToken),
                                    TableColumns = ColumnUtils.TranslateColumnNames(ObjectName, modSqlDataTable, GlobalVars.ConfToken),
                                    TableSQL = cryp.Encrypt(modSQLsentence)
                                };
                            }
                        }
                        else
                        {
                            //Get raw template by TemplateId
                            // For list using custom sentence use template from database
                            if (collection == null)
                            {
                                throw new LocalizedException("ObjectName field in module must contains a collection", LocalizedException.SeverityTypes.High);
                            }

                            //Get collection with TemplateId defined in a module
                            returnObjects.Template = collection.GetTemplate(module.TemplateId, true, ref OrderInfo, Page, Convert.ToInt32(PageSize), AdditionalWhere);

                            DataTable modSqlDataTable = GetData(ref modSQLsentence, module.ConnStringID, Page, Convert.ToInt32(PageSize), OrderInfo);
                            returnObjects.Template.TableColumns = ColumnUtils.TranslateColumnNames(ObjectName, modSqlDataTable, GlobalVars.ConfToken);

                            returnObjects.Template.TableData = modSqlDataTable.DataTableToList(GlobalVars.ConfToken);
                            returnObjects.Template.TableSQL = cryp.Encrypt(modSQLsentence);
                        }

                        // In every raw SQL branch, page size, object name and description are
                        // taken from the module and override the template's own values.
                        returnObjects.Template.PageSize = Convert.ToInt32(PageSize);
                        returnObjects.Template.ObjectName = module.ObjectName;
                        returnObjects.Template.Description = module.Descrip;

                    }
                }

                //Get allowed Filters for ObjectName
                returnObjects.SearchSettings = Util.IsBlank(_objectName) ? new SearchSettingsCollection() : LoadFilters(_objectName);
                //Get saved user searches for this collection
                returnObjects.SavedSearches = LoadUserSavedSearches(_objectName);
                //objects where to have
                returnObjects.Pager = module.Pager;
                // Toolbars, row buttons and presets all need a collection; presets load only when
                // the module defines a toolbar, and only the main toolbar receives Defaults.
                if (module.Toolbar != null && collection != null)
                {
                    returnObjects.Buttons = collection.GetToolBar(module.Toolbar, Defaults);
                }

                if (module.GridBar != null && collection != null)
                {
                    returnObjects.RowButtons = collection.GetToolBar(module.GridBar, null);
                }

                if (module.Toolbar != null && collection != null)
                {
                    returnObjects.Presets = LoadPresets(collection);
                }

                if (returnObjects.Template != null && collection != null)
                {
                    // Toolbar tokens inside the chosen template are resolved against the
                    // collection.
                    returnObjects.TemplateToolbarCollection = ParseToolbars(returnObjects.Template, collection);
                }

                returnObjects.ObjectName = _objectName;
                if (returnObjects.Buttons != null && module.TypeId.ToLower() == "flx-sqllist" && Util.IsBlank(returnObjects.ObjectName))
                {
                    //Delete filter button
                    foreach (ToolBarButton t in returnObjects.Buttons.Values)
                    {
                        if (t.TypeId == "Filter")
                        {
                            returnObjects.Buttons.Remove(t);
                            break;
                        }
                    }
                }
                // The returned filter is the combined object filter whenever it is present;
                // AdditionalWhere is returned only when the object filter is blank.
                if (!Util.IsBlank(AdditionalWhere) && !Util.IsBlank(_objectWhere))
                {
                    returnObjects.ObjectWhere = _objectWhere;
                }
                else if (!Util.IsBlank(AdditionalWhere))
                {
                    returnObjects.ObjectWhere = AdditionalWhere;
                }
                else
                {
                    returnObjects.ObjectWhere = _objectWhere;
                }

                returnObjects.Title = module.Title;
                Translator translator = new Translator();
                if (collection != null)
                {
                    // A collection's translated description replaces the module title.
                    returnObjects.Title = translator.Translate(collection.Description, eTranslation_Areas.Users);
                }
                returnObjects.Searcher = module.Searcher;
                //if have a valid collection set remove keys true
                if (!Util.IsBlank(_objectName))
                {
                    // Every row gets its _ObjectName, _ObjectWhere, _OT and _guid entries, and key
                    // columns are stripped only from the synthesized default grid.
                    returnObjects.Template.TableData = SetTableDataKeys(returnObjects.Template.TableData, _objectName, returnObjects.Template.IsDefaultGrid);
                    returnObjects.Template.RemoveKeys = returnObjects.Template.IsDefaultGrid;
                    if (GlobalVars.ConfToken.ObjectsConfiguration[_objectName].IsCollection)
                    {
                        // Collections report their default child as the child object; a plain
                        // object reports itself.
                        returnObjects.ChildObjectName = GlobalVars.ConfToken.ObjectsConfiguration[_objectName].DefaultChild;
                    }
                    else
                    {
                        returnObjects.ChildObjectName = _objectName;
                    }
                }
                if (!Util.IsBlank(module))
                {
                    if (module.ModuleViewers) //registrar visitas y tomar los visitantes actuales
                    {
                        // Viewers are registered against the module-resolved filter, not the
                        // preset or search filtered one.
                        BaseCollection viewers = OBRIVIA.UI.Page.GetSetModuleViewers(GlobalVars.ConfToken.UserSecurity.UserId,
                            ModuleName, ObjectName, ObjectWhere, false);

                        returnObjects.CurrentViewers = new BaseCollection();
                        returnObjects.CurrentViewers = viewers;

                    }
                }
                return returnObjects;
            }
            catch (Exception ex)
            {
                // ObjectWhere and AdditionalWhere are logged after decryption, since both were
                // reassigned above.
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.High, "ListController", ObjectName,
                    ObjectWhere, "ConfConnectionString", "getList",
                    GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "PageName " +
                        PageName + " Modulename " + ModuleName + " SearchId " + SearchId + " AdditionalWhere " + AdditionalWhere +
                        "");
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.High);
            }
        }
        #endregion

        #region GetSearch
        /// <summary>
        /// Builds the model used to render a collection search panel with its filters, views, toolbar, presets, and
        /// row button settings.
        /// </summary>
        /// <remarks>When <paramref name="ModuleName"/> and <paramref name="PageName"/> point to a valid
        /// module, the method loads collection, pager, template, and title information from that module and returns
        /// only the search panel configuration needed by the client. Encrypted strings are decrypted before use, and
        /// unhandled exceptions are logged and wrapped in a localized exception.</remarks>
        /// <param name="ObjectName">The collection name used to resolve the search configuration.</param>
        /// <param name="ObjectWhere">An SQL condition applied to the search request.</param>
        /// <param name="ModuleName">The module name used to resolve the target collection and page metadata.</param>
        /// <param name="PageName">The page name used to resolve the target collection and page metadata.</param>
        /// <param name="Page">The requested search page number.</param>
        /// <param name="OrderInfo">The sorting instructions applied to the result template.</param>
        /// <param name="AdditionalWhere">An extra SQL condition appended to the request filter.</param>
        /// <param name="Mode">The screen mode; not used when building the search model.</param>
        /// <param name="SearchId">The saved search identifier used to resolve filter values.</param>
        /// <param name="FilterValues">The filter criteria values used to build the generated WHERE clause.</param>
        /// <returns>A <see cref="ListHelper"/> containing the search results, template collection, filter settings, and
        /// available views and buttons.</returns>
        public static ListHelper GetSearch(string ObjectName, string ObjectWhere, string ModuleName, string PageName, int Page, List<PropertyOrder> OrderInfo, string AdditionalWhere, string Mode, object SearchId, bradeVik.filterHelper[] FilterValues)
        {
            try
            {
                Encryption cryptography = new Encryption();
                //Decrypt object Where if it is encrypted
                if (!Util.IsBlank(ObjectWhere) && cryptography.IsEncrypted(ObjectWhere))
                {
                    ObjectWhere = cryptography.DeCrypt(ObjectWhere);
                }
                //Decrypt addwhere if it is encrypted
                if (!Util.IsBlank(AdditionalWhere) && cryptography.IsEncrypted(AdditionalWhere))
                {
                    AdditionalWhere = cryptography.DeCrypt(AdditionalWhere);
                }

                //Load module data if ModuleName and pagename is specified
                ModuleDefinition module = Utils.GetModuleInfo(ref ObjectName, ref ObjectWhere, ModuleName, PageName);

                string _objectName = ObjectName;
                string _objectWhere = ObjectWhere;
                string PresetFilter = "";

                //Search filter with user filter values
                if (!Util.IsBlank(SearchId) && FilterValues != null)
                {
                    EntityObject objSearch = new EntityObject("sysGenericSearch",
                        "SearchId = " + SQLUtilities.FormatField(typeof(string),
                         SearchId, eDBType.Unknown, true, true, ""), GlobalVars.ConfToken);
                    PresetFilter = Search.GetSearchWhere(Convert.ToString(SearchId),
                        objSearch["Type"].ToString(), FilterValues, _objectName,
                        GlobalVars.ConfToken.UserSecurity.UserId);
                    if (!Util.IsBlank(PresetFilter))
                    {
                        if (Util.IsBlank(_objectWhere))
                        {
                            _objectWhere = PresetFilter;
                        }
                        else
                        {
                            _objectWhere = "(" + _objectWhere + ") and (" + PresetFilter + ")";
                        }
                    }
                }

                //PageSize Definition
                int PageSize = GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().DefaultPageSize;
                if (module.PageSize > 0)
                {
                    //Module has a define pages size
                    PageSize = module.PageSize;
                }

                //Instantiate ListHelper object to contain the lists with templates and remove keys attached for security management
                ListHelper returnObjects = new ListHelper();
                //Instantiate a collection based on _objectName
                EntityCollection collection = null;

                if (!Util.IsBlank(_objectName))
                {
                    if (GlobalVars.ConfToken.ObjectsConfiguration[_objectName].IsCollection)
                    {
                        collection = new EntityCollection(_objectName, _objectWhere, GlobalVars.ConfToken);
                        returnObjects.ViewList = collection.GetBasicViewList();
                    }
                }

                // The search template uses AdditionalWhere separately, while the returned
                // ObjectWhere carries only the object and search filters.
                returnObjects.Template = collection.GetTemplateType("search", Page, PageSize, AdditionalWhere, OrderInfo);
                //Get allowed Filters for ObjectName
                returnObjects.SearchSettings = Util.IsBlank(_objectName) ? new SearchSettingsCollection() : LoadFilters(_objectName);
                //objects where to have
                returnObjects.Pager = module.Pager;
                if (module.Toolbar != null && collection != null)
                {
                    returnObjects.Buttons = collection.GetToolBar(module.Toolbar, null);
                }
                if (module.GridBar != null && collection != null)
                {
                    returnObjects.RowButtons = collection.GetToolBar(module.GridBar, null);
                }
                if (module.Toolbar != null && collection != null)
                {
                    returnObjects.Presets = LoadPresets(collection);
                }

                returnObjects.ObjectName = _objectName;
                returnObjects.ObjectWhere = _objectWhere;
                returnObjects.Title = module.Title;
                if (collection != null)
                {
                    // The description is used untranslated here, unlike GetList.
                    returnObjects.Title = collection.Description;
                }
                returnObjects.Searcher = module.Searcher;

                //if have a valid collection set remove keys true
                if (!Util.IsBlank(_objectName))
                {
                    // Search results never have key columns removed.
                    returnObjects.Template.TableData = SetTableDataKeys(returnObjects.Template.TableData, _objectName, false);
                    returnObjects.Template.RemoveKeys = false;
                }

                return returnObjects;
            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.High, "ListController", ObjectName,
                    ObjectWhere, "ConfConnectionString", "getSearch",
                    GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "PageName " +
                        PageName + " Modulename " + ModuleName + " SearchId " + SearchId + " AdditionalWhere " + AdditionalWhere +
                        "");
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.High);
            }
        }

        #endregion
        #region getFilters
        /// <summary>
        /// Loads the search settings for a collection, including only properties that the current user is authorized
        /// to view and refreshing any stored property configuration with allowed detail.
        /// </summary>
        public static SearchSettingsCollection LoadFilters(string CollectionName)
        {
            string _collectionName = CollectionName;

            // Search settings are stored on the default child of a collection, so the lookup
            // switches to it.
            if (GlobalVars.ConfToken.ObjectsConfiguration[CollectionName].IsCollection)
            {
                _collectionName = GlobalVars.ConfToken.ObjectsConfiguration[CollectionName].DefaultChild;
            }
            SearchSettingsCollection settingsCollection = GlobalVars.ConfToken.ObjectsConfiguration[_collectionName].SearchSettings();

            // The clone is what gets modified and returned; settingsCollection is only used for
            // the blank check.
            SearchSettingsCollection returnedCollection = settingsCollection.Clone();

            if (!Util.IsBlank(settingsCollection))
            {
                int i = 0;
                // i tracks the position of the current setting so the filtered properties are
                // written back by position through ElementAt; this depends on Values enumerating
                // in the same order both times.
                foreach (SearchSettings setting in returnedCollection.Values)
                {

                    SearchPropertyCollection propertyCollection = new SearchPropertyCollection();

                    foreach (KeyValuePair<string, SearchProperty> property in setting.Properties)
                    {
                        SearchProperty setProperty = property.Value;
                        // Properties the user cannot view are left out of the rebuilt collection
                        // entirely.
                        if (GlobalVars.ConfToken.UserSecurity.CanViewFilterProperty(setting.SearchId, setProperty.ObjectName, setProperty.PropertyName))
                        {
                            propertyCollection.Add(property.Key, setProperty);
                            if (Util.IsBlank(setProperty.Config))
                            {
                                // A blank Config is filled from a copy of the object's property
                                // definition, so SecureProperty edits the copy held in temp.
                                ObjectProperty temp = new ObjectProperty();
                                temp.CloneFrom(GlobalVars.ConfToken.ObjectsConfiguration[setProperty.ObjectName].Properties[setProperty.PropertyName]);
                                setProperty.Config = SecureProperty(temp);
                            }
                            else
                            {
                                setProperty.Config = SecureProperty(setProperty.Config);
                            }
                        }
                    }
                    returnedCollection.Values.ElementAt(i).Properties = propertyCollection;
                    i++;
                }
            }
            return returnedCollection;
        }

        /// <summary>
        /// Loads the presets configured for the child object of the collection, keyed by preset name.
        /// </summary>
        /// <remarks>The method reads preset definitions through the pNet_LoadPresets stored procedure and
        /// translates each preset title. It returns null when no presets exist; a data access error is logged and
        /// rethrown as a localized exception.</remarks>
        private static BaseCollection LoadPresets(EntityCollection Collection)
        {
            BaseCollection returnObject = new BaseCollection();
            DataManager DM = new DataManager(GlobalVars.ConfToken.ConfConnString, GlobalVars.ConfToken.ConfDBType);
            DataTable presetsTable = new DataTable();
            // Presets are stored under the child object name, matching the preset lookup in
            // GetList.
            BaseCollection parameters = new BaseCollection { { "CollectionName", Collection.ChildConfiguration.ObjectName } };

            // Null is returned both for no rows and for a failed call without a recorded
            // exception; only a recorded exception is logged and thrown.
            if (DM.ExecuteStoredResult("pNet_LoadPresets", parameters, ref presetsTable) && presetsTable.Rows.Count > 0)
            {
                Translator translator = new Translator();
                foreach (DataRow presetRow in presetsTable.Rows)
                {
                    PresetSetting preset = new PresetSetting
                    {
                        PresetName = presetRow["PresetName"].ToString(),
                        Title = translator.Translate(presetRow["Title"].ToString(), eTranslation_Areas.Modules),
                        ObjectName = presetRow["ObjectName"].ToString(),
                        IconClass = presetRow["IconClass"].ToString(),
                        IconName = presetRow["CSSClass"].ToString(),
                        TitleClass = presetRow["TitleClass"].ToString(),
                        Order = Convert.ToInt32(presetRow["Order"].ToString())
                    };
                    returnObject.Add(preset.PresetName, preset);
                }
                return returnObject;
            }
            else
            {
                if (!Util.IsBlank(DM.LastException))
                {
                    Sentinel.logControllerErrors(DM.LastException,
                              Sentinel.eErrorSeverity.Medium, "ListController",
                               Collection.Name, "",
                               "ConfConnectionString", "LoadPresets",
                               GlobalVars.ConfToken.UserSecurity.UserName,
                               GlobalVars.ConfToken.UserSecurity.UserId, "");
                    throw new LocalizedException(DM.LastException, "Error loading presets {0}", Collection.Name);
                }
            }

            return null;
        }

        /// <summary>
        /// Adjusts the supplied property configuration in place, setting visibility and localized metadata for
        /// the current user, including filtering sensitive combo options when applicable.
        /// </summary>
        /// <remarks>Use this method when preparing property metadata for secured filter templates, so properties
        /// the user cannot view are marked hidden and lookup values are restricted before rendering or returning
        /// configuration to the client.</remarks>
        /// <param name="propertyConfig">The property configuration to secure and localize. The property may be hidden, and for combo-type controls, its
        /// lookup values are loaded according to the current user's security settings.</param>
        /// <returns>The modified property configuration, including its localized label, placeholder, required-field message,
        /// and filtered lookup values when the control is a combo box or multicombo box.</returns>
        private static ObjectProperty SecureProperty(ObjectProperty propertyConfig)
        {
            try
            {
                Translator translator = new Translator();
                // An unviewable property is hidden rather than removed, so it stays in the
                // configuration.
                if (!GlobalVars.ConfToken.UserSecurity.CanViewProperty(propertyConfig.ObjectName, propertyConfig.Name))
                {
                    propertyConfig.Hide = true;
                }

                if (propertyConfig.ControlType == "combo" || propertyConfig.ControlType == "dbcombo" || propertyConfig.ControlType == "multicombo")
                {

                    // For combo controls with a security object, the user's visible filter on that
                    // object, or on its default child for a collection, is appended to the option
                    // query, so only rows the user may see are offered.
                    if (!Util.IsBlank(propertyConfig.SecurityObject))
                    {
                        string _SecurityObject = propertyConfig.SecurityObject;
                        if (GlobalVars.ConfToken.ObjectsConfiguration.Objects(_SecurityObject).IsCollection)
                        {
                            _SecurityObject = GlobalVars.ConfToken.ObjectsConfiguration.Objects(_SecurityObject).DefaultChild;
                        }

                        if (!Util.IsBlank(propertyConfig._SQlSentence))
                        {
                            propertyConfig._SQlSentence = SQLUtilities.AddWhere(propertyConfig._SQlSentence,
                                GlobalVars.ConfToken.UserSecurity.GetCollectionVisibleFilter(_SecurityObject), true);
                        }
                        propertyConfig._SQLEditSentence = ""; //As this form can be edit we must recalculate the SQLEditSentence when we load the listvalues
                        propertyConfig.LoadListvalues(GlobalVars.ConfToken);

                    }
                }
                // Label, placeholder and required message are translated after the list values are
                // loaded, so the translation applies on every path.
                propertyConfig.Label = translator.Translate(propertyConfig.Label);
                propertyConfig.PlaceHolder = translator.Translate(propertyConfig.PlaceHolder);
                propertyConfig.IsRequiredMessage = translator.Translate(propertyConfig.IsRequiredMessage);
                return propertyConfig;
            }
            catch (Exception ex)
            {

                // A failure is logged at low severity but still rethrown wrapped, so callers such
                // as LoadFilters fail as a whole.
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Low, "ListController",
                    propertyConfig.ObjectName, "",
                     "ConfConnectionString", "SecureProperty", GlobalVars.ConfToken.UserSecurity.UserName,
                     GlobalVars.ConfToken.UserSecurity.UserId, "PropertyName " + propertyConfig.Name);
                throw new LocalizedException(ex, "Error Obtaining Properties for Object {0}", propertyConfig.ObjectName);
            }
        }

        /// <summary>
        /// Loads the saved filter definitions that belong to the specified object for the current user and returns
        /// them in a collection keyed by their identifier.
        /// </summary>
        /// <remarks>Use this method when the UI needs to present the user's saved search presets for a
        /// given object. The method reads the configured connection and current security context, and when no records
        /// are found it returns null rather than an empty collection.</remarks>
        public static UserSavedSearchesCollection LoadUserSavedSearches(string ObjectName)
        {
            UserSavedSearchesCollection returnObject = new UserSavedSearchesCollection();
            DataManager DM = new DataManager(GlobalVars.ConfToken.ConfConnString, GlobalVars.ConfToken.ConfDBType);
            DataTable searchstable = new DataTable();
            BaseCollection parameters = new BaseCollection {
                { "CollectionName", ObjectName },
                { "UserId", GlobalVars.ConfToken.UserSecurity.UserId }
            };

            // As with presets, no rows gives null, not an empty collection; only a recorded
            // exception is logged and thrown.
            if (DM.ExecuteStoredResult("pNet_LoadUserSearchValues", parameters, ref searchstable) &&
                searchstable.Rows.Count > 0)
            {
                foreach (DataRow searchrow in searchstable.Rows)
                {
                    UserSavedSearches search = new UserSavedSearches
                    {
                        Id = searchrow["Id"].ToString(),
                        SearchId = searchrow["SearchId"].ToString(),
                        Name = searchrow["Name"].ToString(),
                        Values = searchrow["values"].ToString(),
                        Generic = Convert.ToBoolean(searchrow["Generic"])
                    };

                    returnObject.Add(search.Id, search);
                }
                return returnObject;
            }
            else
            {
                if (!Util.IsBlank(DM.LastException))
                {
                    Sentinel.logControllerErrors(DM.LastException,
                              Sentinel.eErrorSeverity.Low, "ListController",
                               ObjectName, "",
                               "ConfConnectionString", "LoadUserSavedSearches",
                               GlobalVars.ConfToken.UserSecurity.UserName,
                               GlobalVars.ConfToken.UserSecurity.UserId, "");
                    throw new LocalizedException(DM.LastException, "Error loading saved filter values for object {0}", ObjectName);
                }
            }

            return null;
        }
        #endregion

        #region GetPagelist
        /// <summary>
        /// Returns one page of rows for an object or module configuration.
        /// </summary>
        /// <remarks>The method decrypts the supplied SQL before execution and applies the object keys to
        /// the returned rows when requested. If the data cannot be retrieved, the method returns null; callers must
        /// account for that before using the result.</remarks>
        public static List<BaseCollection> GetPageList(string ObjectName, string CryptedSql, int Page, int PageSize, bool RemoveKeys, KeyValuePairs[] Filters, string ModuleName, string PageName)
        {
            DataManager DM = null;
            Encryption cryp = new Encryption();
            try
            {
                UserConnection USC;
                // The connection comes from the object's configured connection id when an object
                // is named, otherwise from the module's connection.
                if (!Util.IsBlank(ObjectName))
                {
                    USC = GlobalVars.ConfToken.UserSecurity.ConnectionStrings[GlobalVars.ConfToken.ObjectsConfiguration.Objects(ObjectName).ConnStringId];
                }
                else
                {
                    string strDummy1 = null;
                    string strDummy2 = null;
                    var dummy = Utils.GetModuleInfo(ref strDummy1, ref strDummy2, ModuleName, PageName);
                    USC = GlobalVars.ConfToken.UserSecurity.ConnectionStrings[dummy.ConnStringID];
                }

                // A connection with an SQL context gets a DataManager that runs its pre and post
                // context statements around queries.
                if (USC.SQLContext == null)
                {
                    DM = new DataManager(USC.ConnString, USC.DBType);
                }
                else
                {
                    DM = new DataManager(USC.ConnString, USC.DBType, true, USC.SQLContext, USC.PreSQLContext, USC.PostSQLContext);
                }

                // Only the first table of the result is used, and the page number and size are
                // passed straight to the DataManager.
                List<BaseCollection> returningObject = SQLUtilities.DataTableToList(DM.DataSet(cryp.DeCrypt(CryptedSql), Page, PageSize).Tables[0], GlobalVars.ConfToken);

                if (!Util.IsBlank(ObjectName))
                {
                    return SetTableDataKeys(returningObject, ObjectName, RemoveKeys);
                }
                else
                {
                    return returningObject;
                }

            }
            catch (Exception)
            {

                // Any failure gives null instead of an exception; callers must check for it.
                return null;
            }
            finally
            {
                if (DM != null)
                {
                    DM.Close();
                }
            }
        }
        #endregion

        #region Count
        /// <summary>
        /// Returns the number of records that match the specified object selection.
        /// </summary>
        /// <remarks>The method decrypts the supplied SQL before executing it. If the count cannot be
        /// obtained, it returns 0 rather than propagating the exception.</remarks>
        public static int GetCount(string ObjectName, string CryptedSql, KeyValuePairs[] Filters, string ModuleName, string PageName)
        {
            DataManager DM = null;
            Encryption cryp = new Encryption();
            try
            {
                UserConnection USC;
                if (!Util.IsBlank(ObjectName))
                {
                    USC = GlobalVars.ConfToken.UserSecurity.ConnectionStrings[GlobalVars.ConfToken.ObjectsConfiguration.Objects(ObjectName).ConnStringId];
                }
                else
                {
                    string strDummy1 = null;
                    string strDummy2 = null;
                    var dummy = Utils.GetModuleInfo(ref strDummy1, ref strDummy2, ModuleName, PageName);
                    USC = GlobalVars.ConfToken.UserSecurity.ConnectionStrings[dummy.ConnStringID];
                }

                if (USC.SQLContext == null)
                {
                    DM = new DataManager(USC.ConnString, USC.DBType);
                }
                else
                {
                    DM = new DataManager(USC.ConnString, USC.DBType, true, USC.SQLContext, USC.PreSQLContext, USC.PostSQLContext);
                }
                return DM.RecordCount(cryp.DeCrypt(CryptedSql));

            }
            catch (Exception)
            {
                // A failure also gives 0, so an error reads the same as an empty result.
                return 0;
            }
            finally
            {
                // The connection is closed on every path, including the early returns above.
                if (DM != null)
                {
                    DM.Close();
                }
            }
        }
        #endregion

        #region GetData
        /// <summary>
        /// Executes a query and returns the requested page of rows from the specified database connection.
        /// </summary>
        /// <remarks>When OrderBy contains sort instructions, the method validates the SQL against the
        /// target database to discover column positions and appends the resulting ORDER BY clause before execution. The
        /// connection is always closed before the method returns.</remarks>
        private static DataTable GetData(ref string SQLSentence, string connstringId, int Page, int Pagesize, List<PropertyOrder> OrderBy)
        {
            DataManager DM = null;
            try
            {
                UserConnection USC = GlobalVars.ConfToken.UserSecurity.ConnectionStrings[connstringId];
                if (USC.SQLContext == null)
                {
                    DM = new DataManager(USC.ConnString, USC.DBType);
                }
                else
                {
                    DM = new DataManager(USC.ConnString, USC.DBType, true, USC.SQLContext, USC.PreSQLContext, USC.PostSQLContext);
                }

                //if OrderBy.count > 0 we need to add an order by clause to sql
                if (OrderBy != null && OrderBy.Count > 0)
                {
                    //To Add OrderBy clause we need to test the sql and determine the column position and add the column position to the ORDERBY clause
                    DataTable columns = new DataTable();
                    // TestSql is needed only to learn the result columns and their order; a failed
                    // test throws the DataManager's last exception, which the catch below logs
                    // together with the SQL.
                    if (!DM.TestSql(SQLSentence, ref columns))
                    {
                        throw DM.LastException;
                    }

                    StringBuilder orderExpr = new StringBuilder();
                    foreach (PropertyOrder _order in OrderBy)
                    {
                        for (int i = 0; i <= columns.Columns.Count - 1; i++)
                        {
                            // Names are compared case-insensitively, and an order entry with no
                            // matching column adds nothing to the expression.
                            if (_order.PropertyName.ToLower() == columns.Columns[i].ColumnName.ToLower())
                            {
                                if (!Util.IsBlank(orderExpr.ToString()))
                                {
                                    orderExpr.Append(", ");
                                }
                                // Sorting uses ordinal column positions, not names, so the raw SQL
                                // needs no aliasing; a match at index 2 sorted descending adds "3
                                // DESC", and several matches join as "1 ASC, 3 DESC".
                                orderExpr.Append((i + 1).ToString() + (_order.Asc ? " ASC" : " DESC").ToString());
                            }
                        }
                    }

                    SQLSentence = SQLSentence.addOrderBy(orderExpr.ToString());
                }

                DataSet resultingDataSet = DM.DataSet(SQLSentence, Page, Pagesize);
                DM.Close();

                // A null dataset becomes an exception carrying the SQL text, so the log shows
                // which sentence failed.
                if (resultingDataSet == null)
                {
                    throw new LocalizedException("Error in SQL sentence:" + SQLSentence, LocalizedException.SeverityTypes.High);
                }

                return resultingDataSet.Tables[0];

            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.High, "ListController", "",
                    "", connstringId, "GetData", GlobalVars.ConfToken.UserSecurity.UserName,
                     GlobalVars.ConfToken.UserSecurity.UserId, "SQL" + SQLSentence);
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.High);
            }
            finally
            {
                if (DM != null)
                {
                    DM.Close();
                }
            }
        }
        #endregion
        #region SettablesKeys

        /// <summary>
        /// Adds the object name, an encrypted key filter, an object token and the unique identifier to each row in a dataset.
        /// </summary>
        /// <remarks>Use this method when a dataset of objects needs a filter that identifies each row. For
        /// collections, rows are tagged with the default child object name. Key columns are removed from the rows
        /// when requested.</remarks>
        public static List<BaseCollection> SetTableDataKeys(List<BaseCollection> TableData, string ObjectName, bool removeKey)
        {
            string _ConnstringId = "";
            //In this function we add the _guid to the row
            try
            {
                Encryption Cypher = new Encryption();

                //We must recognize the collection that we are working with
                object _UniqueIdentifier;
                //in case this particular template do not need auto remove keys from the result table, but we need to append _guid 
                if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    // For a collection, the unique identifier comes from its default child, while
                    // the key columns below come from the configuration of ObjectName itself.
                    _UniqueIdentifier = GlobalVars.ConfToken.ObjectsConfiguration[GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild].UniqueIdentifier;
                }
                else
                {
                    _UniqueIdentifier = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].UniqueIdentifier;
                }

                foreach (BaseCollection row in TableData)
                {
                    string ObjectNameToUse = "";
                    _ConnstringId = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ConnStringId;
                    DataManager DM = new DataManager(_ConnstringId, false);

                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                    {
                        ObjectNameToUse = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                    }
                    else
                    {
                        ObjectNameToUse = ObjectName;
                    }

                    object _guid = null;
                    if (!Util.IsBlank(_UniqueIdentifier) && row.Keys.Contains(_UniqueIdentifier.ToString()))
                    {
                        _guid = row[_UniqueIdentifier.ToString()];
                    }

                    StringBuilder WhereBuilder = new StringBuilder();
                    // Quote characters come from the DataManager of the object's connection; with
                    // brackets as quotes two keys give "([Orders].[OrderId] = 5 and
                    // [Orders].[Line] = 2)".
                    string format = DM.OpenQuote + "{0}" + DM.CloseQuote + "." +
                        DM.OpenQuote + "{1}" + DM.CloseQuote + " = {2}";
                    string _where;

                    try
                    {
                        foreach (KeyValuePair<string, FieldSettings> key in GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Keys)
                        {
                            if (row.Keys.Contains(key.Key))
                            {
                                if (!Util.IsBlank(WhereBuilder.ToString()))
                                {
                                    WhereBuilder.Append(" and ");
                                }

                                object value = row[key.Key];
                                if (value != null && value.GetType().ToString().ToLower().Contains("date"))
                                {
                                    // Date key values are converted to universal time before
                                    // formatting, so the encrypted filter always compares against
                                    // UTC values.
                                    value = Convert.ToDateTime(value).ToUniversalTime();
                                }

                                WhereBuilder.Append(string.Format(format, GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].TableName, key.Key, SQLUtilities.FormatField(value, eDBType.Unknown, true, true)));
                                if (removeKey)
                                {
                                    // Keys are removed as they are consumed, so if a later key is
                                    // missing the earlier key columns are already gone from the
                                    // row even though the filter becomes NOWHERE.
                                    row.Remove(key.Key);
                                }
                            }
                            else
                            {
                                // One key column missing from the row voids the whole filter: the
                                // builder is replaced by the NOWHERE marker, and the row keeps
                                // that marker instead of a partial key match.
                                WhereBuilder.Clear();
                                WhereBuilder.Append("NOWHERE");
                                break;
                            }
                        }

                        _where = WhereBuilder.ToString();
                        if (_where != "NOWHERE")
                        {
                            _where = "(" + _where + ")";
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while building the key filter degrades to NOWHERE for that
                        // row instead of failing the whole page.
                        _where = "NOWHERE";
                    }

                    //adding filter for dependant objects
                    row.Add("_ObjectName", ObjectNameToUse);
                    // The filter reaches the client only encrypted, while the object token is
                    // built from the plain filter and the child object name.
                    row.Add("_ObjectWhere", Cypher.Encrypt(_where));
                    row.Add("_OT", ObjectToken.Generate(ObjectNameToUse, _where));
                    // _guid is added only when the row carries a non-blank unique identifier
                    // column.
                    if (!Util.IsBlank(_guid))
                    {
                        row.Add("_guid", _guid);
                    }
                }

                // The rows are changed in place and the same list is returned; a null list throws
                // inside the loop and is logged and rethrown wrapped.
                return TableData;
            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.High, "ListController", ObjectName,
                    "", _ConnstringId, "SetTableDataKeys", GlobalVars.ConfToken.UserSecurity.UserName,
                     GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.High);
            }
        }
        #endregion
        #region GetBagPage
        /// <summary>
        /// Returns the unique identifiers that match the specified collection filter.
        /// </summary>
        /// <remarks>The method resolves the parent collection, retrieves the collection's unique
        /// identifier SQL, executes the query, and returns one value per matching row. Any failure in collection
        /// resolution or data access propagates to the caller.</remarks>
        /// <returns>An array containing the unique identifier value from each matching row.</returns>
        public static object[] GetBagPage(string ObjectName, string ObjectWhere, string AdditionalWhere = "")
        {
            // The bag is built from the parent collection of ObjectName, while identifiers are
            // read from the column that ObjectName declares.
            string collectionName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ParentName;
            string uniqueIdentifier = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].UniqueIdentifier;

            // AdditionalWhere is ANDed in parenthesised, or used alone when ObjectWhere is blank.
            if (!Util.IsBlank(AdditionalWhere))
            {
                if (!Util.IsBlank(ObjectWhere))
                {
                    ObjectWhere = "(" + ObjectWhere + ") and (" + AdditionalWhere + ")";
                }
                else
                {
                    ObjectWhere = AdditionalWhere;
                }
            }

            EntityCollection collection = new EntityCollection(collectionName, ObjectWhere,
                    GlobalVars.ConfToken);

            string _sql = collection.GetIdentifierSQL();

            DataTable dt = collection.DataManager.DataTable(_sql);

            // The array has one slot per row, so zero rows give an empty array, not null.
            object[] ids = new object[(dt.Rows.Count - 1) + 1];
            for (int i = 0; i <= dt.Rows.Count - 1; i++)
            {
                ids[i] = dt.Rows[i][uniqueIdentifier];
            }

            return ids;
        }
        #endregion
        #region ParseToolbars
        /// <summary>
        /// Builds a toolbar collection for any toolbar tokens found in a template body, header, footer, or group
        /// sections.
        /// </summary>
        /// <remarks>The method scans template content for placeholders in the form {{toolbar|TOOLBAR_NAME}} and
        /// loads the matching toolbar definition from the collection. Duplicate toolbar tokens are ignored after the
        /// first occurrence is processed.</remarks>
        /// <param name="template">The template whose body, header, footer, and group sections are scanned for toolbar tokens.</param>
        /// <param name="modCollection">The collection used to resolve the requested toolbar and to filter its available toolbar entries.</param>
        /// <returns>A collection containing each referenced toolbar by name, with duplicate references omitted.</returns>
        public static TemplateToolbarCollection ParseToolbars(Template template, EntityCollection modCollection)
        {
            // Tokens are brace pairs with no braces inside, so a nested token yields only its
            // innermost part.
            Regex myRegex = new Regex("{{([^{}]+)}}");

            TemplateToolbarCollection collection = new TemplateToolbarCollection();
            //PARSE TOOLBARS
            BaseCollection insideValues = new BaseCollection();
            // Regex.Matches throws on a null input, so body, header, footer and every group header
            // and footer must be non-null strings.
            insideValues.Add("Body", myRegex.Matches(template.Body));
            insideValues.Add("Header", myRegex.Matches(template.Header));
            insideValues.Add("Footer", myRegex.Matches(template.Footer));
            foreach (string groupId in template.GroupList.Keys)
            {
                insideValues.Add("GroupHeader_" + groupId, myRegex.Matches(template.GroupList[groupId].Header));
                insideValues.Add("GroupFooter_" + groupId, myRegex.Matches(template.GroupList[groupId].Footer));
            }

            foreach (KeyValuePair<string, object> prop in insideValues)
            {
                foreach (Match match in (IEnumerable)prop.Value)
                {
                    string _name = match.Value.TrimStart('{').TrimEnd('}');
                    // The text after the first pipe is the toolbar id; "toolbar|Main" gives "Main"
                    // and "toolbar|Main|x" also gives "Main".
                    if (_name.Contains("toolbar|"))
                    {
                        //get toolbar name
                        string toolbarId = _name.Split('|')[1];
                        // Only the first token for a toolbar id loads the toolbar; repeats in
                        // other sections reuse that entry.
                        if (!collection.Contains(toolbarId))
                        {
                            ModuleToolbar toolbar = modCollection.GetToolBar(new ModuleToolbar(toolbarId, GlobalVars.ConfToken.ConfConnString
                                , GlobalVars.ConfToken.ConfDBType, GlobalVars.ConfToken.UserSecurity, null), null);

                            TemplateToolbar _toolbar = new TemplateToolbar();
                            _toolbar.ToolbarId = toolbarId;
                            _toolbar.Toolbar = toolbar;
                            collection.Add(toolbarId, _toolbar);
                        }
                    }
                }
            }

            return collection;
        }

        #endregion
        #endregion
        #region Classes
        /// <summary>
        /// Holds everything the client needs to render one list; TemplateList and ViewList start
        /// empty, so their counts can be read without null checks.
        /// </summary>
        [Serializable()]
        public class ListHelper
        {
            public Template Template;
            public BaseCollection TemplateList = new BaseCollection();
            public BaseCollection ViewList = new BaseCollection();
            public ModulePager Pager;
            public ModuleToolbar Buttons;
            public SearchSettingsCollection SearchSettings;
            public UserSavedSearchesCollection SavedSearches;
            public ModuleToolbar RowButtons;
            public string ObjectName;
            public string ChildObjectName;
            public string ObjectWhere;
            public string Title;
            public bool Searcher;
            public ObjectPropertyCollection Properties;
            public BaseCollection Presets;
            public bool CanInsert;
            public bool CanUpdate;
            public bool CanDelete;
            public BaseCollection CurrentViewers;
            public TemplateToolbarCollection TemplateToolbarCollection;
        }
        #endregion
    }
}
