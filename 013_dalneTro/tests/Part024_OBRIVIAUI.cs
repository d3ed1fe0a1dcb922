using System.Data.Common;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using OBRIVIA.Backend.Controllers;
using OBRIVIA.Backend.Controllers.Entities;
using OBRIVIA.Backend.Controllers.ui;
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Data;
using OBRIVIA.Models;
using OBRIVIA.UI;
using OBRIVIA.Utilities.General;
using Xunit;
using static OBRIVIA.Processing.ProcessManager;
using static OBRIVIA.User.Interface.UserNavigateNodes;

namespace dalneTro.Tests
{
    /// <summary>
    /// The UI core of 024 through its controllers: entities, processes, pages, navigation, lists
    /// and the system actions. Each test makes the configuration rows it needs and removes them
    /// after. Reading an existing object, inserting, updating or deleting one, an edit form's
    /// dependencies and a list with rows go through SQLUtilities, whose hidden-string table is
    /// not in this code base: they get no test.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part024_OBRIVIAUI
    {
        public Part024_OBRIVIAUI(TestConfToken fixture)
        {
        }

        internal static T Result<T>(JsonResult result)
        {
            // The error check comes before the type check, so a failing controller call shows the
            // server's message and inner message rather than a bare type mismatch.
            if (result.Value is AjaxErrorData error)
                Assert.Fail(error.Message + " | " + error.InnerMessage);
            return Assert.IsType<T>(result.Value);
        }

        internal static string Error(JsonResult result) => Assert.IsType<AjaxErrorData>(result.Value).Message;

        internal static void Sql(string sql, params object[] values)
        {
            var dm = new DataManager("ConfConnectionString");
            try
            {
                // Each value binds to the parameter named by its position, @p0 then @p1, so one
                // value may be used twice in a statement. A null becomes DBNull.Value and is sent
                // as SQL NULL; a DELETE with a null id then matches no row.
                dm.ExecuteSql(sql, values.Select((v, i) => (DbParameter)new MySqlParameter("@p" + i, v ?? DBNull.Value)).ToList());
                // A failing statement is caught through LastException, so a broken setup or
                // cleanup statement fails the test instead of passing silently.
                Assert.Null(dm.LastException);
            }
            finally
            {
                // Closed in finally so the connection is released even when the assertion above
                // fails.
                dm.Close();
            }
        }

        // The first column of a query's rows, as text.
        internal static string[] Column(string sql, params object[] values)
        {
            var dm = new DataManager("ConfConnectionString");
            try
            {
                var rows = dm.DataTable(sql, values.Select((v, i) => (DbParameter)new MySqlParameter("@p" + i, v ?? DBNull.Value)).ToList());
                // Convert.ToString turns a NULL cell into an empty string, and a query with no
                // rows gives an empty array, which Assert.Empty checks.
                return rows.Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToString(r[0])).ToArray();
            }
            finally
            {
                dm.Close();
            }
        }

        [Fact]
        public void ReadingWithNoWhereGivesANewObject()
        {
            // No ObjectWhere is given, so a new object is returned with every property blank.
            var entity = Result<Entity.EntityHelper>(new EntityController().Read(new EntityControllerModel.Read { ObjectName = "systmpTest" }));
            Assert.Contains("testId", entity.Properties.Keys);
            Assert.Contains("Descrip", entity.Properties.Keys);
            Assert.All(entity.Properties.Values, p => Assert.True(Util.IsBlank(p.Value)));

            // The error for an unknown object names the object.
            Assert.Contains("Part024.NoSuchObject", Error(new EntityController().Read(new EntityControllerModel.Read { ObjectName = "Part024.NoSuchObject" })));
        }

        [Fact]
        public void APropertyAddedByTheDesignerShowsWithoutARestart()
        {
            try
            {
                Assert.True(Result<bool>(new EditController().AddNewDetachedProperty(new EditControllerModel.AddNewDetachedProperty { ObjectName = "systmpTest", PropertyName = "Part024Note", PropertyLabel = "Part 024 note" })));
                var entity = Result<Entity.EntityHelper>(new EntityController().Read(new EntityControllerModel.Read { ObjectName = "systmpTest" }));
                Assert.Equal("Part 024 note", entity.Properties["Part024Note"].Label);
            }
            finally
            {
                // Cleanup deletes the designer's row by object and property name, without a
                // security check.
                var property = new OBRIVIA.Objects.EntityObject("sysObjectProperty", OBRIVIA.Web.GlobalVars.ConfToken);
                property["ObjectName"] = "systmpTest";
                property["PropertyName"] = "Part024Note";
                property.Delete(checkSecurity: false);
            }
        }

