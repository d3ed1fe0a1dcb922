/*
 * Installs a structure by running its stored scripts, and those of every uninstalled structure it
 * depends on, in dependency order. AddStrucutresRelations builds the ordered list from the
 * Structures_Relations table. CreateObject then runs each structure's scripts on the connections
 * they name and marks the structure installed in the configuration database. Script connections
 * are opened lazily, one DataManager per connection id, and each holds its own transaction beside
 * the configuration one. Commits happen only after every structure succeeds; the cache is then
 * reloaded and client script refreshes the navigation and menu.
 */
using OBRIVIA.Data;
using OBRIVIA.Utilities.General;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static OBRIVIA.Processing.ProcessManager;

namespace OBRIVIA
{
    public class StructuresObjects
    {
        /// <summary>
        /// Walks the relation graph depth first and adds every uninstalled dependency, dependents
        /// ahead of their dependencies, to structuresToInstall, which is both filled in and returned. Any failure returns null
        /// instead of the list.
        /// </summary>
        public static List<string> AddStrucutresRelations(string StructureId, List<string> structuresToInstall)
        {
            DataManager _Dm = new DataManager("ConfConnectionString");
            try
            {
                // Selects the direct relations of StructureId whose related structure is not yet
                // installed; the id is embedded with single quotes doubled.
                DataTable dt = _Dm.DataTable(string.Format("SELECT Structures_Relations.StructureRelationId FROM Structures_Relations INNER JOIN Structures ON Structures_Relations.StructureId = Structures.StructureId INNER JOIN Structures R ON Structures_Relations.StructureRelationId = R.StructureId WHERE Structures_Relations.StructureId = '{0}' AND R.IsInstalled = 0", StructureId?.Replace("'", "''")));
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // The cell value is compared as a string with the listed entries.
                        string relationId = row["StructureRelationId"].ToString();
                        // Each id is added before the recursive call, so a cycle such as A to B to
                        // A stops when B is met again.
                        if (structuresToInstall.Contains(relationId) == false)
                        {
                            structuresToInstall.Add(relationId);
                            // Recurses only for ids not yet listed, then moves the id to the front
                            // so that it precedes all of its dependencies.
                            AddStrucutresRelations(relationId, structuresToInstall);
                            structuresToInstall.Remove(relationId);
                            structuresToInstall.Insert(0, relationId);
                        }
                    }

                    
                }
                return structuresToInstall;

            }
            catch (Exception)
            {
                // Callers get null, not the partial list; in CreateObject the Reverse that follows
                // then throws into its outer catch.
                return null;
            }
            finally
            {
                if (_Dm != null)
                {
                    _Dm.Close();
                    _Dm = null;
                }
            }
        }

        /// <summary>
        /// Runs the install for StructureId and reports through Ret. Worked order: if A depends on
        /// B and B on C, AddStrucutresRelations yields [B, C]. Reverse gives [C, B], and A is
        /// appended, so C's scripts run first and A's last.
        /// </summary>
        public static bool CreateObject(string StructureId, ref ProcessHelper Ret)
        {
            // Maps each ConnStringId to its own DataManager, so scripts that share a connection
            // also share one transaction.
            BaseCollection ConnStrings = new BaseCollection();
            DataManager _Dm = new DataManager("ConfConnectionString");

            try
            {
                List<string> structuresToInstall = new List<string>();

                structuresToInstall = AddStrucutresRelations(StructureId, structuresToInstall);

                structuresToInstall.Reverse();
                
                structuresToInstall.Add(StructureId);

                // The configuration transaction covers the IsInstalled updates of every structure
                // in the list.
                _Dm.BeginTrans();
                
                foreach (string currentStructureId in structuresToInstall)
                {
                    try
                    {
                        // Scripts of one structure run in ascending ExecuteOrder.
                        DataTable dt = _Dm.DataTable(string.Format("SELECT StructureScriptId, Script, ConnStringId, " +
                            "Descrip FROM Structures_Scripts WHERE StructureId = '{0}' ORDER BY ExecuteOrder ASC", currentStructureId?.Replace("'", "''")));

                        if (dt != null)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                if (ConnStrings.ContainsKey(dr["ConnStringId"].ToString()) == false)
                                {
                                    ConnStrings.Add(dr["ConnStringId"].ToString(), new DataManager(dr["ConnStringId"].ToString()));
                                }

                                DataManager _DMScript = ((DataManager)ConnStrings[dr["ConnStringId"].ToString()]);

                                // A connection's transaction begins with its first script and
                                // stays open across the remaining structures in the list.
                                if (_DMScript.InTrans == false)
                                {
                                    _DMScript.BeginTrans();

                                }
                                _DMScript.ExecuteSql(dr["Script"].ToString());
                                // Script failures are read from LastException rather than caught
                                // as exceptions. On one, the method returns false at once, and the
                                // finally block closes the configuration and script connections.
                                if (_DMScript.LastException != null)
                                {

                                    Ret.Success = false;
                                    Ret.LastException = _DMScript.LastException;

                                    return false;
                                }
                                
                            }

                        }

                        // Marks the structure installed inside the configuration transaction, so a
                        // later failure rolls this update back with the rest.
                        string strSql = string.Format("Update Structures Set IsInstalled = 1, InstalledDate = getdate() Where StructureId = '{0}'", currentStructureId?.Replace("'", "''"));

                        _Dm.ExecuteSql(strSql);

                        if (_Dm.LastException != null)
                        {
                            _Dm.RollbackTrans();
                            _Dm.Close();
                            Ret.Success = false;
                            Ret.LastException = _Dm.LastException;
                            return false;
                        }

                    }
                    catch (Exception ex)
                    {

                        // Script connections and the configuration transaction are rolled back
                        // here, and the method returns without committing.
                        foreach (DataManager d in ConnStrings.Values)
                        {
                            if (d.InTrans)
                            {
                                d.RollbackTrans();
                                d.Close();
                            }
                        }

                        Ret.Success = false;
                        Ret.LastException = ex;
                        _Dm.RollbackTrans();
                        return false;
                    }
                }

                // Script connections are committed before the configuration transaction, so the
                // installed flags are committed last.
                foreach (DataManager d in ConnStrings.Values)
                {
                    if (d.InTrans)
                    {
                        d.CommitTrans();
                        d.Close();
                    }
                }


                _Dm.CommitTrans();
                _Dm.Close();

                // The cache reload reports into a separate helper, so its outcome does not change
                // Ret.
                ProcessHelper Ret1 = new ProcessHelper();
                SysProcess.ReloadCache(null, ref Ret1);

                Ret.JSCode = "$('#mainNav')[0].refresh(); $('#mainMenu')[0].refresh();";
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                _Dm.RollbackTrans();
                _Dm.Close();
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns, so each DataManager created
                // here gets a Close call.
                if (_Dm != null)
                {
                    _Dm.Close();
                    _Dm = null;
                }
                foreach (DataManager d in ConnStrings.Values)
                {
                    if (d != null)
                    {
                        d.Close();

                    }
                }
            }
        }
    }
}
