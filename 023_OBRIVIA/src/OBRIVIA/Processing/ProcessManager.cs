#region "Imports"

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Newtonsoft.Json.Linq;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;

#endregion

namespace OBRIVIA.Processing
{
    /// <summary>
    /// Runs a process of the configuration database, or the chain it heads, for an entity.
    /// The chain of a process is the chain of its BeforeExec process, then the process itself,
    /// then the chain of its AfterExec process. A step that leaves JSCode stops the chain there,
    /// and LastProcessName tells the caller where to go on from.
    /// </summary>
    public class ProcessManager
    {
        #region "Nested types"

        /// <summary>
        /// What a process hands back: its outcome, its messages and data, and the code the client
        /// runs afterwards.
        /// </summary>
        public class ProcessHelper
        {
            public bool Success { get; set; }

            // A field, as process methods hand it on by ref.
            public Exception LastException;

            [System.Text.Json.Serialization.JsonIgnore]
            [Newtonsoft.Json.JsonIgnore]
            public ConfToken ConfToken { get; set; }

            public string JSCode { get; set; }
            public BaseCollection Data { get; set; } = new BaseCollection();
            public string SuccessMessage { get; set; }
            public string WarningMessage { get; set; }
            public string LastProcessName { get; set; }
            public string LastAfterProcessName { get; set; }
        }

        /// <summary>
        /// The form that calls a load or change process: its values and what it is bound to.
        /// </summary>
        public class FormSender
        {
            public EntityObject Entity { get; set; }
            public EntityCollection Collection { get; set; }
            public KeyValuePairs[] Defaults { get; set; }
            public BaseCollection FormValues { get; set; }
            public string ObjectName { get; set; }
            public string ProcessName { get; set; }
            public string ReportName { get; set; }
            public string PropertyName { get; set; }
        }

        /// <summary>
        /// A change that a load, change or dependency process asks the form to make on one
        /// property. Each new value applies only when its change flag is set.
        /// </summary>
        public class FormAction
        {
            public string PropertyName { get; set; }
            public string TriggerPropertyName { get; set; }
            public bool changeSQL { get; set; }
            public string newSQL { get; set; }
            public List<BaseCollection> newSqlItems { get; set; }
            public bool changeValue { get; set; }
            public object newValue { get; set; }
            public bool changeEnabled { get; set; }
            public bool newEnabled { get; set; }
            public bool changeVisibility { get; set; }
            public bool newVisibility { get; set; }
            public bool changeClass { get; set; }
            public string newClass { get; set; }
            public bool changeRequired { get; set; }
            public bool newRequired { get; set; }
            public bool changeLabel { get; set; }
            public string newLabel { get; set; }
            public bool changeCustomProperty { get; set; }
            public ObjectProperty newCustomProperty { get; set; }
            public string JSCode { get; set; }
            public bool cascadeDependencies { get; set; }
            public List<DependencyError> dependencyErrors { get; set; } = new List<DependencyError>();
        }

        /// <summary>
        /// A change that a filter dependency asks the search form to make on one property.
        /// </summary>
        public class FilterAction
        {
            public string PropertyName { get; set; }
            public string ObjectName { get; set; }
            public bool changeSQL { get; set; }
            public string newSQL { get; set; }
            public List<BaseCollection> newSqlItems { get; set; }
        }

        /// <summary>
        /// Which rule of a dependency failed.
        /// </summary>
        public enum DependencyType
        {
            CustomProperty,
            SQLEnabled,
            Visible,
            Required,
            SQLComboSentence,
            SQLValue,
            SQLClass,
            SQLLabel
        }

        /// <summary>
        /// A dependency rule whose SQL failed, shown to administrators.
        /// </summary>
        public class DependencyError
        {
            public DependencyType Type { get; set; }
            public string LastExceptionMessage { get; set; }
            public string SqlSentence { get; set; }
        }

        /// <summary>
        /// A parameter that a process method or stored procedure takes.
        /// </summary>
        public class BasicParam
        {
            public string Name { get; set; }
            public string ParamType { get; set; }
            public string ControlType { get; set; }
        }

        #endregion

        #region "Fields"

        private string _ProcessName;
        private ConfToken _ConfToken;
        private ProcessConfig _Config;
        private List<string> _Chain;

        #endregion

        #region "Constructor"

