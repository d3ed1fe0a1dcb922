/*
 * Contract turning a JSONCrystalReportDocument description into a ReportFile holding the generated
 * report bytes.
 */
using OBRIVIA.Objects;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using System.Drawing.Printing;
using System.Security.Claims;
using System.Web;
using static System.Runtime.InteropServices.JavaScript.JSType;
using OBRIVIA.priveNix;

namespace OBRIVIA.pelleNo
{
    public interface IReport
    {
        ReportFile GenerateCrystal(JSONCrystalReportDocument jsonCrystal);
    }
}
