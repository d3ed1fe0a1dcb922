/*
 * Builds the data behind a Kanban board. It reads board settings from the configuration database
 * through stored procedures, resolves the board record from the module's object name and filter
 * templates, and reads columns and cards through configured views. GetKanban returns the whole
 * board: columns, cards, saved order, toolbar, searches, title and viewers. GetKanbanColumn
 * returns only the cards of one column, filtered and ordered. Both run the same module and board
 * resolution first, because the cards come from a collection related to the board record, and both
 * depend on LoadKanbanSettings, which reads one settings row and then its order rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Data;
using OBRIVIA.Utilities.General;
using OBRIVIA.galriTia;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.UI;

namespace OBRIVIA.UI
{
    public class Kanban
    {
        /// <summary>
        /// Result passed back to the caller. GetKanban fills every field it reaches, while
        /// GetKanbanColumn fills only KanbanSettings and Cards. The Serializable attribute lets
        /// standard .NET serialization handle it.
        /// </summary>
        [Serializable]
        public class KanbanHelper
        {
            /// <summary>
            /// GetKanban sets this to null when the board record has no related card collection, so
            /// callers can tell that no board could be built.
            /// </summary>
            public KanbanSettingsHelper KanbanSettings;
            /// <summary>
            /// One BaseCollection per row of the column view read against the board record, capped
            /// at 5000 rows.
            /// </summary>
            public List<BaseCollection> Columns;
            public List<BaseCollection> Cards;
            public BaseCollection Defaults;
            public string Title;
            public string Descrip;
            /// <summary>
            /// Key field values of the board record joined with "-" in configured key order; keys
            /// 12 and "A" give "12-A". It is used to find the saved order row.
            /// </summary>
            public string BoardId;
            /// <summary>
            /// JsonData text of the matching sysKanbanOrder row; it stays null when no such row
            /// exists.
            /// </summary>
            public string BoardOrder;
            public ModuleToolbar Buttons;
            /// <summary>
            /// Name of the card collection; FilterObjectWhere holds its combined filter, which also
            /// includes the collection's own where, unlike the filter used to fetch Cards.
            /// </summary>
            public string FilterObjectName;
            public string FilterObjectWhere;
            public SearchSettingsCollection SearchSettings;
            public UserSavedSearchesCollection SavedSearches;
            /// <summary>
            /// Filled only when the module has ModuleViewers set.
            /// </summary>
            public BaseCollection CurrentViewers;
        }

        /// <summary>
        /// One settings record as loaded by LoadKanbanSettings; each field is copied from the
        /// stored procedure column of the same name. The three template fields pass through
        /// TranslateMarker and EndBoxText through Translate.
        /// </summary>
        public class KanbanSettingsHelper
        {
            public string KanbanSettingsName;
            public string BoardTitleTemplate;
            public string BoardDescripTemplate;
            public string BoardObjectName;

            /// <summary>
            /// View read against the board record to produce the columns.
            /// </summary>
            public string ColumnViewName;
            public string ColumnDescripField;
            public string ColumnIdField;
            public string ColumnCssClassField;
            public string ColumnIconIdField;

            /// <summary>
            /// The configured ParentName of this object is the name under which the board record
            /// exposes its related card collection.
            /// </summary>
            public string CardObjectName;
            public string CardViewName;
            public string CardIdField;
            /// <summary>
            /// Field that links a card to its column; GetKanbanColumn prefixes it with the card
            /// table name to select one column's cards.
            /// </summary>
            public string CardColumnIdField;
            public string CardDescripField;
            public string CardContentTemplate;

            public string onChangeColumnProcess;
            public string onCardClick;

            public string EndBoxLastState;
            public string EndBoxProcess;
            public string EndBoxText;
            public string EndBoxIconName;
            public string EndBoxCssClass;

            /// <summary>
            /// Filled by LoadKanbanSettingOrders in the row order the procedure returns; each entry
            /// becomes one term of the card ORDER BY list.
            /// </summary>
            public List<KanbanSettingOrdersHelper> SettingOrders;
        }

        /// <summary>
        /// One ordering term: OrderField and OrderType are concatenated as text, for example
        /// "Priority" and "DESC".
        /// </summary>
        public class KanbanSettingOrdersHelper
        {
            public string OrderField;
            /// <summary>
            /// Backing field for Order, which is set from the OrderSetting column.
            /// </summary>
            public int _Order;
            public int Order { get { return _Order; } set { _Order = value; } }
            public string OrderType;
        }

        /// <summary>
        /// Builds the full board for a module. ObjectName and ObjectWhere identify the record the
        /// UI came from. AdditionalWhere, and the search given by searchId and filterValues, narrow
        /// the cards.
        /// </summary>
        public static KanbanHelper GetKanban(string ObjectName, string ObjectWhere, string ModuleName, string AdditionalWhere, object searchId, bradeVik.filterHelper[] filterValues)
        {
            try
            {
                KanbanHelper RetVal = new KanbanHelper();

                //Get module information
                var _module = Web.GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);
                // The module must name a settings record; without one nothing else can be loaded.
                if (Util.IsBlank(_module.KanbanSettingsName))
                    throw new LocalizedException("KanbanSettingsName can't be blank", LocalizedException.SeverityTypes.Critical);
                RetVal.KanbanSettings = LoadKanbanSettings(_module.KanbanSettingsName);
                // When ObjectName is configured as a collection, its DefaultChild is used so that
                // placeholders are parsed against a single record.
                string ChildName = ObjectName;
                if (!Util.IsBlank(ObjectName))
                {
                    if (Web.GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                        ChildName = Web.GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                }
                // A null where becomes empty so it can be passed on to EntityObject and
                // GetSetModuleViewers.
                if (ObjectWhere == null)
                    ObjectWhere = "";

                // The module's object name and filter are templates for locating the board record
                // and may contain {{...}} placeholders.
                string SearchObject = _module.ObjectName; //To support objects in modules that are not related with wizard filters
                string SearchWhere = _module.ObjectFilter;
                if (Util.IsBlank(SearchObject) || Util.IsBlank(SearchWhere))
                    throw new LocalizedException("Module object name and module object where can't be blank", LocalizedException.SeverityTypes.Critical);

                //if SearchObjet has default replace with path UiObject
                if (SearchObject.ToLower() == "{{objectname}}")
                    SearchObject = ChildName;

                //if SearchWhere has default replace with path UiWhere
                if (SearchWhere.ToLower() == "{{objectwhere}}")
                    SearchWhere = ObjectWhere;
                // Placeholders that remain are resolved against the record named by ChildName and
                // ObjectWhere if there is one, otherwise against the user's default variables.
                // Each string is checked separately, since only one of them may still contain
                // placeholders.
                if (SearchObject.Contains("{{") || SearchWhere.Contains("{{"))
                {
                    if (!Util.IsBlank(ChildName))
                    {
                        EntityObject ent = new EntityObject(ChildName, ObjectWhere, Web.GlobalVars.ConfToken);
                        if (SearchObject.Contains("{{"))
                            SearchObject = ent.ParseString(SearchObject);
                        if (SearchWhere.Contains("{{"))
                            SearchWhere = ent.ParseString(SearchWhere);
                    }
                    else
                    {
                        if (SearchObject.Contains("{{"))
                            SearchObject = Web.GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SearchObject);
                        if (SearchWhere.Contains("{{"))
                            SearchWhere = Web.GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SearchWhere);
                    }
                }

                // The single board record; the columns, the card collection, BoardId and the title
                // all come from it.
                EntityObject BoardObject = new EntityObject(SearchObject, SearchWhere, Web.GlobalVars.ConfToken);
                //Get columns
                RetVal.Columns = SQLUtilities.DataTableToList(BoardObject.GetDataView(RetVal.KanbanSettings.ColumnViewName, off: 0, lim: 5000), Web.GlobalVars.ConfToken);

                //Get RelatedCards of object
                string ChildCollectionName = Web.GlobalVars.ConfToken.ObjectsConfiguration[RetVal.KanbanSettings.CardObjectName].ParentName;
                // Without the related collection the method returns early, with Columns filled and
                // KanbanSettings cleared.
                if (!BoardObject.RelatedObjects().ContainsKey(ChildCollectionName))
                {
                    RetVal.KanbanSettings = null;
                    return RetVal;
                }
                EntityCollection CollectionCards = BoardObject.RelatedObjects(ChildCollectionName);

                StringBuilder keysb = new StringBuilder();
                // Joins the key values, adding "-" only once something has been appended.
                foreach (string key in BoardObject.Configuration.KeyFields)
                {
                    if (!Util.IsBlank(keysb.ToString()))
                        keysb.Append("-");
                    keysb.Append(BoardObject[key].ToString());
                }
                RetVal.BoardId = keysb.ToString();

                // Single quotes are doubled so the values stay inside their SQL string literals;
                // O'Neil becomes 'O''Neil'. IsNew means no saved order row matched.
                EntityObject boardOrderObj = new EntityObject("sysKanbanOrder", "KanbanSettingsName='" + RetVal.KanbanSettings.KanbanSettingsName.Replace("'", "''") + "' and BoardId='" + RetVal.BoardId.Replace("'", "''") + "'", BoardObject.ConfToken);
                if (!boardOrderObj.IsNew)
                    RetVal.BoardOrder = boardOrderObj["JsonData"].ToString();

                // CardWhere filters the cards fetched here, while FilterWhere is handed back to
                // the caller and starts from the collection's own where.
                string CardWhere = "";
                string FilterWhere = CollectionCards.Where;
                string ColumnOrder = "";

                //Get Search filters
                if (!Util.IsBlank(searchId) && filterValues != null)
                {
                    // Reads the search definition to get its Type, which GetSearchWhere needs
                    // together with the filter values and the card collection name.
                    EntityObject searchObj = new EntityObject("sysGenericSearch", "SearchId = " + SQLUtilities.FormatField(typeof(string), searchId, eDBType.eDBType_SQLSERVER), Web.GlobalVars.ConfToken);
                    CardWhere = Filtering.Search.GetSearchWhere(Convert.ToString(searchId), searchObj["Type"].ToString(), filterValues, CollectionCards.Name, Web.GlobalVars.ConfToken.UserSecurity.UserId);
                    // When the search yields a condition, both sides are wrapped in parentheses; a
                    // collection where "A=1" and a search where "B=2" give "(A=1) and (B=2)".
                    if (!Util.IsBlank(CardWhere))
                    {
                        if (Util.IsBlank(FilterWhere))
                            FilterWhere = CardWhere;
                        else
                            FilterWhere = "(" + FilterWhere + ") and (" + CardWhere + ")";
                    }
                }
                // AdditionalWhere is appended in parentheses to both filters, so the returned
                // filter and the fetched cards agree on it.
                if (!Util.IsBlank(AdditionalWhere))
                {
                    if (Util.IsBlank(FilterWhere))
                        FilterWhere = AdditionalWhere;
                    else
                        FilterWhere = FilterWhere + " and ( " + AdditionalWhere + " )";

                    if (Util.IsBlank(CardWhere))
                        CardWhere = AdditionalWhere;
                    else
                        CardWhere = CardWhere + " and ( " + AdditionalWhere + " )";
                }

                if (!Util.IsBlank(RetVal.KanbanSettings.SettingOrders))
                {
                    foreach (KanbanSettingOrdersHelper settingOrder in RetVal.KanbanSettings.SettingOrders)
                    {
                        if (settingOrder == RetVal.KanbanSettings.SettingOrders.Last())
                            ColumnOrder += " " + settingOrder.OrderField + " " + settingOrder.OrderType;
                        else
                            ColumnOrder += " " + settingOrder.OrderField + " " + settingOrder.OrderType + ", ";
                    }
                }

                //Get Toolbar
                if (_module.Toolbar != null && CollectionCards != null)
                    RetVal.Buttons = CollectionCards.GetToolBar(_module.Toolbar);

                // Returned so the client can reapply the same filter to the card collection.
                RetVal.FilterObjectName = CollectionCards.Name;
                RetVal.FilterObjectWhere = FilterWhere;

                //Get saved search
                RetVal.SearchSettings = !Util.IsBlank(CollectionCards.Name) ? List.LoadFilters(CollectionCards.Name) : new SearchSettingsCollection();
                // Saved searches are looked up by the card collection name, the same name used for
                // the filter settings.
                RetVal.SavedSearches = List.LoadUserSavedSearches(CollectionCards.Name);

                //Get Cards
                RetVal.Cards = SQLUtilities.DataTableToList(CollectionCards.GetDataView(RetVal.KanbanSettings.CardViewName, off: 0, lim: 5000, where: CardWhere, order: ""), Web.GlobalVars.ConfToken);

                //Get Initial Defaults
                RetVal.Defaults = CollectionCards.ParentDefaults;
                // Title and description templates are parsed against the board record, so they can
                // show its values.
                RetVal.Title = BoardObject.ParseString(RetVal.KanbanSettings.BoardTitleTemplate);
                RetVal.Descrip = BoardObject.ParseString(RetVal.KanbanSettings.BoardDescripTemplate);

                //Get Viewers
                if (_module != null && _module.ModuleViewers)
                {
                    // Runs only for modules with viewers turned on, using the same object and
                    // where that the UI passed in.
                    BaseCollection currentViewers = Page.GetSetModuleViewers(Web.GlobalVars.ConfToken.UserSecurity.UserId, ModuleName, ObjectName, ObjectWhere);
                    RetVal.CurrentViewers = new BaseCollection();
                    RetVal.CurrentViewers = currentViewers;
                }

                return RetVal;
            }
            catch (Exception e)
            {
                // Any failure, including the LocalizedExceptions thrown above, reaches the caller
                // wrapped as a critical LocalizedException.
                throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
            }
        }

        /// <summary>
        /// Returns the cards of one column, identified by ColumnId, using the same module and board
        /// resolution as GetKanban. Only KanbanSettings and Cards are set.
        /// </summary>
        public static KanbanHelper GetKanbanColumn(string ObjectName, string ObjectWhere, string ModuleName, string AdditionalWhere, string ColumnId, object searchId, bradeVik.filterHelper[] filterValues)
        {
            try
            {
                KanbanHelper RetVal = new KanbanHelper();

                //Get module information
                var _module = Web.GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);
                if (Util.IsBlank(_module.KanbanSettingsName))
                    throw new LocalizedException("KanbanSettingsName can't be blank", LocalizedException.SeverityTypes.Critical);
                RetVal.KanbanSettings = LoadKanbanSettings(_module.KanbanSettingsName);
                string ChildName = ObjectName;
                if (!Util.IsBlank(ObjectName))
                {
                    if (Web.GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                        ChildName = Web.GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                }
                if (ObjectWhere == null)
                    ObjectWhere = "";

                string SearchObject = _module.ObjectName; //To support objects in modules that are not related with wizard filters
                string SearchWhere = _module.ObjectFilter;
                if (Util.IsBlank(SearchObject) || Util.IsBlank(SearchWhere))
                    throw new LocalizedException("Module object name and module object where can't be blank", LocalizedException.SeverityTypes.Critical);

                //if SearchObjet has default replace with path UiObject
                if (SearchObject.ToLower() == "{{objectname}}")
                    SearchObject = ChildName;

                //if SearchWhere has default replace with path UiWhere
                if (SearchWhere.ToLower() == "{{objectwhere}}")
                    SearchWhere = ObjectWhere;
                if (SearchObject.Contains("{{") || SearchWhere.Contains("{{"))
                {
                    if (!Util.IsBlank(ChildName))
                    {
                        EntityObject ent = new EntityObject(ChildName, ObjectWhere, Web.GlobalVars.ConfToken);
                        if (SearchObject.Contains("{{"))
                            SearchObject = ent.ParseString(SearchObject);
                        if (SearchWhere.Contains("{{"))
                            SearchWhere = ent.ParseString(SearchWhere);
                    }
                    else
                    {
                        if (SearchObject.Contains("{{"))
                            SearchObject = Web.GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SearchObject);
                        if (SearchWhere.Contains("{{"))
                            SearchWhere = Web.GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SearchWhere);
                    }
                }

                EntityObject BoardObject = new EntityObject(SearchObject, SearchWhere, Web.GlobalVars.ConfToken);
                //Get RelatedCards of object
                string ChildCollectionName = Web.GlobalVars.ConfToken.ObjectsConfiguration[RetVal.KanbanSettings.CardObjectName].ParentName;
                // Unlike GetKanban, a board without the related card collection is an error here,
                // not an empty result.
                if (!BoardObject.RelatedObjects().ContainsKey(ChildCollectionName))
                    throw new LocalizedException("Can't find object " + RetVal.KanbanSettings.ColumnViewName + " related with " + BoardObject.Name, LocalizedException.SeverityTypes.Critical);

                EntityCollection CollectionCards = BoardObject.RelatedObjects(ChildCollectionName);
                // Card object settings, used for the table name that qualifies the column field.
                ObjectSettings info = Web.GlobalVars.ConfToken.ObjectsConfiguration[RetVal.KanbanSettings.CardObjectName];

                // Restricts cards to the column; table "tCard", field "StateId" and ColumnId
                // "Done" give tCard.StateId = 'Done'. A null ColumnId matches ''.
                string CardWhere = info.TableName + "." + RetVal.KanbanSettings.CardColumnIdField + " = '" + (ColumnId ?? "").Replace("'", "''") + "'";
                string CardOrder = "";
                //Get Search filters
                if (!Util.IsBlank(searchId) && filterValues != null)
                {
                    EntityObject searchObj = new EntityObject("sysGenericSearch", "SearchId = " + SQLUtilities.FormatField(typeof(string), searchId, eDBType.eDBType_SQLSERVER), Web.GlobalVars.ConfToken);
                    string SearchCardWhere = Filtering.Search.GetSearchWhere(Convert.ToString(searchId), searchObj["Type"].ToString(), filterValues, CollectionCards.Name, Web.GlobalVars.ConfToken.UserSecurity.UserId);
                    // The search condition is added in parentheses only when it is not blank.
                    if (Util.IsBlank(CardWhere))
                        CardWhere = SearchCardWhere;
                    else if (!Util.IsBlank(SearchCardWhere))
                        CardWhere = CardWhere + " and ( " + SearchCardWhere + " )";
                }
                // AdditionalWhere narrows the cards further, also wrapped in parentheses.
                if (!Util.IsBlank(AdditionalWhere))
                {
                    if (Util.IsBlank(CardWhere))
                        CardWhere = AdditionalWhere;
                    else
                        CardWhere = CardWhere + " and ( " + AdditionalWhere + " )";
                }

                // Builds the ORDER BY list from the settings; entries (Priority, DESC) and (Name,
                // ASC) give " Priority DESC,  Name ASC". Every entry is a separate object, so the
                // reference comparison with Last() matches only the final one, which gets no
                // trailing comma.
                if (!Util.IsBlank(RetVal.KanbanSettings.SettingOrders))
                {
                    foreach (KanbanSettingOrdersHelper settingOrder in RetVal.KanbanSettings.SettingOrders)
                    {
                        if (settingOrder == RetVal.KanbanSettings.SettingOrders.Last())
                            CardOrder += " " + settingOrder.OrderField + " " + settingOrder.OrderType;
                        else
                            CardOrder += " " + settingOrder.OrderField + " " + settingOrder.OrderType + ", ";
                    }
                }

                //Get Cards
                RetVal.Cards = SQLUtilities.DataTableToList(CollectionCards.GetDataView(RetVal.KanbanSettings.CardViewName, off: 0, lim: 5000, where: CardWhere, order: CardOrder), Web.GlobalVars.ConfToken);

                // Columns, the board id and the toolbar stay unset; the caller already has them
                // from GetKanban.
                return RetVal;
            }
            catch (Exception e)
            {
                throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
            }
        }

        #region Helper Private methods
        /// <summary>
        /// Runs pNet_LoadKanbanSettings on the configuration connection and copies the first result
        /// row into a settings object. An empty result makes the Rows[0] access throw, which the
        /// public callers wrap as a critical error.
        /// </summary>
        private static KanbanSettingsHelper LoadKanbanSettings(string KanbanSettingsName)
        {
            Localization.Translator translator = new Localization.Translator();
            DataTable dt = new DataTable();
            DataManager dm = new DataManager(Web.GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
            string storedImp = "pNet_LoadKanbanSettings";
            BaseCollection param = new BaseCollection();
            param.Add("KanbanSettingsName", KanbanSettingsName);
            dm.ExecuteStoredResult(storedImp, param, ref dt);

            KanbanSettingsHelper RetVal = new KanbanSettingsHelper();
            RetVal.KanbanSettingsName = dt.Rows[0]["KanbanSettingsName"].ToString();
            // Template fields go through TranslateMarker before they are stored.
            RetVal.BoardTitleTemplate = translator.TranslateMarker(dt.Rows[0]["BoardTitleTemplate"].ToString());
            RetVal.BoardDescripTemplate = translator.TranslateMarker(dt.Rows[0]["BoardDescripTemplate"].ToString());
            RetVal.BoardObjectName = dt.Rows[0]["BoardObjectName"].ToString();
            RetVal.ColumnViewName = dt.Rows[0]["ColumnViewName"].ToString();
            RetVal.ColumnDescripField = dt.Rows[0]["ColumnDescripField"].ToString();
            RetVal.ColumnIdField = dt.Rows[0]["ColumnIdField"].ToString();
            RetVal.ColumnCssClassField = dt.Rows[0]["ColumnCssClassField"].ToString();
            RetVal.ColumnIconIdField = dt.Rows[0]["ColumnIconIdField"].ToString();
            RetVal.CardObjectName = dt.Rows[0]["CardObjectName"].ToString();
            RetVal.CardViewName = dt.Rows[0]["CardViewName"].ToString();
            RetVal.CardIdField = dt.Rows[0]["CardIdField"].ToString();
            RetVal.CardColumnIdField = dt.Rows[0]["CardColumnIdField"].ToString();
            RetVal.CardDescripField = dt.Rows[0]["CardDescripField"].ToString();
            RetVal.CardContentTemplate = translator.TranslateMarker(dt.Rows[0]["CardContentTemplate"].ToString());
            RetVal.onChangeColumnProcess = dt.Rows[0]["onChangeColumnProcess"].ToString();
            RetVal.onCardClick = dt.Rows[0]["onCardClick"].ToString();
            RetVal.EndBoxLastState = dt.Rows[0]["EndBoxLastState"].ToString();
            RetVal.EndBoxProcess = dt.Rows[0]["EndBoxProcess"].ToString();
            // The end box text goes through Translate rather than TranslateMarker.
            RetVal.EndBoxText = translator.Translate(dt.Rows[0]["EndBoxText"].ToString());
            RetVal.EndBoxIconName = dt.Rows[0]["EndBoxIconName"].ToString();
            RetVal.EndBoxCssClass = dt.Rows[0]["EndBoxCssClass"].ToString();

            // Order terms come from a second procedure keyed by the same settings name.
            RetVal.SettingOrders = LoadKanbanSettingOrders(KanbanSettingsName);
            return RetVal;
        }

        /// <summary>
        /// Runs pNet_LoadKanbanSettingOrders and turns each returned row into one order entry. An
        /// empty result gives an empty list.
        /// </summary>
        private static List<KanbanSettingOrdersHelper> LoadKanbanSettingOrders(string KanbanSettingsName)
        {
            Localization.Translator translator = new Localization.Translator();
            DataTable dt = new DataTable();
            List<KanbanSettingOrdersHelper> RetVal = new List<KanbanSettingOrdersHelper>();
            DataManager dm = new DataManager(Web.GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
            string storedImp = "pNet_LoadKanbanSettingOrders";
            BaseCollection param = new BaseCollection();
            param.Add("KanbanSettingsName", KanbanSettingsName);
            dm.ExecuteStoredResult(storedImp, param, ref dt);
            foreach (DataRow dr in dt.Rows)
            {
                // OrderSetting is unboxed straight to int, so a null or non-int value throws
                // InvalidCastException.
                RetVal.Add(new KanbanSettingOrdersHelper()
                {
                    OrderField = dr["OrderField"].ToString(),
                    OrderType = dr["OrderType"].ToString(),
                    Order = (int)dr["OrderSetting"]
                });
            }
            return RetVal;
        }
        #endregion
    }
}