        /// <summary>
        /// Loads the definition of the process. Without a token the current user's token is used.
        /// </summary>
        public ProcessManager(string ProcessName, ConfToken ConfToken = null)
        {
            _ProcessName = ProcessName;
            _ConfToken = ConfToken ?? OBRIVIA.Web.GlobalVars.ConfToken;
            _Config = new ProcessConfig(ProcessName);
        }

        #endregion

        #region "Properties"

        public ProcessConfig Config
        {
            get { return _Config; }
        }

        #endregion

        #region "Chain"

        /// <summary>
        /// The name of the step that follows the one given in this process's chain; the first
        /// step when none is given, and null after the last step or for a name not in the chain.
        /// </summary>
        public string getNextProcess(string ProcessName)
        {
            List<string> chain = _GetChain();

            if (Util.IsBlank(ProcessName))
            {
                return chain.FirstOrDefault();
            }

            int index = chain.FindIndex(p => p.Equals(ProcessName, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index + 1 >= chain.Count)
            {
                return null;
            }
            return chain[index + 1];
        }

        /// <summary>
        /// Runs the chain from the step after lastProcessName (from the first step when it is
        /// blank) to the end.
        /// </summary>
        public ProcessHelper runProcessChain(IEntity entity, KeyValuePairs[] processParams = null, string lastProcessName = null, bool ignoreSecurity = false, bool stopOnJSCode = true)
        {
            string processKey = getNextProcess(lastProcessName);
            if (!Util.IsBlank(lastProcessName) && Util.IsBlank(processKey))
            {
                return new ProcessHelper() { Success = true, ConfToken = _ConfToken };
            }
            return _RunChain(entity, processParams, processKey, null, ignoreSecurity, stopOnJSCode);
        }

        /// <summary>
        /// Runs the chain from the step processKey (from the first step when it is blank) up to,
        /// and not including, the step until (to the end when it is blank). It runs the steps
        /// around an object's own insert, update or delete, so their security is not checked again.
        /// </summary>
        public ProcessHelper runProcessChainFromUntil(IEntity entity, KeyValuePairs[] processParams = null, string processKey = null, string until = null)
        {
            return _RunChain(entity, processParams, processKey, until, true, true);
        }

        private ProcessHelper _RunChain(IEntity entity, KeyValuePairs[] processParams, string processKey, string until, bool ignoreSecurity, bool stopOnJSCode)
        {
            ProcessHelper Ret = new ProcessHelper() { Success = true, ConfToken = _ConfToken };
            List<string> chain = _GetChain();

            int start = 0;
            if (!Util.IsBlank(processKey))
            {
                start = chain.FindIndex(p => p.Equals(processKey, StringComparison.OrdinalIgnoreCase));
                if (start < 0)
                {
                    return Ret;
                }
            }

            for (int i = start; i < chain.Count; i++)
            {
                if (!Util.IsBlank(until) && chain[i].Equals(until, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                ProcessHelper Step;
                if (chain[i].Equals(_ProcessName, StringComparison.OrdinalIgnoreCase))
                {
                    Step = run(entity, ref processParams, ignoreSecurity);
                }
                else
                {
                    Step = new ProcessManager(chain[i], _ConfToken).run(entity, ref processParams, ignoreSecurity);
                }

                Ret.Success = Step.Success;
                Ret.LastException = Step.LastException;
                Ret.LastProcessName = chain[i];
                if (!Util.IsBlank(Step.JSCode))
                {
                    Ret.JSCode += Step.JSCode;
                }
                if (!Util.IsBlank(Step.SuccessMessage))
                {
                    Ret.SuccessMessage = Step.SuccessMessage;
                }
                if (!Util.IsBlank(Step.WarningMessage))
                {
                    Ret.WarningMessage = Step.WarningMessage;
                }
                if (Step.Data != null)
                {
                    foreach (KeyValuePair<string, object> item in Step.Data)
                    {
                        Ret.Data[item.Key] = item.Value;
                    }
                }

                if (!Ret.Success || (stopOnJSCode && !Util.IsBlank(Step.JSCode)))
                {
                    break;
                }
            }

            return Ret;
        }

        /// <summary>
        /// The steps of this process's chain, in running order. A process already in the chain is
        /// not added again.
        /// </summary>
        private List<string> _GetChain()
        {
            if (_Chain == null)
            {
                List<string> chain = new List<string>();
                _AddToChain(_ProcessName, _Config, chain);
                _Chain = chain;
            }
            return _Chain;
        }

        private static void _AddToChain(string ProcessName, ProcessConfig Config, List<string> Chain)
        {
            if (Util.IsBlank(ProcessName) || Chain.Exists(p => p.Equals(ProcessName, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            if (!Util.IsBlank(Config.BeforeExec))
            {
                _AddToChain(Config.BeforeExec, new ProcessConfig(Config.BeforeExec), Chain);
            }

            Chain.Add(ProcessName);

            if (!Util.IsBlank(Config.AfterExec))
            {
                _AddToChain(Config.AfterExec, new ProcessConfig(Config.AfterExec), Chain);
            }
        }

        #endregion

        #region "Run"

        /// <summary>
        /// Runs this process alone, for the entity and with no parameters.
        /// </summary>
        public ProcessHelper run(IEntity entity = null, bool ignoreSecurity = false)
        {
            KeyValuePairs[] processParams = null;
            return run(entity, ref processParams, ignoreSecurity);
        }

        /// <summary>
        /// Runs this process alone. Parameters are matched by name; the values that the process
        /// hands back through ref or output parameters are written back into them. Errors do
        /// not throw: they come back in Success and LastException.
        /// </summary>
        public ProcessHelper run(IEntity entity, ref KeyValuePairs[] processParams, bool ignoreSecurity = false)
        {
            ProcessHelper Ret = new ProcessHelper() { ConfToken = _ConfToken };
            DateTime start = DateTime.Now;

            try
            {
                if (Util.IsBlank(_Config.ProcessName))
                {
                    throw new LocalizedException("Process {0} not found", _ProcessName);
                }
                if (!ignoreSecurity)
                {
                    _CheckSecurity(entity);
                }

                Ret.Success = true;

                switch (_Config.TypeId)
                {
                    case eProcessType.Dllprocess:
                        _RunMethod(_GetProcessType(), entity, ref processParams, ref Ret);
                        break;

                    case eProcessType.CSharpEmbedded:
                        _RunMethod(generateAssemblyFromCode(_Config.Code, _ConfToken.MapBackPath("~"), _ConfToken).GetType(_Config.ClassName), entity, ref processParams, ref Ret);
                        break;

                    case eProcessType.StoredProcedure:
                        _RunStored(entity, ref processParams, Ret);
                        break;

                    case eProcessType.JavaScript:
                        Ret.JSCode = _Config.Code;
                        break;

                    case eProcessType.Standard:
                    case eProcessType.Workflow:
                        // The chain is all there is to run.
                        break;

                    default:
                        throw new LocalizedException("Process {0} of type {1} does not run on the server", _ProcessName, _Config.TypeId.ToString());
                }
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
            }

            if (!Ret.Success && Ret.LastException != null)
            {
                Sentinel.logProcessErrors(Ret.LastException, Sentinel.eErrorSeverity.Error, _Config.AuditableErrors, _ProcessName, _ParamsToCollection(processParams), entity?.Name, "", _Config.ConnStringId, _ConfToken?.UserSecurity.UserName, _ConfToken?.UserSecurity.UserId);
            }
            else if (_Config.Auditable > 0)
            {
                LogExternalAction(_ConfToken, start, DateTime.Now, "Process executed", _ProcessName, entity?.Name, "");
            }

            return Ret;
        }

        /// <summary>
        /// Runs the chain of a process for the object that objectName and objectWhere load.
        /// </summary>
        public static ProcessHelper execProcess(string processName, string objectName, string objectWhere, KeyValuePairs[] processParams, ConfToken confToken)
        {
            IEntity entity = null;
            if (!Util.IsBlank(objectName))
            {
                if (confToken.ObjectsConfiguration[objectName].IsCollection)
                {
                    entity = new EntityCollection(objectName, objectWhere ?? "", confToken);
                }
                else
                {
                    entity = new EntityObject(objectName, objectWhere ?? "", confToken);
                }
            }
            return new ProcessManager(processName, confToken).runProcessChain(entity, processParams);
        }

        private void _CheckSecurity(IEntity entity)
        {
            if (_Config.AdminOnly && !_ConfToken.UserSecurity.IsAdministrator)
            {
                throw new UnauthorizedAccessException(string.Format("Process {0} can only be run by administrators", _ProcessName));
            }
            if (entity != null && !_ConfToken.UserSecurity.CanRunProcess(_ConfToken.ObjectsConfiguration[entity.Name], _ProcessName))
            {
                throw new UnauthorizedAccessException(string.Format("You do not have permissions to run process {0}", _ProcessName));
            }
        }

        /// <summary>
        /// The class a Dllprocess names: looked for in this program first, then in the file the
        /// process names under the application root, as the load processes of the forms do.
        /// </summary>
        private Type _GetProcessType()
        {
            Type FnClass = typeof(ProcessManager).Assembly.GetType(_Config.ClassName);

            if (FnClass == null && !Util.IsBlank(_Config.File))
            {
                string f = _ConfToken.MapBackPath(_Config.File);
                if (!_Config.File.EndsWith(".dll"))
                {
                    f = f + ".dll";
                }
                if (!System.IO.File.Exists(f) & System.IO.File.Exists(f.Replace("/bin", "")))
                {
                    f = f.Replace("/bin", "");
                }
                if (System.IO.File.Exists(f))
                {
                    FnClass = Assembly.LoadFrom(f).GetType(_Config.ClassName);
                }
            }

            if (FnClass == null)
            {
                throw new LocalizedException("Load Process: Class Name {0} Not found ", _Config.ClassName);
            }
            return FnClass;
        }

        private MethodInfo _GetProcessMethod(Type FnClass)
        {
            MethodInfo[] methods = FnClass.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Where(m => m.Name == _Config.MethodName).ToArray();
            MethodInfo FnMethod = methods.FirstOrDefault(m => m.GetParameters().Any(p => _ElementType(p.ParameterType) == typeof(ProcessHelper))) ?? methods.FirstOrDefault();

            if (FnMethod == null)
            {
                throw new LocalizedException("Load Process: Method {0} not found or declared as private ", _Config.MethodName);
            }
            return FnMethod;
        }

        /// <summary>
        /// Calls the process method. The entity goes to the parameter that takes an entity (or is
        /// named Entity), the helper to the ProcessHelper one, and every other parameter gets the
        /// process parameter of its name, else its default. A method that returns false having
        /// set LastException has failed; a value other than a bool is handed back in Data["Result"].
        /// </summary>
        private void _RunMethod(Type FnClass, IEntity entity, ref KeyValuePairs[] processParams, ref ProcessHelper Ret)
        {
            MethodInfo FnMethod = _GetProcessMethod(FnClass);
            ParameterInfo[] pars = FnMethod.GetParameters();
            object[] args = new object[pars.Length];
            bool entityPassed = false;

            for (int i = 0; i < pars.Length; i++)
            {
                Type t = _ElementType(pars[i].ParameterType);
                KeyValuePairs kv = _FindParam(processParams, pars[i].Name);

                if (t == typeof(ProcessHelper))
                {
                    args[i] = Ret;
                }
                else if (kv != null)
                {
                    args[i] = _ConvertValue(kv.Value, t);
                }
                else if (!entityPassed && (typeof(IEntity).IsAssignableFrom(t) || pars[i].Name.Equals("Entity", StringComparison.OrdinalIgnoreCase)))
                {
                    args[i] = entity == null || t.IsInstanceOfType(entity) ? entity : null;
                    entityPassed = true;
                }
                else if (pars[i].HasDefaultValue)
                {
                    args[i] = pars[i].DefaultValue;
                }
                else
                {
                    args[i] = t.IsValueType ? Activator.CreateInstance(t) : null;
                }
            }

            object target = FnMethod.IsStatic ? null : Activator.CreateInstance(FnClass);
            object result = FnMethod.Invoke(target, args);

            for (int i = 0; i < pars.Length; i++)
            {
                if (pars[i].ParameterType.IsByRef)
                {
                    if (_ElementType(pars[i].ParameterType) == typeof(ProcessHelper))
                    {
                        Ret = (ProcessHelper)args[i] ?? Ret;
                    }
                    else
                    {
                        KeyValuePairs kv = _FindParam(processParams, pars[i].Name);
                        if (kv != null)
                        {
                            kv.Value = args[i];
                        }
                    }
                }
            }

            if (result is bool)
            {
                if (!(bool)result && Ret.LastException != null)
                {
                    Ret.Success = false;
                }
            }
            else if (result != null)
            {
                if (Ret.Data == null)
                {
                    Ret.Data = new BaseCollection();
                }
                Ret.Data["Result"] = result;
            }
        }

        /// <summary>
        /// Calls the stored procedure of the process. Its parameters are taken by name from the
        /// entity's properties and then from the process parameters; the output values go back
        /// into the process parameters, and the result sets into Data under ReturnTableNames.
        /// </summary>
        private void _RunStored(IEntity entity, ref KeyValuePairs[] processParams, ProcessHelper Ret)
        {
            DataManager DataM = new DataManager(_ConfToken.UserSecurity.ConnectionStrings[_Config.ConnStringId]);
            BaseCollection Parameters = new BaseCollection();

            if (entity is EntityObject eo)
            {
                foreach (string name in _ConfToken.ObjectsConfiguration[entity.Name].Properties.Keys)
                {
                    Parameters[name] = eo[name];
                }
            }
            if (processParams != null)
            {
                foreach (KeyValuePairs kv in processParams)
                {
                    Parameters[kv.Key] = kv.Value ?? DBNull.Value;
                }
            }

            try
            {
                if (Util.IsBlank(_Config.ReturnTableNames))
                {
                    if (!DataM.ExecuteStored(_Config.StoredName, Parameters))
                    {
                        throw DataM.LastException;
                    }
                }
                else
                {
                    DataSet ResultSet = new DataSet();
                    if (!DataM.ExecuteStoredResult(_Config.StoredName, Parameters, ref ResultSet, _Config.ReturnTableNames))
                    {
                        throw DataM.LastException;
                    }
                    foreach (DataTable dt in ResultSet.Tables)
                    {
                        Ret.Data[dt.TableName] = Utilities.SQL.SQLUtilities.DataTableToList(dt, _ConfToken);
                    }
                }
            }
            finally
            {
                DataM.Close();
            }

            if (processParams != null)
            {
                foreach (KeyValuePairs kv in processParams)
                {
                    kv.Value = Parameters[kv.Key];
                }
            }
        }

        #endregion

        #region "Parameters"

        /// <summary>
        /// Fills ParamList with the parameters that the process's method or stored procedure
        /// takes, keyed by name. False for a process of any other type.
        /// </summary>
        public bool GetParamList(BaseCollection ParamList, string RootPath)
        {
            switch (_Config.TypeId)
            {
                case eProcessType.Dllprocess:
                case eProcessType.CSharpEmbedded:
                    Type FnClass = _Config.TypeId == eProcessType.Dllprocess ? _GetProcessType() : generateAssemblyFromCode(_Config.Code, RootPath, _ConfToken).GetType(_Config.ClassName);
                    foreach (ParameterInfo p in _GetProcessMethod(FnClass).GetParameters())
                    {
                        Type t = _ElementType(p.ParameterType);
                        if (t == typeof(ProcessHelper) || typeof(IEntity).IsAssignableFrom(t) || p.Name.Equals("Entity", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        Type u = Nullable.GetUnderlyingType(t) ?? t;
                        ParamList[p.Name] = new BasicParam() { Name = p.Name, ParamType = u.Name, ControlType = _GetControlFromType(u) };
                    }
                    return true;

                case eProcessType.StoredProcedure:
                    DataManager DataM = new DataManager(_ConfToken.UserSecurity.ConnectionStrings[_Config.ConnStringId]);
                    try
                    {
                        BaseCollection StoredParams = new BaseCollection();
                        DataM.Stored_GetInputParams(_Config.StoredName, ref StoredParams);
                        foreach (KeyValuePair<string, object> item in StoredParams)
                        {
                            DbType dbType = ((System.Data.Common.DbParameter)item.Value).DbType;
                            ParamList[item.Key] = new BasicParam() { Name = item.Key, ParamType = dbType.ToString(), ControlType = _GetControlFromDbType(dbType) };
                        }
                    }
                    finally
                    {
                        DataM.Close();
                    }
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The control a parameter of this type is edited with; the reverse of the type that
        /// ProcessConfig gives each control.
        /// </summary>
        private static string _GetControlFromType(Type t)
        {
            if (t == typeof(bool)) return "check";
            if (t == typeof(DateTime)) return "date";
            if (t == typeof(decimal) || t == typeof(double) || t == typeof(float)) return "decimal";
            if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)) return "number";
            return "text";
        }

        private static string _GetControlFromDbType(DbType t)
        {
            switch (t)
            {
                case DbType.Boolean: return "check";
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset: return "date";
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.Currency:
                case DbType.VarNumeric: return "decimal";
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.Byte: return "number";
                default: return "text";
            }
        }

        private static Type _ElementType(Type t)
        {
            return t.IsByRef ? t.GetElementType() : t;
        }

        private static KeyValuePairs _FindParam(KeyValuePairs[] processParams, string Name)
        {
            return processParams?.FirstOrDefault(kv => kv != null && Name.Equals(kv.Key, StringComparison.OrdinalIgnoreCase));
        }

        private static BaseCollection _ParamsToCollection(KeyValuePairs[] processParams)
        {
            BaseCollection col = new BaseCollection();
            if (processParams != null)
            {
                foreach (KeyValuePairs kv in processParams)
                {
                    col[kv.Key] = kv.Value;
                }
            }
            return col;
        }

        private static object _ConvertValue(object Value, Type t)
        {
            Type u = Nullable.GetUnderlyingType(t) ?? t;

            if (Value == null || Value == DBNull.Value || (Value is string && Util.IsBlank(Value) && u != typeof(string)))
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t.IsInstanceOfType(Value))
            {
                return Value;
            }
            if (Value is JToken token)
            {
                return token.ToObject(t);
            }
            if (u == typeof(Guid))
            {
                return Guid.Parse(Value.ToString());
            }
            if (u.IsEnum)
            {
                return Enum.Parse(u, Value.ToString(), true);
            }
            if (u == typeof(bool))
            {
                return Util.ConvertToBoolean(Value);
            }
            return Convert.ChangeType(Value, u, CultureInfo.InvariantCulture);
        }

        #endregion

        #region "Embedded code"

        /// <summary>
        /// Compiles the C# code of an embedded process into an assembly under bin/Embedded of the
        /// application root, named after the code's hash so the same code is compiled once, and
        /// loads it. Compile errors throw.
        /// </summary>
        public static Assembly generateAssemblyFromCode(string Code, string RootPath, ConfToken ConfToken)
        {
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Code ?? "")));
            string folder = System.IO.Path.Combine(RootPath, "bin", "Embedded");
            string file = System.IO.Path.Combine(folder, "Process_" + hash + ".dll");

            if (!System.IO.File.Exists(file))
            {
                IEnumerable<MetadataReference> references = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic && !Util.IsBlank(a.Location))
                    .Select(a => MetadataReference.CreateFromFile(a.Location));

                CSharpCompilation compilation = CSharpCompilation.Create("Process_" + hash,
                    new[] { CSharpSyntaxTree.ParseText(Code ?? "") },
                    references,
                    new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

                System.IO.Directory.CreateDirectory(folder);
                EmitResult result;
                using (System.IO.FileStream fs = System.IO.File.Create(file))
                {
                    result = compilation.Emit(fs);
                }

                if (!result.Success)
                {
                    System.IO.File.Delete(file);
                    throw new LocalizedException("Error compiling process code: {0}", string.Join(System.Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.ToString())));
                }
            }

            return Assembly.LoadFrom(file);
        }

        #endregion

        #region "Log"

        /// <summary>
        /// Writes into the configuration database's action log a change made outside a process
        /// run, with the user of the token and when it started and ended. A failure to log is not
        /// passed on.
        /// </summary>
        public static void LogExternalAction(ConfToken ConfToken, DateTime StartDate, DateTime EndDate, string Message, string ProcessName, string ObjectName, string ObjectWhere)
        {
            try
            {
                DataManager db = new DataManager("ConfConnectionString", false, null, null, null);
                BaseCollection lParams = new BaseCollection();
                lParams.Add("UserId", ConfToken.UserSecurity.UserId);
                lParams.Add("UserName", ConfToken.UserSecurity.UserName);
                lParams.Add("StartDate", StartDate);
                lParams.Add("EndDate", EndDate);
                lParams.Add("Message", Message);
                lParams.Add("ProcessName", ProcessName ?? "");
                lParams.Add("ObjectName", ObjectName ?? "");
                lParams.Add("ObjectWhere", ObjectWhere ?? "");
                db.ExecuteStored("pNet_LogAction", lParams);
                db.Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
