/*
 * Checks that a SQL text is a read-only query over tables and columns known for a given setting.
 * IsSafeQuery parses the text, uses SelectStatementFinder to require SELECT statements without
 * INTO, then uses TableColumnCollector to gather names. It checks each name against the
 * pipe-separated allow lists or against the database through DataManager. Confirmed lookups are
 * cached for 30 minutes under keys built from the setting id, table and column.
 */
using App.Resources;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Obrivia
{
    public class GPTValidation
    {
        /// <summary>
        /// Returns false with errorInfo still null when the text fails to parse. The tables list
        /// grows as each table passes, so after an early false it holds only the tables accepted
        /// before the failing one.
        /// </summary>
        public static bool IsSafeQuery(string sql, string SettingId, out string errorInfo, out List<(string Schema, string Table)> tables, string allowedTables = null, string allowedColumns = null)
        {
            tables = new List<(string Schema, string Table)>();
            errorInfo = null;

            var parser = new TSql130Parser(false);
            var fragment = parser.Parse(new System.IO.StringReader(sql), out IList<ParseError> errors);

            if (errors.Any())
            {
                return false;
            }

            var visitor = new SelectStatementFinder();
            fragment.Accept(visitor);
            var script = fragment as TSqlScript;
            // Every statement of every batch must be a SELECT without INTO. A fragment that is not
            // a TSqlScript also fails, and an empty script is caught by HasSelect.
            bool onlySelects = script != null && script.Batches.All(b => b.Statements.All(s => s is SelectStatement sel && sel.Into == null));
            if (!visitor.HasSelect || !onlySelects)
            {
                errorInfo = StringTable.CachedText691();
                return false;
            }

            // Validar tablas y columnas
            var tableGatherer = new TableColumnCollector();
            fragment.Accept(tableGatherer);
            var manager = new OBRIVIA.Data.DataManager(StringTable.GetString9());
            // A column of a join belongs to one of the query's tables: it is refused only when
            // every table lacks it.
            var missingColumns = new List<string>();
            try
            {
                foreach (var tupla in tableGatherer.GetTableReferences)
                {
                    string tableName = tupla.Table;
                    // A table named in allowedTables skips the database lookup, but its columns
                    // are still checked. Only the bare table name is used, not the schema.
                    if (string.IsNullOrEmpty(allowedTables) || !IsListed(allowedTables, tableName))
                    {
                        if (OBRIVIA.Caching.MyCache.GetItem(SettingId + StringTable.GetString220() + tableName) == null)
                        {
                            List<DbParameter> paramsTable = new List<DbParameter>
                            {
                                manager._connector.GetDbParameter(StringTable.GetString11(), DbType.String, 128),
                                manager._connector.GetDbParameter(StringTable.GetString140(), DbType.String, 128)
                            };
                            paramsTable[0].Value = SettingId;
                            paramsTable[1].Value = tableName;
                            if ((int)manager.GetValue(StringTable.CachedText692(), paramsTable) == 0)
                            {
                                errorInfo = StringTable.CachedText693() + tableName;
                                return false;
                            }
                            // Only successful lookups are cached, so an unknown table is queried
                            // again on every call.
                            OBRIVIA.Caching.MyCache.AddItem(SettingId + StringTable.GetString220() + tableName, new TimeSpan(0, 30, 0), -1);
                        }
                    }

                    // Validar columnas
                    foreach (var col in tableGatherer.GetColumnNames)
                    {

                        // Every collected column is checked against each table, because the
                        // collector does not record which table a column came from.
                        if (string.IsNullOrEmpty(allowedColumns) || !IsListed(allowedColumns, col))
                        {
                            if (OBRIVIA.Caching.MyCache.GetItem(SettingId + StringTable.GetString220() + tableName + StringTable.GetString220() + col) == null)
                            {
                                List<DbParameter> paramsCol = new List<DbParameter>
                                {
                                    manager._connector.GetDbParameter(StringTable.GetString11(), DbType.String, 128),
                                    manager._connector.GetDbParameter(StringTable.GetString140(), DbType.String, 128),
                                    manager._connector.GetDbParameter(StringTable.CachedText520(), DbType.String, 128)
                                };
                                paramsCol[0].Value = SettingId;
                                paramsCol[1].Value = tableName;
                                paramsCol[2].Value = col;
                                if ((int)manager.GetValue(StringTable.CachedText694(), paramsCol) == 0)
                                {
                                    // A missing column is neither cached nor fatal yet; a column
                                    // absent from N tables is added N times.
                                    missingColumns.Add(col);
                                    continue;
                                }
                                OBRIVIA.Caching.MyCache.AddItem(SettingId + StringTable.GetString220() + tableName + StringTable.GetString220() + col, new TimeSpan(0, 30, 0), -1);
                            }
                        }
                    }
                    tables.Add(tupla);

                }

                // Example: with tables A and B, a column x absent only in A appears once, which is
                // less than 2, so it passes. If x is absent in both, it appears twice and is
                // refused. The count is of distinct schema-table pairs.
                var missingColumn = missingColumns.GroupBy(c => c).FirstOrDefault(g => g.Count() == tableGatherer.GetTableReferences.Count);
                if (missingColumn != null)
                {
                    errorInfo = StringTable.CachedText695() + missingColumn.Key;
                    return false;
                }
            }
            finally
            {
                // Runs on the early returns inside the try as well, so the manager is closed on
                // every path after the syntax checks.
                if (manager != null)
                {
                    manager.Close();
                }
            }

            return true;
        }

        private static bool IsListed(string list, string name)
        {
            // Items are trimmed and compared case-sensitively, so "Orders | Users" lists "Users"
            // but not "users".
            return list.Split('|').Any(item => item.Trim() == name);
        }

        private class SelectStatementFinder : TSqlFragmentVisitor
        {
            public bool HasSelect { get; private set; }


            /// <summary>
            /// Fires for any SelectStatement in the tree, including nested ones.
            /// </summary>
            public override void Visit(SelectStatement node)
            {
                this.HasSelect = true;
            }


        }
        private class TableColumnCollector : TSqlFragmentVisitor
        {

            /// <summary>
            /// Both sets keep one entry per distinct value, and IsSafeQuery compares missing-column
            /// counts with the size of the table set.
            /// </summary>
            public HashSet<(string Schema, string Table)> GetTableReferences { get; private set; } = new HashSet<(string, string)>();
            public HashSet<string> GetColumnNames { get; private set; } = new HashSet<string>();

            // Visita todas las referencias a tablas (FROM, JOIN, APPLY, CROSS JOIN, etc.)
            public override void Visit(NamedTableReference node)
            {
                // A table written without a schema gets a fixed default schema string.
                GetTableReferences.Add((node.SchemaObject.SchemaIdentifier?.Value ?? StringTable.GetString139(), node.SchemaObject.BaseIdentifier.Value));
                base.Visit(node);
            }

            // Visita todas las columnas seleccionadas (SELECT ...)
            public override void Visit(SelectScalarExpression node)
            {
                if (node.Expression is ColumnReferenceExpression colRef)
                {
                    // El nombre de la columna es el último identificador de la lista
                    var columnName = colRef.MultiPartIdentifier?.Identifiers.Last().Value;
                    GetColumnNames.Add(columnName);
                }
                base.Visit(node);
            }

            public override void Visit(SelectStarExpression node)
            {
                // SELECT * adds a fixed marker string, which is checked like any other column name
                // unless allowedColumns lists it.
                GetColumnNames.Add(StringTable.ResourceString767());
                base.Visit(node);
            }

            // Visita todas las referencias a columnas (expresiones, WHERE, JOIN, etc.)
            public override void Visit(ColumnReferenceExpression node)
            {
                // Columns from WHERE, JOIN and other expressions are caught here too. Only the
                // last identifier is kept, so t.Col and Col become one entry.
                var columnName = node.MultiPartIdentifier?.Identifiers.LastOrDefault()?.Value;
                if (columnName != null)
                {
                    GetColumnNames.Add(columnName);
                }
                base.Visit(node);
            }
        }
    }
}
