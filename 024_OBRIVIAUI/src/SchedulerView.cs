/*
 * Supplies a calendar view with its per-object configuration and its events. GetSchedulerConfig
 * reads the module's sysScheduler record and its Scheduler_Objects rows. It turns each row into a
 * config entry holding key fields, permissions, page type, target and click scripts.
 * GetSchedulerViewConfig takes those entries back from the caller and has GetSchedulerResult query
 * each object's view for the date range. The events pile up in one array that is threaded through
 * every call.
 */
using System;
using System.Data;
using System.Collections.Generic;
using OBRIVIA.Web;
using OBRIVIA.Utilities.General;
using OBRIVIA.Environment;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Localization;
using OBRIVIA.Exceptions;

using OBRIVIA.Backend.Models.ui;
using Newtonsoft.Json;
using OBRIVIA.Security;
using OBRIVIA.Data;
using OBRIVIA.Objects;

namespace OBRIVIA.UI
{
    public class SchedulerView
    {
        public static SchedulerViewControllerModel.SchedulerConfigResult[] GetSchedulerConfig(string ModuleName)
        {
            try
            {
                // Scheduler settings are found through the module's SchedulerName and read from
                // the sysScheduler entity.
                ModuleDefinition modDef = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);

                EntityObject Scheduler = new EntityObject("sysScheduler", "SchedulerName = '" + modDef.SchedulerName.ToString() + "'");

                string Table = "";
                int i = 0;

                // The array starts empty, not null, so a scheduler with no object rows returns an
                // empty array.
                SchedulerViewControllerModel.SchedulerConfigResult[] schedulerConfigResult = new SchedulerViewControllerModel.SchedulerConfigResult[0];

                // Scheduler_Objects lists which object, view, date field, colour field and
                // description template feed this scheduler, with one entry per row.
                string sqlScheduler = "Select ObjectName,ViewName,StartDateField,ColorField,DescripTemplate From Scheduler_Objects Where SchedulerName = '" +
                                      modDef.SchedulerName.ToString() + "'";
                string PageType = Scheduler["EventPageTypeId"].ToString();
                string Target = Scheduler["EventTargetId"].ToString();
                // Blank scheduler settings fall back to a "view" page opened in the
                // "modal1024x768" target, and the same pair is used for every object.
                if (PageType == "")
                {
                    PageType = "view";
                }
                if (Target == "")
                {
                    Target = "modal1024x768";
                }

                // The scheduler configuration is read through the "ConfConnectionString"
                // connection rather than a module connection.
                DataManager dm = new DataManager("ConfConnectionString");

                DataTable schedulerConfig = dm.DataTable(sqlScheduler);

                foreach (DataRow row in schedulerConfig.Rows)
                {

                    List<string> Key = new List<string>();

                    string ObjectName = row["ObjectName"].ToString();
                    string ViewName = row["ViewName"].ToString();
                    string StartDateField = row["StartDateField"].ToString();
                    string ColorField = row["ColorField"].ToString();
                    string DescripTemplate = row["DescripTemplate"].ToString();
                    bool CanInsert;
                    bool CanView;
                    bool CanEdit;

                    // The entity is opened with an empty where clause only to read its table name,
                    // key field names and permission flags.
                    EntityObject eo = new EntityObject(ObjectName, "");

                    Table = eo.TableName;

                    if (eo.KeyCollection.Count > 0)
                    {
                        // Key holds field names only, in KeyCollection order; GetSchedulerResult
                        // later reads each event's id values in this same order.
                        foreach (KeyValuePair<string, object> kv in eo.KeyCollection)
                        {
                            Key.Add(kv.Key.ToString());
                        }
                    }

                    CanInsert = eo.CanInsert;
                    CanView = eo.CanView;
                    CanEdit = eo.CanUpdate;

                    // OnClickJS and OnClickDayJS come from the scheduler record, so every object
                    // in this scheduler shares them.
                    SchedulerViewControllerModel.SchedulerConfigResult Result = new SchedulerViewControllerModel.SchedulerConfigResult()
                    {
                        ObjectName = ObjectName,
                        ViewName = ViewName,
                        StartDateField = StartDateField,
                        ColorField = ColorField,
                        DescripTemplate = DescripTemplate,
                        CanView = CanView,
                        CanEdit = CanEdit,
                        CanInsert = CanInsert,
                        Icon = eo.Configuration.IconClass,
                        Table = Table,
                        Key = Key,
                        PageType = PageType,
                        Target = Target,
                        OnClickJS = Scheduler["OnClickJS"].ToString(),
                        OnClickDayJS = Scheduler["OnClickDayJS"].ToString()
                    };

                    // The array grows by one per row: a new array of size i + 1 is made and the
                    // old entries are copied in. With two entries already stored, i is 2, so a
                    // 3-slot array is made, slots 0 and 1 are copied and the new entry goes into
                    // slot 2.
                    SchedulerViewControllerModel.SchedulerConfigResult[] holder = schedulerConfigResult;
                    schedulerConfigResult = new SchedulerViewControllerModel.SchedulerConfigResult[i + 1];

                    if (holder != null)
                    {
                        Array.Copy(holder, schedulerConfigResult, Math.Min(i + 1, holder.Length));
                    }

                    schedulerConfigResult.SetValue(Result, i);
                    i += 1;

                }
                return schedulerConfigResult;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }

