/*
 * Holds database checks that each rebuild configuration from JSON files in a conf folder, read a
 * connection string and its provider name, and build a DataManager from them. Each check first
 * tests the connection and then, in two of them, runs a stored procedure or a SQL query, failing
 * through Assert.Fail. No method carries a Fact attribute, so xUnit does not discover them as
 * tests.
 */
using System;
using OBRIVIA.Data;
using Microsoft.Extensions.Configuration;
using Xunit;
using OBRIVIA.Utilities;
using System.IO;

namespace OBRIVIA.Testing
{
    public class galriTia
    {

        public void TestConnection()
        {
			var currentDirectory =  Directory.GetCurrentDirectory();
            var basePath = "../conf/";
			// Path.GetFullPath resolves basePath against the working directory, so a working
			// directory of /app/bin gives /app/conf/.
			var path = Path.GetFullPath(basePath, currentDirectory);

			// Both files are optional and reload on change; appsettings.local.json is added later,
			// so its keys override the same keys from appsettings.json.
			var configuration = new ConfigurationBuilder()
				.SetBasePath(path)
				.AddJsonFile("appsettings.json", true, true)
				.AddJsonFile($"appsettings.local.json", true, true)
				.Build();
			var confstr = configuration.GetConnectionString("ConfConnectionString");
            // The provider name sits under ConnectionStringProviders, keyed by the same name as
            // the connection string.
            var prov = configuration.GetSection("ConnectionStringProviders:ConfConnectionString").Value;
            
            OBRIVIA.Data.DataManager dtm = new OBRIVIA.Data.DataManager(confstr, prov);
            
            if (!dtm.canConnect())
            {
                Assert.Fail("Can not open connection.");
            }

        }

        public void TestExecuteStored()
        {
			var currentDirectory =  Directory.GetCurrentDirectory();
            var basePath = "../conf/";
			var path = Path.GetFullPath(basePath, currentDirectory);

			var configuration = new ConfigurationBuilder()
				.SetBasePath(path)
				.AddJsonFile("appsettings.json", true, true)
				.AddJsonFile($"appsettings.local.json", true, true)
				.Build();
			var confstr = configuration.GetConnectionString("ConfConnectionString");
            var prov = configuration.GetSection("ConnectionStringProviders:ConfConnectionString").Value;
            
            OBRIVIA.Data.DataManager dtm = new OBRIVIA.Data.DataManager(confstr, prov);

            // Execution is only tried after canConnect succeeds, so a connection failure is
            // reported apart from an execution failure.
            if (dtm.canConnect())
            {
                if (!dtm.ExecuteStored("aDemo"))
                {
                    Assert.Fail("Can not execute stored.");
                }
            }
            else
            {
                Assert.Fail("Can not open connection.");
            }
        }


        public void TestExecuteSQL()
        {
			var currentDirectory =  Directory.GetCurrentDirectory();
            var basePath = "../conf/";
			var path = Path.GetFullPath(basePath, currentDirectory);

			var configuration = new ConfigurationBuilder()
				.SetBasePath(path)
				.AddJsonFile("appsettings.json", true, true)
				.AddJsonFile($"appsettings.local.json", true, true)
				.Build();
			var confstr = configuration.GetConnectionString("ConfConnectionString");
            var prov = configuration.GetSection("ConnectionStringProviders:ConfConnectionString").Value;
            
            OBRIVIA.Data.DataManager dtm = new OBRIVIA.Data.DataManager(confstr, prov);

            if (dtm.canConnect())
            {
                // The value returned by ExecuteSql is converted to bool, and a false result fails
                // the test.
                if (!Convert.ToBoolean(dtm.ExecuteSql("select top 1 * from _Test")))
                {
                    Assert.Fail("Can not execute sql sentence.");
                }
            }
            else
            {
                Assert.Fail("Can not open connection.");
            }

        }
    }
}
