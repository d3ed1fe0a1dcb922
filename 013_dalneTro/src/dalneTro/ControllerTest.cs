/*
 * Exercises the backend controllers end to end against the live configuration held in the global
 * ConfToken, failing a test when a controller returns AjaxErrorData or an unexpected result type.
 * Each test walks configured objects, pages, dependencies or connection strings, calls the
 * matching controller action for each, and gathers per-item failures in _errorList, so one
 * Assert.Fail reports them all. Private helpers wrap any exception in an InvalidOperationException
 * naming the object or step, which builds a readable chain of context. The edit, pages and sys
 * tests write their own fixture rows and delete them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Controllers.Entities;
using OBRIVIA.Backend.Controllers.ui;
using static OBRIVIA.Backend.Models.Entities.EntityControllerModel;
using static OBRIVIA.Backend.Models.ui.PageControllerModel;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Models;
using OBRIVIA.Objects;
using dalneTro;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using static OBRIVIA.Processing.ProcessManager;
using static OBRIVIA.UI.Edit;
using OBRIVIA.User.Interface;
using static OBRIVIA.User.Interface.UserNavigateNodes;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.Http;
using static OBRIVIA.Backend.Models.Entities.SysControllerModel;
using static OBRIVIA.Backend.Models.ui.EditControllerModel;
using Xunit;

namespace dalneTro
{
    /// <summary>
    /// Tests in the same xUnit collection are not run in parallel with one another, which matters
    /// because these tests share the global ConfToken and write to the same configuration database.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class ControllerTest
    {
        /// <summary>
        /// Set from the process-wide ConfToken in the constructor; the tests read configuration and
        /// connection strings through it and pass it to every EntityObject and EntityCollection
        /// they build.
        /// </summary>
        public readonly ConfToken _conftoken;
        /// <summary>
        /// Per-item failures collected during one test; xUnit creates a new class instance for each
        /// test method, so each test starts with an empty list.
        /// </summary>
        private readonly List<string> _errorList = new();

        /// <summary>
        /// One instance of each controller under test, created with the test class and called
        /// directly without an HTTP pipeline; results are read back as JsonResult values.
        /// </summary>
        private readonly NavigationController _nc = new NavigationController();
        private readonly EntityController _ec = new EntityController();
        private readonly EditController _edc = new EditController();
        private readonly PageController _pc = new PageController();
        private readonly SysController _sc = new SysController();

        /// <summary>
        /// Takes the already configured global token rather than building one, so the tests depend
        /// on whatever environment the collection fixture set up.
        /// </summary>
        public ControllerTest()
        {
            _conftoken = OBRIVIA.Web.GlobalVars.ConfToken;
        }

        /// <summary>
        /// Writes an error entry to the Windows Application event log; if the write throws (for
        /// example, no permission or not on Windows), only the exception message is printed to the
        /// console.
        /// </summary>
        public static void LogEvent(string msg)
        {
            try
            {
                EventLog.WriteEntry("Application", msg, EventLogEntryType.Error);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Runs the entity controller checks once for every configured collection; a failure in one
        /// collection is recorded and the loop moves on.
        /// </summary>
        [Fact]
        public void TestEntityController()
        {
            try
            {
                // Collections() is enumerated through its Values, so each item is the
                // ObjectSettings of one collection.
                foreach (var settings in _conftoken.ObjectsConfiguration.Collections().Values)
                    try
                    {
                        TestCollection(settings);
                    }
                    catch (Exception e)
                    {
                        // The message holds only the outer exception text from TestCollection,
                        // which names the collection; the inner cause is not included.
                        _errorList.Add(settings.ObjectName + ": " + e.Message + "\n");
                    }

                // Assert.Fail throws, and that exception is caught by the outer catch below, so
                // the reported message is the joined list prefixed with the test name.
                if (_errorList.Count > 0)
                    Assert.Fail(string.Join("\n", _errorList));
            }
            catch (Exception e)
            {
                Assert.Fail("Error in TestEntityController: " + e.Message);
            }
        }

        /// <summary>
        ///     Executes the ProcessAllDependencies method of EditController for every object with active property
        ///     dependencies, both for a new entity and for the first existing one
        /// </summary>
        [Fact]
        public void TestDependencyController()
        {
            try
            {
                // Reads straight from the configuration database via the connection string keyed
                // ConfConnectionString.
                var dManager = new DataManager(_conftoken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
                // Selects each object name once that has at least one active property dependency
                // and whose object row is active and not offline, matching dependencies to objects
                // on ObjectChildName.
                var dt = dManager.DataTable(
                    "SELECT DISTINCT d.ObjectName FROM Objects_Properties_Dependencies d INNER JOIN Objects o ON o.ObjectChildName = d.ObjectName WHERE o.Active = 1 AND d.Active = 1 AND o.Offline = 0");
                foreach (DataRow dr in dt.Rows)
                    try
                    {
                        // Each object is tested in isolation; an exception is turned into one
                        // error line so the remaining objects still run.
                        TestProcessAllDependencies(dr["ObjectName"].ToString());
                    }
                    catch (Exception e)
                    {
                        _errorList.Add(dr["ObjectName"] + ": " + e.Message + "\n");
                    }

                if (_errorList.Count > 0)
                    Assert.Fail(string.Join("\n", _errorList));
            }
            catch (Exception e)
            {
                Assert.Fail("Error in TestDependencyController: " + e.Message);
            }
        }

        /// <summary>
        /// Calls ProcessAllDependencies twice for one object: once as a new entity built from
        /// defaults, and once, if any row exists, as the first existing entity. A collection name
        /// is tested through its default child with the collection itself as the row source; a
        /// plain object uses its parent collection as the row source.
        /// </summary>
        private void TestProcessAllDependencies(string objectName)
        {
            try
            {
                JsonResult result;
                EntityObject obj;
                EntityCollection co;
                // A collection cannot be edited directly, so its DefaultChild supplies the entity
                // whose properties are sent.
                if (_conftoken.ObjectsConfiguration[objectName].IsCollection)
                {
                    obj = new EntityObject(_conftoken.ObjectsConfiguration[objectName].DefaultChild, _conftoken);
                    co = new EntityCollection(objectName, _conftoken);
                }
                else
                {
                    obj = new EntityObject(objectName, _conftoken);
                    co = new EntityCollection(_conftoken.ObjectsConfiguration[objectName].ParentName, _conftoken);
                }

                var properties = new List<KeyValuePairs>();
                // Every basic property is sent as a string, with null values sent as the empty
                // string, so the dependency engine sees the full form state as the edit page would
                // post it.
                foreach (var p in obj.BasicProperties().Values)
                    properties.Add(new KeyValuePairs(p.Name, p.Value?.ToString() ?? ""));
                var parameters = new ProcessAllDependencies
                {
                    ObjectName = objectName,
                    IsNew = true,
                    IsView = false,
                    Properties = properties.ToArray()
                };
                // The action is cast to JsonResult; an AjaxErrorData value means the controller
                // caught an error and reported it instead of throwing.
                result = (JsonResult)_edc.ProcessAllDependencies(parameters);
                if (result.Value is AjaxErrorData err)
                    throw new InvalidOperationException(
                        $"Dependency error in new {objectName.ToUpper()}: {err.Message}\n{err.InnerMessage}");

                // The list is cleared so the existing-entity call carries only that entity's
                // values and none left from the new one.
                properties.Clear();
                // An empty source collection skips the existing-entity check without failing.
                if (co.Count > 0)
                {
                    // The first row is cast to EntityObject to read its basic properties the same
                    // way as for the new entity.
                    obj = (EntityObject)co[0];
                    foreach (var p in obj.BasicProperties().Values)
                        properties.Add(new KeyValuePairs(p.Name, p.Value?.ToString() ?? ""));
                    parameters = new ProcessAllDependencies
                    {
                        ObjectName = objectName,
                        IsNew = false,
                        IsView = false,
                        Properties = properties.ToArray()
                    };
                    result = (JsonResult)_edc.ProcessAllDependencies(parameters);
                    if (result.Value is AjaxErrorData existingErr)
                        throw new InvalidOperationException(
                            $"Dependency error in {objectName.ToUpper()}: {existingErr.Message}\n{existingErr.InnerMessage}");
                }
            }
            catch (Exception e)
            {
                // Wrapping keeps the specific dependency message as the inner exception while the
                // outer message names the object.
                throw new InvalidOperationException("Error in ProcessAllDependencies for object " + objectName.ToUpper(),
                    e);
            }
        }

        /// <summary>
        ///     This method executes specific entity controller methods for an entity collection and his default child
        /// </summary>
        private void TestCollection(ObjectSettings collectionSettings)
        {
            try
            {
                // An empty where string asks for the views in the new-entity context of the
                // default child.
                TestGetView(collectionSettings.DefaultChild, "");
                TestNewEntity(collectionSettings.DefaultChild);
                TestGetProcesses(collectionSettings.ObjectName, "");
                TestGetConfig(collectionSettings.ObjectName);

                var collect = new EntityCollection(collectionSettings.ObjectName, _conftoken);

                // The existing-entity checks only run when the collection returns at least one
                // row; otherwise only the new-entity checks above apply.
                if (collect.Count > 0)
                {
                    // If the cast yields null, the test stops here and reports the collection's
                    // table name rather than continuing with a null entity.
                    var ent = (EntityObject)collect[0];
                    if (ent == null)
                        throw new InvalidOperationException("Table with no primary key on collection " +
                                                            collectionSettings.TableName);
                    TestFirstExistingEntity(ent);
                    // Processes are requested with ent.Where, while views and templates below use
                    // ent.KeyWhereString; both come from the same first row.
                    TestGetProcesses(ent.Name, ent.Where);
                    TestGetView(ent.Name, ent.KeyWhereString);
                    TestGetConfig(ent.Name);
                    TestGetTemplates(ent.Name, ent.KeyWhereString);
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Error reading new Object " + collectionSettings.ObjectName.ToUpper(),
                    e);
            }
        }

        /// <summary>
        /// Reads a blank entity through EntityController.Read with only an object name and no where
        /// clause, which asks for a new object.
        /// </summary>
        private void TestNewEntity(string objectName)
        {
            try
            {
                var parameters = new Read
                {
                    ObjectName = objectName
                };
                var result = (JsonResult)_ec.Read(parameters);
                // Both the controller's message and its inner message go into the thrown text so
                // the root cause shows in the final report.
                if (result.Value is AjaxErrorData err)
                    throw new InvalidOperationException(
                        $"Error reading new Object {objectName.ToUpper()}: {err.Message} \n {err.InnerMessage}");
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Error reading new Object " + objectName.ToUpper(), e);
            }
        }

        /// <summary>
        /// Reads the given row back through EntityController.Read using the entity's own where
        /// clause, so the controller must be able to locate it again.
        /// </summary>
        private void TestFirstExistingEntity(EntityObject obj)
        {
            try
            {
                var parameters = new Read
                {
                    ObjectName = obj.Name,
                    ObjectWhere = obj.Where
                };
                var result = (JsonResult)_ec.Read(parameters);
                // Matching the result type by its lowercased name is equivalent to the is
                // AjaxErrorData checks used elsewhere in this class.
                if (result.Value.GetType().Name.ToLower() == "ajaxerrordata")
                    throw new InvalidOperationException(
                        $"Error reading existing Object {obj.Name.ToUpper()} with where {obj.Where}: {((AjaxErrorData)result.Value).Message}\n{((AjaxErrorData)result.Value).InnerMessage}");
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(
                    "Error reading existing Object " + obj.Name.ToUpper() + " with where " + obj.Where, e);
            }
        }

        /// <summary>
        /// Requests the processes available for an object; an empty where string asks for the
        /// collection or new-entity context, a non-empty one for a specific row.
        /// </summary>
        private void TestGetProcesses(string objectName, string objectWhere)
        {
            try
            {
                var par = new GetProcesses
                {
                    ObjectName = objectName,
                    ObjectWhere = objectWhere
                };

                var result = (JsonResult)_ec.GetProcesses(par);
                if (result.Value.GetType().Name.ToLower() == "ajaxerrordata")
                    throw new InvalidOperationException(
                        $"Error getting processes for object {objectName.ToUpper()}: {((AjaxErrorData)result.Value).Message}\n{((AjaxErrorData)result.Value).InnerMessage}");
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Error getting processes for object " + objectName.ToUpper(),
                    e);
            }
        }

        /// <summary>
        /// For each data view of the object, asks the controller first for the row count and then
        /// for the first page of up to 100 rows, both with the same where clause.
        /// </summary>
        private void TestGetView(string objectName, string objectWhere)
        {
            try
            {
                // Views whose connection string id still contains a {{ placeholder, or whose name
                // contains oracle in any case, are skipped and not called.
                foreach (var dv in _conftoken.ObjectsConfiguration[objectName].DataViews.Values)
                    if (!dv.ConnStringId.Contains("{{") && !dv.Name.ToLower().Contains("oracle"))
                    {
                        var par = new GetViewCount
                        {
                            ObjectName = objectName, ObjectWhere = objectWhere, ViewName = dv.Name
                        };

                        var result = (JsonResult)_ec.GetViewCount(par);
                        if (result.Value.GetType().Name == "AjaxErrorData")
                            throw new InvalidOperationException(
                                $"Error getting view {dv.Name} count for object {objectName.ToUpper()}: {((AjaxErrorData)result.Value).Message}\n{((AjaxErrorData)result.Value).InnerMessage}");

                        // Page is passed as the string "0" and PageSize as the number 100, so only
                        // the first page is fetched.
                        var par2 = new GetView
                        {
                            ObjectName = objectName,
                            ObjectWhere = objectWhere,
                            ViewName = dv.Name,
                            Page = "0",
                            PageSize = 100
                        };
                        result = (JsonResult)_ec.GetView(par2);
                        if (result.Value.GetType().Name == "AjaxErrorData")
                            throw new InvalidOperationException(
                                $"Error getting view {dv.Name} for object {objectName.ToUpper()}: {((AjaxErrorData)result.Value).Message}\n{((AjaxErrorData)result.Value).InnerMessage}");
                    }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Error getting views for object " + objectName.ToUpper(),
                    e);
            }
        }

        /// <summary>
        /// For each template of the object except the one with id sys-stored-sql-template, fetches
        /// it by id, and for any non-generic type also fetches by type, first page of up to 100
        /// rows each.
        /// </summary>
        private void TestGetTemplates(string objectName, string objectWhere)
        {
            try
            {
                foreach (var template in _conftoken.ObjectsConfiguration[objectName].Templates.Values)
                    if (template.Id != "sys-stored-sql-template")
                    {
                        var par = new GetTemplateById
                        {
                            ObjectName = objectName,
                            ObjectWhere = objectWhere,
                            TemplateId = template.Id,
                            Page = "0",
                            PageSize = "100"
                        };

                        // Unlike GetView, this request carries PageSize as the string "100".
                        var result = (JsonResult)_ec.GetTemplateById(par);
                        if (result.Value.GetType().Name.ToLower() == "ajaxerrordata")
                            throw new InvalidOperationException(
                                $"Error getting template by Id {template.Id} count for object {objectName.ToUpper()}: {((AjaxErrorData)result.Value).Message}\n{((AjaxErrorData)result.Value).InnerMessage}");
                        // Templates of type generic are only fetched by id; every other type is
                        // also fetched through GetTemplateByType with that type.
                        if (template.TemplateType != "generic")
                        {
                            var par2 = new GetTemplateByType
                            {
                                ObjectName = objectName,
                                ObjectWhere = objectWhere,
                                TemplateType = template.TemplateType,
                                Page = "0",
                                PageSize = "100"
                            };
                            result = (JsonResult)_ec.GetTemplateByType(par2);
                            if (result.Value.GetType().Name.ToLower() == "ajaxerrordata")
                                throw new InvalidOperationException(
                                    $"Error getting template type {template.TemplateType} for object {objectName.ToUpper()}: {((AjaxErrorData)result.Value).Message}\n{((AjaxErrorData)result.Value).InnerMessage}");
                        }
                    }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Error getting templates for object " + objectName.ToUpper(),
                    e);
            }
        }

        /// <summary>
        /// Fetches the object's configuration through getConfig; the thrown message repeats the
        /// object name in both slots.
        /// </summary>
        private void TestGetConfig(string objectName)
        {
            try
            {
                var par = new getConfig
                {
                    ObjectName = objectName
                };
                var result = (JsonResult)_ec.getConfig(par);
                if (result.Value.GetType().Name == "AjaxErrorData")
                    throw new InvalidOperationException(
                        $"Error getting config {objectName.ToUpper()} for object {objectName.ToUpper()}: {((AjaxErrorData)result.Value).Message}\n{((AjaxErrorData)result.Value).InnerMessage}");
            }
            catch (Exception e)
            {
                // The outer message carries no object name, so the name is only visible in the
                // inner exception's text.
                throw new InvalidOperationException(
                    "Error in TestGetConfig",
                    e);
            }
        }

        /// <summary>
        /// Calls the two navigation actions only when the active interface has nodes of that kind,
        /// and fails if a call errors, returns an empty NavigationNodes or returns another type.
        /// </summary>
        [Fact]
        public void TestNavigationController()
        {
            try
            {
                try
                {
                    // Interfaces with no main navigation nodes skip this call, so an empty result
                    // is only treated as an error when nodes are configured.
                    if (OBRIVIA.Web.GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().MainNavigationNodes.Count > 0)
                    {
                        var result = (JsonResult)_nc.GetMainNodes();
                        if (result.Value is AjaxErrorData err)
                            throw new InvalidOperationException(err.Message);
                        // The pattern check accepts any NavigationNodes with at least one node; a
                        // non-NavigationNodes value falls through to the next check.
                        if (result.Value is NavigationNodes unNodes && unNodes.Count == 0)
                            throw new InvalidOperationException("Empty result");
                        if (result.Value is not NavigationNodes)
                            throw new InvalidOperationException("Unexpected data result");
                    }
                }
                catch (Exception e)
                {
                    // Each of the two calls has its own catch, so a failure in the main nodes
                    // still lets the nav nodes be tested.
                    _errorList.Add("TestNavigationController.getMainNodes: " + e.Message);
                }

                // Filled from the active interface's NavigateId when nav nodes exist; GetNavNodes
                // is called without it.
                var mainNode = "";
                try
                {
                    if (OBRIVIA.Web.GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().NavigationNodes.Count > 0)
                    {
                        if (string.IsNullOrWhiteSpace(mainNode)) mainNode = OBRIVIA.Web.GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().NavigateId;
                        var result = (JsonResult)_nc.GetNavNodes();
                        if (result.Value is AjaxErrorData err)
                            throw new InvalidOperationException(err.Message);
                        if (result.Value is NavigationNodes unNodes && unNodes.Count == 0)
                            throw new InvalidOperationException("Empty result");
                        if (result.Value is not NavigationNodes)
                            throw new InvalidOperationException("Unexpected data result");
                    }
                }
                catch (Exception e)
                {
                    _errorList.Add("TestNavigationController.getNavNodes: " + e.Message);
                }

                // Both navigation errors, if any, are reported together in one failure.
                if (_errorList.Count > 0)
                    Assert.Fail("Error in TestNavigationController:\n" + string.Join("\n", _errorList));
            }
            catch (Exception e)
            {
                Assert.Fail("Error in TestNavigationController: " + e.Message);
            }
        }

        /// <summary>
        /// Builds a test process with six parameters and five dependencies on firstparam, checks
        /// its parameter template, then sends firstparam = 0 to ProcessAllDependencies and checks
        /// one action per dependent parameter. The process is deleted in finally whether the test
        /// passes or not.
        /// </summary>
        [Fact]
        public void TestEditController()
        {
            // Declared outside the try so the finally block can delete whatever GetMockProcess
            // created, and is null if creation failed.
            EntityObject testProcess = null;
            try
            {
                var processName = "test-dependencies-process";

                testProcess = GetMockProcess(processName);
                var paramsTemplateInput = new GetProcessParamsTemplate()
                {
                    ProcessName = processName
                };
                var result = (JsonResult)_edc.GetProcessParamsTemplate(paramsTemplateInput);
                Assert.NotNull(result);
                if (result.Value is AjaxErrorData err)
                    throw new InvalidOperationException(err.Message);

                var temp = result.Value as ProcessParamsHelper;
                Assert.NotNull(temp);

                // Every parameter except sqlparam gets DefaultValue "1" in GetMockProcess, so the
                // template must report "1" for firstparam.
                Assert.Equal("1", temp.Properties["firstparam"].DefaultValue);

                // firstparam = "0" is the driver value; the other five parameters are sent empty
                // and their actions come only from dependency rules on firstparam.
                var processArgs = new List<KeyValuePairs>
                {
                    new()
                    {
                        Key = "firstparam",
                        Value = "0"
                    },
                    new()
                    {
                        Key = "valueparam",
                        Value = ""
                    },
                    new()
                    {
                        Key = "enabledparam",
                        Value = ""
                    },
                    new()
                    {
                        Key = "sqlparam",
                        Value = ""
                    },
                    new()
                    {
                        Key = "visibleparam",
                        Value = ""
                    },
                    new()
                    {
                        Key = "requiredparam",
                        Value = ""
                    }
                };
                var dependencyCallArgs = new ProcessAllDependencies
                {
                    ProcessName = processName,
                    IsNew = true,
                    IsView = false,
                    Properties = processArgs.ToArray()
                };

                // This call is keyed by ProcessName rather than ObjectName, so dependencies are
                // read from the process parameter dependency rows.
                result = (JsonResult)_edc.ProcessAllDependencies(dependencyCallArgs);

                Assert.NotNull(result);
                if (result.Value is AjaxErrorData formErr)
                    throw new InvalidOperationException(formErr.Message);

                var res = result.Value as List<FormAction>;
                Assert.NotNull(res);
                // Six arguments are sent and firstparam is the only driver, so five actions are
                // expected, one per dependent parameter.
                Assert.Equal(processArgs.Count - 1, res.Count);
                // Any action for a parameter not listed below fails the test through the default
                // branch.
                foreach (var resultItem in res)
                    switch (resultItem.PropertyName)
                    {
                        // The SqlValue rule is case when {{firstparam}}=0 then 1 else 0; with
                        // firstparam = 0 it yields 1.
                        case "valueparam":
                            Assert.True(resultItem.changeValue);
                            Assert.Equal(1, resultItem.newValue);
                            break;
                        // DisabledValues is "0" and firstparam is 0, so the parameter must be
                        // reported as disabled.
                        case "enabledparam":
                            Assert.True(resultItem.changeEnabled);
                            Assert.False(resultItem.newEnabled);
                            break;
                        // SqlComboFilter is TypeId <> {{firstparam}}; with 0 that removes TypeId 0
                        // from the Processes_Types list while leaving other rows, so the list must
                        // be non-empty and contain no TypeId 0.
                        case "sqlparam":
                            Assert.True(resultItem.changeSQL);
                            Assert.NotEmpty(resultItem.newSqlItems);
                            Assert.DoesNotContain(resultItem.newSqlItems, item => item["TypeId"].ToString() == "0");
                            break;
                        // HiddenValues is "0", so firstparam = 0 must hide the parameter.
                        case "visibleparam":
                            Assert.True(resultItem.changeVisibility);
                            Assert.False(resultItem.newVisibility);
                            break;
                        // RequiredValues is "0", so firstparam = 0 must make the parameter
                        // required.
                        case "requiredparam":
                            Assert.True(resultItem.changeRequired);
                            Assert.True(resultItem.newRequired);
                            break;
                        default:
                            throw new InvalidOperationException(
                                "Unexpected dependency action value");
                    }
            }
            catch (Exception e)
            {
                // Assert.False(true, ...) always fails, reporting the caught message; assertion
                // failures inside the try land here as well.
                Assert.False(true, "Error in TestProcessAllDependencies: " + e.Message);
            }
            finally
            {
                // Runs even after a failed assertion, so the fixture process row does not outlive
                // the test.
                testProcess?.Delete();
            }
        }

        /// <summary>
        /// Creates the sysProcess fixture and its parameter and dependency rows, each time first
        /// deleting any row with the same key so Insert starts from a fresh entity. Returns the
        /// inserted process entity, which the caller deletes.
        /// </summary>
        private EntityObject GetMockProcess(string procName)
        {
            try
            {
                // Loading by key yields an existing row if one is left over; IsNew is false only
                // when a row was found.
                var result = new EntityObject("sysProcess", $"ProcessName='{procName}'", _conftoken);
                if (!result.IsNew)
                {
                    result.Delete();
                    // After deleting the leftover, a fresh blank entity is created so Insert adds
                    // a new row rather than acting on the deleted one.
                    result = new EntityObject("sysProcess", _conftoken);
                }

                result["ProcessName"] = procName;
                result["TypeId"] = 3;
                result["ClassId"] = "product";
                result["ProcessDescrip"] = "Dummy test process";
                result["ConnStringId"] = "ConfConnectionString";
                result["TargetId"] = "current";
                result.Insert();

                // firstparam drives the rules; each other name matches the kind of dependency it
                // receives below.
                var paramsList = new[] { "firstparam", "enabledparam", "sqlparam", "valueparam", "visibleparam", "requiredparam" };
                foreach (var p in paramsList)
                {
                    var param = new EntityObject("sysProcessParam", $"ProcessName='{procName}' AND ParamName='{p}'",
                        _conftoken);
                    if (!param.IsNew)
                    {
                        param.Delete();
                        param = new EntityObject("sysProcessParam", _conftoken);
                    }
                    param["ProcessName"] = procName;
                    param["ParamName"] = p;
                    param["ParamTypeId"] = "integer";
                    // sqlparam is a combo fed by Processes_Types with TypeId as value and Descrip
                    // as display; all others are text inputs.
                    param["TypeId"] = p == "sqlparam" ? "combo" : "text";
                    if (p == "sqlparam")
                    {
                        param["SqlSentence"] = "SELECT TypeId,Descrip FROM Processes_Types";
                        param["SqlValueField"] = "TypeId";
                        param["SqlDisplayField"] = "Descrip";
                    }
                    else
                    {
                        // Only non-combo parameters get a default, and TestEditController expects
                        // firstparam's default to read "1".
                        param["DefaultValue"] = "1";
                    }
                    param["ConnStringId"] = "ConfConnectionString";
                    param["Separator"] = "|";
                    param["Label"] = p;
                    param.Insert();
                }

                // Every dependency row has firstparam as its source parameter and one of the
                // others as its depending parameter.
                var depToAdd = "firstparam";
                var deps = new[] { "enabledparam", "valueparam", "enabledparam", "sqlparam", "visibleparam", "requiredparam" };
                // Incremented once per loop pass, so the rows get Order values 1 to 6 in array
                // order.
                int orderVal = 1;
                foreach (var d in deps)
                {
                    var dep = new EntityObject("sysProcessParamDependency",
                        $"ProcessName='{procName}' AND ParamName='{depToAdd}' AND DependingParamName='{d}'", _conftoken);
                    if (!dep.IsNew)
                    {
                        dep.Delete();
                        dep = new EntityObject("sysProcessParamDependency", _conftoken);
                    }
                    dep["ProcessName"] = procName;
                    dep["ParamName"] = depToAdd;
                    dep["DependingParamName"] = d;
                    dep["Active"] = true;
                    dep["Order"] = orderVal++;
                    // Each depending parameter gets one rule column; the {{firstparam}}
                    // placeholders are resolved from the posted value of firstparam.
                    if (d == "valueparam")
                        dep["SqlValue"] = "select case when {{firstparam}}=0 then 1 else 0 end";
                    else if (d == "sqlparam")
                        dep["SqlComboFilter"] = "TypeId <> {{firstparam}}";
                    else if (d == "visibleparam")
                        dep["HiddenValues"] = "0";
                    else if (d == "requiredparam")
                        dep["RequiredValues"] = "0";
                    else if (d == "enabledparam") dep["DisabledValues"] = "0";
                    dep.Insert();
                }

                return result;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("EditControllerTest.GetMockProcess", e);
            }
        }

        /// <summary>
        /// Checks one page module and, through recursion, the modules it returns, skipping inactive
        /// modules and any already in testedModules. If the module has SQL, the SQL is resolved and
        /// test-run first; then GetPageTabModules must return PageModules.
        /// </summary>
        private void TestModule(PageModule module, string objectName, string objectWhere, List<string> testedModules)
        {
            try
            {
                // testedModules is shared across all pages of a run, so a module reached from
                // several pages is tested once.
                if (!testedModules.Contains(module.ModuleName) && module.Active)
                {
                    var moduleDef = OBRIVIA.Web.GlobalVars.ConfToken.EnvironmentSettings.GetModule(module.ModuleName);
                    // A module name with no definition in the environment settings is skipped and
                    // not added to testedModules.
                    if (moduleDef != null)
                    {
                        if (!string.IsNullOrEmpty(moduleDef.SQLSentence))
                        {
                            var dManager = new DataManager(
                                OBRIVIA.Web.GlobalVars.ConfToken.UserSecurity.ConnectionStrings[moduleDef.ConnStringID]);
                            var sql = moduleDef.SQLSentence;
                            // Placeholders are filled from the entity loaded with the given object
                            // and where first; when no object name is given this step is skipped.
                            if (!string.IsNullOrEmpty(objectName) && sql.Contains("{{"))
                            {
                                var obj = new EntityObject(objectName, objectWhere, _conftoken);
                                sql = obj.ParseString(moduleDef.SQLSentence);
                            }

                            // Placeholders left after entity parsing are resolved from the user's
                            // default variables.
                            if (sql.Contains("{{")) sql = OBRIVIA.Web.GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(sql);
                            var dt = new DataTable();
                            // SQL that still holds {{ after both passes is not run; the module is
                            // still fetched below. On a failed TestSql, LastException supplies the
                            // database message.
                            if (!sql.Contains("{{") && !dManager.TestSql(sql, ref dt))
                                throw new InvalidOperationException(
                                    $"Error in SqlSentence of module {moduleDef.ModuleName}. DataManager message is {dManager.LastException.Message}. ObjectName is {objectName}. ObjectWhere is {objectWhere}. SQL is {sql}");
                        }

                        var input = new GetPageTabModules
                        {
                            ObjectName = objectName,
                            ObjectWhere = objectWhere,
                            ModuleName = module.ModuleName
                        };
                        var result = (JsonResult)_pc.GetPageTabModules(input);
                        if (result.Value is AjaxErrorData err)
                            throw new InvalidOperationException(err.Message);

                        // Each returned child module is tested with the same object context before
                        // this module is marked done.
                        if (result.Value is PageModules pm)
                            foreach (var m in pm.Values)
                                TestModule(m, objectName, objectWhere, testedModules);
                        else
                            throw new InvalidOperationException("Unexpected data result");

                        // The module is recorded only after it and its children passed; a module
                        // that threw is not added.
                        testedModules.Add(module.ModuleName);
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("PagesControllerTest.TestModule", e);
            }
        }

        /// <summary>
        /// Tests the modules of a page once per page name, passing the object context down to
        /// TestModule.
        /// </summary>
        private void TestPage(Page page, string objectName, string objectWhere, List<string> testedPages,
            List<string> testedModules)
        {
            try
            {
                if (!testedPages.Contains(page.PageName))
                {
                    foreach (var module in page.Modules.Values)
                        if (page.Type != ePageType.Edit || !string.IsNullOrEmpty(objectWhere) || module.ShowWhenNew)
                            TestModule(module, objectName, objectWhere, testedModules);
                    // Pages are marked after their modules, so a page whose module threw is not
                    // recorded.
                    testedPages.Add(page.PageName);
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("PagesControllerTest.TestPage", e);
            }
        }

        /// <summary>
        /// Covers pages in three passes: list, search, edit and view pages for each active
        /// collection; generic pages listed in the Pages table; and saving a page configuration for
        /// a temporary page and module.
        /// </summary>
        [Fact]
        public void TestPagesController()
        {
            try
            {
                // Reloads object settings first so the pass works from the current database
                // configuration.
                OBRIVIA.Web.GlobalVars.ConfToken.ObjectsConfiguration.Reload();
                // Shared across all three passes so each page name and module name is checked only
                // once per run.
                var testedPages = new List<string>();
                var testedModules = new List<string>();

                // Only active collections are walked; each one's failures are caught inside the
                // loop so the rest still run.
                foreach (var objectSetting in OBRIVIA.Web.GlobalVars.ConfToken.ObjectsConfiguration.AllObjects().Values)
                    if (objectSetting.IsCollection && objectSetting.Active)
                        try
                        {
                            var obj = new EntityCollection(objectSetting.ObjectName, _conftoken);
                            var input = new GetPageByObject
                            {
                                StrType = "list",
                                ObjectName = obj.Name,
                                ObjectWhere = obj.Where,
                                IsClone = false
                            };
                            var result = (JsonResult)_pc.GetPageByObject(input);
                            if (result.Value is AjaxErrorData)
                                throw new InvalidOperationException(((AjaxErrorData)result.Value).Message);
                            if (result.Value is Page)
                                TestPage((Page)result.Value, obj.Name, obj.Where, testedPages, testedModules);
                            else
                                throw new InvalidOperationException("Unexpected data result");

                            var input2 = new GetPageByObject
                            {
                                StrType = "search",
                                ObjectName = obj.Name,
                                ObjectWhere = obj.Where,
                                IsClone = false
                            };
                            var result2 = (JsonResult)_pc.GetPageByObject(input2);
                            if (result2.Value is AjaxErrorData)
                                throw new InvalidOperationException(((AjaxErrorData)result2.Value).Message);
                            if (result2.Value is Page)
                                TestPage((Page)result2.Value, obj.Name, obj.Where, testedPages, testedModules);
                            else
                                throw new InvalidOperationException("Unexpected data result");

                            // Uses the collection's first row if any, otherwise a blank default
                            // child, so the edit page can be tested as update or insert.
                            var ent = obj.Count > 0
                                ? (EntityObject)obj[0]
                                : new EntityObject(objectSetting.DefaultChild, _conftoken);
                            // A new entity only gets an edit page when it can be inserted; an
                            // existing one only when it can be updated.
                            if (ent.IsNew)
                            {
                                if (ent.CanInsert)
                                {
                                    // No ObjectWhere is set here, so TestPage sees the entity's
                                    // where string, and for a new entity that decides which
                                    // modules apply.
                                    var input3 = new GetPageByObject
                                    {
                                        StrType = "edit",
                                        ObjectName = ent.Name,
                                        IsClone = false
                                    };
                                    var result3 = (JsonResult)_pc.GetPageByObject(input3);
                                    if (result3.Value is AjaxErrorData)
                                        throw new InvalidOperationException(((AjaxErrorData)result3.Value).Message);
                                    if (result3.Value is Page)
                                        TestPage((Page)result3.Value, ent.Name, ent.Where, testedPages,
                                            testedModules);
                                    else
                                        throw new InvalidOperationException("Unexpected data result");
                                }
                            }
                            else if (ent.CanUpdate)
                            {
                                var input3 = new GetPageByObject
                                {
                                    StrType = "edit",
                                    ObjectName = ent.Name,
                                    ObjectWhere = ent.Where,
                                    IsClone = false
                                };
                                var result3 = (JsonResult)_pc.GetPageByObject(input3);
                                if (result3.Value is AjaxErrorData)
                                    throw new InvalidOperationException(((AjaxErrorData)result3.Value).Message);
                                if (result3.Value is Page)
                                    TestPage((Page)result3.Value, ent.Name, ent.Where, testedPages, testedModules);
                                else
                                    throw new InvalidOperationException("Unexpected data result");
                            }

                            // A view page only exists for a stored row, so it is skipped for the
                            // new default child.
                            if (!ent.IsNew)
                            {
                                var input3 = new GetPageByObject
                                {
                                    StrType = "view",
                                    ObjectName = ent.Name,
                                    ObjectWhere = ent.Where,
                                    IsClone = false
                                };
                                var result3 = (JsonResult)_pc.GetPageByObject(input3);
                                if (result3.Value is AjaxErrorData)
                                    throw new InvalidOperationException(((AjaxErrorData)result3.Value).Message);
                                if (result3.Value is Page)
                                    TestPage((Page)result3.Value, ent.Name, ent.Where, testedPages, testedModules);
                                else
                                    throw new InvalidOperationException("Unexpected data result");
                            }
                        }
                        catch (Exception e)
                        {
                            _errorList.Add("TestPagesController.getPageByObject: " + e.Message + "\n");
                        }

                var dManager = new DataManager(
                    _conftoken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
                // Generic pages are not reached through objects above, so they are loaded by name;
                // ISNULL turns a missing object name into the empty string.
                var dt = dManager.DataTable(
                    "SELECT PageName, ISNULL(ObjectName,'') ObjectName, TypeId FROM Pages Where TypeId = 'generic'");

                foreach (DataRow dr in dt.Rows)
                    try
                    {
                        var input = new GetPageByName
                        {
                            PageName = dr["PageName"].ToString(),
                            ObjectName = dr["ObjectName"].ToString()
                        };
                        var result = (JsonResult)_pc.GetPageByName(input);
                        if (result.Value is AjaxErrorData)
                            throw new InvalidOperationException(((AjaxErrorData)result.Value).Message);
                        if (result.Value is Page)
                            TestPage((Page)result.Value, dr["ObjectName"].ToString(), "", testedPages, testedModules);
                        else
                            throw new InvalidOperationException("Unexpected data result");
                    }
                    catch (Exception e)
                    {
                        _errorList.Add("TestPagesController.getPageByName: " + e.Message + "\n");
                    }

                try
                {
                    // The temporary module is inserted before the page, and the page config below
                    // refers to it by name.
                    var page = new EntityObject("SysPage", _conftoken);
                    var module = new EntityObject("SysModule", _conftoken);
                    module["ModuleName"] = "TestModule";
                    module["TypeId"] = "flx-nav";
                    module["ClassId"] = "project";
                    module["Descrip"] = "Test Module";
                    module["Title"] = "Test Module";
                    module["ContainerId"] = "default";
                    module.Insert();
                    page["PageName"] = "testpage";
                    page["Name"] = "Test Page";
                    page["Descrip"] = "Test Page";
                    page.Insert();
                    var moduleToConfig = new ConfigModuleHelper
                    {
                        ModuleName = module["ModuleName"].ToString(),
                        Order = 0,
                        LayoutPositionId = "TopPosition"
                    };
                    ConfigModuleHelper[] moduleConfig = { moduleToConfig };
                    // LayoutName and ObjectName are read back from the inserted page, so whatever
                    // values Insert left are what get saved.
                    var input = new SavePageConfig
                    {
                        PageName = page["PageName"].ToString(),
                        LayoutName = page["LayoutName"].ToString(),
                        ObjectName = page["ObjectName"].ToString(),
                        Modules = moduleConfig
                    };
                    var result = (JsonResult)_pc.SavePageConfig(input);
                    if (result.Value is AjaxErrorData)
                        throw new InvalidOperationException(((AjaxErrorData)result.Value).Message);
                    // SavePageConfig is expected to answer with a string on success.
                    if (result.Value is not string)
                        throw new InvalidOperationException("Unexpected data result");
                    // Cleanup only runs when the save succeeded; an earlier throw leaves both rows
                    // and is recorded as an error.
                    page.Delete();
                    module.Delete();
                }
                catch (Exception e)
                {
                    _errorList.Add("TestPagesController.savePageConfig: " + e.Message + "\n");
                }

                if (_errorList.Count > 0)
                    Assert.Fail(string.Join("\n", _errorList));
            }
            catch (Exception e)
            {
                Assert.Fail("Error in PagesController: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the stored parameters for createObject from one connection string entry, naming
        /// the object, collection and new table after the connection key. Spaces in the key become
        /// underscores, so a key "Main Db" gives Main_Db_Test_Object, Main_Db_Test_Collection and
        /// Main_Db_Test_Table.
        /// </summary>
        private List<KeyValuePairs> GetCreateObjectParams(KeyValuePair<string, UserConnection> cn)
        {
            try
            {
                var result = new List<KeyValuePairs>();
                var connId = cn.Key.Replace(" ", "_");
                result.Add(new KeyValuePairs("ObjectName", connId + "_Test_Object"));
                result.Add(new KeyValuePairs("CollectionName", connId + "_Test_Collection"));
                result.Add(new KeyValuePairs("ObjectDescrip", connId + " Test Object"));
                result.Add(new KeyValuePairs("ObjectParsedDescrip", connId + " Test Object"));
                result.Add(new KeyValuePairs("CollectionDescrip", connId + " Test Collection"));
                result.Add(new KeyValuePairs("ObjectIconName", "object"));
                result.Add(new KeyValuePairs("CollectionIconName", "object"));
                result.Add(new KeyValuePairs("ConnectionStringId", connId));
                // OriginName is null and NewOriginName names the table, so createObject is asked
                // to build a new table rather than map an existing one.
                result.Add(new KeyValuePairs("OriginName", null));
                result.Add(new KeyValuePairs("NewOriginName", connId + "_Test_Table"));
                // The view key column is Id.
                result.Add(new KeyValuePairs("ViewKeys", "Id"));
                result.Add(new KeyValuePairs("Offline", false));
                result.Add(new KeyValuePairs("AppName", ""));

                return result;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("SysControllerTest.GetCreateObjectParams: " + e.Message, e);
            }
        }

        /// <summary>
        /// For every connection string, creates an object and collection over a new table through
        /// SysController, adds one field of each field type through EditController, checks that the
        /// table holds the expected column count, then deletes everything it made.
        /// </summary>
        [Fact]
        public void TestSysController()
        {
            try
            {
                EntityObject col = null;
                EntityObject obj = null;
                // Each connection is handled in turn with its own DataManager; any exception stops
                // the loop and fails the test.
                foreach (var cn in _conftoken.UserSecurity.ConnectionStrings)
                {
                    var dManager = new DataManager(cn.Value);
                    var callArgs = GetCreateObjectParams(cn);
                    var objectName = callArgs.First(k => k.Key == "ObjectName").Value.ToString();
                    var collectionName = callArgs.First(k => k.Key == "CollectionName").Value.ToString();
                    var tableName = callArgs.First(k => k.Key == "NewOriginName").Value.ToString();
                    // The connection's schema is added after GetCreateObjectParams, so the table
                    // is created in the schema DataManager reports.
                    callArgs.Add(new KeyValuePairs("Schema", dManager.InnerSchema));
                    // Dropping the table and deleting any leftover object and collection rows
                    // first lets the run start from a clean state after an earlier failure.
                    dManager.DropTable(tableName);
                    col = new EntityObject("SysObject", "ObjectName='" + collectionName + "'",
                        OBRIVIA.Web.GlobalVars.ConfToken);
                    if (!col.IsNew)
                        if (!col.Delete())
                            throw new InvalidOperationException("Error deleting collection " + collectionName);
                    obj = new EntityObject("SysObject", "ObjectName='" + objectName + "'", OBRIVIA.Web.GlobalVars.ConfToken);
                    if (!obj.IsNew)
                        if (!obj.Delete())
                            throw new InvalidOperationException("Error deleting object " + objectName);
                    // A DropTable failure is surfaced here through LastException before anything
                    // is created.
                    if (dManager.LastException != null) throw dManager.LastException;
                    var parameters = new createObject
                    {
                        StoredParams = callArgs.ToArray()
                    };

                    var result = (JsonResult)_sc.createObject(parameters);
                    if (result.Value is AjaxErrorData err)
                        throw new InvalidOperationException(err.Message);
                    // A successful createObject returns a List<BaseCollection>.
                    if (result.Value is not List<BaseCollection>)
                        throw new InvalidOperationException("Unexpected data result");
                    // Starts at 1 so that, with one column added per field type, the check below
                    // expects exactly one further column in the created table.
                    var countFields = 1;
                    // Reload makes the newly created object visible to the configuration before
                    // fields are added to it.
                    OBRIVIA.Web.GlobalVars.ConfToken.ObjectsConfiguration.Reload();
                    using (new EditController())
                    {
                        // The unbounded text type (VarcharMAX) is skipped and not counted, so the schema check expects no column
                        // for it.
                        foreach (EFieldTypeTemplate type in Enum.GetValues(typeof(EFieldTypeTemplate)))
                            if (type != EFieldTypeTemplate.VarcharMAX)
                            {
                                var fieldName = "Field_Type_" + type.ToString();
                                var addParam = new AddNewFields
                                {
                                    ObjectName = objectName, FieldName = fieldName, FieldType = (int)type
                                };
                                // Fields are added one at a time, named after the enum member, so
                                // a failing type shows up in the message.
                                var rAdd = _edc.AddNewFields(addParam);
                                if (rAdd.Value is AjaxErrorData adderr)
                                    throw new InvalidOperationException(adderr.Message);
                                if (rAdd.Value is not bool)
                                    throw new InvalidOperationException("Unexpected data result");
                                // Counted only after the controller confirmed the add with a bool
                                // result.
                                countFields++;
                            }
                    }

                    // The schema table has one row per column, so its row count is compared with
                    // countFields.
                    var dtSchema = dManager.GetObjectSchema(tableName);
                    if (dtSchema == null) throw new InvalidOperationException("Unable to retrieve table schema");
                    Assert.True(dtSchema.Rows.Count == countFields, "Invalid field count");
                    // The SysObject rows are loaded again after the reload so the deletes act on
                    // their current state.
                    col = new EntityObject("SysObject", "ObjectName='" + collectionName + "'",
                        OBRIVIA.Web.GlobalVars.ConfToken);
                    if (!col.Delete())
                        throw new InvalidOperationException("Error deleting collection " + collectionName);
                    obj = new EntityObject("SysObject", "ObjectName='" + objectName + "'", OBRIVIA.Web.GlobalVars.ConfToken);
                    if (!obj.Delete())
                        throw new InvalidOperationException("Error deleting object " + objectName);
                    // The table is dropped last, after both configuration rows are gone.
                    dManager.DropTable(tableName);
                }

                if (_errorList.Count > 0)
                    Assert.Fail(string.Join("\n", _errorList));
            }
            catch (Exception e)
            {
                // Assertion failures inside the try, including the field count check, are also
                // caught here and reported with this prefix.
                Assert.Fail("Error in SysController:" + e.Message.ToString());
            }
        }

    }
}
