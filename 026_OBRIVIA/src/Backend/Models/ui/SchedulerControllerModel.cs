/*
 * Scheduler request shapes. GetSchedulerResult names an object and view, then lists optional
 * strings for start, end, date, time, duration, colors, user, all-day and filter settings, plus a
 * non-nullable Keys array.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class SchedulerControllerModel
    {
        public class GetSchedulerTemplate
        {
            public string ModuleName { get; set; }
        }
        public class GetSchedulerConfig
        {
            public string Scheduler { get; set; }
        }
        public class GetSchedulerResult
        {
            public string ObjectName { get; set; }
            public string ViewName { get; set; }
            public string? Start { get; set; }
            public string? End { get; set; }
            public string? StartDate { get; set; }
            public string? EndDate { get; set; }
            public string? StartTime { get; set; }
            public string? EndTime { get; set; }
            public string? Duration { get; set; }
            public string? DescripTemplate { get; set; }
            /// <summary>
            /// Keys is the only array here and is declared non-nullable, yet it is null on a new
            /// instance until something assigns it.
            /// </summary>
            public string[] Keys { get; set; }
            public string? Color { get; set; }
            public string? UserIdField { get; set; }
            public string? Filter { get; set; }
            public string? TextColor { get; set; }
            public string? AdditionalWhere { get; set; }
            public string? TokenDefault { get; set; }
            public string? AllDayField { get; set; }
        }
    }
}
