/*
 * Planner request shapes. GetPlanner gathers the object, page, filters, initial date and mode,
 * time mode and optional defaults in one call. GetCellCards and GetDraggableCards each address a
 * smaller part, by mode and cell or by mode card and group filter.
 */
using OBRIVIA.bradeVik;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class PlannerControllerModel
    {
        public class GetPlanner
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
            public string AdditionalWhere { get; set; }
            public string GroupsFilter { get; set; }
            public string DraggableFilter { get; set; }
            /// <summary>
            /// PlannerInitDate, PlannerInitMode and TimeMode are plain strings, so no date or enum
            /// parsing happens in this class.
            /// </summary>
            public string PlannerInitDate { get; set; }
            public string PlannerInitMode { get; set; }
            public filterHelper[] FilterValues { get; set; }
            public string SearchId { get; set; }
            public string TimeMode { get; set; }
            public KeyValuePairs[]? Defaults { get; set; }
        }
        public class GetCellCards
        {
            public string PlannerModeId { get; set; }
            public string CellDay { get; set; }
            public string CellRowId { get; set; }
        }
        public class GetDraggableCards
        {
            public string ModeCardId { get; set; }
            public string GroupFilter { get; set; }
            public KeyValuePairs[]? Defaults { get; set; }
        }
    }
}
