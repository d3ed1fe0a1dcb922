/*
 * Runs queued SQL scripts and guards entity insert and update with permission checks. Run takes
 * the pending and failed rows of Scripts_Jobs and splits each script into batches on GO lines. It
 * executes each script in one transaction on that script's own connection and records the outcome
 * through pNet_UpdateScriptsJobs. The first failing script is rolled back and marked, and it ends
 * the run.
 */
#nullable disable
using OBRIVIA;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.Utilities.General;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using static OBRIVIA.Processing.ProcessManager;

namespace OBRIVIA {
	public class ScriptJob {
		/// <summary>
		/// Returns false with a localized error when the entity may not insert; otherwise it
		/// reports the result of InsertProcess through Ret. The finally block closes the connection
		/// opened on the entity's ConnStringId whenever one was created.
		/// </summary>
		public static bool Insert(EntityObject Entity, ProcessHelper Ret) {
			DataManager vCTX = null;

			try {
				//Si no tenemos permiso para insertmos salimos con un mensaje de error.
				if (!Entity.CanInsert) {
					Ret.LastException = new LocalizedException("You do Not have enough credentials to insert this Object.", LocalizedException.SeverityTypes.Error);
					return false;
				}

				vCTX = new DataManager(Entity["ConnStringId"].ToString());

				if (Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard, "")) {
					Ret.Success = true;
					return true;
				}

				Ret.Success = false;
				Ret.LastException = Entity.LastException;
				return false;
			}
			catch (Exception ex) {
				Ret.Success = false;
				Ret.LastException = ex;
				return false;
			}
			finally {
				vCTX?.Close();
			}
		}

		public static bool Update(EntityObject Entity, ProcessHelper Ret) {
			try {
				//Si no tenemos permiso para actualizar salimos con un mensaje de error.
				if (!Entity.CanUpdate) {
					Ret.LastException = new LocalizedException("You do Not have enough credentials to update this Object.", LocalizedException.SeverityTypes.Error);
					return false;
				}

				if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard, null)) {
					Ret.Success = true;
					return true;
				}

				Ret.Success = false;
				Ret.LastException = Entity.LastException;
				return false;
			}
			catch (Exception ex) {
				Ret.Success = false;
				Ret.LastException = ex;
				return false;
			}
		}

		public static bool ExecScripts(object Entity, ref ProcessHelper Ret) {
			Ret.Success = ScriptJob.Run(ref Ret.LastException);

			return Ret.Success;
		}

		public static bool Run(ref Exception lastException) {
			var ctx = new DataManager(DataManager.ConfConnectionString);
			try {
				// Rows in state P or E are picked up, so a script that failed runs again on the
				// next call. OriginId and then ExecuteOrder fix the running order.
				var dt = ctx.DataTable("Select ScriptId, Script, ConnStringId FROM Scripts_Jobs WHERE (State='P' OR State= 'E') ORDER BY OriginId ASC, ExecuteOrder ASC");
				var startDate = DateTime.Now;
				var result = true;
				var scriptId = "";
				try {
					if (dt != null) {
						foreach (DataRow r in dt.Rows) {
							var localCtx = new DataManager(r["ConnStringId"].ToString());
							localCtx.BeginTrans();
							scriptId = r["ScriptId"].ToString();
							var par = new BaseCollection {
								{"StartDate", startDate },
								{"ScriptId", scriptId },
							};
							// Line breaks are unified first so the multiline GO pattern sees one
							// line per break. For example, a script A, GO, B on three lines splits
							// into one batch holding A and one holding B.
							string commandText = Regex.Replace(r["Script"].ToString(), @"(\r\n|\n\r|\n|\r)", System.Environment.NewLine);
							string[] commands = Regex.Split(commandText, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
							foreach (var command in commands) {
								if (!command.IsBlank()) {
									localCtx.ExecuteSql(command);
									// ExecuteSql reports errors through LastException instead of
									// throwing, so it is checked after each batch. On an error,
									// the transaction is rolled back, the row is marked E with the
									// message, and the throw stops the remaining scripts.
									if (localCtx.LastException != null) {
										var ex = localCtx.LastException;
										localCtx.RollbackTrans();
										localCtx.Close();
										par.Add("State", "E");
										par.Add("ErrorMessage", ex.Message);
										ctx.ExecuteStored("pNet_UpdateScriptsJobs", par);
										throw new InvalidOperationException($"Error executing script Nº {scriptId} {ex}");
									}
								}
							}

							localCtx.CommitTrans();
							localCtx.Close();
							// State S, the end time and a cleared error message are stored only
							// after every batch of the script has committed.
							par.Add("State", "S");
							par.Add("EndDate", DateTime.Now);
							par.Add("ErrorMessage", DBNull.Value);
							ctx.ExecuteStored("pNet_UpdateScriptsJobs", par);
						}
					}
				}
				catch (Exception exception) {
					result = false;
					lastException = exception;
				}
				return result;
			}
			catch (Exception exception) {
				lastException = exception;
				return false;
			}
			finally {
				ctx?.Close();
				ctx = null;
			}
		}

	}
}
