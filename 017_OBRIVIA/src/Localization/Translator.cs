/*
 * Looks up translations for a string by area and language in the Translate table and keeps each
 * area/language table in MyCache. The input comes back unchanged when translation is switched off,
 * no entry exists, the entry is empty or anything fails. Translation is on only when the
 * "Translate" app setting converts to true. The language comes from the ICurrent service or from
 * the constructor argument. Translator also swaps image paths for language-prefixed files when
 * such a file exists on disk. It replaces {{translate|...}} markers in templates, trying the
 * Templates area before Properties.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using OBRIVIA.Utilities.General;
using System.IO;
using System.Text.RegularExpressions;
using OBRIVIA.Caching;
using OBRIVIA.Exceptions;
using System.Diagnostics;

namespace OBRIVIA.Localization
{
    /// <summary>
    /// Each value's StringValue text is compared with the Area column and forms part of the cache
    /// key. Areas whose strings differ only in case, such as Menus and MENUS, therefore get
    /// separate cache entries.
    /// </summary>
    public enum eTranslation_Areas
    {
        [StringValue("Properties")]
        Properties = 0,
        [StringValue("Objects")]
        Objects = 1,
        [StringValue("Nodes")]
        Nodes = 2,
        [StringValue("Menus")]
        Menus = 3,
        [StringValue("Modules")]
        Modules = 4,
        [StringValue("Buttons")]
        Buttons = 5,
        [StringValue("Reports")]

        Reports = 6,
        [StringValue("ViewFields")]
        ViewFields = 7,
        [StringValue("Exceptions")]
        Exceptions = 8,
        [StringValue("XSL")]
        XSL = 9,
        [StringValue("Templates")]
        Templates = 10,
        [StringValue("ProcessParams")]
        ProcessParams = 11,
        [StringValue("ReportsParams")]
        ReportsParams = 12,
        [StringValue("Messages")]
        Messages = 13,
        [StringValue("Process")]
        Process = 14,
        [StringValue("FilterNames")]
        FilterNames = 15,
        [StringValue("TemplateNames")]
        TemplateNames = 16,
        [StringValue("Timeline")]
        Timeline = 17,
        [StringValue("Planner")]
        Planner = 18,
        [StringValue("Account")]
        Account = 19,
        [StringValue("Pages")]
        Pages = 20,
        [StringValue("Web")]
        Web = 21,
        [StringValue("Settings")]
        Settings = 22,
        [StringValue("App")]
        App = 23,
        [StringValue("Login")]
        Login = 24,
        [StringValue("USR")]
        USR = 25,
        [StringValue("Backend")]
        Backend = 26,
        [StringValue("REPORT")]
        REPORT = 27,
        [StringValue("Scripting")]
        Scripting = 28,
        [StringValue("Node_Text")]
        Node_Text = 29,
        [StringValue("Processes")]
        Processes = 30,
        [StringValue("Identity")]
        Identity = 31,
        [StringValue("Toolbar")]
        Toolbar = 32,
        [StringValue("Template")]
        Template = 33,
        [StringValue("Planners")]
        Planners = 34,
        [StringValue("Object")]
        Object = 35,
        [StringValue("Enums")]
        Enums = 36,
        [StringValue("BaseArea")]
        BaseArea = 37,
        [StringValue("ui_Reports")]
        ui_Reports = 38,
        [StringValue("NONE")]
        NONE = 39,
        [StringValue("Module")]
        Module = 40,
        [StringValue("Mods")]
        Mods = 41,
        [StringValue("KeyMain")]
        KeyMain = 42,
        [StringValue("Global")]
        Global = 43,
        [StringValue("Control")]
        Control = 44,
        [StringValue("shared")]
        shared = 45,
        [StringValue("eModuleName")]
        eModuleName = 46,
        [StringValue("Users")]
        Users = 47,
        [StringValue("USERDEFINEDCONTENT")]
        USERDEFINEDCONTENT = 48,
        [StringValue("Question")]
        Question = 49,
        [StringValue("Page")]
        Page = 50,
        [StringValue("OFFLINE")]
        OFFLINE = 51,
        [StringValue("None")]
        None = 52,
        [StringValue("ModuleToolbar")]
        ModuleToolbar = 53,
        [StringValue("Message")]
        Message = 54,
        [StringValue("MENUS")]
        MENUS = 55,
        [StringValue("General")]
        General = 56,
        [StringValue("CustomWebSite")]
        CustomWebSite = 57,
        [StringValue("Controller")]
        Controller = 58,
        [StringValue("Config")]
        Config = 59,
        [StringValue("Api")]
        Api = 60,
        [StringValue("Ai")]
        Ai = 61
    }

    public class Translator
    {
        /// <summary>
        /// Stays false unless setTranslateStatus reads a true setting.
        /// </summary>
        private bool _TranslateOn;
        private string _Language;
        /// <summary>
        /// setTranslateStatus swallows its own errors, so this catch covers only the ICurrent
        /// lookup. If that lookup fails, the language falls back to "en-gb".
        /// </summary>
        public Translator()
        {
            try
            {
                setTranslateStatus();
                var Current = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));
                _Language = Current.Language;
            }
            catch
            {
                _Language = "en-gb";
            }
        }

        /// <summary>
        /// The language is used verbatim and must match the CultureId values stored in the table,
        /// e.g. "fr-fr".
        /// </summary>
        public Translator(String lang)
        {
            setTranslateStatus();
            _Language = lang;
        }

        public string Translate(String aText, eTranslation_Areas Area = eTranslation_Areas.General)
        {
            // Null is treated as empty, so Translate returns "" for null input and never throws.
            aText = aText ?? "";
            try
            {

                if (aText == "" || _TranslateOn == false || _Language == "")
                {
                    return aText;
                }
                else
                {
                    return _GetTranslation(aText, Area);
                }

            }
            catch (Exception)
            {
                return aText;
            }
        }
        private void setTranslateStatus()
        {
            try
            {
                // A missing key or an unconvertible value lands in the catch; a false value simply
                // leaves the flag unset.
                if (Util.ConvertToBoolean(Config.AppSettings["Translate"].Value) == true)
                {
                    _TranslateOn = true;
                }
            }
            catch
            {
                _TranslateOn = false;
            }
        }
        public String TranslateImage(String aPath)
        {
            if (_TranslateOn == false || aPath == "")
            {
                return aPath;
            }
            else
            {
                return _GetImageTranslation(aPath);
            }
        }

        /// <summary>
        /// A row found with empty Text, as created ahead of machine translation, is treated like a
        /// missing one and yields the original text.
        /// </summary>
        private string _GetTranslation(String Text, eTranslation_Areas Area)
        {
            string TranslatedText = "";

            try
            {
                if (_FindTranslation(Text, Area, ref TranslatedText))
                {
                    if (TranslatedText == "")
                    {
                        return Text;
                    }
                    else
                    {
                        return TranslatedText;
                    }
                }
                else
                {
                    return Text;
                }
            }
            catch (Exception)
            {
                return Text;
            }

        }

        /// <summary>
        /// Example with language "fr-fr" and "~/img/logo.png": "~" becomes the application base
        /// directory, the name becomes "fr-fr_logo.png", and slashes turn into backslashes for the
        /// disk check. If that file exists, the method returns "~/img/fr-fr_logo.png", with the
        /// replacement made on the original path so its relative form is kept. TranslateImage
        /// always uses the prepend form.
        /// </summary>
        private string _GetImageTranslation(String filePath, bool prepend = true)
        {
            try
            {
                string fileLocationPath;
                if (Path.IsPathRooted(filePath))
                {
                    fileLocationPath = filePath;
                }
                else
                {
                    fileLocationPath = filePath.Replace("~", AppDomain.CurrentDomain.BaseDirectory.ToString());
                }

                string fileName = Path.GetFileName(fileLocationPath); //Name of File with Ext
                string newName;
                if (prepend == true)
                {
                    newName = _Language + "_" + fileName; //Prepend culture Name
                }
                else
                {
                    newName = Path.GetFileNameWithoutExtension(fileName) + "_" + _Language + "." + Path.GetExtension(fileName); //Append culture name
                }
                fileLocationPath = fileLocationPath.Replace(fileName, newName).Replace("/", "\\"); ;

                if (File.Exists(fileLocationPath))
                {
                    return filePath.Replace(fileName, newName);
                }
                else
                {
                    return filePath;
                }
            }
            catch (Exception)
            {
                return filePath;
            }
        }

        private bool _FindTranslation(String Text, eTranslation_Areas Area, ref string Trans)
        {
            try
            {
                // The cache key joins area and language, e.g. "TransCache-Templates-fr-fr". A
                // whole area is loaded once and served from the cache afterwards.
                DataTable dt = (DataTable)MyCache.GetItem("TransCache-" + StringEnum.GetStringValue(Area) + "-" + _Language);
                if (dt == null)
                {
                    SqlCommand cmd = new SqlCommand("Select Original,CultureId,Text,Area from Translate where  CultureId=@CultureId and Area=@Area");
                    cmd.Parameters.AddWithValue("@CultureId", (object)_Language ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Area", (object)StringEnum.GetStringValue(Area) ?? DBNull.Value);
                    dt = GetData(cmd);
                    // The primary key on Original lets Rows.Find look a text up directly. If the
                    // query failed (null table) or the area holds duplicate Original values, this
                    // line throws. The catch then returns false and nothing is cached, so the text
                    // comes back untranslated and the next call queries again.
                    dt.PrimaryKey = new DataColumn[] { dt.Columns["Original"] };
                    MyCache.AddItem("TransCache-" + StringEnum.GetStringValue(Area) + "-" + _Language, dt, -1);
                }
                if (dt != null)
                {
                    var row = dt.Rows.Find(Text);
                    if (row != null)
                    {
                        Trans = (row["Text"].ToString());
                        return true;
                    }
                }
                Trans = "";
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Same pattern as GoogleTranslate.GetData: a new connection for each call, and null rather
        /// than an exception on failure.
        /// </summary>
        private DataTable GetData(SqlCommand cmd)
        {
            IApplication App = (IApplication)ServiceProvider.GetService(typeof(IApplication));
            DataTable dt = new DataTable();
            SqlConnection conn = new SqlConnection(App.ConnectionStrings["ConfConnectionString"].ConnectionString);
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

        public String TranslateMarker(String TemplateStr)
        {
            try
            {
                if (TemplateStr == null || TemplateStr.Length == 0)
                {
                    return TemplateStr;
                }

                // The check is case-insensitive, but the regex below is not, so "{{Translate|x}}"
                // passes this check yet is left unchanged.
                if (TemplateStr.ToLower().Contains("{{translate|") == false)
                {
                    return TemplateStr;
                }

                string result = TemplateStr;
                // The lazy match ends each marker at its first "}}", and [\s\S] lets a marker span
                // line breaks.
                string pattern = @"{{translate\|([\s\S]*?)}}";
                foreach (Match match in Regex.Matches(result, pattern))
                {
                    string aValue;
                    if (match.Value.ToLower().Contains("|html"))
                    {
                        aValue = match.Value.Replace("{{translate|", "").Replace("|html}}", "");
                        // The ampersand is escaped first, so the entities added by the following
                        // replacements are not escaped a second time. Example: "a<b" becomes
                        // "a&lt;b".
                        aValue = aValue.Replace("&", "&amp;");
                        aValue = aValue.Replace("<", "&lt;");
                        aValue = aValue.Replace(">", "&gt;");
                        aValue = aValue.Replace("\"", " &quot;");
                        aValue = aValue.Replace("'", "&#39;");
                        aValue = aValue.Replace(",", "&#44;");
                        aValue = aValue.Replace(":", "&#58;");
                        aValue = aValue.Replace("|", "&#124;");
                    }
                    else
                    {
                        aValue = match.Value.Replace("{{translate|", "").Replace("}}", "");
                    }

                    // Translate returns its input on a miss, so an unchanged value means no entry
                    // in Templates, and Properties is tried next. If neither area has an entry,
                    // the marker is replaced by its bare text.
                    string aValueTranslate = Translate(aValue, eTranslation_Areas.Templates);
                    if (aValueTranslate != aValue)
                    {
                        // Replace swaps every occurrence of this marker at once; later matches
                        // with the same text find nothing left to replace.
                        result = result.Replace(match.Value, aValueTranslate);
                    }
                    else
                    {
                        aValueTranslate = Translate(aValue, eTranslation_Areas.Properties);
                        if (aValueTranslate != aValue)
                        {
                            result = result.Replace(match.Value, aValueTranslate);
                        }
                        else
                        {
                            result = result.Replace(match.Value, aValue);
                        }
                    }
                }

                return result;

            }
            catch (Exception ex) { throw new LocalizedException(ex, "Error translating template {0}", new string[] {TemplateStr }); }
        }
    }
}
