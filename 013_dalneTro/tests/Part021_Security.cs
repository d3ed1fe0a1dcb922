using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Security;
using OBRIVIA.Web;
using Xunit;

namespace dalneTro.Tests
{
    // The user's security as UserSecurityConfig reads it from the rules of the user's role, and as
    // the engine applies it. The rules are set through SetSecurity for the role of the signed-in
    // "admin" and removed afterwards; a token built after setting them reads them.
    [Collection("TestConfToken Collection")]
    public class Part021_Security
    {
        private static void RemoveRules(string objectName)
        {
            var dm = new DataManager("ConfConnectionString", false);
            try
            {
                foreach (string table in new[] { "Security_Objects_Roles", "Security_Properties_Roles" })
                {
                    var name = dm._connector.GetDbParameter(dm.ParameterNamePrefix + "ObjectName", System.Data.DbType.String, 128);
                    name.Value = objectName;
                    dm.ExecuteSql("DELETE FROM " + table + " WHERE RoleId = 'admins' AND ObjectName = " + dm.ParameterNamePrefix + "ObjectName", new List<System.Data.Common.DbParameter> { name });
                    Assert.Null(dm.LastException);
                }
            }
            finally
            {
                dm.Close();
            }
        }

        [Fact]
        public void RoleRulesDecideWhatTheUserMayDoWithAnObject()
        {
            try
            {
                var admin = GlobalVars.ConfToken.UserSecurity;
                Assert.True(admin.SetSecurity("objects", "sysJob", "", "CanInsert", "false", "admins", ""));
                Assert.True(admin.SetSecurity("objects", "sysJob", "", "CanViewCollection", "false", "admins", ""));
                Assert.True(admin.SetSecurity("properties", "sysJob", "Descrip", "CanView", "false", "admins", ""));
                Part024_OBRIVIAUI.Sql("INSERT INTO Security_MasterTables_Roles (RoleId, TableName, CanView, CanInsert, CanDelete) VALUES ('admins', 'ContextVars', 1, 0, 0)");

                ConfToken token = ConfToken.GenerateConfToken("admin");
                UserSecurityConfig security = token.UserSecurity;
                ObjectSettings sysJob = token.ObjectsConfiguration["sysJob"];
                Assert.False(security.CanInsertObject(sysJob));
                Assert.True(security.CanUpdateObject(sysJob));
                Assert.False(security.CanViewCollection("sysJob"));
                Assert.Equal(" (1=0) ", security.GetCollectionVisibleFilter("sysJob"));
                Assert.False(security.CanViewProperty("sysJob", "Descrip"));
                Assert.True(security.CanViewProperty("sysJob", "JobName"));
                Assert.True(security.CanInsertObject(token.ObjectsConfiguration["sysMenu"]));
                Assert.False(security.CanInsertMasterTable("ContextVars"));
                Assert.False(security.CanDeleteMasterTable("ContextVars"));

                var job = new EntityObject("sysJob", token);
                job["JobName"] = "Part021";
                Assert.False(job.Insert());
                Assert.IsType<UnauthorizedAccessException>(job.LastException);
                Assert.False(job.BasicProperties(null, true).ContainsKey("Descrip"));
                Assert.True(job.BasicProperties(null, true).ContainsKey("JobName"));
                Assert.Throws<UnauthorizedAccessException>(() => new EntityCollection("sysJobs", token).GetPageData(0, 10, "", false, "", false));
            }
            finally
            {
                RemoveRules("sysJob");
                Part024_OBRIVIAUI.Sql("DELETE FROM Security_MasterTables_Roles WHERE RoleId = 'admins' AND TableName = 'ContextVars'");
            }
        }

        // A context variable's query gets the user's full name as a value, so a name with an
        // apostrophe reads back as it is.
        [Fact]
        public void AContextVariableReadsAFullNameWithAnApostrophe()
        {
            try
            {
                Part024_OBRIVIAUI.Sql("INSERT INTO AspNetUsers (Id, UserName, NormalizedUserName, SecurityStamp, RoleId, CultureId, Name, SurName) VALUES ('Part021', 'Part021.User', 'PART021.USER', 'Part021', 'admins', 'en-gb', 'Tom', 'O''Brien')");
                Part024_OBRIVIAUI.Sql("INSERT INTO ContextVars (VarName, VarSQL, ConnStringId) VALUES ('Part021.Greeting', 'SELECT CONCAT(''Hello '', ''{{currentUserFullName}}'')', 'ConfConnectionString')");

                var security = new UserSecurityConfig(new UserConnectionCollection("ConfConnectionString", "DataConnectionString"), "Part021.User");
                Assert.Equal("Hello Tom O'Brien", security.ParseDefaultVars("{{Part021.Greeting}}"));
            }
            finally
            {
                Part024_OBRIVIAUI.Sql("DELETE FROM ContextVars WHERE VarName = 'Part021.Greeting'");
                Part024_OBRIVIAUI.Sql("DELETE FROM AspNetUsers WHERE Id = 'Part021'");
            }
        }
    }
}
