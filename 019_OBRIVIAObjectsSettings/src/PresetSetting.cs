/*
 * Serializable record holding a preset's names, title, icon and class strings, and its order.
 */
using System;

namespace OBRIVIA.Objects.Settings;

[Serializable]
public class PresetSetting
{
    public string PresetName;
    public string ObjectName;
    public string Title;
    public string IconName;
    public string IconClass;
    public string TitleClass;
    public int Order;
}
