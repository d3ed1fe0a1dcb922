/*
 * Defines two parameter shapes for processes: execProcessByName names a process and its target
 * object with KeyValuePairs parameters, and getProcessInfoByName carries only the process name.
 */
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.Entities
{
    public class ProcessControllerModel
    {
        public class execProcessByName
        {
            public string ProcessName { get; set; }
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public KeyValuePairs[] ProcessParams { get; set; }
            public string LastProcessName { get; set; }
        }

        public class getProcessInfoByName
        {
            public string ProcessName { get; set; }
        }
    }
}
