/// <summary>
/// The application's settings, by name (Config.Settings).
/// </summary>
public interface ISettings
{
    ISetting this[string SettingName] { get; }
    bool Contains(string SettingName);
    bool ContainsKey(string SettingName);
}

/// <summary>
/// One setting row (Config.Setting).
/// </summary>
public interface ISetting
{
    string SettingName { get; set; }
    string Value { get; set; }
}
