/*
 * Creates or reuses an ERP employee by email and links it to a company and delegation, refreshes
 * the active interface's nodes, runs a designer-supplied data model script, and pushes a template
 * update event. The public methods take a ProcessHelper by ref and report their outcome through
 * Success and LastException rather than throwing. Both CreateERPEmployee overloads call
 * _createERPEmployee: one passes the caller's DataManager, and the other builds a DataManager from
 * the user's connection string with the given id. _createERPEmployee does all its reads and
 * inserts inside one transaction on that manager.
 */
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Interfaces;
using OBRIVIA.Interfaces.SignalR.Events;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using OBRIVIA.Security;
using OBRIVIA.SignalR;
using OBRIVIA.UI;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using static OBRIVIA.Processing.ProcessManager;

namespace OBRIVIA
{
    /// <summary>
    /// EsSystemProcess
    /// </summary>
    public partial class SysProcess
    {
        /// <summary>
        /// Creates an ERP employee with the specified details.
        /// </summary>
        /// <param name="dm"></param>
        /// <param name="Name"></param>
        /// <param name="Surname"></param>
        /// <param name="Email"></param>
        /// <param name="DelegationId"></param>
        /// <param name="CompanyId"></param>
        /// <param name="DepartmentId"></param>
        /// <returns></returns>
        private static BaseCollection _createERPEmployee(DataManager dm, string Name = null, string Surname = null, string Email = null, int? DelegationId = null, int? CompanyId = null, int? DepartmentId = null)
        {
            // The caller's KeepOpen is saved so the finally block can restore it. It also decides
            // the commit: the transaction is committed here only when the caller had KeepOpen
            // false, and otherwise the commit is left to the caller.
            bool keepOpen = dm.KeepOpen;
            BaseCollection retDic = new BaseCollection();
            try
            {
                dm.KeepOpen = true;
                if (!dm.InTrans)
                {
                    dm.BeginTrans();
                }
                // Every query below uses this one parameter list. Values are changed in place with
                // Find between statements, and each command gets the list through Clone().
                List<System.Data.Common.DbParameter> @params = new List<System.Data.Common.DbParameter>() { 
                    new System.Data.SqlClient.SqlParameter("@IdEmpresa", SqlDbType.Int){Value=(object)CompanyId??DBNull.Value},
                    new System.Data.SqlClient.SqlParameter("@IdDelegacion", SqlDbType.Int){Value=(object)DelegationId??DBNull.Value},
                    new System.Data.SqlClient.SqlParameter("@Nombre", SqlDbType.VarChar){Value=(object)Name ?? DBNull.Value},
                    new System.Data.SqlClient.SqlParameter("@Apellidos", SqlDbType.VarChar){Value=(object)Surname ?? DBNull.Value},
                    new System.Data.SqlClient.SqlParameter("@E_Mail", SqlDbType.VarChar){Value=(object)Email ?? DBNull.Value},
                    new System.Data.SqlClient.SqlParameter("@IdDepartamento", SqlDbType.Int){Value=(object)DepartmentId ?? DBNull.Value},
                };
                DataTable dt = dm.DataTable($"SELECT ed.IdEmpleado, ed.IdDepartamento FROM Empleados_Datos ed WHERE ed.E_Mail =  @E_Mail", @params);
                // Only the first matching row is used. When no employee has this email, both ids
                // stay null.
                int? idEmpleado = dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0]["IdEmpleado"].ToString()) : null, idDepartamento = dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0]["IdDepartamento"].ToString()) : null;
                // @IdEmpleado is added after the lookup because the email query does not use it.
                @params.Add(new System.Data.SqlClient.SqlParameter("@IdEmpleado", SqlDbType.Int) { Value = (object)idEmpleado ?? DBNull.Value });
                if (Util.IsBlank(idEmpleado))
                {
                    // The new id is the current maximum plus one, or 0 when the table is empty.
                    // For example, a maximum of 41 gives 42.
                    idEmpleado = Convert.ToInt32(dm.GetValue("SELECT ISNULL(MAX(IdEmpleado) + 1, 0) FROM Empleados_Datos"));
                    // Asignar el de empleado antes de actualizar el departamento
                    @params.Find(param => param.ParameterName == "@IdEmpleado").Value = idEmpleado;
                    // The IdDepartamento default comes from the table metadata. It is evaluated by
                    // running it as a SELECT, which turns the default expression into a value.
                    DataRow[] depDefaults = dm.GetTableDefaults("Empleados_Datos").Select("COLUMN_NAME = 'IdDepartamento'");
                    int? defDepartment = null;
                    if (depDefaults.Length > 0)
                    {
                        string defDep = dm.GetValue($"SELECT {depDefaults[0]["COLUMN_DEFAULT"]}").ToString();
                        if (Util.IsBlank(defDep))
                        {
                            defDepartment = null;
                        }
                        else
                        {
                            defDepartment = Convert.ToInt32(defDep);
                        }
                    }
                    // Department order is: the argument, then the column default, then 0. An
                    // employee found by email keeps its stored department, and DepartmentId is
                    // ignored.
                    idDepartamento = DepartmentId ?? defDepartment ?? 0;
                    @params.Find(param => param.ParameterName == "@IdDepartamento").Value = idDepartamento;
                    // Zero affected rows counts as failure. The manager's last exception is thrown
                    // if it has one, otherwise a localized error.
                    if (dm.ExecuteSql("INSERT INTO Empleados_Datos(IdEmpleado, Nombre, Apellidos, E_Mail, IdDepartamento) VALUES(@IdEmpleado, @Nombre, @Apellidos, @E_Mail, @IdDepartamento)", @params.Clone()) == 0)
                    {
                        throw dm.LastException ?? new LocalizedException("The ERP employee could not be created.", LocalizedException.SeverityTypes.Error);
                    }
                }
                // Gets an existing delegation for this employee. When @IdEmpresa is still null,
                // ISNULL makes the filter match any company.
                int? idDelegacion = Convert.ToInt32(dm.GetValue("SELECT TOP 1 IdDelegacion FROM Empresas_Empleados WHERE IdEmpleado = @IdEmpleado AND IdEmpresa = ISNULL(@IdEmpresa, IdEmpresa)", @params.Clone()));
                // CompanyId becomes 0 only after the lookup. The @IdEmpresa parameter keeps the
                // original value until the insert branch, so the existence check below can still
                // match any company.
                CompanyId ??= 0;
                // Asignar delegación al empleado
                @params.Find(param => param.ParameterName == "@IdDelegacion").Value = (object)DelegationId ?? DBNull.Value;
                // Example: CompanyId 5, DelegationId null, and the employee already has delegation
                // 2 in company 5. The link exists, nothing is inserted, and IdDelegacion 2 is
                // returned.
                if (!Convert.ToBoolean(dm.GetValue("SELECT CASE WHEN EXISTS(SELECT 1 FROM Empresas_Empleados WHERE IdEmpleado = @IdEmpleado AND IdEmpresa = ISNULL(@IdEmpresa, IdEmpresa) AND IdDelegacion = ISNULL(@IdDelegacion, IdDelegacion)) THEN 1 ELSE 0 END", @params.Clone())))
                {
                    // Delegation order for the new link is: the argument, then the delegation
                    // found above, then 0.
                    idDelegacion = DelegationId ?? idDelegacion ?? 0;
                    @params.Find(param => param.ParameterName == "@IdEmpresa").Value = CompanyId;
                    @params.Find(param => param.ParameterName == "@IdDelegacion").Value = idDelegacion;
                    if (dm.ExecuteSql("INSERT INTO Empresas_Empleados(IdEmpresa, IdDelegacion, IdEmpleado) VALUES(@IdEmpresa, @IdDelegacion, @IdEmpleado)", @params.Clone()) == 0)
                    {
                        throw dm.LastException ?? new LocalizedException("Could not assign the delegation to the ERP employee.", LocalizedException.SeverityTypes.Error);
                    }
                }
                @params.Find(param => param.ParameterName == "@IdDelegacion").Value = idDelegacion;
                if (!keepOpen)
                {
                    dm.CommitTrans();
                }
                // The caller reads the result under these four keys.
                retDic.Add("IdEmpleado", idEmpleado);
                retDic.Add("IdDelegacion", idDelegacion);
                retDic.Add("IdEmpresa", CompanyId);
                retDic.Add("IdDepartamento", idDepartamento);
                return retDic;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above rolls back the open transaction before the
                // exception is rethrown.
                if (dm.InTrans)
                {
                    dm.RollbackTrans();
                }
                throw ex;
            }
            finally
            {
                // Runs on success and failure, so the caller's DataManager always gets back its
                // original KeepOpen.
                dm.KeepOpen = keepOpen;
            }
        }

        /// <summary>
        /// Creates an ERP employee with the specified details.
        /// </summary>
        /// <param name="Ret"></param>
        /// <param name="dm"></param>
        /// <param name="Name"></param>
        /// <param name="Surname"></param>
        /// <param name="Email"></param>
        /// <param name="DelegationId"></param>
        /// <param name="CompanyId"></param>
        /// <returns></returns>
        public static BaseCollection CreateERPEmployee(ref ProcessHelper Ret, DataManager dm, string Name = null, string Surname = null, string Email = null, int? DelegationId = null, int? CompanyId = null, int? DepartmentId = null)
        {
            try
            {
                
                // Success is set before the call and overwritten if it throws. On failure the
                // method returns null, and the exception is in Ret.LastException.
                Ret.Success = true;
                return _createERPEmployee(dm, Name: Name, Surname: Surname, Email: Email, DelegationId: DelegationId, CompanyId: CompanyId, DepartmentId: DepartmentId);
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return null;
            }
        }

        /// <summary>
        /// Creates an ERP employee with the specified details.
        /// </summary>
        /// <param name="Ret"></param>
        /// <param name="ConnStringId"></param>
        /// <param name="Name"></param>
        /// <param name="Surname"></param>
        /// <param name="Email"></param>
        /// <param name="DelegationId"></param>
        /// <param name="CompanyId"></param>
        /// <returns></returns>
        public static BaseCollection CreateERPEmployee(ref ProcessHelper Ret, string ConnStringId = "DataConnectionString", string Name = null, string Surname = null, string Email = null, int? DelegationId = null, int? CompanyId = null, int? DepartmentId = null)
        {
            // The DataManager is built from the current user's connection string for ConnStringId,
            // then used the same way as the caller-supplied one in the other overload.
            DataManager dm = new(Ret.ConfToken.UserSecurity.ConnectionStrings[ConnStringId]);
            try
            {
                Ret.Success = true;
                return _createERPEmployee(dm, Name: Name, Surname: Surname, Email: Email, DelegationId: DelegationId, CompanyId: CompanyId, DepartmentId: DepartmentId);
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return null;
            }
        }

        /// <summary>
        /// Asks the profile's active interface to rebuild its nodes for the current user security.
        /// The return value mirrors Ret.Success.
        /// </summary>
        public static bool RefreshNodesProcess(ref ProcessHelper Ret)
        {
            try
            {
                Ret.ConfToken.UserSecurity.Profile.ActiveInterface().refreshNodes(Ret.ConfToken.UserSecurity);
                Ret.Success = true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }

            return Ret.Success;
        }


        public static bool CreateDataModel(ref ProcessHelper Ret, string ConnStringId, string Script, string Inserts, string TableNames)
        {
            // Non-designers are turned away before any connection is made. Success is not changed
            // here, only LastException.
            if (!Ret.ConfToken.UserSecurity.IsDesigner)
            {
                Ret.LastException = new LocalizedException("Only designers can create a data model.", LocalizedException.SeverityTypes.Error);
                return false;
            }

            DataManager dm = new(Ret.ConfToken.UserSecurity.ConnectionStrings[ConnStringId]);

            // Remplazar GOs
            string[] scriptParts = Regex.Split(Regex.Replace(Script, "(\\r\\n|\\n\\r|\\n|\\r)", System.Environment.NewLine), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
            // Line endings are normalized first. The script is then split on lines that hold only
            // GO, and the parts are joined with semicolons so the whole script runs in a single
            // ExecuteSql call.
            Script = string.Join(";", scriptParts);
            string NOCHECK = "", CHECK = "";

            // Sustitución entre corchetes de todos los nombres de tablas definidos
            string[] names = TableNames.Split('|');
            // Names are pipe-separated. Each one is bracketed wherever it appears as a whole word,
            // and gets one NOCHECK and one CHECK statement. For example, "Clientes|Pedidos" turns
            // Clientes into [Clientes] and adds "ALTER TABLE [Clientes] NOCHECK CONSTRAINT ALL;".
            foreach (string tableName in names)
            {
                string wm = "\\b" + Regex.Escape(tableName) + "\\b";
                Script = Regex.Replace(Script, wm, "[" + tableName + "]");
                NOCHECK += $"ALTER TABLE [{tableName}] NOCHECK CONSTRAINT ALL;" + System.Environment.NewLine;
                CHECK += $"ALTER TABLE [{tableName}] CHECK CONSTRAINT ALL;" + System.Environment.NewLine;
            }


            // Inserciones y cambiar GOs en inserciones
            if (!Util.IsBlank(Inserts) && Inserts.ToLower() != "{{inserts}}")
            {
                // Inserts are skipped when blank or when they are still the literal placeholder
                // {{inserts}}, in any letter case. Their GO lines are turned into semicolons the
                // same way as in the script.
                scriptParts = Regex.Split(Regex.Replace(Inserts, "(\\r\\n|\\n\\r|\\n|\\r)", System.Environment.NewLine), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
                Inserts = string.Join(";", scriptParts);
                // The inserts run between NOCHECK and CHECK, so foreign keys do not reject rows
                // because of their order. Constraints are switched back on after the inserts.
                Script = $"{Script}{System.Environment.NewLine}{NOCHECK}{Inserts}{System.Environment.NewLine}{CHECK}";
            }
            // The whole script runs in one transaction, so a failure can roll back the tables
            // already created.
            dm.KeepOpen = true;
            dm.BeginTrans();
            // Ejecutar el script
            if (dm.ExecuteSql(Script) >= 1 || dm.LastException == null)
            {
                // The script counts as succeeded when it affected at least one row, or when the
                // manager recorded no exception.
                Ret.Success = true;
                Ret.SuccessMessage = "Data model created";
                dm.CommitTrans();
            }
            else
            {
                // On failure the transaction is rolled back and the manager's exception is passed
                // to the caller through Ret.
                if (dm.InTrans)
                {
                    dm.RollbackTrans();
                }
                Ret.LastException = dm.LastException;
                Ret.Success = false;
            }
            return Ret.Success;
        }


        /// <summary>
        /// Pushes an Updated event for "sysObjectTemplate" to the current user. The detail is the
        /// entity's Where, and the sender is TemplateId, or ModuleName when TemplateId is blank.
        /// Both are empty strings when no entity is given.
        /// </summary>
        public static bool SendTemplateSignalR(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                SignalR.Events.FireGenericUserEvent(new EventHelper(Interfaces.SignalR.Events.eEventClass.Push, Interfaces.SignalR.Events.eEventType.Updated)
                {
                    masterIdentity = "sysObjectTemplate",
                    detailIdentity = !Util.IsBlank(Entity) ? Entity.Where : "",
                    sender = !Util.IsBlank(Entity) ? !Util.IsBlank(Entity["TemplateId"]) ? Entity["TemplateId"] : Entity["ModuleName"] : ""
                }, Ret.ConfToken.UserSecurity.UserName);
                Ret.Success = true;

            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }
            return Ret.Success;
        }
    }
}
