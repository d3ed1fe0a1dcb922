namespace OBRIVIA.Utilities.General
{
    /// <summary>
    /// Both members are settable and Value is untyped, so readers must cast it.
    /// </summary>
    public interface IKeyValuePairs
    {
        string Key { get; set; }
        object Value { get; set; }
    }
}
