/*
 * Builds SQL EXISTS filter fragments for searches over configured objects, and loads and saves
 * per-user search criteria through stored procedures on "ConfConnectionString". GetSearchWhere
 * turns filterHelper values into joins and an AND-combined WHERE. For a "Text" search it hands off
 * to GetSearchCriteriasBySearchId instead, which returns a criterion's stored SQL or builds one
 * with GetSqlFilter. GetSqlFilter OR-combines LIKE tests against a FindString placeholder and
 * saves the result. Both builders add extra-table joins from getAditionalJoins and embed values as
 * "{~name|type|size|value~}" tokens cleaned by ParamTokenValue. Object metadata is read from the
 * shared Web.GlobalVars.ConfToken configuration.
 */
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.Cryptography;
using System;
using OBRIVIA.Data;
using System.Data;
using System.Text;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Exceptions;
using OBRIVIA.bradeVik;
using System.Linq;
using OBRIVIA.galriTia;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Filtering
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share nothing except the global
    /// configuration and settings they read.
    /// </summary>
    public class Search
    {

        #region "Search"

        /// <summary>
        /// Return sql for search, same sql for Generic searches
        /// </summary>
        /// <param name="SearchId">SearchId</param>
        /// <param name="SearchType">SearchType</param>
        /// <param name="FilterValues">FilterValues</param>
        /// <param name="ObjectName">ObjectName</param>
        /// <returns>SQL</returns>
        public static string GetSearchWhere(string SearchId, string SearchType, filterHelper[] FilterValues, string ObjectName, string UserId)
        {
            // Any exception raised while building, such as a failed configuration lookup or a
            // split index outside the array, is rethrown as a LocalizedException that names
            // ObjectName.
            try
            {
                string k_where = "";
                System.Text.StringBuilder txtJoins = new System.Text.StringBuilder();
                System.Text.StringBuilder txtWhere = new System.Text.StringBuilder();
                // Inside the EXISTS subquery the searched object's main table is aliased
                // FlxTblFilter. Conditions on that object's own columns use this alias, and
                // ColsWhere later ties the alias back to the enclosing query through the key
                // fields.
                string filterTableAlias = "FlxTblFilter";
                // Each combo lookup subquery gets its own alias, FlxCmb1, FlxCmb2 and so on,
                // numbered by FlxCmbNum, so that several combo filters in one search do not
                // collide.
                string comboAliasPrefix = "FlxCmb";
                ObjectSettings cnf = Web.GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];
                DataManager dm = new DataManager(cnf.ConnStringId);
                // In an interpolated string "{{" emits a single "{". With a parameter prefix of
                // "@", prmName is therefore "{~@Param". Each token is finished later as prmName +
                // number + "|" + integer DbType + "|" + size + "|" + value + "~}".
                string prmName = $"{{~{dm.ParameterNamePrefix}Param";
                // Records each "child|parent" pair that has already been joined. A path segment
                // shared by several filters therefore produces its LEFT JOIN only once. It is
                // seeded with ObjectName.
                System.Collections.ArrayList AddedObjects = new System.Collections.ArrayList();
                //Each combo creates a new table flxcmbX in teh where clause
                int FlxCmbNum = 1;
                // ParamNum increases after every token, including each item of a list and each
                // side of a range, so no two tokens in one fragment share a parameter name.
                int ParamNum = 1;
                // A text search reads only FilterValues[0], so the array must hold at least one
                // element. It returns the saved criterion's SQL, and none of the joins built below
                // are added.
                if (SearchType == "Text")
                {
                    string FindString = (FilterValues[0].Value).ToString();
                    return GetSearchCriteriasBySearchId(UserId: UserId, findString: FindString, SearchId: SearchId);
                }
                AddedObjects.Add(ObjectName);

                //Create Joins and where
                foreach (filterHelper filterHelper in FilterValues)
                {
                    // ObjectPath lists objects from child to parent separated by "|". For "A|B|C"
                    // the loop emits joins for the pairs A|B and B|C, stopping at Length-2 because
                    // the last object has no parent after it.
                    if (filterHelper.ObjectPath.Contains("|"))
                    {
                        string[] pathObjects = filterHelper.ObjectPath.Split('|');
                        //Skip last parent
                        for (int pathIndex = 0; pathIndex <= pathObjects.Length - 2; pathIndex++)
                        {
                            string childObject = pathObjects[pathIndex];
                            string parentObject = pathObjects[pathIndex + 1];

                            string Joiner = childObject + "|" + parentObject;
                            if (!AddedObjects.Contains(Joiner))
                            {
                                ObjectSettings cnfRelated = Web.GlobalVars.ConfToken.ObjectsConfiguration[parentObject];
                                ObjectSettings cnfCurr = Web.GlobalVars.ConfToken.ObjectsConfiguration[childObject];
                                System.Text.StringBuilder localConds = new System.Text.StringBuilder();
                                // The child's RelatedObjects entry, keyed by the parent's
                                // ParentName, holds a Relation string of "|" separated
                                // "childField=parentField" pairs. Each pair becomes one equality,
                                // and the pairs are combined with AND into the ON clause.
                                foreach (string cond in cnfCurr.RelatedObjects[cnfRelated.ParentName].Relation.Split('|'))
                                {
                                    if (!Util.IsBlank(localConds.ToString()))
                                    {
                                        localConds.Append(" AND ");
                                    }
                                    // When the child is the searched object itself, its side is
                                    // qualified with the FlxTblFilter alias, because its table
                                    // appears in the subquery only under that alias. Any other
                                    // child is qualified by the TableName of the matching
                                    // property, so its own extra tables resolve correctly.
                                    if (cnfCurr.ObjectName.ToLower() == ObjectName.ToLower())
                                    {
                                        localConds.Append(" " + dm.QuoteName(filterTableAlias, cond.Split('=')[0]).Trim() + "=" + dm.QuoteName(cnfRelated.TableName, cond.Split('=')[1].Trim(), cnfRelated.Schema, cnfRelated.ConnStringId));
                                    }
                                    else
                                    {
                                        localConds.Append(" " + dm.QuoteName(cnfCurr.Properties[cond.Split('=')[0].Trim()].TableName, cond.Split('=')[0].Trim(), cnfCurr.Schema, cnfCurr.ConnStringId) + "=" + dm.QuoteName(cnfRelated.Properties[cond.Split('=')[1].Trim()].TableName, cond.Split('=')[1].Trim(), cnfRelated.Schema, cnfRelated.ConnStringId));
                                    }
                                }
                                // The parent table is LEFT JOINed, so rows with no related parent
                                // are kept. getAditionalJoins then appends the parent's extra
                                // tables, joined from the parent table name.
                                txtJoins.Append(" LEFT JOIN " + dm.QuoteName(cnfRelated.TableName, cnfRelated.Schema, cnfRelated.ConnStringId) + " ON " + localConds.ToString() + " " + System.Environment.NewLine);
                                txtJoins.Append(getAditionalJoins(cnfRelated.TableName, cnfRelated, dm));
                                AddedObjects.Add(Joiner);
                            }
                        }
                    }

                    // The property's configuration is looked up by filterHelper.ObjectName and
                    // ObjectProperty. By default the tested column is the property name, qualified
                    // by the table that property lives in.
                    ObjectProperty cnfProperty = Web.GlobalVars.ConfToken.ObjectsConfiguration[filterHelper.ObjectName].Properties[filterHelper.ObjectProperty];
                    string tableName = cnfProperty.TableName;
                    string valueField = filterHelper.ObjectProperty;
                    bool isCombo = false;
                    // When AreParents(ObjectName) holds for the filter's object and the property
                    // sits in that object's main table, the column is read through the
                    // FlxTblFilter alias instead of the table name.
                    if (Web.GlobalVars.ConfToken.ObjectsConfiguration[filterHelper.ObjectName].AreParents(ObjectName) && cnfProperty.TableName == Web.GlobalVars.ConfToken.ObjectsConfiguration[filterHelper.ObjectName].TableName)
                    {
                        tableName = filterTableAlias;
                    }
                    if ((cnfProperty.ControlType == "combo" || cnfProperty.ControlType == "dbcombo" ) )
                    {
                        if (filterHelper.FilterType != "dbcombo") //DBcombo treated as a normal filter char or string
                        {
                            // For combo properties the search compares against the lookup's
                            // SQLDisplayField rather than the stored value. The lookup SQL, with
                            // its ORDER BY removed by SQLUtilities.RemoveOrderBy, is LEFT JOINed
                            // as a derived table, matching its SQLValueField to the property's
                            // column.
                            isCombo = true;
                            tableName = comboAliasPrefix + FlxCmbNum;
                            valueField = cnfProperty.SQLDisplayField;
                            txtJoins.Append(string.Format(" LEFT JOIN ({0}) {1} ON " + dm.OpenQuote + "{1}" + dm.CloseQuote + "." + dm.OpenQuote + "{2}" + dm.CloseQuote + "= {3} ",
                                SQLUtilities.RemoveOrderBy(cnfProperty._SQlSentence), tableName, cnfProperty.SQLValueField, dm.QuoteName(cnfProperty.TableName, cnfProperty.Name, Web.GlobalVars.ConfToken.ObjectsConfiguration[cnfProperty.ObjectName].Schema, cnfProperty.ConnStringId)));
                            // WhereSentence is a "|" separated list of "lookupField=ownField"
                            // pairs. Each pair adds one more AND condition to the combo's ON
                            // clause.
                            if (!Util.IsBlank(cnfProperty.WhereSentence))
                            {
                                foreach (string filter in cnfProperty.WhereSentence.Split('|'))
                                {
                                    txtJoins.Append(string.Format(" and " + dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + "={2} ", tableName, filter.Split('=')[0], dm.QuoteName(cnfProperty.TableName, filter.Split('=')[1], Web.GlobalVars.ConfToken.ObjectsConfiguration[cnfProperty.ObjectName].Schema, cnfProperty.ConnStringId)));
                                }
                            }
                            txtJoins.Append(System.Environment.NewLine);
                            // Advanced only when a lookup join was actually emitted, so alias
                            // numbers stay consecutive.
                            FlxCmbNum++;
                        }
                    }
                    // Conditions are AND-combined. The separator is added before the condition is
                    // known, and it is taken back off after the switch if that condition turns out
                    // empty.
                    if (!Util.IsBlank(txtWhere.ToString()))
                    {
                        txtWhere.Append(" and ");
                    }
                    //Create where section
                    DbType tmpDbType = DbType.String;
                    // Combos and guid properties keep these defaults, String with size 200,
                    // because the compared value is display text or a guid string. Other
                    // properties take their configured DbType and, when MaxNumOfChars is positive,
                    // that size.
                    int tmpSize = 200;
                    // Strips "{~" and "~}" from the user value so it cannot close the parameter
                    // token early or open a new one.
                    string ConditionValue = ParamTokenValue(filterHelper.Value.ToString());
                    if (!isCombo  && !cnfProperty.DataType.ToLower().Contains("guid"))
                    {
                        tmpDbType = (DbType)cnfProperty.DataTypeSQL;
                        if (cnfProperty.MaxNumOfChars > 0)
                        {
                            tmpSize = cnfProperty.MaxNumOfChars;
                        }
                    }
                    string CurCond = "";
                    // FilterType is matched case-insensitively. Any type not listed falls through
                    // to the default branch.
                    switch (filterHelper.FilterType.ToLower())
                    {
                        case "check":
                            // Oracle gets Int16 and other databases get Boolean. dm.parseBoolean
                            // converts the value to the form written into the token, and the size
                            // is fixed at 1.
                            tmpDbType = dm.Type == eDBType.eDBType_ORACLE ? DbType.Int16 : DbType.Boolean;
                            tmpSize = 1;
                            CurCond = string.Format(" " + dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + " = {2} ", tableName, valueField, prmName + ParamNum + "|" + (int)tmpDbType + "|" + tmpSize + "|" + dm.parseBoolean(ConditionValue) + "~}") + System.Environment.NewLine;
                            ParamNum++;
                            break;

                        // ConditionValue is a "|" separated list. For "red|blue" with ParamNum 4,
                        // two comma-joined tokens Param4 and Param5 are built. The row matches if
                        // any one of them equals an element of the column split on
                        // cnfProperty.Separator.
                        case "multitag":
                        case "multicombo":
                            StringBuilder tmpCond = new StringBuilder();
                            foreach (string item in ConditionValue.Split('|'))
                            {
                                if (tmpCond.ToString() != "")
                                {
                                    tmpCond.Append(",");
                                }
                                tmpCond.Append(" " + prmName + (ParamNum ) + "|" + (int)tmpDbType + "|" + tmpSize + "|" + item + "~} ");
                                ParamNum++;
                            }
                            // An empty list leaves CurCond empty, and the " and " appended for it
                            // is removed again below.
                            if (Util.IsBlank(tmpCond))
                            {
                                break;
                            }
                            // STRING_SPLIT splits the stored delimited column into rows. The
                            // EXISTS is true as soon as any split value is in the parameter list.
                            string CellFilter = " (Exists (SELECT 1 FROM STRING_SPLIT(" + dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + ", '{2}') where Value in ({3}))) ";
                            CurCond = string.Format(CellFilter, tableName, valueField, cnfProperty.Separator, tmpCond);
                            break;

                        // The dbcombo filter type builds one token per "|" separated item and
                        // tests the column with IN. A single selection therefore gives "IN
                        // (token)", and two selections give an IN over two parameters.
                        case "dbcombo":
                            StringBuilder tmpCond2 = new StringBuilder();
                            foreach (string item in ConditionValue.Split('|'))
                            {
                                if (tmpCond2.ToString() != "")
                                {
                                    tmpCond2.Append(",");
                                }
                                tmpCond2.Append(" " + prmName + ParamNum + "|" + (int)tmpDbType + "|" + tmpSize + "|" + item + "~} ");
                                ParamNum++;
                            }
                            if (Util.IsBlank(tmpCond2))
                            {
                                break;
                            }
                            CurCond = string.Format(" " + dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + " in ({2}) ", tableName, valueField, tmpCond2);
                            break;
                        // Range types expect "min|max", where either side may be blank. "10|"
                        // yields only ">= token1", "|20" yields only "<= token1", and "10|20"
                        // yields both joined by "and". A value without "|" makes the [1] index
                        // throw, which the outer catch wraps.
                        case "number-range":
                        case "date-range":
                        case "datetime-range":
                        case "datetime-local":
                            string ActualValueField = dm.OpenQuote + tableName + dm.CloseQuote + "." + dm.OpenQuote + valueField + dm.CloseQuote;
                            string MinFilter = " {0} >= {1} ";
                            string MaxFilter = " {0} <= {1} ";

                            // date-range tokens are typed Date, and datetime-range and
                            // datetime-local tokens are typed DateTime. number-range keeps the
                            // property's own type chosen above.
                            if (filterHelper.FilterType.ToLower() == "date-range")
                            {
                                tmpDbType = DbType.Date;
                            }
                            else if (filterHelper.FilterType.ToLower() == "datetime-local" || filterHelper.FilterType.ToLower() == "datetime-range")
                            {
                                tmpDbType = DbType.DateTime;
                            }
                            StringBuilder tmpCond3 = new StringBuilder();
                            if (!Util.IsBlank(ConditionValue.Split('|')[0]))
                            {
                                tmpCond3.Append(string.Format(MinFilter, ActualValueField, prmName + ParamNum.ToString() + "|" + (int)tmpDbType + "|" + tmpSize + "|" + ConditionValue.Split('|')[0] + "~}"));
                                ParamNum++;
                            }
                            if (!Util.IsBlank(ConditionValue.Split('|')[1]))
                            {
                                // For the upper bound, the column expression is passed through
                                // dm.ConvertFunctionString with the range's DbType before the <=
                                // comparison is formatted.
                                ActualValueField = dm.ConvertFunctionString(tmpDbType, ActualValueField);
                                if (!Util.IsBlank(tmpCond3.ToString()))
                                {
                                    tmpCond3.Append(" and ");
                                }
                                tmpCond3.Append(string.Format(MaxFilter, ActualValueField, prmName + ParamNum.ToString() + "|" + (int)tmpDbType + "|" + tmpSize + "|" + ConditionValue.Split('|')[1] + "~}"));
                                ParamNum++;
                            }
                            // When both bounds are blank, CurCond stays empty, and the " and "
                            // appended earlier is removed after the switch.
                            if (!Util.IsBlank(tmpCond3.ToString()))
                            {
                                CurCond = "(" + tmpCond3.ToString() + ")" + System.Environment.NewLine;
                            }
                            break;
                        // Intersect types need every selected item to be present. "a|b" becomes
                        // "(token1 IN split) AND (token2 IN split)", so a row whose column holds
                        // only "a" does not match.
                        case "intersect-multitag":
                        case "intersect-multicombo":
                            StringBuilder tmpCond4 = new StringBuilder();
                            foreach (string item in ConditionValue.Split('|'))
                            {
                                if (tmpCond4.ToString() != "")
                                {
                                    tmpCond4.Append(" AND ");
                                }
                                tmpCond4.Append("(" + prmName + ParamNum + "|" + (int)tmpDbType + "|" + tmpSize + "|" + item + "~} IN (SELECT value FROM STRING_SPLIT(" + dm.OpenQuote + tableName + dm.CloseQuote + "." + dm.OpenQuote + valueField + dm.CloseQuote + ", '" + cnfProperty.Separator + "')))");
                                ParamNum++;
                            }
                            if (Util.IsBlank(tmpCond4))
                            {
                                break;
                            }
                            CurCond = string.Format("({0})", tmpCond4.ToString());
                            break;
                        default:
                            // Every other filter type is handled here: string and guid columns use
                            // a contains LIKE, date columns compare by day, and anything else uses
                            // plain equality.
                            string collateClause = "";
                            // The SearchDBCollation app setting, when present and not blank, adds
                            // a COLLATE clause, but only for properties whose DataType contains
                            // "string".
                            if (Config.AppSettings.Contains("SearchDBCollation") && !Util.IsBlank(Config.AppSettings["SearchDBCollation"].Value) && cnfProperty.DataType.ToLower().Contains("string"))
                            {
                                collateClause = " COLLATE " + Config.AppSettings["SearchDBCollation"].Value;
                            }
                            string stringFilter = "";
                            if (cnfProperty.DataType.ToLower().Contains("string") || cnfProperty.DataType.ToLower().Contains("guid"))
                            {
                                
                                stringFilter = " " + dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + " " + collateClause + " like {2} ";
                                // Wrapping the value as "%value%" makes LIKE a contains match, so
                                // "abc" also matches "xabcx".
                                ConditionValue = "%" + ConditionValue + "%";
                                // The size grows by 2 for the two added "%" characters. The guard
                                // keeps it within int range: 2147483645 + 2 = 2147483647, the
                                // largest int value.
                                if (tmpSize <= 2147483645)
                                {
                                    tmpSize = tmpSize + 2;
                                }
                            }
                            else if (cnfProperty.DataType.ToLower().Contains("date"))
                            {
                                // The column is converted to date and the token is typed Date, so
                                // a filter on a day matches any time within that day.
                                stringFilter = " convert(date," + dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + ") = {2} ";
                                tmpDbType = DbType.Date;
                            }
                            else
                            {
                                stringFilter = " " + dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + " = {2} ";
                            }
                            CurCond = string.Format(stringFilter, tableName, valueField, prmName + ParamNum + "|" + (int)tmpDbType + "|" + tmpSize + "|" + ConditionValue + "~}") + System.Environment.NewLine;
                            ParamNum++;
                            break;

                    }
                    // Covers every case that leaves CurCond empty, list or range. Dropping the
                    // trailing " and " keeps the WHERE from ending in a dangling operator. When
                    // txtWhere was empty, no separator was added and nothing is removed.
                    if (Util.IsBlank(CurCond) && txtWhere.ToString().EndsWith(" and "))
                    {
                        txtWhere.Length -= " and ".Length;
                    }
                    txtWhere.Append(CurCond);
                }

                StringBuilder ColsWhere = new StringBuilder();

                // Each key field adds "keyTable.field = FlxTblFilter.field", ANDed together. This
                // correlates the EXISTS subquery with the rows of the enclosing query, which must
                // expose the key tables under those names.
                foreach(FieldSettings fld in cnf.Keys.Values)
                {
                    if (!Util.IsBlank(ColsWhere.ToString()))
                    {
                        ColsWhere.Append(" AND ");
                    }
                    ColsWhere.Append(string.Format(" " + dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote  + " = " + dm.OpenQuote + "{2}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + " ", fld.TableName, fld.FieldName, filterTableAlias) + System.Environment.NewLine);
                }

                //Build final query
                k_where += "( EXISTS (" + System.Environment.NewLine;
                // The fragment is assembled in dependency order: the main table under its alias,
                // then its extra tables, then the path and combo joins that may refer to them,
                // then the filter conditions, and last the key correlation.
                k_where += string.Format(" SELECT 1 FROM {0} {1} ", dm.QuoteName(cnf.TableName, cnf.Schema, ""), dm.QuoteName(filterTableAlias)) + System.Environment.NewLine;
                k_where += getAditionalJoins(filterTableAlias, cnf, dm);
                k_where += txtJoins.ToString() + System.Environment.NewLine;
                k_where += " WHERE (" + txtWhere.ToString() + ")" + System.Environment.NewLine;
                k_where += " AND " + ColsWhere.ToString() + System.Environment.NewLine;
                k_where += "))" + System.Environment.NewLine;
                return k_where;
            }
            catch (Exception ex)
            {
                // The message text names GetSqlFilter, although this handler belongs to
                // GetSearchWhere.
                throw new LocalizedException(ex, "Error in GetSqlFilter ObjectName {0} ", ObjectName);
            }
        }

        /// <summary>
        /// Return Generic - Filters settings for user, including generic/personal
        /// </summary>
        /// <param name="UserId">UserId</param>
        /// <param name="findString">FindString (% included)</param>
        /// <param name="ObjectName">ObjectName</param>
        /// <returns>BaseCollection containing filter settings</returns>>
        public static BaseCollection GetSearchCriterias(string UserId, string findString, string ObjectName)
        {
            // Criteria metadata lives on the configuration connection, not on the object's own
            // ConnStringId. The finally block disposes the DataSet and closes this manager on
            // every path.
            DataManager localDataManager = new DataManager("ConfConnectionString");
            DataSet temp;
            temp = new DataSet();
            BaseCollection paramcol = new BaseCollection();
            BaseCollection local = new BaseCollection();

            try
            {
                paramcol.Add("UserId", UserId);
                paramcol.Add("ObjectName", ObjectName);
                // Passing SearchId as DBNull together with an ObjectName asks the procedure for
                // all criteria of that object. GetSearchCriteriasBySearchId does the reverse.
                paramcol.Add("SearchId", System.DBNull.Value);
                // One procedure call fills two tables named "filters" and "detail". A false result
                // rethrows the manager's LastException, which the catch below wraps with the
                // UserId.
                if (!localDataManager.ExecuteStoredResult("pNet_LoadUserSearchCriterias", paramcol, ref temp, "filters,detail"))
                {
                    throw localDataManager.LastException;
                }
                DataView DvDetails = new DataView(temp.Tables["detail"]);
                int tmpInt = 0;
                Encryption encrypt = new Encryption();
                foreach (DataRow drFilterPers in temp.Tables["filters"].Rows)
                {
                    SearchCriteria tmpSearchCriteria = new SearchCriteria();
                    // Narrows the detail rows to the current criterion before GetSqlFilter reads
                    // them. Resetting RowFilter on each pass reuses one DataView for all rows.
                    DvDetails.RowFilter = "SearchId='" + (drFilterPers["SearchId"].ToString()) + "'";
                    bool GenericFilter = Util.ConvertToBoolean(drFilterPers["Generic"]);
                    var queryable = Web.GlobalVars.ConfToken.ObjectsConfiguration[drFilterPers["ObjectName"].ToString()];
                    // A collection row takes its own name as CollectionName and its DefaultChild
                    // as ObjectName. An object row takes its ParentName as the collection.
                    if (queryable.IsCollection)
                    {
                        tmpSearchCriteria.CollectionName = drFilterPers["ObjectName"].ToString();
                        tmpSearchCriteria.ObjectName = queryable.DefaultChild;
                    }
                    else
                    {
                        tmpSearchCriteria.CollectionName = queryable.ParentName;
                        tmpSearchCriteria.ObjectName = drFilterPers["ObjectName"].ToString();
                    }
                    // Only criteria whose object the current user can view are returned. tmpInt is
                    // incremented inside this check, so Order runs 1..n over the visible criteria
                    // with no gaps.
                    if (Web.GlobalVars.ConfToken.UserSecurity.CanViewCollection(tmpSearchCriteria.ObjectName))
                    {
                        findString = ParamTokenValue(findString);
                        tmpInt++;
                        tmpSearchCriteria.SearchId = drFilterPers["SearchId"].ToString();
                        tmpSearchCriteria.Descrip = drFilterPers["Descrip"].ToString();
                        tmpSearchCriteria.IconClass = drFilterPers["CSSClass"].ToString();
                        tmpSearchCriteria.Count = 0;
                        tmpSearchCriteria.Order = tmpInt;
                        // A criterion without stored SQL is built from its detail rows. When it
                        // has no detail rows either, a Critical LocalizedException aborts the
                        // whole load, not just that criterion.
                        if (Util.IsBlank(drFilterPers["SqlSentence"]))
                        {
                            if (DvDetails.Count > 0)
                            {
                                // The "|FindString~}" placeholder left by GetSqlFilter becomes the
                                // search text wrapped in "%". For findString "abc" the token tail
                                // reads "|%abc%~}", so every LIKE is a contains match.
                                tmpSearchCriteria.Filter = GetSqlFilter(drFilterPers["ObjectName"].ToString(), DvDetails, GenericFilter).Replace("|FindString~}", "|%" + findString + "%~}");
                            }
                            else
                            {
                                throw new LocalizedException("Blank SQL sentence", LocalizedException.SeverityTypes.Critical, null);
                            }
                        }
                        else
                        {
                            tmpSearchCriteria.Filter = drFilterPers["SqlSentence"].ToString().Replace("|FindString~}", "|%" + findString + "%~}");
                        }
                        // The filter SQL is encrypted before being stored in the result, keyed by
                        // SearchId.
                        tmpSearchCriteria.Filter = encrypt.Encrypt(tmpSearchCriteria.Filter);
                        local.Add(drFilterPers["SearchId"].ToString(), tmpSearchCriteria);
                    }
                }
                return local;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error getting search criteria for user {0}", UserId);
            }
            finally
            {
                temp.Dispose();
                localDataManager.Close();
            }
        }

        /// <summary>
        /// Returns the SQL of one criterion as plain text, not encrypted, for GetSearchWhere's text
        /// search. It uses the same procedure as GetSearchCriterias, filtered by SearchId instead
        /// of ObjectName.
        /// </summary>
        public static string GetSearchCriteriasBySearchId(string UserId, string findString, string SearchId)
        {
            DataManager localDataManager = new DataManager("ConfConnectionString");
            DataSet temp;
            temp = new DataSet();
            BaseCollection paramcol = new BaseCollection();

            try
            {
                paramcol.Add("UserId", UserId);
                paramcol.Add("ObjectName",System.DBNull.Value);
                paramcol.Add("SearchId", SearchId);
                if (!localDataManager.ExecuteStoredResult("pNet_LoadUserSearchCriterias", paramcol, ref temp, "filters,detail"))
                {
                    throw localDataManager.LastException;
                }
                DataView DvDetails = new DataView(temp.Tables["detail"]);
                // Only the first filters row is used, and Rows[0] throws when the SearchId returns
                // no row. That exception is wrapped by the catch below.
                DataRow drFilterPers = temp.Tables["filters"].Rows[0];
                string sqlSentence = "";
                // The find text is cleaned of token delimiters before it is spliced into the token
                // tail below.
                findString = ParamTokenValue(findString);
                bool GenericFilter = Util.ConvertToBoolean(drFilterPers["Generic"]);
                if (Util.IsBlank(drFilterPers["SqlSentence"]))
                {
                    if (DvDetails.Count > 0)
                    {
                       sqlSentence= GetSqlFilter(drFilterPers["ObjectName"].ToString(), DvDetails, GenericFilter).Replace("|FindString~}", "|%" + findString + "%~}");
                    }
                    else
                    {
                        throw new LocalizedException("Blank SQL sentence", LocalizedException.SeverityTypes.Critical, null);
                    }
                }
                else
                {
                    sqlSentence = drFilterPers["SqlSentence"].ToString().Replace("|FindString~}", "|%" + findString + "%~}");
                }
                return sqlSentence;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error getting search criteria for user {0}", UserId);
            }
            finally
            {
                temp.Dispose();
                localDataManager.Close();
            }
        }


        /// <summary>
        /// Returns Generic - Filters settings for user, including generic/personal, and all objects, even object without search criteria
        /// </summary>
        /// <param name="UserId">UserId</param>
        /// <returns>BaseCollection containing filter settings</returns>
        public static BaseCollection GetUserSearchCriteriaSettings(string UserId)
        {
            // Lists every criterion for the settings screen, with its Enabled flag, instead of
            // building any SQL. The temporary table and the manager are released in the finally
            // block.
            DataManager localDataManager = new DataManager("ConfConnectionString");
            DataTable temp;
            temp = new DataTable();
            BaseCollection paramcol = new BaseCollection();
            BaseCollection local = new BaseCollection();

            try
            {
                paramcol.Add("UserId", UserId);
                localDataManager.ExecuteStoredResult("pNet_LoadUserSearchCriteriasSettings", paramcol, ref temp);
                int tmpInt = 0;
                foreach (DataRow drFilterPers in temp.Rows)
                {
                    tmpInt++;
                    SearchCriteria tmpSearchCriteria = new SearchCriteria();
                    // A collection is checked for visibility through its DefaultChild, a plain
                    // object through its own name. ObjectName always keeps the raw row value.
                    if (Web.GlobalVars.ConfToken.ObjectsConfiguration[drFilterPers["ObjectName"].ToString()].IsCollection)
                    {
                        tmpSearchCriteria.CollectionName = Web.GlobalVars.ConfToken.ObjectsConfiguration[drFilterPers["ObjectName"].ToString()].DefaultChild;
                    }
                    else
                    {
                        tmpSearchCriteria.CollectionName = drFilterPers["ObjectName"].ToString();
                    }
                    if (Web.GlobalVars.ConfToken.UserSecurity.CanViewCollection(tmpSearchCriteria.CollectionName))
                    {
                        tmpSearchCriteria.SearchId = drFilterPers["SearchId"].ToString();
                        tmpSearchCriteria.ObjectName = drFilterPers["ObjectName"].ToString();
                        tmpSearchCriteria.Descrip = drFilterPers["Descrip"].ToString();
                        tmpSearchCriteria.IconClass = drFilterPers["CSSClass"].ToString();
                        // Order counts every row read, including those hidden by security, so the
                        // visible Order values may have gaps.
                        tmpSearchCriteria.Order = tmpInt;
                        tmpSearchCriteria.Active = Util.ConvertToBoolean(drFilterPers["Enabled"]);
                        local.Add(tmpSearchCriteria.SearchId, tmpSearchCriteria);
                    }
                }
                return local;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error getting search criteria settings for user {0}", UserId);
            }
            finally
            {
                temp.Dispose();
                localDataManager.Close();
            }
        }

        /// <summary>
        /// Saves order of the search criterias
        /// </summary>
        /// <param name="UserId">User that order belongs to</param>
        /// <param name="OrderedObjects">Datatable with SearchId's in order to save</param>
        /// <returns>True if success</returns>
        public static bool SaveUserSearchCriteriaOrder(string UserId, DataTable OrderedObjects)
        {
            // Returns true or throws. A failed procedure call surfaces as a LocalizedException
            // wrapping LastException, never as false.
            DataManager localDataManager = new DataManager("ConfConnectionString");
            BaseCollection paramcol = new BaseCollection();
            try
            {
                paramcol.Add("UserId", UserId);
                // The whole DataTable of SearchIds is passed as one parameter to the procedure.
                paramcol.Add("OrderedObjects", OrderedObjects);
                if (localDataManager.ExecuteStored("pNet_SaveUserSearchCriteriasOrder", paramcol))
                {
                    return true;
                }
                else
                {
                    throw localDataManager.LastException;
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error saving search criteria order for user {0}", UserId);
            }
            finally
            {
                localDataManager.Close();
            }

        }


        /// <summary>
        /// Saves if search criteria is checked for particular user
        /// </summary>
        /// <param name="UserId">User that order belongs to</param>
        /// <param name="SearchId">SearchId to save status</param>
        /// <param name="Enabled">Checked or uncheked status</param>
        /// <returns>True if success</returns>
        public static bool SaveUserSearchCriteriaCheck(string UserId, string SearchId, bool Enabled)
        {
            DataManager localDataManager = new DataManager("ConfConnectionString");
            BaseCollection paramcol = new BaseCollection();
            try
            {
                paramcol.Add("UserId", UserId);
                // Guid.Parse throws FormatException for text that is not a guid. The catch wraps
                // that exception like a procedure failure.
                paramcol.Add("SearchId", Guid.Parse(SearchId));
                paramcol.Add("Enabled", Enabled);
                if (localDataManager.ExecuteStored("pNet_SaveUserSearchCriteriasChecked", paramcol))
                {
                    return true;
                }
                else
                {
                    throw localDataManager.LastException;
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error saving search criteria check for user {0}", UserId);
            }
            finally
            {
                localDataManager.Close();
            }

        }
        /// <summary>
        /// Creates SQL command to be used as a SearchCriteria
        /// </summary>
        /// <param name="ObjectName">ObjectName</param>
        /// <param name="filters">DataView with filteres</param>
        /// <param name="Generic">Generic</param>
        /// <returns>Filter string with params</returns>
        internal static string GetSqlFilter(string ObjectName, DataView filters, bool Generic)
        {
            // Builds the SQL for a saved criterion from its detail rows, then saves that SQL under
            // the criterion's SearchId before returning it.
            try
            {
                string k_where = "";
                System.Text.StringBuilder txtJoins = new System.Text.StringBuilder();
                System.Text.StringBuilder txtWhere = new System.Text.StringBuilder();
                string filterTableAlias = "FlxTblFilter";
                string comboAliasPrefix = "FlxCmb";
                ObjectSettings cnf = Web.GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];
                DataManager dm = new DataManager(cnf.ConnStringId);
                System.Collections.ArrayList AddedObjects = new System.Collections.ArrayList();
                //Each combo creates a new table flxcmbX in teh where clause
                int FlxCmbNum = 1;
                int ParamNum = 1;
                // Generic criteria use "@GParam" names and personal ones "@Param". The "{~" opener
                // is added per token below.
                string prmName = Generic ? "@GParam": "@Param";
                AddedObjects.Add(ObjectName);

                //Create Joins and where
                foreach (DataRowView drFilter in filters)
                {
                    if (drFilter["ObjectPath"].ToString().Contains("|"))
                    {
                        string[] pathObjects = drFilter["ObjectPath"].ToString().Split('|');
                        //Skip last parent
                        for (int pathIndex = 0; pathIndex <= pathObjects.Length - 2; pathIndex++)
                        {
                            string childObject = pathObjects[pathIndex];
                            string parentObject = pathObjects[pathIndex + 1];

                            string Joiner = childObject + "|" + parentObject;
                            if (!AddedObjects.Contains(Joiner))
                            {
                                ObjectSettings cnfRelated = Web.GlobalVars.ConfToken.ObjectsConfiguration[parentObject];
                                ObjectSettings cnfCurr = Web.GlobalVars.ConfToken.ObjectsConfiguration[childObject];
                                System.Text.StringBuilder localConds = new System.Text.StringBuilder();
                                foreach (string cond in cnfCurr.RelatedObjects[cnfRelated.ParentName].Relation.Split('|'))
                                {
                                    if (!Util.IsBlank(localConds.ToString()))
                                    {
                                        localConds.Append(" AND ");
                                    }
                                    string tableLeftH = cnfCurr.TableName;
                                    if (cnfCurr.ObjectName.ToLower() == ObjectName.ToLower())
                                    {
                                        tableLeftH = dm.QuoteName(filterTableAlias, cond.Split('=')[0]);
                                    }
                                    else
                                    {
                                        tableLeftH = dm.QuoteName(tableLeftH, cond.Split('=')[0], cnfCurr.Schema, cnfCurr.ConnStringId);
                                    }
                                    localConds.Append(" " + tableLeftH + "=" + dm.QuoteName(cnfRelated.TableName, cond.Split('=')[1], cnfRelated.Schema, cnfRelated.ConnStringId) + " ");
                                }
                                txtJoins.Append(string.Format(" LEFT JOIN {0} ON {1} ", dm.QuoteName(cnfRelated.TableName, cnfRelated.Schema, cnfRelated.ConnStringId), localConds.ToString()) + System.Environment.NewLine);
                                txtJoins.Append(getAditionalJoins(cnfRelated.TableName, cnfRelated, dm));
                                AddedObjects.Add(Joiner);
                            }
                        }
                    }

                    ObjectProperty cnfProperty = Web.GlobalVars.ConfToken.ObjectsConfiguration[drFilter["ObjectName"].ToString()].Properties[drFilter["PropertyName"].ToString()];
                    string tableName = cnfProperty.TableName;
                    string valueField = drFilter["PropertyName"].ToString();
                    bool isCombo = false;
                    // The alias is used when the detail row's ObjectName equals the searched
                    // object, compared case-insensitively.
                    if (drFilter["ObjectName"].ToString().ToLower() == ObjectName.ToLower())
                    {
                        tableName = filterTableAlias;
                    }
                    // Here every combo or dbcombo control is joined to its lookup, with no
                    // exception by filter type. The LIKE then runs against the display field.
                    if ((cnfProperty.ControlType == "combo" || cnfProperty.ControlType == "dbcombo" ))
                    {
                        isCombo = true;
                        tableName = comboAliasPrefix + FlxCmbNum;
                        valueField = cnfProperty.SQLDisplayField;
                        txtJoins.Append(string.Format(" LEFT JOIN ({0}) {1} ON {1}.{2}={3} ",
                            SQLUtilities.RemoveOrderBy(cnfProperty._SQlSentence), dm.QuoteName(tableName), dm.QuoteName(cnfProperty.SQLValueField), dm.QuoteName(cnfProperty.TableName, cnfProperty.Name, Web.GlobalVars.ConfToken.ObjectsConfiguration[cnfProperty.ObjectName].Schema, cnfProperty.ConnStringId)));
                        if (!Util.IsBlank(cnfProperty.WhereSentence))
                        {
                            foreach (string filter in cnfProperty.WhereSentence.Split('|'))
                            {
                                txtJoins.Append(string.Format(" and {0}={1} ", dm.QuoteName(tableName, filter.Split('=')[0]), dm.QuoteName(cnfProperty.TableName, filter.Split('=')[1], Web.GlobalVars.ConfToken.ObjectsConfiguration[cnfProperty.ObjectName].Schema, cnfProperty.ConnStringId)));
                            }
                        }
                        txtJoins.Append(System.Environment.NewLine);
                        FlxCmbNum++;
                    }
                    if (!Util.IsBlank(txtWhere.ToString()))
                    {
                        // Conditions are OR-combined, so a row matches when any configured
                        // property contains the find text.
                        txtWhere.Append(" or ");
                    }
                    //Create where section
                    DbType tmpDbType = DbType.String;
                    int tmpSize = 200;
                    string collateClause = "";
                    if (Config.AppSettings.Contains("SearchDBCollation") && !Util.IsBlank(Config.AppSettings["SearchDBCollation"].Value) && cnfProperty.DataType.ToLower().Contains("string"))
                    {
                        collateClause = " COLLATE " + Config.AppSettings["SearchDBCollation"].Value;
                    }
                    // String properties take their configured type and size, plus 2 for the "%"
                    // wildcards spliced in later. Combos keep String with size 200.
                    if (isCombo || cnfProperty.DataType.ToLower().Contains("string"))
                    {
                        if (!isCombo)
                        {
                            tmpDbType = (DbType)cnfProperty.DataTypeSQL;
                            if (cnfProperty.MaxNumOfChars > 0)
                            {
                                tmpSize = cnfProperty.MaxNumOfChars;
                                if (tmpSize <= 2147483645)
                                {
                                    tmpSize = tmpSize + 2;
                                }
                            }
                        }
                        // Every token value is the literal "FindString". Callers replace
                        // "|FindString~}" with the real text in "%" wildcards, so the same saved
                        // SQL serves any search text.
                        txtWhere.Append(string.Format(" {0} {1} LIKE {2} ", dm.QuoteName(tableName, valueField), collateClause, "{~" + prmName + ParamNum + "|" + (int)tmpDbType + "|" + tmpSize + "|FindString~}") + System.Environment.NewLine);

                    }
                    else
                    {
                        string columnName = dm.QuoteName(tableName, valueField);
                        // Non-string columns are passed through ConvertFunctionString with
                        // DbType.String before LIKE, so numbers and dates are matched as text.
                        // Their token stays typed String, size 200.
                        txtWhere.Append(string.Format(" {0} {1} Like {2} ", dm.ConvertFunctionString(DbType.String, columnName), collateClause, "{~" + prmName + ParamNum + "|" + (int)tmpDbType + "|" + tmpSize + "|FindString~}") + System.Environment.NewLine);
                    }
                    ParamNum++;
                }

                StringBuilder ColsWhere = new StringBuilder();
                foreach (FieldSettings fld in cnf.Keys.Values)
                {
                    if (!Util.IsBlank(ColsWhere.ToString()))
                    {
                        ColsWhere.Append(" AND ");
                    }
                    ColsWhere.Append(string.Format(" {0} = {1} ", dm.QuoteName(cnf.TableName, fld.FieldName, cnf.Schema, cnf.ConnStringId), dm.QuoteName(filterTableAlias, fld.FieldName)) + System.Environment.NewLine);
                }

                //Build final query
                k_where += "( EXISTS (" + System.Environment.NewLine;
                k_where += string.Format(" SELECT * FROM {0} {1} ", dm.QuoteName(cnf.TableName, cnf.Schema, cnf.ConnStringId), filterTableAlias) + System.Environment.NewLine;
                k_where += getAditionalJoins(filterTableAlias, cnf, dm);
                k_where += txtJoins.ToString() + System.Environment.NewLine;
                k_where += " WHERE (" + txtWhere.ToString() + ")" + System.Environment.NewLine;
                k_where += " AND " + ColsWhere.ToString() + System.Environment.NewLine;
                k_where += "))" + System.Environment.NewLine;

                // The built SQL is saved through a separate manager on the configuration
                // connection. The SearchId comes from the view's first row, so the view must not
                // be empty. Both callers check Count > 0 before calling.
                DataManager dmQueryable = new DataManager("ConfConnectionString");
                BaseCollection paramCol = new BaseCollection();
                try
                {
                    paramCol.Add("SearchId", filters[0]["SearchId"].ToString());
                    paramCol.Add("FilterSqlSentence", k_where);
                    dmQueryable.ExecuteStored("pNet_SaveSearchCriteria", paramCol);
                    
                    return k_where;
                }
                catch (Exception ex)
                {
                    // A failure while saving is reported as Critical. The outer catch then wraps
                    // this exception again with the ObjectName.
                    throw new LocalizedException(ex, "Error in pNet_SaveSearchCriteria", LocalizedException.SeverityTypes.Critical, null);
                }
                finally
                {
                    dmQueryable.Close();
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error in GetSqlFilter ObjectName {0} ", ObjectName);
            }
        }
        /// <summary>
        /// Return Aditional joins for a specific table in a filter
        /// </summary>
        /// <param name="ParentTableName">ParentTableName</param>
        /// <param name="cnf">ObjectSettings</param>
        /// <param name="dm">DataManager to be used, it uses cnf.ConnStringId</param>
        /// <returns>Aditional joins for a specific table string</returns>>
        public static string getAditionalJoins(string ParentTableName, ObjectSettings cnf, DataManager dm)
        {
            // Returns LEFT JOIN text for an object's extra tables, relative to ParentTableName,
            // which may be the main table, an alias such as FlxTblFilter, or one of the extra
            // tables. A collection is resolved to its DefaultChild's settings first.
            System.Text.StringBuilder txtJoins = new System.Text.StringBuilder();
            if (cnf.IsCollection)
            {
                cnf = Web.GlobalVars.ConfToken.ObjectsConfiguration[cnf.DefaultChild];
            }
            // When ParentTableName is one of the object's extra tables rather than its main table,
            // the main table is joined back. A blank KeyMap pairs same-named KeyFields. Otherwise
            // KeyMap is "mainField=extraField|...", with each side trimmed.
            if (ParentTableName.ToLower() != cnf.TableName.ToLower() && cnf.AdditionalTables.Contains(ParentTableName))
            {
                ObjectAditionalTableSettings additional = cnf.AdditionalTables[ParentTableName];
                System.Text.StringBuilder localConds = new System.Text.StringBuilder();
                if (Util.IsBlank(additional.KeyMap))
                {
                    foreach (string key in cnf.KeyFields)
                    {
                        if (!Util.IsBlank(localConds.ToString()))
                        {
                            localConds.Append(" AND ");
                        }
                        localConds.Append(dm.QuoteName(cnf.TableName, key, cnf.Schema, cnf.ConnStringId) + "=" + dm.QuoteName(additional.TableName, key, additional.Schema, additional.ConnStringId));
                    }
                }
                else
                {
                    foreach (string cond in additional.KeyMap.Split('|'))
                    {
                        if (!Util.IsBlank(localConds.ToString()))
                        {
                            localConds.Append(" AND ");
                        }
                        localConds.Append(dm.QuoteName(cnf.TableName, cond.Split('=')[0].Trim(), cnf.Schema, cnf.ConnStringId) + "=" + dm.QuoteName(additional.TableName, cond.Split('=')[1].Trim(), additional.Schema, additional.ConnStringId));
                    }
                }
                txtJoins.Append(string.Format(" LEFT JOIN {0} ON {1} ", dm.QuoteName(cnf.TableName, additional.Schema, additional.ConnStringId), localConds.ToString()) + System.Environment.NewLine);
            }
            foreach (ObjectAditionalTableSettings addTable in cnf.AdditionalTables.Values)
            {
                // Every other extra table is joined to ParentTableName, and the table being joined
                // from is skipped so it is never joined to itself. For KeyFields "Id" and no
                // KeyMap, the ON clause is the equality of ParentTableName.Id and that table's Id.
                if (addTable.TableName != ParentTableName)
                {
                    System.Text.StringBuilder localConds = new System.Text.StringBuilder();
                    if (Util.IsBlank(addTable.KeyMap))
                    {
                        foreach (string key in cnf.KeyFields)
                        {
                            if (!Util.IsBlank(localConds.ToString()))
                            {
                                localConds.Append(" AND ");
                            }
                            localConds.Append(dm.QuoteName(ParentTableName, key, cnf.Schema, cnf.ConnStringId) + "=" + dm.QuoteName(addTable.TableName, key, addTable.Schema, addTable.ConnStringId));
                        }
                    }
                    else
                    {
                        foreach (string cond in addTable.KeyMap.Split('|'))
                        {
                            if (!Util.IsBlank(localConds.ToString()))
                            {
                                localConds.Append(" AND ");
                            }
                            localConds.Append(dm.QuoteName(ParentTableName, cond.Split('=')[0].Trim()) + "=" + dm.QuoteName(addTable.TableName, cond.Split('=')[1].Trim(), addTable.Schema, addTable.ConnStringId));
                        }
                    }
                    txtJoins.Append(string.Format(" LEFT JOIN {0} ON {1} ", dm.QuoteName(addTable.TableName, addTable.Schema, addTable.ConnStringId), localConds.ToString()) + System.Environment.NewLine);
                }
            }
            return txtJoins.ToString();
        }

        /// <summary>
        /// Removes parameter token delimiters from a value placed inside a parameter token
        /// </summary>
        /// <param name="value">Value to be placed in the token</param>
        /// <returns>Value without token delimiters</returns>
        private static string ParamTokenValue(string value)
        {
            // A null value is returned as is. Otherwise the delimiters are removed repeatedly,
            // because one removal can form a new delimiter: "~~}}" becomes "~}" after one pass and
            // "" after the second, and the loop ends only when neither "~}" nor "{~" remains.
            if (value == null)
            {
                return value;
            }
            while (value.Contains("~}") || value.Contains("{~"))
            {
                value = value.Replace("~}", "").Replace("{~", "");
            }
            return value;
        }
        #endregion
    }
}
