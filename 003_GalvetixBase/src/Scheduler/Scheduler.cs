/*
 * Wraps the process-wide default Quartz scheduler in static helpers that start, stop, clear, pause
 * and schedule jobs. Each helper fetches the scheduler from StdSchedulerFactory on every call and
 * rethrows any failure as an AppException, with the original exception inside it. SchedulerJobBase
 * carries a job's state through scheduling. When a job is added, its public property values are
 * serialized into JSON strings in the job's data map. When Quartz fires the job, it builds a fresh
 * instance, reads those strings back into the properties and then runs the subclass's
 * ExecuteInternal.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Galvetix.Base.Exceptions;
using Galvetix.Base.Utils;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;

// ReSharper disable CSharpWarnings::CS1574
// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Scheduler
{
    public class Scheduler
    {
        #region Base Operations

        public static async Task Start()
        {
            try
            {
                var sched = await StdSchedulerFactory.GetDefaultScheduler();
                await sched.Start();
            }
            catch (Exception e)
            {
                throw new AppException("Failed to initialize Quartz", e);
            }
        }

        public static async Task Close()
        {
            try
            {
                var sched = await StdSchedulerFactory.GetDefaultScheduler();
                // Shutdown is called only on a scheduler that was started; a scheduler never
                // started is left as it is.
                if (sched.IsStarted)
                    await sched.Shutdown();
            }
            catch (Exception e)
            {
                throw new AppException("Failed to close Quartz", e);
            }
        }

        public static async Task Clear()
        {
            try
            {
                var sched = await StdSchedulerFactory.GetDefaultScheduler();
                // Clear deletes every job, trigger and calendar in all groups, but the scheduler
                // keeps running.
                await sched.Clear();
            }
            catch (Exception e)
            {
                throw new AppException("Failed to clear Quartz", e);
            }
        }

        public static async Task ClearByTriggerGroup(string groupName)
        {
            try
            {
                var scheduler = await StdSchedulerFactory.GetDefaultScheduler();

                // GroupEquals matches the job group name exactly, so "main" leaves jobs in
                // "mainGroup" alone. AddJob gives job and trigger one group name, and DeleteJob removes
                // a job's triggers with it.
                var matcher = GroupMatcher<JobKey>.GroupEquals(groupName);
                var jobKeys = await scheduler.GetJobKeys(matcher);

                // A group with no jobs ends the call without error.
                if (jobKeys.IsNullOrEmpty())
                    return;

                foreach (var jobKey in jobKeys)
                {
                    if (jobKey == null)
                        continue;

                    await scheduler.DeleteJob(jobKey);
                }
            }
            catch (Exception e)
            {
                throw new AppException("Failed to clear Quartz", e);
            }
        }

        public static async Task PauseAll()
        {
            try
            {
                var sched = await StdSchedulerFactory.GetDefaultScheduler();
                // Pauses and resumes act on all trigger groups at once; there is no per-group
                // variant here.
                await sched.PauseAll();
            }
            catch (Exception e)
            {
                throw new AppException("Failed to pause all Quartz", e);
            }
        }

        public static async Task ResumeAll()
        {
            try
            {
                var sched = await StdSchedulerFactory.GetDefaultScheduler();
                await sched.ResumeAll();
            }
            catch (Exception e)
            {
                throw new AppException("Failed to resume all Quartz", e);
            }
        }

        #endregion

        #region Adding One-Time Jobs

        /// <summary>
        /// Schedules a single run at startDate. The passed instance is never executed itself; only
        /// its serialized property values go to Quartz, and the new() constraint lets Quartz
        /// construct a fresh T when the trigger fires.
        /// </summary>
        public static async Task AddJob<T>(T job, DateTime startDate, string jobGroup = "mainGroup") where T : SchedulerJobBase, new()
        {
            try
            {
                var scheduler = await StdSchedulerFactory.GetDefaultScheduler();

                // One new GUID names both the trigger and the job inside jobGroup, so every call
                // adds a distinct job, and ClearByTriggerGroup finds it through the shared group
                // name.
                var guid = Guid.NewGuid().ToString();

                // Build Trigger
                var trigger = TriggerBuilder.Create()
                    .WithIdentity(guid, jobGroup)
                    .StartAt(startDate)
                    .Build();

                // Build JobDetail
                var jobDetail = JobBuilder.Create<T>()
                    .UsingJobData(job.BuildJobDataMap())
                    .WithIdentity(guid, jobGroup)
                    .Build();

                // Schedule
                await scheduler.ScheduleJob(jobDetail, trigger);
            }
            catch (Exception e)
            {
                throw new AppException("Failed to add Quartz job", e);
            }
        }

        #endregion

        #region Adding Repeating Jobs

        /// <summary>
        /// Same as the one-time overload, but the trigger repeats every intervalSeconds from
        /// startDate until the job is deleted; for example, 60 fires at startDate, one minute
        /// later, two minutes later and so on.
        /// </summary>
        public static async Task AddJob<T>(T job, DateTime startDate, int intervalSeconds, string jobGroup = "mainGroup") where T : SchedulerJobBase, new()
        {
            try
            {
                var scheduler = await StdSchedulerFactory.GetDefaultScheduler();

                var guid = Guid.NewGuid().ToString();

                // Build Trigger
                var trigger = TriggerBuilder.Create()
                    .WithIdentity(guid, jobGroup)
                    .StartAt(startDate)
                    .WithSimpleSchedule(x => x
                        .WithIntervalInSeconds(intervalSeconds)
                        .RepeatForever())
                    .Build();

                // Build JobDetail
                var jobDetail = JobBuilder.Create<T>()
                    .UsingJobData(job.BuildJobDataMap())
                    .WithIdentity(guid, jobGroup)
                    .Build();

                // Schedule
                await scheduler.ScheduleJob(jobDetail, trigger);
            }
            catch (Exception e)
            {
                throw new AppException("Failed to add Quartz job", e);
            }
        }

        #endregion
    }

    /// <summary>
    /// Subclasses declare their inputs as public properties and override ExecuteInternal. They need
    /// a public parameterless constructor because AddJob requires new() and Quartz creates the
    /// instances itself.
    /// </summary>
    public class SchedulerJobBase : IJob
    {
        #region Properties

        /// <summary>
        /// Shared by all instances and set in the constructor, so it is in place before
        /// BuildJobDataMap or Execute runs on any instance.
        /// </summary>
        private static Newtonsoft.Json.JsonSerializerSettings _jsonSettings;

        #endregion

        #region Constructor

        public SchedulerJobBase()
        {
            // TypeNameHandling.Auto writes a type name into the JSON only when a value's runtime
            // type differs from the property's declared type, so a property declared as a base
            // type reads back as the derived type; the Simple format leaves the assembly version
            // out of that name.
            _jsonSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Work to be done
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {
            // Only JobExecutionException is swallowed; any other exception from reading the data
            // or from ExecuteInternal leaves Execute and reaches Quartz.
            try
            {
                // MergedJobDataMap combines job and trigger data; in this code only the job
                // carries data, written by BuildJobDataMap.
                ReadFromJobDataMap(context.MergedJobDataMap);

                // Runs after the properties are restored, so the override sees the values the job
                // had when it was scheduled.
                ExecuteInternal();
            }
            catch (JobExecutionException)
            {
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Override to do the job
        /// </summary>
        protected virtual void ExecuteInternal()
        {
            // A subclass that does not override this makes every run throw NotSupportedException,
            // which Execute does not catch.
            throw new NotSupportedException("ExecuteInternal must be overridden to do the job");
        }

        /// <summary>
        /// Builds JobDataMap with the serialized property values of the job
        /// </summary>
        /// <returns></returns>
        public JobDataMap BuildJobDataMap()
        {
            var jbMap = new JobDataMap();

            // GetProperties returns the public properties, static ones included, and each becomes
            // an entry keyed by its name; for example, an int property Count holding 5 is stored
            // as "Count" mapped to "5", and a null value as "null".
            foreach (var pInfo in GetType().GetProperties())
            {
                var value = GetPropertyValue(pInfo);
                jbMap.Add(pInfo.Name, value);
            }

            return jbMap;
        }

        /// <summary>
        /// Reads the data stored in the job data map and deserializes it.
        /// </summary>
        /// <param name="data"></param>
        private void ReadFromJobDataMap(JobDataMap data)
        {
            var properties = GetType().GetProperties();

            foreach (var key in data.Keys)
            {
                var property = properties.SingleOrDefault(x => x.Name == key);
                if (property != null)
                {
                    // Values are read back as strings, matching the JSON text BuildJobDataMap
                    // stored; keys with no property of that name are ignored.
                    SetPropertyValue(property, data.GetString(key));
                }

            }
        }

        private string GetPropertyValue(System.Reflection.PropertyInfo property)
        {
            var objValue = property.GetValue(this, null);
            return JsonConvert.SerializeObject(objValue, Formatting.None, _jsonSettings);
        }

        private void SetPropertyValue(System.Reflection.PropertyInfo property, string value)
        {
            // Deserializes to the property's declared type, so the text "5" becomes the int 5 for
            // an int property.
            var savedValue = JsonConvert.DeserializeObject(value, property.PropertyType, _jsonSettings);
            property.SetValue(this, savedValue, null);
        }

        #endregion
    }
}
