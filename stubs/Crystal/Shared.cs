// Stand-in for Crystal Reports' shared types (namespace CrystalDecisions.Shared), which no registry
// serves here; only the members that 012_priveNix calls. Plain holders of values: no engine reads
// them. A parameter asked for by name is added on first use as a string parameter, as the
// stand-in's Load reads no parameter definitions from the report file.
namespace CrystalDecisions.Shared
{
    public enum ExportFormatType
    {
        CrystalReport,
        WordForWindows,
        Excel,
        PortableDocFormat,
        ExcelRecord,
        ExcelWorkbook
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
    }

    public class ConnectionInfo
    {
        public DbConnectionAttributes Attributes { get; set; } = new DbConnectionAttributes();
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string ServerName { get; set; }
        public bool IntegratedSecurity { get; set; }
    }

    public class DbConnectionAttributes
    {
        public NameValuePairs2 Collection { get; } = new NameValuePairs2();
    }

    public class NameValuePairs2 : List<NameValuePair2>
    {
        public void Set(object name, object value)
        {
            NameValuePair2 pair = Find(p => Equals(p.Name, name));
            if (pair == null)
            {
                Add(new NameValuePair2 { Name = name, Value = value });
            }
            else
            {
                pair.Value = value;
            }
        }
    }

    public class NameValuePair2
    {
        public object Name { get; set; }
        public object Value { get; set; }
    }

    public enum ParameterValueKind
    {
        NumberParameter,
        CurrencyParameter,
        BooleanParameter,
        DateParameter,
        StringParameter,
        DateTimeParameter,
        TimeParameter
    }

    public class ParameterFields
    {
        private readonly Dictionary<string, ParameterField> _Fields = new Dictionary<string, ParameterField>(StringComparer.OrdinalIgnoreCase);

        public ParameterField this[string fieldName]
        {
            get
            {
                if (!_Fields.TryGetValue(fieldName, out ParameterField field))
                {
                    field = new ParameterField();
                    _Fields.Add(fieldName, field);
                }
                return field;
            }
        }
    }

    public class ParameterField
    {
        public ParameterValueKind ParameterValueType { get; set; } = ParameterValueKind.StringParameter;
        public ParameterValues CurrentValues { get; set; } = new ParameterValues();
    }

    public class ParameterValues : List<ParameterValue>
    {
    }

    public abstract class ParameterValue
    {
    }

    public class ParameterDiscreteValue : ParameterValue
    {
        public object Value { get; set; }
    }
}
