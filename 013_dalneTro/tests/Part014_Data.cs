using OBRIVIA.Data;
using OBRIVIA.galriTia;
using Xunit;

namespace dalneTro.Tests
{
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
    }
}