        /// <summary>
        /// Events from every config entry are gathered into one array, in config order. Result is
        /// passed into GetSchedulerResult and replaced by its return value each time, and an empty
        /// SchedulerConfig yields an empty array.
        /// </summary>
        public static SchedulerViewResult[] GetSchedulerViewConfig(string ObjName, string ObjectWhere, string ModuleName, string Start, string End,
                                                                   string AdditionalWhere, SchedulerViewControllerModel.SchedulerConfigResult[] SchedulerConfig)
        {
            try
            {
                SchedulerViewResult[] Result = new SchedulerViewResult[0];
                ModuleDefinition modDef = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);

                foreach (SchedulerViewControllerModel.SchedulerConfigResult Config in SchedulerConfig)
                {
                    // The module's object name and filter are passed along so the one object
                    // matching the module can have the module's where clause applied.
                    Result = GetSchedulerResult(Config.ObjectName, Config.ViewName, Start, End, Config.StartDateField,
                                                Config.Key, Config.ColorField, Result, Config.DescripTemplate, Config.PageType,
                                                Config.Target, Config.CanView, Config.CanEdit, AdditionalWhere, modDef.ObjectName, modDef.ObjectFilter, Config.Table, ObjName, ObjectWhere, ModuleName,
                                                Config.OnClickJS, Config.OnClickDayJS);
                }

                return Result;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }

        }

        /// <summary>
        /// Appends one event per row of ObjectName's view whose StartDate lies between Start and
        /// End. It returns a new array holding the earlier entries of Result followed by the new
        /// ones.
        /// </summary>
        private static SchedulerViewResult[] GetSchedulerResult(string ObjectName, string ViewName, string Start, string End, string StartDate, List<string> Keys,
                                                                string Color, SchedulerViewResult[] Result, string DescripTemplate, string PageType,
                                                                string Target, bool CanView, bool CanEdit, string AdditionalWhere, string ModObj, string ModWhere,
                                                                string Table, string ObjName, string ObjectWhere, string ModuleName, string OnClickJS, string OnClickDayJS)
        {
            try
            {
                // Rows are read through the parent collection of the configured object, with no
                // base filter.
                EntityCollection eo = new EntityCollection(GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ParentName, "");

                // Writing starts after the entries already collected for earlier objects.
                int i = Result.Length;
                // Single quotes in Start and End are doubled so each value stays inside its
                // literal. With StartDate EventDate, the text is EventDate >= '<Start>' and
                // EventDate <= '<End>'. The field name itself is inserted as is.
                string query = StartDate + " >= '" + (Start ?? "").Replace("'", "''") + "' and " + StartDate + " <= '" + (End ?? "").Replace("'", "''") + "'";

                string objModName = ModObj;
                Translator trans = new Translator();

                // The "{{objectname}}" placeholder, matched in any case, stands for the object
                // passed in by the caller.
                if (objModName.ToLower() == "{{objectname}}")
                {
                    objModName = ObjName;
                }

                if (Util.IsBlank(objModName) == false && GlobalVars.ConfToken.ObjectsConfiguration[objModName].IsCollection == true)
                {
                    objModName = GlobalVars.ConfToken.ObjectsConfiguration[objModName].DefaultChild;
                }

                // Only the module's own object gets the module's where clause, and only when the
                // module filter is non-empty. GetModuleInfo rewrites ObjectWhere by reference
                // before it is joined with " and ".
                if (ObjectName == objModName && ModWhere != "")
                {
                    Utils.GetModuleInfo(ref ObjName, ref ObjectWhere, ModuleName, "", null);
                    query = query + " and " + ObjectWhere;
                }
                if (AdditionalWhere != null)
                {
                    // AdditionalWhere is appended with no separator, so the caller's text must
                    // begin with its own connector, such as " and ".
                    query = query + AdditionalWhere;
                }
                DataTable data = eo.GetDataView(ViewName, 0, 5000, query, "", null);

                foreach (DataRow row in data.Rows)
                {
                    List<string> IDvalues = new List<string>();
                    // The date is parsed with the current culture; a value that does not parse
                    // throws, and the whole call ends in a LocalizedException.
                    DateTime StartDateValue = DateTime.Parse(row[StartDate].ToString());

                    foreach (string key in Keys)
                    {
                        // Id values line up with Keys, giving one string per key field in the same
                        // order.
                        IDvalues.Add(row[key].ToString());
                    }

                    SchedulerViewResult Item = new SchedulerViewResult()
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
                        OnClickDayJS = OnClickDayJS

                    };
                    // Same grow-by-one copy as in GetSchedulerConfig; i started at the incoming
                    // length, so earlier objects' events stay in front.
                    SchedulerViewResult[] holder = Result;
                    Result = new SchedulerViewResult[i + 1];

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
        /// One calendar event: calendar holds the source object name, id and key are parallel value
        /// and field-name lists, and Row carries the full data row.
        /// </summary>
        [Serializable]
        public class SchedulerViewResult
        {
            public string calendar;
            public List<string> id;
            public List<string> key;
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
            public string OnClickDayJS;
        }
    }
}