        [Fact]
        public void ACollectionIsDeletedAsACollection()
        {
            // An empty Where on a collection is refused with this exact message.
            Assert.Equal("Collection Delete can not have empty Where", Error(new EntityController().Delete(new EntityControllerModel.Delete { ObjectName = "sysMenus", ObjectWhere = "" })));
        }

        [Fact]
        public void AProcessRunsByName()
        {
            // Removes a row an interrupted run may have left, so the insert below doesn't collide
            // with it.
            Sql("DELETE FROM Processes WHERE ProcessName=@p0", "Part024.Script");
            try
            {
                // TypeId 3: a JavaScript process, whose code goes back to the client to run.
                Sql("INSERT INTO Processes (ProcessName, ProcessDescrip, TypeId, Code, ConnStringId, TargetId) VALUES (@p0, @p0, 3, @p1, 'ConfConnectionString', 'current')", "Part024.Script", "alert(1);");
                var controller = new ProcessController();
                var run = Result<ProcessHelper>(controller.execProcessByName(new ProcessControllerModel.execProcessByName { ProcessName = "Part024.Script", ProcessParams = new KeyValuePairs[0] }));
                Assert.True(run.Success);
                Assert.Equal("alert(1);", run.JSCode);
                Assert.Equal("Part024.Script", run.LastProcessName);

                // An unknown process gives a ProcessHelper with Success false and a LastException,
                // not an error result, so Result does not fail here.
                var missing = Result<ProcessHelper>(controller.execProcessByName(new ProcessControllerModel.execProcessByName { ProcessName = "Part024.NoSuchProcess", ProcessParams = new KeyValuePairs[0] }));
                Assert.False(missing.Success);
                Assert.Contains("not found", missing.LastException.Message);
            }
            finally
            {
                Sql("DELETE FROM Processes WHERE ProcessName=@p0", "Part024.Script");
            }
        }

        /// <summary>
        /// Link rows go first, before the page and the modules they name.
        /// </summary>
        static void RemovePage()
        {
            Sql("DELETE FROM Pages_Modules WHERE PageName=@p0", "Part024.Page");
            Sql("DELETE FROM Pages WHERE PageName=@p0", "Part024.Page");
            Sql("DELETE FROM Modules WHERE ModuleName IN (@p0, @p1, @p2)", "Part024.Html", "Part024.Tab", "Part024.List");
        }

        // A page with an html module and a tab module, and in the tab a list of sysOfflineMenus
        // (a collection whose table the configuration leaves empty).
        static void AddPage()
        {
            // Removes rows an interrupted run may have left before inserting the same names again.
            RemovePage();
            Sql("INSERT INTO Modules (ModuleName, TypeId, ClassId, Title, HTMLText) VALUES (@p0, 'flx-html', 'project', 'Html', '<b>Part024</b>')", "Part024.Html");
            Sql("INSERT INTO Modules (ModuleName, TypeId, ClassId, Title) VALUES (@p0, 'flx-tab', 'project', 'Tab')", "Part024.Tab");
            Sql("INSERT INTO Modules (ModuleName, TypeId, ClassId, Title, ObjectName) VALUES (@p0, 'flx-list', 'project', 'Offline menus', 'sysOfflineMenus')", "Part024.List");
            Sql("INSERT INTO Pages (PageName, TypeId, Name, Descrip) VALUES (@p0, 'generic', 'Part024', 'Part024 page')", "Part024.Page");
            Sql("INSERT INTO Pages_Modules (PageName, ModuleName, LayoutPositionId, `Order`, Title) VALUES (@p0, @p1, 'TopPosition', 0, 'Html')", "Part024.Page", "Part024.Html");
            Sql("INSERT INTO Pages_Modules (PageName, ModuleName, LayoutPositionId, `Order`, Title) VALUES (@p0, @p1, 'TopPosition', 1, 'Tab')", "Part024.Page", "Part024.Tab");
            // The list module sits in TabPosition and belongs to the tab through TabName.
            // GetPageTabModules finds it that way.
            Sql("INSERT INTO Pages_Modules (PageName, ModuleName, LayoutPositionId, `Order`, Title, TabName, TabOrder) VALUES (@p0, @p1, 'TabPosition', 2, 'List', @p2, 0)", "Part024.Page", "Part024.List", "Part024.Tab");
        }

