/*
 * Holds the parameter shapes for entity operations as nested classes of EntityControllerModel,
 * each a bag of auto-properties with no logic, validation or defaults. Most shapes pair an
 * ObjectName with an ObjectWhere string, and the write shapes add KeyValuePairs arrays plus
 * optional process names. Nullability differs between shapes. A reference property marked with ?
 * may legitimately be null. An unmarked one is still null on a freshly constructed instance,
 * because nothing initializes it.
 */
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.Entities
{
    public class EntityControllerModel
    {
        public class Read
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
        }
        /// <summary>
        /// Insert carries no ObjectWhere, so only the Properties array describes the row; Update
        /// and Delete both carry one.
        /// </summary>
        public class Insert
        {
            public string ObjectName { get; set; }
            public KeyValuePairs[] Properties { get; set; }
            public string? LastProcessName { get; set; }
            public string? LastAfterProcessName { get; set; }
        }
        /// <summary>
        /// Update is the only write shape whose ObjectName and ObjectWhere are both declared
        /// nullable.
        /// </summary>
        public class Update
        {
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public KeyValuePairs[] Properties { get; set; }
            public string? LastProcessName { get; set; }
            public string? LastAfterProcessName { get; set; }
        }
        public class Delete
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string? LastProcessName { get; set; }
            public string? LastAfterProcessName { get; set; }
        }
        public class GetDeleteConfirm
        {
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
        }

        public class GetProcesses
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string Options { get; set; }
            public KeyValuePairs[] Defaults { get; set; }
        }

        /// <summary>
        /// Page is a string while PageSize is an int?, so a missing size stays null rather than
        /// zero. WithDescrips is a plain bool and reads false when not set.
        /// </summary>
        public class GetView
        {
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public string? ViewName { get; set; }
            public string? Page { get; set; }
            public int? PageSize { get; set; }
            public string? Filter { get; set; }
            public string? OrderBy { get; set; }
            public bool WithDescrips { get; set; }
        }
        public class GetViewCount
        {
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public string? ViewName { get; set; }
            public string? Filter { get; set; }
        }

        public class GetViewColumnsNames
        {
            public string? ObjectName { get; set; }
            public string? ViewName { get; set; }
        }

        /// <summary>
        /// Here PageSize is a string, unlike GetView's int?, so code filling both shapes cannot
        /// share one typed page-size value.
        /// </summary>
        public class GetTemplateByType
        {
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public string? TemplateType { get; set; }
            public string? Page { get; set; }
            public string? PageSize { get; set; }
            public string? Filter { get; set; }
            public string? OrderBy { get; set; }
        }
        public class GetTemplateById
        {
            public string? ObjectName { get; set; }
            public string? ObjectWhere { get; set; }
            public string? TemplateId { get; set; }
            public string? Page { get; set; }
            public string? PageSize { get; set; }
            public string? Filter { get; set; }
            public string? OrderBy { get; set; }
        }

        public class getConfig
        {
            public string? ObjectName { get; set; }
        }
    }
}
