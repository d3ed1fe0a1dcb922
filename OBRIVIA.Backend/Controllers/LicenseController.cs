using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Models.License;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// The installation's licence as Current reads it (LicenseStatus): its information, and
    /// setting or activating one, which the licence status refuses.
    /// </summary>
    [ApiController]
    [Route("api/[controller]/[action]")]
    public class LicenseController : ObriviaController
    {
        private readonly ICurrent _current;

        public LicenseController(ICurrent current)
        {
            _current = current;
        }

        [HttpPost]
        public JsonResult GetLicenseInfo(bool update) =>
            Answer(() => _current.LGetCurrentLicenseInfo(update).GetAwaiter().GetResult());

        [HttpPost]
        public JsonResult SetLicense(SetLicenseRequest request) =>
            Answer(() => _current.LSetLicense(request));

        [HttpPost]
        public JsonResult SetActivationCode(string code) =>
            Answer(() => _current.LSetActivationCode(code).GetAwaiter().GetResult());
    }
}
