/*
 * Exposes static entry points that read, insert, update and delete configured entities, and that
 * fetch their views, counts, column names, templates, navigation nodes and configuration, all on
 * the global configuration token. Most methods first check the object's configuration to see
 * whether the name is a collection, then build either an EntityObject or an EntityCollection on
 * the given where clause. Client values arrive as key/value pairs and are converted to each
 * property's declared data type before being written. Results travel back as EntityHelper or
 * TemplateHelper, with dates, time spans and byte arrays turned into forms a client can send back.
 * Failures are mostly logged through Sentinel with the operation name and connection id, then
 * rethrown wrapped in LocalizedException.
 */
using DevExpress.XtraReports.UI;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Environment;
using static OBRIVIA.User.Interface.UserNavigateNodes;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace OBRIVIA.UI
{
    public class Entity
    {
        /// <summary>
        /// Page size used by GetView and GetTemplate when the caller leaves PageSize blank; the
        /// page number then defaults to "0".
        /// </summary>
        private const int defaultPagesize = 5000;

        [Serializable]
        public class EntityHelper
        {
            /// <summary>
            /// Filled from BasicProperties after a read, insert or update; delete results leave it
            /// null.
            /// </summary>
            public BasicPropertyCollection Properties { get; set; }
            public String ObjectName { get; set; }
            public String ObjectWhere { get; set; }
            public String JSCode { get; set; }
            public String WarningMessage { get; set; }
            public String SuccessMessage { get; set; }
            public String LastProcessName { get; set; }
            public String LastAfterProcessName { get; set; }
        }

        [Serializable]
        public class TemplateHelper
        {
            public Template Template { get; set; }
            public List<BaseCollection> TemplateData { get; set; }
        }

        /// <summary>
        /// Builds the entity from ObjectWhere, which a null turns into an empty string, and refuses
        /// it unless CanView. Each non-blank property value whose runtime type name contains "date"
        /// is cast to DateTime and sent as UTC. A TimeSpan becomes its string form, and a byte
        /// array becomes base64, which InsertEntity and UpdateEntity accept back.
        /// </summary>
        public static Entity.EntityHelper ReadEntity(String ObjectName, String ObjectWhere)
        {
            // Stays empty until the entity's configuration is read, so a failure in the
            // constructor is logged without a connection id.
            var ConnId = "";
            try
            {
                if (ObjectWhere == null) ObjectWhere = "";

                var o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                ConnId = o.Configuration.ConnStringId;
                if (!(o.CanView)) throw new InvalidOperationException("Access Denied");
                var ret = new EntityHelper();
                ret.Properties = o.BasicProperties(null, true);
                foreach (var prop in ret.Properties.Values)
                {
                    if(!Util.IsBlank(prop.Value) && prop.Value.GetType().ToString().ToLower().Contains("date"))
                    {
                        // ToUniversalTime treats an unspecified-kind value as local time, so the
                        // client receives the value shifted by the server's offset.
                        prop.Value = ((DateTime)prop.Value).ToUniversalTime();
                    }
                    else if (!Util.IsBlank(prop.Value) && (prop.Value.GetType().ToString().ToLower().Contains("timespan")))
                    {
                        prop.Value = (prop.Value).ToString();
                    }
                    else if (!Util.IsBlank(prop.Value) && (prop.Value.GetType().ToString().ToLower() == "system.byte[]"))
                    {
                        prop.Value = Convert.ToBase64String((Byte[])prop.Value);
                    }
                }
                return ret;
            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, ObjectWhere, ConnId, "Read", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }


        /// <summary>
        /// Writes each allowed incoming property onto a new entity, which shares the caller's
        /// DataManager when one is given. It checks licence limits for the object and process
        /// definitions, then inserts and returns the saved state with its key where-string. A
        /// property that is client read-only, not editable or not viewable is skipped silently
        /// rather than rejected.
        /// </summary>
        public static Entity.EntityHelper InsertEntity(String ObjectName, Utilities.General.KeyValuePairs[] Properties, String LastProcessName = null, String LastAfterProcessName = null, DataManager dm = null)
        {
            var ConnId = "";
            try
            {
                EntityObject o;

                if (dm != null) o = new EntityObject(ObjectName, GlobalVars.ConfToken, dm);
                else o = new EntityObject(ObjectName, GlobalVars.ConfToken);

                ConnId = o.Configuration.ConnStringId;

                foreach (var prop in Properties)
                {
                    if (!o.Properties()[prop.Key].ClientReadOnly && o.Properties()[prop.Key].CanEdit && o.Properties()[prop.Key].CanView)
                    {
                        // A blank value is stored as DBNull whatever the declared type, so a blank
                        // never reaches the type conversions below.
                        if (Util.IsBlank(prop.Value))
                            o[prop.Key] = DBNull.Value;
                        else if (o.Properties()[prop.Key].DataType.ToString().ToLower() == "system.guid")
                        {
                            o[prop.Key] = Guid.Parse(prop.Value.ToString());
                        }
                        else if (o.Properties()[prop.Key].DataType.ToString().ToLower() == "system.timespan")
                        {
                            TimeSpan t;
                            // TryParse with the current culture only validates the input; the
                            // stored value comes from the invariant-culture Parse on the next
                            // line.
                            if (!TimeSpan.TryParse(prop.Value.ToString(), out t)) throw new LocalizedException("Invalid Time Value");
                            o[prop.Key] = TimeSpan.Parse(prop.Value.ToString(), CultureInfo.InvariantCulture);
                        }
                        else if (o.Properties()[prop.Key].DataType.ToString().ToLower().Contains("date"))
                        {
                            // Removing "Z" stops DateTime.Parse from converting a UTC-marked
                            // string to local time, so 10:30Z is stored as 10:30 with no zone
                            // shift. The result is then converted to the exact declared type.
                            var dt = DateTime.Parse(prop.Value.ToString().Replace("Z", ""));
                            o[prop.Key] = Convert.ChangeType(dt, Type.GetType(o.Properties()[prop.Key].DataType), CultureInfo.InvariantCulture);
                        }
                        else if (o.Properties()[prop.Key].DataType.ToString().ToLower() == "system.byte[]")
                        {
                            // A data URL such as "data:image/png;base64,AAAA" is cut back to
                            // "AAAA", the text after "base64," (7 characters), before base64
                            // decoding.
                            if(prop.Value.ToString().StartsWith("data:"))
                            {
                                prop.Value = prop.Value.ToString().Substring(prop.Value.ToString().IndexOf("base64,") + 7);
                            }
                            o[prop.Key] = Convert.FromBase64String(prop.Value.ToString());
                        }
                        else
                            o[prop.Key] = Convert.ChangeType(prop.Value.ToString(), Type.GetType(o.Properties()[prop.Key].DataType), CultureInfo.InvariantCulture);
                    }
                }

                // Only for the object and process definition tables, matched case-insensitively:
                // if the licence flag is set and the matching maximum flag is reached, the insert
                // is refused before the permission check.
                if (ObjectName.ToLower().Equals("sysobject") || ObjectName.ToLower().Equals("sysprocess"))
                {
                    var current = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));
                    if (Convert.ToBoolean(current.LGetValue("islicensed"))
                        && Convert.ToBoolean(current.LGetValue("MaximumObjectsReached")))
                    {
                        throw new InvalidOperationException("Maximum objects reached. Please delete objects or get new license");
                    }
                    if (Convert.ToBoolean(current.LGetValue("islicensed"))
                        && Convert.ToBoolean(current.LGetValue("MaximumProcessesReached")))
                    {
                        throw new InvalidOperationException("Maximum processes reached. Please delete processes or get new license");
                    }
                }


                // The insert permission is checked only after the values have been assigned, so a
                // conversion error surfaces before an access error.
                if (o.CanInsert)
                {
                    // A false result from Insert is turned into a throw of the entity's
                    // LastException, which reaches the catch below and is logged.
                    if (o.Insert(true, LastProcessName, LastAfterProcessName))
                    {
                        var ret = new EntityHelper();
                        ret.Properties = o.BasicProperties(null, true);
                        // The key where-string lets the client read, update or delete the new row
                        // in later calls.
                        ret.ObjectWhere = o.KeyWhereString;
                        ret.ObjectName = o.Name;
                        ret.JSCode = o.LastReturnvalues.JSCode;
                        ret.LastProcessName = o.LastReturnvalues.LastProcessName;
                        ret.LastAfterProcessName = o.LastReturnvalues.LastAfterProcessName;
                        ret.WarningMessage = o.LastReturnvalues.WarningMessage;
                        ret.SuccessMessage = o.LastReturnvalues.SuccessMessage;
                        // The date-formatting pass runs only when the insert returned script code.
                        // Otherwise the properties carry raw DateTime values, without the UTC
                        // conversion ReadEntity applies.
                        if(!Util.IsBlank(ret.JSCode))
                        {
                            ret.Properties = FormatPropertiesDates(ret.Properties);
                        }
                        return ret;
                    }
                    else
                        throw o.LastException;
                }
                else
                    throw new InvalidOperationException("Not enough credentials for insert action");

            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, "", ConnId, "Insert", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }

        /// <summary>
        /// Rewrites the collection in place and returns the same instance. A value whose type name
        /// contains "date" becomes "yyyy-MM-dd HH:mm", so 14:05:59 turns into 14:05 with the
        /// seconds dropped. A remaining type name containing "time", such as TimeSpan, becomes its
        /// ToString form, for example "01:30:00".
        /// </summary>
        private static BasicPropertyCollection FormatPropertiesDates(BasicPropertyCollection properties)
        {
            foreach (var prop in properties.Values)
            {
                if (!Util.IsBlank(prop.Value))
                {
                    // The "date" test comes first, so DateTime, whose name also contains "time",
                    // never reaches the TimeSpan branch.
                    if (prop.Value.GetType().ToString().ToLower().Contains("date"))
                    {
                        prop.Value = ((DateTime)prop.Value).ToString("yyyy-MM-dd HH:mm");
                    }
                    else if (prop.Value.GetType().ToString().ToLower().Contains("time"))
                    {
                        prop.Value = (prop.Value).ToString();
                    }
                }
            }
            return properties;
        }

        /// <summary>
        /// Loads the existing entity from ObjectWhere, applies the allowed incoming values with the
        /// same conversions as InsertEntity, and saves them if CanUpdate. It has no DataManager
        /// parameter and no licence check. Its fallback conversion hands the raw value to
        /// ChangeType rather than its string form, so values already of the right type pass through
        /// unchanged.
        /// </summary>
        public static Entity.EntityHelper UpdateEntity(String ObjectName, String ObjectWhere, Utilities.General.KeyValuePairs[] Properties, String LastProcessName = null, String LastAfterProcessName = null)
        {
            var ConnId = "";
            try
            {
                EntityObject o;
                o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);

                ConnId = o.Configuration.ConnStringId;
                foreach (var prop in Properties)
                {
                    if (!o.Properties()[prop.Key].ClientReadOnly && o.Properties()[prop.Key].CanEdit && o.Properties()[prop.Key].CanView)
                    {
                        // As in InsertEntity, a blank value becomes DBNull before any
                        // type-specific parsing.
                        if (Util.IsBlank(prop.Value))
                            o[prop.Key] = DBNull.Value;
                        else if (o.Properties()[prop.Key].DataType.ToString().ToLower() == "system.guid")
                        {
                            o[prop.Key] = Guid.Parse(prop.Value.ToString());
                        }
                        else if (o.Properties()[prop.Key].DataType.ToString().ToLower() == "system.timespan")
                        {
                            TimeSpan t;
                            if (!TimeSpan.TryParse(prop.Value.ToString(), out t)) throw new LocalizedException("Invalid Time Value");
                            o[prop.Key] = TimeSpan.Parse(prop.Value.ToString(), CultureInfo.InvariantCulture);
                        }
                        else if (o.Properties()[prop.Key].DataType.ToString().ToLower().Contains("date"))
                        {
                            // The "Z" suffix is dropped so the clock value is kept as sent rather
                            // than shifted to server-local time.
                            var dt = DateTime.Parse(prop.Value.ToString().Replace("Z", ""));
                            o[prop.Key] = Convert.ChangeType(dt, Type.GetType(o.Properties()[prop.Key].DataType), CultureInfo.InvariantCulture);
                        }
                        else if (o.Properties()[prop.Key].DataType.ToString().ToLower() == "system.byte[]")
                        {
                            if (prop.Value.ToString().StartsWith("data:"))
                            {
                                prop.Value = prop.Value.ToString().Substring(prop.Value.ToString().IndexOf("base64,") + 7);
                            }
                            o[prop.Key] = Convert.FromBase64String(prop.Value.ToString());
                        }
                        else
                            o[prop.Key] = Convert.ChangeType(prop.Value, Type.GetType(o.Properties()[prop.Key].DataType), CultureInfo.InvariantCulture);
                    }
                }

                // Update permission is checked after assignment; when it is missing, nothing is
                // saved and the catch logs an "Update" failure.
                if (o.CanUpdate)
                {
                    if (o.Update(true, LastProcessName, LastAfterProcessName))
                    {
                        EntityHelper ret = new EntityHelper();
                        ret.Properties = o.BasicProperties(null, true);
                        ret.ObjectWhere = o.KeyWhereString;
                        ret.ObjectName = o.Name;
                        ret.JSCode = o.LastReturnvalues.JSCode;
                        ret.LastProcessName = o.LastReturnvalues.LastProcessName;
                        ret.LastAfterProcessName = o.LastReturnvalues.LastAfterProcessName;
                        ret.WarningMessage = o.LastReturnvalues.WarningMessage;
                        ret.SuccessMessage = o.LastReturnvalues.SuccessMessage;
                        // As with inserts, dates are turned into strings only when script code
                        // came back.
                        if (!Util.IsBlank(ret.JSCode))
                        {
                            ret.Properties = FormatPropertiesDates(ret.Properties);
                        }
                        return ret;
                    }
                    else
                        throw o.LastException;
                }
                else
                    throw new InvalidOperationException("Not enough credentials for update action");

            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, ObjectWhere, ConnId, "Update", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }

        /// <summary>
        /// Returns the confirmation text of a collection or a single entity, chosen from the
        /// object's configuration. Unlike most methods here, it does not log through Sentinel; it
        /// only wraps the exception.
        /// </summary>
        public static String GetDeleteConfirm(String ObjectName, String ObjectWhere)
        {
            try
            {
                if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    return (new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken).DeleteConfirm);
                }
                else
                {
                    return (new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken).DeleteConfirm);

                }
            }
            catch (Exception e)
            {
                throw new LocalizedException(e);
            }
        }

        /// <summary>
        /// Routes to DeleteCollection or DeleteEntity by the object's configuration. Only the
        /// single-entity path receives the last-process names. Any exception, including those
        /// already wrapped by the callee, is wrapped once more.
        /// </summary>
        public static Entity.EntityHelper Delete(String ObjectName, String ObjectWhere, String LastProcessName = null, String LastAfterProcessName = null)
        {
            try
            {
                if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    return DeleteCollection(ObjectName, ObjectWhere);
                }
                else return DeleteEntity(ObjectName, ObjectWhere, LastProcessName, LastAfterProcessName);
            }
            catch (Exception e)
            {
                throw new LocalizedException(e);

            }

        }

        /// <summary>
        /// Deletes one entity loaded from ObjectWhere and returns only the script, process names
        /// and messages from the delete; no properties are returned.
        /// </summary>
        public static Entity.EntityHelper DeleteEntity(String ObjectName, String ObjectWhere, String LastProcessName = null, String LastAfterProcessName = null)
        {
            var ConnId = "";
            try
            {
                var o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                ConnId = o.Configuration.ConnStringId;

                // Deletion goes ahead either with CanDelete, or when a where clause was given yet
                // the loaded entity reports IsNew.
                if (o.CanDelete || (!Util.IsBlank(ObjectWhere) && (o.IsNew==true)))
                {
                    if (o.Delete(true, LastProcessName, LastAfterProcessName))
                    {
                        return new EntityHelper()
                        {
                            JSCode = o.LastReturnvalues.JSCode,
                            LastProcessName = o.LastReturnvalues.LastProcessName,
                            LastAfterProcessName = o.LastReturnvalues.LastAfterProcessName,
                            WarningMessage = o.LastReturnvalues.WarningMessage,
                            SuccessMessage = o.LastReturnvalues.SuccessMessage
                        };
                    }
                    else
                        throw o.LastException;
                }
                else
                    throw new InvalidOperationException("Not enough credentials for delete action");

            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, ObjectWhere, ConnId, "Delete", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }

        /// <summary>
        /// Deletes every row the collection's where clause selects. A blank where is rejected
        /// before the try block, so that case is not logged here and reaches the caller only
        /// through Delete's wrapper.
        /// </summary>
        private static Entity.EntityHelper DeleteCollection(String CollectionName, String ObjectWhere)
        {
            var ConnId = "";
            if (Util.IsBlank(ObjectWhere))
            {
                throw new InvalidOperationException("Collection Delete can not have empty Where");
            }
            try
            {
                var c = new EntityCollection(CollectionName, ObjectWhere, GlobalVars.ConfToken);
                ConnId = c.Configuration.ConnStringId;
                // Permission comes from the configuration of the collection's default child
                // object, not the collection itself.
                if (GlobalVars.ConfToken.ObjectsConfiguration[c.Configuration.DefaultChild].CanDelete)
                {
                    if (c.Delete(false))
                    {
                        return new EntityHelper();
                    }
                    else
                        throw c.DataManager.LastException;
                }
                else
                    throw new InvalidOperationException("Not enough credentials for delete action");
            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", CollectionName, ObjectWhere, ConnId, "Delete", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }

        }


        /// <summary>
        /// Builds navigation nodes for an entity or a collection. Blank Options returns four nodes,
        /// in order activities, reports, relations and entity screen. Options "processes",
        /// "reports" or "relations" (any case) returns just that node. Any other value returns an
        /// empty list. Defaults are passed only to the activities and report nodes.
        /// </summary>
        public static NavigationNodes GetProcesses(String ObjectName, String ObjectWhere, String Options, KeyValuePairs[] Defaults = null)
        {
            var ConnId = "";
            try
            {
                IEntity o;
                if (!GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                }
                else
                {
                    o = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                }

                ConnId = o.Configuration.ConnStringId;
                var l = new NavigationNodes();
                if (Util.IsBlank(Options))
                {
                    l.Add(o.NavigationNode(eNodeType.ActivitesScreen, Defaults));
                    l.Add(o.NavigationNode(eNodeType.ReportViewerScreen, Defaults));
                    l.Add(o.NavigationNode(eNodeType.RelationsScreen, null));
                    l.Add(o.NavigationNode(eNodeType.EntityScreen, null));
                }
                else
                {
                    if (Options.ToLower() == "processes") l.Add(o.NavigationNode(eNodeType.ActivitesScreen, Defaults));
                    else if (Options.ToLower() == "reports") l.Add(o.NavigationNode(eNodeType.ReportViewerScreen, Defaults));
                    else if (Options.ToLower() == "relations") l.Add(o.NavigationNode(eNodeType.RelationsScreen, null));
                }
                return l;
            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, ObjectWhere, ConnId, "GetProcesses", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }


        /// <summary>
        /// Returns rows as a list of BaseCollection. Without a view name, a collection returns one
        /// page of its data, and a single entity returns its first data table, or an empty list
        /// when it is new. With a view name, the named data view is paged and filtered. Page and
        /// PageSize must parse as integers, and a parse failure is logged like any other error.
        /// </summary>
        public static List<BaseCollection> GetView(String ObjectName, String ObjectWhere, String ViewName, String Page, String PageSize, String Filter, String OrderBy, bool WithDescrips = false)
        {

            var ConnId = "";

            try
            {
                if (ObjectWhere == null) ObjectWhere = "";
                if (Util.IsBlank(Page)) Page = "0";
                if (Util.IsBlank(PageSize)) PageSize = defaultPagesize.ToString();
                if (Util.IsBlank(Filter)) Filter = "";
                if (Util.IsBlank(OrderBy)) OrderBy = "";
                if (Util.IsBlank(ViewName))
                {
                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                    {
                        var c = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        // The trailing false and the WithDescrips flag are handed straight to
                        // GetPageData; their handling lies inside the collection.
                        var dt = c
                            .GetPageData(int.Parse(Page), int.Parse(PageSize), Filter, WithDescrips, OrderBy, false);
                        // The connection id is set only after the data is fetched, so a failing
                        // fetch is logged with an empty id.
                        ConnId = c.Configuration.ConnStringId;
                        return SQLUtilities.DataTableToList(dt, GlobalVars.ConfToken);
                    }
                    else
                    {
                        var o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        if (!o.IsNew)
                        {
                            var dt = o.GetData.Tables[0];
                            ConnId = o.Configuration.ConnStringId;
                            // Only single-entity reads are recorded with LogView; collection reads
                            // are not.
                            o.LogView();
                            return SQLUtilities.DataTableToList(dt, GlobalVars.ConfToken);
                        }
                        else
                            return new List<BaseCollection>();
                    }
                }
                else
                {
                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                    {
                        var c = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        var dt = c.GetDataView(ViewName, int.Parse(Page), int.Parse(PageSize), Filter, OrderBy);
                        ConnId = c.Configuration.ConnStringId;
                        return SQLUtilities.DataTableToList(dt, GlobalVars.ConfToken);
                    }
                    else
                    {
                        var o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        var dt = o.GetDataView(ViewName, int.Parse(Page), int.Parse(PageSize), Filter, OrderBy, "");
                        ConnId = o.Configuration.ConnStringId;
                        o.LogView();
                        return SQLUtilities.DataTableToList(dt, GlobalVars.ConfToken);
                    }
                }
            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, ObjectWhere, ConnId, "GetView", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }


        /// <summary>
        /// Counts the rows of a view under a filter for a collection or an entity. Only ObjectWhere
        /// is defaulted; ViewName and Filter go through exactly as given.
        /// </summary>
        public static int GetViewCount(String ObjectName, String ObjectWhere, String ViewName, String Filter)
        {

            var ConnId = "";
            try
            {
                if (ObjectWhere == null) ObjectWhere = "";

                if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    var c = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                    ConnId = c.Configuration.ConnStringId;
                    return c.GetDataViewCount(ViewName, Filter);
                }
                else
                {
                    var o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                    ConnId = o.Configuration.ConnStringId;
                    return o.GetDataViewCount(ViewName, Filter);
                }
            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, ObjectWhere, ConnId, "GetViewCount", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }


        }


        /// <summary>
        /// Column names are always read through a single EntityObject built without a where clause.
        /// For a collection, the child object's name is used, so the view is looked up on the
        /// child's configuration.
        /// </summary>
        public static List<BaseCollection> GetViewColumnsNames(String ObjectName, String ViewName)
        {
            try
            {
                if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    var c = new EntityCollection(ObjectName, GlobalVars.ConfToken);
                    ObjectName = c.ChildConfiguration.ObjectName;
                }

                var o = new EntityObject(ObjectName, GlobalVars.ConfToken);

                return o.GetViewColumnsNames(ViewName, "ColumnName");
            }
            catch (Exception e)
            {
                throw new LocalizedException(e);
            }
        }

        /// <summary>
        /// Validates that an object name and template type are given, then delegates with an empty
        /// template id, so GetTemplate selects the first template of that type.
        /// </summary>
        public static TemplateHelper GetTemplateByType(String ObjectName, String ObjectWhere, String TemplateType, String Page, String PageSize, String Filter, String OrderBy)
        {
            try
            {
                if (Util.IsBlank(ObjectName)) throw new LocalizedException("Object Name can't be blank");
                if (Util.IsBlank(TemplateType)) throw new LocalizedException("Template Type can't be blank");
                return GetTemplate(ObjectName, ObjectWhere, "", TemplateType, Page, PageSize, Filter, OrderBy);
            }
            catch (Exception e)
            {
                // The literal "ConfConnectionString" is logged as the connection id, since no
                // entity is built here before delegating.
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, ObjectWhere, "ConfConnectionString", "GetTemplateByType", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }


        /// <summary>
        /// Validates that an object name and template id are given, then delegates with an empty
        /// type, so the template is fetched by id.
        /// </summary>
        public static TemplateHelper GetTemplateById(String ObjectName, String ObjectWhere, String TemplateId, String Page, String PageSize, String Filter, String OrderBy)
        {
            try
            {
                if (Util.IsBlank(ObjectName)) throw new LocalizedException("Object Name can't be blank");
                if (Util.IsBlank(TemplateId)) throw new LocalizedException("Template Id can't be blank");
                return GetTemplate(ObjectName, ObjectWhere, TemplateId, "", Page, PageSize, Filter, OrderBy);
            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, ObjectWhere, "ConfConnectionString", "GetTemplateById", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }

        /// <summary>
        /// Resolves a template on the collection or entity, either by id or as the first template
        /// of the given type, which fails when none of that type exists. It merges the template's
        /// where sentence into the filter and loads rows from the template's data view or from the
        /// default data. Only the single-entity branch checks CanView. Exceptions are wrapped here
        /// without Sentinel logging; the public callers log them.
        /// </summary>
        private static TemplateHelper GetTemplate(String ObjectName, String ObjectWhere, String TemplateId, String TemplateType, String Page, String PageSize, String Filter, String OrderBy)
        {
            EntityObject o = null;
            EntityCollection c = null;
            DataTable dt;
            Template t;

            try
            {
                if (Util.IsBlank(ObjectName)) throw new LocalizedException("Object Name can't be blank");
                if (ObjectWhere == null) ObjectWhere = "";
                if (Util.IsBlank(Page)) Page = "0";
                if (Util.IsBlank(PageSize)) PageSize = defaultPagesize.ToString();
                if (Util.IsBlank(Filter)) Filter = "";
                if (Util.IsBlank(OrderBy)) OrderBy = "";
                var isCollection = false;
                if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    c = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                    isCollection = true;
                    if (Util.IsBlank(TemplateId))
                        t = c.GetTemplateList(TemplateType).Values.First();
                    else
                        t = c.GetTemplate(TemplateId);
                }
                else
                {
                    o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                    if (!(o.CanView)) throw new InvalidOperationException("Access Denied");

                    if (Util.IsBlank(TemplateId))
                        t = o.GetTemplateList(TemplateType).Values.First();
                    else
                        t = o.GetTemplate(TemplateId);
                }

                // The template's where sentence is appended in parentheses: Filter "A=1" with
                // WhereSentence "B=2" gives "A=1 AND (B=2)". With a blank filter, the sentence
                // alone is used.
                if (!Util.IsBlank(t.WhereSentence))
                {
                    if (Util.IsBlank(Filter)) Filter = t.WhereSentence;
                    else Filter = Filter + " AND (" + t.WhereSentence + ")";
                }


                // Branch order differs but the rule is the same: a template with a data view name
                // reads that view, and one without reads the default data. For a single entity,
                // the default data is its first table and is not paged.
                if (isCollection)
                {
                    if (Util.IsBlank(t.DataViewName))
                    {
                        dt = c.GetPageData(int.Parse(Page), int.Parse(PageSize), Filter, false, OrderBy, false);
                    }
                    else
                    {
                        dt = c.GetDataView(t.DataViewName, int.Parse(Page), int.Parse(PageSize), Filter, OrderBy);
                    }
                }
                else
                {
                    if (!Util.IsBlank(t.DataViewName))
                    {
                        dt = o.GetDataView(t.DataViewName, int.Parse(Page), int.Parse(PageSize), Filter, OrderBy, "");
                    }
                    else
                    {
                        dt = o.GetData.Tables[0];
                    }
                }


                var ret = new TemplateHelper();
                ret.Template = t;
                // The rows pass through List.SetTableDataKeys with the requested object name, even
                // when it is a collection, before being returned.
                ret.TemplateData = List.SetTableDataKeys(SQLUtilities.DataTableToList(dt, GlobalVars.ConfToken), ObjectName, false);

                return ret;

            }
            catch (Exception e)
            {
                throw new LocalizedException(e, "Error in Entity getTemplate");
            }
            finally
            {
                // Only the local references are cleared; the returned helper still holds the
                // template.
                c = null;
                o = null;
                t = null;
            }
        }


        /// <summary>
        /// Returns the basic configuration of the named object, or, for a collection, that of its
        /// default child. Because ObjectName is reassigned first, a failure after that point logs
        /// the child's name.
        /// </summary>
        public static ObjBasicConfig getConfig(String ObjectName)
        {
            try
            {
                if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    ObjectName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                }
                return GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].getObjBasicConfig();
            }
            catch (Exception e)
            {
                Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.High, "EntityController", ObjectName, "", "ConfConnectionString", "getConfig", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
                throw new LocalizedException(e);
            }
        }
    }
}
