/*
 * Year-scheduler shapes: GetSchedulerHolidays takes a module and optional Init and End strings.
 * GetSchedulerYearConfig takes non-nullable Start and End with an optional where string,
 * additional where and filter, and GetSchedulerCombo takes just a module.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class SchedulerYearControllerModel
    {
        public class GetSchedulerHolidays
        {
            public string ModuleName { get; set; }
            public string? Init { get; set; }
            public string? End { get; set; }
        }

        public class GetSchedulerYearConfig 
        {
            public string ObjName { get; set; }
            public string? ObjectWhere{ get; set; }
            public string ModuleName { get; set; }
            public string Start { get; set; }
            public string End { get; set; }
            public string? AdditionalWhere { get; set; }
            public string? Filter { get; set; }
        }

        public class GetSchedulerCombo
        {
            public string ModuleName { get; set; }
        }
    }
}