        [Fact]
        public void APageComesWithItsModules()
        {
            AddPage();
            try
            {
                var controller = new PageController();
                var page = Result<OBRIVIA.Environment.Page>(controller.GetPageByName(new PageControllerModel.GetPageByName { PageName = "Part024.Page" }));
                Assert.Equal("Part024 page", page.Descrip);
                Assert.Equal("TopPosition", page.Modules["Part024.Html"].LayoutPositionId);
                Assert.Equal("TopPosition", page.Modules["Part024.Tab"].LayoutPositionId);

                var tab = Result<OBRIVIA.Environment.PageModules>(controller.GetPageTabModules(new PageControllerModel.GetPageTabModules { ModuleName = "Part024.Tab" }));
                // The tab holds exactly the list module; the html module is not among its keys.
                Assert.Equal(new[] { "Part024.List" }, tab.Keys);
                Assert.Equal("sysOfflineMenus", tab["Part024.List"].ModuleObjectName);

                // The missing page's name is part of the error message.
                Assert.Equal("Could not load page Part024.NoSuchPage", Error(controller.GetPageByName(new PageControllerModel.GetPageByName { PageName = "Part024.NoSuchPage" })));
            }
            finally
            {
                RemovePage();
            }
        }

        [Fact]
        public void AListModuleShowsItsCollection()
        {
            AddPage();
            try
            {
                var list = Result<List.ListHelper>(new ListController().GetList(new ListControllerModel.GetList { ObjectName = "sysOfflineMenus", ModuleName = "Part024.List", PageName = "Part024.Page", Page = 0, PageSize = 10 }));
                Assert.Equal("sysOfflineMenus", list.ObjectName);
                Assert.Equal("sysOfflineMenu", list.ChildObjectName);
                Assert.Equal("Offline menus", list.Title);
                // No template of its own: the generic list, from the default list template.
                Assert.Equal("generic", list.Template.Id);
                // The page size comes from the request's PageSize.
                Assert.Equal(10, list.Template.PageSize);
                // Empty because the sysOfflineMenus table holds no rows.
                Assert.Empty(list.Template.TableData);
                Assert.False(Util.IsBlank(list.Template.TableSQL));
            }
            finally
            {
                RemovePage();
            }
        }

        // sysJobs has no pages of its own: its list opens on the generic list page.
        [Fact]
        public void AnObjectWithoutPagesOpensTheGenericList()
        {
            var page = Result<OBRIVIA.Environment.Page>(new PageController().GetPageByObject(new PageControllerModel.GetPageByObject { StrType = "list", ObjectName = "sysJobs", ObjectWhere = "" }));
            Assert.Equal("GenericList", page.PageName);
            Assert.Equal("Jobs", page.Descrip);
        }

        [Fact]
        public void AreaNodesAreTheChildAreas()
        {
            Sql("DELETE FROM Workflow_Areas WHERE WorkflowAreaId IN (@p0, @p1)", "Part024.Root", "Part024.Child");
            try
            {
                // The root is inserted with no parent, and the child points at the root's id.
                Sql("INSERT INTO Workflow_Areas (WorkflowAreaId, ParentAreaId, Descrip) VALUES (@p0, NULL, 'Root'), (@p1, @p0, 'Child')", "Part024.Root", "Part024.Child");
                var controller = new NavigationController();
                var children = Result<NavigationNodes>(controller.GetAreaNode(new NavigationControllerModel.GetAreaNode { ParentId = "Part024.Root" }));
                var child = Assert.Single(children.Values);
                Assert.Equal("Part024.Child", child.NodeId);
                Assert.Equal("Child", child.Title);
                Assert.Equal("Part024.Root", child.ParentNodeId);

                // "null" asks for the top areas.
                var top = Result<NavigationNodes>(controller.GetAreaNode(new NavigationControllerModel.GetAreaNode { ParentId = "null" }));
                Assert.Contains("Part024.Root", top.Keys);
                Assert.DoesNotContain("Part024.Child", top.Keys);
            }
            finally
            {
                Sql("DELETE FROM Workflow_Areas WHERE WorkflowAreaId IN (@p0, @p1)", "Part024.Root", "Part024.Child");
            }
        }

