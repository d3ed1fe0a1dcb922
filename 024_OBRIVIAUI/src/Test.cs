/*
 * Runs unit test methods from .NET assemblies registered in the configuration database, and lists
 * the test methods those assemblies contain. Both public methods first call LoadTests, which fills
 * a static cache of TestElement entries keyed by TestId from the stored procedure pNet_LoadTests.
 * GetTests loads each registered assembly by reflection and returns one TestResult per marked test
 * method. ExecuteTest loads one assembly, then runs its class initialization methods, the named
 * test and its class cleanup methods, and records pass or fail. Failures outside the test method
 * itself are rethrown as LocalizedException.
 */
using System;
using System.Collections.Generic;
using OBRIVIA.Utilities.General;
using OBRIVIA.Data;
using System.Data;
using System.Reflection;
using System.IO;
using OBRIVIA.Web;
using OBRIVIA.Exceptions;
namespace OBRIVIA.UI
{
    /// <summary>
    /// Class for run .Net C# tests in one Obrivia test in Obrivia UI
    /// </summary>
    public class Test
    {
        /// <summary>
        /// Shared cache of registered test assemblies, keyed by TestId; LoadTests fills it only
        /// while it is empty, and GetTests edits the Path of its entries in place.
        /// </summary>
        private static readonly BaseCollection TestsToRun= new BaseCollection();
        /// <summary>
        /// Held for the whole of ExecuteTest, so the initialization, test and cleanup of one run
        /// never overlap with another ExecuteTest call.
        /// </summary>
        private static object TestLock=new object();
        /// <summary>
        /// Execute one unit .Net C# test method
        /// </summary>
        public static TestResult ExecuteTest(string TestName, string ClassName, string TestId)
        {
            lock (TestLock)
            {
                try
                {
                    LoadTests();
                    // TestId picks the registration whose assembly path is used; ClassName and
                    // TestName then pick the type and method inside that assembly.
                    var TestToRun = ((TestElement)TestsToRun[TestId]);

                    TestResult testToRun = new TestResult() { TestName = TestName, TestClass = ClassName, TestId = TestId };
                    var testpath = GlobalVars.ConfToken.MapBackPath(TestToRun.Path);
                    Assembly tests = Assembly.LoadFrom(testpath);
                    Type classtotest = tests.GetType(ClassName); 
                    // Activator.CreateInstance(Type) needs a public parameterless constructor;
                    // this one instance is used only for the test method call.
                    object ObjectToTest = Activator.CreateInstance(classtotest);
                    // Attributes are matched by type name, ignoring case and namespace, so any
                    // framework's ClassInitializeAttribute counts; each public static method
                    // carrying it is invoked with one null argument, so it must take exactly one
                    // parameter.
                    foreach (MethodInfo method in classtotest.GetMethods(BindingFlags.Static | BindingFlags.Public))
                    {
                        foreach (var mattr in method.CustomAttributes)
                        {
                            if (mattr.AttributeType.Name.ToLower().Equals("classinitializeattribute"))
                            {
                                method.Invoke(null, new object[1]);
                                break;
                            }
                        }
                    }
                    MethodInfo methodinfo = classtotest.GetMethod(TestName);
                    try
                    {
                        // MethodInfo.Invoke wraps an exception thrown inside the test in a
                        // TargetInvocationException, which is why the inner exception's message is
                        // stored as LastError.
                        methodinfo.Invoke(ObjectToTest, null);
                        testToRun.Result = true;
                    }
                    catch (Exception ex)
                    {
                        testToRun.Result = false;
                        testToRun.LastError = ex.InnerException.Message;
                    }
                    // Cleanup runs after the test whether it passed or failed; matching
                    // ClassCleanupAttribute methods are invoked with no arguments.
                    foreach (MethodInfo method in classtotest.GetMethods(BindingFlags.Static | BindingFlags.Public))
                    {
                        foreach (var mattr in method.CustomAttributes)
                        {
                            if (mattr.AttributeType.Name.ToLower().Equals("classcleanupattribute"))
                            {
                                method.Invoke(null, null);
                                break;
                            }
                        }
                    }

                    return testToRun;
                }
                catch (Exception ex)
                {
                    // Reached when the assembly, type or method cannot be loaded or when an init
                    // or cleanup method throws; a failing test does not come here.
                    throw new LocalizedException(ex);
                }
            }
        }

