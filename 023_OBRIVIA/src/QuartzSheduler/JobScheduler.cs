/*
 * Runs configured processes on a schedule through Quartz, with job definitions kept in a database
 * table and the live schedule in a scheduler named ObriviaScheduler that persists to SQL Server.
 * Start loads every row from pNet_LoadJobs into a job detail and a cron trigger. The insert,
 * update and delete methods change the row first and then clear or reload the Quartz job. When a
 * trigger fires, ProcessJob.Execute reads the job's string data map, gets the user's ConfToken,
 * builds the entity and parameters, and runs the process chain, logging start and end under one
 * execution id.
 */
using OBRIVIA.Caching;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.Utilities.General;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Threading.Tasks;

namespace OBRIVIA.QuartzSheduler
{
    // --- Job runner ---
    public class ProcessJob : IJob
    {
        /// <summary>
        /// Runs the whole job on a thread-pool task. Every exception is caught inside, so the
        /// returned task completes without faulting, and failures show up only in the job log or
        /// the error log.
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {
            return Task.Run(() =>
            {
                // Both start as "Unknown" so that the outer error message still names something if
                // reading the job detail throws.
                string lProcess = "Unknown";
                string lName = "Unknown";
                
                try
                {
                    // A fresh id is made for each run; LogStart and LogEnd pass the same value, so
                    // their two pNet_LogJobs calls refer to one execution.
                    string executionId = Guid.NewGuid().ToString();

                    lName = context.JobDetail.Key.Name;
                    var lDataMap = context.JobDetail.JobDataMap;
                    ConfToken lConfToken;

                    // These keys match the ones CreateJob writes with UsingJobData; renaming a key
                    // on only one side breaks the link.
                    lProcess = lDataMap.GetString("ProcessName");
                    var lProcessParams = lDataMap.GetString("ProcessParams");
                    var lObjectName = lDataMap.GetString("ObjectName"); 
                    var lObjectWhere = lDataMap.GetString("ObjectWhere");
                    var lUserName = lDataMap.GetString("UserName");

                    // Log Start
                    LogStart(executionId, lName, DateTime.Now, $"Start executing process {lProcess}.");

                    // From here on, any failure is recorded as an end record with HasError true.
                    // Failures before LogStart, while reading the data map, go only to the outer
                    // error log.
                    try
                    {                  
                        // Assigns user token; if it doesn't exist, creates it
                        if (MySession.UserSession(lUserName).ContainsKey("ConfToken"))
                        {
                            lConfToken = (ConfToken)MySession.UserSession(lUserName)["ConfToken"];
                        }
                        else
                        {
                            lConfToken = OBRIVIA.Web.GlobalVars.CreateConfToken(lUserName);
                        }

                        IEntity lEntity = null;
                        // With no object name, lEntity stays null and the chain runs without an
                        // entity. Otherwise the object's configuration decides between a
                        // collection and a single object, both built from the stored where clause.
                        if (!Util.IsBlank(lObjectName))
                        {
                            if (lConfToken.ObjectsConfiguration[lObjectName].IsCollection)
                            {
                                lEntity = new EntityCollection(lObjectName, lObjectWhere, lConfToken);
                            }
                            else
                            {
                                lEntity = new EntityObject(lObjectName, lObjectWhere, lConfToken);
                            }
                        }

                        KeyValuePairs[] lProcessParamsArray = null;
                        if (!Util.IsBlank(lProcessParams))
                        {
                            // ProcessParams is JSON, and each top-level property becomes one
                            // KeyValuePairs of its path and value. For example, {"a":1,"b":"x"}
                            // gives ("a",1) then ("b","x"). The first pass creates a one-element
                            // array and later passes grow it by one; blank text leaves the array
                            // null.
                            var lProcessParamsObject = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(lProcessParams);

                            foreach (var lProcessParam in lProcessParamsObject)
                            {
                                if (!Util.IsBlank(lProcessParamsArray))
                                {
                                    Array.Resize(ref lProcessParamsArray, lProcessParamsArray.Length + 1);
                                    lProcessParamsArray[lProcessParamsArray.Length - 1] = new KeyValuePairs(lProcessParam.Path, lProcessParam.Value);
                                }
                                else
                                {
                                    lProcessParamsArray = new KeyValuePairs[1];
                                    lProcessParamsArray[0] = new KeyValuePairs(lProcessParam.Path, lProcessParam.Value);
                                }
                            }
                        }

                        var lResult = new ProcessManager(lProcess, lConfToken)
                            .runProcessChain(lEntity, lProcessParamsArray, null, false);

                        // Success gives a normal end record. Otherwise the chain's LastException
                        // message is logged when there is one, and a generic failure text when the
                        // chain failed without recording an exception.
                        if (lResult.Success)
                        {
                            LogEnd(executionId, lName, DateTime.Now, false, $"Process {lProcess} executed successfully.");
                        }
                        else if (lResult.LastException != null)
                        {
                            LogEnd(executionId, lName, DateTime.Now, true, $"Fail executing process {lProcess}: {lResult.LastException.Message}");
                        }
                        else
                        {
                            LogEnd(executionId, lName, DateTime.Now, true, $"Unknow error executing process {lProcess}");
                        }
                    }
                    catch(Exception ex)
                    {
                        // Exceptions from the token lookup, entity construction, JSON parsing or
                        // the chain itself end the run with an error record instead of leaving the
                        // job.
                        LogEnd(executionId, lName, DateTime.Now, true, $"Fail executing process {lProcess}: {ex.Message}");
                    }
                }
                catch (Exception ex)
                {
                    // The error-log source defaults to ObriviaScheduler and becomes the
                    // ProjectName setting plus "Scheduler" when that setting can be read; for
                    // example, "Sales" gives "SalesScheduler".
                    string partnerName = "ObriviaScheduler";
                    try
                    {
                        partnerName = Config.AppSettings["ProjectName"].Value + "Scheduler";
                    }
                    catch (Exception ex2) {}

                    Util.LogError($"Error scheduling job {lName}: {ex.Message}", partnerName);
                }
            });            
        }

