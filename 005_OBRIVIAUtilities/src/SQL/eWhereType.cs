namespace OBRIVIA.Utilities.SQL
{
    /// <summary>
    /// How a where clause names its fields: Table prefixes them with the table name; ForNavigation
    /// also brackets them.
    /// </summary>
    public enum eWhereType
    {
        Table,
        ForNavigation
    }
}
