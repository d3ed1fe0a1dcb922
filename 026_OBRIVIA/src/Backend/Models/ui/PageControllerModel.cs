/*
 * Page-related request shapes as nested property bags. SavePageConfig is the only one that nests
 * another type: an array of ConfigModuleHelper entries, each holding a module name, layout
 * position, relation where string, order and tab settings.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class PageControllerModel
    {
        public class GetPageByName
        {
            public string? PageName { get; set; }
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
        }
        public class GetModuleManagerModules
        {
            public string PageName { get; set; }
        }
        public class GetHelpById
        {
            public string HelpId { get; set; }
            public string UserLang { get; set; }
        }

        /// <summary>
        /// IsClone is a bool, so it reads false unless set; GetPageObjectDefaults has the same
        /// first three properties without it.
        /// </summary>
        public class GetPageByObject
        {
            public string StrType { get; set; }
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public bool IsClone { get; set; }
        }
        public class GetPageObjectDefaults
        {
            public string StrType { get; set; }
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
        }

        public class GetPageTabModules
        {
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public string? ModuleName { get; set; }
        }

        public class SavePageConfig
        {
            public string? PageName { get; set; }
            public string? LayoutName { get; set; }
            public string? ObjectName { get; set; }
            public ConfigModuleHelper[]? Modules { get; set; }
        }
        /// <summary>
        /// SerializableAttribute marks the type for serializers that honor it; it adds no members
        /// and does not change the property set.
        /// </summary>
        [Serializable]
        public class ConfigModuleHelper
        {
            public string? ModuleName { get; set; }
            public string? LayoutPositionId { get; set; }
            public string? RelationWhere { get; set; }
            public int Order { get; set; }
            public string? TabName { get; set; }
            /// <summary>
            /// TabOrder is typed object while Order is an int, so the tab order may hold a number,
            /// a string or null without conversion here.
            /// </summary>
            public object? TabOrder { get; set; }
        }

        public class GetExternalAuth
        {
            public string? AppName { get; set; }
        }
        public class IsObserverModule
        {
            public string? UserId { get; set; }
            public string? ModuleName { get; set; }
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public bool RemoveElement { get; set; }
        }
    }
}