        // Log Methods
        public void LogStart(string ExecutionId, string JobName, DateTime JobStart, string Message)
        {
            // Writes the start record with JobEnd as DBNull and HasError false. LogEnd later
            // writes the matching end record under the same ExecutionId.
            try
            {
                var lDataManager = new DataManager("ConfConnectionString", false, null, null, null);

                var pars = new BaseCollection();
                pars["ExecutionId"] = ExecutionId;
                pars["JobName"] = JobName;
                pars["JobStart"] = JobStart;
                pars["JobEnd"] = DBNull.Value;
                pars["HasError"] = false;
                pars["Descrip"] = Message;

                lDataManager.ExecuteStored("pNet_LogJobs", pars);
                lDataManager.Close();

                // The data manager reports failures through LastException instead of throwing.
                // This throw moves a failed write into the catch below, where it is only written
                // to the error log.
                if (lDataManager.LastException != null)
                {
                    throw new InvalidOperationException("Error in log: " + lDataManager.LastException.Message, lDataManager.LastException);
                }
            }
            catch(Exception ex)
            {
                string partnerName = "ObriviaScheduler";
                try
                {
                    partnerName = Config.AppSettings["ProjectName"].Value + "Scheduler";
                }
                catch (Exception ex2) { }

                Util.LogError($"Error login starting job {JobName} ({Message}): {ex.Message}", partnerName);
            }
        }

        /// <summary>
        /// Mirrors LogStart, with JobStart as DBNull and JobEnd and HasError filled in; exceptions
        /// here are logged and never reach the job.
        /// </summary>
        public void LogEnd(string ExecutionId, string JobName, DateTime JobEnd, bool HasError, string Message)
        {
            try
            {
                var lDataManager = new DataManager("ConfConnectionString", false, null, null, null);

                var pars = new BaseCollection();
                pars["ExecutionId"] = ExecutionId;
                pars["JobName"] = JobName;
                pars["JobStart"] = DBNull.Value;
                pars["JobEnd"] = JobEnd;
                pars["HasError"] = HasError;
                pars["Descrip"] = Message;

                lDataManager.ExecuteStored("pNet_LogJobs", pars);
                lDataManager.Close();
            }
            catch (Exception ex)
            {
                string partnerName = "ObriviaScheduler";
                try
                {
                    partnerName = Config.AppSettings["ProjectName"].Value + "Scheduler";
                }
                catch (Exception ex2) { }

                Util.LogError($"Error login ending job {JobName} ({Message}): {ex.Message}", partnerName);
            }
        }

