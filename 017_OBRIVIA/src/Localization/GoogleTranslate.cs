/*
 * Fills empty rows of the SQL Server Translate table by sending their English originals through
 * the Google Translate v2 API. TranslateAllEmptyEntriesForCulture drives the work. It first asks
 * pNet_GenerateCultureEntries to create entries for the target culture. It then pulls batches of
 * up to 100 rows whose Text is empty, translates their Original strings with TranslateList, and
 * writes the batch back through pNet_SetCultureEntries. Language codes are lowercased and cut
 * before the first hyphen for the API, so "en-GB" is sent as "en". Each database call opens its
 * own connection from the ConfConnectionString entry of the IApplication service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Translate.v2;
using Google.Apis.Services;
using System.Data;
using System.Data.SqlClient;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Localization
{
    public class GoogleTranslate
    {
 

        /// <summary>
        /// Sends every string in srcText but returns only the first translation. Any failure,
        /// including a bad key or a network error, surfaces as InvalidOperationException with the
        /// original as inner exception.
        /// </summary>
        public static string TranslateText(List<string> srcText, string toLang, string key)
        {
            try
            {
                var service = new TranslateService(new BaseClientService.Initializer
                {
                    ApiKey = key,
                    ApplicationName = "Obrivia"
                });

                toLang = toLang.ToLower();
                // Only the language part is kept, e.g. "pt-br" becomes "pt"; a code without a
                // hyphen passes through lowercased.
                var parts = toLang.Split('-');
                if(parts.Length>1)
                {
                    toLang = parts[0];
                }

                var listRequest = service.Translations.List(srcText, toLang);
                var response = listRequest.Execute();
                return response.Translations[0].TranslatedText;

            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error in Google Translate translate text", ex);
            }
        }

        /// <summary>
        /// The request is built from srcText and toLang only; fromLang is lowercased and trimmed
        /// here but not sent. Translations come back in input order, one per string, which the
        /// caller relies on to match them to rows.
        /// </summary>
        public static List<string> TranslateList(List<string> srcText,string fromLang ,string toLang, string key)
        {
            var service = new TranslateService(new BaseClientService.Initializer
            {
                ApiKey = key,
                ApplicationName = "Obrivia"
            });
            fromLang = fromLang.ToLower();
            toLang = toLang.ToLower();
            var parts = fromLang.Split('-');
            if (parts.Length > 1)
            {
                fromLang = parts[0];
            }
            parts = toLang.Split('-');
            if (parts.Length > 1)
            {
                toLang = parts[0];
            }

            // Placeholders are rewritten in the caller's list itself, e.g. "Hi {{user}}" becomes
            // "Hi <a href='user#'></a>". The token then travels as an HTML attribute value and is
            // turned back into {{user}} after translation.
            for (int i = 0; i <= srcText.Count - 1; i++)
            {
                if (srcText[i].Contains("{{"))
                {
                    srcText[i] = srcText[i].Replace("{{", "<a href='").Replace("}}", "#'></a>");
                }
            }
            var listRequest = service.Translations.List(srcText, toLang);
            var response = listRequest.Execute();
            var Res = new List<string>();
            foreach (var item in response.Translations)
            {
                Res.Add(item.TranslatedText.Replace("<a href='", "{{").Replace("#'></a>", "}}"));
            }

            return Res;
        }
        public static int TranslateAllEmptyEntriesForCulture(string ToLanguage, string key, int OriginId)
        {
            DataTable dt = null;
            int TransCounter = 0;
            try
            {
                GenerateCultureEntries(ToLanguage, OriginId);

                // Only rows whose Text is empty are selected, so each saved batch drops out of the
                // next query; a batch that comes back all empty ends the loop.
                var cmd = new SqlCommand("Select top(100) Original,CultureId,Text,Area from Translate where  CultureId=@CultureId and [text]='' order by original desc");
                // The full culture code, e.g. "fr-fr", is used for the database; only the API call
                // gets the shortened form.
                cmd.Parameters.Add("@CultureId", SqlDbType.NVarChar).Value = (object)ToLanguage ?? DBNull.Value;
                dt = GetData(cmd);
                List<string> T = new();                
                while (dt != null && dt.Rows.Count > 0)
                {
                    
                    foreach (DataRow dr in dt.Rows)
                    {
                        T.Add(dr["Original"].ToString());
                    }
                    // T is replaced by the translated list, whose order matches dt.Rows, so
                    // T[counter] belongs to the row at the same position.
                    T = TranslateList(T, "en", ToLanguage, key);
                   
                    var counter = 0;
                    var filled = 0;
                    foreach (DataRow row in dt.Rows)
                    {
                        row["Text"] = T[counter];
                        // TransCounter counts every row written back, even one whose translation
                        // is empty, while filled counts only non-empty results. Example: a batch
                        // of 100 with 3 empty results adds 100 to TransCounter and 97 to filled.
                        // The 3 rows stay empty and come back in a later query.
                        if (!string.IsNullOrEmpty(T[counter])) filled++;
                        counter++;
                        TransCounter++;
                    }
                    dt.AcceptChanges();
                    UpdateCultureEntries(dt);
                    dt = null;
                    if (filled == 0) break;
                    // GetData returns null when the query fails, which ends the loop and returns
                    // the count reached so far.
                    dt = GetData(cmd);
                   T.Clear();
                }
            
                return TransCounter;
            }
            catch (Exception ex)
            {
                // Any failure, whether from the database or the API, is reported as
                // InvalidOperationException.
                throw new InvalidOperationException("Error connecting to google", ex);
            }
            finally
            {
                dt?.Dispose();
            }
        }
        /// <summary>
        /// Sends the whole batch table as one table-valued parameter, so a batch costs a single
        /// stored procedure call.
        /// </summary>
        private static void UpdateCultureEntries(DataTable t)
        {
            SqlConnection cn = null;
            IApplication App = (IApplication)ServiceProvider.GetService(typeof(IApplication));
            var ConnectionString = App.ConnectionStrings["ConfConnectionString"].ConnectionString;
            try
            {
                cn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("pNet_SetCultureEntries", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@translated", System.Data.SqlDbType.Structured).Value = t;
                cn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { throw ex; }
            finally { cn.Close(); cn = null; }
        }
        /// <summary>
        /// Sets the command's connection to a fresh one on each call, so the same SqlCommand can be
        /// run again for every batch. It returns null instead of throwing when opening or filling
        /// fails.
        /// </summary>
        private static DataTable GetData(SqlCommand cmd)
        {
            DataTable dt = new DataTable();          
            SqlConnection conn = new SqlConnection(((IApplication)ServiceProvider.GetService(typeof(IApplication))).ConnectionStrings["ConfConnectionString"].ConnectionString);
            SqlDataAdapter sda = new SqlDataAdapter();
            cmd.CommandType = CommandType.Text;
            cmd.Connection = conn;
            try
            {
                conn.Open();
                sda.SelectCommand = cmd;
                sda.Fill(dt);
               
                return dt;
            }
            catch
            {
                return null;
            }
            finally
            {
                conn.Close();
                sda.Dispose();
                conn.Dispose();
            }
        }
         /// <summary>
         /// Must run before the batch query so that rows exist for the culture. Origin defaults to
         /// 0, but TranslateAllEmptyEntriesForCulture always passes its OriginId.
         /// </summary>
         private static void GenerateCultureEntries(string lang, int Origin = 0)
        {
            SqlConnection cn = null;
            IApplication App = (IApplication)ServiceProvider.GetService(typeof(IApplication));
            var ConnectionString = App.ConnectionStrings["ConfConnectionString"].ConnectionString;
            try
            {
                cn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("pNet_GenerateCultureEntries", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CultureId", System.Data.SqlDbType.NVarChar).Value = lang;
                cmd.Parameters.Add("@Origin", System.Data.SqlDbType.Int).Value = Origin;
                cn.Open();
                cmd.ExecuteNonQuery();                
            }
            catch (Exception ex) { throw ex; }
            finally { cn.Close(); cn = null; }
        }
    }
}
