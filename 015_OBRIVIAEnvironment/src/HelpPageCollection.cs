/*
 * Loads help page records from the configuration database through a stored procedure and keeps
 * them in the collection keyed by HelpId. The constructor runs LoadHelpPages once. That method
 * builds the parameter set, runs the query and turns each returned row into a HelpPage, passing
 * the HTML through a translator first. The table is disposed and the data manager closed on
 * success and on failure alike.
 */
using System;
using System.Data;
using System.Text.Json.Serialization;

using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Environment
{
    [Serializable]
    public class HelpPageCollection : ClassCollection<HelpPage>
    {
        #region "constructors"

        public HelpPageCollection(string ConfConnStr, eDBType ConfDBType, string HelpId = "", string UserLang = "")
        {
            LoadHelpPages(ConfConnStr, ConfDBType, HelpId, UserLang);
        }

        #endregion "constructors"

        internal void LoadHelpPages(string ConfConnStr, eDBType ConfDBType, string HelpId, string UserLang)
        {
            BaseCollection C = new();
            DataTable T = new();
            DataManager DM = new(ConfConnStr, ConfDBType, 0);
            HelpPage L;
            Translator Trans = new();

            try
            {
                // A blank HelpId or UserLang is sent as DBNull.Value rather than as text, so the
                // parameter reaches the procedure as a database null.
                if (Util.IsBlank(HelpId))
                {
                    C.Add("HelpId", System.DBNull.Value);
                }
                else
                {
                    C.Add("HelpId", HelpId);
                }

                if (Util.IsBlank(UserLang))
                {
                    C.Add("UserLang", System.DBNull.Value);
                }
                else
                {
                    C.Add("UserLang", UserLang);
                }

                // Execute Stored
                if (DM.ExecuteStoredResult("pNet_LoadHelpPages", C, ref T))
                {
                    // When ExecuteStoredResult returns false, no rows are added and the collection
                    // stays empty. EnvironmentSettings.GetHelpPage then fails on its first-element
                    // read, and that failure is wrapped in a LocalizedException.
                    foreach (DataRow R in T.Rows)
                    {
                        // A null Order column makes Convert.ToInt32 throw. The catch below rewraps
                        // that error with the original as the inner exception.
                        L = new()
                        {
                            _HelpId = R["HelpId"].ToString(),
                            _Title = R["Title"].ToString(),
                            _TargetId = R["TargetId"].ToString(),
                            _HtmlText = Trans.TranslateMarker(R["HtmlText"].ToString()),
                            _ExternalUrl = R["ExternalUrl"].ToString(),
                            _Order = Convert.ToInt32(R["Order"]),
                            _CssClass = R["CssClass"].ToString(),
                            _ImagePath = R["ImagePath"].ToString()
                        };
                        // Add help page to collection
                        Add(L.HelpId, L);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error Loading Help Pages .", LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                T.Dispose();
                DM.Close();
            }
        }
    }
}