        /// <summary>
        /// Pairs a ConfToken with an expiry time. The one-argument constructor sets it to one hour
        /// after construction, and the two-argument constructor takes it as given.
        /// </summary>
        private class CachedConfToken
        {
            public ConfToken ConfToken;
            public DateTime Expires;

            public CachedConfToken(ConfToken aConftoken)
            {
                ConfToken = aConftoken;
                Expires = DateTime.Now.AddHours(1);
            }
            public CachedConfToken(ConfToken aConftoken, DateTime ExpireDate)
            {
                ConfToken = aConftoken;
                Expires = ExpireDate;
            }

            public CachedConfToken() { }
        }
    }

    /// <summary>
    /// Insert, update and delete each return false on failure with the cause in Ret.LastException,
    /// and set Ret.Success true when the record change and the scheduler step both succeed.
    /// </summary>
    public class JobScheduler
    {
        // --- Scheduler creation lock ---
        static object CreateSchedulerLock = new object();

        /// <summary>
        /// Saves a new job record, then reloads every job into the scheduler and waits for it.
        /// </summary>
        public static bool InsertJob(EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // A missing permission returns false with a localized exception, and Ret.Success
                // is left unchanged.
                if (!Entity.CanInsert)
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("You do Not have enough credentials to insert this Object.");
                    return false;
                }

                if (Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard))
                {
                    // Runs only after the insert succeeded, so the new row is among those Start
                    // loads through the entity's own data manager.
                    AsyncHelper.Sync(() => Start(Entity.DataManager));

                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        public static bool UpdateJob(EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            var lDataManager = new DataManager("ConfConnectionString", false, null, null, null);

            try
            {
                if (!Entity.CanUpdate)
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("You do Not have enough credentials to update this Object.");
                    return false;
                }

                // Name and group are read from the original row version before the update, so a
                // job whose name or group was edited is removed under the key Quartz still holds.
                // With no pending changes, GetChanges returns null and the row access throws,
                // which the catch turns into a false result.
                var lChanges = Entity.GetData.Tables[0].GetChanges();

                string JobName = lChanges.Rows[0]["JobName", DataRowVersion.Original].ToString();
                string JobGroup = lChanges.Rows[0]["JobGroup", DataRowVersion.Original].ToString();

                if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard))
                {
                    // The lock is held until ClearJob finishes.
                    lock (CreateSchedulerLock)
                    {
                        // With isUpdate true, ClearJob removes the old Quartz job, clears its
                        // stored rows and reloads every job. Sync blocks on that work, so other
                        // callers of the same lock wait for the full reload.
                        AsyncHelper.Sync(() => ClearJob(JobName, JobGroup, true));
                    }

                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        public static bool DeleteJob(EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanDelete)
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("You do Not have enough credentials to delete this Object.");
                    return false;
                }

                // Name and group are read before the row is deleted, because ClearJob needs them
                // afterwards.
                string JobName = Entity["JobName"].ToString();
                string JobGroup = Entity["JobGroup"].ToString();

                // The record is saved as disabled before DeleteProcess runs, so a delete that
                // fails afterwards leaves it stored with Enabled false.
                Entity["Enabled"] = false;
                Entity.Update(true);