        [Fact]
        public void ANodeRelocatedWithoutAnOrderGoesFirst()
        {
            try
            {
                Sql("INSERT INTO Nodes (NodeId, ParentNodeId, `Order`) VALUES (@p0, NULL, 0), (@p1, NULL, 5)", "Part024.Parent", "Part024.Node");
                // No Order is given: the node moves under the new parent and its Order goes from 5
                // to 0.
                Assert.True(Result<bool>(new NavigationController().RelocateNode(new NavigationControllerModel.RelocateNode { Id = "Part024.Node", ParentId = "Part024.Parent" })));
                Assert.Equal(new[] { "Part024.Parent|0" }, Column("SELECT CONCAT(ParentNodeId, '|', `Order`) FROM Nodes WHERE NodeId = 'Part024.Node'"));
            }
            finally
            {
                Sql("DELETE FROM Nodes WHERE NodeId IN (@p0, @p1)", "Part024.Parent", "Part024.Node");
            }
        }

        [Fact]
        public void TheWebApiRunsAProcessWithTheBodysParameters()
        {
            Sql("DELETE FROM Processes WHERE ProcessName=@p0", "Part024.WebApi");
            try
            {
                // TypeId 1 runs the named class method. WebApi_CanView=1 lets the web API run the
                // process.
                Sql("INSERT INTO Processes (ProcessName, ProcessDescrip, TypeId, ClassName, MethodName, ConnStringId, WebApi_CanView) VALUES (@p0, @p0, 1, 'OBRIVIA.SysProcess', 'UpdateContextVar', 'ConfConnectionString', 1)", "Part024.WebApi");
                // The body as the program's JSON reader (Newtonsoft.Json) hands it over.
                var run = Result<ProcessHelper>(new WebApiController().ExecProcess("Part024.WebApi", Newtonsoft.Json.Linq.JToken.Parse("{\"contextName\": \"Part024\", \"Value\": \"web\"}")));
                Assert.True(run.Success);
                // The process answers with script that sets the context value on the client.
                Assert.Equal("obrivia.context[\"Part024\"]=\"web\"", run.JSCode);
            }
            finally
            {
                // The process also sets Part024 in the shared ConfToken's default vars. It is
                // removed here so later tests in the collection don't see it.
                OBRIVIA.Web.GlobalVars.ConfToken.UserSecurity.DefaultVars.Remove("Part024");
                Sql("DELETE FROM Processes WHERE ProcessName=@p0", "Part024.WebApi");
            }
        }

        // The web API's document, outside the web API's black list: its generic paths and those of an
        // exposed object, beside objects that have no collection.
        [Fact]
        public void TheWebApisDocumentListsAnExposedObjectsPaths()
        {
            // AppSettings is global, so the setting is kept and restored in finally.
            string enabled = OBRIVIA.Config.AppSettings["WebAPI_Enabled"].Value;
            try
            {
                // WebAPI_CanView=1 exposes systmpTest, so its object path appears in the document.
                Sql("UPDATE Objects SET WebAPI_CanView=1 WHERE ObjectName='systmpTest'");
                // The cached object settings are dropped so the changed Objects row is read again.
                // The finally block drops them again after resetting the flag.
                OBRIVIA.Caching.MyCache.RemoveItem("SystemObjectSettings");
                // The document is asked for with the web API switched on.
                OBRIVIA.Config.AppSettings["WebAPI_Enabled"].Value = "true";
                var document = new WebApiDefinitionController().GetApiGenericDefinition();
                Assert.Equal(200, document.StatusCode);
                Assert.Contains("\"/list/{objectname}\"", document.Content);
                Assert.Contains("\"/object/systmpTest/{id}\"", document.Content);
            }
            finally
            {
                OBRIVIA.Config.AppSettings["WebAPI_Enabled"].Value = enabled;
                Sql("UPDATE Objects SET WebAPI_CanView=0 WHERE ObjectName='systmpTest'");
                OBRIVIA.Caching.MyCache.RemoveItem("SystemObjectSettings");
            }
        }

