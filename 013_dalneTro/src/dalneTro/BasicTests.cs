/*
 * Runs integration checks against the live configuration held by a shared ConfToken. It serializes
 * profile and settings objects to JSON and loads every configured entity and collection, reading
 * their properties, relations, processes, reports, views and templates. It also parses SQL Server
 * view text with ScriptDom and round-trips inserts, updates and deletes against the configuration
 * database. The private Test* helpers never assert; they throw InvalidOperationException with the
 * object, view or parameter name added, and the calling Fact turns that into a failure through
 * AsertFormatException, which flattens the inner-exception chain. Several checks collect every
 * failure into a StringBuilder before failing, and FormatedExceptions chooses between an HTML and
 * a plain-text layout for those reports.
 */
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;
using OBRIVIA;
using OBRIVIA.Caching;
using OBRIVIA.Data;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Security;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Environment;
using OBRIVIA.QuartzSheduler;
using OBRIVIA.Processing;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Data;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Xunit;
using OBRIVIA.Web;
using OBRIVIA.Utilities.SQL;
using System.Collections.Generic;
using OBRIVIA.Configuration.Tokens;
using System;
using System.Xml.Serialization;
using NavigationNode = OBRIVIA.User.Interface.UserNavigateNodes.NavigationNode;
using NavigationNodes = OBRIVIA.User.Interface.UserNavigateNodes.NavigationNodes;


namespace dalneTro
{
    /// <summary>
    /// The named xUnit collection runs its member test classes one after another rather than in
    /// parallel. That matters here because several tests write rows to the configuration database
    /// and reload user security on the token.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class BasicTests
    {
        /// <summary>
        /// Taken from GlobalVars rather than built here; every Fact reads settings, user security
        /// and data connections through it, and TestObjectSecurity calls UserSecurity.Reload on it
        /// partway through.
        /// </summary>
        public readonly ConfToken _conftoken;
        /// <summary>
        /// When true, collected failure messages are laid out with HTML tags (li, b, ul, br)
        /// instead of newline-separated text; nothing in this class assigns it, so as a plain bool
        /// field it is false unless set from outside.
        /// </summary>
        public bool FormatedExceptions;
        public BasicTests()
        {
            // xUnit creates a new instance of the class for each Fact, so this assignment runs
            // once per test.
            _conftoken = GlobalVars.ConfToken;
        }


        /// <summary>
        /// Builds one message from an exception and all of its inner exceptions by recursion,
        /// joining the levels with a dashed separator line. The optional text is prefixed only at
        /// the top level, because the recursive call omits it. Example: with text "ctx", an outer
        /// message "A" and an inner message "B", the result is "ctx A", newline, "---------",
        /// newline, "B".
        /// </summary>
        private string ReadInnerExceptions(Exception ex, string text = "")
        {
            var exMessage = ex.Message;
            // A blank prefix leaves the message untouched, so callers can leave out the text
            // argument.
            if (!text.IsBlank())
            {
                exMessage = text + " " + exMessage;
            }
            if (ex.InnerException != null)
            {
                // The separator uses br tags when FormatedExceptions is set, so in HTML output
                // each level of the chain renders on its own line.
                exMessage += (FormatedExceptions ? "<br/>" : Environment.NewLine) + "---------" + (FormatedExceptions ? "<br/>" : Environment.NewLine) + ReadInnerExceptions(ex.InnerException);
            }
             return exMessage ;
        }
        /// <summary>
        /// Public entry point that the Facts pass into Assert.Fail; it only forwards to
        /// ReadInnerExceptions.
        /// </summary>
        public string AsertFormatException(Exception ex, string text="")
        {
            return ReadInnerExceptions(ex, text);

        }

        [Fact]
        public void TestUserProfile()
        {
            string testMessage = "en-gb";

            try
            {
                // ToJson walks each object graph; an exception while serializing the profile or
                // any of the four navigation node sets lands in the catch and fails the test.
                var wib = _conftoken.UserSecurity.Profile.ToJson();
                var WebInterfaceMainNavigationNodes = _conftoken.UserSecurity.Profile.WebInterface.MainNavigationNodes.ToJson();
                var WebInterfaceNavigationNodes = _conftoken.UserSecurity.Profile.WebInterface.NavigationNodes.ToJson();
                var MobileInterfaceMainNavigationNodes = _conftoken.UserSecurity.Profile.MobileInterface.MainNavigationNodes.ToJson();
                var MobileInterfaceNavigationNodes = _conftoken.UserSecurity.Profile.MobileInterface.NavigationNodes.ToJson();

                // These NotNull checks only prove that serialization returned something; the
                // substantive check is that nothing above threw.
                Assert.NotNull(wib);
                Assert.NotNull(WebInterfaceMainNavigationNodes);
                Assert.NotNull(WebInterfaceNavigationNodes);
                Assert.NotNull(MobileInterfaceMainNavigationNodes);
                Assert.NotNull(MobileInterfaceNavigationNodes);
            }
            catch (Exception ex)
            {
                // Only the top-level message is reported here, without the inner-exception chain
                // that AsertFormatException would add.
                Assert.Fail("Error TestUserProfile: " + ex.Message);
            }
        }

        [Fact]
        public void TestConfigTokens()
        {
            try
            {
                // Serializes the objects configuration, the user security, the whole token and the
                // environment settings in that order; the first one that throws skips the rest.
                var o = _conftoken.ObjectsConfiguration.ToJson();
                var userSec = _conftoken.UserSecurity.ToJson();
                var conftk = _conftoken.ToJson();
                var envsettings = _conftoken.EnvironmentSettings.ToJson();
                Assert.NotNull(o);
                Assert.NotNull(userSec);
                Assert.NotNull(conftk);
                Assert.NotNull(envsettings);
            }
            catch (Exception ex)
            {
                Assert.Fail("Error TestConfigTokensJSON: " + ex.Message);
            }


        }


        [Fact]
        public void TestNodes()
        {
            try
            {
                //WebMain
                NavigationNodes nodesWebMain = _conftoken.UserSecurity.Profile.WebInterface.MainNavigationNodes;
                // A node titled "Node Error" is treated as a broken entry, and its Descrip text
                // goes into the failure message.
                foreach (NavigationNode node in nodesWebMain.Values)
                {
                    if (node.Title == "Node Error")
                    {
                        // Assert.True(false) throws at once, so only the first broken node across
                        // the four sets is reported. That assertion exception is then caught by
                        // the catch at the end and reported again with "Error in Test Navigation
                        // Nodes: " in front of its message.
                        Assert.True(false, "Error in WebInterfaceMainNavigationNodes: " + node.Descrip);
                    }
                }
                //Web
                NavigationNodes nodesWeb = _conftoken.UserSecurity.Profile.WebInterface.NavigationNodes;
                foreach (NavigationNode node in nodesWeb.Values)
                {
                    if (node.Title == "Node Error")
                    {
                        Assert.True(false, "Error in WebInterfaceNavigationNodes: " + node.Descrip);
                    }
                }
                //MobileMain
                NavigationNodes nodesMobileMain = _conftoken.UserSecurity.Profile.MobileInterface.MainNavigationNodes;
                foreach (NavigationNode node in nodesMobileMain.Values)
                {
                    if (node.Title == "Node Error")
                    {
                        Assert.True(false, "Error in MobileInterfaceMainNavigationNodes: " + node.Descrip);
                    }
                }
                //Mobile
                NavigationNodes nodesMobile = _conftoken.UserSecurity.Profile.MobileInterface.NavigationNodes;
                foreach (NavigationNode node in nodesMobile.Values)
                {
                    if (node.Title == "Node Error")
                    {
                        Assert.True(false, "Error in MobileInterfaceNavigationNodes: " + node.Descrip);
                    }
                }

            }
            catch (Exception ex)
            {
                Assert.True(false, "Error in Test Navigation Nodes: " + ex.Message);
            }


        }

        [Fact]
        public void TestUserProfileInterfaceMenus()
        {
            try
            {
                // These are the same four node sets as in TestUserProfile, serialized here without
                // the profile itself.
                var rootNodeWeb = _conftoken.UserSecurity.Profile.WebInterface.MainNavigationNodes.ToJson();
                var nodeWeb = _conftoken.UserSecurity.Profile.WebInterface.NavigationNodes.ToJson();
                var rootNodeMobile = _conftoken.UserSecurity.Profile.MobileInterface.MainNavigationNodes.ToJson();
                var nodeMobile = _conftoken.UserSecurity.Profile.MobileInterface.NavigationNodes.ToJson();

                Assert.NotNull(rootNodeWeb);
                Assert.NotNull(nodeWeb);
                Assert.NotNull(rootNodeMobile);
                Assert.NotNull(nodeMobile);
            }
            catch (Exception ex)
            {
                Assert.True(false, "Error TestUserProfileInterfaceMenus: " + ex.Message);
            }

        }

        [Fact]
        public void TestMovement()
        {
            try
            {
                // Loads the sysmenus records whose Menuid is not null and enumerates them;
                // TestCollectionMovement wraps any failure with the collection name and the
                // filter.
                TestCollectionMovement("sysmenus", "Menuid IS NOT NULL");
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.Message);
            }
        }