                if (Entity.DeleteProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard))
                {
                    // With isUpdate false, the job is only removed from the running scheduler,
                    // with no database cleanup and no reload.
                    AsyncHelper.Sync(() => ClearJob(JobName, JobGroup, false));

                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch(Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Deleting the Quartz job also removes its triggers. For updates, pNet_RemoveJobQrtz then
        /// runs with the name and group, and Start loads every job again, so the edited definition
        /// comes back from the table.
        /// </summary>
        public static async Task ClearJob(string JobName, string JobGroup, bool isUpdate = false)
        {
            var lDataManager = new DataManager("ConfConnectionString", false, null, null, null);

            try
            {
                var lScheduler = await new StdSchedulerFactory().GetScheduler("ObriviaScheduler");

                await lScheduler.DeleteJob(new JobKey(JobName, JobGroup));

                if (isUpdate)
                {
                    var pars = new BaseCollection();
                    pars["JobName"] = JobName;
                    pars["JobGroup"] = JobGroup;

                    lDataManager.ExecuteStored("pNet_RemoveJobQrtz", pars);
                    if (lDataManager.LastException != null)
                    {
                        throw lDataManager.LastException;
                    }

                    await Start(lDataManager);
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as InvalidOperationException carrying only the
                // original message, which AsyncHelper.Sync passes on to the caller's catch.
                throw new InvalidOperationException("Error deleting job: " + ex.Message);
            }
            finally
            {
                // The connection opened for this call is closed whether or not the removal
                // succeeded.
                lDataManager?.Close();
            }
        }

        /// <summary>
        /// Run async scheduler calls from synchronous code; Sync(Func&lt;Task&gt;) blocks until the
        /// task completes and rethrows its exception.
        /// </summary>
        public static class AsyncHelper
        {
            /// <summary>
            /// Task.Run moves the async work to the thread pool, so blocking here does not wait on
            /// the caller's synchronization context, and the original exception comes through
            /// unwrapped.
            /// </summary>
            public static void Sync(Func<Task> func) => Task.Run(func).GetAwaiter().GetResult();

            /// <summary>
            /// Result wraps any failure in AggregateException, so callers such as TriggerJob catch
            /// that wrapper instead of the original exception.
            /// </summary>
            public static T Sync<T>(Func<Task<T>> func) => Task.Run(func).Result;
        }

        public static async Task Start(DataManager lDataManager)
        {
            // Looks up the scheduler by the instance name CreateScheduler sets. When none is
            // registered in this process yet, one is created against the data manager's connection
            // string and started.
            IScheduler mScheduler = await new StdSchedulerFactory().GetScheduler("ObriviaScheduler");

            if (mScheduler == null)
            {
                mScheduler = await JobScheduler.CreateScheduler(lDataManager.ConnectString);
                await mScheduler.Start();
            }

            var lTable = new DataTable();

            try
            {
                // Each row supplies the data map values, the cron expression, a required first and
                // an optional last execution date, and the misfire flag. A null LastExecutionDate
                // leaves the trigger without an end time.
                lDataManager.ExecuteStoredResult("pNet_LoadJobs", new BaseCollection(), ref lTable);
                if (lDataManager.LastException != null)
                {
                    throw lDataManager.LastException;
                }

                foreach (DataRow lRow in lTable.Rows)
                {
                    IJobDetail job = JobScheduler.CreateJob(lRow["JobName"].ToString(), lRow["JobGroup"].ToString(), lRow["ProcessName"].ToString(), lRow["Params"].ToString(), lRow["ObjectName"].ToString(), lRow["ObjectWhere"].ToString(), lRow["UserName"].ToString());

                    DateTime? lastDate = null;
                    if (lRow["LastExecutionDate"] != DBNull.Value)
                    {
                        lastDate = (DateTime)lRow["LastExecutionDate"];
                    }

                    ITrigger trigger = JobScheduler.CreateTrigger(lRow["JobName"].ToString(), lRow["JobGroup"].ToString(), lRow["TriggerExpression"].ToString(), (DateTime)lRow["FirstExecutionDate"],
                        lastDate, Util.ConvertToBoolean(lRow["ExecuteInmediatlyAfterMisfire"]));

                    // The first failing row stops the loop and is rethrown as
                    // InvalidOperationException, so rows after it are not scheduled.
                    await mScheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error loading jobs: " + ex.Message);
            }
        }

        /// <summary>
        /// The instance name must stay ObriviaScheduler, because Start and ClearJob look the
        /// scheduler up by that name.
        /// </summary>
        public static async Task<IScheduler> CreateScheduler(string ConfConnectionString)
        {
            var properties = new NameValueCollection();

            properties.Add("quartz.scheduler.instanceName", "ObriviaScheduler");
            properties.Add("quartz.scheduler.instanceId", "instance_one");
            // JobStoreTX keeps jobs and triggers in SQL Server tables prefixed Jobs_Qrtz_, so
            // schedules outlive the process. With useProperties true, every JobDataMap value must
            // be a string, which CreateJob keeps.
            properties.Add("quartz.jobStore.type", "Quartz.Impl.AdoJobStore.JobStoreTX, Quartz");
            properties.Add("quartz.jobStore.driverDelegateType", "Quartz.Impl.AdoJobStore.SqlServerDelegate, Quartz");
            properties.Add("quartz.jobStore.useProperties", "true");
            properties.Add("quartz.jobStore.dataSource", "default");
            properties.Add("quartz.jobStore.tablePrefix", "Jobs_Qrtz_");
            // Cluster-wide locks are taken by updating rows in the lock table.
            properties.Add("quartz.jobStore.lockHandler.type", "Quartz.Impl.AdoJobStore.UpdateLockRowSemaphore, Quartz");
            properties.Add("quartz.dataSource.default.connectionString", ConfConnectionString);
            properties.Add("quartz.dataSource.default.provider", "SqlServer");
            // stj selects the System.Text.Json serializer for stored data.
            properties.Add("quartz.serializer.type", "stj");

            try
            {
                // The factory returns the scheduler unstarted; only Start calls Start on the
                // scheduler it creates.
                return await new StdSchedulerFactory(properties).GetScheduler();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static IJobDetail CreateJob(string JobName, string JobGroup, string ProcessName, string ProcessParams, string ObjectName, string ObjectWhere, string UserName)
        {
            // Stores all five values as strings under the keys ProcessJob.Execute reads. The job
            // is named by JobName and JobGroup, the key ClearJob and TriggerJob use to find it.
            return JobBuilder.Create<ProcessJob>()
                .WithIdentity(JobName, JobGroup)
                .UsingJobData("ProcessName", ProcessName)
                .UsingJobData("ProcessParams", ProcessParams)
                .UsingJobData("ObjectName", ObjectName)
                .UsingJobData("ObjectWhere", ObjectWhere)
                .UsingJobData("UserName", UserName)
                .Build();
        }

        /// <summary>
        /// The cron expression, the misfire policy, a future start date and the end date shape
        /// the trigger.
        /// </summary>
        public static ITrigger CreateTrigger(string TriggerName, string TriggerGroup, string CronExpression, DateTime startDate, object endDate,
            bool ExecuteInmediatlyAfterMisfire)
        {
                var triggerBuilder = TriggerBuilder.Create();
            
            // FireAndProceed runs one missed firing as soon as the scheduler notices the misfire
            // and then continues the schedule. DoNothing skips missed firings and waits for the
            // next cron time.
            if (ExecuteInmediatlyAfterMisfire)
            {
                triggerBuilder = triggerBuilder.WithCronSchedule(CronExpression, (x => x.WithMisfireHandlingInstructionFireAndProceed()));
            }
            else
            {
                triggerBuilder = triggerBuilder.WithCronSchedule(CronExpression, (x => x.WithMisfireHandlingInstructionDoNothing()));
            }

            // A start date in the past is not set, so the trigger starts at build time. For
            // example, a job first due yesterday runs on its schedule from now on.
            if (startDate > DateTime.Now)
            {
                triggerBuilder = triggerBuilder.StartAt(startDate);
            }

            // endDate arrives boxed and may be null or DBNull; both leave the trigger without an
            // end time.
            if (endDate != null && !(endDate is DBNull))
            {
                triggerBuilder = triggerBuilder.EndAt(Convert.ToDateTime(endDate));
            }

            return triggerBuilder.Build();
        }

        public static bool TriggerJob(EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            // The scheduler comes from CreateScheduler with the token's configuration connection
            // string. This call sits outside the try, so a failure here reaches the caller instead
            // of Ret.
            var scheduler = AsyncHelper.Sync(() => CreateScheduler(Ret.ConfToken.ConfConnString));

            string JobName = Entity["JobName"].ToString();
            string JobGroup = Entity["JobGroup"].ToString();

            try
            {
                // Lists every job key in the group and fires the first one whose name matches.
                // With no match, nothing fires and the method still reports success.
                var jobKeys = AsyncHelper.Sync(() => scheduler.GetJobKeys(Quartz.Impl.Matchers.GroupMatcher<JobKey>.GroupEquals(JobGroup)));

                foreach (var jobKey in jobKeys)
                {
                    if (jobKey.Name == JobName)
                    {
                        scheduler.TriggerJob(jobKey);
                        break;
                    }
                }

                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
    }
}
