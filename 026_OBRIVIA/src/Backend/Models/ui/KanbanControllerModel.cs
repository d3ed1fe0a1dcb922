/*
 * Describes the two kanban request shapes as plain property bags; GetKanbanColumn repeats every
 * GetKanban property and adds ColumnId to pick out a single column.
 */
using OBRIVIA.bradeVik;

namespace OBRIVIA.Backend.Models.ui
{
    public class KanbanControllerModel
    {
        public class GetKanban
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string? AdditionalWhere { get; set; }
            /// <summary>
            /// searchId and filterValues are camel-cased here, unlike SearchId and FilterValues in
            /// the list and planner shapes.
            /// </summary>
            public string searchId { get; set; }
            public filterHelper[] filterValues { get; set; }
        }

        public class GetKanbanColumn
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string? AdditionalWhere { get; set; }
            public string ColumnId { get; set; }
            public string searchId { get; set; }
            public filterHelper[] filterValues { get; set; }
        }
    }
}
