namespace OBRIVIA;

using OBRIVIA.Utilities.General;
using System.Collections.Generic;
using OBRIVIA.Caching;
using OBRIVIA.Interfaces.Datamanager;

using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;


#region Class BlackList
/// <summary>
/// Manages black list of security values, like search parameters,
/// Record names, etc.
/// </summary>
public class BlackList
{
    private static object BlackListLock = new object();

    /// <summary>
    /// Class used to check params and methods
    /// </summary>
    public class CheckData
    {
        public string ExcludeList;
        public string ExcludeRegEx;
        public string[] ExcludeListValues;
        public string LastError;
        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="aExcludeList"></param>
        /// <param name="aExcludeRegEx"></param>
        /// 
        public CheckData(string aExcludeList, string aExcludeRegEx)
        {
            // ExcludeList must not be null, since it is split on '|' right away.
            this.ExcludeList = aExcludeList;
            this.ExcludeRegEx = aExcludeRegEx;
            //Split the values
            this.ExcludeListValues = this.ExcludeList.Split(new char[] { '|' });
        }

        /// <summary>
        /// Check value, begin by Foblddenset
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Check(string value)
        {
            // Cleared first so a passing check never reports the previous failure.
            this.LastError = "";
            //First, we check the forbidden set
            if (!CheckList(value))
            {
                //Not checked?
                return false;
            }
            //Then checkt the RegEx
            return CheckRegEx(value);
        }

