/*
 * Helpers that rewrite SQL sentences held as strings, format values into SQL text fragments, and
 * convert between ADO.NET tables, JSON arrays, object lists and keyed collections. Every keyword,
 * delimiter and output fragment comes from a StringTable accessor call, so all the matching below
 * depends on the values those calls return. AddWhere and AddTableToWhere use WhereAnalisis to swap
 * each nested subquery for a numbered placeholder, rewrite the flattened outer text, and then
 * restore the subqueries in placeholder order. AddTopLevelCondition uses TopLevelMask instead; the
 * mask has the same length as its input, so regex indices found in the mask can cut the original
 * string. Every FormatField overload reduces its type to a TypeCode and ends in the TypeCode
 * overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using OBRIVIA.Utilities.General;
using OBRIVIA.galriTia;
using Localization;
using Newtonsoft.Json.Linq;

namespace OBRIVIA.Utilities.SQL
{
    /// <summary>
    /// Mostly static helpers; AddTableToWhere, AddTableToWhereSimple and StructToWhere need an
    /// instance, although the class keeps no instance state.
    /// </summary>
    public class SQLUtilities
    {
        /// <summary>
        /// Holds one SQL string and finds nested subqueries in it. Callers loop on IsSubWhere, take
        /// SubQuery, replace that text in Where with a placeholder, and repeat; the loop stops once
        /// the replacements have removed every marker that IsSubWhere looks for.
        /// </summary>
        public class WhereAnalisis
        {
            /// <summary>
            /// The text being analysed. Callers overwrite it through Where after each placeholder
            /// swap, so later calls see the shortened text.
            /// </summary>
            private string _where;

            public WhereAnalisis(string aWhere)
            {
                _where = aWhere;
            }

            public string Where
            {
                get { return _where; }
                set { _where = value; }
            }

            public bool IsSubWhere()
            {
                try
                {

                    // A string no longer than the marker cannot hold it past the skipped prefix,
                    // so false is returned without searching; an empty string also ends here.
                    if (_where.Length <= StringTable.Text283().Length)
                        return false;

                    // The search runs on the upper-cased text and starts at offset
                    // Text283().Length, so a marker that sits only at the very start of the string
                    // does not count as a nested subquery. Example: with a 7-character marker,
                    // only matches at index 7 or later count.
                    if (_where.ToUpper().IndexOf(StringTable.Text283(), StringTable.Text283().Length) >= 0)
                        return true;
                    else
                        return false;

                }
                catch (Exception er)
                {
                    // Any failure, such as a null Where, is rethrown as InvalidOperationException
                    // with Text284 prepended to the inner message.
                    throw new InvalidOperationException(StringTable.Text284() + er.Message, er);
                }
            }

            /// <summary>
            /// Returns the subquery that IsSubWhere detected, starting at the marker and ending
            /// just before the character that closes it.
            /// </summary>
            public string SubQuery()
            {
                try

                {
                    int i, Len;
                    int EndOfSubQuery = 0;

                    // This is the same search as in IsSubWhere, so both methods agree on which
                    // occurrence is the subquery.
                    Len = _where.ToUpper().IndexOf(StringTable.Text283(), StringTable.Text283().Length);
                    if (Len < 0)
                        return StringTable.Text10();

                    // cnt is the nesting depth and starts at 1 for the subquery itself. A Text180
                    // character raises it; a Text108 character lowers it or, at depth 1, marks the
                    // end. Example: Len=10, Text180 at 15 (cnt 2), Text108 at 18 (cnt back to 1),
                    // Text108 at 25 ends the scan, so characters 10 to 24 are returned.
                    int cnt = 1;
                    for (i = Len; i <= _where.Length - 1; i++)
                    {
                        if (_where[i].ToString() == StringTable.Text108())
                        {
                            if (cnt == 1)
                            {
                                EndOfSubQuery = i;
                                break;
                            }
                            else
                                cnt -= 1;
                        }
                        else if (_where[i].ToString() == StringTable.Text180())
                            cnt += 1;
                    }
                    // No closing character was found at depth 1, so the subquery runs to the end
                    // of the string. 0 can serve as the not-found value because any real end index
                    // is at least Len.
                    if (EndOfSubQuery == 0)
                        EndOfSubQuery = _where.Length;

                    return _where.Substring(Len, EndOfSubQuery - Len);
                }
                catch (Exception er)
                {
                    throw new InvalidOperationException(StringTable.Text285() + er.Message, er);
                }
            }

            /// <summary>
            /// Returns aSql from the first Text286 occurrence, found through ToUpper, to the end,
            /// or Text10 when there is none. AddTableToWhere uses it to pick the part of a subquery
            /// it rewrites.
            /// </summary>
            public string WhereSimpleSQL(string aSql)
            {
                try
                {
                    int InitialWhere = aSql.ToUpper().IndexOf(StringTable.Text286());

                    if (InitialWhere < 0)
                        return StringTable.Text10();

                    return aSql.Substring(InitialWhere);
                }
                catch (Exception er)
                {
                    throw new InvalidOperationException(StringTable.Text287() + er.Message, er);
                }

            }


        }

        /// <summary>
        /// One condition parsed by WhereToStruct and rebuilt by StructToWhere. Open and Close hold
        /// the grouping markers around the condition, Condition the operator text, Value the
        /// right-hand side, and NextOne the connecting word that followed it in the source.
        /// </summary>
        [Serializable]
        public class WhereStruct
        {
            public string Open;
            public string FieldName;
            public string Condition;
            public string Value;
            public string Close;
            public string NextOne;
        }

        /// <summary>
        /// One column description produced by GetTableSchema.
        /// </summary>
        [Serializable]
        public class FieldData
        {
            public string FieldName;
            public string FieldType;
            /// <summary>
            /// Copied from DataColumn.MaxLength, which is -1 unless a maximum length was set on the
            /// column.
            /// </summary>
            public int Length;
        }

        /// <summary>
        /// Formats a date value for SQL text and chooses the pattern by milliseconds. A value whose
        /// Millisecond is 0 takes the Text35/Text36 form; any other value takes the Text38/Text39
        /// form. Blank input gives Text34. Any failure, including null or unparsable input, returns
        /// Text10 instead of throwing.
        /// </summary>
        public static string ConvertToSQLDate(object aDate)
        {
            try
            {
                if (Util.IsBlank(aDate.ToString()))
                    return StringTable.Text34();

                if (Convert.ToDateTime(aDate).Millisecond == 0)
                    return StringTable.Text35() + DateTime.Parse(aDate.ToString()).ToString(StringTable.Text36()) +
                           StringTable.Text37();
                else
                    return StringTable.Text38() + DateTime.Parse(aDate.ToString()).ToString(StringTable.Text39()) +
                           StringTable.Text37();
            }
            catch
            {
                return StringTable.Text10();
            }
        }

        /// <summary>
        /// The first value that the sentence reads from the configuration database.
        /// </summary>
        public static object GetValueSQL(string SqlSentence)
        {
            // A new DataManager bound to the connection named ConfConnectionString is created for
            // each call.
            return new OBRIVIA.Data.DataManager("ConfConnectionString").GetValue(SqlSentence);
        }

        /// <summary>
        /// Turns a raw value into a form suited to SQL text according to a type name. The type name
        /// is lower-cased and tested by substring in this order: blank value, Text40,
        /// Text44/Text45, Text47/Text48, Text50. The first test that matches wins, so a type name
        /// containing several of these texts takes the earliest branch. A blank value becomes Text4
        /// whatever the type, and a type matching no test returns val unchanged. type must not be
        /// null, because ToLower is called on it first.
        /// </summary>
        public static object ParseSQLValue(object val, string type, bool withQuotes = false)
        {
            type = type.ToLower();

            if (Util.IsBlank(val))
                val = StringTable.Text4();
            else if (type.Contains(StringTable.Text40()))
                val = StringTable.Text41() + DateTime.Parse(val.ToString()).ToString(StringTable.Text42()) + StringTable.Text43();
            else if (type.Contains(StringTable.Text44()) || type.Contains(StringTable.Text45()))
            {
                // In both forms, every Text5 inside the value is replaced with Text46. withQuotes
                // only adds Text5 around the result.
                if (withQuotes)
                    val = StringTable.Text5() + val.ToString().Replace(StringTable.Text5(), StringTable.Text46()) + StringTable.Text5();
                else
                    val = val.ToString().Replace(StringTable.Text5(), StringTable.Text46());
            }
            else if (type.Contains(StringTable.Text47()) || type.Contains(StringTable.Text48()))
                val = val.ToString().Replace(StringTable.Text14(), StringTable.Text49());
            else if (type.Contains(StringTable.Text50()))
            {
                // Util.ConvertToBoolean decides the truth value, and a boxed int 1 or 0 replaces
                // the original, so this branch returns an int instead of a string.
                if (Util.ConvertToBoolean(val))
                    val = 1;
                else
                    val = 0;
            }

            return val;
        }

        /// <summary>
        /// Builds a DataTable whose columns are the public properties of the first element's
        /// runtime type. Columns are added by name only, so each gets the DataTable default column
        /// type. Every row reads those same PropertyInfo objects, so all elements must be of that
        /// type or a derived one. An element of another type, or a null element, fails and is
        /// rethrown with Text51. An empty array gives a table with no columns and no rows.
        /// </summary>
        public static DataTable ArrayToDatatable(object[] arr)
        {
            try

            {
                var TheTable = new DataTable();

                if (arr.Length > 0)
                {
                    foreach (PropertyInfo c in arr[0].GetType().GetProperties())
                        TheTable.Columns.Add(c.Name);

                    for (int i = 0; i <= arr.Length - 1; i++)
                    {
                        DataRow TheRow = TheTable.NewRow();
                        foreach (PropertyInfo c in arr[0].GetType().GetProperties())
                            TheRow[c.Name] = c.GetValue(arr[i]);

                        TheTable.Rows.Add(TheRow);
                    }
                }

                return TheTable;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text51(), er);
            }
        }

        /// <summary>
        /// Builds a DataTable from a JSON array of objects: the first object's property names
        /// become the columns and each object becomes one row. A later object with a property the
        /// first one lacked fails when that cell is set. A property missing from a later object
        /// leaves its cell DBNull. Blank values, as judged by Util.IsBlank, are stored as DBNull;
        /// all others are stored as the JToken itself. Input that is not an array of objects fails
        /// and is rethrown with Text52.
        /// </summary>
        public static DataTable JSONToDatatable(string JSON)
        {
            try


            {
                var TheTable = new DataTable();
                JArray TheResult = JArray.Parse(JSON);
                var FirstOne = true;
                foreach (JToken o in TheResult)
                {
                    var TheProperties = ((JObject)o).Children().ToList();
                    if (FirstOne)
                    {
                        foreach (JToken TheProperty in TheProperties)
                        {
                            var x = (JProperty)TheProperty;
                            TheTable.Columns.Add(x.Name);
                        }

                        FirstOne = false;
                    }

                    var TheRow = TheTable.NewRow();
                    foreach (JToken TheProperty in TheProperties)
                    {
                        var x = (JProperty)TheProperty;
                        if (Util.IsBlank(x.Value))
                            TheRow[x.Name] = DBNull.Value;
                        else
                            TheRow[x.Name] = x.Value;
                    }

                    TheTable.Rows.Add(TheRow);
                }

                return TheTable;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text52(), er);
            }
        }

        /// <summary>
        /// Writes s into a new MemoryStream through a StreamWriter, which uses UTF-8 by default,
        /// and rewinds the stream to position 0 so the caller reads from the start. Disposing the
        /// writer here would also close the returned stream, so it is left open; the caller owns
        /// the stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Does the same conversion as the object[] overload for any IList, such as a
        /// List&lt;T&gt;. The same first-element type rules and the same Text51 error apply.
        /// </summary>
        public static DataTable ArrayToDatatable(IList arr)
        {
            try
            {
                var TheTable = new DataTable();

                if (arr.Count > 0)
                {
                    foreach (PropertyInfo TheProperty in arr[0].GetType().GetProperties())
                        TheTable.Columns.Add(TheProperty.Name);

                    for (int i = 0; i <= arr.Count - 1; i++)
                    {
                        DataRow TheRow = TheTable.NewRow();
                        foreach (PropertyInfo TheProperty in arr[0].GetType().GetProperties())
                            TheRow[TheProperty.Name] = TheProperty.GetValue(arr[i]);

                        TheTable.Rows.Add(TheRow);
                    }
                }

                return TheTable;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text51(), er);
            }
        }

        /// <summary>
        /// Replaces inline typed parameters in the sentence with formatted literals. It only runs
        /// when the lower-cased sentence contains Text53. Each match of the Text54 pattern is
        /// stripped of surrounding braces and tildes and split on Text13. Example, with S standing
        /// for the separator: prefix S Int32 S x S 42 takes the DbType name Int32 from the second
        /// segment and takes 42, everything after the third separator, as the value.
        /// FormatField(DbType) then formats that value.
        /// </summary>
        public static string ProcessStringParams(string sqlsentence)

        {
            try

            {
                if (sqlsentence.ToLower().Contains(StringTable.Text53()))
                {
                    var f = new Regex(StringTable.Text54());

                    foreach (Match TheMatch in f.Matches(sqlsentence))
                    {
                        string campo = TheMatch.Value.TrimStart('{').TrimEnd('}').TrimStart('~').TrimEnd('~');
                        campo = campo.Substring(campo.IndexOf(StringTable.Text13()) + 1);
                        // Enum.Parse is case-sensitive here, so the type segment must match a
                        // DbType member name exactly. An unknown name throws, and the whole call
                        // is rethrown with Text55.
                        DbType tipo = (DbType)Enum.Parse(typeof(DbType),
                            campo.Substring(0, campo.IndexOf(StringTable.Text13())));
                        campo = campo.Substring(campo.IndexOf(StringTable.Text13()) + 1);
                        campo = campo.Substring(campo.IndexOf(StringTable.Text13()) + 1);
                        string valor = campo;
                        // string.Replace swaps every identical occurrence of the match text at
                        // once. A parameter repeated in the sentence is therefore formatted from
                        // its first match, and later identical matches find nothing left to
                        // replace.
                        sqlsentence = sqlsentence.Replace(TheMatch.Value,
                            SQLUtilities.FormatField(tipo, valor, true, true, StringTable.Text10()));
                    }
                }
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text55(), er);
            }

            return sqlsentence;
        }

        /// <summary>
        /// Converts every table of the DataSet into a list of row collections with DataTableToList,
        /// keyed by TableName; failures are rethrown with Text56.
        /// </summary>
        public static BaseCollection DataTasetToList(DataSet ds, Object ConfToken)
        {
            try
            {
                var Result = new BaseCollection();
                foreach (DataTable TheTable in ds.Tables)
                    Result.Add(TheTable.TableName, DataTableToList(TheTable, ConfToken));
                return Result;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text56(), er);
            }
        }

        /// <summary>
        /// Returns one BaseCollection per row, in row order, each built by DataRowToList with the
        /// same ConfToken and WithoutUTC. A failure on any row is rethrown with Text56.
        /// </summary>
        public static List<BaseCollection> DataTableToList(DataTable dt, object ConfToken = null, bool WithoutUTC = false)
        {
            try

            {
                var TheResult = new List<BaseCollection>();
                foreach (DataRow dr in dt.Rows)
                    TheResult.Add(DataRowToList(dr, ConfToken, WithoutUTC));

                return TheResult;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text56(), er);
            }
        }

        /// <summary>
        /// Turns one row into a name-to-value collection. Date-typed values are normalised through
        /// the Text57 format. Non-blank values in columns whose lower-cased name starts with Text58
        /// become file links or paths resolved through ConfToken. All other values are copied as
        /// they are. ConfToken is dynamic, so download_types, GetPhysicalFile, GetDownloadFile,
        /// GetImageFile and download.GetPublicUrl are resolved at run time; a missing member throws
        /// and is rethrown with Text82.
        /// </summary>
        public static BaseCollection DataRowToList(DataRow dr, dynamic ConfToken, bool WithoutUTC = false)
        {
            try

            {
                var TheResult = new BaseCollection();
                foreach (DataColumn dc in dr.Table.Columns)
                {
                    bool IsDateDoc = false;
                    var TimeFormat = StringTable.Text10();
                    var ColumnName = dc.ColumnName;
                    // The test looks at the runtime type name of the cell value, not at the
                    // column's DataType. The value is printed with Text57 and parsed back. With
                    // WithoutUTC the parse goes through DateTimeOffset and keeps only its DateTime
                    // part.
                    if (dr[dc].GetType().ToString().ToLower().Contains(StringTable.Text40()))
                    {
                        if (WithoutUTC)
                            TheResult.Add(dc.ColumnName,
                                DateTimeOffset.Parse(((DateTime)dr[dc]).ToString(StringTable.Text57())).DateTime);
                        else
                            TheResult.Add(dc.ColumnName, DateTime.Parse(((DateTime)dr[dc]).ToString(StringTable.Text57())));
                    }
                    else if (dc.ColumnName.ToLower().StartsWith(StringTable.Text58()) && !Util.IsBlank(dr[dc]))
                    {
                        // When Util.DecryptFiles(ConfToken) returns true, no link is built and the
                        // value is stored with Text81 prepended.
                        if (!Util.DecryptFiles(ConfToken))
                        {
                            // The split yields at most three parts. A name with three segments is
                            // looked up in ConfToken.download_types: the second segment names the
                            // download type and the third, which may itself contain separators,
                            // names the column entry. This check comes before the prefix checks
                            // below, so a three-part name never reaches them.
                            var Parts = dc.ColumnName.ToLower().Split(StringTable.Text13().ToCharArray(), 3);
                            var TheDownload = new Download();

                            if (Parts.Length == 3)
                            {
                                var FileConf = ConfToken.download_types[Parts[1]].columns[Parts[2]];
                                string FileType = FileConf.type as string;
                                // The configured type chooses the path source. Text63 uses
                                // GetPhysicalFile, Text64 puts the public URL of the configured
                                // url before the value, Text65 uses the stored value itself as the
                                // path, and any other type uses GetDownloadFile.
                                if (FileType == StringTable.Text63())
                                {
                                    TheDownload.Path = ConfToken.GetPhysicalFile(dr[dc].ToString());
                                }
                                else if (FileType == StringTable.Text64())
                                {
                                    string TheUrl = FileConf.url;
                                    // Text6 is appended when the configured url does not already
                                    // end with it, so the url always ends with Text6 before the
                                    // stored value is added.
                                    if (!TheUrl.EndsWith(StringTable.Text6()))
                                        TheUrl += StringTable.Text6();
                                    TheDownload.Path = ConfToken.download.GetPublicUrl(TheUrl) + dr[dc].ToString();
                                }
                                else if (FileType == StringTable.Text65())
                                {
                                    TheDownload.Path = dr[dc].ToString();
                                }
                                else
                                {
                                    TheDownload.Path = ConfToken.GetDownloadFile(dr[dc].ToString());
                                }
                            }
                            else if (dc.ColumnName.ToLower().StartsWith(StringTable.Text71()))
                            {
                                // Date-document column. If its name contains Text72, the part
                                // before the first '_' becomes the output key and the part after
                                // it becomes TimeFormat. TimeFormat is kept only when it contains
                                // Text73, lacks Text74, and both sides of its 'x' parse as
                                // integers; otherwise it is reset to Text10. Example: for a suffix
                                // 200x100, Split('x') yields 200 and 100, and both parse.
                                IsDateDoc = true;
                                if ((dc.ColumnName.Length > 0) && (dc.ColumnName.Contains(StringTable.Text72())))
                                {
                                    ColumnName = dc.ColumnName.Split('_')[0];
                                    // Only the second '_' segment is taken, so in a name with
                                    // three segments the third is ignored.
                                    TimeFormat = dc.ColumnName.Split('_')[1].ToString();
                                    if (TimeFormat.Contains(StringTable.Text73()) &&
                                        !TimeFormat.Contains(StringTable.Text74()))
                                    {
                                        int Width;
                                        int Height;
                                        if (!int.TryParse(TimeFormat.Split('x')[0], out Width) ||
                                            !int.TryParse(TimeFormat.Split('x')[1], out Height))
                                            TimeFormat = StringTable.Text10();
                                    }
                                    else
                                    {
                                        TimeFormat = StringTable.Text10();
                                    }
                                }

                                TheDownload.Path = ConfToken.GetPhysicalFile(dr[dc].ToString());
                            }
                            else if (dc.ColumnName.ToLower().StartsWith(StringTable.Text75()))
                            {
                                TheDownload.Path = ConfToken.GetPhysicalFile(dr[dc].ToString());
                            }
                            else if (dc.ColumnName.ToLower().StartsWith(StringTable.Text76()))
                            {
                                TheDownload.Path = ConfToken.GetImageFile(dr[dc].ToString());
                            }
                            else if (dc.ColumnName.ToLower().StartsWith(StringTable.Text78()))
                            {
                                // This branch adds the storage image result directly under the
                                // column key. The link step below skips Text78 columns, so no
                                // download link is added for them.
                                TheResult.Add(ColumnName,
                                    Util.GetStorageImage(ConfToken.GetDownloadFile(dr[dc].ToString())));
                            }
                            else
                            {
                                TheDownload.Path = ConfToken.GetDownloadFile(dr[dc].ToString());
                            }

                            // Every link built here stays in place after download and expires one
                            // hour after the current local time.
                            TheDownload.DeleteAfterDownload = false;
                            TheDownload.ExpiredDate = DateTime.Now.AddHours(1);
                            // Date-document links are stored under the shortened key together with
                            // their TimeFormat. Other columns get a plain link under the full
                            // column name.
                            if (IsDateDoc)
                                TheResult.Add(ColumnName, TheDownload.GetLink(IsDateDoc, TimeFormat));
                            else if (!dc.ColumnName.ToLower().StartsWith(StringTable.Text78()))
                                TheResult.Add(dc.ColumnName, TheDownload.GetLink(false, null));
                        }
                        else
                        {
                            TheResult.Add(dc.ColumnName, StringTable.Text81() + dr[dc]?.ToString());
                        }
                    }
                    else
                    {
                        TheResult.Add(dc.ColumnName, dr[dc]);
                    }
                }

                return TheResult;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text82(), er);
            }
        }

        /// <summary>
        /// Maps rows to new T instances by matching column names to public instance properties,
        /// ignoring case. T needs a public parameterless constructor for Activator.CreateInstance.
        /// </summary>
        public static List<T> DataTableToTypedList<T>(DataTable dt)
        {
            try

            {
                var TheResult = new List<T>();
                var Type = typeof(T);
                // Caches the PropertyInfo for each column name, filled when a column is first
                // seen. A null entry records that T has no such property, so later rows skip both
                // the lookup and the column.
                var TheProperties = new Dictionary<string, PropertyInfo>(1);
                var BindFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
                foreach (DataRow dr in dt.Rows)
                {
                    var NewObject = Activator.CreateInstance(Type);
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (!TheProperties.ContainsKey(dc.ColumnName))
                            TheProperties.Add(dc.ColumnName, Type.GetProperty(dc.ColumnName, BindFlags));

                        if (TheProperties[dc.ColumnName] == null)
                            continue;

                        // DBNull cells are skipped, which leaves the property at whatever value
                        // the constructor set.
                        if (!dr[dc].Equals(DBNull.Value))
                        {
                            // Decimal cells going into bool properties: a value whose text parses
                            // as the short 0 or 1 is converted with Convert.ToBoolean, so decimal
                            // 1 gives true. Other decimals fall through to SetValue, which throws
                            // for a bool property, and the whole call is rethrown with Text83.
                            if (TheProperties[dc.ColumnName].PropertyType == typeof(bool) &&
                                dr[dc].GetType() == typeof(decimal))
                            {
                                if (short.Parse(dr[dc].ToString()) == 1 || short.Parse(dr[dc].ToString()) == 0)
                                {
                                    bool OtherBoolean = Convert.ToBoolean(dr[dc]);
                                    TheProperties[dc.ColumnName].SetValue(NewObject, OtherBoolean);
                                    continue;
                                }
                            }

                            // SetValue does no conversion, so the cell's runtime type must be
                            // assignable to the property type.
                            TheProperties[dc.ColumnName].SetValue(NewObject, dr[dc]);
                        }
                    }

                    TheResult.Add((T)NewObject);
                }

                return TheResult;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text83(), er);
            }
        }

        public static DateTime GetDatePart(string Mode)
        {
            DateTime DateResult;
            try
            {
                if (Util.IsBlank(Mode))
                {
                    DateResult = DateTime.Now;
                    DateResult = DateResult.Date;
                }
                else
                {
                    Mode = Mode.Replace(StringTable.Text84(), StringTable.Text10());
                    var TheMode = Mode.Split(',')[0];
                    DateTime CurrentDate;
                    if (TheMode == StringTable.Text85())
                    {
                        CurrentDate = DateTime.Now;
                        CurrentDate = CurrentDate.Date;
                        DateResult = CurrentDate.AddDays(Convert.ToDouble(Mode.Split(',')[1]));
                    }
                    else if (TheMode == StringTable.Text86())
                    {
                        CurrentDate = DateTime.Now;
                        CurrentDate = CurrentDate.Date;
                        DateResult = CurrentDate.AddYears(Convert.ToInt32(Mode.Split(',')[1]));
                    }
                    else if (TheMode == StringTable.Text87())
                    {
                        CurrentDate = DateTime.Now;
                        CurrentDate = CurrentDate.Date;
                        DateResult = CurrentDate.AddMonths(Convert.ToInt32(Mode.Split(',')[1]));
                    }
                    else
                    {
                        CurrentDate = DateTime.Now;
                        DateResult = CurrentDate.Date;
                    }
                }
            }
            catch (Exception)
            {
                var CurrentDate = DateTime.Now;
                DateResult = CurrentDate.Date;
            }

            return DateResult;
        }

        /// <summary>
        /// Splits the sentence at the first occurrence of Text88 in its lower-cased form. The
        /// return value is the text from that point on, and SQLSentence is cut to the text before
        /// it. Example: with Text88 at index 40 of a 60-character sentence, characters 40 to 59 are
        /// returned and the first 40 remain. No match, or a match at index 0, returns Text10 and
        /// leaves the sentence unchanged.
        /// </summary>
        public static string ProcessOrderBy(ref string SQLSentence)
        {
            var IndiceOrder = SQLSentence.ToLower().IndexOf(StringTable.Text88());
            var strSort = StringTable.Text10();
            if (IndiceOrder > 0)
            {
                strSort = SQLSentence.Substring(IndiceOrder);
                SQLSentence = SQLSentence.Substring(0, IndiceOrder);
            }

            return strSort;
        }

        /// <summary>
        /// When the trimmed sentence matches the Text89 pattern, returns everything before the last
        /// Text90, found ignoring case; otherwise returns the sentence unchanged. If the pattern
        /// matches but Text90 is not found, Substring fails, and the error carries the sentence
        /// after Text91 without the inner exception.
        /// </summary>
        public static string RemoveOrderBy(string SqlSentence)
        {
            try
            {
                var rx = new Regex(StringTable.Text89(), RegexOptions.Multiline | RegexOptions.IgnoreCase);
                if (rx.IsMatch(SqlSentence.Trim()))
                {
                    var indxOrderBy = SqlSentence.LastIndexOf(StringTable.Text90(), StringComparison.OrdinalIgnoreCase);
                    return SqlSentence.Substring(0, indxOrderBy);
                }

                return SqlSentence;
            }
            catch (Exception)
            {
                throw new InvalidOperationException(StringTable.Text91() + SqlSentence);
            }
        }

        /// <summary>
        /// Wraps the trimmed sentence between Text94 and Text95. When the Text92 pattern matches,
        /// the text from the last Text93 onward stays outside the wrapper and is appended after it.
        /// Text93 is searched case-sensitively, unlike the pattern.
        /// </summary>
        public static string EncapsulateSQL(string sql)
        {
            sql = sql.Trim();
            var rpattern = StringTable.Text92();
            var capture = Regex.Match(sql, rpattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var extractOrderBy = string.Empty;
            var FinalSQL = string.Empty;
            if (capture.Success)
            {
                var orderby = capture.Value.Trim();
                var mainSql = sql.Substring(0, sql.LastIndexOf(StringTable.Text93()));
                extractOrderBy = sql.Substring(sql.LastIndexOf(StringTable.Text93()));
                FinalSQL = StringTable.Text94() + mainSql + StringTable.Text95();
                return FinalSQL + extractOrderBy;
            }

            return StringTable.Text94() + sql + StringTable.Text95();
        }

        /// <summary>
        /// Rewrites a sentence into a count query. When Text96 is found at an index from 1 to 19 of
        /// the lower-cased text, everything from nine characters past it is kept after Text97.
        /// Otherwise the left-trimmed sentence minus its first six characters is kept after Text98.
        /// Example: Text96 at index 7 keeps the text from index 16 on. The result fills {0} of
        /// Text99. Failures are rethrown with Text100 and the inner message only.
        /// </summary>
        public static string BuildCount(string SQLSentence)
        {
            try

            {
                var result = SQLSentence;
                var iDistinct = SQLSentence.ToLower().IndexOf(StringTable.Text96());
                if (iDistinct > 0 && iDistinct < 20)
                    result = StringTable.Text97() + SQLSentence.Substring(iDistinct + 9);
                else
                    result = StringTable.Text98() + SQLSentence.TrimStart().Substring(6);

                result = string.Format(StringTable.Text99(), result);
                return result;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text100() + er.Message);
            }
        }

        /// <summary>
        /// Replaces the sort part of aSql with one built from OrderBy, a comma-separated list. When
        /// OrderBy contains Text90, ignoring case, Text101 is first removed from it. An item ending
        /// in Text102 or Text104 has that suffix removed and gets Text103 or Text105 as its
        /// direction; other items get Text10. Items containing Text49 are split on '.' and
        /// formatted with Text106 from their first two parts; the others use Text107.
        /// </summary>
        public static string addOrderBy(string aSql, string OrderBy)
        {
            if (OrderBy.IndexOf(StringTable.Text90(), 0, StringComparison.CurrentCultureIgnoreCase) > -1)
                OrderBy = Util.ReplaceStr(OrderBy, StringTable.Text101(), StringTable.Text10());

            var strSort = StringTable.Text10();
            var SortParams = OrderBy.Split(',');
            int i;
            var ParsedSortParams = new StringBuilder();
            for (i = 0; i <= SortParams.Length - 1; i++)
            {
                strSort = StringTable.Text10();
                // The suffix is removed from a lower-cased copy, so items with a direction suffix
                // come out lower-cased while other items keep their case.
                if (SortParams[i].ToLower().EndsWith(StringTable.Text102()))
                {
                    strSort = StringTable.Text103();
                    SortParams[i] = Util.SafeReplace(SortParams[i].ToLower(), StringTable.Text102(), StringTable.Text10(), true);
                }
                else if (SortParams[i].ToLower().EndsWith(StringTable.Text104()))
                {
                    SortParams[i] = Util.SafeReplace(SortParams[i].ToLower(), StringTable.Text104(), StringTable.Text10(), true);
                    strSort = StringTable.Text105();
                }

                if (SortParams[i].IndexOf(StringTable.Text49()) > -1)
                {
                    var strSortparams = SortParams[i].Split('.');
                    ParsedSortParams.Append(string.Format(StringTable.Text106(), strSortparams[0].Trim(),
                        strSortparams[1].Trim(), strSort));
                }
                else
                {
                    ParsedSortParams.Append(string.Format(StringTable.Text107(), SortParams[i].Trim(), strSort));
                }
            }

            // An existing Text88 part is cut off only when the last Text108 in the sentence comes
            // before it. When a Text108 follows the Text88, aSql is kept whole.
            var Index = aSql.ToLower().LastIndexOf(StringTable.Text88());
            if (Index > 0)
            {
                if (aSql.ToLower().LastIndexOf(StringTable.Text108()) < Index)
                    aSql = aSql.Substring(0, Index);
            }

            // Trailing commas and spaces are trimmed from the joined list, which fills {1} of
            // Text109 while aSql fills {0}.
            return string.Format(StringTable.Text109(), aSql, ParsedSortParams.ToString().TrimEnd(',', ' '));
        }

        /// <summary>
        /// Merges two sort clauses into one lower-cased string, with every Text88 in them replaced
        /// by Text0. Both blank gives Text10, one blank gives only the other, and both present fill
        /// Text110. Failures are rethrown with both inputs in the Text111 message.
        /// </summary>
        public static string appendOrderBy(string OrderBy1, string OrderBy2)
        {
            try
            {
                var Temp = StringTable.Text10();
                if (Util.IsBlank(OrderBy1))
                {
                    if (Util.IsBlank(OrderBy2))
                        return StringTable.Text10();
                    else
                        Temp = OrderBy2.ToLower().Replace(StringTable.Text88(), StringTable.Text0());
                }
                else if (Util.IsBlank(OrderBy2))
                {
                    Temp = OrderBy1.ToLower().Replace(StringTable.Text88(), StringTable.Text0());
                }
                else
                {
                    Temp = string.Format(StringTable.Text110(), OrderBy1.ToLower().Replace(StringTable.Text88(), StringTable.Text0()),
                        OrderBy2.ToLower().Replace(StringTable.Text88(), StringTable.Text0()));
                }

                return Temp;
            }
            catch (Exception)
            {
                throw new InvalidOperationException(string.Format(StringTable.Text111(), OrderBy1, OrderBy2));
            }
        }

        /// <summary>
        /// Cuts the sort clause off SQLSentence using the other overload, then qualifies every item
        /// with aTableName. An item with Text49 after position 0 keeps the text from that Text49
        /// onward behind the table name and drops its own prefix; an item without it gets Text49
        /// inserted. Example: with Text49 at index 2 of an item, its first two characters are
        /// replaced by aTableName. Items are joined with Text14 and the result starts with Text112.
        /// </summary>
        public static string ProcessOrderBy(ref string SQLSentence, string aTableName)
        {
            var SortArray = ProcessOrderBy(ref SQLSentence).ToLower().Replace(StringTable.Text88(), StringTable.Text10())
                .Split(',');
            int i;
            var strSort = new StringBuilder();
            for (i = 0; i <= SortArray.GetUpperBound(0); i++)
            {
                if (SortArray[i].IndexOf(StringTable.Text49()) > 0)
                    SortArray[i] = aTableName + SortArray[i].Remove(0, SortArray[i].IndexOf(StringTable.Text49())).Trim();
                else
                    SortArray[i] = aTableName + StringTable.Text49() + SortArray[i].ToString().Trim();

                strSort.Append((strSort.Length > 0 ? StringTable.Text14().ToString() : StringTable.Text10()) + SortArray[i]);
            }

            return StringTable.Text112() + strSort.ToString();
        }

        /// <summary>
        /// Treats aString as a comma-separated deny list. It returns false as soon as a trimmed
        /// entry equals aUser or aGroup exactly, with case counted, and true for a blank list or
        /// when nothing matches. Example: u1, g1 with aGroup g1 gives false.
        /// </summary>
        public static bool Permissions(string aString, string aUser, string aGroup)
        {
            if (Util.IsBlank(aString))
                return true;

            string[] TheArray;
            TheArray = aString.Split(',');
            int i;
            for (i = 0; i <= TheArray.GetUpperBound(0); i++)
            {
                if (TheArray[i].Trim() == aUser || TheArray[i].Trim() == aGroup)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first token after the first Text113 in the lower-cased sentence. Four
        /// characters past the match are skipped, and the rest is trimmed and cut at the first
        /// space or comma. The token keeps its original case, because only the search is
        /// lower-cased. No match gives Text10; failures are rethrown with Text114 and the message.
        /// </summary>
        public static string GetFrom(string aSql)
        {
            try
            {
                char[] chars = { ' ', ',' };
                var index = aSql.ToLower().IndexOf(StringTable.Text113());
                if (index >= 0)
                {
                    var Temp = aSql.Substring(index + 4);
                    return Temp.Trim().Split(chars)[0];
                }

                return StringTable.Text10();
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text114() + er.Message);
            }
        }

        /// <summary>
        /// Finds the select-list item whose last space-separated word contains FieldName, ignoring
        /// case, and which contains Text49. It returns that item up to and including its first
        /// Text49, trimmed. The sentence is first cut at the Text116 match, and Text115 matches
        /// become Text0. The list starts seven characters past Text118 and ends at Text113 when the
        /// Text117 pattern matches. Because matching is by substring, a shorter FieldName can match
        /// a longer word, and the first such item wins. No match or any failure gives Text10.
        /// </summary>
        public static string GetAlias(string SqlSentence, string FieldName)
        {
            string[] TmpArray;
            Regex rx = new Regex(StringTable.Text115(), RegexOptions.Multiline | RegexOptions.IgnoreCase);
            try

            {
                Match l = Regex.Match(SqlSentence.ToUpper(), StringTable.Text116(), RegexOptions.IgnoreCase);
                if (l.Success)
                    SqlSentence = SqlSentence.Substring(0, l.Index);

                if (rx.Match(SqlSentence).Success)
                    SqlSentence = rx.Replace(SqlSentence, StringTable.Text0());

                if (Regex.IsMatch(SqlSentence.ToUpper(), StringTable.Text117(), RegexOptions.IgnoreCase))
                    TmpArray = SqlSentence.Substring(SqlSentence.ToLower().IndexOf(StringTable.Text118()) + 7)
                        .Substring(0, SqlSentence.Substring(SqlSentence.ToLower().IndexOf(StringTable.Text118()) + 7).ToLower()
                            .IndexOf(StringTable.Text113())).Split(',');
                else
                    TmpArray = SqlSentence.Substring(SqlSentence.ToLower().IndexOf(StringTable.Text118()) + 7).Split(',');

                foreach (var SqlF in TmpArray)
                {
                    var piezas = SqlF.Trim().Split(' ');
                    if (piezas[piezas.GetUpperBound(0)].ToLower().Contains(FieldName.ToLower()) && SqlF.Contains(StringTable.Text49()))
                        return SqlF.Substring(0, SqlF.IndexOf(StringTable.Text49()) + 1).Trim();
                }

                return StringTable.Text10();
            }
            catch (Exception)
            {
                return StringTable.Text10();
            }
        }

        /// <summary>
        /// Returns clones of the parameters whose runtime type equals paramType exactly. Parameters
        /// of other types, subclasses included, are dropped, and a null list gives null. Each kept
        /// parameter must implement ICloneable, or the cast throws.
        /// </summary>
        public static List<DbParameter> cloneSQLParams(List<DbParameter> originalParams, Type paramType)
        {
            if (originalParams == null)
                return null;

            var newParams = new List<DbParameter>();

            foreach (DbParameter OldParam in originalParams)
            {
                if (OldParam.GetType() == paramType)
                    newParams.Add((DbParameter)((ICloneable)OldParam).Clone());
            }

            return newParams;
        }

        /// <summary>
        /// Returns a same-length copy of sql where every character that is NOT
        /// at top-level depth and NOT inside a comment or string literal has been
        /// replaced with a space. This allows the same index positions to be used
        /// when searching the masked string for keyword positions, ensuring we
        /// avoid matching tokens that appear inside subqueries, string literals,
        /// or comments.
        /// T-SQL rules applied:
        ///   -- line comment, /* */ block comment (non-nested),
        ///   'String', "Quoted Identifier", [Bracketed Identifier]
        ///   '' and "" as escaped quotes inside their literals
        /// </summary>
        public static string TopLevelMask(string sql)
        {
            // Null gives Text10 and empty gives the input back. Otherwise the result always has
            // the input's length, which AddTopLevelCondition relies on when it reuses mask indices
            // on the original.
            if (string.IsNullOrEmpty(sql)) return sql ?? StringTable.Text10();

            var chars = sql.ToCharArray();
            // paren counts the open nesting depth. strDelim is the character that ends the current
            // literal or identifier (']' for '['), or '\0' outside one. inLine and inBlock track
            // comments. Only one mode is handled per character, because each branch continues
            // before the next test.
            int paren = 0;
            char strDelim = '\0';
            bool inLine = false;
            bool inBlock = false;

            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                char next = (i + 1 < sql.Length) ? sql[i + 1] : '\0';

                if (inLine)
                {
                    // The newline that ends a line comment is masked too, and normal scanning
                    // resumes on the next character.
                    if (c == '\n') inLine = false;
                    chars[i] = ' ';
                    continue;
                }
                if (inBlock)
                {
                    chars[i] = ' ';
                    // The closing pair is masked by advancing i, so its '/' is never read as the
                    // start of a new token. An inner block opener is simply masked, since block
                    // comments are tracked as one level.
                    if (c == '*' && next == '/') { chars[++i] = ' '; inBlock = false; }
                    continue;
                }
                if (strDelim != '\0')
                {
                    chars[i] = ' ';
                    if (c == strDelim)
                    {
                        // A doubled delimiter is an escape inside the literal, so both characters
                        // are masked and the literal continues. For example, the middle '' in
                        // 'it''s' does not end it, and ]] inside brackets works the same way.
                        if (next == strDelim) chars[++i] = ' ';
                        else strDelim = '\0';
                    }
                    continue;
                }

                // Comment and literal openers are recognised at any depth, so a ')' inside a
                // string within a subquery does not change paren.
                if (c == '-' && next == '-') { inLine = true;  chars[i] = ' '; continue; }
                if (c == '/' && next == '*') { inBlock = true; chars[i] = ' '; chars[++i] = ' '; continue; }
                if (c == '\'') { strDelim = '\'';  chars[i] = ' '; continue; }
                if (c == '[')  { strDelim = ']';   chars[i] = ' '; continue; }
                if (c == '"')  { strDelim = '"';   chars[i] = ' '; continue; }
                // The parentheses are masked along with everything between them. Example: a(b)c
                // becomes a   c, with spaces where (b) was. A ')' at depth 0 is masked without
                // making the depth negative.
                if (c == '(') { paren++; chars[i] = ' '; continue; }
                if (c == ')') { if (paren > 0) paren--; chars[i] = ' '; continue; }

                // Only characters reaching this point at depth 0, outside comments and literals,
                // are kept unchanged.
                if (paren > 0) { chars[i] = ' '; continue; }
            }

            return new string(chars);
        }

        /// <summary>
        /// Inserts <paramref name="condition"/> AND'd (or creates) the WHERE
        /// clause of <paramref name="sql"/> at the outermost query level.
        ///
        /// Rules:
        ///   - If WHERE already exists at top-level  → inserted right after WHERE
        ///   - If no top-level WHERE, but GROUP BY / ORDER BY exists → WHERE inserted before them
        ///   - Otherwise                             → WHERE appended at end
        ///   - WHERE keywords inside subqueries are never modified
        /// </summary>
        public static string AddTopLevelCondition(string sql, string condition)
        {
            if (string.IsNullOrWhiteSpace(condition)) return sql;

            var mask = TopLevelMask(sql);
            // insertPos starts at the end and moves to the earliest top-level match of any of the
            // three patterns, so the condition goes before whichever of those clauses comes first.
            // Matches inside subqueries, literals or comments are blanked in the mask and cannot
            // be found.
            int insertPos = sql.Length;

            var hasPattern = new[] { StringTable.Text119(), StringTable.Text120(), StringTable.Text121() };
            foreach (var pat in hasPattern)
            {
                var m = Regex.Match(mask, pat, RegexOptions.IgnoreCase);
                if (m.Success && m.Index < insertPos)
                    insertPos = m.Index;
            }

            // head and tail are cut from the original sql at a mask index, which lines up because
            // the mask keeps every position.
            var head = sql.Substring(0, insertPos);
            var tail = sql.Substring(insertPos);

            // Only the part of the mask before insertPos is searched, so a match lying inside the
            // tail clauses is not taken as the existing clause.
            var whereMatch = Regex.Match(mask.Substring(0, insertPos), StringTable.Text122(), RegexOptions.IgnoreCase);
            if (whereMatch.Success)
            {
                // The matched text is replaced by Text123, the existing conditions after it are
                // kept, trimmed, before Text124, and the new condition follows before Text125.
                head = head.Substring(0, whereMatch.Index) + StringTable.Text123() +
                       head.Substring(whereMatch.Index + whereMatch.Length).Trim() + StringTable.Text124() +
                       condition + StringTable.Text125();
            }
            else
            {
                // With no existing clause, trailing whitespace is dropped and Text126, the
                // condition and Text125 are appended ahead of the tail.
                head = head.TrimEnd() + StringTable.Text126() + condition + StringTable.Text125();
            }

            return head + tail;
        }

        /// <summary>
        /// Returns null if the condition is safe to inject, or a short reason
        /// string if it is invalid. Checks for SQL comment sequences, statement
        /// separators, unbalanced parentheses, and unclosed string delimiters.
        /// </summary>
        public static string InvalidConditionReason(string condition)
        {
            // Null or empty input is reported as valid.
            if (string.IsNullOrEmpty(condition)) return null;

            int depth = 0;
            char strDelim = '\0';

            for (int i = 0; i < condition.Length; i++)
            {
                char c    = condition[i];
                char next = (i + 1 < condition.Length) ? condition[i + 1] : '\0';

                // Nothing is checked inside a literal, so comment markers, ';' and parentheses
                // within quotes pass. A doubled delimiter is skipped as an escape.
                if (strDelim != '\0')
                {
                    if (c == strDelim)
                    {
                        if (next == strDelim) i++; // escaped ''
                        else strDelim = '\0';
                    }
                    continue;
                }

                if ((c == '-' && next == '-') || (c == '/' && next == '*') || (c == '*' && next == '/'))
                    return StringTable.Text127();

                if (c == ';')
                    return StringTable.Text128();

                if (c == '\'' || c == '"') { strDelim = c; continue; }
                if (c == '[') { strDelim = ']'; continue; }

                if (c == '(') { depth++; continue; }
                // A depth below zero means a ')' with no matching '(' and fails at once; a depth
                // left above zero fails after the loop. Example: (a)) fails at its last character,
                // and (a fails at the end.
                if (c == ')') { if (--depth < 0) return StringTable.Text129(); continue; }
            }

            // An unclosed literal reports Text130 followed either by Text132 for '[' or by Text131
            // and the quote character.
            if (strDelim != '\0')
                return StringTable.Text130() + (strDelim == ']' ? StringTable.Text132() : StringTable.Text131() + strDelim);
            if (depth != 0)
                return StringTable.Text129();

            return null;
        }

        /// <summary>
        /// Adds aWhere to aSql and leaves nested subqueries untouched. Each subquery is swapped for
        /// Text133 plus a three-digit index, InsertWhere works on the flattened text, and the
        /// placeholders are then replaced in index order. aAnd selects Text136 or Text137 as the
        /// connector inside InsertWhere.
        /// </summary>
        public static string AddWhere(string aSql, string aWhere, bool aAnd = true)
        {
            if (Util.IsBlank(aWhere))
                return aSql;

            if (Util.IsBlank(aSql))
                return aWhere;

            // When aWhere already appears in aSql with no word character directly before or after
            // it, nothing is added, so repeated calls do not add the same condition twice.
            // Regex.Escape makes the condition match literally.
            if (Regex.IsMatch(aSql, @"(?<!\w)" + Regex.Escape(aWhere) + @"(?!\w)"))
                return aSql;

            var TheSubQuerys = new ArrayList();

            var TheAnalisis = new WhereAnalisis(aSql);
            while (TheAnalisis.IsSubWhere())
            {
                var subWhere = TheAnalisis.SubQuery();
                TheSubQuerys.Add(subWhere);
                // The escaped subquery is replaced only once (count 1), at its first occurrence.
                var rx = new Regex(Regex.Escape(subWhere));
                // PadLeft(3) keeps placeholders the same length up to 999, so restoring index 1
                // cannot also hit the start of index 10: they read 001 and 010.
                TheAnalisis.Where = rx.Replace(TheAnalisis.Where, StringTable.Text133() + Convert.ToString(TheSubQuerys.Count - 1).PadLeft(3, '0'), 1);
            }

            var Temp = InsertWhere(TheAnalisis.Where, aWhere, aAnd);
            for (int i = 0; i <= TheSubQuerys.Count - 1; i++)
                Temp = Temp.Replace(StringTable.Text133() + Convert.ToString(i).PadLeft(3, '0'), TheSubQuerys[i].ToString());

            return Temp;
        }


        /// <summary>
        /// Adds a condition to a flattened sentence that has no nested subqueries. First the
        /// condition text is built. Then the insertion index comes from Text140, else Text141, else
        /// the last Text88 unless that lies inside a Text142 match. Finally the condition is placed
        /// at that index, or appended at the end, wrapping any existing conditions. Any failure
        /// returns Text10 instead of throwing.
        /// </summary>
        private static string InsertWhere(string aSql, string aWhere, bool aAnd = true)
        {
            int Index;
            var TheWhere = StringTable.Text10();
            var rxWhere = new Regex(StringTable.Text134(), RegexOptions.Multiline | RegexOptions.IgnoreCase);
            var rxCheck = new Regex(StringTable.Text135(), RegexOptions.Multiline | RegexOptions.IgnoreCase);
            try
            {
                if (Util.IsBlank(aWhere))
                    return aSql;

                // Newlines become Text0 and the sentence is trimmed, so all the index arithmetic
                // below works on this normalised text.
                aSql = aSql.Trim().Replace(System.Environment.NewLine, StringTable.Text0());
                aWhere = aWhere.Trim();
                // When rxWhere already matches, or rxCheck does not, the condition becomes Text136
                // or Text137 (chosen by aAnd), then the condition with a leading Text138 removed
                // by dropping five characters, then Text108. Otherwise the condition stands alone,
                // prefixed with Text139 unless it already starts with Text138.
                if (rxWhere.Match(aSql).Success || !rxCheck.Match(aSql).Success)
                {
                    if (aAnd)
                        TheWhere = StringTable.Text136();
                    else
                        TheWhere = StringTable.Text137();

                    if (aWhere.ToLower().StartsWith(StringTable.Text138()))
                        TheWhere += aWhere.Substring(5).Trim();
                    else
                        TheWhere += aWhere;

                    TheWhere += StringTable.Text108();
                }
                else
                {
                    if (aWhere.ToLower().StartsWith(StringTable.Text138()))
                        TheWhere = aWhere;
                    else
                        TheWhere = StringTable.Text139() + aWhere;
                }

                Index = aSql.ToLower().IndexOf(StringTable.Text140());
                if (Index < 0)
                {
                    Index = aSql.ToLower().IndexOf(StringTable.Text141());
                    if (Index < 0)
                    {
                        Index = aSql.ToLower().LastIndexOf(StringTable.Text88());
                        Regex rxFinalParentesis = new Regex(StringTable.Text142());
                        // A Text88 position strictly inside a Text142 match is treated as not
                        // found, so the condition is appended instead of being inserted there.
                        foreach (Match g in rxFinalParentesis.Matches(aSql.ToLower()))
                        {
                            if ((g.Index < Index) && ((g.Index + g.Length) > Index))
                            {
                                Index = -1;
                                break;
                            }
                        }
                    }
                }

                // Index 0 counts as not found here, the same as a negative index.
                if (Index > 0)
                {
                    // Without an existing clause, TheWhere is spliced in at Index with Text0 on
                    // both sides.
                    if (!rxWhere.Match(aSql).Success)
                        return aSql.Substring(0, Index) + StringTable.Text0() + TheWhere + StringTable.Text0() + aSql.Substring(Index);

                    // With an existing clause, the text between the clause's end and Index is
                    // wrapped: Text143 follows the clause, then come Text125, TheWhere and
                    // Text125, then the rest. Example: a clause ending at 30 with Index 50 wraps
                    // characters 30 to 49.
                    return aSql.Substring(0, rxWhere.Match(aSql).Index + rxWhere.Match(aSql).Length) + StringTable.Text143() +
                           aSql.Substring(rxWhere.Match(aSql).Index + rxWhere.Match(aSql).Length, Index - (rxWhere.Match(aSql).Index + rxWhere.Match(aSql).Length)) +
                           StringTable.Text125() + TheWhere + StringTable.Text125() + aSql.Substring(Index);
                }

                if (!rxWhere.Match(aSql).Success)
                    return aSql + StringTable.Text0() + TheWhere;


                // With no insertion point, the conditions after the existing clause are wrapped
                // the same way and TheWhere is appended. An empty remainder just gets TheWhere
                // appended.
                var Remainder = aSql.Substring(rxWhere.Match(aSql).Index + rxWhere.Match(aSql).Length);
                if (Remainder.Trim() != StringTable.Text10())
                    return aSql.Substring(0, rxWhere.Match(aSql).Index + rxWhere.Match(aSql).Length) + StringTable.Text143() + Remainder +
                           StringTable.Text125() + TheWhere + StringTable.Text125();

                return aSql + StringTable.Text0() + TheWhere;
            }
            catch (Exception)
            {
                return StringTable.Text10();
            }
        }

        /// <summary>
        /// Formats a value by its runtime type. aValue must not be null, because GetType is called
        /// before any blank check.
        /// </summary>
        public static string FormatField(object aValue, eDBType aDBType = eDBType.eDBType_SQLSERVER, bool aEscapeQuotes = true, bool Nvarchar = true)
        {
            return FormatField(aValue.GetType(), aValue, aDBType, aEscapeQuotes, Nvarchar, StringTable.Text10()).ToString();
        }

        /// <summary>
        /// Type.GetTypeCode maps an enum to its underlying integer code and most other classes to
        /// Object, which takes the text path.
        /// </summary>
        public static string FormatField(Type aType, object aValue, eDBType aDBType = eDBType.eDBType_SQLSERVER, bool aEscapeQuotes = true, bool Nvarchar = true, string controlType = "")
        {
            return FormatField(Type.GetTypeCode(aType), aValue, aDBType, aEscapeQuotes, Nvarchar, controlType).ToString();
        }

        /// <summary>
        /// Maps SqlDbType to a TypeCode and always formats for eDBType_SQLSERVER. Float and Real
        /// map to Single, Money to Decimal, and the date and time kinds to DateTime. Image and
        /// every type not listed map to String.
        /// </summary>
        public static string FormatField(SqlDbType aSQLDbType, object aValue, bool aEscapeQuotes = true, bool Nvarchar = true, string controlType = "")
        {
            TypeCode MyType;
            switch (aSQLDbType)
            {
                case SqlDbType.TinyInt:
                    MyType = TypeCode.Byte;
                    break;

                case SqlDbType.SmallInt:
                    MyType = TypeCode.Int16;
                    break;

                case SqlDbType.Int:
                    MyType = TypeCode.Int32;
                    break;

                case SqlDbType.BigInt:
                    MyType = TypeCode.Int64;
                    break;

                case SqlDbType.Bit:
                    MyType = TypeCode.Boolean;
                    break;

                case SqlDbType.Money:
                    MyType = TypeCode.Decimal;
                    break;

                case SqlDbType.Float:
                case SqlDbType.Real:
                    MyType = TypeCode.Single;
                    break;

                case SqlDbType.Time:
                case SqlDbType.DateTime2:
                case SqlDbType.Timestamp:
                case SqlDbType.DateTime:
                    MyType = TypeCode.DateTime;
                    break;

                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarChar:
                    MyType = TypeCode.String;
                    break;

                case SqlDbType.Image:
                    MyType = TypeCode.String;
                    break;

                default:
                    MyType = TypeCode.String;
                    break;
            }

            return FormatField(MyType, aValue, eDBType.eDBType_SQLSERVER, aEscapeQuotes, Nvarchar, controlType).ToString();
        }

        /// <summary>
        /// Does the same mapping for DbType; ProcessStringParams uses this overload. All date and
        /// time kinds map to DateTime and Double and Single to Single. Unlisted kinds, such as
        /// Guid, map to String. The target is always eDBType_SQLSERVER.
        /// </summary>
        public static string FormatField(DbType aDbType, object aValue, bool aEscapeQuotes = true, bool Nvarchar = true, string controlType = "")
        {
            TypeCode MyType;
            switch (aDbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    MyType = TypeCode.String;
                    break;

                case DbType.Byte:
                    MyType = TypeCode.Byte;
                    break;

                case DbType.Int16:
                    MyType = TypeCode.Int16;
                    break;

                case DbType.Int32:
                    MyType = TypeCode.Int32;
                    break;

                case DbType.Int64:
                    MyType = TypeCode.Int64;
                    break;

                case DbType.Boolean:
                    MyType = TypeCode.Boolean;
                    break;

                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    MyType = TypeCode.DateTime;
                    break;

                case DbType.Decimal:
                    MyType = TypeCode.Decimal;
                    break;

                case DbType.Double:
                case DbType.Single:
                    MyType = TypeCode.Single;
                    break;

                default:
                    MyType = TypeCode.String;
                    break;
            }

            return FormatField(MyType, aValue, eDBType.eDBType_SQLSERVER, aEscapeQuotes, Nvarchar, controlType).ToString();
        }

        /// <summary>
        /// The final formatter. DBNull and blank values give Text34 for every type. DateTime output
        /// depends on aDBType: SQL Server uses Text42 between Text5, MySQL picks Text36 or Text42
        /// by whether the time is midnight, and Oracle and Postgres throw ArgumentException.
        /// Text-like codes are wrapped in Text5, with Text154 in front when Nvarchar is set and
        /// Text5 doubled into Text46 when aEscapeQuotes is set.
        /// </summary>
        public static string FormatField(TypeCode aTypeCode, object aValue, eDBType aDBType = eDBType.eDBType_SQLSERVER, bool aEscapeQuotes = true, bool Nvarchar = true, string controlType = "")
        {
            if (Convert.IsDBNull(aValue) || Util.IsBlank(aValue))
                return StringTable.Text34();

            switch (aTypeCode)
            {
                case TypeCode.DateTime:
                    switch (aDBType)
                    {
                        case eDBType.eDBType_SQLSERVER:
                            var MyDate = Convert.ToDateTime(aValue);
                            return StringTable.Text5() + MyDate.ToString(StringTable.Text42()) + StringTable.Text5();

                        case eDBType.eDBType_MYSQL:
                            var MyDate2 = Convert.ToDateTime(aValue);
                            if (MyDate2.TimeOfDay == TimeSpan.Zero)
                                return StringTable.Text144() + MyDate2.ToString(StringTable.Text36()) + StringTable.Text145();
                            else
                                return StringTable.Text146() + MyDate2.ToString(StringTable.Text42()) + StringTable.Text147();

                        case eDBType.eDBType_ORACLE:
                            throw new ArgumentException(StringTable.Text148());

                        case eDBType.Postgres:
                            throw new ArgumentException(StringTable.Text149());

                        default:
                            return StringTable.Text10();
                    }

                case TypeCode.Object:
                case TypeCode.Char:
                case TypeCode.String:
                    // A value whose lower-cased runtime type name equals Text150 is emitted as hex
                    // after Text151. BitConverter gives hyphen-separated pairs, so bytes 1 and 255
                    // give 01-FF, and Text152 is then replaced with Text10.
                    if (aValue.GetType().ToString().ToLower() == StringTable.Text150())
                        return StringTable.Text151() + BitConverter.ToString((byte[])aValue).Replace(StringTable.Text152(), StringTable.Text10());

                    // Text that parses as a date is reformatted with Text153 only when controlType
                    // equals Text40, ignoring case. Otherwise the text is used as given.
                    if (DateTime.TryParse(aValue.ToString(), out _))
                    {
                        if (!Util.IsBlank(controlType))
                        {
                            if (controlType.ToLower() == StringTable.Text40())
                            {
                                var MyDate = Convert.ToDateTime(aValue);
                                aValue = MyDate.ToString(StringTable.Text153());
                            }
                        }
                    }


                    // Without aEscapeQuotes, the text is placed between Text5 unchanged.
                    if (aEscapeQuotes)
                    {
                        var vString = aValue.ToString();
                        return (Nvarchar ? StringTable.Text154() : StringTable.Text10()) + StringTable.Text5() +
                               vString.Replace(StringTable.Text5(), StringTable.Text46()) + StringTable.Text5();
                    }

                    return (Nvarchar ? StringTable.Text154() : StringTable.Text10()) + StringTable.Text5() + aValue.ToString() +
                           StringTable.Text5();

                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // ToString of a floating or decimal value follows the current culture, and
                    // Text14 in the result is replaced with Text49.
                    return aValue.ToString().Replace(StringTable.Text14(), StringTable.Text49());

                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // Integers: Text14 is replaced with Text49, and then every Text49 is removed,
                    // so both characters are stripped from the integer text.
                    return aValue.ToString().Replace(StringTable.Text14(), StringTable.Text49())
                        .Replace(StringTable.Text49(), StringTable.Text10());

                case TypeCode.Boolean:
                    // Util.ConvertToBoolean decides which of the two literals is returned.
                    if (Util.ConvertToBoolean(aValue))
                        return StringTable.Text155();
                    else
                        return StringTable.Text156();

                default:
                    return aValue.ToString();
            }
        }

        /// <summary>
        /// A reduced FormatField with no escaping, no prefix, and no special date or boolean
        /// handling; dates and booleans fall to ToString in the default branch. Blank and DBNull
        /// values still give Text34.
        /// </summary>
        public static string FormatFieldCrystal(TypeCode aTypeCode, object aValue)
        {
            if (Convert.IsDBNull(aValue) || Util.IsBlank(aValue))
                return StringTable.Text34();

            switch (aTypeCode)
            {
                case TypeCode.Object:
                case TypeCode.Char:
                case TypeCode.String:
                    return StringTable.Text5() + aValue.ToString() + StringTable.Text5();

                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return aValue.ToString().Replace(StringTable.Text14(), StringTable.Text49());

                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return aValue.ToString().Replace(StringTable.Text14(), StringTable.Text49())
                        .Replace(StringTable.Text49(), StringTable.Text10());

                default:
                    return aValue.ToString();
            }
        }

        /// <summary>
        /// Qualifies the field names in aWhere with the table named after Text113 in aWhere itself.
        /// Blank input gives Text10.
        /// </summary>
        public string AddTableToWhere(string aWhere, eWhereType aMode)
        {
            if (Util.IsBlank(aWhere))
                return StringTable.Text10();

            return AddTableToWhere(aWhere, GetFrom(aWhere), aMode);
        }

        /// <summary>
        /// Qualifies field names in aWhere with aTable and handles nested subqueries recursively.
        /// Each subquery's Text286 part, from WhereSimpleSQL, is rewritten with the table found in
        /// that subquery. The subquery is then swapped for Text157 plus its index, the outer text
        /// is rewritten by AddTableToWhereSimple, and the placeholders are restored in order.
        /// Failures are rethrown with Text158 and the message.
        /// </summary>
        public string AddTableToWhere(string aWhere, string aTable, eWhereType aMode)
        {
            try
            {
                if (Util.IsBlank(aWhere))
                    return StringTable.Text10();

                var result = aWhere;
                string TheSubQuery;
                WhereAnalisis TheAnalisis;
                var TheSubQuerys = new ArrayList();
                TheAnalisis = new WhereAnalisis(result);

                while (TheAnalisis.IsSubWhere())
                {
                    TheSubQuery = TheAnalisis.SubQuery();
                    // The recursive call uses the overload without a table argument, so each
                    // subquery is qualified with its own Text113 table rather than with aTable.
                    TheSubQuerys.Add(TheSubQuery.Replace(new WhereAnalisis(TheSubQuery).WhereSimpleSQL(TheSubQuery), AddTableToWhere(TheSubQuery, aMode)));
                    var rx = new Regex(Regex.Escape(TheSubQuery));
                    TheAnalisis.Where = rx.Replace(TheAnalisis.Where, StringTable.Text157() + Convert.ToString(TheSubQuerys.Count - 1), 1);
                }

                result = AddTableToWhereSimple(TheAnalisis.Where, aTable, aMode);

                if (TheSubQuerys != null)
                {
                    for (int i = 0; i <= TheSubQuerys.Count - 1; i++)
                        result = result.Replace(StringTable.Text157() + Convert.ToString(i), TheSubQuerys[i].ToString());
                }

                return result;
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text158() + er.Message, er);
            }
        }

        /// <summary>
        /// Splits the where text into WhereStruct items, prefixes every field name that lacks
        /// Text49 with the table, and rebuilds the text. aTable is used when given, otherwise the
        /// Text113 table from aWhere; with neither, the input comes back unchanged. In
        /// eWhereType.Table mode the prefix is the table plus Text49; any other mode also wraps the
        /// qualified name in Text9 and Text11. Text159 is replaced with Text5 first. When
        /// WhereToStruct yields no items, Text10 is returned.
        /// </summary>
        public string AddTableToWhereSimple(string aWhere, string aTable, eWhereType aMode)
        {
            string TheTable;
            var TheStructs = new List<WhereStruct>();
            if (Util.IsBlank(aTable) && Util.IsBlank(GetFrom(aWhere)))
                return aWhere;

            if (Util.IsBlank(aTable))
                TheTable = GetFrom(aWhere);
            else
                TheTable = aTable;

            var TheWhere = aWhere.Replace(StringTable.Text159(), StringTable.Text5());

            if (WhereToStruct(TheStructs, TheWhere) > 0)
            {
                foreach (WhereStruct TheStruct in TheStructs)
                {
                    if (TheStruct.FieldName.IndexOf(StringTable.Text49()) < 0)
                    {
                        if (aMode == eWhereType.Table)
                            TheStruct.FieldName = TheTable + StringTable.Text49() + TheStruct.FieldName;
                        else
                            TheStruct.FieldName = StringTable.Text9() + TheTable + StringTable.Text49() +
                                           TheStruct.FieldName + StringTable.Text11();
                    }
                }

                // StructToWhere receives Text10 as the sentence, so it adds Text160 and builds the
                // output from there.
                return StructToWhere(TheStructs, StringTable.Text10());
            }

            return StringTable.Text10();
        }

        /// <summary>
        /// Rebuilds condition text from WhereStruct items and keeps aSql up to five characters past
        /// its first Text138, adding Text160 first when Text138 is absent. Text161 conditions are
        /// written as field, condition, then Open, Value and Close; the others put Open before the
        /// field. Each item's NextOne is appended, and the last item's connector is cut off at the
        /// end.
        /// </summary>
        public string StructToWhere(List<WhereStruct> aArray, string aSql)
        {
            var Temp = new StringBuilder();
            var Next = StringTable.Text10();
            try
            {
                if (aSql.ToLower().IndexOf(StringTable.Text138()) < 0)
                    aSql += StringTable.Text160();

                Temp.Append(aSql.Substring(0, aSql.ToLower().IndexOf(StringTable.Text138()) + 5));
                foreach (var i in aArray)
                {
                    if (i.Condition.ToLower() == StringTable.Text161())
                    {
                        Temp.Append(StringTable.Text0() + i.FieldName + StringTable.Text0() + i.Condition + StringTable.Text0() +
                                    i.Open + i.Value + i.Close + StringTable.Text0());
                    }
                    else
                    {
                        Temp.Append(StringTable.Text0() + i.Open);
                        Temp.Append(i.FieldName + StringTable.Text0() + i.Condition + StringTable.Text0() + i.Value);
                        Temp.Append(StringTable.Text0() + i.Close);
                    }

                    Temp.Append(StringTable.Text0() + i.NextOne);
                    Next = i.NextOne;
                }

                // Next holds only the final item's connector. Its length is removed from the end
                // of the builder, and the result is then trimmed.
                if (Next == StringTable.Text10())
                    return Temp.ToString().Trim();
                else
                    return Temp.ToString().Substring(0, Temp.Length - Next.Length).Trim();
            }
            catch (Exception er)
            {
                throw new InvalidOperationException(StringTable.Text162(), er);
            }
        }

        /// <summary>
        /// Parses a condition list into WhereStruct items appended to aArray, and returns aArray's
        /// new count, which includes any items it already held. The text five characters past the
        /// first Text163 is used. Without Text163, any Text164 makes it return 0 and add nothing;
        /// otherwise the whole trimmed text is used. Text165 to Text168 are replaced with Text13,
        /// and the text is split on '|' into one piece per condition.
        /// </summary>
        public static int WhereToStruct(List<WhereStruct> aArray, string aWhere)
        {
            string TheWhere;
            int Index, TrailingIndex;
            WhereStruct Struct = null;
            Index = aWhere.ToLower().IndexOf(StringTable.Text163());
            if (Index < 0)
            {
                if (aWhere.ToLower().IndexOf(StringTable.Text164()) >= 0)
                    return 0;
                else
                    TheWhere = aWhere.Trim();
            }
            else
                TheWhere = aWhere.Substring(Index + 5).Trim();

            var WhereArray = TheWhere.Replace(StringTable.Text165(), StringTable.Text13())
                .Replace(StringTable.Text166(), StringTable.Text13()).Replace(StringTable.Text167(), StringTable.Text13())
                .Replace(StringTable.Text168(), StringTable.Text13()).Split('|');
            foreach (var k in WhereArray)
            {
                var TheField = StringTable.Text10();
                var TheCondition = StringTable.Text10();
                Struct = new WhereStruct();
                // Operators are tried in a fixed order: case-sensitively for the first six and
                // case-insensitively for the last three. Only the first operator found in a piece
                // is recorded, so this order decides the split when several occur.
                Index = k.IndexOf(StringTable.Text169());
                if (Index >= 0)
                {
                    Struct.Condition = StringTable.Text169();
                }
                else
                {
                    Index = k.IndexOf(StringTable.Text170());
                    if (Index >= 0)
                    {
                        Struct.Condition = StringTable.Text170();
                    }
                    else
                    {
                        Index = k.IndexOf(StringTable.Text171());
                        if (Index >= 0)
                        {
                            Struct.Condition = StringTable.Text171();
                        }
                        else
                        {
                            Index = k.IndexOf(StringTable.Text2());
                            if (Index >= 0)
                            {
                                Struct.Condition = StringTable.Text2();
                            }
                            else
                            {
                                Index = k.IndexOf(StringTable.Text172());
                                if (Index >= 0)
                                {
                                    Struct.Condition = StringTable.Text172();
                                }
                                else
                                {
                                    Index = k.IndexOf(StringTable.Text173());
                                    if (Index >= 0)
                                    {
                                        Struct.Condition = StringTable.Text173();
                                    }
                                    else
                                    {
                                        Index = k.ToLower().IndexOf(StringTable.Text174());
                                        if (Index >= 0)
                                        {
                                            Struct.Condition = StringTable.Text175();
                                        }
                                        else
                                        {
                                            Index = k.ToLower().IndexOf(StringTable.Text176());
                                            if (Index >= 0)
                                            {
                                                Struct.Condition = StringTable.Text177();
                                            }
                                            else
                                            {
                                                Index = k.ToLower().IndexOf(StringTable.Text178());
                                                if (Index >= 0)
                                                    Struct.Condition = StringTable.Text179();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (Index >= 0)
                {
                    // The field is the text before the operator, and the condition is the text
                    // after the operator's length.
                    TheField = k.Substring(0, Index);
                    TheCondition = k.Substring(Index + Struct.Condition.Length);
                }

                Index = 0;
                var Open = new StringBuilder();
                // Leading Text180 and Text0 characters are consumed from the field, and each
                // Text180 is collected into Open.
                while ((TheField.Substring(Index, 1) == StringTable.Text180() || TheField.Substring(Index, 1) == StringTable.Text0()))
                {
                    if (TheField.Substring(Index, 1) == StringTable.Text180())
                        Open.Append(StringTable.Text180());
                    Index += 1;
                }

                Struct.Open = Open.ToString();
                Struct.FieldName = TheField.Substring(Index).Trim();
                Index = TheCondition.Length - 1;
                var Close = new StringBuilder();
                // Trailing Text108 and Text0 characters are consumed from the end of the condition
                // text, and each Text108 is collected into Close; Value is what lies before them.
                while ((TheCondition.Substring(Index, 1) == StringTable.Text108() || TheCondition.Substring(Index, 1) == StringTable.Text0()))
                {
                    if (TheCondition.Substring(Index, 1) == StringTable.Text108())
                        Close.Append(StringTable.Text108());
                    Index -= 1;
                }

                Struct.Value = TheCondition.Substring(0, Index + 1).Trim();
                Struct.Close = Close.ToString();
                // Unbalanced markers are moved so that Open and Close end up the same length:
                // extra openers go back to the front of FieldName, and extra closers go back to
                // the end of Value. Example: three openers and one closer leave one in Open and
                // put the other two in front of the field name.
                if (!(Struct.Open == null) && !(Struct.Close == null))
                {
                    if (Struct.Open.Length > Struct.Close.Length)
                    {
                        Struct.FieldName = (Struct.Open.Substring(0, Struct.Open.Length - Struct.Close.Length) + Struct.FieldName).Trim();
                        Struct.Open = Struct.Open.Substring(0, Struct.Close.Length);
                    }

                    if (Struct.Open.Length < Struct.Close.Length)
                    {
                        Struct.Value = (Struct.Value + Struct.Close.Substring(0, Struct.Close.Length - Struct.Open.Length)).Trim();
                        Struct.Close = Struct.Close.Substring(0, Struct.Open.Length);
                    }
                }

                // NextOne is the first word after this piece in TheWhere, found by a
                // case-insensitive search for the piece and then skipping Text0 characters. When
                // the piece reaches the end of TheWhere, NextOne stays null.
                Index = TheWhere.ToLower().IndexOf(k.ToLower()) + k.Length;
                if (Index <= TheWhere.Length - 1 && Index >= 0)
                {
                    while (TheWhere.Substring(Index, 1) == StringTable.Text0())
                        Index += 1;

                    TrailingIndex = Index;
                    var TheNextOne = new StringBuilder();

                    
                    while (TheWhere.Substring(TrailingIndex, 1) != StringTable.Text0())
                    {
                        TheNextOne.Append(TheWhere.Substring(TrailingIndex, 1));
                        TrailingIndex += 1;
                    }

                    Struct.NextOne = TheNextOne.ToString();
                }

                aArray.Add(Struct);
            }

            return aArray.Count;
        }

        /// <summary>
        /// Returns one FieldData per column, in column order. FieldType is the full .NET type name
        /// from DataType.ToString, such as System.String.
        /// </summary>
        public static List<FieldData> GetTableSchema(DataTable dt)
        {
            var TheResult = new List<FieldData>();

            foreach (DataColumn dc in dt.Columns)
            {
                var TheField = new FieldData();
                TheField.FieldName = dc.ColumnName;
                TheField.FieldType = dc.DataType.ToString();
                TheField.Length = dc.MaxLength;
                TheResult.Add(TheField);
            }

            return TheResult;
        }
    }
}
