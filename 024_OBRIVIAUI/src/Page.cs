/*
 * Builds the page definitions the UI renders, found either by page name or by an object plus a
 * page type, and tracks which users are looking at a module on an object. Each page lookup first
 * checks the user's rights. It then prunes modules in a fixed order: tab and per-module rights
 * filters, then SQL "enabled" queries, then object defaults, then hiding modules for new objects.
 * It finishes by working out the window title and putting global scripts in front of the page
 * script. The module-viewer tracking lives in one static bag shared by every caller, which
 * GetSetModuleViewers empties and rebuilds on each call. Other helpers save a page's module layout
 * through a stored procedure, read an external app token, and fill "{{Name}}" templates.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.SignalR;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using System.Text.RegularExpressions;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Interfaces.SignalR.Events;

namespace OBRIVIA.UI
{
    public class Page
    {

        /// <summary>
        /// Shared by all requests for the life of the process; GetSetModuleViewers swaps in a whole
        /// new bag each time it runs, so never hold a reference to an old instance.
        /// </summary>
        public static ConcurrentBag<moduleObserver> observersUsers { get; set; } = new ConcurrentBag<moduleObserver>();
        /// <summary>
        /// One entry per user watching one module on one object; the object is identified by
        /// objectName plus objectWhere, and lastView drives the 25-second expiry in
        /// GetSetModuleViewers.
        /// </summary>
        public class moduleObserver
        {
            public string userId { get; set; }
            public string userName { get; set; }
            public string fullName { get; set; }
            public string moduleName { get; set; }
            public string objectName { get; set; }
            public string objectWhere { get; set; }
            public DateTime lastView { get; set; }
        }
        /// <summary>
        /// Resolves a page by its configured name, optionally in the context of an object
        /// (ObjectName) and a record filter (ObjectWhere). A blank ObjectWhere with a
        /// non-collection object means a new record. Security failures are thrown as warnings but
        /// end up wrapped as errors by the catch at the bottom.
        /// </summary>
        public static Environment.Page GetPageByName(string PageName, string ObjectName, string ObjectWhere)
        {
            try
            {
                // A null filter is turned into an empty string so the later blank checks and the
                // CheckModuleFilters call always get a string.
                if (ObjectWhere == null)
                {
                    ObjectWhere = "";
                }
                if (!GlobalVars.ConfToken.UserSecurity.CanViewPage(PageName))
                {
                    throw new LocalizedException("Not enough credentials to view page", LocalizedException.SeverityTypes.Warning, "Security Warning");
                }
                var p = GlobalVars.ConfToken.EnvironmentSettings.GetPage(PageName);


                IEntity o;
                ObjectSettings objSettings = null;

                if (!Util.IsBlank(ObjectName))
                {
                    // objSettings stays null when no object is given; later steps use that null to
                    // pick the "no object" path.
                    objSettings = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];
                }
                if (!Util.IsBlank(ObjectName))
                {
                    // For a collection, rights are checked on a blank instance of its default
                    // child object, using the child's CanViewCollection flag rather than
                    // per-record rights.
                    if (objSettings.IsCollection)
                    {
                        var oColl = new EntityObject(objSettings.DefaultChild, GlobalVars.ConfToken);
                        if (!oColl.CanViewCollection)
                        {
                            throw new LocalizedException("Not enough credentials to view object", LocalizedException.SeverityTypes.Warning, "Security Warning");
                        }
                        o = oColl;
                    }
                    else
                    {
                        var eo = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        if (!eo.CanView)
                        {
                            throw new LocalizedException("Not enough credentials to view object", LocalizedException.SeverityTypes.Warning, "Security Warning");
                        }
                        o = eo;
                    }
                    var tr = new Translator();
                    // "{{ObjectDescrip}}" is a placeholder page description; it is replaced with
                    // the object's description, translated in the Object area.
                    if (p.Descrip == "{{ObjectDescrip}}")
                    {

                        p.Descrip = tr.Translate(o.Description.ToString(), eTranslation_Areas.Object);
                    }
                }
                if (!GlobalVars.ConfToken.UserSecurity.CanViewPage(PageName))
                {
                    throw new Exceptions.LocalizedException("Not enough credentials to view page", Exceptions.LocalizedException.SeverityTypes.Warning, "Security Warning");
                }

                // An empty TabName strips every module that sits inside a tab module, leaving them
                // to GetPageTabModules; modules the user may not see on this object are removed
                // too.
                CheckModuleFilters(p.Modules, objSettings, ObjectWhere, "");

                // Single object with a filter: the record is loaded again here so the view can be
                // logged and SQL conditions and defaults run against real data. Without a filter
                // the record is new, so SQL conditions run with nulls and modules flagged not
                // ShowWhenNew are hidden.
                if (objSettings != null && !objSettings.IsCollection)
                {
                    if (!Util.IsBlank(ObjectWhere))
                    {
                        var eo = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        eo.LogView();
                        RemoveDisabledSQLModules(p.Modules, eo);
                        CheckModuleDefaults(p.Modules, eo);
                    }
                    else
                    {
                        RemoveDisabledSQLModules(p.Modules, null);
                        RemoveModulesForNewObject(p);
                    }

                }
                else
                {

                    // Collections and pages without an object get SQL conditions evaluated with no
                    // entity, so any remaining placeholders become SQL null.
                    RemoveDisabledSQLModules(p.Modules, null);
                }

                // Window title from the WindowsNameStructure setting. For example,
                // "{{PageDescrip}} - {{ProjectName}}" with page "Orders" and project "Demo" gives
                // "Orders - Demo". ObjectDescrip is always empty on this path.
                if (Config.AppSettings.Contains("WindowsNameStructure"))
                {
                    var struc = Config.AppSettings["WindowsNameStructure"].Value;
                    if (!Util.IsBlank(struc))
                    {
                        // Only a template naming one of the three known values goes through
                        // substitution; any other text is used as the title as it stands.
                        if (struc.Contains("ObjectDescrip") || struc.Contains("ProjectName") || struc.Contains("PageDescrip"))
                        {
                            var s = new KeyValuePairs[]{
                            new KeyValuePairs("ObjectDescrip", "")
                            , new KeyValuePairs("PageDescrip", p.Descrip)
                            , new KeyValuePairs("ProjectName", Config.AppSettings["ProjectName"].Value)
                    };
                            p.PageWindowDescrip = ParseStringByValues(Config.AppSettings["WindowsNameStructure"].Value, s);
                        }
                        else
                        {
                            p.PageWindowDescrip = struc;
                        }
                    }
                }
                // Falls back to the project name when the setting is missing, blank, or the
                // template produced nothing.
                if (Util.IsBlank(p.PageWindowDescrip))
                {
                    p.PageWindowDescrip = Config.AppSettings["ProjectName"].Value;
                }






                // Each GlobalData value is added on its own line in front of the page's own
                // script, so the global code runs before the page code.
                if (GlobalVars.GlobalData.Count > 0)
                {
                    var sb = new StringBuilder();
                    foreach (string d in GlobalVars.GlobalData.Values)
                    {
                        sb.AppendLine(d);
                    }
                    if (Util.IsBlank(p.Script))
                    {
                        p.Script = sb.ToString();
                    }
                    else
                    {
                        p.Script = sb.ToString() + System.Environment.NewLine + p.Script;
                    }
                }

                return p;
            }
            catch (Exception ex)
            {
                // Every failure, including the security warnings thrown above, is wrapped in a new
                // LocalizedException with Error severity.
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }
        /// <summary>
        /// Records that UserId is viewing ModuleName on the given object, drops observers not seen
        /// for 25 seconds, and returns the current viewers as userName to display name. It is meant
        /// to be called repeatedly as a heartbeat. Only the first call for a user/module/object
        /// combination pushes a SignalR notification.
        /// </summary>
        public static BaseCollection GetSetModuleViewers(string UserId, string ModuleName, string ObjectName, string ObjectWhere, bool removeElement = false)
        {
            var dm = new DataManager("ConfConnectionString");
            // Expiry window. An entry last seen at 10:00:00 still counts at 10:00:25 (10:00:00 +
            // 25 s >= now) but is dropped at 10:00:26.
            int waitForSeconds = 25;
            try
            {
                var newEvent = false;
                var LastView = DateTime.Now;
                var userName = dm.GetValue("SELECT Username FROM AspNetUsers WHERE Id=@UserId", new List<DbParameter> { new SqlParameter("@UserId", (object)UserId ?? DBNull.Value) }).ToString();
                // Display name rule: NickName when it is non-empty; otherwise Name plus SurName
                // when Name is non-empty; otherwise UserName.
                var fullName = dm.GetValue("SELECT CASE WHEN LEN(NickName)=0 AND LEN([Name])>0 THEN ([Name] + ' ' + ISNULL(SurName,'')) WHEN LEN(NickName)=0 AND LEN([Name])=0 THEN UserName ELSE NickName END FROM AspNetUsers WHERE Id=@UserId", new List<DbParameter> { new SqlParameter("@UserId", (object)UserId ?? DBNull.Value) }).ToString();
                var observer = new moduleObserver()
                {
                    userId = UserId,
                    userName = userName,
                    fullName = fullName,
                    moduleName = ModuleName,
                    objectName = ObjectName,
                    objectWhere = ObjectWhere,
                    lastView = LastView
                };
                //Check if User has already been watching kind of module about specific object
                if (!observersUsers.Any(x => x.userId == UserId && x.moduleName == ModuleName && x.objectName == ObjectName && x.objectWhere == ObjectWhere))
                {
                    newEvent = true;
                }
                // result is overwritten by TryTake on each pass, and c mirrors the keys of
                // ObserversList as the list of users to notify.
                var newBag = new ConcurrentBag<moduleObserver>();
                moduleObserver result = new moduleObserver();
                BaseCollection ObserversList = new BaseCollection();
                ArrayList c = new ArrayList();
                //Remove expired users connection
                while (observersUsers.Count > 0)
                {

                    // The loop drains the shared bag completely; entries survive only by being
                    // copied into newBag.
                    if (observersUsers.TryTake(out result) && !Util.IsBlank(result))
                    {
                        // The caller's own entry for this exact module and object is not copied
                        // back; a fresh one with the current time is added after the swap. All
                        // other unexpired entries are kept.
                        if (result.moduleName != ModuleName || result.objectName != ObjectName || result.objectWhere != ObjectWhere || result.userId != UserId)
                        {
                            if (result.lastView.AddSeconds(waitForSeconds) >= LastView)
                            {
                                newBag.Add(result);
                            }
                        }
                        // Observers of the same module and object are collected whatever their
                        // userId, so the caller's earlier unexpired entry also lists them;
                        // duplicates by userName are skipped.
                        if (result.moduleName == ModuleName && result.objectName == ObjectName && result.objectWhere == ObjectWhere)
                        {
                            if (result.lastView.AddSeconds(waitForSeconds) >= LastView && !ObserversList.ContainsKey(result.userName) && !c.Contains(result.userName))
                            {
                                ObserversList.Add(result.userName, result.fullName);
                                c.Add(result.userName);
                            }
                        }
                    }
                }
                // Replacing the static bag and then adding the caller is what refreshes the
                // caller's lastView.
                observersUsers = newBag;
                observersUsers.Add(observer);
                // Only on a first arrival is the caller added to the list and every listed viewer,
                // the caller included, sent the full list. Later heartbeats just return the list
                // without pushing.
                if (newEvent)
                {
                    if (!ObserversList.ContainsKey(userName) && !c.Contains(userName))
                    {
                        ObserversList.Add(userName, fullName);
                        c.Add(userName);
                    }
                    foreach (string y in c)
                    {
                        var SignalrEvent = new Dictionary<string, object>
                        {
                            { "ActiveUsers", ObserversList },
                            { "ModuleName", ModuleName },
                            { "ObjectName", ObjectName },
                            { "ObjectWhere", ObjectWhere }
                             };
                        Events.FireGenericUserEvent(new EventHelper(eEventClass.Push, eEventType.Notify) { sender = SignalrEvent, masterIdentity = "GetSetModuleViewers" }, y);
                    }
                }
                return ObserversList;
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
        /// Designer-only access to a page exactly as configured, with none of the module pruning
        /// the viewing paths apply.
        /// </summary>
        public static Environment.Page GetModuleManagerModules(string PageName)
        {
            try
            {
                if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
                {
                    throw new Exceptions.LocalizedException("User Must be designer", Exceptions.LocalizedException.SeverityTypes.Warning, "Security Warning");
                }
                var p = GlobalVars.ConfToken.EnvironmentSettings.GetPage(PageName);

                return p;
            }
            catch (Exception ex)
            {
                throw new Exceptions.LocalizedException(ex);
            }
        }

        /// <summary>
        /// Delegates to the environment settings; any failure comes back wrapped in a
        /// LocalizedException.
        /// </summary>
        public static HelpPage GetHelpById(string HelpId, string UserLang)
        {
            try
            {
                return GlobalVars.ConfToken.EnvironmentSettings.GetHelpPage(HelpId, UserLang);
            }
            catch (Exception ex)
            {
                throw new Exceptions.LocalizedException(ex);
            }
        }
        /// <summary>
        /// Finds the page of type StrType (view, edit, list or search; parsed case-insensitively
        /// into ePageType further down) for an object and record filter. It checks the rights that
        /// type needs, then prunes and decorates the modules the same way GetPageByName does.
        /// IsClone makes an edit behave as an insert.
        /// </summary>
        public static Environment.Page GetPageByObject(string StrType, string ObjectName, string ObjectWhere, bool IsClone)
        {
            string collectionName;
            IEntity o;
            bool HasToCreate = false;
            try
            {
                string FirstName = ObjectName;
                var objSettings = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];
                //if always edit collections will change page to edit object when opening collection
                if (objSettings.IsCollection)
                {
                    // These comparisons are case-sensitive, so only lowercase "view" and "edit"
                    // switch a collection to its default child object.
                    if (StrType == "view" || StrType == "edit")
                    {
                        ObjectName = objSettings.DefaultChild;
                        FirstName = ObjectName;
                        objSettings = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];
                    }
                }

                if (ObjectWhere == null)
                {
                    ObjectWhere = "";
                }

                // After the switch above, only list and search requests on a collection reach this
                // branch.
                if (!Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    var oc = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);

                    // Collection rights are checked only for list and search; other page types on
                    // a collection pass without a check here.
                    if (StrType.ToLower() == "list" || StrType.ToLower() == "search")
                    {
                        if (!GlobalVars.ConfToken.UserSecurity.CanViewCollection(oc.ChildConfiguration.ObjectName))
                        {
                            throw new LocalizedException("Not enough credentials to view collection", LocalizedException.SeverityTypes.Warning, "Security Warning");
                        }
                    }
                    o = oc;
                }
                else
                {
                    var eo = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                    HasToCreate = eo.IsNew;
                    // && binds looser than |, so this reads edit && (IsNew | IsClone): editing a
                    // new or cloned record needs insert rights.
                    if (StrType.ToLower() == "edit" && eo.IsNew | IsClone)
                    {
                        if (!eo.CanInsert)
                        {
                            throw new LocalizedException("Not enough credentials for insert action", LocalizedException.SeverityTypes.Warning, "Security Warning");
                        }
                    }
                    // Editing an existing record needs update rights unless the user is an
                    // administrator. A new record that is not a clone passes both edit checks as
                    // long as insert is allowed.
                    if (StrType.ToLower() == "edit" && !IsClone)
                    {
                        if (!eo.CanUpdate && !GlobalVars.ConfToken.UserSecurity.IsAdministrator)
                        {
                            throw new LocalizedException("Not enough credentials to edit object", LocalizedException.SeverityTypes.Warning, "Security Warning");
                        }
                    }
                    if (StrType.ToLower() == "view")
                    {
                        if (!eo.CanView)
                        {
                            throw new LocalizedException("Not enough credentials to view object", LocalizedException.SeverityTypes.Warning, "Security Warning");
                        }
                    }
                    if (StrType.ToLower() == "list")
                    {
                        if (!eo.CanViewCollection)
                        {
                            throw new LocalizedException("Not enough credentials to view collection", LocalizedException.SeverityTypes.Warning, "Security Warning");
                        }
                    }
                    if (StrType.ToLower() == "search")
                    {
                        if (!eo.CanViewCollection)
                        {
                            throw new LocalizedException("Not enough credentials to view collection", LocalizedException.SeverityTypes.Warning, "Security Warning");
                        }
                    }
                    // Only existing records get a view logged; a record about to be created has
                    // nothing to log against.
                    if (!HasToCreate)
                    {
                        eo.LogView();
                    }
                    o = eo;
                }

                // collectionName carries the collection name that FindPage uses for lookup. For a collection
                // it is the collection itself and FirstName becomes its child; for a single object
                // it is the parent.
                collectionName = "";
                if (objSettings.IsCollection)
                {
                    collectionName = FirstName;
                    FirstName = objSettings.DefaultChild;
                }
                else
                {
                    collectionName = objSettings.ParentName;
                }
                // The active interface and user security are passed along, so a null result means
                // no page of this type is available to this user; it is reported as a credentials
                // warning.
                var response = GlobalVars.ConfToken.EnvironmentSettings.FindPage((Environment.ePageType)StringEnum.Parse(typeof(Environment.ePageType), StrType, true), FirstName, collectionName, GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().InterfaceName, GlobalVars.ConfToken.UserSecurity);
                if (response == null)
                {
                    throw new Exceptions.LocalizedException("Not enough credentials to view page", Exceptions.LocalizedException.SeverityTypes.Warning, "Security Warning");
                }
                // Same pruning order as GetPageByName, with the loaded entity's configuration and
                // data always present on this path.
                CheckModuleFilters(response.Modules, o.Configuration, ObjectWhere, "");
                RemoveDisabledSQLModules(response.Modules, o);
                CheckModuleDefaults(response.Modules, o);
                // New and cloned records hide modules that are not marked ShowWhenNew.
                if (HasToCreate | IsClone)
                {
                    RemoveModulesForNewObject(response);
                }
                foreach (var w in response.Modules.Values)
                {
                    // "sysobjecticon" is a placeholder icon that takes the object's own icon class
                    // and image.
                    if (w.IconName == "sysobjecticon")
                    {
                        w.IconClass = objSettings.IconClass;
                        w.IconImage = objSettings.ImagePath;
                    }
                }
                var trLocal = new Translator();

                if (response.Descrip == "{{ObjectDescrip}}")
                {
                    response.Descrip = trLocal.Translate(o.Description.ToString(), eTranslation_Areas.Object);
                }
                if (Util.IsBlank(response.IconCssClass))
                {
                    response.IconCssClass = objSettings.IconClass;
                }
                if (Util.IsBlank(response.ObjectName))
                {
                    response.ObjectName = objSettings.ObjectName;
                }
                // Same window title logic as GetPageByName, except ObjectDescrip is filled with
                // the translated object description.
                if (Config.AppSettings.Contains("WindowsNameStructure"))
                {
                    var struc = Config.AppSettings["WindowsNameStructure"].Value;
                    if (!Util.IsBlank(struc))
                    {
                        if (struc.Contains("ObjectDescrip") || struc.Contains("ProjectName") || struc.Contains("PageDescrip"))
                        {
                            var s = new KeyValuePairs[]{
                            new KeyValuePairs("ObjectDescrip", trLocal.Translate(o.Description.ToString(), eTranslation_Areas.Object))
                            , new KeyValuePairs("PageDescrip", response.Descrip)
                            , new KeyValuePairs("ProjectName", Config.AppSettings["ProjectName"].Value)
                    };
                            response.PageWindowDescrip = ParseStringByValues(Config.AppSettings["WindowsNameStructure"].Value, s);
                        }
                        else
                        {
                            response.PageWindowDescrip = struc;
                        }
                    }
                }
                if (Util.IsBlank(response.PageWindowDescrip))
                {
                    response.PageWindowDescrip = Config.AppSettings["ProjectName"].Value;
                }

                if (GlobalVars.GlobalData.Count > 0)
                {
                    var sb = new StringBuilder();
                    foreach (string d in GlobalVars.GlobalData.Values)
                    {
                        sb.AppendLine(d);
                    }
                    if (Util.IsBlank(response.Script))
                    {
                        response.Script = sb.ToString();
                    }
                    else
                    {
                        response.Script = sb.ToString() + System.Environment.NewLine + response.Script;
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }
        /// <summary>
        /// Lighter lookup that only returns the page with each module's ObjectDefaults filled. It
        /// does no tab, rights or SQL pruning and logs no view. A new record skips the view check.
        /// </summary>
        public static Environment.Page GetPageObjectDefaults(string StrType, string ObjectName, string ObjectWhere)
        {
            try
            {
                var o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                if (!o.IsNew && !o.CanView)
                {
                    throw new LocalizedException("Not enough credentials to view object", LocalizedException.SeverityTypes.Warning, "Security Warning");
                }

                var p = GlobalVars.ConfToken.EnvironmentSettings.FindPage((Environment.ePageType)StringEnum.Parse(typeof(Environment.ePageType), StrType, true), ObjectName, o.ParentName, GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().InterfaceName, GlobalVars.ConfToken.UserSecurity);
                if (p == null)
                {
                    throw new Exceptions.LocalizedException("Not enough credentials to view page", Exceptions.LocalizedException.SeverityTypes.Warning, "Security Warning");
                }
                CheckModuleDefaults(p.Modules, o);
                return p;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Evaluates each module's SQLEnabled query and removes the module when the query returns
        /// "0". A null, blank or any other result keeps it. IObject supplies the placeholder values
        /// and a fallback connection, and may be null.
        /// </summary>
        private static void RemoveDisabledSQLModules(PageModules Page, IEntity IObject)
        {
            DataManager dm;
            if (Page != null)

            {
                var i = 0;
                // The index moves forward only when nothing was removed, because Remove shifts the
                // next module into position i.
                while (i < Page.Count)
                {
                    var m = Page.Values.ElementAt(i);
                    if (!Util.IsBlank(m.SQLEnabled))
                    {

                        // A module's own ConnStringID gets a connection opened here and closed in
                        // the finally below. The entity's DataManager is borrowed and left open.
                        // With neither, the page cannot be built.
                        if (!Util.IsBlank(m.ConnStringID))
                        {
                            dm = new DataManager(m.ConnStringID);
                        }
                        else if (IObject != null)
                        {
                            dm = IObject.DataManager;
                        }
                        else
                        {
                            throw new Exceptions.LocalizedException("Can't find Connection String ID", Exceptions.LocalizedException.SeverityTypes.Error);
                        }
                        object enabled;
                        if (IObject == null)
                        {
                            // With no entity, placeholders are first filled from the user's
                            // default variables, and any "{{...}}" still left is replaced by the
                            // literal null. For example, "{{Status}}=1" becomes "null=1", which
                            // SQL does not treat as true.
                            if (m.SQLEnabled.Contains("{{"))
                            {
                                m.SQLEnabled = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(m.SQLEnabled);
                            }
                            var regex = new Regex(@"{{([^{}]+)}}");
                            foreach (Match match in regex.Matches(m.SQLEnabled))
                            {
                                var varToOverride = match.Value;
                                m.SQLEnabled = Util.FormatedReplace(m.SQLEnabled, varToOverride, "null");
                            }

                        }
                        else
                        {
                            if (m.SQLEnabled.Contains("{{"))
                            {
                                // With an entity, placeholders are filled from the entity's own
                                // values.
                                m.SQLEnabled = IObject.ParseString(m.SQLEnabled, true);
                            }
                        }
                        try
                        {
                            // The expanded query is written back into the module's SQLEnabled
                            // before it runs.
                            enabled = dm.GetValue(m.SQLEnabled);
                        }
                        finally
                        {
                            if (!Util.IsBlank(m.ConnStringID))
                            {
                                dm.Close();
                            }
                        }

                        if (!Util.IsBlank(enabled) && enabled.ToString() == "0")
                        {
                            Page.Remove(m.ModuleName);
                        }
                        else
                        {
                            i++;
                        }

                    }
                    else
                    {
                        i++;
                    }

                }
            }
        }

        /// <summary>
        /// Loads the modules inside the tab module named ModuleName and prunes them for the given
        /// object. Filter given: full pruning, hiding for new records. Object without filter:
        /// treated as a new record unless it is a collection. No object: SQL conditions only.
        /// </summary>
        public static OBRIVIA.Environment.PageModules GetPageTabModules(string ObjectName, string ObjectWhere, string ModuleName)
        {
            try
            {
                var loadedPage = Environment.Pages.LoadPageTabModules(GlobalVars.ConfToken.ConfConnString, GlobalVars.ConfToken.ConfDBType, ModuleName, GlobalVars.ConfToken.UserSecurity);
                var isNew = false;
                if (!Util.IsBlank(ObjectName) && !Util.IsBlank(ObjectWhere))
                {
                    // Passing ModuleName as TabName keeps this tab's own children and strips only
                    // modules belonging to tab modules nested inside it.
                    CheckModuleFilters(loadedPage, GlobalVars.ConfToken.ObjectsConfiguration[ObjectName], ObjectWhere, ModuleName);
                    IEntity o = null;
                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                    {
                        o = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                    }
                    else
                    {
                        o = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        // Only a single object can be new; collections never trigger the
                        // new-record hiding.
                        isNew = ((EntityObject)o).IsNew;
                    }
                    RemoveDisabledSQLModules(loadedPage, o);
                    CheckModuleDefaults(loadedPage, o);
                    if (isNew)
                    {
                        RemoveModulesForNewObject(loadedPage);
                    }
                    else
                    {
                        CheckModuleDefaults(loadedPage, o);
                    }
                }
                else if (!Util.IsBlank(ObjectName))
                {
                    // An object with no filter is treated as a new record, so modules not marked
                    // ShowWhenNew are hidden. Tab and rights filtering are not applied on this
                    // path.
                    if (!GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                    {
                        RemoveModulesForNewObject(loadedPage);
                    }
                    RemoveDisabledSQLModules(loadedPage, null);

                }
                else
                {

                    RemoveDisabledSQLModules(loadedPage, null);
                }
                return loadedPage;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }
        /// <summary>
        /// Two passes over the modules. The first records the names of tab container modules, found
        /// by a WebComponent starting with "elvavel-moduletab" in any case. The second removes
        /// modules placed inside any of those tabs unless their TabName equals the requested one,
        /// then removes modules the user may not view on this object.
        /// </summary>
        private static void CheckModuleFilters(PageModules Page, OBRIVIA.Objects.Settings.IObjectSettings ObjSetting, string ObjectWhere, string TabName)
        {

            if (Page != null)
            {
                var i = 0;
                ArrayList RegTabs = new ArrayList();
                foreach (var val in Page.Values)
                {
                    if (val.WebComponent.ToLower().StartsWith("elvavel-moduletab"))
                    {
                        RegTabs.Add(val.ModuleName);
                    }
                }
                while (i < Page.Count)
                {
                    var m = Page.Values.ElementAt(i);
                    // For example, a page load passes TabName "" and drops a module whose TabName
                    // is "Details" when "Details" is a tab module; loading the "Details" tab keeps
                    // it.
                    if (TabName != m.TabName && RegTabs.Contains(m.TabName))
                    {
                        Page.Remove(m.ModuleName);
                        // continue without moving i, since the removal shifted the next module
                        // into this slot.
                        continue;
                    }
                    // With no object settings there is nothing to check rights against, so every
                    // remaining module stays.
                    if (ObjSetting != null && !GlobalVars.ConfToken.UserSecurity.CanViewObjectModule(ObjSetting, ObjectWhere, m.ModuleName, null))
                    {

                        Page.Remove(m.ModuleName);
                    }
                    else
                    {
                        i++;
                    }

                }
            }
        }
        /// <summary>
        /// For a single entity, copies the ParentDefaults of a related collection into each module
        /// bound to that collection or to one of its child objects. Modules that create child
        /// records can then pre-fill the link to this entity.
        /// </summary>
        private static void CheckModuleDefaults(PageModules Page, IEntity Entity)
        {
            try
            {
                // Collections have no related objects to draw defaults from; note that Entity must
                // not be null, since it is read before Page is checked.
                if (Entity.IsCollection)
                {
                    return;
                }
                if (Page == null)
                {
                    return;
                }
                foreach (var m in Page.Values)
                {
                    if (!Util.IsBlank(m.ModuleObjectName) && GlobalVars.ConfToken.ObjectsConfiguration.AllObjects().ContainsKey(m.ModuleObjectName))
                    {
                        var parentObjName = m.ModuleObjectName;
                        // A module bound to a single object uses that object's parent collection
                        // as the relation name, because relations are keyed by collection.
                        if (!GlobalVars.ConfToken.ObjectsConfiguration[m.ModuleObjectName].IsCollection)
                        {
                            parentObjName = GlobalVars.ConfToken.ObjectsConfiguration[m.ModuleObjectName].ParentName;
                        }

                        if (((EntityObject)Entity).RelatedObjects().ContainsKey(parentObjName))
                        {

                            m.ObjectDefaults = ((EntityObject)Entity).RelatedObjects(parentObjName).ParentDefaults;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are re-raised through LocalizedException rather than swallowed.
                LocalizedException.ThrowLocalizedException(ex);
            }
        }

        /// <summary>
        /// Nothing is actually removed: modules not marked ShowWhenNew are flagged InitHidden and
        /// stay in the collection.
        /// </summary>
        private static void RemoveModulesForNewObject(Environment.Page Page)
        {
            for (int i = 0; i < Page.Modules.Count; i++)
            {
                if (!Page.Modules.Values.ElementAt(i).ShowWhenNew)
                {
                    Page.Modules.Values.ElementAt(i).InitHidden = true;
                }
            }
        }
        /// <summary>
        /// Same as the Page overload, for a bare module collection.
        /// </summary>
        private static void RemoveModulesForNewObject(PageModules Page)
        {
            for (int i = 0; i < Page.Count; i++)
            {
                if (!Page.Values.ElementAt(i).ShowWhenNew)
                {
                    Page.Values.ElementAt(i).InitHidden = true;
                }
            }
        }

        /// <summary>
        /// Designer-only save of a page's module layout through pNet_ConfigurePageModules. It
        /// returns the page name on success.
        /// </summary>
        public static string SavePageConfig(string PageName, string LayoutName, string ObjectName, PageControllerModel.ConfigModuleHelper[] Modules)
        {
            try
            {
                if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
                {
                    throw new LocalizedException("Must be Designer to change page settings", LocalizedException.SeverityTypes.Warning, "Security Warning");
                }
                DateTime initalDate = DateTime.Now;
                var dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
                // The string "null" sent from the client means no object.
                if (ObjectName == "null")
                {
                    ObjectName = "";
                }
                if (!Util.IsBlank(ObjectName))
                {
                    // Layouts for a collection are saved against its default child, matching
                    // GetPageByObject, which switches collections to their child for view and edit
                    // pages.
                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                    {
                        ObjectName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                    }
                }

                BaseCollection p;
                object on = ObjectName;
                // A blank object name is stored as a database NULL.
                on = Util.IsBlank(on) ? (object)System.DBNull.Value : on;
                p = new BaseCollection(){
            {"PageName", PageName },
            {"ObjectName", on},
            {"LayoutName", LayoutName}
            };
                // The Modules table parameter is sent only when there is at least one module.
                if (Modules != null && Modules.Count() > 0)
                {
                    p.Add("Modules", SQLUtilities.ArrayToDatatable(Modules));
                }
                var ok = dm.ExecuteStored("pNet_ConfigurePageModules", p);
                if (ok)
                {
                    DateTime endDate = DateTime.Now;
                    ProcessManager.LogExternalAction(GlobalVars.ConfToken, initalDate, endDate, "Module configuration Updated", "savePageConfig", "sysPage", "Pages.PageName='" + p["PageName"].ToString() + "'");
                    return p["PageName"].ToString();
                }
                else
                {
                    // A failed procedure call rethrows the data manager's last error, which the
                    // catch then wraps with Error severity.
                    throw dm.LastException;
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }


        /// <summary>
        /// Result of GetExternalAuth; each field stays null when its source row is missing.
        /// </summary>
        public class ExternalAuth
        {
            public string AccessToken;
            public string ProjectName;
            public string Url;
        }

        /// <summary>
        /// Reads the external URL and access token for AppName from two result sets, named Apps and
        /// Tokens, of pNet_GetExternalToken. Only the first row of each is used.
        /// </summary>
        public static Page.ExternalAuth GetExternalAuth(String AppName)
        {
            try
            {
                Page.ExternalAuth resp = new Page.ExternalAuth();
                resp.ProjectName = Config.AppSettings["ProjectName"].Value;
                var dm = new DataManager("ConfConnectionString");
                DataSet ds = new DataSet();
                dm.ExecuteStoredResult("pNet_GetExternalToken", new BaseCollection() { { "TokenType", "external_obrivia" }, { "AppName", AppName } }, ref ds, "Apps,Tokens");
                if (ds.Tables[0].Rows.Count > 0)
                {
                    resp.Url = ds.Tables[0].Rows[0]["ExternalUrl"].ToString();
                }
                if (ds.Tables[1].Rows.Count > 0)
                {
                    resp.AccessToken = ds.Tables[1].Rows[0]["AccessToken"].ToString();
                }
                return resp;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception with the app name added in front of
                // the message; the original is kept as the inner exception.
                throw new Exception("Error on " + AppName + ": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Replaces each "{{Key}}" in str with the matching value's text. Unknown keys are left as
        /// they are. For example, "{{PageDescrip}} | {{ProjectName}}" with "Orders" and "Demo"
        /// gives "Orders | Demo".
        /// </summary>
        public static string ParseStringByValues(string str, KeyValuePairs[] values)
        {
            var dictValues = new BaseCollection();
            if (values != null)
            {
                foreach (var v in values)
                {

                    dictValues.Add(v.Key, v.Value);
                }
            }

            // The pattern matches "{{...}}" with no braces inside, and trimming the braces from a
            // match gives the key.
            var regex = new Regex(@"{{([^{}]+)}}");
            if (str.Contains("{{"))
            {
                foreach (Match match in regex.Matches(str))
                {
                    if (dictValues.ContainsKey(match.Value.TrimStart('{').TrimEnd('}')))
                    {
                        // Replace swaps every occurrence at once, so a key used twice is fully
                        // filled on its first match.
                        str = str.Replace(match.Value, dictValues[match.Value.TrimStart('{').TrimEnd('}')].ToString());
                    }
                }
            }
            // A value substituted as the text null inside quotes, "'null'", becomes a bare SQL
            // null.
            return str.Replace("'null'", "null");
        }
    }
}
