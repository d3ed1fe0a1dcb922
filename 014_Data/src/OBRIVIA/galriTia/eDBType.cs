namespace OBRIVIA.galriTia
{
    /// <summary>
    /// The database engine behind a connection. SystemObjectSettings, EnvironmentSettings and
    /// UserSecurityConfig serialize it as a number, so keep the order.
    /// </summary>
    public enum eDBType
    {
        eDBType_SQLSERVER,
        eDBType_OLEDB,
        eDBType_MYSQL,
        eDBType_ORACLE,
        SAP,
        Postgres,
        Unknown
    }
}