        /// <summary>
        /// Get all test methods for running in C# with dll .Net 
        /// </summary>
        public static List<TestResult> GetTests()
        {
            // Result stays false on every returned entry, since nothing is run here.
            try
            {
                var toReturn = new List<TestResult>();
                LoadTests();
                var _ApplicationInfo = (IApplicationInfoProvider)ServiceProvider.GetService(typeof(IApplicationInfoProvider));

                foreach (TestElement TestToRun in TestsToRun.Values)
                {
                    // When the application folder has no bin subfolder, "/bin" is removed from the
                    // cached path itself, so ExecuteTest later maps the edited path too; for
                    // example "Tests/bin/My.Tests.dll" becomes "Tests/My.Tests.dll".
                    if (!Directory.Exists(Path.Combine(_ApplicationInfo.PhysicalPath, "bin")))
                    {
                        TestToRun.Path = TestToRun.Path.Replace("/bin", "");
                    }
                    var path = GlobalVars.ConfToken.MapBackPath(TestToRun.Path);
                    Assembly tests = Assembly.LoadFrom(path);

                    Type[] test = tests.GetTypes();

                    foreach (Type testa in test)
                    {
                        foreach (var item in testa.CustomAttributes)
                        {
                            if (item.AttributeType.Name == "CollectionAttribute")
                            {
                                break;
                            }
                        }

                        // GetMethods() returns all public methods, inherited ones included, so
                        // only the attribute checks below decide what is listed.
                        MethodInfo[] mattrInfo = testa.GetMethods();

                        foreach (MethodInfo methodInfo in mattrInfo)
                        {
                            // A method is listed when it carries an attribute named FactAttribute,
                            // unless the next loop finds an excluded category.
                            var add = false;
                            foreach (var mattr in methodInfo.CustomAttributes)
                            {
                                if (mattr.AttributeType.Name == "FactAttribute")
                                {
                                    add = true;
                                    break;
                                }
                                
                            }

                            // Compares the first constructor argument of each
                            // TestCategoryAttribute with ExcludeCategories as whole text: "Slow"
                            // removes [TestCategory("Slow")] methods, but "Slow,Db" removes only a
                            // category written exactly "Slow,Db".
                            foreach (var mattr in methodInfo.CustomAttributes)
                            {
                                if (mattr.AttributeType.Name == "TestCategoryAttribute")
                                {
                                    if (mattr.ConstructorArguments[0].Value.ToString() == TestToRun.ExcludeCategories)
                                    {
                                        add = false;
                                        break;
                                    }
                                }
                            }
                            
                            if (add)
                            {
                                TestResult result = new TestResult() { TestClass = testa.FullName, TestName = methodInfo.Name, TestTile = TestToRun.Title, TestId = TestToRun.TestId };
                                toReturn.Add(result);
                            }
                        }
                    }
                }

                return toReturn;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error in GetTests");
            }
        }

        /// <summary>
        /// Queries only while the cache is empty; a query that returns no rows leaves it empty, so
        /// the next call queries again.
        /// </summary>
        private static void LoadTests()
        {
            if (TestsToRun.Count == 0)
            {
                DataManager dataMgr = new DataManager(GlobalVars.ConfToken.ConfConnString,
                    GlobalVars.ConfToken.ConfDBType);
                try
                {
                    DataTable dt = new DataTable();
                    if (dataMgr.ExecuteStoredResult("pNet_LoadTests", new BaseCollection(), ref dt))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                TestElement te = new TestElement() { Title = dr["title"].ToString(), Path = dr["path"].ToString(), ExcludeCategories = dr["ExcludeCategories"].ToString(), TestId = dr["TestId"].ToString()};
                                TestsToRun.Add(te.TestId,te);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error loading tests");
                }
                finally
                {
                    if (dataMgr != null)
                    {
                        dataMgr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Class to represent each method test
        /// </summary>
        public class TestResult
        {
            /// <summary>
            /// Test passed
            /// </summary>
            public bool Result;
            /// <summary>
            /// Test Class
            /// </summary>
            public string TestClass;
            /// <summary>
            /// Test Name
            /// </summary>
            public string TestName;
            /// <summary>
            /// Last error in test
            /// </summary>
            public string LastError;
            /// <summary>
            /// Assembly Title
            /// </summary>
            public string TestTile;
            /// <summary>
            /// Test Id
            /// </summary>
            public string TestId;
        }

        /// <summary>
        /// Class to localize each .Net test element 
        /// </summary>
        class TestElement
        {
            public string TestId;
            public string Title;
            public string Path;
            public string ExcludeCategories;

        }
    }
}