        [Fact]
        public void AViewMustReadTheObjectsKeys()
        {
            var controller = new SysController();
            Assert.True(Result<bool>(controller.testView(new SysControllerModel.testView { ObjectName = "systmpTest", SQL = "SELECT testId, Descrip FROM _Test" })));
            // A view that leaves out the key column is refused, and the error names the missing
            // key testId.
            Assert.Contains("testId", Error(controller.validateView(new SysControllerModel.validateView { ObjectName = "systmpTest", SQL = "SELECT Descrip FROM _Test" })));
            // A column the table lacks fails the test, and the error names it.
            Assert.Contains("nosuch", Error(controller.testView(new SysControllerModel.testView { ObjectName = "systmpTest", SQL = "SELECT nosuch FROM _Test" })));
        }

        // The form of a new record, written as JSON the way the program answers it: each property
        // carries its search filter, which the connector builds from its display field.
        [Fact]
        public void ANewRecordsFormIsWrittenWithItsProperties()
        {
            // Turned into JSON so the checks see the form the way a client receives it.
            var form = JObject.FromObject(Result<Edit.EditHelper>(new EditController().GetEditTemplate(new EditControllerModel.GetEditTemplate { ObjectName = "systmpTest" })));
            Assert.Equal("systmpTest", (string)form["Template"]["ObjectName"]);
            Assert.True((bool)form["Properties"]["testId"]["Key"]);
            Assert.NotNull(form["Properties"]["Descrip"]["SQLFilter"]);
        }

        [Fact]
        public void TheDatabaseSchemaListsTheTablesAndTheirKeys()
        {
            var schema = Result<Dictionary<string, Dictionary<string, List<Sys.DbSchemaColumn>>>>(new SysController().GetDBSchema());
            // The table is keyed by its lower-case name, _test, although the queries write _Test.
            var test = schema["ConfConnectionString"]["_test"];
            Assert.True(test.Single(c => c.ColumnName == "testId").IsPrimaryKey);
            Assert.True(test.Single(c => c.ColumnName == "Descrip").CanBeNull);
            Assert.False(test.Single(c => c.ColumnName == "Descrip").IsPrimaryKey);
            // DataType holds the database's own type name.
            Assert.Equal("int", test.Single(c => c.ColumnName == "IntegerField").DataType);
        }

        [Fact]
        public void StorageKeepsWhatTheUserSaves()
        {
            Sql("DELETE FROM Users_Storage WHERE Name LIKE 'Part024.%'");
            try
            {
                // Saved for the current user, UserId 1, under the webdefault interface, as the
                // query below expects.
                Assert.True(Result<bool>(new StorageController().Save(new StorageControllerModel.Save { Properties = new[] { new KeyValuePairs("Part024.a", "1"), new KeyValuePairs("Part024.b", "two") } })));
                // ORDER BY Name fixes the order the array comparison depends on.
                Assert.Equal(new[] { "Part024.a=1", "Part024.b=two" }, Column("SELECT CONCAT(Name, '=', Value) FROM Users_Storage WHERE UserId='1' AND InterfaceName='webdefault' AND Name LIKE 'Part024.%' ORDER BY Name"));
            }
            finally
            {
                Sql("DELETE FROM Users_Storage WHERE Name LIKE 'Part024.%'");
            }
        }

        [Fact]
        public void AViewKeepsItsOwnFields()
        {
            static SysControllerModel.FilterSaveHelper Field(string name, int order) => new SysControllerModel.FilterSaveHelper { ObjectName = "systmpTest", PropertyName = name, ObjectPath = "systmpTest", Order = order, Label = name };
            var controller = new SysController();
            try
            {
                foreach (var view in new[] { "Part024.v1", "Part024.v2" })
                    Result<OBRIVIA.Objects.Settings.ObjectDataViewSettings>(controller.saveView(new SysControllerModel.saveView { ObjectName = "systmpTest", ViewName = view, SQL = "SELECT testId, Descrip FROM _Test", Properties = new[] { Field("Descrip", 1), Field("IntegerField", 2) } }));
                // Saving v1 again with one field replaces its whole field list.
                var saved = Result<OBRIVIA.Objects.Settings.ObjectDataViewSettings>(controller.saveView(new SysControllerModel.saveView { ObjectName = "systmpTest", ViewName = "Part024.v1", SQL = "SELECT testId, Descrip FROM _Test", Properties = new[] { Field("DateField", 1) } }));
                Assert.Equal(new[] { "DateField" }, saved.Properties.Values.Select(p => p.PropertyName));
                // v2 keeps both of its fields, in their saved Order.
                Assert.Equal(new[] { "Descrip", "IntegerField" }, Column("SELECT PropertyName FROM Objects_Views_Properties WHERE ObjectName='systmpTest' AND ViewName='Part024.v2' ORDER BY `Order`"));
            }
            finally
            {
                // View fields are deleted before the views they belong to.
                Sql("DELETE FROM Objects_Views_Properties WHERE ViewName LIKE 'Part024.%'");
                Sql("DELETE FROM Objects_Views WHERE ViewName LIKE 'Part024.%'");
            }
        }

