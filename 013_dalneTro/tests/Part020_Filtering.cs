using System.Data;
using System.Data.Common;
using OBRIVIA.bradeVik;
using OBRIVIA.Data;
using OBRIVIA.Filtering;
using OBRIVIA.Utilities.Cryptography;
using Xunit;

namespace dalneTro.Tests
{
    // The SQL of searches. Values travel as DataManager's in-sentence parameter tokens
    // ({~@Name|DbType|size|value~}), which become parameters when the SQL runs.
    [Collection("TestConfToken Collection")]
    public class Part020_Filtering
    {
        /// <summary>
        /// Runs one statement on the configuration database. Every value goes as a String parameter
        /// of size 128, named with the connector's prefix.
        /// </summary>
        private static void Sql(string sentence, params (string Name, object Value)[] values)
        {
            var dm = new DataManager("ConfConnectionString", false);
            try
            {
                var parameters = new List<DbParameter>();
                foreach (var v in values)
                {
                    DbParameter p = dm._connector.GetDbParameter(dm.ParameterNamePrefix + v.Name, DbType.String, 128);
                    p.Value = v.Value;
                    parameters.Add(p);
                }
                dm.ExecuteSql(sentence, parameters);
                // A failed statement shows in LastException, so it is asserted here rather than
                // caught.
                Assert.Null(dm.LastException);
            }
            finally
            {
                dm.Close();
            }
        }

        [Fact]
        public void FilterValuesBecomeAnExistsConditionOnTheObjectsKeys()
        {
            // The value's {~ and ~} are dropped, so it cannot close its token or open another:
            // "ob~}{~" searches as %ob%.
            string where = Search.GetSearchWhere("Part020", "Filter", new[]
            {
                new filterHelper { ObjectName = "sysMenu", ObjectProperty = "Descrip", ObjectPath = "sysMenu", FilterType = "text", Value = "ob~}{~" },
                new filterHelper { ObjectName = "sysMenu", ObjectProperty = "Disabled", ObjectPath = "sysMenu", FilterType = "check", Value = "false" }
            }, "sysMenu", "1");

            // All filters on the object become conditions of one EXISTS subquery on its table,
            // aliased FlxTblFilter and joined back on the object's key.
            Assert.StartsWith("( EXISTS (", where);
            Assert.Contains("SELECT 1 FROM `Menus` `FlxTblFilter`", where);
            // A text filter matches anywhere in the value through LIKE, with % on both sides; the
            // double space is part of the SQL.
            Assert.Contains("`FlxTblFilter`.`Descrip`  like {~@Param1|16|65537|%ob%~}", where);
            Assert.Contains("and  `FlxTblFilter`.`Disabled` = {~@Param2|3|1|False~}", where);
            Assert.Contains("AND  `Menus`.`MenuId` = `FlxTblFilter`.`MenuId`", where);
        }

