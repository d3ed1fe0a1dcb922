/*
 * GetTimeline declares page, module and object names as non-nullable, while the where string,
 * SearchId and FilterValues array are nullable and may be omitted.
 */
using OBRIVIA.bradeVik;

namespace OBRIVIA.Backend.Models.ui
{
    public class TimelineControllerModel
    {
        public class GetTimeline
        {
            public string PageName { get; set; }
            public string ModuleName { get; set; }
            public string ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public string? SearchId { get; set; }
            public filterHelper[]? FilterValues { get; set; }
        }
    }
}
