/*
 * Reads scheduler settings from configuration storage and turns records of configured objects into
 * calendar events. GetSchedulerTemplate loads the display setup for a module, either from the
 * module's own object or from a sysScheduler record named by the module. GetSchedulerConfig lists,
 * for a scheduler name, each linked object with the column names holding its dates, times,
 * duration, colors and keys, plus the current user's insert, view and edit rights.
 * GetSchedulerResult takes such column names as plain parameters, queries a view for rows
 * overlapping a time window and builds one SchedulerResult per row with normalized date and time
 * strings. All three read configuration and user security from the shared GlobalVars.ConfToken and
 * rethrow any failure as a Warning-level LocalizedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Security;
using OBRIVIA.Web;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
namespace OBRIVIA.UI
{

    public class Scheduler
    {
        /// <summary>
        /// Display settings for one scheduler, copied as text from a configuration record; only the
        /// three flags at the end are converted to booleans.
        /// </summary>
        [Serializable]
        public class SchedulerItemHelper
        {
            public string SchedulerName;
            public string ActiveMode;
            public string MonthView;
            public string AgendaWeekView;
            public string AgendaDayView;
            public string ListWeekView;
            public string SQLValueField;
            public string SQLDisplayField;
            public string SQLFilterField;
            public string DirectTemplate;
            public string ObjectName;
            public string ViewName;
            public string MaxTime;
            public string MinTime;
            public string OnClickEvent;
            public string OnClickJS;
            public string OnClickDayJS;
            public string TokenDefault;
            public string AllDaySlot;
            public string SlotDuration;
            public string PageType;
            public string Target;
            public bool EventLimit;
            public bool DisableResize;
            public bool DisableDrag;
        }
        /// <summary>
        /// Per-object configuration: the column names an object uses for its event fields, its key
        /// columns, icon and the current user's rights on it.
        /// </summary>
        [Serializable]
        public class SchedulerHelper
        {
            /// <summary>
            /// Column names of the object's key fields, in the order the EntityObject's
            /// KeyCollection yields them.
            /// </summary>
            public ArrayList key;
            public string table;
            public string SQLSentence;
            public string SchedulerName;
            public string ObjectName;
            public string ObjectDescrip;
            public string ViewName;
            public string StartDateField;
            public string EndDateField;
            public string StartTimeField;
            public string EndTimeField;
            public string DurationField;
            public string ColorField;
            public string DescripTemplate;
            public string Icon;
            public string UserIdField;
            public string TextColorField;
            public bool CanInsert;
            public bool CanView;
            public bool CanEdit;
            public string AllDayField;
        }
        /// <summary>
        /// One calendar event built from a single view row; dates are strings in yyyy-MM-dd form
        /// and times in hours:minutes form.
        /// </summary>
        [Serializable]
        public class SchedulerResult
        {
            /// <summary>
            /// Key values of the row as strings, in the same order as the key column names passed
            /// to GetSchedulerResult.
            /// </summary>
            public ArrayList Id;
            public string Descrip;
            public BaseCollection Row;
            public string StartDate;
            public string EndDate;
            public string StartTime;
            public string EndTime;
            public string Duration;
            public string Color;
            public string TextColor;
            public bool AllDayField;
        }

        /// <summary>
        /// Get Scheduler
        /// </summary>
        /// <param name="ModuleName">Module Name </param>
        /// <returns>SchedulerItemHelper</returns>
        public static SchedulerItemHelper GetSchedulerTemplate(string ModuleName)
        {
            try
            {
                var translator = new Translator();
                var moduleDef = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName);
                SchedulerItemHelper scheduler;
                EntityObject eo;
                // Without a scheduler name on the module, the settings come from the module's own
                // object and filter; otherwise they come from the sysScheduler record of that
                // name, with single quotes doubled so the name stays inside its SQL string
                // literal.
                if (moduleDef.SchedulerName.ToString() == "")
                {
                    eo = new EntityObject(moduleDef.ObjectName, moduleDef.ObjectFilter, GlobalVars.ConfToken);
                }
                else
                {
                    eo = new EntityObject("sysScheduler", "SchedulerName = '" + moduleDef.SchedulerName.ToString().Replace("'", "''") + "'", GlobalVars.ConfToken);
                }
                // Every column is read through ToString; Convert.ToBoolean on the last three
                // accepts only True or False in any letter case and throws on any other text,
                // including an empty value.
                scheduler = new SchedulerItemHelper
                {
                    SchedulerName = eo["SchedulerName"].ToString(),
                    ActiveMode = eo["ActiveMode"].ToString(),
                    MonthView = eo["MonthView"].ToString(),
                    AgendaWeekView = eo["AgendaWeekView"].ToString(),
                    AgendaDayView = eo["AgendaDayView"].ToString(),
                    ListWeekView = eo["ListWeekView"].ToString(),
                    SQLValueField = eo["SQLValueField"].ToString(),
                    SQLDisplayField = eo["SQLDisplayField"].ToString(),
                    SQLFilterField = eo["SQLFilterField"].ToString(),
                    DirectTemplate = translator.TranslateMarker(eo["DirectTemplate"].ToString()),
                    ObjectName = eo["ObjectName"].ToString(),
                    ViewName = eo["ViewName"].ToString(),
                    MaxTime = eo["MaxTime"].ToString(),
                    MinTime = eo["MinTime"].ToString(),
                    OnClickEvent = eo["OnClickEvent"].ToString(),
                    OnClickJS = eo["OnClickJS"].ToString(),
                    OnClickDayJS = eo["OnClickDayJS"].ToString(),
                    TokenDefault = eo["TokenDefault"].ToString(),
                    AllDaySlot = eo["AllDaySlot"].ToString(),
                    SlotDuration = eo["SlotDuration"].ToString(),
                    PageType = eo["EventPageTypeId"].ToString(),
                    Target = eo["EventTargetId"].ToString(),
                    EventLimit = Convert.ToBoolean(eo["EventLimit"].ToString()),
                    DisableResize = Convert.ToBoolean(eo["DisableResize"].ToString()),
                    DisableDrag = Convert.ToBoolean(eo["DisableDrag"].ToString())
                };

                // A blank page type or target falls back to view or modal1024x768, so the returned
                // helper has a non-empty value for both.
                if(scheduler.PageType == "")
                {
                    scheduler.PageType = "view";
                }

                if (scheduler.Target == "")
                {
                    scheduler.Target = "modal1024x768";
                }
                return scheduler;

            }
            catch (Exception ex)
            {
                // Any failure above reaches the caller as a Warning-level LocalizedException that
                // wraps the original exception.
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
            }
        }
        /// <summary>
        /// Lists every object attached to the named scheduler, together with its event column
        /// mapping and access rights.
        /// </summary>
        public static List<SchedulerHelper> GetSchedulerConfig(string Scheduler)
        {
            // Created before the try so the finally block can close the connection on both success
            // and failure.
            DataManager dm = new DataManager("ConfConnectionString");
            try
            {
                List<SchedulerHelper> schedulerHelper = new List<SchedulerHelper>();
                string table = "";
                // The scheduler name is bound as a VarChar(50) parameter rather than written into
                // the SQL text.
                List<DbParameter> parms = new List<DbParameter>
                {
                  new SqlParameter("@SchedulerName", SqlDbType.VarChar, 50) { Value = Scheduler },
                  };
                // Returns one row per object linked to the scheduler; the inner join drops links
                // whose object has no entry in Objects.
                string SQLCommand = @"select SchedulerName,so.ObjectName,o.Descrip as ObjectDescrip,ViewName,StartDateField,EndDateField,StartTimeField,EndTimeField,DurationField,ColorField,DescripTemplate,UserIdField,TextColorField,AllDayField"
                    + @" from Scheduler_Objects so"
                    + @" inner join Objects o ON so.ObjectName= o.ObjectName"
                    + @" Where SchedulerName = @SchedulerName";
                DataTable dt = dm.DataTable(SQLCommand, parms);
                // Each linked object becomes one SchedulerHelper; a scheduler name with no linked
                // objects yields an empty list, not an error.
                foreach (DataRow row in dt.Rows)
                {
                    var keys = new ArrayList();
                    string ObjectName = row["ObjectName"].ToString(); ;
                    string ObjectDescrip = row["ObjectDescrip"].ToString();
                    string ViewName = row["ViewName"].ToString();
                    string StartDateField = row["StartDateField"].ToString();
                    string EndDateField = row["EndDateField"].ToString();
                    string StartTimeField = row["StartTimeField"].ToString();
                    string EndTimeField = row["EndTimeField"].ToString();
                    string DurationField = row["DurationField"].ToString();
                    string ColorField = row["ColorField"].ToString();
                    string DescripTemplate = row["DescripTemplate"].ToString();
                    string UserIdField = row["UserIdField"].ToString();
                    string TextColorField = row["TextColorField"].ToString();
                    string AllDayField = row["AllDayField"].ToString();
                    // Loaded with an empty filter to read object metadata: table name, key
                    // collection, icon class and insert and view rights.
                    EntityObject eo = new EntityObject(ObjectName, "", GlobalVars.ConfToken);
                    // table is declared outside the loop but reassigned on every row, so each
                    // helper carries its own object's table.
                    table = eo.TableName;

                    // The edit right comes from the user's security entry for the object; an
                    // object with no entry is treated as editable.
                    UserObjectSecurityCollection osc = GlobalVars.ConfToken.UserSecurity.ObjectSecurity;
                    bool userCanUpdate;

                    if (osc.Contains(ObjectName))
                    {
                        userCanUpdate = osc[ObjectName]._CanUpdate;
                    }
                    else
                    {
                        userCanUpdate = true;
                    }

                    // If Util.IsBlank reports the flag blank, it is forced to true as well.
                    if (Util.IsBlank(userCanUpdate))
                    {
                        userCanUpdate = true;
                    }

                    // Iterate over the KeyCollection in EntityObject adding only the KEYS to the keys ArrayList.
                    if (eo.KeyCollection.Count > 0)
                    {
                        foreach (var k in eo.KeyCollection)
                        {
                            keys.Add(k.Key.ToString()); // We need to add the column name of the keys to the arrayList
                        }
                    }

                    // CanInsert and CanView come from the EntityObject itself, while CanEdit uses
                    // the user-security result computed above.
                    SchedulerHelper schedulerhelp = new SchedulerHelper
                    {
                        SchedulerName = Scheduler,
                        key = keys,
                        table = table,
                        ObjectName = ObjectName,
                        ObjectDescrip = ObjectDescrip,
                        ViewName = ViewName,
                        StartDateField = StartDateField,
                        EndDateField = EndDateField,
                        StartTimeField = StartTimeField,
                        EndTimeField = EndTimeField,
                        DurationField = DurationField,
                        ColorField = ColorField,
                        DescripTemplate = DescripTemplate,
                        Icon = eo.Configuration.IconClass,
                        UserIdField = UserIdField,
                        TextColorField = TextColorField,
                        CanInsert=eo.CanInsert,
                        CanView=eo.CanView,
                        CanEdit=userCanUpdate,
                        AllDayField = AllDayField
                    };
                    schedulerHelper.Add(schedulerhelp);
                }
                return schedulerHelper;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
            }
            finally
            {
                if (dm != null)
                {
                    dm.Close();
                }
            }
        }
        /// <summary>
        /// Return
        /// </summary>
        /// <param name="ObjectName" >Name of selected Object</param>
        /// <param name="ViewName" >View name of selected Object</param>
        /// <param name="Start">Incicio en formato 1987-08-10 16:45:00</param>
        /// <param name="End">final en formato 1987-08-10 16:45:00</param>
        /// <param name="StartDate">SQL SName of the Startdate</param>
        /// <param name="EndDate">SQL Name of the EndDate</param>
        /// <param name="StartTime">SQL Name of the StartTime</param> 
        /// <param name="EndTime">SQL Name of the EndTime</param>
        /// <param name="Duration">SQL Name of the Duration</param>
        /// <param name="DescripTemplate">String with name of the Fields</param>
        /// <param name="Keys">Arraylist with names of fields</param>
        /// <param name="Color">String with name of the SQL Colors</param>
        /// <returns>SchedulerResult</returns> 

        public static SchedulerResult[] GetSchedulerResult(string ObjectName, string ViewName, string Start, string End, string StartDate, string EndDate, string StartTime, string EndTime, string Duration, string DescripTemplate, string[] Keys, string Color, string UserIdField, string Filter, string TextColor, string AdditionalWhere,string TokenDefault, string AllDayField)
        {
            try
            {
                // Rows are read through the parent object configured for ObjectName, not through
                // ObjectName directly; the Where text built below is passed to GetDataView.
                EntityCollection eoc = new EntityCollection(GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ParentName, "", GlobalVars.ConfToken);
                // Starts empty and grows one slot per row, so a query with no matching rows
                // returns a zero-length array rather than null.
                SchedulerResult[] output = new SchedulerResult[0];
                int j = 0;
                string Options = "";
                string Where = "";
                Translator t = new Translator();
                //Token valor defecto sql
                if (TokenDefault != "")
                {
                    // TokenDefault is wrapped in double braces and expanded through the user's
                    // security context; the result becomes the user filter when Filter is empty.
                    Options = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars("{{" + TokenDefault + "}}");
                }

                // Single quotes in the window bounds are doubled because both are placed inside
                // quoted SQL literals; a null bound stays null.
                Start = Start?.Replace("'", "''");
                End = End?.Replace("'", "''");

                // The base condition selects overlapping events: start on or before the window end
                // and end on or after the window start, so an event from 09:00 to 11:00 matches a
                // window beginning at 10:00 on the same day. With a user column, an in-list on it
                // is added from Filter, or from the expanded token when Filter is empty; with
                // neither, only the date condition applies.
                if ((UserIdField == ""))
                {
                    Where = StartDate + " <= '" + End + "' and " + EndDate + " >= '" + Start + "'";
                }
                else
                {
                    if ((Filter == ""))
                    {
                        if ((Options == ""))
                        {
                            Where = StartDate + " <= '" + End + "' and " + EndDate + " >= '" + Start + "'";
                        }
                        else
                        {
                            Where = StartDate + " <= '" + End + "' and " + EndDate + " >= '" + Start + "' and " + UserIdField + " in ('" + Options + "')";
                        }
                    }
                    else
                    {
                        // Filter goes through SchedulerYear.QuoteInList and the result is placed
                        // between the quotes of the in-list.
                        Where = StartDate + " <= '" + End + "' and " + EndDate + " >= '" + Start + "' and " + UserIdField + " in ('" + SchedulerYear.QuoteInList(Filter) + "')";

                    }
                }
                // AdditionalWhere is appended exactly as given, with no separator, so any
                // connecting keyword has to be part of that text.
                if (AdditionalWhere != null)
                {
                    Where += AdditionalWhere;
                }
                foreach (DataRow row in eoc.GetDataView(ViewName, 0, 5000, Where).Rows)
                {
                    SchedulerResult result = new SchedulerResult();
                    var rowKeys = new ArrayList();
                    // Each key column name must exist in the view row; an unknown name makes the
                    // indexer throw and the whole call fails.
                    foreach (string key in Keys)
                    {
                        rowKeys.Add(row[key].ToString());
                    }

                    // Descrip is the translated template itself, the same for every row, as no row
                    // values are merged into it here. Color and TextColor are column names whose
                    // values in this row are copied.
                    result = new SchedulerResult
                    {
                        Id = rowKeys,
                        Descrip = t.TranslateMarker(DescripTemplate),
                        Row = SQLUtilities.DataRowToList(row, GlobalVars.ConfToken,false),
                        Color = row[Color].ToString(),
                        TextColor = row[TextColor].ToString()
                    };

                    try
                    {
                        // A named AllDayField column is parsed with Convert.ToBoolean; without one
                        // the event is never all-day.
                        if (AllDayField != "")
                        {
                            result.AllDayField = Convert.ToBoolean(row[AllDayField].ToString());
                        }
                        else
                        {
                            result.AllDayField = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new LocalizedException(ex, "Error getting AllDayField.", LocalizedException.SeverityTypes.Warning);
                    }

                    try
                    {
                        // A DateTime value gives both the date and an HH:mm time; any other value
                        // is parsed from its text and gives only the date, leaving StartTime null
                        // until the next step.
                        if (row[StartDate] is DateTime)
                        {
                            var FromDate = DateTime.Parse(row[StartDate].ToString());
                            result.StartDate = FromDate.ToString("yyyy-MM-dd");
                            result.StartTime = FromDate.ToString("HH:mm");
                        }
                        else
                        {
                            var FromDate = DateTime.Parse(row[StartDate].ToString());
                            result.StartDate = FromDate.ToString("yyyy-MM-dd");
                        }

                     }
                    catch (Exception ex)
                    {
                        throw new LocalizedException(ex, "Error getting StartDate.", LocalizedException.SeverityTypes.Warning);
                    }

                    try
                    {
                        // A separate StartTime column overrides the time taken from StartDate; if
                        // neither supplied a time, the start becomes 00:00.
                        if (StartTime != "")
                        {
                            result.StartTime = row[StartTime].ToString();
                        }
                        if ((Util.IsBlank(result.StartTime)))
                        {
                            result.StartTime = "00:00";
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new LocalizedException(ex, "Error getting StartTime.", LocalizedException.SeverityTypes.Warning);
                    }

                    try
                    {
                        // With no EndDate column, or a DBNull value in it, the event ends on its
                        // start date; a DateTime value also sets EndTime, which an EndTime column
                        // can still override below.
                        if (EndDate != "")
                        {
                            if (!(Convert.IsDBNull(row[EndDate])))
                            {
                                if (row[EndDate] is DateTime)
                                {
                                    var FromDate = DateTime.Parse(row[EndDate].ToString());
                                    result.EndDate = FromDate.ToString("yyyy-MM-dd");
                                    result.EndTime = FromDate.ToString("HH:mm");
                                }
                                else
                                {
                                    var FromDate = DateTime.Parse(row[EndDate].ToString());
                                    result.EndDate = FromDate.ToString("yyyy-MM-dd");
                                }
                            }
                            else
                            {
                                result.EndDate = result.StartDate;
                            }
                        }
                        else
                        {
                            result.EndDate = result.StartDate;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new LocalizedException(ex, "Error getting EndDate.", LocalizedException.SeverityTypes.Warning);
                    }


                    try
                    {
                        if (EndTime != "")
                        {

                            result.EndTime = row[EndTime].ToString();
                           
                        }
                        // A blank end time defaults to 00:00, which the Duration step below may
                        // replace.
                        if ((Util.IsBlank(result.EndTime)))
                        {
                            result.EndTime = "00:00";
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new LocalizedException(ex, "Error getting EndTime.", LocalizedException.SeverityTypes.Warning);
                    }

                
                {
                    try
                        {
                            // The three alternatives reduce to this: a Duration column is named
                            // and either the EndTime or the EndDate column is not. The end is then
                            // computed from the start plus the duration in minutes, replacing any
                            // end values set above.
                            if (((Duration != "") && (EndTime == "") && (EndDate == "")) || ((Duration != "") && (EndTime == "")) || ((Duration != "") && (EndDate == "")))
                            {
                                var FromDate = DateTime.Parse(row[StartDate].ToString());
                                // StartTime has been settled by the steps above, defaulting to
                                // 00:00 when nothing supplied it.
                                int fromtime = ConvertTimeStringToMinutes(result.StartTime);
                                int totalduration;
                                // An empty duration counts as zero minutes; any other text must
                                // parse as a whole number.
                                if (row[Duration].ToString() == "")
                                {
                                    totalduration = 0;
                                }
                                else
                                {
                                    totalduration = int.Parse(row[Duration].ToString());
                                }
                                int final = fromtime + totalduration;
                                // Each full day past midnight is removed and the date moved
                                // forward one day. Example: a start of 22:30 gives 1350 minutes; a
                                // duration of 120 makes 1470, which becomes 30 on the following
                                // day and prints as 0:30. A total of exactly 1440 stays on the
                                // start date and prints as 24:00, because hours are not
                                // zero-padded and only values above 1440 wrap.
                                while(final > 1440)
                                {
                                    final = final - 1440;
                                    FromDate = FromDate.AddDays(+1);
                                }
                                result.EndDate = FromDate.ToString("yyyy-MM-dd");
                                result.EndTime = (final/60) + ":" + (final%60).ToString("00");

                            }
                        }
                        catch (Exception ex)
                        {
                            throw new LocalizedException(ex, "Error getting Duration.", LocalizedException.SeverityTypes.Warning);
                        }


                        // The array is rebuilt one element larger for each row, the earlier
                        // results are copied over, and the new result is stored at index j.
                        SchedulerResult[] SchedulerResult1 = output;
                        output = new SchedulerResult[(j + 1)];
                        if ((SchedulerResult1 != null))
                        {
                            System.Array.Copy(SchedulerResult1, output, Math.Min((j + 1), (SchedulerResult1.Length)));
                        }
                        output.SetValue(result, j);
                        j++;
                    }
                }

                return output;

            }
            catch (Exception ex)
            {
                // Errors already wrapped by the inner handlers are caught here and wrapped once
                // more.
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
            }

        }
        /// <summary>
        /// Turns an hours:minutes string into minutes since midnight, so 09:15 gives 555; anything
        /// after a second colon is ignored, and a string with no colon makes the read of time[1]
        /// throw.
        /// </summary>
        private static int ConvertTimeStringToMinutes(string Time)
        {
            string[] time = Time.Split(':');
            int hours = Convert.ToInt32(time[0]);
            int minutes = Convert.ToInt32(time[1]);
            return hours * 60 + minutes;
        }
    }
}
