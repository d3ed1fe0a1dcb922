/*
 * Runs three database-backed xUnit tests against the connection named "ConfConnectionString". The
 * first reads the view property rows of each active object, builds an array of FilterSaveHelper
 * entries from them, and passes it to Sys to get SQL and test the view. The second runs insert,
 * update and delete on a fresh "systmpTest" EntityObject under three update-type setups: Standard,
 * StoredProcedure and ERPStoredProcedure. The third checks that every table and column pair in a
 * settings data-model table still exists in the database reached through its setting's connection
 * string. The first and third tests collect failures while looping and fail once at the end with
 * every message joined.
 */
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Context;
using OBRIVIA.Data;
using Xunit;
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.Objects.Settings;
using OBRIVIA.UI;
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Data.Common;
using OBRIVIA.Web;
using OBRIVIA.Objects;

namespace dalneTro
{
    /// <summary>
    /// These are stress UnitTest to test all of the Entities in the framework
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class DataManagerTest
    {
        /// <summary>
        /// Copied from GlobalVars in the constructor. xUnit builds a new instance for each test, so
        /// each test sees the value GlobalVars holds when that test starts.
        /// </summary>
        public readonly ConfToken _conftoken;
        /// <summary>
        /// Chooses the failure text format in TestGenerateViewsFromProperties. True wraps each
        /// failure in an HTML list item and the whole set in a list. False, the default here, gives
        /// one plain line per failure.
        /// </summary>
        public bool FormatedExceptions=false;

        /// <summary>
        /// Constructor
        /// </summary>
        public DataManagerTest()
        {
             // Every EntityObject in TestUpdateModes is created with this token.
             _conftoken = GlobalVars.ConfToken;
        }

        /// <summary>
        /// Test that generates all the Entity SQL of all the Objects defined 
        /// in the table Objects_Views_Properties
        /// </summary>
        [Fact]
        public void TestGenerateViewsFromProperties()
        {
            DataManager dataManager = new DataManager("ConfConnectionString", false);
            StringBuilder exceptions = new StringBuilder();
            // The WHERE on o.Active discards rows with no matching Objects row, so only pairs
            // belonging to active objects are returned. DISTINCT gives one row per object and view
            // pair, even when that view has many property rows.
            DataTable viewstotest = dataManager.DataTable("SELECT DISTINCT op.ObjectName, op.ViewName FROM Objects_Views_Properties op LEFT JOIN Objects o ON op.ObjectName = o.ObjectName WHERE o.Active = 1");
            foreach (DataRow row in viewstotest.Rows)
            {
                // Each view gets its own try. A failure is recorded and the loop moves on to the
                // next view, so one broken view does not hide the rest.
                try
                {
                    // A fresh parameter list is built for each view. Both parameters are strings
                    // of size 128, taken from the same connector that runs the query.
                    List<DbParameter> propsParameters = new List<DbParameter>{ dataManager._connector.GetDbParameter("@ObjectName", DbType.String,128), dataManager._connector.GetDbParameter("@ViewName", DbType.String,128) };
                    propsParameters[0].Value = row["ObjectName"].ToString();
                    propsParameters[1].Value = row["ViewName"].ToString();
                    // Fetches every property row of the current object and view. The query has no
                    // ORDER BY, so the rows arrive in whatever order the database returns them.
                    DataTable props = dataManager.DataTable("SELECT * FROM Objects_Views_Properties WHERE ObjectName = @ObjectName AND ViewName = @ViewName", propsParameters);

                    // A view whose rows disappeared between the two queries builds nothing and
                    // counts as passing.
                    if (props.Rows.Count > 0)
                    {
                        // The array is sized to the property row count and filled by index, so
                        // every slot is set before it is used.
                        SysControllerModel.FilterSaveHelper[] filter = new SysControllerModel.FilterSaveHelper[props.Rows.Count];

                        for (int i = 0; i < props.Rows.Count; i++)
                        {
                            // ObjectName is filled from the ObjectPropertyName column, not the
                            // object being tested. Convert.ToInt32 throws on a DBNull Order, and
                            // that throw lands in the catch below as a failure for this view.
                            SysControllerModel.FilterSaveHelper obj = new SysControllerModel.FilterSaveHelper
                            {
                                ObjectName = props.Rows[i]["ObjectPropertyName"].ToString(),
                                PropertyName = props.Rows[i]["PropertyName"].ToString(),
                                ObjectPath = props.Rows[i]["ObjectPath"].ToString(),
                                Order = Convert.ToInt32(props.Rows[i]["Order"]),
                                Label = props.Rows[i]["Label"].ToString()
                            };
                            filter[i] = obj;
                        }
                        // The outer object name and the filled array are passed to build the SQL,
                        // which is then handed to testView with the same name. Any throw from
                        // either call is recorded for this view.
                        string sql = Sys.getSqlFromProps(row["ObjectName"].ToString(), filter);
                        Sys.testView(row["ObjectName"].ToString(),sql);
                    }
                }
                catch (Exception e)
                {
                    if (FormatedExceptions)
                    {
                        // With Formatted mode on, names are bolded in an HTML list item. Row
                        // values are inserted as they are, with no HTML escaping.
                        exceptions.Append($"<li>Obj <b>{row["ObjectName"]}</b> View <b>{row["ViewName"]}</b>: {e.Message}</li>");
                    }
                    else
                    {
                        // One line per failed view, for example "Obj X View Y: message", ending in
                        // a newline.
                        exceptions.Append($"Obj {row["ObjectName"]} View {row["ViewName"]}: {e.Message}\n");
                    }
                }
            }
            // An empty builder means no view threw. The test also passes when the first query
            // returns no rows.
            if (exceptions.Length > 0)
            {
                if (FormatedExceptions)
                {
                    // Assert.True(false, ...) always fails. It is used to carry the collected text
                    // as the failure message.
                    Assert.True(false, "<ul>" + exceptions.ToString() + "</ul>");
                    
                }
                else
                {
                    Assert.True(false, exceptions.ToString());
                }
            }
        }

        /// <summary>
        /// Tests that Entity operations work properly with the different update types;
        /// Standard - Default
        /// DoNothing
        /// StoredProcedure
        /// ERPStoredProcedure
        /// Using the methods
        /// Insert()
        /// Update()
        /// Delete()
        /// </summary>
        [Fact]
        public void TestUpdateModes()
        {
            DataManager datamanager = new DataManager("ConfConnectionString", false);
            // Every assertion in this try throws an xUnit exception, which the catch below also
            // handles. Any failure, not only a database error, is reported with the
            // TestUpdateModes prefix.
            try
            {
                //Cleans the test tables before the start of the tests
                datamanager.ExecuteSql("DELETE FROM _Test; DELETE FROM _Test_Conf");

                //Setting Standard:
                EntityObject obj = new EntityObject("systmpTest", _conftoken);

                // Standard mode for all three operations, with empty process names.
                obj.Configuration.InsertType = ObjectSettings.eUpdateType.Standard;
                obj.Configuration.UpdateType = ObjectSettings.eUpdateType.Standard;
                obj.Configuration.DeleteType = ObjectSettings.eUpdateType.Standard;
                obj.Configuration.InsertProcessName = "";
                obj.Configuration.UpdateProcessName = "";
                obj.Configuration.DeleteProcessName = "";

                //Modify the aditional tables in the same way
                foreach (ObjectAditionalTableSettings cfg in obj.Configuration.AdditionalTables.Values)
                {
                    // The additional tables get the same Standard types and empty names as the
                    // main configuration.
                    cfg.InsertType = ObjectSettings.eUpdateType.Standard;
                    cfg.UpdateType = ObjectSettings.eUpdateType.Standard;
                    cfg.DeleteType = ObjectSettings.eUpdateType.Standard;
                    cfg.InsertProcessName = "";
                    cfg.UpdateProcessName = "";
                    cfg.DeleteProcessName = "";
                }

                // The same ten fields are set before each insert and update in all three modes.
                // Image and file fields get DBNull.Value, and both date fields get the current
                // time.
                obj["testId"] = 1;
                obj["Descrip"] = "test1";
                obj["Config"] = "config1";

                obj["DecimalField"] = 1.1010;
                obj["IntegerField"] = 10;
                obj["ImageField"] = DBNull.Value;
                obj["FileField"] = DBNull.Value;
                obj["BitField"] = 1;
                obj["DateField"] = DateTime.Now;
                obj["SmallDatetimeField"] = DateTime.Now;

                // LastException?.Message is null when there is no exception, and concatenating
                // null adds nothing. The message then ends after the newline.
                Assert.True(obj.Insert(true), "Error in Entity standard insert:\n" + obj.LastException?.Message);
                // Each value is compared as a string after the call. For example, the integer 1
                // must give "1".
                Assert.True(obj["testId"].ToString() == "1" && obj["Descrip"].ToString() == "test1" && obj["Config"].ToString() == "config1", "Error in Entity standard insert:\nInserted values do not match with expected result");

                // testId changes from 1 to 2 as part of this update.
                obj["testId"] = 2;
                obj["Descrip"] = "test2";
                obj["Config"] = "config2";
                obj["DecimalField"] = 1.1020;
                obj["IntegerField"] = 12;
                obj["ImageField"] = DBNull.Value;
                obj["FileField"] = DBNull.Value;
                obj["BitField"] = 1;
                obj["DateField"] = DateTime.Now;
                obj["SmallDatetimeField"] = DateTime.Now;
                Assert.True(obj.Update(true), "Error in Entity standard update:\n" + obj.LastException?.Message);
                Assert.True(obj["testId"].ToString() == "2" && obj["Descrip"].ToString() == "test2" && obj["Config"].ToString() == "config2", "Error in Entity standard update:\nInserted values do not match with expected result");

                // Deleting here leaves nothing of this mode's row before the next mode begins.
                Assert.True(obj.Delete(true), "Error in Entity standard delete:\n" + obj.LastException?.Message);

                //Setting ObriviaStored:
                obj = new EntityObject("systmpTest", _conftoken);

                // A new EntityObject is built before this block, so the Standard settings above do
                // not carry over. The main table uses three named procedures.
                obj.Configuration.InsertType = ObjectSettings.eUpdateType.StoredProcedure;
                obj.Configuration.UpdateType = ObjectSettings.eUpdateType.StoredProcedure;
                obj.Configuration.DeleteType = ObjectSettings.eUpdateType.StoredProcedure;
                obj.Configuration.InsertProcessName = "P_TestInsert_Stored";
                obj.Configuration.UpdateProcessName = "P_TestUpdate_Stored";
                obj.Configuration.DeleteProcessName = "P_TestDelete_Stored";

                //Modify the aditional tables in the same way
                foreach (ObjectAditionalTableSettings cfg in obj.Configuration.AdditionalTables.Values)
                {
                    // The additional tables are set to DoNothing while the main configuration uses
                    // procedures.
                    cfg.InsertType = ObjectSettings.eUpdateType.DoNothing;
                    cfg.UpdateType = ObjectSettings.eUpdateType.DoNothing;
                    cfg.DeleteType = ObjectSettings.eUpdateType.DoNothing;
                    cfg.InsertProcessName = "";
                    cfg.UpdateProcessName = "";
                    cfg.DeleteProcessName = "";
                }

                obj["testId"] = 3;
                obj["Descrip"] = "test3";
                obj["Config"] = "config3";
                obj["DecimalField"] = 1.1030;
                obj["IntegerField"] = 13;
                obj["ImageField"] = DBNull.Value;
                obj["FileField"] = DBNull.Value;
                obj["BitField"] = 1;
                obj["DateField"] = DateTime.Now;
                obj["SmallDatetimeField"] = DateTime.Now;
                Assert.True(obj.Insert(true), "Error in Obrivia Stored insert:\n" + obj.LastException?.Message);
                Assert.True(obj["testId"].ToString() == "3" && obj["Descrip"].ToString() == "test3" && obj["Config"].ToString() == "config3", "Error in Entity Obrivia Stored insert:\nInserted values do not match with expected result");

                obj["testId"] = 4;
                obj["Descrip"] = "test4";
                obj["Config"] = "config4";
                obj["DecimalField"] = 1.1020;
                obj["IntegerField"] = 12;
                obj["ImageField"] = DBNull.Value;
                obj["FileField"] = DBNull.Value;
                obj["BitField"] = 1;
                obj["DateField"] = DateTime.Now;
                obj["SmallDatetimeField"] = DateTime.Now;
                Assert.True(obj.Update(true), "Error in Entity Obrivia Stored update:\n" + obj.LastException?.Message);
                Assert.True(obj["testId"].ToString() == "4" && obj["Descrip"].ToString() == "test4" && obj["Config"].ToString() == "config4", "Error in Entity Obrivia Stored update:\nInserted values do not match with expected result");

                Assert.True(obj.Delete(true), "Error in Entity Obrivia Stored delete:\n" + obj.LastException?.Message);

                //Setting ERPStored:
                obj = new EntityObject("systmpTest", _conftoken);

                // ERPStoredProcedure is given with empty process names for all three main
                // operations.
                obj.Configuration.InsertType = ObjectSettings.eUpdateType.ERPStoredProcedure;
                obj.Configuration.UpdateType = ObjectSettings.eUpdateType.ERPStoredProcedure;
                obj.Configuration.DeleteType = ObjectSettings.eUpdateType.ERPStoredProcedure;
                obj.Configuration.InsertProcessName = "";
                obj.Configuration.UpdateProcessName = "";
                obj.Configuration.DeleteProcessName = "";

                //Modify the aditional tables in the same way
                foreach (ObjectAditionalTableSettings cfg in obj.Configuration.AdditionalTables.Values)
                {
                    cfg.InsertType = ObjectSettings.eUpdateType.ERPStoredProcedure;
                    cfg.UpdateType = ObjectSettings.eUpdateType.ERPStoredProcedure;
                    // Additional tables use ERPStoredProcedure for insert and update but DoNothing
                    // for delete.
                    cfg.DeleteType = ObjectSettings.eUpdateType.DoNothing;
                    cfg.InsertProcessName = "";
                    cfg.UpdateProcessName = "";
                    cfg.DeleteProcessName = "";
                }

                obj["testId"] = 5;
                obj["Descrip"] = "test5";
                obj["Config"] = "config5";
                obj["DecimalField"] = 1.1020;
                obj["IntegerField"] = 12;
                obj["ImageField"] = DBNull.Value;
                obj["FileField"] = DBNull.Value;
                obj["BitField"] = 1;
                obj["DateField"] = DateTime.Now;
                obj["SmallDatetimeField"] = DateTime.Now;
                Assert.True(obj.Insert(true), "Error in ERP Stored insert:\n" + obj.LastException?.Message);
                // This is the only value check in the test without a failure message.
                Assert.True(obj["testId"].ToString() == "5" && obj["Descrip"].ToString() == "test5" && obj["Config"].ToString() == "config5");

                // testId is not reassigned, so it stays 5 for this update, unlike the other two
                // modes.
                obj["Descrip"] = "test6";
                obj["Config"] = "config6";
                obj["DecimalField"] = 1.1020;
                obj["IntegerField"] = 12;
                obj["ImageField"] = DBNull.Value;
                obj["FileField"] = DBNull.Value;
                obj["BitField"] = 1;
                obj["DateField"] = DateTime.Now;
                obj["SmallDatetimeField"] = DateTime.Now;

                // The value is read before Update with a direct cast, which throws if the field
                // does not hold a boxed DateTime. The catch below reports that throw.
                DateTime fecha1 = (DateTime)obj["FechaInsertUpdate"];
                Assert.True(obj.Update(true), "Error in ERP Stored update:\n" + obj.LastException?.Message);
                DateTime fecha2 = Convert.ToDateTime(obj["FechaInsertUpdate"]);

                Assert.True(obj["Descrip"].ToString() == "test6" && obj["Config"].ToString() == "config6");
                // Passes only if Update changed FechaInsertUpdate on the object. The fields set in
                // this test never include FechaInsertUpdate, so the change must come from the
                // update call itself.
                Assert.True(fecha1 != fecha2, "Error in Entity ERP Stored update:\n FechaInsertUpdate field was not modified by the update process");

                Assert.True(obj.Delete(true), "Error in Entity ERP Stored delete:\n" + obj.LastException?.Message);
            }
            catch (Exception e)
            {
                Assert.True(false, "Error in TestUpdateModes:\n" + e.Message);
            }
            finally
            {
                // The finally runs whether the steps passed or failed, so the connection is always
                // closed.
                datamanager.Close();
            }
        }

        /// <summary>
        /// Test that checks if all the columns added to ChatGPT prompts are still present in the database
        /// </summary>
        [Fact]
        public void TestChatGPTDatabaseColumns()
        {
            DataManager dataManager = new DataManager("ConfConnectionString", false);
            // Holds the manager for the connection string of the current row. It stays null if the
            // query returns no rows.
            DataManager auxManager = null;
            int errors = 0;
            string msg = string.Empty;

            try
            {
                // With the LEFT JOIN, a data-model row with no matching setting still appears. Its
                // SettingId and ConnectionStringId are DBNull, and ToString turns them into empty
                // strings.
                DataTable gptColumns = dataManager.DataTable($"SELECT csd.TableName, csd.FieldName, cs.SettingId, cs.ConnectionStringId FROM ChatGPT_Settings_DataModel csd LEFT JOIN ChatGPT_Settings cs ON csd.SettingId = cs.SettingId");
                object lastConnStr = null;

                foreach (DataRow row in gptColumns.Rows)
                {
                    string tableName = row[0].ToString();
                    string fieldName = row[1].ToString();
                    string settingId = row[2].ToString();
                    string connStr = row[3].ToString();

                    // Only refresh dataManager if the connection string has changed
                    if (lastConnStr is null || !lastConnStr.Equals(connStr))
                    {
                        lastConnStr = connStr;
                        // Closes the old manager before the variable is replaced, so it is not
                        // left open.
                        auxManager?.Close();
                        auxManager = new DataManager(connStr, false);
                    }

                    List<DbParameter> parameters = new List<DbParameter>{ auxManager._connector.GetDbParameter("@TableName", DbType.String,128), auxManager._connector.GetDbParameter("@FieldName", DbType.String,128) };
                    parameters[0].Value = tableName;
                    parameters[1].Value = fieldName;
                    // EXISTS inside CASE always yields one row holding 1 or 0, so GetValue never
                    // comes back empty. Columns are matched by table and column name only, so a
                    // same-named table in any schema counts.
                    int columnExists = (int)auxManager.GetValue(@"
                SELECT 
                    CASE 
                        WHEN EXISTS (
                            SELECT 1
                            FROM INFORMATION_SCHEMA.COLUMNS
                            WHERE TABLE_NAME = @TableName 
                                AND COLUMN_NAME = @FieldName
                        ) 
                        THEN 1
                        ELSE 0
                    END", parameters);
                    if (columnExists == 0)
                    {
                        // Each missing column adds one line naming the column, the table and the
                        // setting, and raises the count by one.
                        msg += $"\nColumn '{fieldName}' in Table '{tableName}' in Setting '{settingId}' is not found now in the database.";
                        errors++;
                    }
                }
                if(errors > 0)
                { 
                    // The joined message is thrown so the catch below reports all missing columns
                    // in one failure.
                    throw new Exception(msg);
                }
            }
            catch (Exception e)
            {
                // Every exception from the loop or the queries ends up here as a single failed
                // assertion.
                Assert.Fail($"Error in {nameof(TestChatGPTDatabaseColumns)}: {e.Message}");
            }
            finally
            {
                // auxManager may still be null, and the null-conditional call makes closing it a
                // no-op in that case.
                auxManager?.Close();
                dataManager?.Close();
            }
        }
    }
}