        // A number range and a date range run on the database; the upper bound of the date
        // range takes in the whole of its day.
        [Fact]
        public void RangeConditionsRunOnTheDatabase()
        {
            // Reads the first column of each row as text.
            static string[] Found(string sql)
            {
                var dm = new DataManager("ConfConnectionString");
                try
                {
                    return dm.DataTable(sql).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
                }
                finally
                {
                    dm.Close();
                }
            }
            static filterHelper[] Range(string objectName, string property, string type, string value) => new[] { new filterHelper { ObjectName = objectName, ObjectProperty = property, ObjectPath = objectName, FilterType = type, Value = value } };
            try
            {
                Sql("INSERT INTO Offline_Menus (MenuId, `Order`) VALUES ('Part020.a', 24), ('Part020.b', 3)");
                // 20|30 keeps the row with Order 24 and drops the one with 3. The Part020.% prefix
                // keeps other rows out.
                Assert.Equal(new[] { "Part020.a" }, Found("SELECT MenuId FROM Offline_Menus WHERE MenuId LIKE 'Part020.%' AND " + Search.GetSearchWhere("Part020", "Filter", Range("sysOfflineMenu", "Order", "number-range", "20|30"), "sysOfflineMenu", "1")));
                // A range left blank after another filter adds no condition.
                var blank = Range("sysOfflineMenu", "MenuId", "text", "Part020.b").Concat(Range("sysOfflineMenu", "Order", "number-range", "|")).ToArray();
                Assert.Equal(new[] { "Part020.b" }, Found("SELECT MenuId FROM Offline_Menus WHERE MenuId LIKE 'Part020.%' AND " + Search.GetSearchWhere("Part020", "Filter", blank, "sysOfflineMenu", "1")));

                Sql("INSERT INTO Jobs (JobName, JobGroup, LastExecutionDate) VALUES ('Part020.a', 'Part020', '2026-06-30 15:00'), ('Part020.b', 'Part020', '2026-07-01 09:00')");
                // The row at 15:00 on the upper bound's day is found; the one from the next
                // morning is not.
                Assert.Equal(new[] { "Part020.a" }, Found("SELECT JobName FROM Jobs WHERE JobGroup = 'Part020' AND " + Search.GetSearchWhere("Part020", "Filter", Range("sysJob", "LastExecutionDate", "date-range", "2026-06-01|2026-06-30"), "sysJob", "1")));
            }
            finally
            {
                // Cleanup runs even when an assert fails, so the next run starts without these
                // rows.
                Sql("DELETE FROM Offline_Menus WHERE MenuId LIKE 'Part020.%'");
                Sql("DELETE FROM Jobs WHERE JobGroup = 'Part020'");
            }
        }

        // A saved search builds its SQL from its properties once, keeps it, and puts each find
        // string in its parameter.
        [Fact]
        public void ASavedSearchKeepsItsSqlAndTakesTheFindString()
        {
            try
            {
                Sql("INSERT INTO Objects_Search (SearchId, Name, ObjectName, Type, Generic) VALUES (@SearchId, 'Part020', 'sysMenu', 'Text', 1)", ("SearchId", "Part020"));
                Sql("INSERT INTO Objects_Search_Properties (SearchId, ObjectName, PropertyName, ObjectPath, `Order`) VALUES (@SearchId, 'sysMenu', 'Descrip', 'sysMenu', 1)", ("SearchId", "Part020"));

                // The find string "ob" goes into each of the user's saved searches on sysMenu,
                // keyed by its SearchId.
                var criteria = Search.GetSearchCriterias("1", "ob", "sysMenu");
                var criterion = (SearchCriteria)criteria["Part020"];
                Assert.Equal("sysMenu", criterion.ObjectName);
                // The filter of a criterion travels encrypted.
                string filter = new Encryption().DeCrypt(criterion.Filter);
                // Saved searches name their parameters GParam and write LIKE in capitals, unlike
                // filters.
                Assert.Contains("`FlxTblFilter`.`Descrip`  LIKE {~@GParam1|16|65537|%ob%~}", filter);
                Assert.Contains("`Menus`.`MenuId` = `FlxTblFilter`.`MenuId`", filter);

                // The search still builds the same SQL after its properties are gone, so the SQL
                // is kept from the first build.
                Sql("DELETE FROM Objects_Search_Properties WHERE SearchId = @SearchId", ("SearchId", "Part020"));
                string text = Search.GetSearchWhere("Part020", "Text", new[] { new filterHelper { Value = "x~}y" } }, "sysMenu", "1");
                // Only the find string changes: "x~}y" loses its ~} and gives %xy%.
                Assert.Equal(filter.Replace("%ob%", "%xy%"), text);
            }
            finally
            {
                Sql("DELETE FROM Objects_Search_Properties WHERE SearchId = @SearchId", ("SearchId", "Part020"));
                Sql("DELETE FROM Objects_Search WHERE SearchId = @SearchId", ("SearchId", "Part020"));
            }
        }
    }
}
