/*
 * Oracle SQL templates for reading table and column metadata, listing a schema's tables and views,
 * and dropping a procedure by name. SqlResources fills the {0} and {1} placeholders with
 * string.Format. getDbSchema has no placeholders and is returned as is.
 */
using System.Linq;

public class OracleStringSentences
{
    /// <summary>
    /// One row per column of tables outside the listed system owners and tablespaces, with
    /// CanBeNull, IsForeignKey and IsPrimaryKey as 0/1 numbers. Key flags come from USER_ views, so
    /// only constraints of the connected user mark columns. DISTINCT keeps a column in several
    /// foreign keys to one row.
    /// </summary>
    public static string getDbSchema
    {
        get =>
        @"SELECT SC.TABLE_NAME AS TableName,SC.COLUMN_NAME AS ColumnName, SC.DATA_TYPE AS DataType,
                            CASE WHEN SC.NULLABLE = 'N' THEN 0 ELSE 1 END AS CanBeNull,
                            CASE WHEN FK.COLUMN_NAME IS NULL THEN 0 ELSE 1 END AS IsForeignKey,
                            CASE WHEN PK.COLUMN_NAME IS NULL THEN 0 ELSE 1 END AS IsPrimaryKey
                            FROM ALL_TAB_COLUMNS SC INNER JOIN ALL_TABLES ""AT"" on SC.TABLE_NAME = AT.TABLE_NAME AND SC.OWNER = AT.OWNER
                            LEFT JOIN (
                                SELECT DISTINCT KCU.COLUMN_NAME, KCU.TABLE_NAME
                                    FROM USER_CONS_COLUMNS KCU
                                    INNER JOIN USER_CONSTRAINTS RC ON KCU.CONSTRAINT_NAME = RC.CONSTRAINT_NAME
                                    WHERE RC.CONSTRAINT_TYPE = 'R'
                            ) FK ON FK.TABLE_NAME = SC.TABLE_NAME AND SC.COLUMN_NAME = FK.COLUMN_NAME
                            LEFT JOIN (
                                SELECT c.COLUMN_NAME, c.TABLE_NAME
                                    FROM USER_CONS_COLUMNS c
                                    INNER JOIN USER_CONSTRAINTS tc ON tc.CONSTRAINT_NAME = c.CONSTRAINT_NAME
                                    WHERE tc.CONSTRAINT_TYPE = 'P'
                            ) PK ON PK.TABLE_NAME = SC.TABLE_NAME AND SC.COLUMN_NAME = PK.COLUMN_NAME
                            WHERE AT.OWNER not in ('SYS','SYSTEM','ORDSYS','ORDDATA') AND AT.TABLESPACE_NAME NOT IN ('SYSTEM','SYSAUX')";
    }

    public static string getColumnsTable
    {
        // {0} is the table name and {1} the owner, both inside quotes and matched exactly, so
        // unquoted Oracle names must be passed in upper case.
        get => @"SELECT SC.COLUMN_NAME FROM ALL_TAB_COLUMNS SC WHERE SC.TABLE_NAME = '{0}' AND SC.OWNER = '{1}'";
    }

    public static string dropStoredProcedure
    {
        // Counts procedures named {0} across every visible owner and drops only when the count is
        // exactly 1; with zero or several matches nothing happens. Both {0} occurrences get the
        // same value.
        get => @"DECLARE 
                        PROCEDURE_EXIST NUMBER := 0;
                    BEGIN
                        SELECT COUNT(OBJECT_NAME) INTO PROCEDURE_EXIST FROM ALL_PROCEDURES WHERE OBJECT_NAME='{0}';
                        IF PROCEDURE_EXIST = 1 THEN 
                           EXECUTE IMMEDIATE 'DROP PROCEDURE {0}';
                        END IF;
                    END;";
    }

    public static string getDataTables
    {
        // Unites tables and views, tagging each with an icon CSS class, then keeps owner {0}
        // sorted by name; UNION also removes duplicate rows.
        get => @"SELECT TABLE_NAME as ""table_name"", OWNER,""IconClass"" FROM 
                        (SELECT TABLE_NAME, OWNER,'fa fa-table' as ""IconClass"" FROM all_tables 
                         WHERE owner NOT IN ('SYS','SYSTEM','ORDSYS','ORDDATA') AND TABLESPACE_NAME NOT IN ('SYSTEM','SYSAUX')
                            UNION
                         SELECT VIEW_NAME as ""TABLE_NAME"", OWNER,'flx-icon icon-views' AS IconClass from all_views 
                         WHERE owner NOT IN ('SYS','SYSTEM','DBSNMP','CTXSYS','AUDSYS','DVSYS','GSMADMIN_INTERNAL','ORDDATA','MDSYS','OLAPSYS','LBACSYS','XDB','WMSYS','ORDSYS')
                        ) WHERE owner = '{0}' ORDER BY TABLE_NAME";
    }
}
