/*
 * Supplies a yearly scheduler with holidays, events and filter-combo settings, all driven by the
 * sysScheduler record named by the module. GetSchedulerHolidays returns holiday dates in a range
 * when the record names a holiday object, view and date field. GetSchedulerYearConfig walks the
 * Scheduler_Objects rows and has GetSchedulerResult append each object's events in the range.
 * Events can be narrowed to a user list taken from Filter or from a default security token.
 * QuoteInList prepares the Filter text for an SQL in-list.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using OBRIVIA.Web;
using OBRIVIA.Utilities.General;
using OBRIVIA.Environment;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Localization;
using OBRIVIA.Exceptions;
using OBRIVIA.Data;
using OBRIVIA.Objects;

namespace OBRIVIA.UI
{
    public class SchedulerYear
    {
        [Serializable]
        public class SchedulerItemHelper
        {
            /// <summary>
            /// Holiday date as four-digit year, two-digit month and day.
            /// </summary>
            public string Date;
        }

        /// <summary>
        /// Returns one entry per holiday row in the range, or an empty array when the scheduler
        /// lacks any of the three holiday settings.
        /// </summary>
        public static SchedulerItemHelper[] GetSchedulerHolidays(string ModuleName, string Start, string End)
        {
            try
            {

                ModuleDefinition modDef = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);
                SchedulerItemHelper[] MonthList = new SchedulerItemHelper[0];
                EntityObject Scheduler;
                int i = 0;

                Scheduler = new EntityObject("sysScheduler", "SchedulerName = '" + modDef.SchedulerName.ToString() + "'");

                // All three settings are needed; if one is blank, no query runs and the empty
                // array is returned.
                if (Util.IsBlank(Scheduler["DateHolidayField"]) == false && Util.IsBlank(Scheduler["HolidaysObjectName"]) == false &&
                                     Util.IsBlank(Scheduler["HolidaysViewName"]) == false)
                {

                    // Quotes in Start and End are doubled so each value stays inside its literal,
                    // giving <DateHolidayField> >= '<Start>' and <DateHolidayField> <= '<End>'.
                    string query = Scheduler["DateHolidayField"].ToString() + " >= '" + (Start ?? "").Replace("'", "''") + "' and " + Scheduler["DateHolidayField"].ToString() + " <= '" + (End ?? "").Replace("'", "''") + "'";

                    // Holidays are read through the parent collection of the configured holiday
                    // object, with no base filter.
                    EntityCollection hc = new EntityCollection(GlobalVars.ConfToken.ObjectsConfiguration[Scheduler["HolidaysObjectName"].ToString()].ParentName,"");
                    DataTable holidays = hc.GetDataView(Scheduler["HolidaysViewName"].ToString(), 0, 5000, query);

                    foreach (DataRow row in holidays.Rows)
                    {
                        SchedulerItemHelper Item = new SchedulerItemHelper();

                        // Parsed with the current culture and reformatted; an unparseable value
                        // throws and ends the call in a LocalizedException.
                        DateTime holiday = DateTime.Parse(row[Scheduler["DateHolidayField"].ToString()].ToString());

                        Item.Date = holiday.ToString("yyyy-MM-dd");

                        // The array grows by one per row; with i at 3, a 4-slot array gets the 3
                        // old entries and the new date in slot 3.
                        SchedulerItemHelper[] holder = MonthList;
                        MonthList = new SchedulerItemHelper[i + 1];

                        if (holder != null)
                        {
                          Array.Copy(holder, MonthList, Math.Min(i + 1, holder.Length));
                        }
                        MonthList.SetValue(Item, i);
                        i += 1;
                    }

                }
                return MonthList;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }

        }

        /// <summary>
        /// One event in the year view; id and key are parallel ArrayLists of key values and key
        /// field names, and style holds the value of the configured style column, or "".
        /// </summary>
        [Serializable]
        public class SchedulerYearResult
        {
            public string calendar;
            public ArrayList id;
            public ArrayList key;
            public string table;
            public string eventName;
            public BaseCollection Row;
            public string Date;
            public string color;
            public string pageType;
            public string target;
            public bool canView;
            public bool canEdit;
            public string OnClickJS;
            public string style;
        }


        /// <summary>
        /// Same flow as the calendar view, but each Scheduler_Objects row is processed directly
        /// here. Filter and the scheduler's TokenDefault decide which users' events are included.
        /// </summary>
        public static SchedulerYearResult[] GetSchedulerYearConfig(string ObjName, string ObjectWhere, string ModuleName, string Start, string End,
                                                            string AdditionalWhere, string Filter)
        {
            try
            {
                ModuleDefinition modDef = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);
                EntityObject Scheduler = new EntityObject("sysScheduler", "SchedulerName = '" + modDef.SchedulerName.ToString() + "'");

                SchedulerYearResult[] Result = new SchedulerYearResult[0];

                string Table = "";
                // Compared with the calendar view, the query also reads UserIdField and
                // StyleField.
                string sqlScheduler = "Select ObjectName,ViewName,StartDateField,ColorField,DescripTemplate,UserIdField,StyleField From Scheduler_Objects Where SchedulerName = '" +
                                      modDef.SchedulerName.ToString() + "'";
                string PageType = Scheduler["EventPageTypeId"].ToString();
                string Target = Scheduler["EventTargetId"].ToString();
                // TokenDefault and OnClickJS are read once and shared by every object of the
                // scheduler.
                string TokenDefault = Scheduler["TokenDefault"].ToString();
                string OnClickJS = Scheduler["OnClickJS"].ToString();

                // Blank settings fall back to a "view" page in the "modal1024x768" target.
                if (PageType == "")
                {
                    PageType = "view";
                }
                if (Target == "")
                {
                    Target = "modal1024x768";
                }

                DataManager dm = new DataManager("ConfConnectionString");

                DataTable schedulerConfig = dm.DataTable(sqlScheduler);


                foreach (DataRow row in schedulerConfig.Rows)
                {

                    ArrayList Key = new ArrayList();

                    string ObjectName = row["ObjectName"].ToString();
                    string ViewName = row["ViewName"].ToString();
                    string StartDateField = row["StartDateField"].ToString();
                    string ColorField = row["ColorField"].ToString();
                    string DescripTemplate = row["DescripTemplate"].ToString();
                    string UserIdField = row["UserIdField"].ToString();
                    string Style = row["StyleField"].ToString();
                    bool CanView;
                    bool CanEdit;

                    // The entity is opened only to read its table name, key field names and
                    // view/update permissions.
                    EntityObject eo = new EntityObject(ObjectName, "");

                    Table = eo.TableName;

                    if (eo.KeyCollection.Count > 0)
                    {
                        foreach (KeyValuePair<string, object> kv in eo.KeyCollection)
                        {
                            Key.Add(kv.Key.ToString());
                        }
                    }

                    CanView = eo.CanView;
                    CanEdit = eo.CanUpdate;

                    // Result is threaded through each call so that events from all objects end up
                    // in one array, in row order.
                    Result = GetSchedulerResult(ObjectName, ViewName, Start, End, StartDateField, Key, ColorField,
                                                Result, DescripTemplate, PageType, Target, CanView, CanEdit, AdditionalWhere,
                                                modDef.ObjectName, modDef.ObjectFilter, Table, ObjName, ObjectWhere, ModuleName, Filter, UserIdField,
                                                TokenDefault, OnClickJS, Style);
                }

                return Result;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }

        }
        /// <summary>
        /// Appends one event per row of ObjectName's view whose StartDate lies in the range. User,
        /// module and additional conditions are added to the query when they apply.
        /// </summary>
        private static SchedulerYearResult[] GetSchedulerResult(string ObjectName, string ViewName, string Start, string End, string StartDate, ArrayList Keys,
                                                                string Color, SchedulerYearResult[] Result, string DescripTemplate, string PageType,
                                                                string Target, bool CanView, bool CanEdit, string AdditionalWhere, string ModObj, string ModWhere,
                                                                string Table, string ObjName, string ObjectWhere, string ModuleName, string Filter,
                                                                string UserIdField, string TokenDefault, string OnClickJS, string Style = "")
        {
            try
            {
                EntityCollection eo = new EntityCollection(GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ParentName, "");
                string StrDefaultRoles = "";
                int i = Result.Length;
                string query = StartDate + " >= '" + (Start ?? "").Replace("'", "''") + "' and " + StartDate + " <= '" + (End ?? "").Replace("'", "''") + "'";
                string objModName = ModObj;
                Translator trans = new Translator();


                // With a TokenDefault, "{{token}}" is expanded through the user's security context
                // into the default user list; without one the list stays empty.
                if (TokenDefault != "")
                {
                    StrDefaultRoles = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars("{{" + TokenDefault + "}}");
                }
                // The "{{objectname}}" placeholder, in any case, stands for the object passed in
                // by the caller, and a collection is swapped for its default child.
                if (objModName.ToLower() == "{{objectname}}")
                {
                    objModName = ObjName;
                }

                if (Util.IsBlank(objModName) == false && GlobalVars.ConfToken.ObjectsConfiguration[objModName].IsCollection == true)
                {
                    objModName = GlobalVars.ConfToken.ObjectsConfiguration[objModName].DefaultChild;
                }

                // For the module's own object, the module's where clause is applied when either
                // the module filter or the incoming ObjectWhere is non-blank. GetModuleInfo
                // rewrites ObjectWhere by reference first.
                if (ObjectName == objModName)
                {
                    if (Util.IsBlank(ModWhere) == false || Util.IsBlank(ObjectWhere) == false)
                    {
                        Utils.GetModuleInfo(ref ObjName, ref ObjectWhere, ModuleName, "");
                        query = query + " and " + ObjectWhere;
                    }

                }

                // User narrowing needs a UserIdField, and an explicit Filter wins over the default
                // list. Filter a', 'b becomes <UserIdField> in ('a','b'); with an empty Filter and
                // no default list, no user condition is added.
                if (UserIdField != "")
                {
                    if (Filter != "")
                    {
                        query = query + " and " + UserIdField + " in ('" + QuoteInList(Filter) + "')";
                    }
                    else if (StrDefaultRoles != "")
                    {
                        query = query + " and " + UserIdField + " in ('" + StrDefaultRoles + "')";
                    }
                }
                // Unlike the calendar view, the additional condition is joined with " and ", so
                // the caller passes a bare condition.
                if (Util.IsBlank(AdditionalWhere) == false)
                {
                    if (Util.IsBlank(query) == false)
                    {
                        query = query + " and " + AdditionalWhere;
                    }
                    else
                    {
                        query += AdditionalWhere;
                    }
                }

                DataTable data = eo.GetDataView(ViewName, 0, 5000, query);

                foreach (DataRow row in data.Rows)
                {
                    ArrayList IDvalues = new ArrayList();
                    // The start date is parsed with the current culture; a value that does not
                    // parse fails the whole call.
                    DateTime StartDateValue = DateTime.Parse(row[StartDate].ToString());
                    string StyleValue;

                    foreach (string key in Keys)
                    {
                        IDvalues.Add(row[key].ToString());
                    }

                    // The style column is optional; without one the field is empty.
                    StyleValue = Util.IsBlank(Style) ? "" : row[Style].ToString();

                    SchedulerYearResult Item = new SchedulerYearResult()
                    {
                        calendar = ObjectName.ToString(),
                        id = IDvalues,
                        key = Keys,
                        table = Table,
                        eventName = trans.TranslateMarker(DescripTemplate),
                        Row = SQLUtilities.DataRowToList(row, GlobalVars.ConfToken, false),
                        Date = StartDateValue.ToString("yyyy-MM-dd"),
                        color = row[Color].ToString(),
                        pageType = PageType,
                        target = Target,
                        canView = CanView,
                        canEdit = CanEdit,
                        OnClickJS = OnClickJS,
                        style = StyleValue

                };
                    // Grows the array by one and copies earlier entries, so events from previous
                    // objects stay in front.
                    SchedulerYearResult[] holder = Result;

                    Result = new SchedulerYearResult[i + 1];

                    if (holder != null)
                    {
                        Array.Copy(holder, Result, Math.Min(i + 1, holder.Length));
                    }

                    Result.SetValue(Item, i);
                    i += 1;
                }

                return Result;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }

        /// <summary>
        /// Turns a list like a', 'b (values separated by quote-comma-quote, with optional spaces)
        /// into a','b. Quotes inside each value are doubled, so O'Neil becomes O''Neil. The caller
        /// supplies the outer quotes and parentheses. Null gives "", which the caller wraps as
        /// ('').
        /// </summary>
        internal static string QuoteInList(string values)
        {
            // Input is expected without outer quotes; a leading or trailing quote would stay in
            // the first or last part and be doubled.
            string[] parts = Regex.Split(values ?? "", @"'\s*,\s*'");
            for (int n = 0; n < parts.Length; n++)
            {
                parts[n] = parts[n].Replace("'", "''");
            }
            return string.Join("','", parts);
        }

        /// <summary>
        /// Settings for the scheduler's filter combo: value, display and filter field names, a
        /// direct template, and the object and view to fill it from.
        /// </summary>
        [Serializable]
        public class SchedulerComboItemHelper
        {
            public string SQLValueField;
            public string SQLDisplayField;
            public string SQLFilterField;
            public string DirectTemplate;
            public string ObjectName;
            public string ViewName;
        }

        /// <summary>
        /// Copies six settings from the module's sysScheduler record as strings, with no defaults;
        /// a blank setting is returned blank.
        /// </summary>
        public static SchedulerComboItemHelper GetSchedulerCombo(string ModuleName)
        {
            try
            {
                EntityObject Scheduler = new EntityObject("sysScheduler", "SchedulerName = '" + GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName).SchedulerName + "'");
                SchedulerComboItemHelper Item = new SchedulerComboItemHelper();
                Item.SQLValueField = Scheduler["SQLValueField"].ToString();
                Item.SQLDisplayField = Scheduler["SQLDisplayField"].ToString();
                Item.SQLFilterField = Scheduler["SQLFilterField"].ToString();
                Item.DirectTemplate = Scheduler["DirectTemplate"].ToString();
                Item.ObjectName = Scheduler["ObjectName"].ToString();
                Item.ViewName = Scheduler["ViewName"].ToString();

                return Item;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }
    }
}