        [Fact]
        public void TestVars()
        {
            try
            {
                // Calling ToString on each default variable runs its conversion, so a variable
                // whose ToString throws fails the test with the flattened message.
                foreach (var kvp in _conftoken.UserSecurity.DefaultVars)
                {
                    var s = kvp.Value.ToString();
                }

            }
            catch (Exception ex)
            {
                Assert.Fail(AsertFormatException(ex, "Error creating user vars"));
            }
        }

       

        [Fact]
        public void TestBasicUpdate()
        {
            string description = "";
            // Created before the try, so an exception from the constructor escapes unwrapped, and
            // o is still in scope inside the catch for the message.
            EntityObject o = new EntityObject("sysobject", "ObjectName ='sysobject'", _conftoken);
            try
            {
                // The original Descrip is saved first so that the second Update can write it back
                // after the change to "xxx" has been saved.
                description = o["Descrip"].ToString();
                o["Descrip"] = "xxx";
                if (o.Update())
                {
                    o["Descrip"] = description;
                    o.Update();
                }
                else
                {
                    // Update reports failure by returning false; rethrowing the stored
                    // LastException carries its message and inner chain into the catch.
                    throw o.LastException;
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(AsertFormatException(ex, "Error Updating " + o.Description));
            }


        }

        [Fact]
        public void TestBasicInsertDelete()
        {
            string description = "";
            EntityObject o = new EntityObject("sysmenu", _conftoken);
            try
            {
                // NEWID() is evaluated by the database and gives a fresh GUID key on every run, so
                // the inserted row cannot clash with an existing menu.
                o["MenuId"] = o.DataManager.GetValue("SELECT NEWID()");
                o["Descrip"] = "xxx";
                // Update is called on the newly constructed object; on success the row is deleted
                // again, leaving the table as it was.
                if (o.Update())
                {
                    o.Delete();

                }
                else
                {
                    throw o.LastException;
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(AsertFormatException(ex));
            }


        }

        [Fact]
        public void TestLoadObjectsSettings()
        {
            // The property reads below run once for each configured object, collections included.
            int maxObjects = _conftoken.ObjectsConfiguration.AllObjects().Values.Count;
            List<string> resp = new List<string>();

            foreach (ObjectSettings o in _conftoken.ObjectsConfiguration.AllObjects().Values)
            {
                // A serialization failure is thrown outside the per-property try, so it ends the
                // test at once instead of being collected.
                IsObjectSerializable(o);

                foreach (System.Reflection.PropertyInfo item in o.GetType().GetProperties())
                {
                    // The property named Item is skipped because a C# indexer shows up under that
                    // name in reflection, and GetValue without index arguments would throw for it.
                    if (item.CanRead && item.Name.ToLower() != "item")
                    {
                        try
                        {
                                // Reflection wraps an exception thrown by a getter in
                                // TargetInvocationException, which is why the message recorded
                                // below comes from the inner exception.
                                item.GetValue(o, null);
                            
                        }
                        catch (Exception ex)
                        {
                            resp.Add(o.ObjectName + " " + item.Name.ToUpper() + ": " + ex.InnerException.Message);
                        }
                    }
                }
            }
            // Every broken property across all objects is collected first, but Assert.Fail throws,
            // so only the first collected entry appears in the result.
            if (resp.Count > 0)
            {
                foreach (string s in resp)
                {
                    Assert.Fail(s);
                }
            }
        }

       


        
        [Fact]
        public void TestEntitiesAndCollections()
        {
            
            try
            {
                // The deprecated-placeholder check runs first and throws on any hit, so no
                // collection is walked while such rows remain.
                TestDeprecatedIssues();

                foreach (ObjectSettings ob in _conftoken.ObjectsConfiguration.Collections().Values)
                {
                    // Each configured collection is loaded with an empty filter and walked in
                    // depth; the first collection that throws ends the loop.
                    TestEntityCollection(ob.ObjectName, "");
                }
                int collections = _conftoken.ObjectsConfiguration.Collections().Count;
                int objects = _conftoken.ObjectsConfiguration.Objects().Count;
            }
            catch (Exception ex)
            {
                Assert.Fail(AsertFormatException(ex));
            }
        }

        /// <summary>
        /// Parses the SQL of every data view on SQL Server objects and requires a single SELECT
        /// statement. Unless the view is marked NoFilter, the first FROM table must also be the
        /// object's own table, without an alias. All failures are gathered and reported together.
        /// </summary>
        [Fact]
        public void TestViewsSyntaxis()
        {
            StringBuilder stbMessage = new StringBuilder();
            foreach (ObjectSettings os in _conftoken.ObjectsConfiguration.AllObjects().Values)
            {
                // Each object's own connection string id decides the database type, and so whether
                // its views can be parsed as T-SQL.
                OBRIVIA.Data.DataManager dm = new DataManager(os.ConnStringId);
                // Only objects on a SQL Server connection that are not collections are parsed,
                // because ScriptDom understands only T-SQL.
                if (dm.Type == OBRIVIA.galriTia.eDBType.eDBType_SQLSERVER && !os.IsCollection)
                {
                    foreach (ObjectDataViewSettings dv in os.DataViews.Values)
                    {
                        try
                        {
                            // These two views are excluded from parsing by name.
                            if (dv.Name == "sysprocess-storedcode-oracle-view" || dv.Name == "nameColsTableOracle")
                            {
                                continue;
                            }
                            // The false argument turns initial QUOTED_IDENTIFIER off, so
                            // double-quoted text is read as a string literal rather than as an
                            // identifier.
                            var parser = new TSql160Parser(false);
                            string sql = dv.SQL;
                            // Placeholders are replaced so the text becomes plain T-SQL: the
                            // object filter becomes 1=1, and every remaining {{name}} becomes
                            // null. Example: "select * from T where {{objectwhere}} and
                            // A={{userid}}" becomes "select * from T where 1=1 and A=null". The
                            // objectwhere replacement has to run first, because the generic
                            // pattern below would otherwise turn it into null.
                            sql = Regex.Replace(sql, @"{{objectwhere}}", "1=1", RegexOptions.IgnoreCase);
                            if (sql.Contains("{~"))
                            {
                                // Removes each {~ ... ~} block together with the one character
                                // after it. Example: "select {~b~},a from T" becomes "select a
                                // from T".
                                Regex regexIneqRN = new Regex(@"{~([^{}]+)~}.");
                                sql = regexIneqRN.Replace(sql, "");
                            }
                            Regex regex = new Regex(@"{{([^{}]+)}}");
                            sql = regex.Replace(sql, "null");
                            using (StreamReader sr = new(SQLUtilities.GenerateStreamFromString(sql)))
                            {
                                IList<ParseError> errors = null;
                                // Syntax errors come back in the errors list instead of being
                                // thrown. The checks then require exactly one batch holding
                                // exactly one statement, and that statement must be a SELECT.
                                var fragment = (TSqlScript)parser.Parse(sr, out errors);
                                if (fragment.Batches.Count > 1)
                                {
                                    throw new InvalidOperationException("Se ha encontrado más de una consulta SQL");
                                }
                                if (errors.Count > 0)
                                {
                                    throw new InvalidOperationException($"Syntax error on line {errors[0].Line}: {errors[0].Message}");
                                }
                                if (fragment.Batches.Count == 0)
                                {
                                    throw new InvalidOperationException("No se ha encontrado ninguna una consulta SQL");
                                }
                                var batche = fragment.Batches[0];
                                if (batche.Statements.Count > 1)
                                {
                                    throw new InvalidOperationException("Se ha encontrado más de una consulta SQL");
                                }
                                if (batche.Statements.Count == 0)
                                {
                                    throw new InvalidOperationException("No se ha encontrado ninguna una consulta SQL");

                                }
                                if (!(batche.Statements[0] is SelectStatement))
                                {
                                    throw new InvalidOperationException("La sentencia no es una consulta de selección");
                                }
                                //Validamos que la primera tabla del bloque FROM sea la tabla fisica del objeto.
                                if (!dv.NoFilter)
                                {
                                    SelectStatement selectStatement = (SelectStatement)batche.Statements[0];
                                    bool isLeftJoin = false;
                                    // The cast expects a plain query specification; a UNION or
                                    // other query expression throws InvalidCastException here,
                                    // which the catch records like any other view failure.
                                    QuerySpecification querySpecification = (QuerySpecification)selectStatement.QueryExpression;
                                    NamedTableReference tableSource = null;
                                    // ScriptDom nests joins to the left: "FROM A JOIN B ON .. JOIN
                                    // C ON .." becomes (A JOIN B) JOIN C, with FirstTableReference
                                    // always the left side. The loop below walks down that left
                                    // spine to the innermost join, whose first reference is the
                                    // view's first table.
                                    if (querySpecification.FromClause.TableReferences[0] is JoinTableReference)
                                    {
                                        JoinTableReference joinTable = (JoinTableReference)querySpecification.FromClause.TableReferences[0];
                                        // Each step moves one level down and then checks that
                                        // level's right-hand table. In the A, B, C example it
                                        // moves to (A JOIN B) and checks B, so C is never checked,
                                        // and with only two tables the loop does not run. If the
                                        // object's table appears there without an alias,
                                        // isLeftJoin is set, the walk stops, and the first-table
                                        // rule below is skipped.
                                        while (joinTable.FirstTableReference is JoinTableReference && !isLeftJoin)
                                        {
                                            joinTable = (JoinTableReference)joinTable.FirstTableReference;
                                            var rightTable = joinTable.SecondTableReference as NamedTableReference;
                                            if (rightTable != null && rightTable.SchemaObject.BaseIdentifier.Value.ToLower() == os.TableName.ToLower() && rightTable.Alias == null)
                                            {
                                                isLeftJoin = true;
                                            }
                                        }
                                        // A table-valued function in first position cannot be the
                                        // object's table, so it is rejected before the cast to
                                        // NamedTableReference.
                                        if (joinTable.FirstTableReference is SchemaObjectFunctionTableReference)
                                        {
                                            throw new InvalidOperationException("La primera tabla de la vista debe ser la tabla principal del objeto.");
                                        }
                                        tableSource = (NamedTableReference)joinTable.FirstTableReference;
                                    }
                                    else
                                    {
                                        // Without joins, the single source has to be a named
                                        // table; anything else, such as a derived table, is
                                        // reported as an unhandled join type.
                                        if (querySpecification.FromClause.TableReferences[0] is NamedTableReference namedTable)
                                        {
                                            tableSource = namedTable;
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException("Error en el test. Tipo de join no controlado.");
                                        }
                                    }
                                    // Table names are compared in lower case, and the main table
                                    // must appear without an alias. Example: with TableName
                                    // "Users", "FROM dbo.users" passes, while "FROM dbo.Users u"
                                    // fails on the alias.
                                    if (!isLeftJoin)
                                    {
                                        var firstTable = tableSource.SchemaObject.BaseIdentifier.Value;
                                        if (firstTable.ToLower() != os.TableName.ToLower())
                                        {
                                            throw new InvalidOperationException("La primera tabla de la vista debe ser la tabla principal del objeto.");
                                        }
                                        if (tableSource.Alias != null)
                                        {
                                            throw new InvalidOperationException("La tabla principal no puede tener alias");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Each failing view is appended and the loop goes on, so one run lists
                            // every broken view of every object before the single failure below.
                            if (FormatedExceptions)
                            {
                                stbMessage.Append($"<li>Obj <b>{os.ObjectName}</b> View <b>{dv.Name}</b>: {ex.Message}</li>");
                            }
                            else
                            {
                                stbMessage.Append($"Obj {os.ObjectName} View {dv.Name}: {ex.Message}\n");
                            }
                        }
                    }
                }
            }
            // This Assert.Fail is outside any try, so it reaches xUnit directly with the full
            // list.
            if (stbMessage.Length > 0)
            {
                if (FormatedExceptions)
                {
                    Assert.Fail("<ul>" + stbMessage.ToString() + "</ul>");
                }
                else
                {
                    Assert.Fail(stbMessage.ToString());
                }
            }
        }

        #region Test Collection MOD
        /// <summary>
        /// Walks a collection the way TestLoadObjectsSettings walks settings: a serialization
        /// check, then every readable property except the Item indexer. It then checks the
        /// collection's processes and reports, deep-tests its first record and builds a blank
        /// object of the child type.
        /// </summary>
        private void TestEntityCollection(string colName, string collWhere)
        {
            var o = new EntityCollection(colName, collWhere, _conftoken);
            //Serializable
            IsObjectSerializable(o);
            foreach (var item in o.GetType().GetProperties())
            {
                if (item.CanRead && item.Name.ToLower() != "item")
                {
                    try
                    {
                        item.GetValue(o, null);
                    }
                    catch (Exception ex)
                    {
                        // This throw is outside the try below, so it carries no collection-name
                        // prefix. Interpolating {ex} calls ToString, so the text holds the
                        // TargetInvocationException, its inner exception and their stack traces.
                        throw new InvalidOperationException($"{item.Name.ToUpper()}: {ex}");
                    }
                }
            }

            try
            {
                TestProcess(o);
                TestReports(o);
                if (o.Count > 0)
                {
                    //obtenmos el primer registro y recorremos las relaciones.
                    EntityObject oe = (EntityObject)o[0];
                    // Only the first record is examined; its Name and Where load it again as a
                    // standalone object for the full entity checks.
                    TestEntityObject(oe.Name, oe.Where);
                }
                // Covers the child object type with no record loaded.
                TestNewObject(o.ChildConfiguration.ObjectName);
            }
            catch (Exception ex)
            {
                // The caught exception's message goes into the text, and its own inner exception
                // becomes the new inner exception. AsertFormatException therefore shows that
                // message once and continues the chain from the level below it.
                throw new InvalidOperationException(o.Name.ToUpper() + ": ERROR " + ex.Message, ex.InnerException);
            }
        }

        private void TestCollectionMovement(string colName, string colWhere)
        {
            try
            {
                var o = new EntityCollection(colName, colWhere, _conftoken);
                // Reading Count and then enumerating loads the collection and yields each record;
                // reading Where on each one touches every item.
                int i1 = o.Count;
                string s;
                foreach (EntityObject oe in o)
                {
                    s = oe.Where;
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error in TestCollectionMovement OBJECT " + colName + ", WHERE:" + colWhere, ex);
            }

        }

        private void TestNewObject(string objName)
        {
            try
            {
                // Built without a filter, so the property definitions are checked without any
                // record data.
                EntityObject o = new EntityObject(objName, _conftoken);
                TestEntityProperties(o);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error in TestNewObject " + objName, ex);
            }
        }

        #endregion

        #region Test Entity MOD
        /// <summary>
        /// Loads one record by name and filter and checks that it serializes and that its
        /// description holds no unresolved placeholder. It then runs the property, relation,
        /// process, report, grid-key, count-query and template checks in that order; the first one
        /// to throw stops the rest.
        /// </summary>
        private void TestEntityObject(string objectName, string objectWhere)
        {
            var o = new EntityObject(objectName, objectWhere, _conftoken);

            //Serializable
            IsObjectSerializable(o);

            // Any "{{" left in Description means a placeholder was not replaced. Example: a
            // description "Order {{Number}}" that comes back unchanged fails here.
            if (o.Description.Contains("{{"))
            {
                throw new InvalidOperationException("Invalid parsed Descrip (" + o.Description + ") for Object " + o.Name.ToUpper());
            }
            TestEntityProperties(o);
            TestRelations(o);
            TestProcess(o);
            TestReports(o);
            TestGridViewKeys(o);
            TestRemoveOrderBy(o);
            TestTemplates(o);
        }


        /// <summary>
        /// Fails if any property, process parameter or report parameter filter still contains the
        /// {{findstring}} placeholder, listing each offending row.
        /// </summary>
        private void TestDeprecatedIssues()
        {
            //TEST FINDSTRING DEPRECATED
            DataManager dataManager = new DataManager("ConfConnectionString");
            StringBuilder stbMessage = new StringBuilder();
            try
            {
                // LIKE with % on both sides matches the placeholder anywhere in the filter text.
                // Each of the three lookups throws as soon as it finds rows, so the shared builder
                // is still empty when the next lookup starts.
                DataTable dtResult = dataManager.DataTable("Select ObjectName, PropertyName, SQLFilter From Objects_Properties where SQLFilter like '%{{findstring}}%'", null);
                foreach (DataRow row in dtResult.Rows)
                {
                    stbMessage.AppendLine($"{row["ObjectName"]}-{row["PropertyName"]} : {row["SQLFilter"]}");
                }
                    if (stbMessage.Length > 0)
                    {
                        // In an interpolated string doubled braces are literal, so the message
                        // shows {findstring} in single braces.
                        throw new InvalidOperationException($"Test entity properties deprecated feature {{findstring}} in :{stbMessage}");
                    }

                dtResult = dataManager.DataTable("Select ProcessName, ParamName, SQLFilter From Processes_Params where SQLFilter like '%{{findstring}}%'", null);
                foreach (DataRow row in dtResult.Rows)
                {
                    stbMessage.AppendLine($"{row["ProcessName"]}-{row["ParamName"]} : {row["SQLFilter"]}");
                }
                if (stbMessage.Length > 0)
                {
                    throw new InvalidOperationException($"Test Process Params deprecated feature {{findstring}} in :{stbMessage}");
                }

                dtResult = dataManager.DataTable("Select ReportName, ParamName, SQLFilter From Reports_Params where SQLFilter like '%{{findstring}}%'", null);
                foreach (DataRow row in dtResult.Rows)
                {
                    stbMessage.AppendLine($"{row["ReportName"]}-{row["ParamName"]} : {row["SQLFilter"]}");
                }
                if (stbMessage.Length > 0)
                {
                    throw new InvalidOperationException($"Test Report Params deprecated feature {{findstring}} in :{stbMessage}");
                }
            }
            finally
            {
                // Close runs in finally, so it is called whether or not a lookup threw.
                dataManager?.Close();
            }
        }

        private void TestEntityProperties(EntityObject o)
        {
            // For each property, its name is read, both dependency lists are checked and, for the
            // two combo control types, the drop-down values are loaded.
            foreach (ObjectProperty op in o.Properties().Values)
            {
                try
                {
                    string s = op.Name;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Test entity properties error " + o.Name + ": " + op.Name, ex);
                }
                //Dependant Controls
                TestEntityDependencyProperties(op);
                //Combos
                if (op.ControlType == "commbo" || op.ControlType == "dbcombo")
                {
                    // Only the control types "commbo" and "dbcombo" reach this check; every other
                    // type skips it.
                    TestCombo(op);
                }
            }
        }

        private void TestCombo(ObjectProperty p)
        {
            try
            {
                // Reading DropDownValues runs its getter; any exception is wrapped with the
                // control type, object and property names.
                List<BaseCollection> comboInfo = p.DropDownValues;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Test Combo Error in {p.ControlType.ToUpper()} definition for Object {p.ObjectName.ToUpper()} and Property {p.Name.ToUpper()}", ex);
            }

        }

        /// <summary>
        /// Reads the names on every dependency in both directions: properties that depend on this
        /// one, and properties this one depends on. ProcessParam and ObjectReportsParam are passed
        /// here too, so both convert to ObjectProperty.
        /// </summary>
        private void TestEntityDependencyProperties(ObjectProperty op)
        {
            //Dependent Controls
            if (op.DependingProperties.Count > 0)
            {
                foreach (ObjectDependantProperty odp in op.DependingProperties)
                {
                    try
                    {
                        var s1 = odp.DependantPropertyName;
                        var s2 = odp.PropertyName;
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Dependent property Error Object " + odp.ObjectName + " " + odp.PropertyName, ex);
                    }
                }
            }

            if (op.DependingFrom.Count > 0)
            {
                foreach (ObjectDependantProperty odp in op.DependingFrom)
                {
                    try
                    {
                        var s1 = odp.PropertyName;
                        var s2 = odp.DependantPropertyName;
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Depending from property Error Object " + odp.ObjectName + " " + odp.PropertyName, ex);
                    }
                }
            }


        }
        #endregion

        #region TEST RELATIONS
        private void TestRelations(EntityObject o)
        {
            try
            {

                // RelatedObjects() can itself throw, which the outer catch wraps as a relations
                // error. A failure inside the loop is wrapped twice, first with both object names
                // and then again by the outer catch.
                foreach (EntityCollection c in o.RelatedObjects().Values)
                {
                    try
                    {
                        string os = o.Name;
                        string cs = c.Name;
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Error in test relations for Object " + o.Name.ToUpper() + " related to " + c.Name.ToUpper(), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Object " + o.Name + " Relations error", ex);
            }
        }

        #endregion

        #region TEST GridViews

        /// <summary>
        /// For every data view shown as a grid, runs its SQL and requires each configured key field
        /// among the result columns.
        /// </summary>
        private void TestGridViewKeys(IEntity o)
        {
            foreach (ObjectDataViewSettings odv in o.Configuration.DataViews.Values)
            {
                try
                {
                    if (odv.ShowAsGrid)
                    {
                        DataTable dtt = new DataTable();
                        string viewSQL = odv.SQL;
                        // Text containing placeholders is passed through the entity's ParseString
                        // first; text without them runs as it is.
                        if (viewSQL.Contains("{{"))
                        {
                            viewSQL = o.ParseString(viewSQL, true);
                        }
                        // TestSql reports failure by returning false and otherwise fills dtt,
                        // whose columns are checked below; the DataManager's LastException
                        // supplies the message.
                        if (!o.DataManager.TestSql(viewSQL, ref dtt))
                        {
                            throw new InvalidOperationException(o.DataManager.LastException.Message);
                        }
                        // Every configured key field must be a column of the view result. Example:
                        // a view that leaves out the key column MenuId fails with "Missing key
                        // MenuId".
                        foreach (OBRIVIA.Data.FieldSettings field in o.Configuration.Keys.Values)
                        {
                            if (!dtt.Columns.Contains(field.FieldName))
                            {
                                throw new InvalidOperationException("Missing key " + field.FieldName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"View {odv.Description}: {ex.Message}\n", ex);
                }
            }
        }

        /// <summary>
        /// Checks that every data view still runs once its ORDER BY has been removed and it has
        /// been wrapped in a count query.
        /// </summary>
        private void TestRemoveOrderBy(IEntity o)
        {
            foreach (ObjectDataViewSettings odv in o.Configuration.DataViews.Values)
            {
                try
                {
                    // These five views are excluded by name.
                    if (odv.Name == "sysprocess-storedcode-oracle-view" || odv.Name == "DataTablesOracle" || odv.Name == "DataViewsOracle" || odv.Name == "nameColsTableOracle" || odv.Name == "sys-DbSchemasOracle")
                    {
                        continue;
                    }
                    DataTable dtt = new DataTable();
                    string viewSQL = SQLUtilities.RemoveOrderBy(odv.SQL);
                    // The view becomes a derived table inside a count query. SQL Server rejects
                    // ORDER BY in a derived table unless TOP, OFFSET or FOR XML is present, so
                    // this succeeds only if RemoveOrderBy has stripped it. Example: "select a from
                    // t order by a" has to reach the database as "select count(*) as CountValue
                    // from (select a from t) tb_count".
                    viewSQL = "select count(*) as CountValue from (" + viewSQL + ") tb_count";
                    if (!o.DataManager.TestSql(viewSQL, ref dtt))
                    {
                        throw new InvalidOperationException(o.DataManager.LastException.Message);
                    }
                }
                catch (Exception ex)
                {
                    // The rethrow carries only the message, not the original exception, so the
                    // inner chain ends here.
                    if (FormatedExceptions)
                    {
                        throw new InvalidOperationException($" View <b>{odv.Description}</b>: {ex.Message}\n");
                    }
                    else
                    {
                        throw new InvalidOperationException($" View {odv.Description}: {ex.Message}\n");
                    }
                }
            }
        }
        #endregion

        #region TEST PROCESS
        private void TestProcess(IEntity o)
        {

            // ProcessCollection is called with null. Each returned process is rebuilt by name as a
            // ProcessConfig, and its parameters are walked only when the entry reports
            // HasParameters.
            foreach (var kvp in o.ProcessCollection(null))
            {
                var p = kvp.Value;
                try
                {
                    //Creamos proceso y recorremos caracteristicas
                    ProcessConfig pr = new ProcessConfig(p.ProcessName);
                    if (p.HasParameters)
                    {
                        TestProcessParams(pr);
                    }
                    string s = o.Name;
                }
                catch (Exception ex)
                {
                    // The wrapper names the object and the process, so the flattened message
                    // points at the configuration that failed.
                    throw new InvalidOperationException("Object: " + o.Name + "  " + p.ProcessName, ex);
                }

            }
        }

        private void TestProcessParams(ProcessConfig pr)
        {
            // Each parameter's name is read, and its dependency lists are checked with the same
            // helper used for entity properties.
            foreach (ProcessParam op in pr.Params.Values)
            {
                string s;
                try
                {
                    s = op.Name;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(op.Name.ToUpper() + " " + op.Name, ex);
                }
                TestEntityDependencyProperties(op);
            }
        }
        #endregion

        #region TEST REPORTS
        private void TestReports(IEntity o)
        {
            // Reports(null) lists the entity's reports. Each one is rebuilt by name as
            // ReportSettings, and its parameters are walked when it has any.
            foreach (ObjectReport or in o.Reports(null).Values)
            {
                try
                {
                    //Creamos reporte y recorremos caracteristicas
                    ReportSettings r = new ReportSettings(or.ReportName);
                    if (r.HasParameters)
                    {
                        TestReportParams(r);
                    }
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Test report error for " + or.ReportName, ex);
                }
            }
        }

        private void TestReportParams(ReportSettings r)
        {
            foreach (ObjectReportsParam op in r.Params.Values)
            {
                string s;
                try
                {
                    s = op.Name;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(r.ReportDescrip.ToUpper() + " " + op.Name, ex);
                }
                TestEntityDependencyProperties(op);

            }
        }
        #endregion

        #region TEST TEMPLATES
        private void TestTemplates(IEntity o)
        {
            // Reads DataViewName on every template; a getter that throws is reported with the
            // template's description.
            foreach (Template t in o.Configuration.Templates.Values)
            {
                string template;
                try
                {
                    template = t.DataViewName;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Test Template " + t.Description, ex);
                }
            }
        }
        #endregion


        // Comprueba si un objeto se puede Serializar
        private void IsObjectSerializable(Object Object, SerializationFormat SerializationFormat = SerializationFormat.Binary)
        {
            // Serializes the object into a throwaway memory stream; all that matters is whether
            // serialization completes. Any exception, including an unknown format, is rethrown
            // with the object's type name. The default Binary format uses MessagePack, and Xml
            // uses XmlSerializer.
            try
            {
                using (var stream = new MemoryStream())
                {
                    switch (SerializationFormat)
                    {
                        // XmlSerializer needs a public type with a public parameterless
                        // constructor, so CreateSerializer throws for types without one, which
                        // counts as not serializable.
                        case SerializationFormat.Xml:
                            XmlSerializer xmlSerializer;

                            xmlSerializer = new XmlSerializerFactory().CreateSerializer(Object.GetType());
                            xmlSerializer.Serialize(stream, Object);
                            break;
                        case SerializationFormat.Binary:

                            // The contractless resolver needs no attributes on the types. The
                            // brabeno connector, Calendar and ISite members are written
                            // through IgnoreFormatter, which skips them, because they are runtime
                            // services and not data. A failure anywhere else in the object graph
                            // fails the check.
                            IFormatterResolver avoidResolver = CompositeResolver.Create(
                                new IMessagePackFormatter[]
                                {
                                    new IgnoreFormatter<IDataManagerConnector>(),
                                    new IgnoreFormatter<System.Globalization.Calendar>(),
                                    new IgnoreFormatter<System.ComponentModel.ISite>()
                                },
                                new IFormatterResolver[]
                                {
                                    ContractlessStandardResolver.Instance
                                }
                            );
                            // The standard options are kept and only the resolver is swapped. The
                            // ignore formatters are therefore consulted before the contractless
                            // resolver for every type in the graph.
                            MessagePackSerializerOptions serializeOptions = MessagePackSerializerOptions.Standard.WithResolver(avoidResolver);
                            MessagePackSerializer.Serialize(stream, Object, serializeOptions);
                            break;
                        default:
                            // Any other enum value is rejected here, and the catch turns it into
                            // the same not-serializable error.
                            throw new InvalidOperationException("Invalid SerializationFormat");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("ERROR: Not serializable " + Object.GetType().Name, ex);
            }
        }



        #region TEST Master Tables
        /// <summary>
        /// Opens every master table listed in sysMasterTables: builds its schema as JSON, reads its
        /// settings and loads its data. The first table that throws ends the loop.
        /// </summary>
        [Fact]
        public void TestMasterTables()
        {
            //Controlamos que todas las tablas maestras se pueden abrir.
            var tables = new EntityCollection("sysMasterTables", _conftoken);
            string s;
            List<BaseCollection> lst;
            // The variable year holds the current table name, so the failure message names the
            // table that broke.
            string year="";
            try
            {
                foreach (EntityObject e in tables)
                {
                    year = e["Tablename"].ToString();
                    var mTable = new MasterTable(e["Tablename"].ToString(), _conftoken.UserSecurity);
                    s = mTable.GetSchema.ToJson();
                    MasterTable.MasterTableSettings settings = mTable.GetSettings;
                    lst = mTable.GetData();
                }
            }
            catch(Exception ex)
            {
                Assert.Fail(AsertFormatException(ex, string.Format("Error in TestMasterTables {0}", year)));
            }
        }
        #endregion


        #region TEST Master Tables INSERT UPDATE DELETE
        /// <summary>
        /// Runs delete, insert, update and delete in turn through MasterTable against the
        /// ContextVars master table, using one test row keyed by VarName.
        /// </summary>
        [Fact]
        public void TestMasterTableInsertUpdateDelete()
        {
            string tablename = "ContextVars";

            try
            {
                // The filter is built by concatenation to select the ContextVars definition;
                // tables[0] throws if no such row exists, and the catch reports that.
                var tables = new EntityCollection("sysMasterTables", "TableName='" + tablename + "'", _conftoken);
                var e = (EntityObject)tables[0];
                var mTable = new MasterTable(e["Tablename"].ToString(), _conftoken.UserSecurity);

                MasterTable.MasterTableProperties newProperties = new MasterTable.MasterTableProperties();
                MasterTable.MasterTableProperties updatedProperties = new MasterTable.MasterTableProperties();
                MasterTable.MasterTableProperties filterProperties = new MasterTable.MasterTableProperties();

                // The same VarName property object goes into both the new-row set and the filter
                // set, so every operation targets the row whose VarName is "xxx1". The update
                // writes the same VarSQL value that was inserted.
                MasterTable.MasterTableProperty p1 = new MasterTable.MasterTableProperty()
                {
                    name = "VarName",
                    Value = "xxx1"
                };
                newProperties.Add(p1.name, p1);
                filterProperties.Add(p1.name, p1);
                MasterTable.MasterTableProperty p2 = new MasterTable.MasterTableProperty()
                {
                    name = "VarSQL",
                    Value = "select * from contextVars where 1=0"
                };
                newProperties.Add(p2.name, p2);
                updatedProperties.Add(p2.name, p2);
                MasterTable.MasterTableProperty p3 = new MasterTable.MasterTableProperty()
                {
                    name = "ConnStringId",
                    Value = "ConfConnectionString"
                };
                newProperties.Add(p3.name, p3);
                var pks = new BaseCollection();
                // Deleting by the filter first removes any row with that VarName already in the
                // table, so the insert that follows does not meet an existing one.
                mTable.Delete(filterProperties);
                // The boolean results only decide whether a console line is written; a false
                // result does not fail the test, only an exception does.
                if (mTable.Insert(newProperties, ref pks))
                {
                    System.Console.WriteLine("Insert OK");
                }
                if(mTable.Update(filterProperties, updatedProperties, ref pks))
                {
                    System.Console.WriteLine("Update OK");
                }
                if(mTable.Delete(filterProperties))
                {
                    System.Console.WriteLine("Delete OK");
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(AsertFormatException(ex,string.Format("Error in Test I_U_D MasterTables {0}", tablename)));
            }

        }
        #endregion

        [Fact]
        public void TestImpersonate()
        {
            try
            {
                string impUser = "";
                Impersonate i = new Impersonate();
                // The lambda runs under the impersonation and records the operating-system user
                // name seen inside it.
                i.startImpersonation(() =>
                {
                    impUser = Environment.UserName;
                    return true;
                });
                // The comparison only runs when the ImpersonateEnabled setting is "true", compared
                // in lower case. Otherwise the test passes as long as startImpersonation does not
                // throw.
                if (Config.AppSettings.Contains("ImpersonateEnabled") && Config.AppSettings["ImpersonateEnabled"].Value.ToLower() == "true")
                {
                    var encrClass = new Encryption();
                    string impSettingUser = Config.AppSettings["ImpersonateUsername"].Value;
                    // The configured user name may be stored encrypted; it is decrypted only when
                    // IsEncrypted says so, and then compared ignoring case.
                    if (encrClass.IsEncrypted(impSettingUser))
                    {
                        impSettingUser = encrClass.DeCrypt(impSettingUser);
                    }
                    if (!string.Equals(impSettingUser, impUser, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException(string.Format("ImpersonateUser setting ({0}) and System Impersonate ({1}) user are different.", impSettingUser, impUser));
                    }
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(AsertFormatException(ex));
            }
        }

        [Fact]
        public void TestCronExpressions()
        {
            try
            {
                DataManager dataManager = new DataManager("ConfConnectionString");
                DataTable dt = dataManager.DataTable("select TriggerExpression, Descrip from Jobs_Triggers", null);
                StringBuilder stbMessage = new StringBuilder();
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        // Each trigger is named after its description with spaces replaced by
                        // underscores, for example "Daily backup" becomes "Daily_backup", and gets
                        // the group "Testing" and a one-minute window starting now. Any exception
                        // from CreateTrigger is collected instead of stopping the loop.
                        JobScheduler.CreateTrigger($"{row["Descrip"].ToString().Replace(" ", "_")}", "Testing", row["TriggerExpression"].ToString(), DateTime.Now, DateTime.Now.AddMinutes(1), true);
                    }
                    catch (Exception e)
                    {
                        if (FormatedExceptions)
                        {
                            stbMessage.AppendLine($"<li><b>{row["TriggerExpression"]}</b>{row["Descrip"]}. {e.Message}.</li>");
                        }
                        else
                        {
                            stbMessage.AppendLine($"[{row["TriggerExpression"]}] {row["Descrip"]}. {e.Message}.");
                        }
                    }
                }
                // Assert.Fail throws inside the try, so the catch below catches it and fails again
                // through AsertFormatException. The final message then begins "Error
                // TestCronExpressions Invalid Cron Expressions:".
                if (stbMessage.Length > 0)
                {
                    if (FormatedExceptions)
                        Assert.Fail("Invalid Cron Expressions: " + "<br/>" + "<ul>" + stbMessage + "</ul>");
                    else
                        Assert.Fail("Invalid Cron Expressions: " + "\n" + stbMessage);
                }

            }
            catch (Exception ex)
            {
                Assert.Fail(AsertFormatException(ex, "Error TestCronExpressions"));
            }
        }

        [Fact]
        public void TestEmbeddedProcesses()
        {
            var dataManager = new DataManager("ConfConnectionString");
            var stbMessage = new StringBuilder();
            var stbProcesses = new StringBuilder();
            try
            {
                // Only processes with the TypeId filtered here are compiled. Each process's code
                // goes to ProcessManager together with the path mapped from "~" and the token, and
                // each failure is collected.
                DataTable dt = dataManager.DataTable("select ProcessName, Code from Processes where TypeId=6", null);
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        ProcessManager.generateAssemblyFromCode(row["Code"].ToString(), _conftoken.MapBackPath("~"), _conftoken);
                    }
                    catch (Exception e)
                    {
                        if (FormatedExceptions)
                        {
                            stbMessage.AppendLine($"<li><b>Process Name: {row["ProcessName"]}</b>{e.Message}.</li>");
                        }
                        else
                        {
                            stbMessage.AppendLine($"[Process Name: {row["ProcessName"]}] {e.Message}.");
                        }
                    }
                }
                if (stbMessage.Length > 0)
                {
                    // This exception only signals that something failed; the catch builds the
                    // actual report from the collected per-process messages.
                    throw new InvalidOperationException("Error compiling process");
                }
            }
            catch (Exception ex)
            {
                if (FormatedExceptions)
                {
                    stbProcesses.Append("Error compiling process: " + "<br/>" + "<ul>" + stbMessage + "</ul>");
                }
                else
                {
                    stbProcesses.Append("Error compiling process: " + "\n" + stbMessage);
                }
                Assert.Fail(stbProcesses.ToString());
            }
            finally
            {
                dataManager.Close();
            }
        }

        [Fact]
        [TestCategory("ExcludeClient")]
        public void TestMissingTranslations()
        {
            var dataManager = new DataManager("ConfConnectionString");
            try
            {
                StringBuilder stbMessage = new StringBuilder();
                // Every active culture other than en-gb is checked.
                DataTable dtResult = dataManager.DataTable("Select CultureId From Cultures where active<>0 and cultureId<>'en-gb'", null);
                foreach (DataRow dr in dtResult.Rows)
                {
                    BaseCollection pars = new BaseCollection();
                    pars.Add("CultureId", dr["CultureId"].ToString());
                    pars.Add("Origin", 0);
                    DataTable dt = new DataTable();
                    // The stored procedure is called with the culture and an Origin of 0. Any row
                    // it returns counts as a pending translation, and the row count per culture
                    // goes into the report.
                    dataManager.ExecuteStoredResult("pNet_TestCultureEntries", pars, ref dt);
                    if (dt.Rows.Count > 0)
                    {
                        stbMessage.AppendLine($"{dt.Rows.Count} Pending Translations for culture: {dr["CultureId"]}");
                    }
                }
                // This Assert.Fail is caught by the catch below and reported again from its
                // message. In formatted mode that wraps the list in ul tags a second time.
                if (stbMessage.Length > 0)
                {
                    if (FormatedExceptions)
                    {
                        Assert.Fail("<ul>" + stbMessage.ToString() + "</ul>");
                    }
                    else
                    {
                        Assert.Fail(stbMessage.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                if (FormatedExceptions)
                {
                    Assert.Fail("<ul>" + ex.Message + "</ul>");
                }
                else
                {
                    Assert.Fail(ex.Message);
                }
            }
            finally
            {
                dataManager.Close();
            }
        }

        /// <summary>
        /// Checks object security on sysJob in two phases: first a role rule alone, then the role
        /// plus two faculty rules linked to user 1. User security is reloaded before each set of
        /// assertions, and the finally block deletes the rows again.
        /// </summary>
        [Fact]
        public void TestObjectSecurity()
        {
            // Fixed identifiers let the finally block find and delete exactly the rows this test
            // creates.
            string FacultyIdActive = "0000000xxxxxx000000";
            string FacultyIdInactive = "0000000yyyyyy000000";
            string testObjectName = "sysJob";
            string testRole = "admins";
            string testUser = "1";
            try
            {


                //creamos la definición de rol de seguridad de objetos y comprobamos
                EntityObject esr = new EntityObject("sysSecObjectRole", _conftoken);
                // The role rule for admins allows viewing only the UpdateNoticeBadge job and lists
                // only that job in collections. It allows edit and delete only for other jobs and
                // denies insert and print.
                esr["ObjectName"] = testObjectName;
                esr["RoleId"] = testRole;
                esr["Canview"] = true;
                esr["viewFilter"] = "JobName='UpdateNoticeBadge'";
                esr["CanviewCollection"] = true;
                esr["viewFilterCollection"] = "JobName='UpdateNoticeBadge'";
                esr["CanEdit"] = true;
                esr["EditFilter"] = "JobName<>'UpdateNoticeBadge'";
                esr["CanDelete"] = true;
                esr["DeleteFilter"] = "JobName<>'UpdateNoticeBadge'";
                esr["CanInsert"] = false;
                esr["CanPrint"] = false;
                if (!esr.Insert(true))
                {
                    // Assert.False(true) always fails; like every other assert in this try, it is
                    // caught below and reported again with its message.
                    Assert.False(true, "Role Object security insert Failed " + esr.LastException.Message);
                }

                // Security is reloaded after the rule is written, so the new rule is in place for
                // the loads that follow.
                _conftoken.UserSecurity.Reload();
                // The assertions expect the UpdateNoticeBadge job to be viewable but not updatable
                // or deletable, because the edit and delete filters exclude it, and not
                // insertable. The sysJobs collection must return exactly that one job.
                EntityObject e = new EntityObject(testObjectName, "JobName='UpdateNoticeBadge'", _conftoken);
                EntityCollection col = new EntityCollection(testObjectName + "s", _conftoken);
                Assert.True(e.CanView, "Role security test Failed: Can View");
                Assert.False(e.CanUpdate, "Role security test Failed: Can Update");
                Assert.False(e.CanInsert, "Role security test Failed: Can Insert");
                Assert.False(e.CanDelete, "Role security test Failed: Can Delete");
                Assert.Equal(1, col.Count);


                //creamos las faculties y las asignamos al user
                EntityObject eF = new EntityObject("sysFaculty", _conftoken);
                // Two faculties are created under the fixed ids and then both are linked to user 1
                // through sysUserFaculty.
                eF["FacultyId"] = FacultyIdActive;
                eF["Name"] = "TESTFACULTY";
                EntityObject eI = new EntityObject("sysFaculty", _conftoken);
                eI["FacultyId"] = FacultyIdInactive;
                eI["Name"] = "TESTFACULTY2";
                if (!eF.Insert(false) || !eI.Insert(false))
                {
                    // The || operator short-circuits, so eI is inserted only after eF succeeds.
                    Assert.False(true, "Faculty creation error: " + eF.LastException.Message);
                }


                eF = new EntityObject("sysUserFaculty", _conftoken);
                eF["FacultyId"] = FacultyIdActive;
                eF["UserId"] = testUser;
                eI = new EntityObject("sysUserFaculty", _conftoken);
                eI["FacultyId"] = FacultyIdInactive;
                eI["UserId"] = testUser;
                if (!eF.Insert(false) || !eI.Insert(false))
                {
                    Assert.False(true, "Faculty User creation error: " + eF.LastException.Message);
                }

                //creamos la definición de faculty de seguridad de objetos y comprobamos
                EntityObject ef = new EntityObject("sysSecObjectFaculty", _conftoken);
                // The first faculty rule grants view, edit and delete on UpdateNoticeBadge and
                // lists every other job in collections.
                ef["ObjectName"] = testObjectName;
                ef["FacultyId"] = FacultyIdActive;
                ef["Canview"] = true;
                ef["viewFilter"] = "JobName='UpdateNoticeBadge'";
                ef["CanviewCollection"] = true;
                ef["viewFilterCollection"] = "JobName<>'UpdateNoticeBadge'";
                ef["CanEdit"] = true;
                ef["EditFilter"] = "JobName='UpdateNoticeBadge'";
                ef["CanDelete"] = true;
                ef["DeleteFilter"] = "JobName='UpdateNoticeBadge'";
                ef["CanInsert"] = false;
                ef["CanPrint"] = false;
                if (!ef.Insert(true))
                {
                    Assert.False(true, "Faculty Object security insert Failed " + ef.LastException.Message);
                }
                ef = new EntityObject("sysSecObjectFaculty", _conftoken);
                // The second faculty rule denies single-record view but grants insert and print,
                // lists UpdateNoticeBadge in collections and allows editing other jobs.
                ef["ObjectName"] = testObjectName;
                ef["FacultyId"] = FacultyIdInactive;
                ef["Canview"] = false;
                ef["viewFilter"] = "";
                ef["CanviewCollection"] = true;
                ef["viewFilterCollection"] = "JobName='UpdateNoticeBadge'";
                ef["CanEdit"] = true;
                ef["EditFilter"] = "JobName<>'UpdateNoticeBadge'";
                ef["CanDelete"] = false;
                ef["CanInsert"] = true;
                ef["CanPrint"] = true;
                if (!ef.Insert(true))
                {
                    Assert.False(true, "Faculty Object security insert Failed " + ef.LastException.Message);
                }



                // After the reload, the assertions expect the role and faculty grants to combine.
                // Insert comes only from the second faculty, update and delete for this job only
                // from the first, and the collection must now return more than the single job the
                // role allowed.
                _conftoken.UserSecurity.Reload();
                e = new EntityObject(testObjectName, "JobName='UpdateNoticeBadge'", _conftoken);
                col = new EntityCollection(testObjectName + "s", _conftoken);
                Assert.True(e.CanView, "Faculty security test Failed: Can View");
                Assert.True(e.CanUpdate, "Faculty security test Failed: Can Update");
                Assert.True(e.CanInsert, "Faculty security test Failed: Can Insert");
                Assert.True(e.CanDelete, "Faculty security test Failed: Can Delete");
                Assert.True(col.Count > 1, "Faculty security test Failed: Collection List");

            }
            catch (Exception ex)
            {
                Assert.False(true, ex.Message);
            }
            finally
            {
                //borramos las faculties y roles y reseteamos caches
                DataManager dm = new DataManager("ConfConnectionString");
                // The finally runs whether or not the assertions passed, and deletes by the fixed
                // role, user, faculty and object values.
                dm.ExecuteSql($"delete from Security_Objects_Roles where RoleId='{testRole}' and objectname='{testObjectName}'");
                dm.ExecuteSql($"delete from Security_Objects_Users where UserId='{testUser}' and objectname='{testObjectName}'");
                dm.ExecuteSql($"delete from Security_Objects_Faculties where FacultyId='{FacultyIdActive}' and objectname='{testObjectName}'");
                dm.ExecuteSql($"delete from Security_Objects_Faculties where FacultyId='{FacultyIdInactive}' and objectname='{testObjectName}'");
                dm.ExecuteSql($"delete from ASpNetUsers_Faculties where FacultyId='{FacultyIdActive}' and UserId='{testUser}'");
                dm.ExecuteSql($"delete from ASpNetUsers_Faculties where FacultyId='{FacultyIdInactive}' and UserId='{testUser}'");
                dm.ExecuteSql("delete from ASpNetFaculties where FacultyId='" + FacultyIdActive + "'");
                dm.ExecuteSql("delete from ASpNetFaculties where FacultyId='" + FacultyIdInactive + "'");

                dm.Close();
                // MyCache and MySession are cleared after the rows are gone, so nothing built
                // during this test carries into later tests.
                MyCache.Clear();
                MySession.Clear();
            }


        }

    }
}
