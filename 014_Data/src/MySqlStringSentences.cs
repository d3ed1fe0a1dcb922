public class MySqlStringSentences
{
    /// <summary>
    /// Every column of the current database's tables, with the same columns as the SQL Server
    /// query; the flags come as DECIMAL(1), which the typed-list conversion reads as booleans.
    /// </summary>
    public static string getDbSchema
    {
        get =>
        @"SELECT SC.TABLE_NAME AS TableName, SC.COLUMN_NAME AS ColumnName, SC.DATA_TYPE AS DataType,
                            CAST(SC.IS_NULLABLE = 'YES' AS DECIMAL(1)) AS CanBeNull,
                            CAST(EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE KCU
                                         WHERE KCU.TABLE_SCHEMA = SC.TABLE_SCHEMA AND KCU.TABLE_NAME = SC.TABLE_NAME
                                           AND KCU.COLUMN_NAME = SC.COLUMN_NAME AND KCU.REFERENCED_TABLE_NAME IS NOT NULL) AS DECIMAL(1)) AS IsForeignKey,
                            CAST(SC.COLUMN_KEY = 'PRI' AS DECIMAL(1)) AS IsPrimaryKey
                            FROM INFORMATION_SCHEMA.COLUMNS SC
                            WHERE SC.TABLE_SCHEMA = DATABASE()";
    }

    /// <summary>
    /// {0} is the table name and {1} the schema (the database), both as parameters; a blank schema
    /// is the current database.
    /// </summary>
    public static string getColumnsTable
    {
        get => @"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE table_name = {0} and table_schema = COALESCE(NULLIF({1}, ''), DATABASE())";
    }
}
