/*
 * GetSchedulerViewConfig carries the object, range and filter for a scheduler view, together with
 * an optional array of SchedulerConfigResult entries. Each entry describes one object and view
 * with its fields, permission flags, icon, key list, page type, target and optional OnClickJS and
 * OnClickDayJS strings.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class SchedulerViewControllerModel
    {
        public class GetSchedulerConfig
        {
            public string ModuleName { get; set; }
        }

        public class GetSchedulerViewConfig
        {
            /// <summary>
            /// The object name is ObjName here but ObjectName inside SchedulerConfigResult.
            /// </summary>
            public string ObjName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string Start { get; set; }
            public string End { get; set; }
            public string AdditionalWhere { get; set; }
            public SchedulerConfigResult[]? SchedulerConfig { get; set; }
        }

        [Serializable]
        public class SchedulerConfigResult
        {
            public string ObjectName { get; set; }
            public string ViewName { get; set; }
            public string StartDateField { get; set; }
            public string ColorField { get; set; }
            public string DescripTemplate { get; set; }
            /// <summary>
            /// CanView, CanEdit and CanInsert are plain bools and read false unless set.
            /// </summary>
            public bool CanView { get; set; }
            public bool CanEdit { get; set; }
            public bool CanInsert { get; set; }
            public string Icon { get; set; }
            public string Table { get; set; }
            public List<string> Key { get; set; }
            public string PageType { get; set; }
            public string Target { get; set; }
            public string? OnClickJS { get; set; }
            public string? OnClickDayJS { get; set; }
        }
    }
}
