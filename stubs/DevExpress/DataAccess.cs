// Stand-in for DevExpress DataAccess (DevExpress.DataAccess.Sql, .ConnectionParameters), which
// no registry serves here. Queries only carry their name, parameters and SQL text, and a data
// source its connection name and queries. No data-access engine is
// rebuilt: SqlDataConnection keeps its name, and GetDBSchema throws
// NotSupportedException, because nothing here reads a database schema.
using DevExpress.DataAccess.ConnectionParameters;

namespace DevExpress.DataAccess.ConnectionParameters
{
    public class CustomStringConnectionParameters
    {
        public CustomStringConnectionParameters(string connectionString)
        {
        }
    }
}

namespace DevExpress.DataAccess.Sql
{
    public enum SchemaLoadingMode
    {
        Complete
    }

    public class DBSchema
    {
        public object[] Tables { get; }
        public object[] Views { get; }
        public object[] StoredProcedures { get; }
    }

    public class SqlDataConnection
    {
        public SqlDataConnection(string name, CustomStringConnectionParameters connectionParameters)
        {
            Name = name;
        }

        public string Name { get; }

        public DBSchema GetDBSchema(bool loadColumns, SchemaLoadingMode mode)
        {
            throw new NotSupportedException("No DevExpress data-access engine is available in this build to read the schema of " + Name + ".");
        }
    }

    public class QueryParameter
    {
        public QueryParameter(string name, Type type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; set; }
        public Type Type { get; set; }
        public object Value { get; set; }
    }

    public class SqlQuery
    {
        public string Name { get; set; }
        public List<QueryParameter> Parameters { get; } = new List<QueryParameter>();
    }

    public class CustomSqlQuery : SqlQuery
    {
        public string Sql { get; set; }
    }

    public class SqlDataSource
    {
        public string ConnectionName { get; set; }
        public List<SqlQuery> Queries { get; } = new List<SqlQuery>();
    }
}
