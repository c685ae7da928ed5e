/*
 * Tracks one user's pass through a sequence of job tasks, timing the job as a whole and each task
 * separately. Each Job takes the next value of a counter shared by all instances as its
 * transaction id. Assigning a different Task closes the current task into a history record with
 * its status and duration, then starts timing the new task, so the task still in progress never
 * appears in the history. XmlSerialize reports the job duration, the history and the id, and the
 * duration is only filled once StopJobTimer has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public class Job
    {
        /// <summary>
        /// Shared by every Job instance and guarded by transactionIdLock; the first Job created in
        /// the process gets id 1, the next gets 2, and so on.
        /// </summary>
        private static int globalTransactionId = 0;
        private static object transactionIdLock = new object();

        private BlackBerryUser user;

        // Context data used to track individual job.
        private int transactionId;
        private DateTime jobStartTime;
        private DateTime jobEndTime;
        private double jobDuration;

        private JobTask task;
        private JobTaskStatus taskStatus;
        private DateTime taskTimeOut;
        private DateTime taskStartTime;
        private DateTime taskEndTime;
        private double taskDuration;

        // History record 
        private List<JobHistoryRecord> jobHistory;

        public Job(BlackBerryUser user, JobTask task)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "BlackBerryUser cannot be null");
            }

            // The increment and the read happen under one lock; without it two constructors on
            // different threads could both increment before either reads, and both would get the
            // same id.
            lock (transactionIdLock)
            {
                globalTransactionId++;
                transactionId = globalTransactionId;
            }

            // Store user
            this.user = user;
            this.jobStartTime = DateTime.Now;
            Log.Debug("{{{0}}} Starting JOB at {1}", user.Email, jobStartTime.ToString());

            // Set initial task
            this.task = task;
            this.taskStatus = JobTaskStatus.NotStarted;
            this.taskStartTime = DateTime.Now;
            Log.Debug("{{{0}}} Starting TASK: {1} at {2}", user.Email, task.ToString(), taskStartTime.ToString());

            // Setup blank job history
            this.jobHistory = new List<JobHistoryRecord>();
        }

        /// <summary>
        /// Writes a jobInfo fragment with no XML declaration: jobDuration first, then one job
        /// element per history record, then id. Record times come from ToLongTimeString, so they
        /// carry only the time of day in the current culture, while durations use the invariant
        /// culture.
        /// </summary>
        public string XmlSerialize()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings itemWriterSettings = new XmlWriterSettings();
            itemWriterSettings.OmitXmlDeclaration = true;

            XmlWriter xw = XmlWriter.Create(sb, itemWriterSettings);

            xw.WriteStartElement("jobInfo");
            xw.WriteElementString("jobDuration", jobDuration.ToString(CultureInfo.InvariantCulture));

            xw.WriteStartElement("jobHistory");

            foreach (JobHistoryRecord jr in jobHistory)
            {
                xw.WriteStartElement("job");
                xw.WriteElementString("task", jr.Task.ToString());
                xw.WriteElementString("status", jr.Status.ToString());
                xw.WriteElementString("startTime", jr.StartTime.ToLongTimeString());
                xw.WriteElementString("endTime", jr.EndTime.ToLongTimeString());
                xw.WriteElementString("taskDuration", jr.Duration.ToString(CultureInfo.InvariantCulture));
                xw.WriteEndElement();
            }

            xw.WriteEndElement();

            xw.WriteElementString("id", this.transactionId.ToString(CultureInfo.InvariantCulture));

            xw.WriteEndElement();

            // Closing the writer flushes its buffered output into sb; reading sb before this point
            // could return an incomplete fragment.
            xw.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Returns the first matching record, so if a task was entered twice only its earliest run
        /// is found; returns null for a task that never finished, including the one still current.
        /// </summary>
        public JobHistoryRecord GetJobHistoryRecord(JobTask task)
        {
            foreach (JobHistoryRecord history in jobHistory)
            {
                if (history.Task == task)
                {
                    return history;
                }
            }

            return null;
        }

        /// <summary>
        /// Each record's text is followed by "; ", and an empty history gives the empty string.
        /// </summary>
        public string DumpJobHistory()
        {
            string dump = string.Empty;

            foreach (JobHistoryRecord history in jobHistory)
            {
                dump += history.ToString() + "; ";
            }

            return dump;
        }

        public void StopJobTimer()
        {
            this.jobEndTime = DateTime.Now;
            Log.Debug("{{{0}}} Ending JOB at {1}", user.Email, jobEndTime.ToString());

            // Calculate how long the last task took to complete
            TimeSpan interval = jobEndTime.Subtract(this.jobStartTime);
            // Stores seconds rounded to two decimals; for example, an interval of 83.456 s is
            // stored as 83.46.
            this.jobDuration = Math.Round(interval.TotalSeconds, 2);
        }

        public int TransactionId
        {
            get { return transactionId; }
        }

        public BlackBerryUser User
        {
            get { return this.user; }
        }

        public JobTask Task
        {
            get { return task; }
            set
            {
                // Assigning the task that is already current does nothing, so its status and start
                // time survive and no history record is added.
                if (task != value)
                {
                    // Calculate duration of the task and add information to history
                    this.taskEndTime = DateTime.Now;
                    Log.Debug("{{{0}}} Ending TASK: {1} at {2}", user.Email, task.ToString(), taskEndTime.ToString());

                    // Calculate how long the last task took to complete
                    TimeSpan interval = taskEndTime.Subtract(this.taskStartTime);
                    this.taskDuration = Math.Round(interval.TotalSeconds, 2);

                    // Add task information to the history
                    jobHistory.Add(new JobHistoryRecord(this.task, this.taskStatus, this.taskStartTime, this.taskEndTime, 
                        this.taskDuration));

                    // Set task state for new task
                    task = value;
                    // The new task always starts as NotStarted with a fresh start time; the
                    // outgoing task's last status was already saved in the record added above.
                    taskStatus = JobTaskStatus.NotStarted;
                    this.taskStartTime = DateTime.Now;
                    this.taskEndTime = DateTime.MinValue;
                    this.taskDuration = 0;
                }
            }
        }

        public JobTaskStatus TaskStatus
        {
            get { return taskStatus; }
            set { taskStatus = value; }
        }

        public JobHistoryRecord this[JobTask task]
        {
            get { return this.GetJobHistoryRecord(task); }
        }

        public Collection<JobHistoryRecord> JobHistory
        {
            // The returned collection wraps the internal list rather than copying it, so changes
            // made through it also change this job's history.
            get { return new Collection<JobHistoryRecord>(this.jobHistory); }
        }

        /// <summary>
        /// The setter stores an absolute deadline of now plus the given seconds. The getter returns
        /// the whole seconds left, truncated, or 0 once the deadline has passed; for example, set
        /// to 30 and read 10.6 s later, it returns 19. Before any set the deadline is
        /// DateTime.MinValue, so the getter returns 0.
        /// </summary>
        public int TaskTimeout
        {
            get 
            { 
                if (DateTime.Now > taskTimeOut)
                {
                    return 0;
                }

                return (int)(taskTimeOut - DateTime.Now).TotalSeconds;
            }

            set
            {
                DateTime now = DateTime.Now;
                this.taskTimeOut = now.AddSeconds(value);
            }
        }
    }
}
