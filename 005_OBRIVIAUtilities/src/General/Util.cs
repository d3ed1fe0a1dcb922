/*
 * Static helpers shared by the application: event-log writing filtered by LogLevel, text
 * templating, value conversions, file, image and XML work, DataSet export to .xlsx, scanning a
 * front-end project for editor definitions, and access to the settings file and configured
 * databases. ParseString and ParseStringFromRow find each {Name|option} marker and pass it to
 * FormatedReplace, which applies the option and swaps in the value. LogError, LogWarning and
 * LogInformation all go through LogEvent. DataSetToExcel creates the style part through
 * Worksheet_Style, names cells with GetCellName and relies on that part's format order.
 * ReadJsonValue, UpdateJson and ProjectName locate the file through SettingsFile, which needs the
 * configuration from the service provider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;
using System.Globalization;
using System.DirectoryServices;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using App.Sql;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;


namespace OBRIVIA.Utilities.General
{
    public class Util
    {
        /// <summary>
        /// Filter read by LogEvent and compared case-insensitively. Null writes every entry type
        /// and "none" writes nothing. "information", "warning" or "error" write only entries of
        /// exactly that type, and "full" writes all. Any other text writes nothing.
        /// </summary>
        public static String LogLevel = null;
        public static bool SentinelEnabled = true;
        public static int    SentinelLevel = 21;

        /// <summary>
        /// Counter shared by every RandomNumber call; after each increment it holds 1 to 999, then
        /// wraps to 0.
        /// </summary>
        private static int rnd;

        /// <summary>
        /// True when the "DecryptFiles" setting is on: file columns then come back as their stored
        /// value instead of a download link.
        /// </summary>
        public static bool DecryptFiles(OBRIVIA.Configuration.Tokens.ConfToken ConfToken)
        {
            // An absent setting gives false. The value goes through ConvertToBoolean, so "1" or
            // "true" turn it on, "0" or "false" turn it off, and other text throws.
            return OBRIVIA.Config.AppSettings.Contains("DecryptFiles") && ConvertToBoolean(OBRIVIA.Config.AppSettings["DecryptFiles"].Value);
        }

        /// <summary>
        /// The image file as a data URI, e.g. "data:image/png;base64,…"; empty when the file is
        /// missing.
        /// </summary>
        public static string GetStorageImage(string path)
        {
            if (IsBlank(path) || !File.Exists(path))
                return "";
            // The extension, without its dot and lower-cased, names the MIME subtype. "photo.JPG"
            // gives "data:image/jpeg;base64,..." because "jpg" is rewritten to "jpeg", while "png"
            // or "gif" pass through unchanged.
            string extension = Path.GetExtension(path).TrimStart('.').ToLower();
            return "data:image/" + (extension == "jpg" ? "jpeg" : extension) + ";base64," + Convert.ToBase64String(File.ReadAllBytes(path));
        }

        /// <summary>
        /// True when a connection opens with the connection string. The provider is the one the
        /// application's connection strings give for the same string; none means SQL Server.
        /// </summary>
        public static bool TestDatabaseConnection(string connectionString)
        {
            try
            {
                // The provider comes from the first configured connection string that equals this
                // one exactly. With no registered IApplication, or no match, providerName stays
                // null.
                OBRIVIA.IApplication application = (OBRIVIA.IApplication)OBRIVIA.ServiceProvider.GetService(typeof(OBRIVIA.IApplication));
                string providerName = application?.ConnectionStrings.Values.FirstOrDefault(c => c.ConnectionString == connectionString)?.ProviderName;
                OBRIVIA.Data.DataManager dm = new OBRIVIA.Data.DataManager(connectionString, providerName);
                // Opening is the whole test; the using block closes and disposes the connection
                // straight away, so nothing stays open after a successful check.
                using (System.Data.Common.DbConnection connection = dm._connector.GetDbConnection(connectionString))
                {
                    connection.Open();
                }
                return true;
            }
            catch
            {
                // Any exception, from the service lookup, provider resolution or Open, is reported
                // as false and its cause is not kept.
                return false;
            }
        }

        public static string SafeReplace(string input, string find, string replace, bool matchWholeWord)
        {
            // find is used as a regular expression, not literal text, and matching ignores case.
            // With matchWholeWord, \b anchors both ends: SafeReplace("Cat catalog", "cat", "dog",
            // true) gives "dog catalog", while false gives "dog dogalog".
            string textToFind = matchWholeWord ? string.Format(@"\b{0}\b", find) : find;
            return Regex.Replace(input, textToFind, replace, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Log Error to Event Viewer (windows only)
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="source"></param>
        [EntryExitAspect]
        public static void LogError(string msg, string source)
        {
            LogEvent(msg, EventLogEntryType.Error, source);
        }

        /// <summary>
        /// Log Warning to Event Viewer (windows only)
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="source"></param>
        public static void LogWarning(string msg, string source)
        {
            LogEvent(msg, EventLogEntryType.Warning, source);
        }

        /// <summary>
        /// Log Information to Event Viewer (windows only)
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="source"></param>
        public static void LogInformation(string msg, string source)
        {
            LogEvent(msg, EventLogEntryType.Information, source);
        }


        /// <summary>
        /// Log event to Event Viewer (windows only)
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="source"></param>
        public static void LogEvent(string msg, EventLogEntryType type, string source)
        {
            // Log records whether this entry type passes the LogLevel filter; nothing below runs
            // when it is false.
            bool Log = false;

            if (LogLevel == null)
            {
                Log = true; //all levels
            }
            else
            {
                // Levels are not cumulative: "warning" writes warnings only, not errors. A
                // LogLevel outside these five cases leaves Log false, so nothing is written.
                switch(LogLevel.ToLower())
                {
                    case "none":
                        {
                            Log = false;
                        } break;
                    case "information":
                        {
                            Log = type == EventLogEntryType.Information;
                        }break;
                    case "warning":
                        {
                            Log = type == EventLogEntryType.Warning;
                        }break;
                    case "error":
                        {
                            Log = type == EventLogEntryType.Error;
                        }break;
                    case "full":
                        {
                            Log = true;
                        }break;
                }
            }

            //check if log level = none
            if (!Log)
                return;

            try
            {
                // The source name is reduced to letters, digits and underscores. If that fails,
                // for example on a null source, the fixed fallback name is used.
                source = RemoveDiacritics(source);
            }
            catch (Exception)
            {
                source = "DORVEVEX";
            }

            try
            {
                // Checking or registering a source can throw, for instance without the rights to
                // query or create event sources. The entry then goes under the fallback source
                // instead.
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, "Application");
                }
            }
            catch (Exception)
            {
                source = "DORVEVEX";
            }

            // Long messages are cut to their first 31000 characters so they stay under the event
            // log's per-entry size limit.
            if (msg.Length > 31000)
                msg = msg.Substring(0, 31000);

            try
            {   
                // A failed write is ignored, so a failure at this step does not reach the caller.
                EventLog.WriteEntry(source, msg, type);
            }
            catch (Exception)             
            {}
        }

        /// <summary>
        /// Decomposes the text (FormD) so accents become separate non-spacing marks, drops those
        /// marks, turns every other character that is not a letter or digit into '_', and
        /// recomposes. "Café Ürün" gives "Cafe_Urun"; case is kept, unlike NormalizeString. Any
        /// failure, including a null input, is rethrown as InvalidOperationException.
        /// </summary>
        private static string RemoveDiacritics(string stIn)

        {
            string stFormD = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                // Convert each character's to their normalized form
                stFormD = stIn.Normalize(NormalizationForm.FormD);

                for (int ich = 0; ich < stFormD.Length; ich++)
                {
                    char ch = stFormD[ich];

                    UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(ch);
                    if (uc != UnicodeCategory.NonSpacingMark)
                    {
                        if (Char.IsLetterOrDigit(ch) == true)
                        {
                            sb.Append(ch);
                        }
                        else
                        {
                            sb.Append('_');
                        }
                    }

                }
                stFormD = sb.ToString().Normalize(NormalizationForm.FormC);
                // Combine the nonspace marking chacters to their normalized form
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Source format not supported, detail: " + ex.Message, ex);
            }

            return stFormD;
        }

        /// <summary>
        /// Returns a value from 0 up to 1000000998. It adds the shared rnd counter to a fresh
        /// Random value in [0, 1000000000); successive calls add 1, 2, ... 999 and then 0 again.
        /// </summary>
        public static int RandomNumber()
        {
            Random generator = new Random();

            rnd++;

            if (rnd == 1000)
            {
                rnd = 0;
            }

            return generator.Next(0, 1000000000) + rnd;
        }

        public static string ParseStringFromRow(string str, DataRow row)
        {
            // Matches markers such as "{Name}" or "{Total|rounding:2}". A marker cannot contain
            // braces itself, so "{a{b}}" only matches "{b}".
            Regex re = new Regex(@"{[^{}]+}");
            foreach (Match m in re.Matches(str))
            {
                // Field is the marker without its braces; any text after '|' is a format option
                // for FormatedReplace, not part of the column name.
                string Field = m.Value.TrimStart('{').TrimEnd('}');
                if (str.Contains("|"))
                    Field = Field.Split('|')[0];

                // Only names that are columns of the row's table are replaced, using the cell's
                // text; DBNull gives an empty string. Markers for other names stay in the string.
                if (row.Table.Columns.Contains(Field))
                    str = FormatedReplace(str, m.Value, row[Field].ToString(), null);
            }

            return str;
        }

        public static string ParseString(string str, BaseCollection col, bool onlyIfNotBlank = false)
        {
            Regex re = new Regex(@"{[^{}]+}");
            foreach (Match m in re.Matches(str))
            {
                string Field = m.Value.TrimStart('{').TrimEnd('}');
                if (Field.Contains("|"))
                    Field = Field.Split('|')[0];


                // Values are looked up by key in col, and unknown keys leave their marker in
                // place. With onlyIfNotBlank, a blank value also leaves the marker untouched.
                // Otherwise the blank value replaces the marker, and null becomes empty text.
                if (col.Keys.Contains(Field))
                    if(!IsBlank(col[Field]) || !onlyIfNotBlank)
                        str = FormatedReplace(str, m.Value, col[Field], null);
            }

            return str;
        }

        /// <summary>
        /// oldValue is a regular expression and matching ignores case. ReplaceStr("A.b", ".", "-")
        /// gives "---" because '.' matches any character.
        /// </summary>
        public static string ReplaceStr(string str, string oldValue, string newValue)
        {
            return Regex.Replace(str, oldValue, newValue, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Applies the option after '|' in marker to newValue, then replaces every occurrence of
        /// marker in str with the result. The option is a kind, optionally followed by ':' and an
        /// argument, as in "{Price|rounding:2}" or "{Name|string:uppercase}". A marker without '|'
        /// just substitutes the value.
        /// </summary>
        public static string FormatedReplace(string str, string marker, object newValue, Type type = null)
        {
            try
            {
                if (marker.Contains("|"))
                {
                    // Braces are removed before splitting, so "{Price|rounding:2}" yields the
                    // option "rounding:2".
                    string format = marker.Replace("{", "").Replace("}", "").Split('|')[1];

                    //Separate Type from Format
                    string TypeOpt = format;
                    string FormatOpt = "";
                    // For "values" the argument is everything after the first ':', because its
                    // list holds further colons. Other kinds use only the text between the first
                    // and second ':'.
                    if (format.Contains(":"))
                    {
                        TypeOpt = format.Split(':')[0];
                        if (TypeOpt.ToLower() == "values")
                        {
                            FormatOpt = format.Substring(format.IndexOf(":") + 1).Trim();
                        }
                        else
                        {
                            FormatOpt = format.Split(':')[1];
                        }
                    }

                    switch (TypeOpt.ToLower())
                    {
                        case "decimals":
                            newValue = String.Format(newValue.ToString(), FormatOpt);
                            break;
                        case "rounding":
                            // Rounds to the argument's number of decimals, with halves going away
                            // from zero. 2.5 with "rounding:0" gives 3, where banker's rounding
                            // would give 2.
                            newValue = Math.Round(Convert.ToDouble(newValue), Convert.ToInt32(FormatOpt), MidpointRounding.AwayFromZero);
                            break;
                        case "currency":
                            // Swaps the decimal point for a comma in the value's text, so "12.5"
                            // becomes "12,5".
                            if (newValue.ToString().Contains("."))
                                newValue = newValue.ToString().Replace(".", ",");
                            break;
                        case "values":
                            {
                                // Maps the value through a list such as
                                // "values:[A:Active,I:Inactive,null:Unknown]". The first and last
                                // characters of the argument are dropped as brackets, entries are
                                // split on ',', and each entry is split on ':'. Keys compare
                                // case-insensitively, so "a" becomes "Active". A value with no
                                // matching key takes the "null" entry, here "Unknown"; without
                                // that entry it stays unchanged.
                                bool Found = false;
                                string Format = FormatOpt.ToString().Trim();
                                Format = Format.Substring(1, Format.Length - 2);
                                var opts = Format.Split(',');
                                BaseCollection col = new BaseCollection();
                                for (int x = 0; x <= opts.Length - 1; x++)
                                {
                                    string key = opts[x].Split(':')[0];
                                    string val = opts[x].Split(':')[1];

                                    col.Add(key, val);
                                }

                                // The loop does not stop at a match, so when keys differing only
                                // in case both match, the later one wins.
                                for (int i = 0; i <= col.Count - 1; i++)
                                {
                                    if (col.Keys.ToArray()[i].ToString().ToLower() == newValue.ToString().ToLower())
                                    {
                                        newValue = col.Values.ToArray()[i];
                                        Found = true;
                                    }
                                }

                                //set default if key its not found
                                if (!Found && col.Keys.Contains("null"))
                                {
                                    newValue = col["null"];
                                }
                            }
                            break;
                        case "string":
                            {
                                // string:lowercase and string:uppercase change case. A numeric
                                // argument truncates, so "string:3" turns "Madrid" into "Mad". Any
                                // other argument leaves the value as it is.
                                if (FormatOpt.ToLower() == "lowercase")
                                {
                                    newValue = newValue.ToString().ToLower();
                                }
                                else if (FormatOpt.ToLower() == "uppercase")
                                {
                                    newValue = newValue.ToString().ToUpper();
                                }
                                else
                                {
                                    int maxLength;
                                    if (Int32.TryParse(FormatOpt.ToString(), out maxLength))
                                    {
                                        if (newValue.ToString().Length > Convert.ToInt32(FormatOpt))
                                            newValue = newValue.ToString().Substring(0, Convert.ToInt32(FormatOpt));
                                    }
                                }
                            }
                            break;
                        case "bool":
                            {
                                // bool picks by blankness, not truth. A blank value (null, DBNull
                                // or "") becomes the first option and any other value the second:
                                // "bool:No,Yes" turns "" into "No" and "0" into "Yes". Without a
                                // comma, blank values take the whole argument and the rest stay
                                // unchanged.
                                if (IsBlank(newValue))
                                {
                                    if (FormatOpt.Contains(","))
                                        newValue = FormatOpt.Split(',')[0];
                                    else
                                        newValue = FormatOpt;
                                }
                                else
                                {
                                    if (FormatOpt.Contains(","))
                                        newValue = FormatOpt.Split(',')[1];
                                }
                            }
                            break;
                        case "boolmap":
                            {
                                // boolmap picks by truth through ConvertToBoolean.
                                // "boolmap:Yes,No" gives "Yes" for 1 or "true" and "No" for 0 or
                                // "false"; without a comma only true values are replaced. Text
                                // that is not a boolean makes ConvertToBoolean throw, and the
                                // catch below leaves the value unmapped.
                                if (ConvertToBoolean(newValue))
                                {
                                    if (FormatOpt.Contains(","))
                                        newValue = FormatOpt.Split(',')[0];
                                    else
                                        newValue = FormatOpt;
                                }
                                else
                                {
                                    if (FormatOpt.Contains(","))
                                        newValue = FormatOpt.Split(',')[1];
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {}

            // Any failure while applying an option, such as a bad argument or a null value, is
            // ignored, and the value is used as it stood at that point. Without a type, the
            // value's own ToString is used, and null removes the marker.
            if (type == null)
            {
                if (newValue == null)
                    return str.Replace(marker, "");
                else
                    return str.Replace(marker, newValue.ToString());
            }

            // Double and DateTime values are written with the invariant culture, so 1.5 appears as
            // "1.5" whatever the thread culture. Other types use their own ToString.
            if (type == Type.GetType("System.Double"))
            {
                return str.Replace(marker, Convert.ToDouble(newValue).ToString(CultureInfo.InvariantCulture));
            }
            else if (type == Type.GetType("System.DateTime"))
            {
                return str.Replace(marker, ((DateTime)newValue).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                return str.Replace(marker, newValue.ToString());
            }
        }


        /// <summary>
        /// Copies every pair into a new BaseCollection in array order, and repeated keys go to Add
        /// as they come. KeyValuePairsToUniqueKeyCollection keeps only the first value seen for
        /// each key and skips later repeats.
        /// </summary>
        public static BaseCollection KeyValuePairsToCollection(KeyValuePairs[] arr)
        {
            BaseCollection data = new BaseCollection();

            foreach (KeyValuePairs item in arr)
            {
                data.Add(item.Key, item.Value);
            }

            return data;
        }

        public static BaseCollection KeyValuePairsToUniqueKeyCollection(KeyValuePairs[] arr)
        {
            //avoid to add duplicated keys
            BaseCollection data = new BaseCollection();

            foreach (KeyValuePairs item in arr)
            {
                if(!data.ContainsKey(item.Key))
                    data.Add(item.Key, item.Value);
            }

            return data;       
        }

        /// <summary>
        /// Blank means null, DBNull, or a value whose text is empty. Whitespace such as " " is not
        /// blank, and neither is a boxed 0 or false.
        /// </summary>
        public static bool IsBlank(object aValue)
        {
            return Convert.IsDBNull(aValue) || IsNull(aValue) || aValue.ToString() == "";
        }

        public static bool IsNull(object aValue)
        {
            return aValue == null;
        }

        /// <summary>
        /// Integer text converts by a non-zero test, so "2" and "-1" are true and "0" is false.
        /// Anything else goes to Convert.ToBoolean, which accepts "True" or "false" in any case and
        /// throws FormatException on text like "yes". A null argument throws.
        /// </summary>
        public static bool ConvertToBoolean(object aValue)
        {
            int dbInt;
            if (!Int32.TryParse(aValue.ToString(), out dbInt))
                return Convert.ToBoolean(aValue);

            return Convert.ToBoolean(dbInt);
        }

        /// <summary>
        /// Produces display text with fixed conventions. Dates use the dd-MM-yyyy pattern, and
        /// float, double and decimal values have '.' turned into ','. Everything else uses
        /// ToString. A null value throws, since its type is read first.
        /// </summary>
        public static string ObjectToStr(object aValue)
        {
            switch (Type.GetTypeCode(aValue.GetType()))
            {
                case TypeCode.Boolean: return aValue.ToString();
                case TypeCode.String: return aValue.ToString();
                case TypeCode.Char: return Convert.ToString(aValue);
                case TypeCode.DateTime: return Convert.ToDateTime(aValue).ToString("dd-MM-yyyy");
                case TypeCode.Empty: return "";
                case TypeCode.DBNull: return "";
                case TypeCode.Single: return aValue.ToString().Replace(".", ",");
                case TypeCode.Double: return aValue.ToString().Replace(".", ",");
                case TypeCode.Decimal: return aValue.ToString().Replace(".", ",");
                case TypeCode.SByte: return aValue.ToString();
                case TypeCode.Byte: return aValue.ToString();
                case TypeCode.Int16: return aValue.ToString();
                case TypeCode.UInt16: return aValue.ToString();
                case TypeCode.Int32: return aValue.ToString();
                case TypeCode.UInt32: return aValue.ToString();
                case TypeCode.Int64: return aValue.ToString();
                case TypeCode.UInt64: return aValue.ToString();
                default: return aValue.ToString();
            }
        }

        //converts a JSON object string to a KeyValuePairs[]
        public static KeyValuePairs[] StringObjectToKeyValuePairs(string string_object)
        {
            // Parses the text, which must hold a JSON object, into a dictionary. Each top-level
            // property becomes one KeyValuePairs with the property name as key.
            Dictionary<string, object> Dict = JObject.FromObject(JsonConvert.DeserializeObject<object>(string_object)).ToObject<Dictionary<string, object>>();

            int Ctr = 0;
            var Data = new KeyValuePairs[Dict.Keys.Count];
            foreach (string Key in Dict.Keys)
            {
                Data[Ctr] = new KeyValuePairs(Key, Dict[Key]);
                Ctr++;
            }

            return Data;
        }

        /// <summary>
        /// Convierte una cadena de valores en el tipo indicado por aType 
        /// lo hace util cuando tenemos un tipo obtenido mediante la instruccion GetType() de C#
        /// </summary>
        /// <param name="aValue">cadena a convertir</param>
        /// <param name="aType">tipo al que sera convertida la cadena</param>
        /// <returns></returns>
        public static object StrToObject(string atype, string aValue)
        {
            // Only the last dot-separated segment is kept and prefixed with "System.", so
            // "System.Int32" and "Int32" both resolve to Int32. A name that is not a System type
            // makes Type.GetType return null; Type.GetTypeCode(null) gives TypeCode.Empty, and the
            // result is null.
            string[] split = atype.Split('.');
            return StrToObject(Type.GetType("System." + split[split.GetUpperBound(0)]), aValue);
        }

        public static object StrToObject(Type aType, string aValue)
        {
            return StrToObject(Type.GetTypeCode(aType), aValue);
        }

        public static object StrToObject(TypeCode aType, string aValue)
        {
            // Parsing uses the current culture, so under a comma-decimal culture "1,5" parses as
            // the Double 1.5. Invalid text throws FormatException.
            switch (aType)
            {
                case TypeCode.Boolean: return Boolean.Parse(aValue);
                case TypeCode.Byte: return Byte.Parse(aValue);
                // Types without a dedicated TypeCode, Guid for example, report Object and get the
                // text back unchanged.
                case TypeCode.Object:
                case TypeCode.Char:
                case TypeCode.String: return aValue;
                case TypeCode.DateTime: return DateTime.Parse(aValue);
                case TypeCode.DBNull: return DBNull.Value;
                case TypeCode.Decimal: return Decimal.Parse(aValue);
                case TypeCode.Double: return Double.Parse(aValue);
                case TypeCode.Int16: return Int16.Parse(aValue);
                case TypeCode.Int32: return Int32.Parse(aValue);
                case TypeCode.Int64: return Int64.Parse(aValue);
                case TypeCode.Empty: return null;
                case TypeCode.Single: return Single.Parse(aValue);
                case TypeCode.SByte: return SByte.Parse(aValue);
                case TypeCode.UInt16: return UInt16.Parse(aValue);
                case TypeCode.UInt32: return UInt32.Parse(aValue);
                case TypeCode.UInt64: return UInt64.Parse(aValue);
                default: return aValue;
            }
        }


        /// <summary>
        /// Copies the files first, then recurses into each subdirectory, creating destination
        /// folders as needed. CopyTo does not overwrite, so a file already in the destination
        /// throws. Every error at any depth is rewrapped as InvalidOperationException carrying only
        /// its message, so nested failures repeat the prefix once per level.
        /// </summary>
        public static void DirCopy(DirectoryInfo aDirOrg, DirectoryInfo aDirDst)
        {
            try
            {

                if (!aDirOrg.Exists)
                {
                    throw new InvalidOperationException("El directorio " + aDirOrg.FullName + " no existe");
                }

                if (!aDirDst.Exists)
                {
                    aDirDst.Create();
                }

                foreach (FileInfo fi in aDirOrg.GetFiles())
                {
                    fi.CopyTo(System.IO.Path.Combine(aDirDst.FullName, fi.Name));
                }

                foreach (DirectoryInfo di in aDirOrg.GetDirectories())
                {
                    DirCopy(di, new DirectoryInfo(System.IO.Path.Combine(aDirDst.FullName, di.Name)));
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al copiar el directorio, detalle: " + ex.Message);
            }
        }

        /// <summary>
        /// Accepts "true", "1", "on", "checked" or "si" in any case. Every other string, including
        /// "yes" and "", gives false, and a null argument throws.
        /// </summary>
        public static bool StrToBool(string aStr)
        {
            string aValue = aStr.ToLower();
            if (aValue == "true" || aValue == "1" || aValue == "on" || aValue == "checked" || aValue == "si")
                return true;
            else
                return false;
        }

        public static string GetHtmlFromXML(string xsltPath, XsltArgumentList arguments, string xml)
        {
            // The XML is read as UTF-8 bytes. Malformed XML throws from the XPathDocument
            // constructor outside the try, so it is not wrapped.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            XPathDocument doc = new XPathDocument(stream);
            StringWriter writer = new StringWriter();

            XslCompiledTransform xslt = new XslCompiledTransform();

            try
            {
                // The stylesheet is loaded and compiled from xsltPath on every call. Load and
                // Transform errors become InvalidOperationException with the original as inner
                // exception.
                xslt.Load(xsltPath);
                xslt.Transform(doc, arguments, writer);
                return writer.ToString();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Could not create document.", ex);
            }
            finally
            {
                stream.Dispose();
                writer.Dispose();
            }
        }

        public static XmlDocument GetXMLFromUrl(string xmlUrl)
        {
            Stream stream = null;
            try
            {
                // Any failure, such as an unreachable URL or invalid XML, is wrapped with the URL
                // in the message and the original as inner exception.
                WebRequest wrGETURL = WebRequest.Create(xmlUrl);

                //Create a response for this request.
                stream = wrGETURL.GetResponse().GetResponseStream();

                XmlDocument document = new XmlDocument();
                // With XmlResolver set to null, the document does not fetch external resources
                // such as DTDs or entities while it loads.
                document.XmlResolver = null;
                document.Load(stream);

                return document;

            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format("Could not load URL: {0}", xmlUrl), ex);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Read All Inner Exceptions
        /// http://www.dotnetmonster.com/Uwe/Forum.aspx/csharp/544/Best-way-to-Git-complete-errormessage-with-all-innerexceptions
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string ReadInnerExceptions(Exception ex)
        {
            // Recurses down the InnerException chain, appending each message under an
            // "InnerException:" line. An exception with two nested causes yields three messages,
            // outermost first.
            string msg = ex.Message;
            if (ex.InnerException != null)
            {
                msg = msg + System.Environment.NewLine + "InnerException: " + System.Environment.NewLine + ReadInnerExceptions(ex.InnerException);
            }
            return msg;
        }

        /// <summary>
        /// Rotate and delete EXIF metadata
        /// </summary>
        /// <param name="byteStream"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static byte[] RotateAndDeleteExif(byte[] byteStream, string extension)
        {
            MemoryStream stream = new MemoryStream(byteStream);
            RotateFlipType rotateflip = RotateFlipType.RotateNoneFlipNone;
            Bitmap img = (Bitmap)Image.FromStream(stream);
            foreach (PropertyItem prop in img.PropertyItems)
            {
                // EXIF tag 0x0112 (274) holds the orientation: 1 is upright, 3 is upside down, and
                // 6 and 8 need a quarter turn one way or the other. Mirrored values (2, 4, 5, 7)
                // and images without the tag keep RotateNoneFlipNone and are not turned.
                if (prop.Id == 0x0112)
                {
                    int orientationValue = BitConverter.ToInt16(prop.Value, 0);
                    switch (orientationValue)
                    {
                        case 1:
                            rotateflip = RotateFlipType.RotateNoneFlipNone;
                            break;
                        case 3:
                            rotateflip = RotateFlipType.Rotate180FlipNone;
                            break;
                        case 6:
                            rotateflip = RotateFlipType.Rotate90FlipNone;
                            break;
                        case 8:
                            rotateflip = RotateFlipType.Rotate270FlipNone;
                            break;
                    }
                }
            }
            if (rotateflip != RotateFlipType.RotateNoneFlipNone)
            {
                // After the pixels are turned, the first byte of the orientation value is zeroed
                // and written back so that viewers do not rotate the image a second time. Only
                // this tag is changed here.
                PropertyItem prop = img.GetPropertyItem(274);
                img.RotateFlip(rotateflip);
                prop.Value[0] = 0;
                img.SetPropertyItem(prop);
            }

            MemoryStream ms = new MemoryStream();
            // The output format follows only the extension: anything containing "png" is saved as
            // PNG, and everything else as JPEG, whatever the input was.
            if (extension.ToLower().Contains("png"))
                img.Save(ms, ImageFormat.Png);
            else
                img.Save(ms, ImageFormat.Jpeg);

            byte[] imageBytes = ms.GetBuffer();

            img.Dispose();
            ms.Close();

            return imageBytes;
        }



        public static byte[] GetMiniature(string filePath, int width, int height)
        {
            //if null set default values
            width = IsBlank(width) || width == 0 ? 75 : width;
            height = IsBlank(height) || height == 0 ? 75 : height;

            //Image preview
            string extension = Path.GetExtension(filePath);

            ImageFormat imgFormat;

            byte[] imgArr = null;
            // Only these exact lower-case extensions produce a thumbnail; "photo.JPG" or a .bmp
            // file returns null.
            if (new[] { ".png", ".jpeg", ".jpg", ".gif" }.Contains(Path.GetExtension(filePath)))
            {
                switch (extension)
                {
                    case ".png":
                        imgFormat = ImageFormat.Png;
                        break;
                    case ".jpeg":
                    case ".jpg":
                        imgFormat = ImageFormat.Jpeg;
                        break;
                    case ".gif":
                        imgFormat = ImageFormat.Gif;
                        break;
                    default:
                        imgFormat = ImageFormat.Png;
                        break;
                }

                MemoryStream ms = new MemoryStream();

                Image org = Image.FromFile(filePath);

                //get real image size
                var imgSzHeight = org.Height;
                var imgSzWidth = org.Width;

                //compare requested with real size, if requested size its greater, set default size
                Image smallImage =
                    org.GetThumbnailImage(width > imgSzWidth ? imgSzWidth : width, height > imgSzHeight ? imgSzHeight : height, () => false, IntPtr.Zero);

                smallImage.Save(ms, imgFormat);

                imgArr = ms.GetBuffer();

                org.Dispose();
                smallImage.Dispose();
                ms.Close();

            }

            return imgArr;
        }




        #region DATASET_TOEXCEL_TAKEN
        // Given a document name and a dataset, 
        //create a .xlsx worksheet file containing a WorksheetPart.
        public static WorkbookStylesPart Worksheet_Style(SpreadsheetDocument document)
        {
            //add style
            WorkbookStylesPart styleSheet = document.WorkbookPart.AddNewPart<WorkbookStylesPart>();

            // Builds the workbook's style part. DataSetToExcel refers to its entries by position,
            // so the order of the appends below fixes what each index means. It must be called
            // after the workbook part exists, since the new part is added to
            // document.WorkbookPart.
            var Stylesheet = new Stylesheet();

            // Font 0 is Calibri 11 and serves as the default; font 1 is bold and used by the
            // header cells.
            var Font = new Font();
            var FontName = new FontName() { Val = "Calibri" };
            var FontSize = new FontSize() { Val = 11D };
            Font.Append(FontName);
            Font.Append(FontSize);

            var FontBold = new Font();
            var Bold = new Bold();
            FontBold.Append(Bold);

            var Fonts = new Fonts();
            Fonts.Append(Font);
            Fonts.Append(FontBold);



            // The fill and border lists hold one default entry each, which the cell formats refer
            // to as index 0.
            var Fill = new Fill();
            var Fills = new Fills();
            Fills.Append(Fill);

            var Border = new Border();
            var Borders = new Borders();
            Borders.Append(Border);

            var CellFormats = new CellFormats();

            // Cell format indexes as DataSetToExcel uses them: 0 is plain and 1 bold for headers.
            // 2 applies built-in number format 14, a date format, for DateTime cells. 3 applies
            // built-in format 4 ("#,##0.00") and is given to Boolean cells. 4 applies built-in
            // format 1 ("0") and is given to numeric cells.
            var CellFormat1 = new CellFormat() { FontId = 0U, FillId = 0U, BorderId = 0U };
            var CellFormat2 = new CellFormat() { FontId = 1U }; //is bold
            var CellFormat3 = new CellFormat() { BorderId = 0U, FillId = 0U, FontId = 0U, NumberFormatId = 14U, FormatId = 0U, ApplyNumberFormat = true };
            var CellFormat4 = new CellFormat() { BorderId = 0U, FillId = 0U, FontId = 0U, NumberFormatId = 4U, FormatId = 0U, ApplyNumberFormat = true };
            var CellFormat5 = new CellFormat() { BorderId = 0U, FillId = 0U, FontId = 0U, NumberFormatId = 1U, FormatId = 0U, ApplyNumberFormat = true };

            CellFormats.Append(CellFormat1);
            CellFormats.Append(CellFormat2);
            CellFormats.Append(CellFormat3);
            CellFormats.Append(CellFormat4);
            CellFormats.Append(CellFormat5);

            Stylesheet.Append(Fonts);
            Stylesheet.Append(Fills);
            Stylesheet.Append(Borders);
            Stylesheet.Append(CellFormats);

            styleSheet.Stylesheet = Stylesheet;
            styleSheet.Stylesheet.Save();

            return styleSheet;
        }

        /// <summary>
        /// Writes each DataTable of the DataSet to its own sheet in a new .xlsx file at Path,
        /// replacing any existing file. Row 1 holds the column names in bold and data rows follow
        /// from row 2; each cell's data type and style come from its column's .NET type. Returns
        /// true on success; every failure is rethrown as InvalidOperationException, so false is
        /// never returned.
        /// </summary>
        public static bool DataSetToExcel(string Path, DataSet ds)
        {
            try
            {
                //Delete if file already exists
                if (File.Exists(Path))
                {
                    File.Delete(Path);
                }

                // Create a spreadsheet document by supplying the filepath.
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(Path, SpreadsheetDocumentType.Workbook))
                {

                    // Add a WorkbookPart to the document.
                    WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
                    workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                    var sheets = workbookPart.Workbook.AppendChild<Sheets>(new DocumentFormat.OpenXml.Spreadsheet.Sheets());
                    // The style part is created once for the whole workbook, before any sheet, so
                    // every StyleIndex below points into it.
                    Worksheet_Style(spreadsheetDocument);

                    // z counts the sheets, so the first table gets SheetId 1, the second 2, and so
                    // on; each sheet is named after its table.
                    int z = 0;
                    //create one sheet for each datatable into the dataset
                    foreach (DataTable dt in ds.Tables)
                    {
                        // Add a WorksheetPart to the WorkbookPart.
                        WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                        var sheetData = new SheetData();
                        worksheetPart.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet(sheetData);

                        // Add Sheets to the Workbook.
                        z = z + 1;

                        // Append a new worksheet and associate it with the workbook.
                        Sheet sheet = new Sheet()
                        {
                            Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                            SheetId = Convert.ToUInt32(z), //sheet id should start with 1
                            Name = dt.TableName
                        };
                        sheets.Append(sheet);

                        // rn and cn are 1-based row and column numbers passed to GetCellName, with
                        // the header in row 1.
                        UInt32 rn = 1; //row number
                        int cn = 0; //column number

                        //Column Headers
                        Row headerRow = new Row { RowIndex = new UInt32Value(rn) };
                        List<string> columns = new List<string>();

                        // columns records the header order, so every data row writes its cells in
                        // the same order as the headers.
                        foreach (DataColumn column in dt.Columns)
                        {
                            cn = cn + 1;
                            columns.Add(column.ColumnName);
                            Cell cell = new Cell();
                            cell.CellReference = GetCellName(cn, rn);
                            cell.DataType = CellValues.String;
                            cell.CellValue = new CellValue(column.ColumnName);
                            cell.StyleIndex = 1U;
                            headerRow.AppendChild(cell);
                        }
                        sheetData.AppendChild(headerRow);

                        //rows
                        foreach (DataRow dsrow in dt.Rows)
                        {
                            // cn restarts for each row while rn carries on, so the first data row
                            // is row 2 and its cells are A2, B2 and so on.
                            cn = 0;
                            rn = rn + 1; //starts in the next row

                            Row newRow = new Row { RowIndex = new UInt32Value(rn) };
                            foreach (String col in columns)
                            {
                                cn = cn + 1;
                                Cell cell = new Cell();
                                cell.CellReference = GetCellName(cn, rn);
                                // The cell kind is chosen by the name of the column's DataType. A
                                // blank value (null, DBNull or empty text) still adds the cell
                                // with its type and style but no value.
                                string type = dt.Columns[col].DataType.Name;
                                switch (type)
                                {
                                    case "DateTime":
                                        cell.DataType = CellValues.Date;
                                        cell.StyleIndex = 2U;

                                        if (IsBlank(dsrow[col]))
                                        {
                                            cell.CellValue = null;
                                            break;
                                        }

                                        //need to verify the date
                                        var value = Convert.ToDateTime(dsrow[col]);
                                        // The date is stored as ISO 8601 text, matching the Date
                                        // cell type. Convert.ToDateTime above
                                        // throws on values that are not dates.
                                        cell.CellValue = new CellValue(value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                                        break;
                                    case "Guid":
                                        cell.DataType = CellValues.String;
                                        cell.StyleIndex = 0U;
                                        if (IsBlank(dsrow[col]))
                                        {
                                            cell.CellValue = null;
                                            break;
                                        }
                                        // Guids are written as plain text with the default style.
                                        cell.CellValue = new CellValue(Convert.ToString(dsrow[col], CultureInfo.CurrentCulture.DateTimeFormat));
                                        break;
                                    case "Int64":
                                    case "Int16":
                                    case "Int32":
                                    case "Decimal":
                                    case "Double":
                                        // Only Int16, Int32, Int64, Decimal and Double columns
                                        // become Number cells with style 4. Other numeric types
                                        // such as Single or Byte fall to the default branch as
                                        // text.
                                        cell.DataType = CellValues.Number;
                                        cell.StyleIndex = 4U;
                                        if (IsBlank(dsrow[col]))
                                        {
                                            cell.CellValue = null;
                                            break;
                                        }

                                        // Number text uses the invariant culture so the stored
                                        // value is a valid spreadsheet number.
                                        object dt_val = Convert.ToString(dsrow[col], CultureInfo.InvariantCulture);
                                        cell.CellValue = new CellValue(dt_val.ToString());
                                        break;
                                    case "Boolean":
                                        cell.DataType = CellValues.Boolean;
                                        // Boolean cells take style 3.
                                        cell.StyleIndex = 3U;
                                        if (IsBlank(dsrow[col]))
                                        {
                                            cell.CellValue = null;
                                            break;
                                        }
                                        // Booleans are stored as 1 or 0 inside a
                                        // Boolean-typed cell.
                                        cell.CellValue = new CellValue(Convert.ToBoolean(dsrow[col]) ? "1" : "0");
                                        break;
                                    // Every type not matched above lands here as a String cell
                                    // holding its ToString text; for example, a TimeSpan of 90
                                    // minutes is written as "01:30:00".
                                    default: // "String"
                                        cell.DataType = CellValues.String;
                                        cell.StyleIndex = 0U;
                                        if (IsBlank(dsrow[col]))
                                        {
                                            cell.CellValue = null;
                                            break;
                                        }
                                        dt_val = Convert.ToString(dsrow[col]);
                                        cell.CellValue = new CellValue(dt_val.ToString());
                                        break;
                                }

                                newRow.AppendChild(cell);
                            }

                            sheetData.AppendChild(newRow);
                        }
                    }

                    // Save the workbook.
                    workbookPart.Workbook.Save();
                }

                return true;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception and its message is reused.
                throw new InvalidOperationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Turns a 1-based column number and a row number into an A1-style reference, using base 26
        /// with letters A to Z and no zero digit. For column 28, ln = 27 % 26 = 1 gives 'B', then
        /// (28 - 1) / 26 = 1 gives 'A', so row 5 yields "AB5".
        /// </summary>
        private static string GetCellName(int pNumeroColuna, uint pNumeroLinha)
        {
            string cell = String.Empty;

            while (pNumeroColuna > 0)
            {
                int ln = (pNumeroColuna - 1) % 26;

                cell = Convert.ToChar(65 + ln).ToString() + cell;
                // Subtracting ln before dividing removes the digit just written. For column 26, ln
                // is 25 ('Z') and (26 - 25) / 26 is 0, so the loop ends with "Z" alone.
                pNumeroColuna = (pNumeroColuna - ln) / 26;
            }
            return cell + pNumeroLinha.ToString();
        }
        #endregion

        public static long fileSize(string path)
        {
            var fi = new FileInfo(path);
            // Returns the size in bytes; Length throws FileNotFoundException for a file that does
            // not exist.
            return IsBlank(fi) ? 0 : fi.Length;
        }

        /// <summary>
        /// Returns the image as bare base64, with no data URI prefix, unlike GetStorageImage. A
        /// missing file yields a blank 400x128 bitmap instead of an error.
        /// </summary>
        public static string imgPathToB64(string AbsolutePath)
        {
            var b64 = "";

            //default not found image
            System.Drawing.Image img;
            if (File.Exists(AbsolutePath))
            {
                img = Image.FromFile(AbsolutePath);
            }
            else
            {
                //creates an empty image if missing
                Bitmap bitmap = new Bitmap(400, 128);
                img = new Bitmap(bitmap);
                bitmap.Dispose();
            }

            //clone of the same image
            System.Drawing.Image imgold = (System.Drawing.Image)img.Clone();

            using (MemoryStream m = new MemoryStream())
            {
                //save preview
                try
                {
                    // Re-encodes in the image's own format; if that save throws, the image is
                    // saved as PNG instead.
                    img.Save(m, img.RawFormat);
                }
                catch
                {
                    //default help - gif format fix
                    img.Save(m, ImageFormat.Png);
                }

                // Convert Image to byte[]
                byte[] imageBytes = m.ToArray();

                // Convert byte[] to Base64 String
                b64 = Convert.ToBase64String(imageBytes);
            }

            img.Dispose();
            imgold.Dispose();

            return b64;
        }

        public class typescriptLibrary
        {
            public string filePath;
            public string content;
        }

        /// <summary>
        /// Scans ProjectPath recursively and returns three entries. "SchemaIntellisense" is a set
        /// of quoted strings found in .html files. "MonacoLibraries" and "MonacoLibrariesDist" hold
        /// the .ts files split by folder, each with a rewritten path and its text.
        /// </summary>
        public static BaseCollection loadMonacoDefinitions(string ProjectPath)
        {
            BaseCollection bLists = new BaseCollection();
            var aLibraries = new List<typescriptLibrary>(); //to save into angular project
            var aLibrariesDist = new List<typescriptLibrary>(); //to save into root dist path

            // A HashSet, so each quoted string is kept once however many files contain it.
            HashSet<string> cValues = new HashSet<string>();

            // Both searches include every subfolder, node_modules too; the .ts list is filtered
            // below, but the .html list is not.
            string[] fileEntries = Directory.GetFiles(ProjectPath, "*.ts", SearchOption.AllDirectories);
            string[] fileEntries2 = Directory.GetFiles(ProjectPath, "*.html", SearchOption.AllDirectories);

            var rDoubleQuote = new Regex(@"'[^']+?'"); //devil regex
                                                       //2021/03/23: includes service part 
            var rImportMatch = new Regex(@"^} from '[^']+?'|[^from] '[^']+?'"); //devil regex enhanced

            foreach (var item in fileEntries2)
            {
                string[] fileLines = File.ReadAllLines(item);

                foreach (var line in fileLines)
                {
                    // A line qualifies when it starts with "} from '...'", or when it has a quoted
                    // string preceded by a space and one character other than f, r, o or m.
                    if (rImportMatch.IsMatch(line))
                    {
                        // The line is split on commas, and each piece holding a single-quoted
                        // string is kept, trimmed, with all single and double quotes removed. "x:
                        // 'users', y: 'orders'" adds "x: users" and "y: orders".
                        foreach (var lvl2 in line.Split(','))
                        {
                            if (rDoubleQuote.IsMatch(lvl2.Trim()))
                            {
                                cValues.Add(lvl2.Replace("\"", "").Replace("'", "").Trim());
                            }
                        }
                    }
                }
            }

            bLists.Add("SchemaIntellisense", cValues);

            // Paths are compared as Windows paths built from ProjectPath with backslashes, so
            // ProjectPath must match the form Directory.GetFiles returns.
            foreach (var item in fileEntries)
            {
                // Files under node_modules are skipped here.
                if (!item.Contains(ProjectPath + @"\node_modules"))
                {
                    // .ts files under ProjectPath\assets go to the dist list, files under
                    // ProjectPath\src\assets are left out, and all others go to the main list.
                    if (item.Contains(ProjectPath + @"\assets"))
                    {
                        typescriptLibrary tsLibrary = new typescriptLibrary();

                        tsLibrary.filePath = "file:///" + Path.GetFullPath(item).Replace(ProjectPath, "src\\").Replace("\\", "/");
                        tsLibrary.content = File.ReadAllText(item);

                        aLibrariesDist.Add(tsLibrary);
                    }
                    else if (!item.Contains(ProjectPath + @"\src\assets"))
                    {
                        typescriptLibrary tsLibrary = new typescriptLibrary();

                        tsLibrary.filePath = "file:///" + Path.GetFullPath(item).Replace(ProjectPath, "src\\").Replace("\\", "/");
                        tsLibrary.content = File.ReadAllText(item);

                        aLibraries.Add(tsLibrary);
                    }
                }
            }

            bLists.Add("MonacoLibraries", aLibraries);
            bLists.Add("MonacoLibrariesDist", aLibrariesDist);
            return bLists;
        }





        /// <summary>
        /// True only when the current process is the Visual Studio IDE (devenv); a program started
        /// from it runs under its own process name and gives false.
        /// </summary>
        public static bool IsRunningInVisualStudio()
        {
            string executableName = Process.GetCurrentProcess().ProcessName;
            return executableName.Equals("devenv", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The project name from the settings file, normalized as NormalizeString does; null when
        /// the file does not set it.
        /// </summary>
        public static string ProjectName
        {
            get
            {
                // The settings file is re-read on every access, so a value written by UpdateJson
                // shows up at once.
                string projectName = ReadJsonValue("ProjectName");
                return IsBlank(projectName) ? null : NormalizeString(projectName);
            }
        }

        /// <summary>
        /// Makes a name safe for file and database names: accents are removed, every character
        /// that is not a letter or a digit becomes an underscore, and the result is lower case.
        /// For example "Tienda Pérez" gives "tienda_perez".
        /// </summary>
        public static string NormalizeString(string text)
        {
            if (text == null)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    sb.Append(char.IsLetterOrDigit(ch) ? ch : '_');
            }
            return sb.ToString().Normalize(NormalizationForm.FormC).ToLowerInvariant();
        }

        /// <summary>
        /// Reads a value from the program's settings file (appsettings.json). The key is a path
        /// with ':' between levels, as in "MailSettings:Configured"; a section comes back as its
        /// JSON text. Null when the key is not in the file.
        /// </summary>
        public static string ReadJsonValue(string key)
        {
            // The file is read and parsed on every call. Each ':' segment steps one object level
            // down, and property names match case-sensitively. A step onto a missing property or a
            // non-object value makes the token null, and it stays null.
            JToken token = JObject.Parse(File.ReadAllText(SettingsFile()));
            foreach (string part in key.Split(':'))
            {
                token = token is JObject obj ? obj[part] : null;
            }
            // Scalars come back as plain text, with strings losing their JSON quotes.
            return token?.ToString();
        }

        /// <summary>
        /// Writes a value into the program's settings file (appsettings.json), or into
        /// settingsFile when one is given. The key is a path with ':' between levels; missing
        /// levels are created, and an existing value is replaced.
        /// </summary>
        public static void UpdateJson(string key, object value, string settingsFile = null)
        {
            string file = settingsFile ?? SettingsFile();
            // A missing file starts from an empty object, so the first write creates it.
            JObject json = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            string[] parts = key.Split(':');
            JObject parent = json;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                // A missing level, or one holding a non-object value, is replaced by a new empty
                // object. For "A:B:C" with A = 5, A becomes {"B":{"C":value}}.
                if (parent[parts[i]] is not JObject child)
                {
                    child = new JObject();
                    parent[parts[i]] = child;
                }
                parent = child;
            }
            // value is serialized with JToken.FromObject, so objects become nested JSON. Null
            // writes an explicit JSON null instead of removing the key.
            parent[parts[parts.Length - 1]] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            // The whole file is rewritten, indented, in one call.
            File.WriteAllText(file, json.ToString(Newtonsoft.Json.Formatting.Indented));
        }

        /// <summary>
        /// The settings file the program loaded: the last appsettings.json among its JSON
        /// configuration sources.
        /// </summary>
        private static string SettingsFile()
        {
            var configuration = (Microsoft.Extensions.Configuration.IConfigurationRoot)OBRIVIA.ServiceProvider.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));
            // Only files named exactly "appsettings.json" count, so environment files such as
            // appsettings.Development.json are never chosen. Sources without a file provider are
            // skipped. The last match is taken because later sources take precedence in the
            // configuration.
            var settingsFile = configuration.Providers.OfType<Microsoft.Extensions.Configuration.Json.JsonConfigurationProvider>()
                .Select(p => p.Source.FileProvider?.GetFileInfo(p.Source.Path))
                .LastOrDefault(fi => fi != null && fi.Exists && fi.Name == "appsettings.json");
            if (settingsFile == null)
                throw new FileNotFoundException("The program's settings file appsettings.json was not found.");
            // PhysicalPath is the file's location on disk, which ReadJsonValue and UpdateJson open
            // directly.
            return settingsFile.PhysicalPath;
        }

        /// <summary>
        /// The databases the application deploys and updates, as the configuration database lists
        /// them in DbConnectionStrings (one per ConnStringId), each with the connection string of
        /// the same name from the settings. With connectionName only that entry is read. The
        /// configuration database's own entry (ConfConnectionString) is left out of a full read
        /// unless loadConfDatabase is set. UpdateAvailable is true when the configuration
        /// database's version (fNet_GetCurrentVersion) is lower than the application's.
        /// </summary>
        public static List<DatabaseModel> LoadDataModels(string confConnectionString, string connectionName = null, bool loadConfDatabase = false)
        {
            var models = new List<DatabaseModel>();
            var configuration = (Microsoft.Extensions.Configuration.IConfiguration)OBRIVIA.ServiceProvider.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));
            var appInfo = (OBRIVIA.IApplicationInfoProvider)OBRIVIA.ServiceProvider.GetService(typeof(OBRIVIA.IApplicationInfoProvider));

            using (var cnn = new System.Data.SqlClient.SqlConnection(confConnectionString))
            {
                cnn.Open();

                string dbVersion;
                using (var cmd = new System.Data.SqlClient.SqlCommand("select dbo.fNet_GetCurrentVersion()", cnn))
                {
                    // A null result leaves the version blank, which turns UpdateAvailable off.
                    dbVersion = cmd.ExecuteScalar()?.ToString();
                }
                // A CompareVersions result above zero means the application's product version is
                // newer than the database's. The same flag is given to every model read.
                bool updateAvailable = !IsBlank(dbVersion) && OBRIVIA.Utilities.Updater.Helpers.NugetHelper.CompareVersions(appInfo.CurrentProductVersion, dbVersion) > 0;

                using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT ConnStringId, UpdateDataModel, BackupDataModel, DacPacName FROM DbConnectionStrings WHERE @connStringId IS NULL OR ConnStringId = @connStringId", cnn))
                {
                    // Passing DBNull for a null connectionName makes the WHERE clause true for
                    // every row, so one query serves both the full read and the single-entry read.
                    cmd.Parameters.AddWithValue("@connStringId", (object)connectionName ?? DBNull.Value);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var model = new DatabaseModel()
                            {
                                Name = reader["ConnStringId"].ToString(),
                                UpdateDataModel = ConvertToBoolean(reader["UpdateDataModel"]),
                                BackupDataModel = ConvertToBoolean(reader["BackupDataModel"]),
                                DacPacName = IsBlank(reader["DacPacName"]) ? null : reader["DacPacName"].ToString(),
                                UpdateAvailable = updateAvailable
                            };
                            // The configuration database's entry is skipped only in a full read;
                            // asking for it by name returns it even without loadConfDatabase.
                            if (connectionName == null && model.IsConf && !loadConfDatabase)
                                continue;
                            // The configuration entry reuses confConnectionString. Others are
                            // looked up by name under ConnectionStrings, and a name with no such
                            // entry gets a null connection string.
                            model.ConnectionString = model.IsConf ? confConnectionString : configuration.GetSection("ConnectionStrings")[model.Name];
                            models.Add(model);
                        }
                    }
                }
                cnn.Close();
            }

            return models;
        }
    }
}
