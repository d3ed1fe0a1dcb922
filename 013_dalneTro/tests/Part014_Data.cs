using OBRIVIA.Data;
using OBRIVIA.galriTia;
using OBRIVIA.Utilities.General;
using Xunit;

namespace dalneTro.Tests
{
    [Collection("TestConfToken Collection")]
    public class Part014_Data
    {
        [Theory]
        [InlineData("MySql.Data.MySqlClient", eDBType.eDBType_MYSQL)]
        [InlineData("System.Data.SqlClient", eDBType.eDBType_SQLSERVER)]
        [InlineData("", eDBType.eDBType_SQLSERVER)]
        [InlineData("Oracle.ManagedDataAccess.Client", eDBType.eDBType_ORACLE)]
        [InlineData("System.Data.OleDb", eDBType.eDBType_OLEDB)]
        public void ProviderNameGivesTheDatabaseType(string provider, eDBType expected)
        {
            Assert.Equal(expected, DataManager.GetDBType(provider));
        }

        [Fact]
        public void NamesAreQuotedTheWayTheDatabaseQuotesThem()
        {
            Assert.Equal("[Users]", new DataManager("Server=x", eDBType.eDBType_SQLSERVER).QuoteName("Users"));
            Assert.Equal("`Users`", new DataManager("Server=x", eDBType.eDBType_MYSQL).QuoteName("Users"));
        }

        [Fact]
        public void OleDbHasNoConnector()
        {
            Assert.Throws<ArgumentException>(() => new DataManager("Provider=x", eDBType.eDBType_OLEDB));
        }

        // A procedure that takes a table (a JSON array on MariaDB) refuses text that is not one,
        // instead of saving nothing and answering success.
        [Fact]
        public void AProcedureRefusesATableThatIsNotJson()
        {
            var dm = new DataManager("ConfConnectionString");
            try
            {
                var values = new BaseCollection { { "UserId", "1" }, { "InterfaceName", "webdefault" }, { "Properties", "Part014" } };
                Assert.False(dm.ExecuteStored("pNet_StorageSave", values));
                Assert.Contains("Properties is not a JSON array", dm.LastException.ToString());
            }
            finally
            {
                dm.Close();
            }
        }

        [Fact]
        public void SqlServerRecognisesAStoredProcedureCall()
        {
            var dm = new DataManager("Server=x", eDBType.eDBType_SQLSERVER);
            string error = "", name = "";
            int parameters = 0;
            Assert.True(dm.IsStored("EXEC dbo.pNet_LoadObject @ObjectName = 'sysUser', @Lang = 'en'", ref error, ref name, ref parameters));
            Assert.Equal("pNet_LoadObject", name);
            Assert.Equal(2, parameters);
            Assert.False(dm.IsStored("SELECT 1", ref error, ref name, ref parameters));
        }

        [Fact]
        public void SqlServerTakesOnlyAnInsertForAnInsert()
        {
            var dm = new DataManager("Server=x", eDBType.eDBType_SQLSERVER);
            string error = "";
            Assert.True(dm.IsInsert("INSERT INTO Users (Name) VALUES ('Ana')", ref error));
            Assert.False(dm.IsInsert("BULK INSERT Users FROM 'users.csv'", ref error));
        }

        [Fact]
        public void ASecondBeginLeavesTheOpenTransactionInPlace()
        {
            var dm = new DataManager("ConfConnectionString");
            try
            {
                dm.BeginTrans();
                Assert.ThrowsAny<Exception>(() => dm.BeginTrans());
                Assert.True(dm.InTrans);
                dm.RollbackTrans();
            }
            finally
            {
                dm.Close();
            }
        }

        [Fact]
        public void AnInstructionRunsOutsideATransaction()
        {
            var dm = new DataManager("ConfConnectionString");
            string table = "part014_instruction_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                dm.ExecuteSQLInstruction("CREATE TABLE " + table + " (Id int)");
                Assert.NotNull(dm.GetObjectSchema(table));
                // The same table a second time fails, and the failure reaches the caller.
                Assert.ThrowsAny<Exception>(() => dm.ExecuteSQLInstruction("CREATE TABLE " + table + " (Id int)"));
                Assert.NotNull(dm.LastException);
            }
            finally
            {
                dm.ExecuteSql("DROP TABLE IF EXISTS " + table);
                dm.Close();
            }
        }

        // A database placeholder is replaced even when a string literal comes later in the text.
        [Fact]
        public void ADatabasePlaceholderIsReplacedBeforeAStringLiteral()
        {
            var dm = new DataManager("Server=x", eDBType.eDBType_MYSQL);
            string sql = "SELECT * FROM {~ConfConnectionString~}.Users WHERE Name = 'admin'";
            dm.ProcessLinkedServers(ref sql);
            Assert.Equal("SELECT * FROM [obrivia].Users WHERE Name = 'admin'", sql);
        }
    }
}
