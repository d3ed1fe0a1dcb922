using System.Data.Common;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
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
                dm.ExecuteSql(sql, values.Select((v, i) => (DbParameter)new MySqlParameter("@p" + i, v ?? DBNull.Value)).ToList());
                Assert.Null(dm.LastException);
            }
            finally
            {
                dm.Close();
            }
        }

        [Fact]
        public void ReadingWithNoWhereGivesANewObject()
        {
            var entity = Result<Entity.EntityHelper>(new EntityController().Read(new EntityControllerModel.Read { ObjectName = "systmpTest" }));
            Assert.Contains("testId", entity.Properties.Keys);
            Assert.Contains("Descrip", entity.Properties.Keys);
            Assert.All(entity.Properties.Values, p => Assert.True(Util.IsBlank(p.Value)));

            Assert.Contains("Part024.NoSuchObject", Error(new EntityController().Read(new EntityControllerModel.Read { ObjectName = "Part024.NoSuchObject" })));
        }

        [Fact]
        public void AProcessRunsByName()
        {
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

                var missing = Result<ProcessHelper>(controller.execProcessByName(new ProcessControllerModel.execProcessByName { ProcessName = "Part024.NoSuchProcess", ProcessParams = new KeyValuePairs[0] }));
                Assert.False(missing.Success);
                Assert.Contains("not found", missing.LastException.Message);
            }
            finally
            {
                Sql("DELETE FROM Processes WHERE ProcessName=@p0", "Part024.Script");
            }
        }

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
            RemovePage();
            Sql("INSERT INTO Modules (ModuleName, TypeId, ClassId, Title, HTMLText) VALUES (@p0, 'flx-html', 'project', 'Html', '<b>Part024</b>')", "Part024.Html");
            Sql("INSERT INTO Modules (ModuleName, TypeId, ClassId, Title) VALUES (@p0, 'flx-tab', 'project', 'Tab')", "Part024.Tab");
            Sql("INSERT INTO Modules (ModuleName, TypeId, ClassId, Title, ObjectName) VALUES (@p0, 'flx-list', 'project', 'Offline menus', 'sysOfflineMenus')", "Part024.List");
            Sql("INSERT INTO Pages (PageName, TypeId, Name, Descrip) VALUES (@p0, 'generic', 'Part024', 'Part024 page')", "Part024.Page");
            Sql("INSERT INTO Pages_Modules (PageName, ModuleName, LayoutPositionId, `Order`, Title) VALUES (@p0, @p1, 'TopPosition', 0, 'Html')", "Part024.Page", "Part024.Html");
            Sql("INSERT INTO Pages_Modules (PageName, ModuleName, LayoutPositionId, `Order`, Title) VALUES (@p0, @p1, 'TopPosition', 1, 'Tab')", "Part024.Page", "Part024.Tab");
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
                Assert.Equal(new[] { "Part024.List" }, tab.Keys);
                Assert.Equal("sysOfflineMenus", tab["Part024.List"].ModuleObjectName);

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
                Assert.Equal(10, list.Template.PageSize);
                Assert.Empty(list.Template.TableData);
                Assert.False(Util.IsBlank(list.Template.TableSQL));
            }
            finally
            {
                RemovePage();
            }
        }

        [Fact]
        public void AreaNodesAreTheChildAreas()
        {
            Sql("DELETE FROM Workflow_Areas WHERE WorkflowAreaId IN (@p0, @p1)", "Part024.Root", "Part024.Child");
            try
            {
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
        public void TheWebApiRunsAProcessWithTheBodysParameters()
        {
            Sql("DELETE FROM Processes WHERE ProcessName=@p0", "Part024.WebApi");
            try
            {
                Sql("INSERT INTO Processes (ProcessName, ProcessDescrip, TypeId, ClassName, MethodName, ConnStringId, WebApi_CanView) VALUES (@p0, @p0, 1, 'OBRIVIA.SysProcess', 'UpdateContextVar', 'ConfConnectionString', 1)", "Part024.WebApi");
                // The body as the program's JSON reader (Newtonsoft.Json) hands it over.
                var run = Result<ProcessHelper>(new WebApiController().ExecProcess("Part024.WebApi", Newtonsoft.Json.Linq.JToken.Parse("{\"contextName\": \"Part024\", \"Value\": \"web\"}")));
                Assert.True(run.Success);
                Assert.Equal("obrivia.context[\"Part024\"]=\"web\"", run.JSCode);
            }
            finally
            {
                OBRIVIA.Web.GlobalVars.ConfToken.UserSecurity.DefaultVars.Remove("Part024");
                Sql("DELETE FROM Processes WHERE ProcessName=@p0", "Part024.WebApi");
            }
        }

        [Fact]
        public void AViewMustReadTheObjectsKeys()
        {
            var controller = new SysController();
            Assert.True(Result<bool>(controller.testView(new SysControllerModel.testView { ObjectName = "systmpTest", SQL = "SELECT testId, Descrip FROM _Test" })));
            Assert.Contains("testId", Error(controller.validateView(new SysControllerModel.validateView { ObjectName = "systmpTest", SQL = "SELECT Descrip FROM _Test" })));
            Assert.Contains("nosuch", Error(controller.testView(new SysControllerModel.testView { ObjectName = "systmpTest", SQL = "SELECT nosuch FROM _Test" })));
        }
    }
}
