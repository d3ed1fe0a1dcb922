/*
 * Serializable data holders that describe a page, the modules placed on it, and the events tied to
 * those modules. A Page owns a PageModules collection, and each PageModule owns a ModuleEvents
 * collection; both are created empty along with their owner.
 */
using OBRIVIA.Utilities.General;
using System;
using System.Collections;

namespace OBRIVIA.Environment
{
    [Serializable]
    public class Page
    {
        public string PageName;
        public ePageType Type;
        public string ObjectName;
        public string InterfaceName;
        public string LayoutName;
        public string Name;
        public string IconCssClass;
        public string IconName;
        public string Descrip;
        public string OriginalDescrip;
        public string UrlRewrite;
        public string Script;
        public bool ScriptActive;
        public string Style;
        public bool Generic;
        public Int32 RefreshInterval;
        public string LayoutTemplate;
        public string BodyCssClass;
        public string PageWindowDescrip;
        /// <summary>
        /// Computed from Type through StringEnum on every read, so it always matches the current
        /// Type.
        /// </summary>
        public string StrType
        {
            get
            {
                return StringEnum.GetStringValue(Type);
            }
        }
        /// <summary>
        /// Initialised inline, so a new Page always has a collection to add modules to.
        /// </summary>
        public PageModules Modules = new PageModules();
    }

    [Serializable]
    public class PageModule
    {
        public string PageName;
        public string ModuleName;
        public string LayoutPositionId;
        public string RelationWhere;
        public string ContainerTemplate;
        public string WebComponent;
        public string ContainerClass;
        public string Title;
        public bool CanCollapse;
        public bool CanEnlarge;
        public bool CanRefresh;
        public string IconName;
        public string IconClass;
        public string IconImage;
        public string Params;
        public Int32 Order;
        public string HeaderClass;
        public string ModuleClass;
        public string JSAfterLoad;
        /// <summary>
        /// Created empty with each PageModule, so events can be added without a null check.
        /// </summary>
        public ModuleEvents Events = new ModuleEvents();
        /// <summary>
        /// Defaults to true, so a module counts as active unless it is explicitly switched off.
        /// </summary>
        public bool Active = true;
        public string TabName;
        public string SQLEnabled;
        public string ConnStringID;
        public bool ManualInit;
        public int TabOrder;
        public bool ShowWhenNew;
        public bool InitHidden;
        public string ModuleObjectName;
        public BaseCollection ObjectDefaults;
        public string PresetName;
        public string PresetText;
        public string PresetIcon;
        public bool RemovePreset;
        public string HTMLInit;
        public bool ModuleViewers;
        public ArrayList PropsEventDependant;
        public string Skeleton;
    }

    /// <summary>
    /// Has no members of its own; all keyed storage comes from ClassCollection.
    /// </summary>
    [Serializable]
    public class PageModules : OBRIVIA.Utilities.General.ClassCollection<PageModule>
    {

    }

    /// <summary>
    /// Plain data for one event a module on a page reacts to, with the filters that narrow it.
    /// </summary>
    [Serializable]
    public class ModuleEvent
    {
        public string PageName;
        public string ModuleName;
        public string ModuleEventId;
        public string EventClass;
        public string EventType;
        public string EventAction;
        public string ProcessName;
        public string ObjectFilter;
        public string PropertyFilter;
        public string ProcessFilter;
        public string ModuleFilter;
        public string PageFilter;
        public string MethodFilter;

        public ModuleEvent()
        {
        }
    }

    [Serializable]
    public class ModuleEvents : OBRIVIA.Utilities.General.ClassCollection<ModuleEvent>
    {
        public ModuleEvents()
        {

        }
    }
}
