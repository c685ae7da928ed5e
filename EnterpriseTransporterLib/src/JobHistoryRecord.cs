using System;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Represents a history entry/summary for a migration job task
    /// </summary>
    public class JobHistoryRecord
    {
        /// <summary>
        /// Assigned only in the constructor and exposed through getters alone.
        /// </summary>
        private JobTask task;
        private JobTaskStatus status;

        private DateTime startTime;
        private DateTime endTime;
        /// <summary>
        /// Stored as the caller passes it, never computed from startTime and endTime, so the two
        /// can disagree.
        /// </summary>
        private double duration;

        /// <summary>
        /// Constructor function
        /// </summary>
        /// <param name="task">Task executed</param>
        /// <param name="status">Task status</param>
        /// <param name="startTime">Task start time</param>
        /// <param name="endTime">Task end time</param>
        /// <param name="duration">Task duration</param>
        public JobHistoryRecord(JobTask task, JobTaskStatus status, DateTime startTime, DateTime endTime, double duration)
        {
            this.task = task;
            this.status = status;
            this.startTime = startTime;
            this.endTime = endTime;
            this.duration = duration;
        }

        public override string ToString()
        {
            // Only the time of day is printed, in the current culture, so a task running past
            // midnight shows an end earlier than its start. A null task throws here, since the
            // constructor accepts it unchecked.
            return task.ToString() + ": " + status.ToString() +
                   " (Start: " + startTime.ToLongTimeString() + " - " +
                   "End: " + endTime.ToLongTimeString() + " " +
                   "Duration: " + duration + ")";
        }

        /// <summary>
        /// Task getter
        /// </summary>
        public JobTask Task
        {
            get { return task; }
        }

        /// <summary>
        /// Status getter
        /// </summary>
        public JobTaskStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Start time getter
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
        }

        /// <summary>
        /// End time getter
        /// </summary>
        public DateTime EndTime
        {
            get { return endTime; }
        }

        /// <summary>
        /// Duration getter
        /// </summary>
        public double Duration
        {
            get { return duration; }
        }

    }
}
