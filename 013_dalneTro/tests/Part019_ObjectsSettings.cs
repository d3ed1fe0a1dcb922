using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Web;
using Xunit;

namespace dalneTro.Tests
{
    [Collection("TestConfToken Collection")]
    public class Part019_ObjectsSettings
    {
        // sysMenu is the row of Objects on the table Menus; its fields, keys and defaults come
        // from the table itself.
        [Fact]
        public void AnObjectsSettingsComeFromItsRowAndItsTable()
        {
            // Every object's configuration comes with the token that the test collection shares.
            SystemObjectSettings objects = GlobalVars.ConfToken.ObjectsConfiguration;
            ObjectSettings menu = objects["sysMenu"];
            Assert.Equal("Menus", menu.TableName);
            // KeyFields enumerates untyped, so it is cast before it is compared with the string
            // array.
            Assert.Equal(new[] { "MenuId" }, menu.KeyFields.Cast<string>());
            Assert.True(menu.InsertType == ObjectSettings.eUpdateType.Standard);
            // The generated SELECT quotes every column with backticks and reads the whole table
            // with no WHERE.
            Assert.Equal("Select `MenuId`,`ParentMenuId`,`Descrip`,`IconCSSClass`,`IconImagePath`,`Disabled`,`IconMenuClass`,`TextMenuClass` From Menus", menu.SQL);

            FieldSettings disabled = menu.Fields["Disabled"];
            Assert.Equal(typeof(bool), disabled.FieldType);
            // DefaultValue is an object, so the default is compared as a boxed bool, not as text.
            Assert.Equal(false, disabled.DefaultValue);
            Assert.False(disabled.AllowsNulls);
            Assert.Equal(128, menu.Fields["MenuId"].Length);
            Assert.Equal("switch", menu.Properties["Disabled"].ControlType);
            // Disabled takes no nulls and is required; Descrip is not required.
            Assert.True(menu.Properties["Disabled"].IsRequired);
            Assert.Equal("text", menu.Properties["Descrip"].ControlType);
            Assert.False(menu.Properties["Descrip"].IsRequired);

            ObjectSettings menus = objects["sysMenus"];
            // A collection names the object of its items as DefaultChild.
            Assert.True(menus.IsCollection);
            Assert.Equal("sysMenu", menus.DefaultChild);
            // An unknown object name throws rather than giving null.
            Assert.Throws<KeyNotFoundException>(() => objects["Part019.none"]);
        }

        // An additional table is read with the main table's keys that it also has, then its
        // own columns; the database names its columns.
        [Fact]
        public void AnAdditionalTableIsReadWithTheKeysItShares()
        {
            // _Test_Conf shares only testId with systmpTest's keys, so that key comes first, then
            // Config.
            Assert.Equal("`testId`,`Config`", GlobalVars.ConfToken.ObjectsConfiguration["systmpTest"].FieldsString("_Test_Conf"));
        }

        [Fact]
        public void ColumnDefaultsLoseTheirSqlWrapping()
        {
            // Each wrapping is removed: DEFAULT AS with the N prefix, doubled parentheses, quotes.
            // NULL becomes the empty string.
            Assert.Equal("abc", ObjectSettings._ProcessDefault("DEFAULT AS (N'abc')"));
            Assert.Equal("0", ObjectSettings._ProcessDefault("((0))"));
            Assert.Equal("", ObjectSettings._ProcessDefault("NULL"));
            Assert.Equal("Casa", ObjectSettings._ProcessDefault("'Casa'"));
        }

        // The token of a user: the user's security and variables, the settings of the objects and
        // of the environment, on the connections that the collection names.
        [Fact]
        public void ATokenIsBuiltForAUserFromTheNamedConnections()
        {
            // Both names are connection strings of the configuration; building the collection with
            // an unknown name throws LocalizedException.
            var connections = new UserConnectionCollection("ConfConnectionString", "DataConnectionString");
            var token = new ConfToken(connections, "admin");
            Assert.Equal("1", token.UserSecurity.UserId);
            Assert.Equal("admins", token.UserSecurity.RoleId);
            Assert.True(token.UserSecurity.IsAdministrator);
            Assert.Equal(eDBType.eDBType_MYSQL, token.ConfDBType);
            Assert.True(token.UserSecurity.ConnectionStrings.Contains("DataConnectionString"));
            // {{currentUserId}} and {{currentUserLogin}} take the signed-in user's id and login.
            Assert.Equal("1 admin", token.UserSecurity.ParseDefaultVars("{{currentUserId}} {{currentUserLogin}}"));
            Assert.Equal("Menus", token.ObjectsConfiguration["sysMenu"].TableName);

            // An unknown login throws LocalizedException, and its text names the user.
            var noUser = Assert.Throws<LocalizedException>(() => new ConfToken(connections, "Part019.nobody"));
            Assert.Contains("user Part019.nobody doesn't exist", noUser.ToString());
            Assert.Throws<LocalizedException>(() => new UserConnectionCollection("Part019.none", "DataConnectionString"));
        }
    }
}
