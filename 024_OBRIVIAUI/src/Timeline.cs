/*
 * Builds the data a timeline view needs for one module: its configuration, its items and,
 * optionally, its groups. GetTimeline decrypts the incoming where clause when it is encrypted,
 * lets Utils.GetModuleInfo adjust the object name and where, and hands the module's timeline
 * setting name and toolbar to a new TimelineHelper. That constructor loads a TimelineSetting,
 * which reads one row from pNet_LoadTimelineSetting and builds a TimelineEntityConfiguration
 * holding the user's insert, update and delete rights. It then combines the where clause with any
 * saved-search filter and reads items and groups, either from the object's parent collection or,
 * for advanced settings, from named data views. Errors are rethrown as LocalizedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBRIVIA.Objects;
using OBRIVIA.Environment;
using OBRIVIA.bradeVik;
using OBRIVIA.galriTia;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Data;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.General;
using OBRIVIA.Exceptions;
using OBRIVIA.Web;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Timeline class for building all tasks
    /// </summary>
    public class Timeline
    {
        /// <summary>
        /// ObjectWhere may arrive in the encrypted form that TimelineHelper.ObjectWhere returns, so
        /// it is decrypted before GetModuleInfo may rewrite both ObjectName and ObjectWhere through
        /// its ref parameters.
        /// </summary>
        public static TimelineHelper GetTimeline(string PageName, string ModuleName, string ObjectName, string ObjectWhere, string SearchId, filterHelper[] FilterValues)
        {
            try
            {
                Encryption encryption = new Encryption();
                if (!Util.IsBlank(ObjectWhere) && encryption.IsEncrypted(ObjectWhere))
                    ObjectWhere = encryption.DeCrypt(ObjectWhere);

                Utils.GetModuleInfo(ref ObjectName, ref ObjectWhere, ModuleName, PageName, null);

                ModuleDefinition moduleSettings = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);

                // The module definition supplies the timeline setting name and the toolbar name; a
                // blank setting name is rejected by the TimelineHelper constructor.
                return new TimelineHelper(ObjectName, ObjectWhere, moduleSettings.TimelineSettingName, SearchId, FilterValues, moduleSettings.Toolbar);

            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            } 
        }
        
        public static string GetItems()
        {
            return null;
        }

        /// <summary>
        /// Returns the where clause of a saved generic search, or null when searchId is blank or
        /// filterValues is null. The sysGenericSearch row for the id supplies the search Type. The
        /// collection name and the current user id are then passed to Search.GetSearchWhere.
        /// </summary>
        static string GetFilterWhere(object searchId, filterHelper[] filterValues, EntityCollection timelineSettingEntityCollection)
        {
            if (!Util.IsBlank(searchId) && filterValues != null)
            {
                // The search id is formatted as a string value in SQL Server syntax by
                // SQLUtilities.FormatField before it is placed in the where text.
                EntityObject searchEntity = new EntityObject("sysGenericSearch", "SearchId = " + SQLUtilities.FormatField(typeof(string), searchId, eDBType.eDBType_SQLSERVER, true, true, ""), GlobalVars.ConfToken);
                string filterType = searchEntity["Type"].ToString();
                return Filtering.Search.GetSearchWhere(Convert.ToString(searchId), filterType, filterValues, timelineSettingEntityCollection.Name, GlobalVars.ConfToken.UserSecurity.UserId);
            }
            return null;
        }

        /// <summary>
        /// Joins the two clauses with AND, each in parentheses so an OR inside either one cannot
        /// bind across: "A=1" and "B=2" give "(A=1) AND (B=2)". A blank filter returns ObjectWhere
        /// unchanged, and a blank ObjectWhere returns the filter alone.
        /// </summary>
        static string BuildSuperWhere(string ObjectWhere, string FilterWhere)
        {
            if (!Util.IsBlank(FilterWhere))
            {
                if (Util.IsBlank(ObjectWhere))
                {
                    ObjectWhere = FilterWhere;
                }
                else
                {
                    ObjectWhere = "(" + ObjectWhere + ") AND (" + FilterWhere + ")";
                }
            }

            return ObjectWhere;
        }


        /// <summary>
        /// Result object for the timeline view; its constructor does all the loading, and the
        /// properties are read afterwards.
        /// </summary>
        public class TimelineHelper
        {
            public TimelineSetting TimelineSetting { get; }
            public List<Utilities.General.BaseCollection> Groups { get; } = new List<Utilities.General.BaseCollection>();
            public List<Utilities.General.BaseCollection> Items { get; set; } = new List<Utilities.General.BaseCollection>();
            public Utilities.General.BaseCollection Defaults { get; }
            public ModuleToolbar Toolbar { get; }

            /// <summary>
            /// Holds the where clause as plain text for the queries in the constructor, while the
            /// public getter hands out only its encrypted form.
            /// </summary>
            private string _ObjectWhere;
            public string ObjectWhere
            {
                get
                {
                    return new Encryption().Encrypt(_ObjectWhere);
                }
                set
                {
                    _ObjectWhere = value;
                }
            }

            /// <summary>
            /// Left out of System.Text.Json output, so the plain filter text is not serialized with
            /// the rest of the helper.
            /// </summary>
            [System.Text.Json.Serialization.JsonIgnore]
            public string FilterWhere { get; set; }

            public SearchSettingsCollection SearchSettings { get; }

            public UserSavedSearchesCollection SavedSearches { get; }

            public TimelineHelper(string ObjectName, string ObjectWhere, string TimelineSettingName, string searchId, filterHelper[] filterValues, ModuleToolbar Toolbar)
            {
                try
                {
                    if (Util.IsBlank(TimelineSettingName))
                    {
                        throw new LocalizedException("Timeline setting name can't be blank in the module configuration");
                    }
                    TimelineSetting = new TimelineSetting(TimelineSettingName);
                    // Items are read through the parent collection of the setting's object, so the
                    // setting must describe the same object the module uses.
                    if (TimelineSetting.EntityConfiguration.ObjectName != ObjectName)
                    {
                        throw new LocalizedException("The object name must be the same in the module configuration and timeline setting");
                    }

                    string ParentName = (GlobalVars.ConfToken.ObjectsConfiguration[TimelineSetting.EntityConfiguration.ObjectName].ParentName);

                    EntityCollection ParentCollection = new EntityCollection(ParentName, GlobalVars.ConfToken);
                    
                    // Stores plain text in _ObjectWhere; the queries below read _ObjectWhere
                    // directly instead of the encrypting getter.
                    this.ObjectWhere = ObjectWhere;

                    // The filter is built against the parent collection's name, and it is null
                    // when no saved search applies.
                    FilterWhere = GetFilterWhere(searchId, filterValues, ParentCollection);

                    if (!TimelineSetting.Advanced)
                    {
                        // Simple mode reads items through GetPageData, passing 0 and MaxItems as
                        // its paging arguments and the combined where clause as its filter.
                        Items = ParentCollection.GetPageData(0, TimelineSetting.MaxItems, BuildSuperWhere(_ObjectWhere, FilterWhere), true, "", false, false).DataTableToList(GlobalVars.ConfToken);
                        if (TimelineSetting.WithGroups)
                        {
                            //if the property group is a combo or dbcombo, get the values from database
                            if (GlobalVars.ConfToken.ObjectsConfiguration[TimelineSetting.EntityConfiguration.ObjectName].Properties[TimelineSetting.PropertyGroup].ControlType == "dbcombo" || GlobalVars.ConfToken.ObjectsConfiguration[TimelineSetting.EntityConfiguration.ObjectName].Properties[TimelineSetting.PropertyGroup].ControlType == "combo" || GlobalVars.ConfToken.ObjectsConfiguration[TimelineSetting.EntityConfiguration.ObjectName].Properties[TimelineSetting.PropertyGroup].ControlType == "multicombo")
                            {
                                // A new ObjectProperty is filled from the configured group
                                // property through CloneFrom, and the row limit and list SQL are
                                // then changed on this new object, so that every list value can
                                // become a group.
                                ObjectProperty property = new ObjectProperty();
                                property.CloneFrom(GlobalVars.ConfToken.ObjectsConfiguration[TimelineSetting.EntityConfiguration.ObjectName].Properties[TimelineSetting.PropertyGroup]);
                                property.DropDownRows = int.MaxValue;

                                // When the property names a security object, the list SQL is
                                // narrowed by the user's visible filter for that object's default
                                // child, so only groups the user may see are listed.
                                if (!Util.IsBlank(property.SecurityObject))
                                {
                                    property.SQLSentence = SQLUtilities.AddWhere(property._SQlSentence, GlobalVars.ConfToken.UserSecurity.GetCollectionVisibleFilter(GlobalVars.ConfToken.ObjectsConfiguration.Objects(property.SecurityObject).DefaultChild), true);

                                }
                                property.LoadListvalues(GlobalVars.ConfToken);
                                Groups = property.DropDownValues;
                            }
                            else
                            {
                                // For non-list properties, groups are the distinct group values
                                // found among the loaded items, so a group with no items never
                                // appears: values "A", "B", "A" give two one-entry collections
                                // keyed by PropertyGroup.
                                foreach (var item in Items.Select(row => row[TimelineSetting.PropertyGroup]).AsEnumerable().Distinct())
                                {
                                    Groups.Add(new Utilities.General.BaseCollection() { { TimelineSetting.PropertyGroup, item } });
                                }
                            }
                        }
                    }
                    else
                    {
                        // Advanced mode reads items from the data view named ItemViewName, with
                        // the same row limit and combined where clause.
                        Items = ParentCollection.GetDataView(TimelineSetting.ItemViewName, 0, TimelineSetting.MaxItems, BuildSuperWhere(_ObjectWhere, FilterWhere), "", null).DataTableToList(GlobalVars.ConfToken);
                        if (TimelineSetting.WithGroups)
                        {
                            DataManager oMgr = null;
                            try
                            {
                                // The group query uses the connection string id of the group view,
                                // and it uses the collection's SQL context, with its pre and post
                                // parts, only when the user connection has one.
                                string connectionstring = GlobalVars.ConfToken.ObjectsConfiguration[ParentCollection.ChildConfiguration.ObjectName].DataViews[TimelineSetting.GroupViewName].ConnStringId;
                                if (ParentCollection.UserConnectionString.SQLContext == null)
                                {
                                    //If not exists context, create without context
                                    oMgr = new DataManager(connectionstring, false, null, null, null);
                                }
                                else
                                {
                                    //If exists context, create with context
                                    oMgr = new DataManager(connectionstring, true, ParentCollection.UserConnectionString.SQLContext, ParentCollection.UserConnectionString.PreSQLContext, ParentCollection.UserConnectionString.PostSQLContext);
                                }

                                // In the ParseString call below, ObjectWhere is the constructor
                                // parameter in plain text, because it hides the property of the
                                // same name, whose getter would return encrypted text.
                                string SQLsentence = ParentCollection.buildSQLViewSentence(TimelineSetting.GroupViewName, "", "", true);

                                /*
                                We don't need to add user filters for selecting the List here
                                User filters on the view have been successfully executed when selecting the items
                                we only need to add additional filters with the ObjectWhere if there is a Timeline area filter.
                                
                                For example, when selecting items within an Exchange.Group we must add the calendar Id of the Group to
                                the select where.
                                 */
                                SQLsentence = Util.ParseString(SQLsentence, new BaseCollection() { { "ObjectWhere", ObjectWhere } }, false);
                                // The first table of the result, queried with 0 and 50000 as row
                                // arguments, becomes the list of groups.
                                Groups = oMgr.DataSet(SQLsentence, 0, 50000).Tables[0].DataTableToList(GlobalVars.ConfToken);

                            }
                            catch (Exception ex)
                            {
                                throw new LocalizedException(ex, "Error getting groups data with view '{0}'", TimelineSetting.GroupViewName);
                            }
                            finally
                            {
                                // The group connection is closed whether the query succeeded or
                                // threw.
                                if (oMgr != null)
                                {
                                    oMgr.Close();
                                }
                            }
                        }
                    }
                    // Defaults are taken from the parent collection, and the toolbar is built only
                    // when the module names one.
                    Defaults = ParentCollection.ParentDefaults;
                    this.Toolbar = !Util.IsBlank(Toolbar) ? ParentCollection.GetToolBar(Toolbar) : null;

                    // Search settings and saved searches are loaded for the parent collection name
                    // of the setting's object.
                    this.SearchSettings = List.LoadFilters(GlobalVars.ConfToken.ObjectsConfiguration[this.TimelineSetting.EntityConfiguration.ObjectName].ParentName);
                    this.SavedSearches = List.LoadUserSavedSearches(GlobalVars.ConfToken.ObjectsConfiguration[this.TimelineSetting.EntityConfiguration.ObjectName].ParentName);
                }
                catch (Exception ex)
                {
                    LocalizedException.ThrowLocalizedException(ex);
                }
            }
        }

        /// <summary>
        /// Timeline setting current value in Timeline view
        /// </summary>
        public class TimelineSetting
        {
            public string TimelineSettingName { get; }
            public string TimelineSettingDescrip { get; }
            public TimelineEntityConfiguration EntityConfiguration { get; }
            public bool Advanced { get; }
            public bool Editable { get; }
            public string EventPageTypeId { get; }
            public bool WithGroups { get; }
            public bool ShowItemsWithoutGroup { get; }
            public string TitleItemsWithoutGroup { get; }
            public string LayoutName { get; }
            public string DefaultRangeName { get; }
            public bool ShowControls { get; }
            public bool OnInsertOpenNewWithDefaults { get; }
            public string PropertyDescrip { get; }
            public string PropertyStartDate { get; }
            public bool CanEditPropertyStartDate { get; }
            public string PropertyEndDate { get; }
            public bool CanEditPropertyEndDate { get; }
            public string PropertyGroup { get; }
            public bool CanEditPropertyGroup { get; }
            public string GroupViewName { get; }
            public string GroupIdField { get; }
            public string GroupDescripField { get; }
            public string GroupClassNameField { get; }
            public string GroupStyleField { get; }
            public string GroupContentTemplate { get; }
            public string ItemViewName { get; }
            public string ItemDescripField { get; }
            public string ItemStartDateField { get; }
            public string ItemEndDateField { get; }
            public string ItemGroupField { get; }
            public string ItemEditableField { get; }
            public string ItemClassNameField { get; }
            public string ItemStyleField { get; }
            public string ItemTypeField { get; }
            public string ItemContentTemplate { get; }
            public string ItemVisibleFrameTemplate { get; }
            public string OnMovingFunction { get; }
            public string OnMoveFunction { get; }
            public string OnDropObjectOnItemFunction { get; }
            public string OnDeleteFunction { get; }
            public string OnAddFunction { get; }
            public string CustomOptions { get; }
            public int DefaultTime { get; }
            /// <summary>
            /// Row limit passed to the item queries; it is 5000 when the MaxItems column is missing
            /// or null.
            /// </summary>
            public int MaxItems { get; }

            /// <summary>
            /// Reads the setting from the first row returned by pNet_LoadTimelineSetting. An
            /// unknown name returns no row, so Rows[0] throws, and the error is rethrown as "Error
            /// Creating Timeline Setting". Descriptions are translated in the Reports area, and
            /// templates go through TranslateMarker.
            /// </summary>
            public TimelineSetting(string TimelineSettingName)
            {
                try
                {
                    Translator translator = new Translator();
                    DataTable dtAux = new DataTable();
                    DataManager dataMgr = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);

                    BaseCollection myParam = new BaseCollection() { { "TimelineSettingName", TimelineSettingName } };
                    dataMgr.ExecuteStoredResult("pNet_LoadTimelineSetting", myParam, ref dtAux);
                    this.TimelineSettingName = dtAux.Rows[0]["TimelineSettingName"].ToString();
                    TimelineSettingDescrip = translator.Translate(dtAux.Rows[0]["TimelineSettingDescrip"].ToString(), eTranslation_Areas.Reports);
                    EntityConfiguration = new TimelineEntityConfiguration(dtAux.Rows[0]["ObjectName"].ToString());
                    Advanced = Convert.ToBoolean(dtAux.Rows[0]["Advanced"]);
                    Editable = Convert.ToBoolean(dtAux.Rows[0]["Editable"]);
                    EventPageTypeId = dtAux.Rows[0]["EventPageTypeId"].ToString();
                    WithGroups = Convert.ToBoolean(dtAux.Rows[0]["WithGroups"]);
                    ShowItemsWithoutGroup = Convert.ToBoolean(dtAux.Rows[0]["ShowItemsWithoutGroup"]);
                    TitleItemsWithoutGroup = translator.Translate(dtAux.Rows[0]["TitleItemsWithoutGroup"].ToString(), eTranslation_Areas.Reports);
                    LayoutName = dtAux.Rows[0]["LayoutName"].ToString();
                    DefaultRangeName = dtAux.Rows[0]["DefaultRangeName"].ToString();
                    ShowControls = Convert.ToBoolean(dtAux.Rows[0]["ShowControls"]);
                    OnInsertOpenNewWithDefaults = Convert.ToBoolean(dtAux.Rows[0]["OnInsertOpenNewWithDefaults"]);
                    PropertyDescrip = dtAux.Rows[0]["PropertyDescrip"].ToString();
                    PropertyStartDate = dtAux.Rows[0]["PropertyStartDate"].ToString();
                    // Each CanEdit flag asks user security whether the current user may edit that
                    // property of the object.
                    CanEditPropertyStartDate = GlobalVars.ConfToken.UserSecurity.CanEditProperty(EntityConfiguration.ObjectName, PropertyStartDate);
                    PropertyEndDate = dtAux.Rows[0]["PropertyEndDate"].ToString();
                    CanEditPropertyEndDate = GlobalVars.ConfToken.UserSecurity.CanEditProperty(EntityConfiguration.ObjectName, PropertyEndDate);
                    PropertyGroup = dtAux.Rows[0]["PropertyGroup"].ToString();
                    CanEditPropertyGroup = GlobalVars.ConfToken.UserSecurity.CanEditProperty(EntityConfiguration.ObjectName, PropertyGroup);
                    GroupViewName = dtAux.Rows[0]["GroupViewName"].ToString();
                    // In simple mode with a combo, dbcombo or multicombo group property, the group
                    // id field, display field and template come from the property's list
                    // configuration, and the class name and style fields stay null. Every other
                    // case reads these fields from the setting row.
                    if (!Advanced && WithGroups)
                    {
                        if (GlobalVars.ConfToken.ObjectsConfiguration[EntityConfiguration.ObjectName].Properties[PropertyGroup].ControlType == "dbcombo" || GlobalVars.ConfToken.ObjectsConfiguration[EntityConfiguration.ObjectName].Properties[PropertyGroup].ControlType == "combo" || GlobalVars.ConfToken.ObjectsConfiguration[EntityConfiguration.ObjectName].Properties[PropertyGroup].ControlType == "multicombo")
                        {
                            GroupIdField = GlobalVars.ConfToken.ObjectsConfiguration[EntityConfiguration.ObjectName].Properties[PropertyGroup].SQLValueField;
                            GroupDescripField = GlobalVars.ConfToken.ObjectsConfiguration[EntityConfiguration.ObjectName].Properties[PropertyGroup].SQLDisplayField;
                            GroupContentTemplate = translator.TranslateMarker(GlobalVars.ConfToken.ObjectsConfiguration[EntityConfiguration.ObjectName].Properties[PropertyGroup].Template);
                        }
                        else
                        {
                            GroupIdField = dtAux.Rows[0]["GroupIdField"].ToString();
                            GroupDescripField = dtAux.Rows[0]["GroupDescripField"].ToString();
                            GroupClassNameField = dtAux.Rows[0]["GroupClassNameField"].ToString();
                            GroupStyleField = dtAux.Rows[0]["GroupStyleField"].ToString();
                            // Advanced is false inside this branch, so GroupContentTemplate is
                            // always null here.
                            GroupContentTemplate = Advanced ? translator.TranslateMarker(dtAux.Rows[0]["GroupContentTemplate"].ToString()) : null;
                        }
                    }
                    else
                    {
                        GroupIdField = dtAux.Rows[0]["GroupIdField"].ToString();
                        GroupDescripField = dtAux.Rows[0]["GroupDescripField"].ToString();
                        GroupClassNameField = dtAux.Rows[0]["GroupClassNameField"].ToString();
                        GroupStyleField = dtAux.Rows[0]["GroupStyleField"].ToString();
                        // Here the group template is translated only for advanced settings;
                        // otherwise it is null.
                        GroupContentTemplate = Advanced ? translator.TranslateMarker(dtAux.Rows[0]["GroupContentTemplate"].ToString()) : null;
                    }
                    
                    ItemViewName = dtAux.Rows[0]["ItemViewName"].ToString();
                    ItemDescripField = dtAux.Rows[0]["ItemDescripField"].ToString();
                    ItemStartDateField = dtAux.Rows[0]["ItemStartDateField"].ToString();
                    ItemEndDateField = dtAux.Rows[0]["ItemEndDateField"].ToString();
                    ItemGroupField = dtAux.Rows[0]["ItemGroupField"].ToString();
                    ItemEditableField = dtAux.Rows[0]["ItemEditableField"].ToString();
                    ItemClassNameField = dtAux.Rows[0]["ItemClassNameField"].ToString();
                    ItemStyleField = dtAux.Rows[0]["ItemStyleField"].ToString();
                    ItemTypeField = dtAux.Rows[0]["ItemTypeField"].ToString();
                    ItemContentTemplate = translator.TranslateMarker(dtAux.Rows[0]["ItemContentTemplate"].ToString());
                    ItemVisibleFrameTemplate = translator.TranslateMarker(dtAux.Rows[0]["ItemVisibleFrameTemplate"].ToString());
                    OnMovingFunction = dtAux.Rows[0]["OnMovingFunction"].ToString();
                    // OnMoveFunction, OnDeleteFunction and OnAddFunction are read only when the
                    // result has those columns; otherwise they stay null.
                    if (dtAux.Columns.Contains("OnMoveFunction"))
                    {
                        OnMoveFunction = dtAux.Rows[0]["OnMoveFunction"].ToString();
                    }
                    OnDropObjectOnItemFunction = dtAux.Rows[0]["OnDropObjectOnItemFunction"].ToString();
                    if (dtAux.Columns.Contains("OnDeleteFunction"))
                    {
                        OnDeleteFunction = dtAux.Rows[0]["OnDeleteFunction"].ToString();
                    }
                    if (dtAux.Columns.Contains("OnAddFunction"))
                    {
                        OnAddFunction = dtAux.Rows[0]["OnAddFunction"].ToString();
                    }
                    // Default variables in CustomOptions are resolved for the current user through
                    // ParseDefaultVars before the text is stored.
                    CustomOptions = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(dtAux.Rows[0]["CustomOptions"].ToString());
                    DefaultTime = Convert.ToInt32(dtAux.Rows[0]["DefaultTime"]);
                    if (dtAux.Columns.Contains("MaxItems") && !Convert.IsDBNull(dtAux.Rows[0]["MaxItems"]))
                    {
                        MaxItems = Convert.ToInt16(dtAux.Rows[0]["MaxItems"]);
                    }
                    else
                    {
                        MaxItems = 5000;
                    }
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Creating Timeline Setting");
                }
            }

        }

        /// <summary>
        /// Item Entity configuration for Timeline
        /// </summary>
        public class TimelineEntityConfiguration
        {
            /// <summary>
            /// Object name
            /// </summary>
            public string ObjectName { get; }
            /// <summary>
            /// Collection name for class execution
            /// </summary>
            public string CollectionName { get; }
            /// <summary>
            /// Object table name
            /// </summary>
            public string TableName { get; }
            /// <summary>
            /// Primary Key of Object
            /// </summary>
            public ArrayList ObjectKeys { get; }
            /// <summary>
            /// Each of these flags is true only when both the object configuration and the current
            /// user's security allow the action.
            /// </summary>
            public bool CanInsert { get; }
            public bool CanUpdate { get; }
            public bool CanDelete { get; }

            /// <summary>
            /// Load Entity configuration for Timeline
            /// </summary>
            public TimelineEntityConfiguration(string ObjectName)
            {
                try
                {
                    this.ObjectName = ObjectName;
                    // The object's configuration supplies the collection name, table name and key
                    // fields; an unknown name fails here and is rethrown as "Error Creating
                    // Timeline Entity Configuration".
                    ObjectSettings configuration = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];

                    CollectionName = configuration.ParentName;
                    TableName = configuration.TableName;
                    ObjectKeys = configuration.KeyFields;
                    CanInsert = configuration.CanInsert && GlobalVars.ConfToken.UserSecurity.CanInsertObject(GlobalVars.ConfToken.ObjectsConfiguration[ObjectName]);
                    CanUpdate = configuration.CanUpdate && GlobalVars.ConfToken.UserSecurity.CanUpdateObject(GlobalVars.ConfToken.ObjectsConfiguration[ObjectName]);
                    CanDelete = configuration.CanDelete && GlobalVars.ConfToken.UserSecurity.CanDeleteObject(GlobalVars.ConfToken.ObjectsConfiguration[ObjectName]);
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Creating Timeline Entity Configuration");
                }
            }
        }
    }
}
