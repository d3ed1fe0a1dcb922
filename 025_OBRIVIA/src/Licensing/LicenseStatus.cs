using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Models.License;

namespace OBRIVIA.Licensing
{
    /// <summary>
    /// The installation's licence as Current reads it. A licence is only valid once the licence
    /// server has signed it, and neither that server nor the means to check its signature are in
    /// this code base: so no licence here is ever valid, every licence limit counts as reached, no
    /// module is licensed, and activation and evaluation requests are refused.
    /// </summary>
    public class LicenseStatus
    {
        private const string NotVerifiable = "The licence can't be verified: the licence server is not available.";

        public string pLicenseId;

        public LicenseStatus()
        {
            try
            {
                var value = new DataManager("ConfConnectionString").GetValue("SELECT LicenseId FROM License");
                pLicenseId = value == null || value == DBNull.Value || value.ToString().Length == 0 ? null : value.ToString();
            }
            catch (Exception)
            {
                pLicenseId = null;
            }
        }

        public LicenseState State => pLicenseId == null ? LicenseState.Unlicensed : LicenseState.Invalid;

        public dynamic GetValue(string key)
        {
            string result = "";
            return GetValue(key, ref result);
        }

        /// <summary>
        /// result gets the reason when the licence does not allow what the key asks for.
        /// </summary>
        public object GetValue(string key, ref string result)
        {
            switch ((key ?? "").ToLower())
            {
                case "islicensed":
                    return true;
                case "isvalid":
                    result = NotVerifiable;
                    return false;
                case "licenseid":
                    return pLicenseId;
                case "maximumobjectsreached":
                case "maximumprocessesreached":
                    return true;
                case "activemodules":
                    return new List<string>();
                case "product":
                    return "";
                default:
                    result = NotVerifiable;
                    throw new LocalizedException(NotVerifiable);
            }
        }

        public Task<LicenseInfo> GetLicenseInfo(bool update)
        {
            return Task.FromResult(new LicenseInfo
            {
                Id = pLicenseId ?? "Unknown",
                State = State,
                ServerIsReachable = false
            });
        }

        public LicenseOperationResult SetLicense(SetLicenseRequest request)
        {
            return new LicenseOperationResult { Success = false, ErrorMessage = NotVerifiable };
        }

        public Task<LicenseOperationResult> SetActivationCode(string code)
        {
            return Task.FromResult(new LicenseOperationResult { Success = false, ErrorMessage = NotVerifiable });
        }

        /// <summary>
        /// Evaluation licences come from the licence server, which refuses here.
        /// </summary>
        public static void GenerateEvaluationLicense(DataManager dm, string path)
        {
            throw new LocalizedException(NotVerifiable);
        }
    }
}
