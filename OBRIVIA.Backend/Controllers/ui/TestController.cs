using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class TestController : ObriviaController
    {
        [HttpPost]
        public JsonResult ExecuteTest(TestControllerModel.ExecuteTest parameters) =>
            Answer(() => Test.ExecuteTest(parameters.TestName, parameters.ClassName, parameters.TestId));

        /// <summary>
        /// This action takes no parameters, so any request body is ignored.
        /// </summary>
        [HttpPost]
        public JsonResult GetTests() =>
            Answer(() => Test.GetTests());
    }
}
