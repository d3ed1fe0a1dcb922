using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Web;
using Xunit;

namespace dalneTro.Tests
{
    // The pages of the environment settings, made through sysPage for the edit screens of sysMenu
    // and removed afterwards.
    [Collection("TestConfToken Collection")]
    public class Part015_Environment
    {
        private static void EditPage(List<EntityObject> made, string pageName, string interfaceName, bool generic)
        {
            var page = new EntityObject("sysPage", GlobalVars.ConfToken);
            page["PageName"] = pageName;
            page["TypeId"] = "edit";
            page["ObjectName"] = "sysMenu";
            page["InterfaceName"] = interfaceName;
            page["Generic"] = generic;
            made.Add(page);
            Assert.True(page.Insert(), page.LastException?.Message);
        }

        [Fact]
        public void APageIsFoundByNameOrByTheObjectItEditsUnlessTheUserMayNotSeeIt()
        {
            var pages = new List<EntityObject>();
            try
            {
                EditPage(pages, "Part015.new", "new", false);
                EditPage(pages, "Part015.generic", "", true);

                ConfToken token = GlobalVars.ConfToken;
                EnvironmentSettings environment = token.EnvironmentSettings;
                Page page = environment.GetPage("Part015.new");
                Assert.Equal(ePageType.Edit, page.Type);
                Assert.Equal("sysMenu", page.ObjectName);
                Assert.Equal("Part015.new", environment.FindPage(ePageType.Edit, "sysMenu", null, "new", token.UserSecurity).PageName);
                Assert.Equal("Part015.generic", environment.FindPage(ePageType.Edit, "sysMenu", null, "", token.UserSecurity).PageName);
                Assert.Throws<LocalizedException>(() => environment.GetPage("Part015.none"));

                Assert.True(token.UserSecurity.SetSecurity("pages", "Part015.generic", "", "CanView", "false", "admins", ""));
                ConfToken hidden = ConfToken.GenerateConfToken("admin");
                Assert.Null(hidden.EnvironmentSettings.GetPage("Part015.generic"));
                Assert.Equal("Part015.new", hidden.EnvironmentSettings.FindPage(ePageType.Edit, "sysMenu", null, "", hidden.UserSecurity).PageName);
            }
            finally
            {
                pages.ForEach(p => p.Delete());
                var dm = new DataManager("ConfConnectionString", false);
                dm.ExecuteSql("DELETE FROM Security_Pages_Roles WHERE PageName LIKE 'Part015.%'");
                dm.Close();
            }
        }

        [Fact]
        public void AButtonDisabledInTheToolbarsSettingsIsLeftOut()
        {
            var dm = new DataManager("ConfConnectionString", false);
            try
            {
                dm.ExecuteSql("INSERT INTO Toolbars (ToolbarName, ButtonId, `Order`, Disabled) VALUES ('Part015.bar', 'on', 1, 0), ('Part015.bar', 'off', 2, 1)");
                ConfToken token = GlobalVars.ConfToken;
                var toolbar = new ModuleToolbar("Part015.bar", token.ConfConnString, token.ConfDBType, token.UserSecurity);
                Assert.Equal(new[] { "on" }, toolbar.Keys);
            }
            finally
            {
                dm.ExecuteSql("DELETE FROM Toolbars WHERE ToolbarName='Part015.bar'");
                dm.Close();
            }
        }
    }
}
