using System.Data;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Web;
using Xunit;

namespace dalneTro.Tests
{
    // The engine (EntityObject, EntityCollection) on sysMenu, the menus of the configuration
    // database. Reading an object by a where, and a collection with a where, filter or order, go
    // through SQLUtilities, whose hidden-string table is not in this code base: they get no test.
    [Collection("TestConfToken Collection")]
    public class Part024_Engine
    {
        private readonly ConfToken _conftoken = GlobalVars.ConfToken;

        /// <summary>
        /// Not inserted: the object stays new until Insert or Update writes it.
        /// </summary>
        private EntityObject NewMenu(string menuId, string descrip)
        {
            var menu = new EntityObject("sysMenu", _conftoken);
            menu["MenuId"] = menuId;
            menu["Descrip"] = descrip;
            menu["Disabled"] = false;
            return menu;
        }

        /// <summary>
        /// Reads straight from the database, past the engine, so asserts see what was really
        /// written. A missing row gives null. The connection is closed even when the query throws.
        /// </summary>
        private static object Value(string sentence, object id)
        {
            var dm = new DataManager("ConfConnectionString", false);
            try
            {
                var parameter = dm._connector.GetDbParameter("@Id", DbType.String, 128);
                parameter.Value = id;
                return dm.GetValue(sentence, new List<System.Data.Common.DbParameter> { parameter });
            }
            finally
            {
                dm.Close();
            }
        }

        private static object Descrip(string menuId) => Value("SELECT Descrip FROM Menus WHERE MenuId = @Id", menuId);

        private static object TestDescrip(int testId) => Value("SELECT Descrip FROM _Test WHERE testId = @Id", testId);

        [Fact]
        public void ANewObjectIsInsertedOnce()
        {
            var menu = NewMenu("Part024-insert", "inserted");
            Assert.True(menu.IsNew);
            try
            {
                Assert.True(menu.Insert(), menu.LastException?.Message);
                Assert.False(menu.IsNew);
                Assert.Equal("inserted", Descrip("Part024-insert"));

                var twice = NewMenu("Part024-insert", "again");
                // A second object with the same MenuId is refused, and the first row's Descrip is
                // left as it was.
                Assert.False(twice.Insert());
                Assert.Contains("Duplicate", twice.LastException.Message);
                Assert.Equal("inserted", Descrip("Part024-insert"));
            }
            finally
            {
                menu.Delete();
            }
        }

        [Fact]
        public void AnObjectWritesItsChangedValues()
        {
            var menu = NewMenu("Part024-update", "before");
            try
            {
                // Update also writes an object that was never inserted. The second Update then
                // writes only what changed since.
                Assert.True(menu.Update(), menu.LastException?.Message);
                menu["Descrip"] = "after";
                Assert.True(menu.Update(), menu.LastException?.Message);
                Assert.Equal("after", Descrip("Part024-update"));
                // An unknown property throws instead of giving null.
                Assert.Throws<OBRIVIA.Exceptions.LocalizedException>(() => menu["NoSuchProperty"]);
            }
            finally
            {
                menu.Delete();
            }
        }

        [Fact]
        public void ADeletedObjectIsGoneAndNewAgain()
        {
            var menu = NewMenu("Part024-delete", "deleted");
            Assert.True(menu.Insert(), menu.LastException?.Message);
            // Delete marks the object new again, so the same object could be inserted once more.
            Assert.True(menu.Delete(), menu.LastException?.Message);
            Assert.True(menu.IsNew);
            Assert.Null(Descrip("Part024-delete"));
        }

