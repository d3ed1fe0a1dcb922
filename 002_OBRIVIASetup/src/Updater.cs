/*
 * Upgrades a product's SQL Server databases by deploying dacpacs against restored copies and then
 * swapping the copies in under the live names. UpdateDatabase drives the sequence. Each model that
 * is backed up, or is the configuration database, is backed up through SMO and restored under a
 * version-suffixed name. Every model flagged for update then receives a DacFx deploy, and
 * SwitchDatabaseNames renames the live databases aside and promotes the copies. _rollbacks links
 * these steps by holding each model's backup device and file, and UndoChanges uses it to drop the
 * copies when any step throws, while progress, step and status are pushed to the TrackingService
 * throughout.
 */
using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.Updater.Helpers;
using OBRIVIA.Utilities.Updater.Models;
using OBRIVIA.Utilities.Updater.Utils;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OBRIVIA.Setup
{
    public class Updater
    {
        #region private attributes
        private TrackingService _tracker;
        /// <summary>
        /// Per-model rollback entries keyed by DatabaseModel.Name. GenerateRollbackData fills them
        /// during backup, and restore, switch and UndoChanges read them, so a model must be backed
        /// up before any of those look it up by name. Entries are never removed.
        /// </summary>
        private Dictionary<string, RollbackData> _rollbacks = new Dictionary<string, RollbackData>();
        private List<DatabaseModel> _dataModels;
        private string _projectName = "";
        private string _physicalPath = "";
        private string _confConnectionString;
        /// <summary>
        /// Cache for DbVersion. It stays null when the query returned null, so in that case the
        /// lookup is repeated on each access.
        /// </summary>
        private string _dbVersion;
        private UpdateMetadata _metadata;

        #endregion

        #region constructors
        public Updater(string physicalPath, string projectName, string confConnectionString, UpdateMetadata metadata, TrackingService tracker)
        {
            _physicalPath = physicalPath;
            _projectName = Util.ProjectName ?? Util.NormalizeString(Config.AppSettings["ProjectName"].Value);
            _confConnectionString = confConnectionString;
            _metadata = metadata;
            // Includes the configuration database among the models. The list is loaded once here,
            // and every later step works from this snapshot.
            _dataModels = Util.LoadDataModels(_confConnectionString, loadConfDatabase: true);
            _rollbacks = new Dictionary<string, RollbackData>();
            _tracker = tracker;
        }
        #endregion

        #region private props
        /// <summary>
        /// Version currently recorded in the configuration database. It is used only to build the
        /// name that live databases are moved aside to during the switch.
        /// </summary>
        private string DbVersion
        {
            get
            {
                if (_dbVersion == null)
                {
                    using (SqlConnection conn = new SqlConnection(_confConnectionString))
                    {
                        conn.Open();
                        using (SqlCommand cmd = new SqlCommand("select dbo.fNet_GetCurrentVersion()", conn))
                        {
                            _dbVersion = cmd.ExecuteScalar()?.ToString();
                        }
                        conn.Close();
                    }
                }
                // When the scalar function yields NULL or no row, a fixed fallback version is
                // returned so the aside name can still be built.
                return _dbVersion ?? "1.0.0.1";
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns true on success. On any failure it marks the tracker Failed, drops the restored
        /// copies and rethrows. Live databases keep their names until every deploy has succeeded,
        /// because renaming happens only in the final step.
        /// </summary>
        public async Task<bool> UpdateDatabase()
        {
            _tracker.Status = TrackingStatus.InProgress;
            try
            {
                // With no models nothing is touched, but the status still ends Completed and the
                // temp folder is still cleaned up.
                if (_dataModels != null && _dataModels.Count > 0)
                {
                    var deployInfo = await UpdateHelper.DeployInfo(_physicalPath, _metadata);
                    // Copies are made for models that are both updated and backed up, plus the
                    // configuration database whether or not it is flagged for update. A conf model
                    // with UpdateDataModel false is therefore copied and switched without a
                    // deploy.
                    var modelsToSwitch = _dataModels.Where(model => (model.UpdateDataModel && model.BackupDataModel) || model.IsConf).ToList();
                    foreach (var model in modelsToSwitch)
                    {
                        BackupAndRestoreDB(model);
                    }
                    // Models that are updated without a backup are deployed straight onto their
                    // live database, as RunDeploy chooses the target name from BackupDataModel and
                    // IsConf.
                    foreach (var model in _dataModels.Where(model => model.UpdateDataModel).ToList())
                    {
                        _tracker.Step = model.IsConf ? DatabaseStep.DeployConfDB : DatabaseStep.DeployDataDB;
                        RunDeploy(model, deployInfo.DacpacDirectory, deployInfo.DeployLogDirectory);
                    }
                    // Runs only after all deploys, so a failed deploy leaves the original names
                    // pointing at the untouched originals.
                    SwitchDatabaseNames(modelsToSwitch);
                }
                _tracker.Status = TrackingStatus.Completed;
                return true;
            }
            catch (Exception e)
            {
                if (e is AggregateException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                else if (e is DacServicesException)
                {
                    DacServicesException exceptions = (DacServicesException)e;
                    string message = "";
                    foreach (var msg in exceptions.Messages)
                    {
                        if (msg.MessageType == DacMessageType.Error || msg.MessageType == DacMessageType.Warning)
                        {
                            if (msg.Number != 72045)
                            {
                                message += "msg.Message" + System.Environment.NewLine;
                            }
                        }
                    }
                    if (message.Length == 0)
                    {
                        message = e.Message;
                    }
                    e = new DacServicesException(message);
                }
                _tracker.Status = TrackingStatus.Failed;
                // UndoChanges swallows its own errors, so the rethrow below still propagates the
                // failure that triggered it.
                UndoChanges();
                throw;
            }
            finally
            {
                // Runs on success and failure alike, removing the extracted database package
                // content for this PackageId.
                string tempPath = PathUtils.BuildContentPath(_metadata.PackageId, AvailableNuGetPackages.DATABASE);
                if (Directory.Exists(tempPath)) Directory.Delete(tempPath, true);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Drops each restored copy recorded in _rollbacks, rebuilding its name the same way
        /// BackupAndRestoreDB did. Any error is only written to the console, so it cannot replace
        /// the exception that started the rollback. Backup files and live databases are not touched
        /// here.
        /// </summary>
        private void UndoChanges()
        {
            var currentStep = _tracker.Step;
            try
            {
                var appInfo = (IApplicationInfoProvider)ServiceProvider.GetService(typeof(IApplicationInfoProvider));
                foreach (RollbackData rd in _rollbacks.Values)
                {
                    string newDBName = PathUtils.BuildDatabaseName(rd.Model.DbName, appInfo.CurrentProductVersion);
                    DeleteDB(rd.Model.MasterConnectionString.ConnectionString, newDBName);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error during rollback: " + e.Message);
            }
        }

        /// <summary>
        /// Backup must come before restore, because BackupDB creates the _rollbacks entry that
        /// RestoreDB and the cleanup below read by model.Name. The copy is named from the current
        /// product version, which is the same name RunDeploy targets and SwitchDatabaseNames
        /// promotes.
        /// </summary>
        private void BackupAndRestoreDB(DatabaseModel model)
        {
            var appInfo = (IApplicationInfoProvider)ServiceProvider.GetService(typeof(IApplicationInfoProvider));
            string restoredDbName = PathUtils.BuildDatabaseName(model.DbName, appInfo.CurrentProductVersion);
            var stepBackup = model.IsConf ? DatabaseStep.BackupConfDB : DatabaseStep.BackupDataDB;
            var stepRestore = model.IsConf ? DatabaseStep.RestoreConfDB : DatabaseStep.RestoreDataDB;

            _tracker.Step = stepBackup;
            BackupDB(model);
            _tracker.Step = stepRestore;
            RestoreDB(model, restoredDbName, _rollbacks[model.Name].Srv, _rollbacks[model.Name].Bk);

            // delete bak file (after restore), if don't, it will block next deployments of the same version
            if (File.Exists(_rollbacks[model.Name].Srv.BackupDirectory + "\\" + _rollbacks[model.Name].BackupFileName))
                File.Delete(_rollbacks[model.Name].Srv.BackupDirectory + "\\" + _rollbacks[model.Name].BackupFileName);
        }

        /// <summary>
        /// Takes a full, non-incremental backup of the live database into the file device from
        /// GenerateRollbackData. Tracker handlers are attached only for the duration and are
        /// detached in finally, even when SqlBackup throws.
        /// </summary>
        private void BackupDB(DatabaseModel model)
        {
            Backup backup = null;
            _tracker.StatusTitle = "Creating Backup For " + model.DbName + " Database";
            _tracker.StatusText = "Backup at 0%...";

            try
            {
                backup = new Backup()
                {
                    Action = BackupActionType.Database,
                    BackupSetDescription = model.DbName,
                    BackupSetName = model.DbName,
                    Database = model.DbName,
                    Incremental = false,
                    LogTruncation = BackupTruncateLogType.Truncate
                };
                backup.PercentComplete += _tracker.OnPercentComplete;
                backup.Complete += _tracker.OnComplete;
                GenerateRollbackData(model, out BackupDeviceItem bdi);
                backup.Devices.Add(bdi);
                backup.SqlBackup(_rollbacks[model.Name].Srv);
                // The device is detached from the Backup because the same BackupDeviceItem
                // instance is then handed to RestoreDB.
                backup.Devices.Remove(bdi);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (backup != null)
                {
                    backup.PercentComplete -= _tracker.OnPercentComplete;
                    backup.Complete -= _tracker.OnComplete;
                }
            }
        }

        /// <summary>
        /// Creates the rollback entry the first time a model is seen, with a file name such as
        /// "Conf_" plus a 14-digit local timestamp plus ".bak" for DbName "Conf". If the model's
        /// Name is already present, the existing device is reused and no new file name is made.
        /// </summary>
        private void GenerateRollbackData(DatabaseModel model, out BackupDeviceItem bdi)
        {

            if (_rollbacks.ContainsKey(model.Name))
            {
                bdi = _rollbacks[model.Name].Bk;
            }
            else
            {
                string bdiName = model.DbName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
                RollbackData rd = new RollbackData()
                {
                    Model = model,
                    BackupFileName = bdiName,
                    Bk = new BackupDeviceItem(bdiName, DeviceType.File)
                };
                bdi = rd.Bk;
                _rollbacks.Add(model.Name, rd);
            }
        }

        /// <summary>
        /// Restores the backup as restoredDbName beside the original database, then renames the
        /// copy's logical files to match its new name.
        /// </summary>
        private void RestoreDB(DatabaseModel model, string restoredDbName, Server smoSrv, BackupDeviceItem bdi)
        {
            Restore restore = null;
            _tracker.StatusTitle = "Restoring " + model.DbName + " Database";
            _tracker.StatusText = "Restoration at 0%...";

            try
            {

                // Logical names are read from the source database (first file of the first
                // filegroup, and first log file), because a restore with relocation must name the
                // logical files contained in the backup.
                string currentDataFileName = smoSrv.Databases[model.DbName].FileGroups[0].Files[0].Name;
                string currentLogFileName = smoSrv.Databases[model.DbName].LogFiles[0].Name;

                smoSrv.Databases.Refresh();
                // An existing database with the copy's name, for example left by an earlier run,
                // is dropped first, and ReplaceDatabase lets the restore overwrite anything still
                // in the way.
                if (smoSrv.Databases.Contains(restoredDbName)) smoSrv.KillDatabase(restoredDbName);

                restore = new Restore()
                {
                    Database = restoredDbName,
                    NoRecovery = false,
                    ReplaceDatabase = true
                };

                restore.PercentComplete += _tracker.OnPercentComplete;
                restore.Complete += _tracker.OnComplete;

                restore.Devices.Add(bdi);
                // Physical files go to the server's default data folder under the project name and
                // a timestamp, so they do not collide with the original database's files, which
                // are still in use.
                RelocateFile relocateFile = new RelocateFile
                {
                    LogicalFileName = currentDataFileName,
                    PhysicalFileName = $"{smoSrv.DefaultFile}{_projectName}_{DateTime.Now.ToString("yyyyMMddHHmmss")}_Data.mdf"
                };
                RelocateFile relocateLog = new RelocateFile
                {
                    LogicalFileName = currentLogFileName,
                    PhysicalFileName = $"{smoSrv.DefaultFile}{_projectName}_{DateTime.Now.ToString("yyyyMMddHHmmss")}_Log.ldf"
                };
                restore.RelocateFiles.Add(relocateFile);
                restore.RelocateFiles.Add(relocateLog);
                restore.SqlRestore(smoSrv);
                smoSrv.Databases.Refresh();

                // Logical names are aligned to the copy's name, so a copy "X" ends with data file
                // "X" and log file "X_log". Each rename is skipped when the name already matches.
                if (smoSrv.Databases[restoredDbName].FileGroups[0].Files[0].Name != restoredDbName)
                {
                    smoSrv.Databases[restoredDbName].FileGroups[0].Files[0].Rename(restoredDbName);
                }
                if (smoSrv.Databases[restoredDbName].LogFiles[0].Name != (restoredDbName + "_log"))
                {
                    smoSrv.Databases[restoredDbName].LogFiles[0].Rename(restoredDbName + "_log");
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (restore != null)
                {
                    restore.PercentComplete -= _tracker.OnPercentComplete;
                    restore.Complete -= _tracker.OnComplete;
                }
            }
        }

        /// <summary>
        /// Deploys the model's dacpac onto either the restored copy or, for models updated without
        /// a backup, the live database. It throws if the dacpac directory or file is missing.
        /// </summary>
        private void RunDeploy(DatabaseModel model, string dacpacDirectory, string deployLogPath)
        {
            DacServices sql = null;
            _tracker.StatusTitle = "Updating " + model.DbName + " Database";
            _tracker.StatusText = "Deploy at 0%...";
            try
            {
                var appInfo = (IApplicationInfoProvider)ServiceProvider.GetService(typeof(IApplicationInfoProvider));

                // Dacpac for this DB
                if (!Directory.Exists(dacpacDirectory))
                {
                    throw new Exception("Dacpac's directory " + dacpacDirectory + " does not exist.");
                }
                // For the configuration database the file is picked by GetConfDacpacName. If that
                // returns an empty string, dacpacPath is just the directory, and the File.Exists
                // check below fails with "Can't find".
                string dacpacName = model.IsConf ? GetConfDacpacName(dacpacDirectory) : model.DacPacName + ".dacpac";
                string dacpacPath = Path.Combine(dacpacDirectory, dacpacName);

                if (!File.Exists(dacpacPath))
                {
                    throw new Exception("Can't find " + model.Name + " dacpac in " + dacpacPath);
                }

                // SQL name for restored DB which contains old version
                string dbName = model.BackupDataModel || model.IsConf
                            ? PathUtils.BuildDatabaseName(model.DbName, appInfo.CurrentProductVersion)
                            : model.DbName;

                DacPackage dacpac = DacPackage.Load(dacpacPath, DacSchemaModelStorageType.Memory);

                // The DacServices client connects with the configuration connection string for
                // every model, and the target database is chosen by dbName.
                sql = new DacServices(_confConnectionString);

                // Get default paths for new database files
                string defaultDataPath = null;
                string defaultLogPath = null;
                // Default file paths are read from the model's own server through its master
                // connection, then passed to the deployment contributor as arguments.
                using (var sqlConn = new Microsoft.Data.SqlClient.SqlConnection(model.MasterConnectionString.ConnectionString))
                {
                    var server = new Server(new ServerConnection(sqlConn));

                    defaultDataPath = PathUtils.BuildDataFilePath(server.DefaultFile, _projectName);
                    defaultLogPath = PathUtils.BuildLogFilePath(server.DefaultFile, _projectName);
                }

                // CreateNewDatabase false updates the existing target. BlockOnPossibleDataLoss
                // makes the deploy fail rather than drop data, and that failure then takes the
                // rollback path in UpdateDatabase.
                DacDeployOptions deployOption = new DacDeployOptions()
                {
                    CreateNewDatabase = false,
                    BlockOnPossibleDataLoss = true,
                    IncludeCompositeObjects = true,
                    GenerateSmartDefaults = true,
                    AdditionalDeploymentContributors = "ObriviaDeploymentContributor.DbCreateDatabaseModifier",
                    AdditionalDeploymentContributorArguments =
                      $@"DbCreateDatabaseModifier.MdfFilePath={defaultDataPath};DbCreateDatabaseModifier.LdfFilePath={defaultLogPath}"
                };


                // The configuration database receives the sqlcmd variables OriginDatabaseName,
                // which is its live name rather than the copy's, and CurrentDacVersion.
                if (model.IsConf)
                {
                    deployOption.SqlCommandVariableValues.Add("OriginDatabaseName", model.DbName);
                    deployOption.SqlCommandVariableValues.Add("CurrentDacVersion", appInfo.CurrentProductVersion);
                }
                else
                {
                    // Data databases skip post-deploy verification and keep DML triggers that the
                    // dacpac does not contain.
                    deployOption.VerifyDeployment = false;
                    deployOption.DropDmlTriggersNotInSource = false;
                }

                sql.Message += _tracker.OnMessage;
                sql.ProgressChanged += _tracker.OnProcessChanged;

                // The report is generated before deploying so that, if Deploy throws, the planned
                // script can be saved for diagnosis.
                var report = sql.GenerateDeployReport(dacpac, dbName, deployOption, null);

                try
                {
                    // Passing true upgrades the existing database in place.
                    sql.Deploy(dacpac, dbName, true, deployOption, null);
                }
                catch (Exception)
                {
                    Directory.CreateDirectory(deployLogPath);

                    // The log file name is a 14-digit timestamp, an underscore, the target name
                    // and ".sql". The directory is created first if it is absent.
                    var fileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + dbName + ".sql";
                    var reportPath = Path.Combine(deployLogPath, fileName);
                    File.WriteAllText(reportPath, report);
                    throw;
                }
            }
            catch (Exception e)
            {
                // Unwraps one level of AggregateException so callers see the underlying failure.
                if (e is AggregateException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                throw e;
            }
            finally
            {
                // The tracker handlers are detached whether the deploy succeeded or not.
                if (sql != null)
                {
                    sql.ProgressChanged -= _tracker.OnProcessChanged;
                    sql.Message -= _tracker.OnMessage;
                }
            }
        }

        /// <summary>
        /// For each switched model, this drops any leftover database under the old-version name and
        /// renames the live database to that name. It then renames the restored copy to the live
        /// name and drops the renamed original. The backup file is removed if it is still present,
        /// though normally BackupAndRestoreDB has already deleted it.
        /// </summary>
        private void SwitchDatabaseNames(List<DatabaseModel> modelsToSwitch)
        {
            // delete and rename old and restored DBs, BackupDevices physical bak file too
            _tracker.StatusTitle = "Applying New Version";
            _tracker.Step = DatabaseStep.ApplyNewVersion;

            try
            {
                var appInfo = (IApplicationInfoProvider)ServiceProvider.GetService(typeof(IApplicationInfoProvider));

                foreach (var model in modelsToSwitch)
                {
                    // The aside name is built from DbVersion, the version read from the
                    // configuration database.
                    string oldDbName = PathUtils.BuildDatabaseName(model.DbName, DbVersion);
                    string newDbName = PathUtils.BuildDatabaseName(model.DbName, appInfo.CurrentProductVersion);

                    DeleteDB(model.MasterConnectionString.ConnectionString, oldDbName);
                    RenameDB(model.MasterConnectionString.ConnectionString, model.DbName, oldDbName);
                    RenameDB(model.MasterConnectionString.ConnectionString, newDbName, model.DbName);
                    DeleteDB(model.MasterConnectionString.ConnectionString, oldDbName);

                    if (File.Exists(_rollbacks[model.Name].Srv.BackupDirectory + "\\" + _rollbacks[model.Name].BackupFileName))
                        File.Delete(_rollbacks[model.Name].Srv.BackupDirectory + "\\" + _rollbacks[model.Name].BackupFileName);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Drops dbName if it exists on that server, and does nothing when it is missing. SMO's
        /// KillDatabase ends open connections before dropping.
        /// </summary>
        private void DeleteDB(string connString, string dbName)
        {
            try
            {
                _tracker.StatusText = "Deleting " + dbName + " database...";
                using (var sqlConn = new Microsoft.Data.SqlClient.SqlConnection(connString))
                {
                    var server = new Server(new ServerConnection(sqlConn));
                    // Refreshes so that Contains reflects databases created or renamed since the
                    // collection was loaded.
                    server.Databases.Refresh();
                    if (server.Databases.Contains(dbName)) server.KillDatabase(dbName);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Renames a database through T-SQL, with closing brackets doubled for bracket-quoting, so
        /// a]b becomes [a]]b]. SINGLE_USER WITH ROLLBACK IMMEDIATE ends other sessions so MODIFY
        /// NAME can proceed, and MULTI_USER restores access under the new name. The three
        /// statements run as one batch.
        /// </summary>
        private void RenameDB(string connString, string currentDbName, string newDbName)
        {
            try
            {
                _tracker.StatusText = $"Renaming {currentDbName} to {newDbName} ...";
                string quotedCurrent = currentDbName?.Replace("]", "]]");
                string quotedNew = newDbName?.Replace("]", "]]");
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    SqlCommand cmd = new SqlCommand($@"ALTER DATABASE [{quotedCurrent}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;" +
                        $@"ALTER DATABASE [{quotedCurrent}] MODIFY NAME = [{quotedNew}];" +
                        $@"ALTER DATABASE [{quotedNew}] SET MULTI_USER WITH ROLLBACK IMMEDIATE;", conn);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Picks the configuration dacpac as the first top-level .dacpac whose file name contains
        /// neither "_data" nor "master", ignoring case, and returns an empty string when none
        /// match. With several candidates, the result depends on enumeration order. I/O errors are
        /// wrapped with a fixed message and keep the original as the inner exception.
        /// </summary>
        private string GetConfDacpacName(string dacpacDirectory)
        {
            try
            {
                // List all DACPAC files in the directory
                var dacpacFiles = Directory.EnumerateFiles(dacpacDirectory, "*.dacpac", SearchOption.TopDirectoryOnly);

                // Find the DACPAC that matches the conf DB name
                return dacpacFiles
                    .Where(f =>
                      {
                          var fileName = Path.GetFileName(f);
                          return !fileName.Contains("_data", StringComparison.OrdinalIgnoreCase)
                                    && !fileName.Contains("master", StringComparison.OrdinalIgnoreCase);
                      }
                    )
                    .Select(Path.GetFileName)
                    .FirstOrDefault() ?? "";

            }
            catch (Exception e)
            {
                throw new Exception("Error obtaining database conf dacpac directory", e);
            }
        }

        #endregion


    }
}
