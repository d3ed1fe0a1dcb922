/*
 * Runs a configured webhook. It looks up the hook's settings through a stored procedure, checks
 * the current request header against the configured value, then starts the configured process with
 * the hook id and the request and returns its output. A missing row or a failed header check ends
 * in a WebHookResponseException with status 401. A process that places a status-code result in its
 * data ends in that status instead. The exception carries the status code and body for the caller
 * to turn into a response, and every key and column name comes from StringTable.
 */
using System;
using System.Data;
using OBRIVIA.Caching;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Lookups;

namespace OBRIVIA
{
    public class WebHookResponseException : Exception
    {
        private readonly int _statusCode;
        private readonly string _body;

        public int StatusCode
        {
            get { return _statusCode; }
        }

        public string Body
        {
            get { return _body; }
        }

        public WebHookResponseException(int statusCode, string body) : base(body)
        {
            _statusCode = statusCode;
            _body = body;
        }
    }

    public class WebHooks
    {
        /// <summary>
        /// Returns either the process result or only its Data, depending on the row's flag. The
        /// final return null is never reached, because ThrowException always throws.
        /// </summary>
        public static object ProcessWebHookConfig(string WebHookId, bool RequiresAuthorization)
        {
            var cManager = (ICurrent) ServiceProvider.Provider.GetService(typeof(ICurrent));
            var DataMan = new DataManager(StringTable.ConnectionString(), false);
            var retDT = new DataTable();
            string Procedure = StringTable.ProcedureName();
            BaseCollection dictPars = new BaseCollection();
            dictPars.Add(StringTable.IdParameter(), WebHookId);
            dictPars.Add(StringTable.RequiresAuthorizationParameter(), RequiresAuthorization);

            DataMan.ExecuteStoredResult(Procedure, dictPars, ref retDT);

            // No row means this id and authorization combination is not configured, and it is
            // treated as unauthorized.
            if (retDT.Rows.Count > 0)
            {
                // The wildcard value accepts any request. Otherwise the request header must
                // contain the configured value, compared in lower case, so configured "Abc"
                // matches header "xABCy".
                if (retDT.Rows[0][StringTable.HeaderName()].ToString() == StringTable.WildcardValue() ||
                    cManager.Headers[StringTable.HeaderName()].ToString().ToLower().Contains(retDT.Rows[0][StringTable.HeaderName()].ToString().ToLower()))
                {
                    // The token belongs to the current user when authorization is required, and to
                    // the default user otherwise.
                    var PM = new OBRIVIA.Processing.ProcessManager((retDT.Rows[0][StringTable.ProcessName()]).ToString(),
                        GetConfToken(RequiresAuthorization));

                    var pars = new KeyValuePairs[]
                    {
                        new KeyValuePairs(StringTable.IdParameter(), WebHookId),
                        new KeyValuePairs(StringTable.RequestKey(), cManager.Request)
                    };

                    var ret = PM.run(null, ref pars, true);

                    // A StatusCodeResult stored under the result key means the process asks for
                    // that HTTP status. It is removed from the data before the exception is
                    // thrown.
                    if (ret?.Data != null && ret.Data.ContainsKey(StringTable.HttpResultKey()) &&
                        ret.Data[StringTable.HttpResultKey()] is Microsoft.AspNetCore.Mvc.StatusCodeResult code)
                    {
                        ret.Data.Remove(StringTable.HttpResultKey());
                        throw ThrowHttpException(code.StatusCode);
                    }

                    // The column value is cast directly to bool, so a null or non-boolean value
                    // throws here.
                    if ((bool) (retDT.Rows[0][StringTable.ReturnDataFlagColumn()]))
                        return ret.Data;

                    return ret;
                }
                else
                {
                    ThrowException(StringTable.UnauthorizedMessage());
                }
            }
            else
            {
                ThrowException(StringTable.UnauthorizedMessage());
            }


            return null;
        }

        private static ConfToken GetConfToken(bool RequiresAuthorization)
        {
            var cManager = (ICurrent) ServiceProvider.Provider.GetService(typeof(ICurrent));
            var UserId = StringTable.DefaultUsername();
            if (RequiresAuthorization)
                UserId = cManager.Username;

            // Reuses a token already stored in that user's session, and only creates a new one
            // when none is found.
            if (MySession.UserSession(UserId).ContainsKey(StringTable.ConfTokenKey()))
                return (ConfToken) MySession.UserSession(UserId)[StringTable.ConfTokenKey()];

            return GlobalVars.CreateConfToken(UserId);
        }

        private static void ThrowException(string extra = "")
        {
            // Always throws with status 401 and a body made of the error prefix followed by the
            // extra text.
            throw new WebHookResponseException(401, StringTable.ErrorPrefix() + extra);
        }

        /// <summary>
        /// Declared to return Exception so callers can write "throw ThrowHttpException(...)"; the
        /// throw inside runs first, so nothing is ever returned.
        /// </summary>
        private static Exception ThrowHttpException(int statusCode, string message = "")
        {
            throw new WebHookResponseException(statusCode, message);
        }
    }
}