        // Saving one page's modules replaces that page's modules and leaves the other pages' as
        // they were; the text "null" for the object clears the page's object.
        [Fact]
        public void SavingAPagesModulesLeavesTheOtherPages()
        {
            Sql("DELETE FROM Pages_Modules WHERE PageName IN (@p0, @p1)", "Part024.P1", "Part024.P2");
            Sql("DELETE FROM Pages WHERE PageName IN (@p0, @p1)", "Part024.P1", "Part024.P2");
            try
            {
                Sql("INSERT INTO Pages (PageName, ObjectName, LayoutName) VALUES (@p0, 'systmpTest', 'one'), (@p1, 'systmpTest', 'one')", "Part024.P1", "Part024.P2");
                Sql("INSERT INTO Pages_Modules (PageName, ModuleName, LayoutPositionId) VALUES (@p0, 'm1', 'top'), (@p1, 'm2', 'top')", "Part024.P1", "Part024.P2");
                var modules = new[] { new PageControllerModel.ConfigModuleHelper { ModuleName = "m3", LayoutPositionId = "left", Order = 1, TabName = "t", TabOrder = 2 } };
                Assert.Equal("Part024.P1", Result<string>(new PageController().SavePageConfig(new PageControllerModel.SavePageConfig { PageName = "Part024.P1", LayoutName = "two", ObjectName = "null", Modules = modules })));
                // CONCAT_WS skips NULLs, so COALESCE keeps every field in its place. P2's m2 was
                // inserted with no Order and no tab, so it reads "Part024.P2 m2 top 0" followed by
                // two empty fields, which leaves two trailing spaces.
                Assert.Equal(new[] { "Part024.P1 m3 left 1 t 2", "Part024.P2 m2 top 0  " }, Column("SELECT CONCAT_WS(' ', PageName, ModuleName, LayoutPositionId, `Order`, COALESCE(TabName, ''), COALESCE(TabOrder, '')) FROM Pages_Modules WHERE PageName IN (@p0, @p1) ORDER BY PageName", "Part024.P1", "Part024.P2"));
                // The text "null" sent as ObjectName stores SQL NULL, which COALESCE shows as "-".
                // P2 keeps layout one and systmpTest.
                Assert.Equal(new[] { "Part024.P1 two -", "Part024.P2 one systmpTest" }, Column("SELECT CONCAT_WS(' ', PageName, LayoutName, COALESCE(ObjectName, '-')) FROM Pages WHERE PageName IN (@p0, @p1) ORDER BY PageName", "Part024.P1", "Part024.P2"));
            }
            finally
            {
                Sql("DELETE FROM Pages_Modules WHERE PageName IN (@p0, @p1)", "Part024.P1", "Part024.P2");
                Sql("DELETE FROM Pages WHERE PageName IN (@p0, @p1)", "Part024.P1", "Part024.P2");
            }
        }

