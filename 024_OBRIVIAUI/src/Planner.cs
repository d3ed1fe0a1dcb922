/*
 * Builds the data a planner view needs: the planner's configuration, its modes and card types, the
 * rows of the first column, and the cards and draggable items that fall in a week or month range.
 * GetPlannerConfig is the entry point. It resolves the module's object and filter, merges search
 * and caller filters into one where clause, and loads the modes through GetPlannerModes and
 * GetPlannerModesCards. It then computes the date range with GetRangeDates and calls
 * GetFirstColumnList and GetListOfCards for the initial mode. GetCellListCards and
 * GetCardModeDraggableCards serve narrower reloads of one cell or of one card type's draggable
 * pool. Every card table passes through _cardsDataTable, and column names are lowercased before
 * rows become BaseCollection lists read through the shared GlobalVars.ConfToken.
 */
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Environment = OBRIVIA.Environment;
using OBRIVIA.bradeVik;
using OBRIVIA.Filtering;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Static helpers with no instance state; the nested classes are the serializable shapes the
    /// methods return.
    /// </summary>
    public class Planner
    {
        public static PlannerSettings GetPlannerConfig(string ObjectName, string? ObjectWhere, string ModuleName, string PageName,
            string AdditionalWhere, string GroupsFilter, string DraggableFilter, string PlannerInitDate, string PlannerInitMode, filterHelper[] FilterValues,
            object SearchId, string TimeMode = "week", KeyValuePairs[] Defaults = null)
        {
            // Opened on the configuration connection first; it is closed and replaced by the
            // planner's own connection once the planner row is known, and the finally block closes
            // whichever one is current at that point.
            DataManager objDBManager = new DataManager("ConfConnectionString", false);

            Translator objTranslator = new Translator();

            try
            {
                Encryption crypt = new Encryption();
                PlannerSettings plannerSettings = new PlannerSettings();

                // GetModuleInfo takes ObjectName and ObjectWhere by ref, so both may come back
                // changed before any of the steps below read them.
                Environment.ModuleDefinition modInfo = Utils.GetModuleInfo(ref ObjectName, ref ObjectWhere, ModuleName, PageName, Defaults);

                // An encrypted AdditionalWhere is decrypted here so that GetListOfCards receives
                // plain SQL; a blank or unencrypted value passes through as given.
                if (!Util.IsBlank(AdditionalWhere) && crypt.IsEncrypted(AdditionalWhere))
                {
                    AdditionalWhere = crypt.DeCrypt(AdditionalWhere);
                }

                // The module's PlannerSettings value is the key used to load the sysPlanner row
                // and its modes.
                string PlannerId = modInfo.PlannerSettings.ToString();

                if (ObjectName != modInfo.ObjectName)
                {
                    ObjectName = modInfo.ObjectName;
                }

                // With no start date the planner opens on today at midnight, kept as a string so
                // the later DateTime.Parse calls read it back in the same current culture it was
                // written in.
                if (Util.IsBlank(PlannerInitDate))
                {
                    DateTime dtmFrist = DateTime.Now;
                    dtmFrist = dtmFrist.Date;
                    PlannerInitDate = dtmFrist.ToString();
                }


                // For a collection object the default child object takes its place; that name is
                // what placeholders resolve against below.
                string childObjectName = ObjectName;
                if (!Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration.Objects(ObjectName).IsCollection == true)
                    childObjectName = GlobalVars.ConfToken.ObjectsConfiguration.Objects(ObjectName).DefaultChild;

                // Normalised to empty so the string checks and concatenations below never meet
                // null.
                if (ObjectWhere is null) ObjectWhere = "";

                // The module's own object name and filter may be the literal placeholders
                // {{ObjectName}} or {{ObjectWhere}}, matched case-insensitively through ToLower;
                // these take the child object name and the caller's where clause.
                string innerModuleObjectName = modInfo.ObjectName;
                string innerModuleObjectWhere = modInfo.ObjectFilter;
                if (innerModuleObjectName.ToLower() == "{{objectname}}")
                    innerModuleObjectName = childObjectName;

                if (innerModuleObjectWhere.ToLower() == "{{objectwhere}}")
                    innerModuleObjectWhere = ObjectWhere;


                // Any other {{...}} markers are filled from the child object's record selected by
                // ObjectWhere when a child name exists, otherwise from the current user's default
                // variables.
                if (innerModuleObjectName.Contains("{{") || innerModuleObjectWhere.Contains("{{"))
                {
                    if (!Util.IsBlank(childObjectName))
                    {
                        EntityObject objParentObject = new EntityObject(childObjectName, ObjectWhere, GlobalVars.ConfToken);
                        if (innerModuleObjectName.Contains("{{"))
                            innerModuleObjectName = objParentObject.ParseString(innerModuleObjectName);

                        if (innerModuleObjectWhere.Contains("{{"))
                            innerModuleObjectWhere = objParentObject.ParseString(innerModuleObjectWhere);
                    }
                    else
                    {
                        if (innerModuleObjectName.Contains("{{"))
                            innerModuleObjectName = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(innerModuleObjectName);

                        if (innerModuleObjectWhere.Contains("{{"))
                            innerModuleObjectWhere = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(innerModuleObjectWhere);
                    }

                }

                // Search filters apply only when FilterValues is given; the sysGenericSearch row
                // for SearchId supplies the search type, and GetSearchWhere turns the values into
                // a where clause against the resolved object name.
                string sWhereSearch = "";
                if (FilterValues != null)
                {
                    EntityObject? searchObject = new EntityObject("sysGenericSearch", "SearchId = " + SQLUtilities.FormatField(typeof(string), SearchId), GlobalVars.ConfToken);
                    sWhereSearch = Filtering.Search.GetSearchWhere(Convert.ToString(SearchId), searchObject["Type"].ToString(), FilterValues, innerModuleObjectName, GlobalVars.ConfToken.UserSecurity.UserId);

                    // The search clause is ANDed onto the module filter, each side wrapped in
                    // parentheses so OR terms inside either keep their meaning.
                    if (!Util.IsBlank(sWhereSearch))
                    {
                        if (Util.IsBlank(innerModuleObjectWhere))
                            innerModuleObjectWhere = sWhereSearch;
                        else
                            innerModuleObjectWhere = "(" + innerModuleObjectWhere + ") and (" + sWhereSearch + ")";
                    }

                }


                // Final filter is the module and search terms ANDed with the caller's where.
                // Example: module A=1, search B=2, caller C=3 give ((A=1) and (B=2)) and (C=3);
                // with a blank module part, ObjectWhere stays as the caller passed it.
                if (!Util.IsBlank(ObjectWhere) && !Util.IsBlank(innerModuleObjectWhere))
                    ObjectWhere = "(" + innerModuleObjectWhere + ") and (" + ObjectWhere + ")";
                else if (!Util.IsBlank(innerModuleObjectWhere))
                    ObjectWhere = innerModuleObjectWhere;

                // The planner row is loaded through the configuration token; its ConnStringId then
                // decides which database objDBManager talks to.
                EntityObject objPlanner = new EntityObject("sysPlanner", "PlannerId = '" + PlannerId + "'", GlobalVars.ConfToken);
                objDBManager.Close();
                objDBManager = new DataManager(objPlanner.Configuration.ConnStringId, false);
                _ = (string?)objDBManager.GetValue(string.Format("select ObjectChildName from Objects where ObjectName = '{0}'", ObjectName));

                // Any TimeMode other than month, including a blank one defaulted here, gets a
                // Monday-to-Sunday week from GetRangeDates.
                if (Util.IsBlank(TimeMode))
                    TimeMode = "week";

                DateTime[] dtRange = GetRangeDates(DateTime.Parse(PlannerInitDate), TimeMode);

                _ = objPlanner["TitleField"];


                // Modes come back ordered by their Order column, so mode 0 is the default when no
                // initial mode is supplied.
                List<PlannerModeSettings> modes = GetPlannerModes(PlannerId);

                plannerSettings.PlannerModes = modes;
                plannerSettings.PlannerId = PlannerId;
                if (modes.Count > 0)
                {
                    if (Util.IsBlank(PlannerInitMode))
                        PlannerInitMode = plannerSettings.PlannerModes[0].ModeId;

                    // PlannerInitMode must match one loaded ModeId, since Find returns null for an
                    // unknown id; a mode with no active card types yields an error message instead
                    // of data.
                    if (plannerSettings.PlannerModes.Find(x => x.ModeId == PlannerInitMode).CardsMode.Count > 0)
                    {
                        // PlannerName is translated in the Planners area, while the two error
                        // texts below use the Messages area.
                        plannerSettings.PlannerName = objTranslator.Translate((string)objPlanner["PlannerName"], OBRIVIA.Localization.eTranslation_Areas.Planners);
                        // PlannerObject and PlannerWhere hold the module's raw values,
                        // placeholders included, not the resolved names used for the queries.
                        plannerSettings.PlannerObject = modInfo.ObjectName;
                        plannerSettings.PlannerWhere = modInfo.ObjectFilter;
                        plannerSettings.MonthView = (bool)objPlanner["MonthViewMode"];
                        plannerSettings.StartDate = dtRange[0];
                        plannerSettings.EndDate = dtRange[1];
                        plannerSettings.TimeMode = TimeMode;
                        plannerSettings.PlannerInitDate = DateTime.Parse(PlannerInitDate);
                        plannerSettings.PlannerInitMode = PlannerInitMode;
                        // PageSize falls back to 100 when the module gives none or zero.
                        plannerSettings.PageSize = !Util.IsBlank(modInfo.PageSize) && modInfo.PageSize != 0 ? modInfo.PageSize : 100;

                        // CollectionName is the parent of ObjectName, which by now is the module's
                        // object name.
                        plannerSettings.CollectionName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ParentName;

                        // Both loaders get the fully combined ObjectWhere; cards also get the
                        // decrypted AdditionalWhere and the range from dtRange. Only the initial
                        // mode's data is loaded here.
                        plannerSettings.ItemGroups = GetFirstColumnList(PlannerInitMode, ObjectWhere, GroupsFilter);
                        plannerSettings.Items = GetListOfCards(PlannerInitMode, ObjectWhere, dtRange[0], dtRange[1], AdditionalWhere, Defaults, DraggableFilter);

                        plannerSettings.Toolbar = modInfo.Toolbar;
                        // Search settings are loaded for the same object name that CollectionName
                        // was derived from.
                        plannerSettings.SearchSettings = List.LoadFilters(ObjectName);
                    }
                    else
                    {
                        plannerSettings.ErrorMessage = objTranslator.Translate("There is no item configuration for this planner mode.", OBRIVIA.Localization.eTranslation_Areas.Messages);
                    }

                }
                else
                {
                    plannerSettings.ErrorMessage = objTranslator.Translate("There are no mode settings.", OBRIVIA.Localization.eTranslation_Areas.Messages);
                }

                // In the error cases the returned settings still carry PlannerId and PlannerModes,
                // so the caller gets the message alongside the mode list.
                return plannerSettings;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, closing whichever connection objDBManager
                // holds at that moment.
                if (objDBManager != null)
                    objDBManager.Close();
            }
        }


        /// <summary>
        /// Reads the planner's active modes in ascending [Order] and maps each row to a
        /// PlannerModeSettings, translating names and templates for the current user. Object names
        /// and id fields are lowercased to match the lowercased column names the data loaders
        /// produce. Each mode issues its own card query through GetPlannerModesCards.
        /// </summary>
        private static List<PlannerModeSettings> GetPlannerModes(string PlannerId)
        {
            Translator objTranslator = new Translator();
            EntityCollection plannerModesCollection = new EntityCollection("sysPlannerModes", "PlannerId = '" + PlannerId + "' AND Active=1", GlobalVars.ConfToken);
            List<PlannerModeSettings> modesList = new List<PlannerModeSettings>();
            foreach (DataRow rwPlannerData in plannerModesCollection.DataManager.DataTable(plannerModesCollection.SQLDataSentence("[Order] ASC")).Rows)
            {
                PlannerModeSettings plannerMode = new PlannerModeSettings();
                string PlannerModeId = (string)rwPlannerData["PlannerModeId"];

                plannerMode.ModeId = PlannerModeId;
                plannerMode.PlannerId = PlannerId;
                plannerMode.ModeName = objTranslator.Translate((string)rwPlannerData["ModeDescription"], OBRIVIA.Localization.eTranslation_Areas.Planners);
                // Optional text columns become empty strings when blank; required ones are cast
                // directly, so a NULL in one of those raises an InvalidCastException.
                plannerMode.ModeTitleTemplate = Util.IsBlank(rwPlannerData["ModeTitleTemplate"]) ? "" : (string)rwPlannerData["ModeTitleTemplate"];
                plannerMode.FirstColObject = rwPlannerData["FirstColObjectName"].ToString().ToLower();
                plannerMode.FisrtColViewName = (string)rwPlannerData["FirstColViewName"];
                plannerMode.FirstColId = rwPlannerData["FirstColObjectId"].ToString().ToLower();
                plannerMode.FirstColTemplate = objTranslator.TranslateMarker((string)rwPlannerData["FirstColTemplate"]);
                // Built from the configuration token and the current user's rights; see
                // PlannerEntityConfiguration.
                plannerMode.FirstColEntityConfiguration = new PlannerEntityConfiguration(plannerMode.FirstColObject);

                plannerMode.DayMenuTemplate = Util.IsBlank(rwPlannerData["DayMenuTemplate"]) ? "" : objTranslator.TranslateMarker((string)rwPlannerData["DayMenuTemplate"]);
                plannerMode.CellMenuTemplate = Util.IsBlank(rwPlannerData["CellMenuTemplate"]) ? "" : objTranslator.TranslateMarker((string)rwPlannerData["CellMenuTemplate"]);

                plannerMode.Details = (bool)rwPlannerData["Details"];
                // Details fields are read only when Details is set; otherwise they stay null.
                if (plannerMode.Details)
                {
                    plannerMode.DetailsCollection = (string)rwPlannerData["DetailsObjectName"];
                    plannerMode.DetailsView = (string)rwPlannerData["DetailsView"];
                    plannerMode.DetailsTemplate = objTranslator.TranslateMarker((string)rwPlannerData["DetailsTemplate"]);
                }

                plannerMode.CardsMode = GetPlannerModesCards(PlannerModeId);

                modesList.Add(plannerMode);
            }

            return modesList;
        }

        /// <summary>
        /// Loads the active card types of one mode and maps each to a ModesCardsSettings. The list
        /// is sorted by Order after loading, so its order does not depend on the query; List.Sort
        /// is not stable, so card types sharing an Order value may come out in either order.
        /// </summary>
        private static List<ModesCardsSettings> GetPlannerModesCards(string PlannerModeId)
        {
            Translator objTranslator = new Translator();
            EntityCollection plannerModesCards = new EntityCollection("sysPlannerModeCards", "PlannerModeId = '" + PlannerModeId + "' AND Active=1", GlobalVars.ConfToken);
            List<ModesCardsSettings> cardsModeList = new List<ModesCardsSettings>();


            foreach (EntityObject eoModeCard in plannerModesCards)
            {
                ModesCardsSettings modesCards = new ModesCardsSettings();
                modesCards.ModeCardId = (string)eoModeCard["ModeCardId"];
                modesCards.PlannerModeId = (string)eoModeCard["PlannerModeId"];
                modesCards.CardColName = (string)eoModeCard["CardObjectName"];
                modesCards.CardViewName = (string)eoModeCard["CardViewName"];
                modesCards.CardEntityConfiguration = new PlannerEntityConfiguration(modesCards.CardColName);

                modesCards.CardRowId = eoModeCard["CardRowId"].ToString().ToLower();
                modesCards.CardDateField = eoModeCard["CardDateField"].ToString().ToLower();
                modesCards.CardTemplate = objTranslator.TranslateMarker((string)eoModeCard["CardTemplate"]);
                modesCards.CardClassNameField = Util.IsBlank(eoModeCard["CardClassNameField"]) ? "" : eoModeCard["CardClassNameField"].ToString().ToLower();
                modesCards.CardStyleField = Util.IsBlank(eoModeCard["CardStyleField"]) ? "" : eoModeCard["CardStyleField"].ToString().ToLower();


                // Draggable settings, OnAddFunction included, are filled only for card types that
                // offer draggable items; the move and delete handlers below apply to every card
                // type.
                if ((bool)eoModeCard["DraggableObjects"])
                {
                    modesCards.DraggableCollection = (string)eoModeCard["DraggableObjectName"];
                    modesCards.DraggableViewName = (string)eoModeCard["DraggableViewName"];
                    modesCards.DraggableObjectId = eoModeCard["DraggableObjectId"].ToString().ToLower();
                    modesCards.DraggableTemplate = objTranslator.TranslateMarker((string)eoModeCard["DraggableTemplate"]);
                    modesCards.DraggablesRefresh = (bool)eoModeCard["DraggablesRefresh"];
                    modesCards.DraggableTitle = objTranslator.Translate((string)eoModeCard["DraggableTitle"], OBRIVIA.Localization.eTranslation_Areas.Planners);
                    modesCards.DraggableEntityConfiguration = new PlannerEntityConfiguration(modesCards.DraggableCollection);

                    modesCards.OnAddFunction = Util.IsBlank(eoModeCard["OnAddFunction"]) ? "" : (string)eoModeCard["OnAddFunction"];
                }

                modesCards.OnMoveFunction = Util.IsBlank(eoModeCard["OnMoveFunction"]) ? "" : (string)eoModeCard["OnMoveFunction"];
                modesCards.OnDeleteFunction = Util.IsBlank(eoModeCard["OnDeleteFunction"]) ? "" : (string)eoModeCard["OnDeleteFunction"];

                // The unboxing cast needs the Order column to hold an Int32.
                modesCards.Order = (int)eoModeCard["Order"];

                modesCards.Editable = (bool)eoModeCard["Editable"];
                // EditableTarget is read only for editable cards and left null otherwise.
                if ((bool)eoModeCard["Editable"])
                    modesCards.EditableTarget = (string)eoModeCard["EditableTarget"];

                cardsModeList.Add(modesCards);
            }

            cardsModeList.Sort(delegate (ModesCardsSettings x, ModesCardsSettings y)
            {
                return x.Order.CompareTo(y.Order);
            });

            return cardsModeList;
        }

        /// <summary>
        /// Returns the inclusive first and last day of the view. In month mode the range runs from
        /// day 1 to the next month's first day minus one, so a 30-day month ends on day 30 and
        /// February follows leap years. Any other mode gives a week starting on Monday.
        /// </summary>
        private static DateTime[] GetRangeDates(DateTime CurrentDate, string TimeMode)
        {

            DateTime startDate;
            DateTime endDate;

            if (TimeMode == "month")
            {
                startDate = new DateTime(CurrentDate.Year, CurrentDate.Month, 1);
                endDate = startDate.AddMonths(1).AddDays(-1);
            }
            else
            {
                // DayOfWeek numbers Sunday as 0; adding 6 modulo 7 makes Monday 0 and Sunday 6.
                // For a Wednesday, (3 + 6) % 7 = 2, so start goes back two days to Monday and end
                // is six days later, a Sunday. The time of day of CurrentDate carries over to both
                // bounds.
                DayOfWeek currentDay = (DayOfWeek)(((int)CurrentDate.DayOfWeek + 6) % 7);
                startDate = CurrentDate.AddDays(-(int)currentDay);
                endDate = startDate.AddDays(6);
            }


            return new DateTime[] { startDate, endDate };
        }


        /// <summary>
        /// Returns a mode's first-column rows as BaseCollections with lowercase keys, read from the
        /// mode's first-column view filtered by PlannerFilter and, when given, GroupsFilter.
        /// </summary>
        public static List<BaseCollection> GetFirstColumnList(string PlannerModeId, string PlannerFilter, string GroupsFilter = null)
        {
            DataManager dteControlTool = new DataManager("ConfConnectionString", false);

            try
            {
                DataManager objDBManagerSched = null;

                // PlannerModeId has its single quotes doubled before it is placed in the literal.
                EntityObject modeData = new EntityObject("sysPlannerMode", "PlannerModesObjects.PlannerModeId = '" + PlannerModeId?.Replace("'", "''") + "'", GlobalVars.ConfToken);
                new EntityObject((string)modeData["FirstColObjectName"], GlobalVars.ConfToken);
                // Queries go through the parent collection of the first-column object, on that
                // object's connection string.
                EntityCollection FirstColumns = new EntityCollection(GlobalVars.ConfToken.ObjectsConfiguration.Objects((string)modeData["FirstColObjectName"]).ParentName, GlobalVars.ConfToken);
                string connectionSourceCol = GlobalVars.ConfToken.ObjectsConfiguration.Objects((string)modeData["FirstColObjectName"]).ConnStringId;


                // When the user's connection carries an SQL context, the manager is opened with it
                // and its pre and post statements; otherwise a plain connection is used.
                if (FirstColumns.UserConnectionString.SQLContext == null)
                    objDBManagerSched = new DataManager(connectionSourceCol, false);
                else
                    objDBManagerSched = new DataManager(connectionSourceCol, true, FirstColumns.UserConnectionString.SQLContext, FirstColumns.UserConnectionString.PreSQLContext, FirstColumns.UserConnectionString.PostSQLContext);

                // PlannerFilter, the combined where from GetPlannerConfig, goes into the view
                // sentence; GroupsFilter is then added on top with AddWhere.
                var firstCols = FirstColumns.buildSQLViewSentence((string)modeData["FirstColViewName"], PlannerFilter);

                if (!Util.IsBlank(GroupsFilter))
                    firstCols = SQLUtilities.AddWhere(firstCols, GroupsFilter);

                // Reads with the bounds 0 and 50000, then closes the manager before the table is
                // reshaped.
                DataTable groupsData = objDBManagerSched.DataSet(firstCols, 0, 50000).Tables[0];
                objDBManagerSched.Close();
                // Column names are lowercased so keys line up with the lowercased FirstColId and
                // related fields in PlannerModeSettings; renaming leaves the collection's
                // membership unchanged, so the loop can rename while iterating.
                foreach (DataColumn col in groupsData.Columns)
                {
                    groupsData.Columns[col.ColumnName].ColumnName = col.ColumnName.ToLower();
                }


                return SQLUtilities.DataTableToList(groupsData, GlobalVars.ConfToken);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dteControlTool != null)
                    dteControlTool.Close();
            }
        }


        /// <summary>
        /// Loads the cards whose date falls in DateStart..DateEnd for every card type of a mode,
        /// plus each draggable card type's pool of items, and returns both as lowercase-keyed
        /// lists. Tables from different card types are merged, so the result columns are the union
        /// of theirs and a row from one type is null in another type's columns.
        /// </summary>
        public static CardsData GetListOfCards(string PlannerModeId, string PlannerFilter, DateTime DateStart, DateTime DateEnd, string AdditionalWhere = null, KeyValuePairs[] Defaults = null, string DraggableFilter = null)
        {

            DataManager dteControlTool = new DataManager("ConfConnectionString", false);

            try
            {


                DataManager objDBManagerSched = null;


                CardsData plannerCards = new CardsData();

                EntityCollection plannerModeCards = new EntityCollection("sysPlannerModeCards", "PlannerModeCards.PlannerModeId = '" + PlannerModeId?.Replace("'", "''") + "'", GlobalVars.ConfToken);
                
                DataTable cardData = new DataTable();
                DataTable cardDraggableData = new DataTable();   
                
                foreach (EntityObject eoModeCard in plannerModeCards)
                {       

                    Int16 intConfIndex;
                    Int16 intDraggableConfIndex;

                    // Convert.ToInt16 throws OverflowException for values above 32767, so both
                    // limits must fit in a short.
                    intConfIndex = System.Convert.ToInt16(eoModeCard["MaxItems"]);
                    intDraggableConfIndex = System.Convert.ToInt16(eoModeCard["MaxDraggableItems"]);


                    // The tool connection is reopened on each card configuration's connection and
                    // the previous one closed, so the finally block only has the last one to
                    // close.
                    dteControlTool.Close();
                    dteControlTool = new DataManager(eoModeCard.Configuration.ConnStringId, false);
                    // The card object is a child; its parent collection name drives the data view
                    // query below.
                    object objParentName = dteControlTool.GetValue(string.Format("select ObjectName from Objects where ObjectChildName=  '{0}'", eoModeCard["CardObjectName"]));


                    // Half-open range on the card's date column: from DateStart's day up to but
                    // excluding the day after DateEnd, both as invariant yyyyMMdd strings, so the
                    // whole last day is included. For a Monday-to-Sunday week the upper bound is
                    // the following Monday.
                    string sqlWhere = "(" + eoModeCard["CardDateField"]?.ToString() + " >= '" + DateStart.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + "' AND " + eoModeCard["CardDateField"]?.ToString() + " < '" + DateEnd.Date.AddDays(1).ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + "')";

                    // PlannerFilter and AdditionalWhere are ANDed in, each in its own parentheses.
                    if (!Util.IsBlank(PlannerFilter))
                    {
                        sqlWhere = sqlWhere + " AND (" + PlannerFilter + ")";
                    }
                    
                    if (!Util.IsBlank(AdditionalWhere))
                    {
                        sqlWhere = sqlWhere + " AND (" + AdditionalWhere + ")";
                    }

                    // MaxItems goes in as the row bound next to 0 for this card type's view.
                    DataTable SchedulerData = new EntityCollection((string)objParentName, GlobalVars.ConfToken).GetDataView((string)eoModeCard["CardViewName"], 0, intConfIndex, sqlWhere, "", null);

                    // Normalises the table in place before merging; see _cardsDataTable.
                    _cardsDataTable(ref SchedulerData, eoModeCard); 

                    cardData.Merge(SchedulerData);

                 
                    if ((bool)eoModeCard["DraggableObjects"])
                    {
                        EntityCollection FirstColumns = new EntityCollection(GlobalVars.ConfToken.ObjectsConfiguration.Objects((string)eoModeCard["DraggableObjectName"]).ParentName, GlobalVars.ConfToken);
                        string connectionSource = GlobalVars.ConfToken.ObjectsConfiguration.Objects((string)eoModeCard["DraggableObjectName"]).ConnStringId;

                        if (FirstColumns.UserConnectionString.SQLContext == null)
                            objDBManagerSched = new DataManager(connectionSource, false);
                        else
                            objDBManagerSched = new DataManager(connectionSource, true, FirstColumns.UserConnectionString.SQLContext, FirstColumns.UserConnectionString.PreSQLContext, FirstColumns.UserConnectionString.PostSQLContext);

                        // The draggable pool has no date condition; its view SQL is built with no
                        // filter, then gets placeholders filled, the card's DraggableObjectWhere
                        // and the caller's DraggableFilter.
                        var availableJobs = FirstColumns.buildSQLViewSentence((string)eoModeCard["DraggableViewName"], "");
                        
                        BaseCollection myCollection = new BaseCollection();

                        // Util.ParseString is given a single value, ObjectWhere set to
                        // PlannerFilter, for placeholders in the view SQL.
                        myCollection.Add("ObjectWhere", PlannerFilter);
                        availableJobs = Util.ParseString(availableJobs, myCollection);

                        if (!Util.IsBlank(eoModeCard["DraggableObjectWhere"]))
                        {  
                            // DraggableObjectWhere is first resolved against the collection, then
                            // against the caller's Defaults, before it is added as a condition.
                            string objWhere = FirstColumns.ParseString((string)eoModeCard["DraggableObjectWhere"]);
                              objWhere = Utils.ParseTextWithDefaults(objWhere, Defaults);
                            availableJobs = SQLUtilities.AddWhere(availableJobs, objWhere);
                        }

                        if (!Util.IsBlank(DraggableFilter))
                        {
                            availableJobs = SQLUtilities.AddWhere(availableJobs, DraggableFilter);
                        }


                        DataTable availableJobsData = objDBManagerSched.DataSet(availableJobs, 0, intDraggableConfIndex).Tables[0];
                        objDBManagerSched.Close();

                        // When the result has no _CardModeId column, a _CardConfigId column is
                        // added whose default, the ModeCardId, fills every existing row, so each
                        // draggable item carries the id of its card type.
                        if (!availableJobsData.Columns.Contains("_CardModeId"))
                        {
                            DataColumn col = new DataColumn
                            {
                                ColumnName = "_CardConfigId",
                                DataType = typeof(string),
                                DefaultValue = eoModeCard["ModeCardId"]
                            };
                            availableJobsData.Columns.Add(col);
                        }


                        // Merging adds the rows, and any new columns, to the pool of earlier card
                        // types; names are lowercased again after each merge.
                        cardDraggableData.Merge(availableJobsData);

                        foreach (DataColumn col in cardDraggableData.Columns)
                        {
                            cardDraggableData.Columns[col.ColumnName].ColumnName = col.ColumnName.ToLower();
                        }
                    }

                }

                // Both tables become lists of BaseCollection; when no card type is draggable,
                // ItemsDraggable is built from a table with no rows.
                plannerCards.Items = SQLUtilities.DataTableToList(cardData, GlobalVars.ConfToken);
                plannerCards.ItemsDraggable = SQLUtilities.DataTableToList(cardDraggableData, GlobalVars.ConfToken);

                return plannerCards;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dteControlTool != null)
                    dteControlTool.Close();
            }
        }

        /// <summary>
        /// Reloads the cards of one planner cell: for every card type of the mode, the rows whose
        /// date column falls on CellDay and whose row id column equals CellRowId. ItemsDraggable is
        /// returned as null.
        /// </summary>
        public static CardsData GetCellListCards(string PlannerModeId, string CellDay, string CellRowId)
        {
            DataManager dteControlTool = new DataManager("ConfConnectionString", false);

            try
            {


                CardsData plannerCards = new CardsData();

                EntityCollection plannerModeCards = new EntityCollection("sysPlannerModeCards", "PlannerModeCards.PlannerModeId = '" + PlannerModeId?.Replace("'", "''") + "'", GlobalVars.ConfToken);

                DataTable cardData = new DataTable();

                foreach (EntityObject eoModeCard in plannerModeCards)
                {
                    // Both lookups run on the configuration connection: the parent collection to
                    // query and the table name used to qualify the columns.
                    object objParentName = dteControlTool.GetValue(string.Format("select ObjectName from Objects where ObjectChildName=  '{0}'", eoModeCard["CardObjectName"]));
                    object objCardTableName = dteControlTool.GetValue(string.Format("select TableName from Objects where ObjectChildName=  '{0}'", eoModeCard["CardObjectName"]));


                    EntityCollection FirstColumns = new EntityCollection((string)objParentName, GlobalVars.ConfToken);

                    // CONVERT(date, ...) drops the time part, so any time on CellDay matches;
                    // CellDay and CellRowId have single quotes doubled, and both columns are
                    // qualified with the card's table name.
                    string sqlWhere = "(CONVERT(date," + (string)objCardTableName + "." + eoModeCard["CardDateField"] + ") = '" + CellDay?.Replace("'", "''") + "' AND " + (string)objCardTableName + "." + eoModeCard["CardRowId"] + " = '" + CellRowId?.Replace("'", "''") + "')";

                    // Uses 5000 as the row bound for each card type.
                    DataTable SchedulerData = FirstColumns.GetDataView((string)eoModeCard["CardViewName"], 0, 5000, sqlWhere, "", null);

                    _cardsDataTable(ref SchedulerData, eoModeCard);

                    cardData.Merge(SchedulerData);

                }

                plannerCards.Items = SQLUtilities.DataTableToList(cardData, GlobalVars.ConfToken);
                plannerCards.ItemsDraggable = null;

                return plannerCards;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dteControlTool != null)
                    dteControlTool.Close();
            }
        }


        /// <summary>
        /// Reloads only the draggable pool of one card type, applying its DraggableObjectWhere, the
        /// caller's Defaults and DraggableFilter. Items is always null; ItemsDraggable is null when
        /// the card type has no draggable objects.
        /// </summary>
        public static CardsData GetCardModeDraggableCards(string ModeCardId, string DraggableFilter, KeyValuePairs[] Defaults = null)
        {
            DataManager? objDBManagerSched = null;
            DataManager objDBManagerPlannerId = new DataManager("ConfConnectionString", false);

            try
            {
                EntityObject modeData = new EntityObject("sysPlannerModeCard", "PlannerModeCards.ModeCardId= '" + ModeCardId?.Replace("'", "''") + "'", GlobalVars.ConfToken);

                CardsData plannerCards = new CardsData();

                if ((bool)modeData["DraggableObjects"])
                {
                    DataTable cardDraggableData = new DataTable();
                    EntityCollection FirstColumns = new EntityCollection(GlobalVars.ConfToken.ObjectsConfiguration.Objects((string)modeData["DraggableObjectName"]).ParentName, GlobalVars.ConfToken);
                    string connectionSource = GlobalVars.ConfToken.ObjectsConfiguration.Objects((string)modeData["DraggableObjectName"]).ConnStringId;

                    if (FirstColumns.UserConnectionString.SQLContext == null)
                        objDBManagerSched = new DataManager(connectionSource, false);
                    else
                        objDBManagerSched = new DataManager(connectionSource, true, FirstColumns.UserConnectionString.SQLContext, FirstColumns.UserConnectionString.PreSQLContext, FirstColumns.UserConnectionString.PostSQLContext);

                    var sqlStringModeCard = FirstColumns.buildSQLViewSentence((string)modeData["DraggableViewName"], "");
                    // Placeholders are parsed with an empty collection here, where GetListOfCards
                    // supplies ObjectWhere.
                    sqlStringModeCard = Util.ParseString(sqlStringModeCard, new BaseCollection());


                    if (!Util.IsBlank(modeData["DraggableObjectWhere"]))
                    {
                        string objWhere = FirstColumns.ParseString((string)modeData["DraggableObjectWhere"]);
                        objWhere = Utils.ParseTextWithDefaults(objWhere, Defaults);
                        sqlStringModeCard = SQLUtilities.AddWhere(sqlStringModeCard, objWhere);
                    }

                    if (!Util.IsBlank(DraggableFilter))
                    {
                        sqlStringModeCard = SQLUtilities.AddWhere(sqlStringModeCard, DraggableFilter);
                    }

                    // MaxDraggableItems bounds the rows read; a value above 32767 makes
                    // Convert.ToInt16 throw.
                    Int16 intDraggableConfIndex = System.Convert.ToInt16(modeData["MaxDraggableItems"]);
                    DataTable availableJobsData = objDBManagerSched.DataSet(sqlStringModeCard, 0, intDraggableConfIndex).Tables[0];

                    if (!availableJobsData.Columns.Contains("_CardModeId"))
                    {
                        DataColumn col = new DataColumn
                        {
                            ColumnName = "_CardConfigId",
                            DataType = typeof(string),
                            DefaultValue = modeData["ModeCardId"]
                        };
                        availableJobsData.Columns.Add(col);
                    }

                    cardDraggableData.Merge(availableJobsData);

                    foreach (DataColumn col in cardDraggableData.Columns)
                    {
                        cardDraggableData.Columns[col.ColumnName].ColumnName = col.ColumnName.ToLower();
                    }

                    plannerCards.ItemsDraggable = SQLUtilities.DataTableToList(cardDraggableData, GlobalVars.ConfToken);
                }
                else
                    plannerCards.ItemsDraggable = null;

                plannerCards.Items = null;

                return plannerCards;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // objDBManagerSched stays null unless the card type is draggable, hence its
                // separate check.
                if (objDBManagerPlannerId != null)
                    objDBManagerPlannerId.Close();
                if (objDBManagerSched != null)
                    objDBManagerSched.Close();
            }
        }






        /// <summary>
        /// Adds per-card-type metadata columns and turns the date column into a yyyyMMdd string
        /// under the same name in lowercase. Each metadata column is added only when absent, and
        /// its DefaultValue fills every row already in the table, so all rows of one card type
        /// carry its ModeCardId, Order, Editable and EditableTarget. It runs once per fetched
        /// table, before that table is merged with other card types.
        /// </summary>
        private static void _cardsDataTable(ref DataTable cardData, EntityObject CardObject)
        {
            if (!cardData.Columns.Contains("_CardModeId"))
            {
                DataColumn col = new DataColumn
                {
                    ColumnName = "_CardConfigId",
                    DataType = typeof(string),
                    DefaultValue = CardObject["ModeCardId"]
                };
                cardData.Columns.Add(col);
            }

            if (!cardData.Columns.Contains("_CardPriorty"))
            {
                DataColumn col = new DataColumn
                {
                    ColumnName = "_CardPriorty",
                    DataType = typeof(Int32),
                    DefaultValue = CardObject["Order"]
                };
                cardData.Columns.Add(col);
            }

            if (!cardData.Columns.Contains("_Editable"))
            {
                DataColumn col = new DataColumn
                {
                    ColumnName = "_Editable",
                    DataType = typeof(Boolean),
                    DefaultValue = CardObject["Editable"]
                };
                cardData.Columns.Add(col);
            }

            if (!cardData.Columns.Contains("_EditableTarget"))
            {
                DataColumn col = new DataColumn
                {
                    ColumnName = "_EditableTarget",
                    DataType = typeof(string),
                    DefaultValue = CardObject["EditableTarget"]
                };
                cardData.Columns.Add(col);
            }

            if (!cardData.Columns.Contains("_ItemDate"))
            {
                DataColumn col = new DataColumn
                {
                    ColumnName = "_ItemDate",
                    DataType = typeof(string)
                };
                cardData.Columns.Add(col);
            }

            // The date column must hold a DateTime in every row, since a NULL date makes the cast
            // throw. Time of day is dropped: any time on one day gives the same eight-digit
            // string.
            foreach (DataRow row in cardData.Rows)
            {
                row["_ItemDate"] = ((DateTime)row[(string)CardObject["CardDateField"]]).ToString("yyyyMMdd");
                row[(string)CardObject["CardDateField"]] = DBNull.Value;
            }

            // The original DateTime column is removed and _ItemDate takes its name in lowercase,
            // so the date field ends up as a string column.
            cardData.Columns.Remove((string)CardObject["CardDateField"]);
            cardData.Columns["_ItemDate"].ColumnName = CardObject["CardDateField"].ToString().ToLower();

            // All remaining names are lowercased, matching the lowercased field names stored in
            // ModesCardsSettings.
            foreach (DataColumn col in cardData.Columns)
            {
                cardData.Columns[col.ColumnName].ColumnName = col.ColumnName.ToLower();
            }


        }






        /// <summary>
        /// Everything GetPlannerConfig returns for one planner view. ErrorMessage is a plain field
        /// set only when the planner has no modes or the initial mode has no card types; in those
        /// cases the data properties besides PlannerId and PlannerModes stay unset.
        /// </summary>
        [Serializable]
        public class PlannerSettings
        {
            public string PlannerId { get; set; }
            public string PlannerName { get; set; }
            public string PlannerObject { get; set; }
            public string PlannerWhere { get; set; }
            public string TimeMode { get; set; }
            public string PlannerTitle { get; set; }
            public bool MonthView { get; set; }
            public string PlannerInitMode { get; set; }
            public DateTime PlannerInitDate { get; set; }
            /// <summary>
            /// StartDate and EndDate are the inclusive day range from GetRangeDates.
            /// </summary>
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public List<PlannerModeSettings> PlannerModes { get; set; }
            public int PageSize { get; set; }
            public string ErrorMessage;
            public ModuleToolbar Toolbar { get; set; }
            public string CollectionName { get; set; }

            public SearchSettingsCollection SearchSettings { get; set; }

            public List<BaseCollection> ItemGroups { get; set; }
            public CardsData Items { get; set; }

        }

        /// <summary>
        /// One planner mode, built from a sysPlannerModes row by GetPlannerModes; its CardsMode
        /// list is sorted by Order.
        /// </summary>
        [Serializable]
        public class PlannerModeSettings
        {
            public string ModeId { get; set; }

            public string PlannerId { get; set; }

            public string ModeName { get; set; }

            public string ModeTitleTemplate { get; set; }

            /// <summary>
            /// FirstColObject and FirstColId are lowercased when filled.
            /// </summary>
            public string FirstColObject { get; set; }

            public string FisrtColViewName { get; set; }

            public string FirstColId { get; set; }

            public string FirstColTemplate { get; set; }

            public PlannerEntityConfiguration FirstColEntityConfiguration { get; set; }

            /// <summary>
            /// The Details fields that follow are filled only when Details is true.
            /// </summary>
            public bool Details { get; set; }

            public string DetailsCollection { get; set; }

            public string DetailsView { get; set; }

            public string DetailsTemplate { get; set; }

            public string CellMenuTemplate { get; set; }

            public string DayMenuTemplate { get; set; }
            public List<ModesCardsSettings> CardsMode { get; set; }

        }

        /// <summary>
        /// One card type of a mode. The draggable fields and OnAddFunction are set only for card
        /// types with draggable objects, and EditableTarget only for editable ones; field names
        /// such as CardRowId and CardDateField are lowercased.
        /// </summary>
        [Serializable]
        public class ModesCardsSettings
        {
            public string ModeCardId { get; set; }
            public string PlannerModeId { get; set; }
            public string CardColName { get; set; }
            public string CardViewName { get; set; }
            public string CardId { get; set; }

            public PlannerEntityConfiguration CardEntityConfiguration { get; set; }

            public string CardRowId { get; set; }
            public string CardDateField { get; set; }
            public string CardTemplate { get; set; }
            public string CardClassNameField { get; set; }
            public string CardStyleField { get; set; }

            public bool Draggables { get; set; }
            public string DraggableCollection { get; set; }
            public string DraggableViewName { get; set; }

            public string DraggableObjectId { get; set; }

            public string DraggableTitle { get; set; }
            public string DraggableTemplate { get; set; }
            public bool DraggablesRefresh { get; set; }

            public PlannerEntityConfiguration DraggableEntityConfiguration { get; set; }
            public string OnAddFunction { get; set; }

            public string OnMoveFunction { get; set; }

            public string OnDeleteFunction { get; set; }

            public int Order { get; set; }

            public bool Active { get; set; }
            public bool Editable { get; set; }

            public string EditableTarget { get; set; }



        }

        /// <summary>
        /// Card lists for the planner. Both start as empty lists, but GetCellListCards and
        /// GetCardModeDraggableCards set the list they don't load to null, so callers must check
        /// for null.
        /// </summary>
        [Serializable]
        public class CardsData
        {
            public List<BaseCollection> ItemsDraggable { get; set; } = new List<BaseCollection>();
            public List<BaseCollection> Items { get; set; } = new List<BaseCollection>();
        }


        /// <summary>
        /// Snapshot of an object's configuration for the client; CanInsert, CanUpdate and CanDelete
        /// are true only when the object allows the action and the current user's security allows
        /// it as well.
        /// </summary>
        public class PlannerEntityConfiguration
        {

            public string ObjectName { get; }
            public string CollectionName { get; }
            public string Descrip { get; }
            public string Icon { get; }
            public string TableName { get; }
            public System.Collections.ArrayList ObjectKeys { get; }
            public bool CanInsert { get; }
            public bool CanUpdate { get; }
            public bool CanDelete { get; }

            public PlannerEntityConfiguration(string ObjectName)
            {
                try
                {
                    this.ObjectName = ObjectName;
                    var info = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];

                    CollectionName = info.ParentName;
                    Descrip = info.Description;
                    Icon = info.IconClass;
                    TableName = info.TableName;
                    ObjectKeys = info.KeyFields;

                    CanInsert = info.CanInsert && GlobalVars.ConfToken.UserSecurity.CanInsertObject(info);
                    CanUpdate = info.CanUpdate && GlobalVars.ConfToken.UserSecurity.CanUpdateObject(info);
                    CanDelete = info.CanDelete && GlobalVars.ConfToken.UserSecurity.CanDeleteObject(info);
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as a LocalizedException of Requirement severity,
                    // carrying the original exception.
                    throw new LocalizedException(ex, "Error Creating Planner Entity Configuration", LocalizedException.SeverityTypes.Requirement);
                }
            }
        }
    }
}