        // systmpTest (the table _Test) written by the stored procedures of its update types; the
        // token is the test's own, so the settings changed are its own copy.
        [Fact]
        public void AnObjectIsWrittenByTheStoredProceduresOfItsUpdateTypes()
        {
            // A token of its own: the insert, update and delete types set here change only this
            // token's copy of the settings, not the shared GlobalVars.ConfToken.
            var token = new ConfToken(new UserConnectionCollection("ConfConnectionString", "DataConnectionString"), "admin");
            ObjectSettings settings = token.ObjectsConfiguration["systmpTest"];
            settings.InsertType = settings.UpdateType = settings.DeleteType = ObjectSettings.eUpdateType.StoredProcedure;
            settings.InsertProcessName = "P_TestInsert_Stored";
            settings.UpdateProcessName = "P_TestUpdate_Stored";
            settings.DeleteProcessName = "P_TestDelete_Stored";

            var row = new EntityObject("systmpTest", token);
            row["testId"] = 24;
            row["Descrip"] = "inserted";
            row["BitField"] = true;
            try
            {
                Assert.True(row.Insert(), row.LastException?.Message);
                Assert.False(row.IsNew);
                row["Descrip"] = "updated";
                Assert.True(row.Update(), row.LastException?.Message);
                Assert.Equal("updated", TestDescrip(24));
                Assert.True(row.Delete(), row.LastException?.Message);
                Assert.True(row.IsNew);
                Assert.Null(TestDescrip(24));
            }
            finally
            {
                var dm = new DataManager("ConfConnectionString", false);
                // Plain SQL removes the rows even when Delete through the stored procedure failed
                // partway.
                dm.ExecuteSql("DELETE FROM _Test_Conf WHERE testId = 24; DELETE FROM _Test WHERE testId = 24");
                dm.Close();
            }
        }

        // An insert whose type is "dll" is the process's write (ObjectView.InsertObjectWithSQL).
        [Fact]
        public void AnObjectWhoseInsertTypeIsDllIsWrittenByItsProcess()
        {
            var token = new ConfToken(new UserConnectionCollection("ConfConnectionString", "DataConnectionString"), "admin");
            ObjectSettings settings = token.ObjectsConfiguration["systmpTest"];
            settings.InsertType = ObjectSettings.eUpdateType.DllProcess;
            settings.InsertProcessName = "Part024.InsertRow";
            var dm = new DataManager("ConfConnectionString", false);
            try
            {
                // The process row is written with plain SQL. Type 1 is a DLL step naming the class
                // and method that do the insert.
                dm.ExecuteSql("INSERT INTO Processes (ProcessName, TypeId, ClassName, MethodName) VALUES ('Part024.InsertRow', 1, 'OBRIVIA.ObjectProcesses.ObjectView', 'InsertObjectWithSQL')");
                var row = new EntityObject("systmpTest", token);
                row["testId"] = 25;
                row["Descrip"] = "by its process";
                Assert.True(row.Insert(), row.LastException?.Message);
                Assert.Equal("by its process", TestDescrip(25));
            }
            finally
            {
                dm.ExecuteSql("DELETE FROM Processes WHERE ProcessName = 'Part024.InsertRow'; DELETE FROM _Test_Conf WHERE testId = 25; DELETE FROM _Test WHERE testId = 25");
                dm.Close();
            }
        }

        [Fact]
        public void AnObjectWithoutATokenTakesTheCurrentOne()
        {
            // An empty name and a null token fall back to the current global token.
            Assert.Same(GlobalVars.ConfToken, new EntityObject("systmpTest", "", null).ConfToken);
        }

        [Fact]
        public void ACollectionIsReadPageByPage()
        {
            var menus = new[] { NewMenu("Part024-page1", "1"), NewMenu("Part024-page2", "2"), NewMenu("Part024-page3", "3") };
            try
            {
                foreach (var menu in menus)
                {
                    Assert.True(menu.Insert(), menu.LastException?.Message);
                }
                var collection = new EntityCollection("sysMenus", _conftoken);
                Assert.Equal("sysMenu", collection.ChildConfiguration.ObjectName);

                // A page size of 0 reads every row. The test uses this full read as the expected
                // order.
                List<string> all = collection.GetPageData(0, 0, "", false, "", false).Rows.Cast<DataRow>().Select(r => r["MenuId"].ToString()).ToList();
                Assert.Contains("Part024-page2", all);
                var paged = new List<string>();
                // Each page must hold 1 or 2 rows, so an empty page fails the assert instead of
                // looping forever.
                for (int page = 0; paged.Count < all.Count; page++)
                {
                    DataTable rows = collection.GetPageData(page, 2, "", false, "", false);
                    Assert.InRange(rows.Rows.Count, 1, 2);
                    paged.AddRange(rows.Rows.Cast<DataRow>().Select(r => r["MenuId"].ToString()));
                }
                // Pages of 2 must join into the same rows in the same order as the full read, so
                // the order has to stay stable between calls.
                Assert.Equal(all, paged);
            }
            finally
            {
                foreach (var menu in menus)
                {
                    menu.Delete();
                }
            }
        }
    }
}