        // A filter is saved with its fields, is then among the object's filters, and takes its
        // place in the user's order of filters.
        [Fact]
        public void AFilterIsSavedWithItsFieldsAndOrdered()
        {
            var controller = new SysController();
            // Starts as null so the finally block still runs when saveFilter fails; the deletes
            // then bind NULL and remove nothing.
            string searchId = null;
            try
            {
                // "newvalue" asks for a new filter; the id it answers with is the one the checks
                // and the cleanup use.
                searchId = Result<string>(controller.saveFilter(new SysControllerModel.saveFilter { SearchId = "newvalue", FilterName = "Part024.f", ObjectName = "sysMenu", Type = "Text", Properties = new[] { new SysControllerModel.FilterSaveHelper { ObjectName = "sysMenu", PropertyName = "Descrip", ObjectPath = "sysMenu", Order = 1, Label = "Text", PropertySearchType = "number", Size = 4 } } }));
                var filters = JObject.FromObject(Result<Sys.FilterManagerHelper>(controller.getFilters(new SysControllerModel.getFilters { ObjectName = "sysMenu" })));
                // A filter's fields are keyed by their position as text, "0" for the first.
                var field = filters["Filters"][searchId]["Properties"]["0"];
                // PropertySearchType is saved as the field's Type.
                Assert.Equal(("Descrip", "number", 4), ((string)field["PropertyName"], (string)field["Type"], (int)field["Size"]));

                // The position in OrderedObjects becomes the stored Order: the only entry gets 1.
                Assert.True(Result<bool>(controller.saveUserSearchSettingsOrder(new SysControllerModel.saveUserSearchSettingsOrder { OrderedObjects = new[] { new KeyValuePairs(searchId, null) } })));
                Assert.Equal(new[] { "1" }, Column("SELECT `Order` FROM Users_Search_Settings WHERE UserId='1' AND SearchId=@p0", searchId));
            }
            finally
            {
                // User settings and fields go first, before the filter row they name.
                Sql("DELETE FROM Users_Search_Settings WHERE SearchId=@p0", searchId);
                Sql("DELETE FROM Objects_Search_Properties WHERE SearchId=@p0", searchId);
                Sql("DELETE FROM Objects_Search WHERE SearchId=@p0", searchId);
            }
        }

        // A reviewed difference writes the value its action chose into the row it names; the
        // version is then installed and its differences gone.
        [Fact]
        public void AVersionsReviewedChangesAreWritten()
        {
            try
            {
                Sql("INSERT INTO Settings (SettingName, SettingValue) VALUES ('Part024.Setting', 'old')");
                Sql("INSERT INTO Versions (VersionNumber, VersionStatus) VALUES ('Part024.1', 2)");
                // RowKey is JSON naming the row by its key column. The doubled quote in 'user''s'
                // stores user's. With Action 1 the result below is the UserValue, not the
                // NewValue.
                Sql("INSERT INTO Versions_Differences (DifferenceId, Version, TableName, FieldName, RowKey, UserValue, NewValue, Action, Revised) VALUES ('Part024.dif', 'Part024.1', 'Settings', 'SettingValue', '{\"SettingName\": \"Part024.Setting\"}', 'user''s', 'new', 1, 1)");

                // The changes list is empty: the difference written above, already marked Revised,
                // is what gets applied.
                Assert.True(Result<bool>(new SysController().updateChanges(new SysControllerModel.updateChanges { version = "Part024.1", changes = new List<SysControllerModel.VersionPendingChangeHelper>() })));
                Assert.Equal(new[] { "user's" }, Column("SELECT SettingValue FROM Settings WHERE SettingName='Part024.Setting'"));
                Assert.Empty(Column("SELECT DifferenceId FROM Versions_Differences WHERE Version='Part024.1'"));
                // VersionStatus starts at 2 and is 1 once installed; 1 is the status the bundle's
                // version query reads.
                Assert.Equal(new[] { "1" }, Column("SELECT VersionStatus FROM Versions WHERE VersionNumber='Part024.1'"));
            }
            finally
            {
                Sql("DELETE FROM Versions_Differences WHERE Version='Part024.1'");
                Sql("DELETE FROM Versions WHERE VersionNumber='Part024.1'");
                Sql("DELETE FROM Settings WHERE SettingName='Part024.Setting'");
            }
        }