        /// <summary>
        /// Check by forbidden lisST
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public bool CheckList(string Value)
        {
            //We need simple words
            Regex WordRegEx = new Regex("[a-zA-Z0-9-_]+");
            //If no ExcludeList, we done
            if (Util.IsBlank(this.ExcludeList)) return true;
            // The value is cut into runs of letters, digits, '-' and '_', and each run is compared
            // whole, ignoring case. Example: list "drop|exec" rejects "Drop table" on "drop" but
            // not "dropped".
            foreach (Match m in WordRegEx.Matches(Value))
            {
                //Check the words found on our ExcludeList
                foreach (string Word in this.ExcludeListValues)
                {
                    // Empty entries from the split never match, because every run holds at least
                    // one character.
                    if (m.Value.ToLower() == Word.ToLower())
                    {
                        this.LastError = String.Format("Found forbidden word {0} in {1}", m.Value.ToLower(), Value);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Check Value againt RegEx
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public bool CheckRegEx(string Value)
        {
            //If no ExcludeRegEx, we done
            if (Util.IsBlank(this.ExcludeRegEx)) return true;
            //Check the ExcludeRegEx
            Regex RegEx = new Regex(this.ExcludeRegEx);
            // Any single match anywhere in the value rejects the whole value; the pattern is
            // applied as stored, with no anchoring added.
            if (RegEx.Matches(Value).Count > 0)
            {
                this.LastError = String.Format("Word {0} forbidden by expression {1}", Value, this.ExcludeRegEx);
                return false;
            }
            return true;
        }
    }

    private string tableName;
    public string LastError;

    /// <summary>
    /// Constructor for class BlackList
    /// </summary>
    /// <param name="_tablename">Table where the filters are in the database</param>
    public BlackList(string _tablename)
    {
        // Table name is also used in the cache key and is joined into the SELECT text, so it must
        // be a plain table identifier.
        this.tableName = _tablename;
    }

    /// <summary>
    /// Reads the BlackList Table from the database
    /// </summary>
    /// <returns></returns>
    private DataView Read()
    {
        // One lock shared by every instance, so only one caller at a time can load the table and
        // put it in the cache.
        lock (BlackListLock)
        {
            try
            {
                // The cache key depends only on the table name, so all instances for the same
                // table share one cached DataTable.
                string itemKey = "flx" + this.tableName;

                DataTable Dt = (DataTable)MyCache.GetItem(itemKey);

                // The database is read only when the table is not cached yet; later calls reuse
                // the cached rows.
                if (Dt == null)
                {
                    Dt = new DataTable();
                    var IApp = (IApplication)OBRIVIA.ServiceProvider.GetService(typeof(IApplication));

                    string ConnectionStr = IApp.ConnectionStrings["ConfConnectionString"].ConnectionString;

                    string SqlString = "select [Id],[Method],[Param],[ExcludeList],[ExcludeRegex] from " + this.tableName;

                    using (SqlConnection Cn = new System.Data.SqlClient.SqlConnection(ConnectionStr))
                    {
                        Cn.Open();
                        using (var Da = new SqlDataAdapter(SqlString, Cn))
                            Da.Fill(Dt);
                    }
                    MyCache.AddItem(itemKey, Dt, -1);
                }
                // A new view is returned on each call because GetChekData changes RowFilter, and
                // the cached table itself stays unfiltered.
                return new DataView(Dt.Copy());

            }
            catch (Exception e)
            {
                // Any read failure, including a missing connection string, is reported under the
                // table name with the cause as the inner exception.
                throw new InvalidOperationException("Error reading " + this.tableName, e);
            }
        }

    }

    /// <summary>
    /// Rule lookup order, first match wins: exact Method+Param, then any-method '*' with this
    /// Param, then this Method with any-param '*', then '*'/'*'. If several rows match one step,
    /// the first row in the view is used. Returns null when no rule applies, meaning the value is
    /// not screened.
    /// </summary>
    public CheckData GetChekData(DataView dv, string Method, string Param)
    {
        // Apostrophes are doubled so they stay inside the quoted literals of the RowFilter
        // expression; a null name formats as '' and only matches rows with an empty column.
        string safeMethod = Method == null ? null : Method.Replace("'", "''");
        string safeParam = Param == null ? null : Param.Replace("'", "''");
        dv.RowFilter = string.Format("Method='{0}' and Param='{1}'", safeMethod, safeParam);
        if (dv.Count > 0)
            return new CheckData(dv[0]["ExcludeList"].ToString(), dv[0]["ExcludeRegEx"].ToString());
        //Not found filter for the Method, looking for a generic one
        dv.RowFilter = string.Format("Method='*' and Param='{0}'", safeParam);
        if (dv.Count > 0)
            return new CheckData(dv[0]["ExcludeList"].ToString(), dv[0]["ExcludeRegEx"].ToString());
        //Not found filter for the Method, looking for a generic one
        dv.RowFilter = string.Format("Method='{0}' and Param='*'", safeMethod);
        if (dv.Count > 0)
            return new CheckData(dv[0]["ExcludeList"].ToString(), dv[0]["ExcludeRegEx"].ToString());
        //Not found filter for the Method, looking for a generic one
        dv.RowFilter = string.Format("Method='*' and Param='*'");
        if (dv.Count > 0)
            return new CheckData(dv[0]["ExcludeList"].ToString(), dv[0]["ExcludeRegEx"].ToString());
        //Not found, return null
        return null;
    }

    /// <summary>
    /// Execute the check based on the RegEx when exists or by plain words
    /// </summary>
    /// <param name="Method">Class.Method</param>
    /// <param name="Params">Dictionary with all the params</param>
    /// <returns></returns>
    public bool Check(string Method, IDictionary<string, object> Params)
    {
        try
        {
            LastError = "";

            // The view is read once per call and reused for every parameter.
            DataView Dv = this.Read();
            //Reading the Params dictionary
            foreach (KeyValuePair<string, object> Kv in Params)
            {
                //By security, only checking strings and no nulls
                if (!Util.IsBlank(Kv.Value) && (Kv.Value.GetType() == typeof(System.String)))
                {
                    //Check the possibility to filter by method name, otherwise we use '*'
                    CheckData Cs = GetChekData(Dv, Method, Kv.Key);
                    
                    if (Cs != null)
                    {
                        // The first rejected parameter stops the loop; later parameters are not
                        // checked.
                        if (!Cs.Check(Kv.Value.ToString()))
                        {
                            //Found a searchPattern, breaking the execution of the Sarch Method
                            this.LastError = String.Format("Found malicious param {0} on method {1}: ", Kv.Key, Method) + Cs.LastError;
                            // LastError combines the parameter and method with the rule's own
                            // reason.
                            return false;
                        }
                        else
                            continue;
                    }

                }
            }

            return true;

        }
        catch (Exception e)
        {
            // Errors from reading or checking, including the InvalidOperationException from Read,
            // surface as access denied.
            throw new UnauthorizedAccessException("Error checking " + this.tableName, e);
        }
    }


}
#endregion
