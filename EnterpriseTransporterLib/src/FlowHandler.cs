/*
 * Moves each user's migration through a chain of tasks. A worker takes a job from this handler's
 * queue, SetNextJobTask picks the next task, and ForwardJob hands the job to the handler
 * registered for that task in Handlers. Start queues one Start job per preloaded user from the
 * hopper. When a job finishes, CompleteJob records the user's outcome, saves it to the manifest
 * and pulls the next user. The workers share JobCounts and QueuedJobs, which show when nothing is
 * left so shutdown can be requested. Abort and RequestToStop set the aborted and hardshutdown
 * flags, which this flow checks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics;
using Microsoft.Win32;
using Enterprise.Brk.AdminWsProxy;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    class FlowHandler : Handler
    {
        /// <summary>
        /// Chains to the two-argument constructor with no parent handler.
        /// </summary>
        public FlowHandler(int workerCount) 
            : this(workerCount, null)
        {

        }

        public FlowHandler(int workerCount, Handler parentHandler)
            : base(workerCount, parentHandler)
        {
            Log.Debug("FlowHandler Conctrete Overloaded Constructor");
            // The hopper supplies the preloaded users for Start and one further user per completed
            // job in CompleteJob.
            hopper = new Hopper();
            Log.Debug("Instantiated FlowHandler with {0} worker threads", workerCount);
        }

        /// <summary>
        /// Subscribers receive a user each time CompleteJob finishes one. They receive null
        /// whenever UpdateActiveJobsCount recalculates ActiveJobs.
        /// </summary>
        public event NotifyDelegate NotifyEvent
        {
            add
            {
                notifyEvent += value;
            }
            remove
            {
                notifyEvent -= value;
            }
        }
        private event NotifyDelegate notifyEvent;
        private Hopper hopper;
        /// <summary>
        /// Last total computed by UpdateActiveJobsCount; read through ActiveJobs.
        /// </summary>
        private int activeJobs;
        private IManifestModel manifestModel;
        /// <summary>
        /// Keeps Shutdown from setting the controller's event more than once.
        /// </summary>
        private bool shutdownHasBeenCalled = false;
        /// <summary>
        /// Set by Abort. It stops CompleteJob from pulling further users, while jobs already in
        /// flight still finish.
        /// </summary>
        private bool aborted = false;
        private BlackBerryUser nextUser = null;
        /// <summary>
        /// Set by RequestToStop. It sends every job straight to Complete and makes CompleteJob
        /// leave the user's state untouched.
        /// </summary>
        private bool hardshutdown = false;
        private bool skipDominoBBSDReplication;
        private bool executeMode = false;
        private bool destHasBASInstalled = false;
        private EmailSender emailSender;
        /// <summary>
        /// Static, so one failure to set up or send mail turns off sending for every FlowHandler in
        /// the process.
        /// </summary>
        private static bool sendEmailFailed = false;

        /// <summary>
        /// Must run before jobs are processed: SetNextJobTask and CompleteJob read the manifest
        /// options, and CompleteJob writes users back through it.
        /// </summary>
        public void SetManifest(IManifestModel manifestModel)
        {
            this.manifestModel = manifestModel;
            hopper.SetManifest(manifestModel);
        }

        /// <summary>
        /// Queues a Start job per preloaded user and links each job to its user. With no users it
        /// requests shutdown and returns before the flags below are reset.
        /// </summary>
        public override void Start()
        {
            base.Start();
            List<BlackBerryUser> preLoadedUsers;
            preLoadedUsers = hopper.GetPreLoadedUsers();
            if (preLoadedUsers != null && preLoadedUsers.Count > 0)
            {
                foreach (BlackBerryUser user in preLoadedUsers)
                {
                    Job job = new Job(user, JobTask.Start);
                    AddJob(job);
                    user.Job = job;
                }
            }
            else
            {
                Log.ConsoleError("No users found in manifest, shutting down");
                this.Shutdown();
                return;
            }

            // Clears stop flags and the shutdown event left from any earlier run.
            aborted = false;
            hardshutdown = false;
            ShutdownEvent.Reset();
            shutdownHasBeenCalled = false;
        }

        /// <summary>
        /// Raises the event only when a subscriber is attached; user is null for count-only
        /// updates.
        /// </summary>
        public void Notify(BlackBerryUser user)
        {
            if (notifyEvent != null)
            {
                notifyEvent(user);
            }
        }

        /// <summary>
        /// Each worker thread blocks on WaitLock until JobQueue has work, takes one job, and either
        /// advances it or treats a null job as the stop signal. paramArray holds the thread's index
        /// at position 0.
        /// </summary>
        protected override void DoWork(System.Object paramArray)
        {
            int threadIndex = (int)((Object[])paramArray)[0];
            while (true)
            {
                Job job;
                lock (WaitLock)
                {
                    // This is a loop rather than an if: after a pulse another worker may already
                    // have taken the job, so the count is checked again.
                    while (JobQueue.Count == 0) //wait while there's no work in the queue
                    {
                        //wait for new work to be queued
                        Log.Debug("FlowHandler: Entering Monitor.Wait()");
                        Monitor.Wait(WaitLock);
                        Log.Debug("FlowHandler: Received Pulse!");
                    }

                    job = JobQueue.Dequeue();
                }

                // Runs for the stop signal too; a null job just adds nothing to the total.
                UpdateActiveJobsCount(job);
                
                // A null job is the stop signal. The worker waits until every task handler reports
                // its queues clear, then sets ShutdownEvent and signals the controller before
                // exiting.
                if (job == null)
                {
                    foreach (JobTask jobTask in Handlers.Keys)
                    {
                        Handlers[jobTask].QueuesClear.WaitOne();
                    }
                    ShutdownEvent.Set();
                    Shutdown();
                    return;
                }

                try
                {
                    Log.Debug("{{{0}}} FlowHandler Processing job", job.User.Email);

                    //logic in the loop causes redundent dupes of JobTaskStatus.IncorrectHandler when status is not expected
                    if (job.TaskStatus == JobTaskStatus.IncorrectHandler)
                    {
                        // A job in this state is dropped here without being forwarded or
                        // completed.
                        continue;
                    }

                    SetNextJobTask(job);
                    ForwardJob(job);
                }
                catch (Exception e)
                {
                    // An exception ends this worker thread. It is stored under the thread's index,
                    // the event at index plus one is signalled, and ExceptionHandler is told.
                    Log.Error("FlowHandler caught exception: {0}", e.ToString());
                    HandledExceptions[threadIndex] = e;
                    HandlerEvents[threadIndex + 1].Set();
                    ExceptionHandler.NewException(this, e);
                    break;
                }
            }
        }

        /// <summary>
        /// Decides the job's next task from its current task, its TaskStatus, and the user and
        /// manifest options. It only sets job.Task (and TaskStatus for Start); ForwardJob acts on
        /// the result. Example: a valid Notes user in execute mode, with replication on, differing
        /// routing, non-bulk and non-turbo, PIN "12345" and no BAS assignments, goes Start,
        /// Validation, Replication, Disable, WaitForDisableUser, Migration, SwitchService,
        /// SetITPolicy, Deletion, Complete.
        /// </summary>
        public void SetNextJobTask(Job job)
        {
            // After RequestToStop, every job goes straight to Complete whatever its stage.
            if (hardshutdown)
            {
                job.Task = JobTask.Complete;
                return;
            }
            switch (job.Task)
            {
                // Users already marked Complete are skipped rather than migrated again.
                case JobTask.Start:
                    job.TaskStatus = JobTaskStatus.Success;
                    if (!job.User.Complete)
                    {
                        job.Task = JobTask.Validation;
                    }
                    else
                    {
                        Log.ConsoleWarning("{{{0}}} Skipping previously completed user", job.User.Email);
                        job.Task = JobTask.Complete;
                        job.User.Skipped = true;
                    }
                    break;
                case JobTask.Validation:
                    // Outside execute mode the job ends after validation, so only validation runs.
                    if (ExecuteMode == false)
                    {
                        job.Task = JobTask.Complete;
                        break;
                    }


                    // Valid users, and users with warnings when the manifest ignores warnings, go
                    // to Replication (Notes users, unless replication is skipped) or straight to
                    // Disable. The validation task's own TaskStatus is not consulted here.
                    if ((job.User.ValidationState == ValidationState.Valid)
                        || (job.User.ValidationState == ValidationState.Warnings && manifestModel.OptionIgnoreWarnings))
                    {
                        if ((job.User.MailStoreType == MailStoreType.Notes) && (SkipDominoBBSDReplication == false))
                        {
                            job.Task = JobTask.Replication;
                        }
                        else
                        {
                            job.Task = JobTask.Disable;
                        }
                        break;
                    }
                    else if (BypassWork())
                    {
                        if ((job.User.MailStoreType == MailStoreType.Notes) && (SkipDominoBBSDReplication == false))
                        {
                            job.Task = JobTask.Replication;
                        }
                        else
                        {
                            job.Task = JobTask.Disable;
                        }
                        break;
                    }
                    else
                    {
                        job.Task = JobTask.Complete; // skip migration tasks
                        break;
                    }
                // A successful or skipped replication continues to Disable. A failure ends at
                // Complete, not Rollback, unless BypassWork() is true.
                case JobTask.Replication:
                    if (job.TaskStatus == JobTaskStatus.Success || job.TaskStatus == JobTaskStatus.Skipped)
                    {
                        job.Task = JobTask.Disable;
                        break;
                    }
                    else if (BypassWork())
                    {
                        job.Task = JobTask.Disable;
                        break;
                    }
                    else
                    {
                        job.Task = JobTask.Complete;
                        break;
                    }
                // On success, two kinds of user wait for the disable first: Notes users whose
                // source and destination routing differ, and non-bulk GroupWise users with a
                // source version below Constants.Version500. Any other status goes to Rollback.
                case JobTask.Disable:
                    if (job.TaskStatus == JobTaskStatus.Success)
                    {
                        if ((job.User.SrcRoutingInfo != job.User.DestRoutingInfo)
                            && (job.User.MailStoreType == MailStoreType.Notes))
                        {
                            job.Task = JobTask.WaitForDisableUser;
                        }
                        else if ((job.User.MailStoreType == MailStoreType.GroupWise)
                            && (manifestModel.OptionBulk == false)
                            && (job.User.SrcServerVersion < Constants.Version500))
                        {
                            job.Task = JobTask.WaitForDisableUser;
                        }
                        else
                        {
                            job.Task = JobTask.Migration;
                        }
                    }
                    else
                    {
                        job.Task = JobTask.Rollback;
                    }
                    break;
                // Bulk runs end here, after BAS assignments when the destination has BAS and the
                // user has assignments. Otherwise, turbo runs and users with an empty or "0" PIN
                // bypass SwitchService and head for Deletion, with BAS assignments first when they
                // apply. A failure goes to Rollback.
                case JobTask.Migration:
                    if (job.TaskStatus == JobTaskStatus.Success)
                    {
                        if (manifestModel.OptionBulk)
                        {
                            if (DestHasBASInstalled && job.User.HasAssignments)
                            {
                                job.Task = JobTask.BasAssignments;
                            }
                            else
                            {
                                job.Task = JobTask.Complete;
                            }
                        }
                        else
                        {
                            // if this is a PINless user, or a turbo, deletion is required so skip switchService
                            if (manifestModel.OptionTurbo || job.User.Pin == "0" || String.IsNullOrEmpty(job.User.Pin))
                            {
                                if (DestHasBASInstalled && job.User.HasAssignments)
                                {
                                    job.Task = JobTask.BasAssignments;
                                }
                                else
                                {
                                    job.Task = JobTask.Deletion;
                                }
                            }
                            else
                            {
                                job.Task = JobTask.SwitchService;
                            }
                        }
                    }
                    else
                    {
                        job.Task = JobTask.Rollback;
                    }
                    break;
                // Only Failed triggers Rollback; any other status carries on. Users whose routing
                // is unchanged wait for startup before SetITPolicy.
                case JobTask.SwitchService:
                    if (job.TaskStatus == JobTaskStatus.Failed)
                    {
                        job.Task = JobTask.Rollback;
                    }
                    else if (DestHasBASInstalled && job.User.HasAssignments)
                    {
                        job.Task = JobTask.BasAssignments;
                    }
                    else if (job.User.SrcRoutingInfo == job.User.DestRoutingInfo)
                    {
                        job.Task = JobTask.WaitForStartupUser;
                    }
                    else
                    {
                        job.Task = JobTask.SetITPolicy;
                    }
                    break;
                // Routes by run mode and routing only; this task's own status is not checked.
                case JobTask.BasAssignments:
                    if (manifestModel.OptionBulk)
                    {
                        job.Task = JobTask.Complete;
                    }
                    else if (manifestModel.OptionTurbo)
                    {
                        job.Task = JobTask.Deletion;
                    }
                    else if (job.User.SrcRoutingInfo == job.User.DestRoutingInfo)
                    {
                        job.Task = JobTask.WaitForStartupUser;
                    }
                    else
                    {
                        job.Task = JobTask.SetITPolicy;
                    }
                    break;
                case JobTask.SetITPolicy:
                    job.Task = JobTask.Deletion;
                    break;
                // Each wait task continues to the task it was placed before.
                case JobTask.WaitForStartupUser:
                    job.Task = JobTask.SetITPolicy;
                    break;
                case JobTask.WaitForDisableUser:
                    job.Task = JobTask.Migration;
                    break;
                // Rollback and Deletion are final steps; CompleteJob then decides the user's
                // state.
                case JobTask.Rollback:
                    job.Task = JobTask.Complete;
                    break;
                case JobTask.Deletion:
                    job.Task = JobTask.Complete;
                    break;
                default:
                    Log.Error("Invalid job task type: {0}", job.Task.ToString());
                    // The exception reaches DoWork, whose catch ends the worker thread.
                    throw new ArgumentOutOfRangeException("job", "Unknown JobTask type");
            }
        }

        /// <summary>
        /// Complete jobs are finished on this thread. Other jobs go to their task's handler and are
        /// counted in JobCounts, which UpdateActiveJobsCount and QueuesEmpty read.
        /// </summary>
        internal void ForwardJob(Job job)
        {
            if (job.Task == JobTask.Complete)
            {
                CompleteJob(job);
            }
            else
            {
                try
                {
                    Handlers[job.Task].AddJob(job);
                    lock (JobCounts)
                    {
                        JobCounts[job.Task] += 1;
                    }
                }
                catch (KeyNotFoundException)
                {
                    // With no handler for the task, the job is marked Failed and requeued here, so
                    // SetNextJobTask routes it as a failure. For example, a Replication job with
                    // no handler ends at Complete unless BypassWork() is true.
                    Log.Error("No handler found for {0} task", job.Task.ToString());
                    job.TaskStatus = JobTaskStatus.Failed;
                    AddJob(job);
                }
            }
        }

        /// <summary>
        /// Records the user's outcome, saves it to the manifest, notifies subscribers, then starts
        /// the next user's job or requests shutdown. The state is only recalculated in execute
        /// mode, for users not already complete, and without a hard stop.
        /// </summary>
        internal void CompleteJob(Job job)
        {
            Log.ConsoleInfo("{{{0}}} Completing job TransId={1}", job.User.Email, job.TransactionId);

            if ((ExecuteMode == true) && (job.User.Complete == false) && (hardshutdown == false))
            {
                // The presence of a Migration entry in the job separates users who reached
                // migration from those stopped earlier.
                if (job[JobTask.Migration] != null)
                {
                    // reset the state details to blank for next use and fill it with all task status' that are pending, skipped or failed
                    job.User.StateDetails = String.Empty;

                    if (job[JobTask.Migration].Status == JobTaskStatus.Success)
                    {
                        bool migrationWarnings = false;
                        bool pendingState = false; // used for waiting for a user to be disabled in dest
                        
                        // Each history entry that is neither Success nor Skipped is appended to
                        // StateDetails. Pending entries mark the user pending; all others mark
                        // warnings. Example: Disable Success, WaitForDisableUser Pending and
                        // Migration Success add one entry and give MigrationCompletePending.
                        foreach (JobHistoryRecord jobHistoryRecord in job.JobHistory)
                        {
                            if (jobHistoryRecord.Status != JobTaskStatus.Success && jobHistoryRecord.Status != JobTaskStatus.Skipped)
                            {
                                if (jobHistoryRecord.Status == JobTaskStatus.Pending) { pendingState = true; }
                                else { migrationWarnings = true; }
                                job.User.StateDetails += jobHistoryRecord.ToString() + "; ";
                            }
                        }

                        // A Rollback entry means a step after the successful migration failed, so
                        // the user is marked failed and left incomplete.
                        if (job[JobTask.Rollback] != null)
                        {
                            job.User.State = BlackBerryUserStatus.MigrationFailed;
                            job.User.Complete = false;
                        }
                        else
                        {
                            // Mail is only tried for users not rolled back, and only until the
                            // first failed send sets the static flag and suppresses it for all
                            // later users. This needs SetupEmail to have created emailSender.
                            if (EmailSender.SendEmailEnabled && !sendEmailFailed && !emailSender.SendEmail(job.User))
                            {
                                sendEmailFailed = true;
                            }

                            // Warnings outrank pending when both occur.
                            if (migrationWarnings)
                            {
                                job.User.State = BlackBerryUserStatus.MigrationCompleteWarnings;
                                job.User.Complete = true;
                            }
                            else if (pendingState) // used for waiting for a user to be disabled in dest
                            {
                                job.User.State = BlackBerryUserStatus.MigrationCompletePending;
                                job.User.Complete = true;
                            }
                            else
                            {
                                job.User.State = BlackBerryUserStatus.MigrationCompleteSuccess;
                                job.User.Complete = true;
                            }
                            
                        }
                    }
                    else
                    {
                        job.User.State = BlackBerryUserStatus.MigrationFailed;
                        job.User.Complete = false;
                        job.User.StateDetails = job.DumpJobHistory();
                    }
                }
                else if (job.User.ValidationState == ValidationState.Invalid
                    || (job.User.ValidationState == ValidationState.Warnings && manifestModel.OptionIgnoreWarnings == false))
                {
                    // Users held back by validation get a skipped state, and Complete is left as
                    // it was.
                    job.User.State = BlackBerryUserStatus.MigrationSkippedDueToValidationFailure;
                }
                else
                {
                    // At this point the only task that has been added and left in a failed state is the validation task
                    job.User.State = BlackBerryUserStatus.MigrationFailed;
                    job.User.Complete = false;
                    job.User.StateDetails = job.DumpJobHistory();
                }
            }

            // The steps below run for every job, including ones whose state was not recalculated.
            job.StopJobTimer();

            manifestModel.UpdateUser(job.User);
            Notify(job.User);

            // No new users start after Abort or a hard stop.
            if (!aborted && !hardshutdown)
            {
                nextUser = hopper.GetNextUser(job.User);
            }
            else
            {
                nextUser = null;
            }

            if (nextUser != null)
            {
                Job newJob = new Job(nextUser, JobTask.Start);
                nextUser.Job = newJob;
                AddJob(newJob);
            }
            else
            {
                // If the hopper returns no user but still holds some, the flow keeps running so a
                // later completion can pull them. Shutdown is requested only once no job is
                // counted or queued.
                if (hopper.Count == 0 || aborted || hardshutdown)
                {
                    if (QueuesEmpty())
                    {
                        Shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// Active users run to completion; only the pulling of new users stops.
        /// </summary>
        public void Abort()
        {
            Log.ConsoleWarning("Abort command has been issued. Completing active users.");
            aborted = true;
            nextUser = null;
        }

        /// <summary>
        /// Signals the controller once, however many workers or completions reach this.
        /// </summary>
        private void Shutdown()
        {
            if (!shutdownHasBeenCalled)
            {
                UmtController.ShutdownEvent.Set();
                shutdownHasBeenCalled = true;
            }
        }

        /// <summary>
        /// Sums the per-task counts, the queued jobs and the job just taken. Example: JobCounts
        /// {Disable: 1, Migration: 2}, QueuedJobs 3 and a non-null job give 7. Notify(null) then
        /// tells subscribers the count changed.
        /// </summary>
        private void UpdateActiveJobsCount(Job job)
        {
            int jobs = 0;
            lock (JobCounts)
            {
                foreach (int count in JobCounts.Values)
                {
                    jobs += count;
                }
            }
            jobs += QueuedJobs;
            if (job != null)
            {
                jobs++;
            }
            activeJobs = jobs;
            Notify(null);
        }

        /// <summary>
        /// True when the per-task counts and QueuedJobs both total zero or less.
        /// </summary>
        private bool QueuesEmpty()
        {
            int remaining = 0;
            lock (JobCounts)
            {
                foreach (JobTask jt in JobCounts.Keys)
                {
                    remaining += JobCounts[jt];
                }
            }
            if (remaining <= 0 && QueuedJobs <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes effect the next time a job passes through SetNextJobTask or CompleteJob.
        /// </summary>
        public void RequestToStop()
        {
            hardshutdown = true;
        }

        /// <summary>
        /// When sending is enabled, this must run before any job completes, because CompleteJob
        /// calls emailSender. A failed setup turns off sending through the static flag.
        /// </summary>
        public void SetupEmail()
        {
            if (EmailSender.SendEmailEnabled)
            {
                emailSender = new EmailSender();
                if (!emailSender.SetupEmail())
                {
                    sendEmailFailed = true;
                }
            }
        }

        #region Simple Getters and Setters
        public int ActiveJobs
        {
            get { return activeJobs; }
        }

        public bool SkipDominoBBSDReplication
        {
            get { return skipDominoBBSDReplication; }
            set { skipDominoBBSDReplication = value; }
        }

        /// <summary>
        /// Passed straight through to the hopper.
        /// </summary>
        public int MaxMovesPerServer
        {
            get { return hopper.MaxMovesPerServer; }
            set { hopper.MaxMovesPerServer = value; }
        }

        /// <summary>
        /// Also sets the static BlackBerryUser.ExecuteMode, so every user shares the mode.
        /// </summary>
        public bool ExecuteMode
        {
            get { return executeMode; }
            set { executeMode = value; BlackBerryUser.ExecuteMode = value; }
        }

        public bool DestHasBASInstalled
        {
            get { return destHasBASInstalled; }
            set { destHasBASInstalled = value; }
        }
        #endregion


        /// <summary>
        /// Handler type for NotifyEvent; user is null when only ActiveJobs changed.
        /// </summary>
        public delegate void NotifyDelegate(BlackBerryUser user);
    }
}