        // What the form designer saves: a property's place and size, its dependencies, and a
        // filter field's dependencies (each list is the whole set).
        [Fact]
        public void TheFormDesignersChangesAreSaved()
        {
            var controller = new EditController();
            // A fresh GUID keeps these dependency rows apart from any existing filter's.
            string searchId = Guid.NewGuid().ToString();
            try
            {
                // Gives the resize a row to update: 0 0 12 1 becomes 3 4 6 2.
                Sql("INSERT INTO Objects_Properties (ObjectName, PropertyName, PositionX, PositionY, Width, Height) VALUES ('systmpTest', 'Descrip', 0, 0, 12, 1)");
                Assert.True(Result<bool>(controller.ResizeProperties(new EditControllerModel.ResizeProperties { Mode = "object", Properties = new[] { new EditControllerModel.PropertyResize { Name = "systmpTest", PropertyName = "Descrip", PositionX = 3, PositionY = 4, Width = 6, Height = 2 } } })));
                Assert.Equal(new[] { "3 4 6 2" }, Column("SELECT CONCAT_WS(' ', PositionX, PositionY, Width, Height) FROM Objects_Properties WHERE ObjectName='systmpTest' AND PropertyName='Descrip'"));

                // Saved first with DateField as well: the save below, without it, takes it out.
                Assert.True(Result<bool>(controller.SaveDependenciesConfig(new EditControllerModel.SaveDependenciesConfig { ObjectName = "systmpTest", PropertyName = "Descrip", Dependencies = new[] { new EditControllerModel.DependencyHelper { DependingPropertyName = "IntegerField" }, new EditControllerModel.DependencyHelper { DependingPropertyName = "DateField" } } })));
                // Each save replaces the whole dependency set, so DateField is gone after this
                // one.
                Assert.True(Result<bool>(controller.SaveDependenciesConfig(new EditControllerModel.SaveDependenciesConfig { ObjectName = "systmpTest", PropertyName = "Descrip", Dependencies = new[] { new EditControllerModel.DependencyHelper { DependingPropertyName = "IntegerField", SQLValue = "SELECT 1", EnabledValues = "TOOL|FOOD" } } })));
                Assert.Equal(new[] { "IntegerField SELECT 1 TOOL|FOOD" }, Column("SELECT CONCAT_WS(' ', DependingPropertyName, SQLValue, EnabledValues) FROM Objects_Properties_Dependencies WHERE ObjectName='systmpTest' AND PropertyName='Descrip'"));

                Assert.True(Result<bool>(controller.SaveFilterDependenciesConfig(new EditControllerModel.SaveFilterDependenciesConfig { SearchId = searchId, ObjectName = "sysMenu", PropertyName = "Descrip", Dependencies = new[] { new EditControllerModel.DependencyFilterHelper { DependingPropertyName = "ParentMenuId" }, new EditControllerModel.DependencyFilterHelper { DependingPropertyName = "MenuId" } } })));
                Assert.True(Result<bool>(controller.SaveFilterDependenciesConfig(new EditControllerModel.SaveFilterDependenciesConfig { SearchId = searchId, ObjectName = "sysMenu", PropertyName = "Descrip", Dependencies = new[] { new EditControllerModel.DependencyFilterHelper { DependingPropertyName = "ParentMenuId", SQLComboSentence = "SELECT 2" } } })));
                // DependingObjectName is stored from the request's ObjectName, sysMenu.
                Assert.Equal(new[] { "sysMenu ParentMenuId SELECT 2" }, Column("SELECT CONCAT_WS(' ', DependingObjectName, DependingPropertyName, SQLComboSentence) FROM Objects_Search_Dependencies WHERE SearchId=@p0", searchId));
            }
            finally
            {
                Sql("DELETE FROM Objects_Search_Dependencies WHERE SearchId=@p0", searchId);
                // Removes every systmpTest dependency and property row, not only the ones written
                // above.
                Sql("DELETE FROM Objects_Properties_Dependencies WHERE ObjectName='systmpTest'");
                Sql("DELETE FROM Objects_Properties WHERE ObjectName='systmpTest'");
            }
        }

        // The UI's bootstrap: the interface's skin (webdefault's, the base skin) and the installed
        // version (dbo.fNet_GetCurrentVersion()).
        [Fact]
        public void TheBundleCarriesTheInterfacesSkinAndTheInstalledVersion()
        {
            var bundle = Result<OBRIVIA.Backend.Models.InterfaceControllerModel>(new InterfaceController().LoadBundle());
            // Comparing whole arrays means there must be exactly one row with VersionStatus 1.
            Assert.Equal(Column("SELECT VersionNumber FROM Versions WHERE VersionStatus = 1"), new[] { bundle.VersionNumber });
            // The base skin's css and script are empty tags.
            Assert.Equal(("<style></style>", "<script></script>"), (bundle.skinCss, bundle.skinJS));
        }

        // The built-in tests' row lists 013's tests.
        [Fact]
        public void TheBuiltInTestsAreListed()
        {
            var tests = Result<List<Test.TestResult>>(new TestController().GetTests());
            // The built-in tests report this assembly's tests under TestId "dalneTro".
            Assert.Contains(tests, t => t.TestClass == typeof(Part024_OBRIVIAUI).FullName && t.TestName == nameof(TheBuiltInTestsAreListed) && t.TestId == "dalneTro");
        }
    }
}
