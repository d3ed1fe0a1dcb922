// Stand-in for Crystal Reports' Report Application Server client (namespaces
// CrystalDecisions.ReportAppServer.*), which no registry serves here; only the members that
// 012_priveNix calls. No report is read and no database is reached: a client document holds no
// tables, a logon and added tables or links are kept nowhere, and a rowset's SQL statement is empty.
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
    public interface ISCDReportClientDocument
    {
        DatabaseController DatabaseController { get; }
        RowsetController RowsetController { get; }
        Database Database { get; }
    }

    internal class ReportClientDocument : ISCDReportClientDocument
    {
        public DatabaseController DatabaseController { get; } = new DatabaseController();
        public RowsetController RowsetController { get; } = new RowsetController();
        public Database Database { get; } = new Database();
    }
}

namespace CrystalDecisions.ReportAppServer.Controllers
{
    public class DatabaseController
    {
        public void LogonEx(string server, string database, string user, string password)
        {
        }

        public void AddTable(Table table, object relatedTableAliases)
        {
        }

        public void AddTableLink(TableLink tableLink)
        {
        }
    }

    public class RowsetController
    {
        public void GetSQLStatement(GroupPath groupPath, out string sqlStatement)
        {
            sqlStatement = "";
        }
    }
}

namespace CrystalDecisions.ReportAppServer.DataDefModel
{
    public class Database
    {
        public List<Table> Tables { get; } = new List<Table>();
    }

    public class Table
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public ConnectionInfo ConnectionInfo { get; set; }
        public Fields DataFields { get; set; }
    }

    public class CommandTable : Table
    {
        public string CommandText { get; set; }
    }

    public interface ISCRConnectionInfo
    {
        ConnectionInfo Clone(bool DeepClone);
    }

    public class ConnectionInfo : ISCRConnectionInfo
    {
        public ConnectionInfo Clone(bool DeepClone)
        {
            return new ConnectionInfo();
        }
    }

    public class Fields : List<object>
    {
    }

    public class TableLink
    {
        public string SourceTableAlias { get; set; }
        public string TargetTableAlias { get; set; }
        public CrTableJoinTypeEnum JoinType { get; set; }
        public List<string> SourceFieldNames { get; } = new List<string>();
        public List<string> TargetFieldNames { get; } = new List<string>();
    }

    public enum CrTableJoinTypeEnum
    {
        crTableJoinTypeEqualJoin
    }

    public class GroupPath
    {
    }
}
