/*
 * Helpers for building SQL text and for framing data on a stream. AddWhere merges an extra
 * condition into a statement: WhereAnalisis finds nested SELECT subqueries, which are swapped for
 * numbered placeholders, _addWhere places the condition before GROUP BY, HAVING or the last ORDER
 * BY, and the subqueries are then put back. The FormatField overloads turn values into SQL
 * literals, with the object, Type, SqlDbType and DbType variants all funnelling into the TypeCode
 * one, which ProcessStringParams also reaches to expand inline {~...~} tokens. StreamString and
 * StreamByteArray read and write frames made of a 4-byte little-endian length followed by the
 * payload.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
namespace priveNix
{
    public class Utils
    {
        /// <summary>
        /// Selects the literal syntax used by FormatField for dates: SQL and ORACLE have formats,
        /// MYSQL and OLEDB throw, and all other value types ignore it.
        /// </summary>
        public enum eDBType { SQL, OLEDB, MYSQL, ORACLE }

        /// <summary>
        /// A key with an untyped value; StringValue gives the value as text with a dot as decimal
        /// separator.
        /// </summary>
        public class KeyValuePairs
        {
            private String _Key;
            private Object _Value;

            public String Key
            {
                get { return _Key; }
                set { _Key = value; }
            }

            public Object Value
            {
                get { return _Value; }
                set { _Value = value; }
            }

            /// <summary>
            /// Get value, if value is decimal or double, replace the "," with "."
            /// </summary>
            /// <returns>Value as string</returns>
            public String StringValue()
            {
                // Tests the runtime type's full name, so System.Decimal and System.Double match; a
                // double printed as 3,5 by the current culture becomes 3.5. Value must not be
                // null, since GetType is called on it.
                if (_Value.GetType().ToString().ToLower().Contains("decimal") || _Value.GetType().ToString().ToLower().Contains("double"))
                {
                    return _Value.ToString().Replace(",", ".");
                }
                else
                {
                    return _Value.ToString();
                }
            }

            public KeyValuePairs()
            { }

            public KeyValuePairs(string aKey, object aValue)
            {
                _Key = aKey;
                _Value = aValue;
            }
        }

        /// <summary>
        /// True for null, DBNull or a value whose ToString is empty; the null test runs before
        /// ToString is called. Whitespace alone is not blank.
        /// </summary>
        public static bool IsBlank(Object aValue)
        {
            return Convert.IsDBNull(aValue) || IsNull(aValue) || aValue.ToString() == "";
        }

        public static bool IsNull(Object aValue)
        {
            return aValue == null;
        }

        /// <summary>
        /// Añade la condicion Where de un select
        /// si no existe where, lo añade
        /// si existe no hace nada
        /// </summary>
        /// <param name="aSql">Sentencia Sql</param>
        /// <param name="aWhere">Where a añadir</param>
        /// <param name="aAnd">Indica el operador de union</param>
        /// <returns>sentencia Sql modificada</returns>
        public static string AddWhere(string aSql, string aWhere, bool aAnd = true)
        {
            // A blank condition leaves the statement unchanged, and a blank statement returns the
            // condition as given, without any WHERE keyword.
            if (IsBlank(aWhere)) return aSql;
            if (IsBlank(aSql)) return aWhere;
            // If the condition text already occurs with no word character directly before or after
            // it, it is not added a second time; Regex.Escape makes its characters match
            // literally.
            if (Regex.IsMatch(aSql, @"(?<!\w)" + Regex.Escape(aWhere) + @"(?!\w)")) return aSql;
            ArrayList lSubQuery = new ArrayList();

            WhereAnalisis vWA = new WhereAnalisis(aSql);

            // Each pass takes the first SELECT at index 7 or later together with everything up to
            // its closing parenthesis, so an outer subquery is taken whole with any nested ones;
            // the loop ends when no such SELECT remains.
            while (vWA.IsSubWhere())
            {
                string lSubQueryAux = vWA.SubQuery();
                lSubQuery.Add(lSubQueryAux);
                Regex escape = new Regex(Regex.Escape(lSubQueryAux));
                // Only the first occurrence is replaced, by _subquery_ plus a three-digit index
                // matching its slot in lSubQuery, e.g. _subquery_000 for the first; this hides the
                // subquery's own WHERE, GROUP BY or ORDER BY from _addWhere.
                vWA.Where = escape.Replace(vWA.Where, "_subquery_" + Convert.ToString(lSubQuery.Count - 1).PadLeft(3, '0'), 1);
            }

            // Example: SELECT a FROM t WHERE x IN (SELECT y FROM u WHERE z=1) ORDER BY a with
            // condition b=2 becomes, spacing aside, SELECT a FROM t WHERE ((x IN (_subquery_000))
            // AND (b=2)) ORDER BY a before the placeholder is restored.
            string lResult = _addWhere(vWA.Where, aWhere, aAnd);

            for (int i = 0; i <= lSubQuery.Count - 1; i++)
            {
                lResult = lResult.Replace("_subquery_" + Convert.ToString(i).PadLeft(3, '0'), lSubQuery[i].ToString());
            }
            return lResult;
        }

        /// <summary>
        /// Añade parametros al Where de una sentencia Sql
        /// </summary>
        /// <param name="aSql">Sentencia Sql</param>
        /// <param name="aWhere">Parámetos del where a añadir</param>
        /// <returns>Where modificado</returns>
        private static string _addWhere(string aSql, string aWhere, bool aAnd = true)
        {
            string lResult, vWhereClausule = "";
            // A WHERE keyword counts only when preceded by a space or line feed and followed by a
            // space; the first match is the one used everywhere below.
            Regex lWhere = new Regex("( where |\nwhere )", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // Tells a full SELECT statement apart from a bare condition; the last alternative
            // accepts a non-breaking space after SELECT.
            Regex SelectRegex = new Regex("(select |select\n|select\u00A0)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            int lNextClausule;

            try
            {
                if (IsBlank(aWhere)) { return aSql; }
                // Environment.NewLine sequences become spaces so keywords split across lines still
                // match; the line-feed alternative of lWhere covers line feeds that are not part
                // of such a sequence.
                aSql = aSql.Trim().Replace(Environment.NewLine, " ");
                aWhere = aWhere.Trim();
                // With an existing WHERE, or with no SELECT at all so that aSql is taken as a
                // condition, the new condition is joined by AND or OR in its own parentheses;
                // otherwise a new Where clause is started.
                if (lWhere.Match(aSql).Success || !SelectRegex.Match(aSql).Success)
                {
                    if (aAnd)
                    {
                        vWhereClausule = " AND (";
                    }
                    else
                    {
                        vWhereClausule = " OR (";
                    }
                    if (aWhere.ToLower().StartsWith("where"))
                    {
                        // Drops a leading where from the condition, so where b=2 becomes AND
                        // (b=2).
                        vWhereClausule = vWhereClausule + aWhere.Substring(5).Trim();
                    }
                    else
                    {
                        vWhereClausule = vWhereClausule + aWhere;
                    }
                    vWhereClausule = vWhereClausule + ")";
                }
                else
                {
                    if (aWhere.ToLower().StartsWith("where"))
                    {
                        vWhereClausule = aWhere;
                    }
                    else
                    {
                        vWhereClausule = "Where " + aWhere;
                    }
                }

                // The insertion point is the first GROUP BY, else the first HAVING, else the last
                // ORDER BY; these are plain lower-case substring searches, not word matches.
                lNextClausule = aSql.ToLower().IndexOf("group by");
                if (lNextClausule < 0)
                {
                    lNextClausule = aSql.ToLower().IndexOf("having");
                    if (lNextClausule < 0)
                    {
                        lNextClausule = aSql.ToLower().LastIndexOf("order by");
                        // La clausula 'order by' siempre está al final del String (excepto cuando estámos haciendo paginación con over( order by..)
                        //  En este caso se calcula hasta el over(
                        Regex lOver = new Regex("(over\\s?[(](.*?)[)])");
                        // Each match runs from over( to the first closing parenthesis after it, so
                        // an ORDER BY inside OVER(ORDER BY ...) lies within a match and is
                        // dropped, leaving no insertion point.
                        foreach (Match luMatch in lOver.Matches(aSql.ToLower()))
                        {
                            if (luMatch.Index < lNextClausule && luMatch.Index + luMatch.Length > lNextClausule)
                            {
                                lNextClausule = -1;
                                break;
                            }
                        }
                    }
                }

                // A position of 0 is treated like not found, so a statement that starts with one
                // of these clauses gets the condition appended at the end.
                if (lNextClausule > 0)
                {
                    //La aplicación de filtros también contempla insert into select
                    if (!lWhere.Match(aSql).Success)
                    {
                        // No WHERE yet: the new clause goes in front of the next clause, e.g.
                        // SELECT a FROM t GROUP BY a with b=2 becomes SELECT a FROM t Where b=2
                        // GROUP BY a, spacing aside.
                        lResult = aSql.Substring(0, lNextClausule) + " " + vWhereClausule + " " + aSql.Substring(lNextClausule);
                    }
                    else
                    {
                        // Existing WHERE: the old condition up to the next clause is wrapped as
                        // ((old) AND (new)), so an OR in the old condition cannot absorb the new
                        // one.
                        lResult = aSql.Substring(0, lWhere.Match(aSql).Index + lWhere.Match(aSql).Length) + " ((" + aSql.Substring(lWhere.Match(aSql).Index + lWhere.Match(aSql).Length, lNextClausule - (lWhere.Match(aSql).Index + lWhere.Match(aSql).Length)) + ") " + vWhereClausule + ") " + aSql.Substring(lNextClausule);
                    }
                }
                else
                {
                    if (!lWhere.Match(aSql).Success)
                    {
                        lResult = aSql + " " + vWhereClausule;
                    }
                    else
                    {
                        string lCondition = aSql.Substring(lWhere.Match(aSql).Index + lWhere.Match(aSql).Length);
                        // Nothing follows the WHERE keyword, so there is no old condition to wrap
                        // and the joined clause is appended directly.
                        if (lCondition.Trim() != "")
                        {
                            // Same wrapping as above, but the old condition runs to the end, e.g.
                            // SELECT a FROM t WHERE x=1 with b=2 gives SELECT a FROM t WHERE
                            // ((x=1) AND (b=2)).
                            lResult = aSql.Substring(0, lWhere.Match(aSql).Index + lWhere.Match(aSql).Length) + " ((" + lCondition + ") " + vWhereClausule + ") ";
                        }
                        else
                        {
                            lResult = aSql + " " + vWhereClausule;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Any exception yields an empty string, so callers receive no statement rather
                // than an error.
                lResult = "";
            }
            return lResult;
        }

        /// <summary>
        /// Replaces each {~...~} token with a SQL literal, but only when the text contains {~@;
        /// fields inside a token are separated by | and may not contain braces.
        /// </summary>
        public static string ProcessStringParams(string sqlsentence)
        {
            try
            {
                if (sqlsentence.ToLower().Contains("{~@"))
                {
                    Regex regex = new Regex(@"{~([^{}]+)~}");
                    foreach (Match m in regex.Matches(sqlsentence))
                    {
                        // Strips the braces and tildes, e.g. {~@id|Int32|x|5~} becomes
                        // @id|Int32|x|5.
                        string aux = m.Value.TrimStart('{').TrimEnd('}').TrimStart('~').TrimEnd('~');
                        aux = aux.Substring(aux.IndexOf("|") + 1);
                        // The second field must be a DbType name, here Int32; Enum.Parse throws
                        // for any other text.
                        System.Data.DbType auxType = (System.Data.DbType)Enum.Parse(typeof(System.Data.DbType), aux.Substring(0, aux.IndexOf("|")));
                        aux = aux.Substring(aux.IndexOf("|") + 1);
                        // Skips the third field; the rest, here 5, is the value, so the token is
                        // replaced by the result of FormatField(DbType.Int32, 5 as text), which is
                        // 5.
                        aux = aux.Substring(aux.IndexOf("|") + 1);
                        sqlsentence = sqlsentence.Replace(m.Value, FormatField(auxType, aux));
                    }
                }
                return sqlsentence;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing | or an unknown type name, is rethrown wrapped in
                // InvalidOperationException.
                throw new InvalidOperationException("Error in ProcessStringParams", ex);
            }
        }

        /// <summary>
        /// Convierte los parámetro a String con los formatos requeridos por el motor de base de datos
        /// </summary>
        /// <param name="aValue">Valor del campo</param>
        /// <param name="aEscapeQuotes">parámetros especiales de la sentencia sql</param>
        public static string FormatField(object aValue, eDBType aDBType = eDBType.SQL, bool aEscapeQuotes = true, bool Nvarchar = true)
        {
            // Uses the runtime type of aValue to pick the TypeCode, so a null aValue throws here
            // before the Null handling of the TypeCode overload is reached.
            return FormatField(aValue.GetType(), aValue, aDBType, aEscapeQuotes, Nvarchar, "").ToString();
        }

        /// <summary>
        /// Convierte los parámetro a String con los formatos requeridos por el motor de base de datos
        /// </summary>
        /// <param name="aType">Tipo de campo a convertir</param>
        /// <param name="aValue">Valor del campo</param>
        /// <param name="aDBType">Tipo de base de datos</param>
        /// <param name="aEscapeQuotes">parámetros especiales de la sentencia sql</param>
        /// <param name="controlType">Pass to fomatField to proccess the value acording to the control type</param>
        public static string FormatField(Type aType, object aValue, eDBType aDBType = eDBType.SQL, bool aEscapeQuotes = true, bool Nvarchar = true, string controlType = "") { return FormatField(Type.GetTypeCode(aType), aValue, aDBType, aEscapeQuotes, Nvarchar, controlType).ToString(); }

        /// <summary>
        /// Convierte los parámetro a String con los formatos requeridos por el motor de base de datos
        /// </summary>
        /// <param name="aSQLDbType">Tipo de campo a convertir</param>
        /// <param name="aValue">Valor del campo</param>
        /// <param name="aEscapeQuotes">parámetros especiales de la sentencia sql</param>
        public static string FormatField(SqlDbType aSQLDbType, object aValue, bool aEscapeQuotes = true, bool Nvarchar = true, string controlType = "")
        {
            // Maps SQL Server column types to the TypeCode whose formatting they need; types
            // without a case, such as Char or UniqueIdentifier, become quoted strings.
            TypeCode lTypeCode;
            switch (aSQLDbType)
            {
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarChar:
                case SqlDbType.Image:
                    lTypeCode = TypeCode.String;
                    break;
                case SqlDbType.TinyInt:
                    lTypeCode = TypeCode.Byte;
                    break;
                case SqlDbType.SmallInt:
                    lTypeCode = TypeCode.Int16;
                    break;
                case SqlDbType.Int:
                    lTypeCode = TypeCode.Int32;
                    break;
                case SqlDbType.BigInt:
                    lTypeCode = TypeCode.Int64;
                    break;
                case SqlDbType.Bit:
                    lTypeCode = TypeCode.Boolean;
                    break;
                case SqlDbType.DateTime:
                case SqlDbType.Timestamp:
                case SqlDbType.Time:
                case SqlDbType.DateTime2:
                    lTypeCode = TypeCode.DateTime;
                    break;
                case SqlDbType.Money:
                    lTypeCode = TypeCode.Decimal;
                    break;
                case SqlDbType.Float:
                case SqlDbType.Real:
                    lTypeCode = TypeCode.Single;
                    break;
                default:
                    lTypeCode = TypeCode.String;
                    break;
            }
            return FormatField(lTypeCode, aValue, eDBType.SQL, aEscapeQuotes, Nvarchar, controlType).ToString();
        }

        /// <summary>
        /// Same mapping for provider-neutral DbType values; String and StringFixedLength have no
        /// case and reach the default, which also gives a quoted string.
        /// </summary>
        public static string FormatField(DbType aDbType, object aValue, bool aEscapeQuotes = true, bool Nvarchar = true, string controlType = "")
        {
            TypeCode lTypeCode;
            switch (aDbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    lTypeCode = TypeCode.String;
                    break;
                case DbType.Byte:
                    lTypeCode = TypeCode.Byte;
                    break;
                case DbType.Int16:
                    lTypeCode = TypeCode.Int16;
                    break;
                case DbType.Int32:
                    lTypeCode = TypeCode.Int32;
                    break;
                case DbType.Int64:
                    lTypeCode = TypeCode.Int64;
                    break;
                case DbType.Boolean:
                    lTypeCode = TypeCode.Boolean;
                    break;
                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    lTypeCode = TypeCode.DateTime;
                    break;
                case DbType.Decimal:
                    lTypeCode = TypeCode.Decimal;
                    break;
                case DbType.Double:
                case DbType.Single:
                    lTypeCode = TypeCode.Single;
                    break;
                default:
                    lTypeCode = TypeCode.String;
                    break;
            }
            return FormatField(lTypeCode, aValue, eDBType.SQL, aEscapeQuotes, Nvarchar, controlType).ToString();
        }

        /// <summary>
        /// Convierte los parámetro a String con los formatos requeridos por el motor de base de datos
        /// </summary>
        /// <param name="aTypeCode">Tipo de campo a convertir</param>
        /// <param name="aValue">Valor del campo</param>
        /// <param name="aDBType">Tipo de base de datos</param>
        /// <param name="aEscapeQuotes">parámetros especiales de la sentencia sql</param>
        public static string FormatField(TypeCode aTypeCode, object aValue, eDBType aDBType = eDBType.SQL, bool aEscapeQuotes = true, bool Nvarchar = true, string controlType = "")
        {
            // Null, DBNull and values whose text is empty all become the unquoted keyword Null, so
            // an empty string is never written as ''.
            if (Convert.IsDBNull(aValue) || IsBlank(aValue)) return "Null";
            switch (aTypeCode)
            {
                case TypeCode.DateTime:
                    // Different formats by database type: OLEDB, OraDB,...
                    switch (aDBType)
                    {
                        case eDBType.SQL:
                            // SQL Server form: the value as yyyyMMdd HH:mm:ss inside single
                            // quotes.
                            return @"'" + Convert.ToDateTime(aValue).ToString("yyyyMMdd HH:mm:ss") + @"'";
                        case eDBType.ORACLE:
                            DateTime dt;
                            dt = Convert.ToDateTime(aValue);
                            // Oracle: a value at exactly midnight becomes TO_DATE with the date
                            // only; any other time keeps its time of day through TO_TIMESTAMP with
                            // a matching format mask.
                            if (dt.TimeOfDay == TimeSpan.Zero) { return @"TO_DATE('" + dt.ToString("yyyy-MM-dd") + @"','yyyy-MM-dd')"; }
                            else { return @"TO_TIMESTAMP('" + Convert.ToDateTime(aValue).ToString("yyyyMMdd HH:mm:ss") + @"','YYYYMMDD HH24:MI:SS')"; }
                        case eDBType.MYSQL:
                            throw new ArgumentException("MySql FormatField not implemented");
                        case eDBType.OLEDB:
                            throw new ArgumentException("OleDb FormatField not implemented");
                        default:
                            return "";
                    }
                case TypeCode.String:
                case TypeCode.Char:
                case TypeCode.Object:
                    // Byte arrays become hexadecimal literals, e.g. bytes 0x0A and 0xFF give
                    // 0x0AFF; the check compares the runtime type name.
                    if (aValue.GetType().ToString().ToLower() == "system.byte[]")
                    {
                        return "0x" + BitConverter.ToString((Byte[])aValue).Replace("-", "");
                    }
                    else
                    {
                        DateTime parsedDate;
                        // Only when controlType is date, in any case, and the text parses as a
                        // date in the current culture is the value rewritten as yyyyMMdd before
                        // quoting.
                        if (DateTime.TryParse(aValue.ToString(), out parsedDate) && !IsBlank(controlType) && controlType.ToLower() == "date")
                        {
                            parsedDate = Convert.ToDateTime(aValue);
                            aValue = parsedDate.ToString("yyyyMMdd");
                        }
                        if (aEscapeQuotes)
                        {
                            // Doubling single quotes keeps the value inside the literal, e.g. it's
                            // becomes N'it''s' with the N prefix when Nvarchar is true.
                            return (Nvarchar? "N" : "") + @"'" + aValue.ToString().Replace("'", "''") + @"'";
                        }
                        else
                        {
                            return (Nvarchar ? "N" : "") + @"'" + aValue.ToString() + @"'";
                        }
                    }
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Floating and decimal values use their culture text with commas turned into
                    // dots, e.g. 3,5 becomes 3.5.
                    return aValue.ToString().Replace(",", ".");
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // Integer text loses both commas and dots, e.g. 1.000 or 1,000 becomes 1000.
                    return aValue.ToString().Replace(",", ".").Replace(".", "");
                case TypeCode.Boolean:
                    // Booleans become 1 or 0; Convert.ToBoolean also accepts the strings True and
                    // False.
                    if (Convert.ToBoolean(aValue)) return "1"; else return "0";
                default:
                    return aValue.ToString();
            }
        }

        public class CrystalReportModes
        {
            public static eReportModes getReportMode(string mode)
            {
                switch (mode.ToUpper())
                {
                    case "CRYSTAL":
                        return eReportModes.CRYSTAL;
                    case "WORD":
                        return eReportModes.WORD;
                    case "EXCEL":
                        return eReportModes.EXCEL;
                    case "EXCELR":
                        return eReportModes.EXCELR;
                    case "EXCELW":
                        return eReportModes.EXCELW;
                    default:
                        return eReportModes.PDF;
                }
            }
        }

        /// <summary>
        /// Clase para analizar las clausulas where para extraer las posibles subqueries
        /// </summary>
        public class WhereAnalisis
        {
            public WhereAnalisis(String aWhere) { _where = aWhere; }

            private string _where;
            public string Where
            {
                get { return _where; }
                set { _where = value; }
            }


            /// <summary>
            /// True when SELECT followed by a space occurs at index 7 or later, ignoring case; a
            /// SELECT at the very start is the outer statement and is skipped, and text of 7
            /// characters or fewer gives false.
            /// </summary>
            public bool IsSubWhere()
            {
                try
                {
                    if (_where.Length <= "SELECT ".Length) return false;
                    if (_where.ToUpper().IndexOf("SELECT ", "SELECT ".Length) >= 0)
                        return true; else return false;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("IsSubWhere: " + ex.Message, ex);
                }
            }

            /// <summary>
            /// Returns the text from that SELECT up to, but not including, the parenthesis that
            /// closes it, or to the end when none does; empty when no SELECT is found.
            /// </summary>
            public string SubQuery()
            {
                try
                {
                    int openp, p1, p2 = 0;
                    p1 = _where.ToUpper().IndexOf("SELECT ", "SELECT ".Length);
                    if (p1 < 0)
                        return "";

                    // openp starts at 1 for the parenthesis assumed to open the subquery; each (
                    // raises it, each ) lowers it, and the ) met at depth 1 ends the subquery.
                    openp = 1;
                    for (int i = p1; i < _where.Length; i++)
                    {
                        if (_where[i].ToString() == ")")
                        {
                            if (openp == 1)
                            {
                                p2 = i;
                                break;
                            }
                            else
                            {
                                openp--;
                            }
                        }
                        else if (_where[i].ToString() == "(")
                        {
                            openp++;
                        }
                    }

                    if (p2 == 0) { p2 = _where.Length; }

                    return _where.Substring(p1, (p2 - p1));
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("SubQuery: " + ex.Message, ex);
                }
            }
            /// <summary>
            /// Obtiene la clausula where de un sql simple (sin subqueries)
            /// </summary>
            /// <param name="aSql">Sentencia Sql</param>
            /// <returns>Where</returns>
            public string WhereSimpleSQL(string aSql)
            {
                try
                {
                    // Returns everything from the first WHERE followed by a space, keyword
                    // included, ignoring case, or an empty string if there is none.
                    int p1 = aSql.ToUpper().IndexOf("WHERE ");
                    if (p1 < 0) { return ""; };
                    return aSql.Substring(p1);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("WhereSimpleSQL: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Maneja las lecturas y escrituras de los strings, encapsula la lectura y la escritura
        /// </summary>
        public class StreamString
        {
            private readonly Stream _stream;
            public StreamString(Stream stream) { _stream = stream; }

            /// <summary>
            /// Reads one frame: a 4-byte length, then that many bytes of UTF-16 little-endian text
            /// without a byte order mark.
            /// </summary>
            public string ReadString()
            {
                try
                {
                    // Lee 4 bytes
                    var len = new byte[4];
                    ReadExact(_stream, len, 0, 4);
                    // The length is always little-endian on the wire, so it is reversed on
                    // big-endian machines before conversion.
                    if (!BitConverter.IsLittleEndian) Array.Reverse(len);
                    int count = BitConverter.ToInt32(len, 0);

                    // Sanity check
                    if (count < 0 || count > 0x0200_0000) // máx 32 MB
                        throw new InvalidDataException("Longitud inválida: " + count);

                    // Lengths above 0x0200_0000 bytes, about 16 million characters, are refused
                    // before this allocation; a zero length gives an empty string.
                    var buf = new byte[count];
                    ReadExact(_stream, buf, 0, count);
                    return Enc.GetString(buf);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error leyendo cadena: " + ex.Message, ex);
                }
            }

            /// <summary>
            /// Writes one frame and returns its total size; e.g. OK has 4 payload bytes, goes out
            /// as 04 00 00 00 4F 00 4B 00, and 8 is returned. A null value is sent as an empty
            /// frame.
            /// </summary>
            public int WriteString(string value)
            {
                try
                {
                    var bytes = Enc.GetBytes(value ?? string.Empty);
                    var len = BitConverter.GetBytes(bytes.Length);
                    if (!BitConverter.IsLittleEndian) Array.Reverse(len);
                    _stream.Write(len, 0, 4);
                    if (bytes.Length > 0)
                        _stream.Write(bytes, 0, bytes.Length);
                    _stream.Flush();
                    return bytes.Length + 4;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error escribiendo cadena: " + ex.Message, ex);
                }
            }

            /// <summary>
            /// Stream.Read may return fewer bytes than asked, so this loops until count bytes have
            /// arrived; a count of 0 reads nothing.
            /// </summary>
            private static void ReadExact(Stream s, byte[] buffer, int offset, int count)
            {
                int total = 0;
                while (total < count)
                {
                    int n = s.Read(buffer, offset + total, count - total);
                    // Read returning 0 means the other side closed the stream, so a partial frame
                    // ends in EndOfStreamException.
                    if (n == 0) throw new EndOfStreamException("Pipe cerrado antes de completar la lectura.");
                    total += n;
                }
            }

            // UTF-16 LE (System.String nativo) y sin BOM
            private static readonly UnicodeEncoding Enc = new UnicodeEncoding(/*bigEndian*/false, /*byteOrderMarker*/false);
        }

        /// <summary>
        /// Clase que maneja la lectura y escritura de los arrays de bytes
        /// </summary>
        public class StreamByteArray
        {
            private readonly Stream _stream;
            public StreamByteArray(Stream ioStream) { _stream = ioStream; }

            /// <summary>
            /// Reads one frame of raw bytes with the same little-endian length prefix as
            /// StreamString; lengths above 0x2000_0000 (512 MB) are rejected before allocation.
            /// </summary>
            public byte[] ReadByteArray()
            {
                try
                {
                    // 4 bytes longitud
                    var len = new byte[4];
                    ReadExact(_stream, len, 0, 4);
                    if (!BitConverter.IsLittleEndian) Array.Reverse(len);
                    int count = BitConverter.ToInt32(len, 0);

                    // Sanity check: 0..512 MB (ajusta a lo que necesites)
                    if (count < 0 || count > 0x2000_0000)
                        throw new InvalidDataException("Longitud inválida: " + count);

                    var buf = new byte[count];
                    ReadExact(_stream, buf, 0, count);
                    return buf;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error leyendo ByteArray: " + ex.Message, ex);
                }
            }

            public int WriteByteArray(byte[] outBuffer)
            {
                try
                {
                    // A null buffer is sent as a frame of length 0, which ReadByteArray returns as
                    // an empty array.
                    int length = outBuffer != null ? outBuffer.Length : 0;

                    var len = BitConverter.GetBytes(length);
                    if (!BitConverter.IsLittleEndian) Array.Reverse(len);
                    _stream.Write(len, 0, 4);

                    if (length > 0)
                        _stream.Write(outBuffer, 0, length);

                    _stream.Flush();
                    return length + 4;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error escribiendo ByteArray: " + ex.Message, ex);
                }
            }

            private static void ReadExact(Stream s, byte[] buffer, int offset, int count)
            {
                int total = 0;
                while (total < count)
                {
                    int n = s.Read(buffer, offset + total, count - total);
                    if (n == 0) throw new EndOfStreamException("Pipe cerrado antes de completar la lectura.");
                    total += n;
                }
            }
        }
    }
}
