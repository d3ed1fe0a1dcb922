using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.Entities
{
    /// <summary>
    /// Same route pattern as the other entity controllers, e.g.
    /// api/entities/Process/execProcessByName.
    /// </summary>
    [ApiController]
    [Route("api/entities/[controller]/[action]")]
    public class ProcessController : ObriviaController
    {
        /// <summary>
        /// The process is named first and the object second, the order ExecProcessChain takes them
        /// in.
        /// </summary>
        [HttpPost]
        public JsonResult execProcessByName(ProcessControllerModel.execProcessByName parameters) =>
            Answer(() => UI.Process.ExecProcessChain(parameters.ProcessName, parameters.ObjectName, parameters.ObjectWhere, parameters.ProcessParams, parameters.LastProcessName));

        [HttpPost]
        public JsonResult getProcessInfoByName(ProcessControllerModel.getProcessInfoByName parameters) =>
            Answer(() => UI.Process.GetProcessInfoByName(parameters.ProcessName));
    }
}
