using System;
using System.Collections.Generic;
using System.Threading;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// ITAdminHandler handles actions by the enterprise server on a user's destination device.
    /// </summary>
    class ITAdminHandler : Handler
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workerCount"></param>
        public ITAdminHandler(int workerCount, IDestinationDatabase destDB)
            : this(workerCount, null, destDB)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workerCount"></param>
        public ITAdminHandler(int workerCount, Handler parentHandler, IDestinationDatabase destDB)
            : base(workerCount, parentHandler)
        {
            // Only these two tasks are accepted; GetAllJobs returns any other job as
            // IncorrectHandler.
            TaskTypes.Add(JobTask.SwitchService);
            TaskTypes.Add(JobTask.SetITPolicy);
            destinationDb = destDB;
        }
        
        /// <summary>
        /// Starts the ITAdminHandler workers to handle jobs in the queue.
        /// </summary>
        public override void Start()
        {
            base.Start();
            Log.Debug("ITAdminHandler using switchServiceDetectTimeout value of {0} seconds", SwitchServiceDetectTimeout);
            Log.Debug("ITAdminHandler using switchServiceStatusTimeout value of {0} seconds", SwitchServiceStatusTimeout);
            Log.Debug("ITAdminHandler using policyDetectTimeout value of {0} seconds", PolicyDetectTimeout);
            Log.Debug("ITAdminHandler using policyStatusTimeout value of {0} seconds", PolicyStatusTimeout);
            // The id is taken once per start and becomes the baseline for every cache rebuild in
            // DoWork.
            topITAdminQueueId = destinationDb.GetMaxITAdminQueueId();
        }

        /// <summary>
        /// Called by each worker thread after it is instantiated.
        /// Only returns on suspend or shutdown.
        /// </summary>
        /// <param name="parameters"></param>
        protected override void DoWork(Object parameters)
        {
            // This is the worker's slot, used to report its exception in HandledExceptions and
            // HandlerEvents.
            int index = (int)((object[])parameters)[0];
            while (!stopFlag)
            {
                // The count is checked again after each wake, because another worker may have
                // drained the queue through GetAllJobs first.
                lock (WaitLock)
                {
                    //wait for notify.
                    while (JobQueue.Count == 0)
                    {
                        Monitor.Wait(WaitLock);      //releases WaitLock then blocks until signaled
                    }
                }

                // The lock is released before the long polling loop, so producers and other
                // workers can reach the queue meanwhile.
                try
                {
                    //this call must be synchronized, because we don't want two threads getting the same Job.
                    GetAllJobs();  //get all jobs if user is in out of pending tasks

                    int i = 0;

                    // Jobs that arrive during polling join through the GetAllJobs call at the end
                    // of each pass. Each pass takes about 5 s, so 6 cycles are about 30 s.
                    while (activeJobs.Count > 0)
                    {
                        //wait, then refresh the cached ITAdmin queue before checking the active jobs.
                        if (!hardshutdown)
                        {
                            // Skipped during hard shutdown so the remaining jobs are timed out at
                            // once instead of after another 5 s.
                            Thread.Sleep(5000);
                            destinationDb.BuildCachedITAdminQueue(topITAdminQueueId);
                        }

                        // HandleAllJobs enumerates activeJobs and only collects finished jobs in
                        // doneJobs; removal happens here because changing a List<T> inside its
                        // foreach throws InvalidOperationException.
                        HandleAllJobs(i);

                        foreach (Job job in doneJobs)
                        {
                            activeJobs.Remove(job);
                            JobDone(job);
                        }

                        doneJobs.Clear();

                        GetAllJobs();  //get all jobs if user is in out of pending tasks
                        i++;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("ITAdminHandler caught exception: {0}", ex.ToString());
                    // The event for this worker sits at index + 1, one slot past its exception.
                    HandledExceptions[index] = ex;
                    HandlerEvents[index + 1].Set();
                    ExceptionHandler.NewException(this, ex);
                    // Returning ends this worker thread; the loop does not resume after an
                    // exception.
                    return;
                }
            }

            //We're blocking the Tool.Stop method that called RequestToStop, so we won't get any new jobs
            //  and we can simply turn off our flags and let go of our thread.
            stopFlag = false;
            // Both flags are cleared before the thread exits so they do not carry into a later
            // run.
            hardshutdown = false;
        }

        /// <summary>
        /// Handles all of the active jobs in the queue.
        /// </summary>
        /// <param name="cycles">The number of cycles through the ITAdminHandler's run thread loop.</param>
        internal void HandleAllJobs(int cycles)
        {
            // Finished jobs are only added to doneJobs here, since activeJobs is being enumerated.
            foreach (Job job in activeJobs)
            {
                if (hardshutdown)
                {
                    // Hard shutdown ends every active job as Timeout without querying the
                    // database.
                    job.TaskStatus = JobTaskStatus.Timeout;
                    doneJobs.Add(job);
                }
                else if (job.Task == JobTask.SwitchService)
                {
                    // At timeout 0, a job still Started has no command yet, so SWITCH_SERVICE is
                    // queued here and the status window begins. A job already Pending is finished
                    // as Pending, not Failed.
                    if (job.TaskTimeout == 0)
                    {
                        if (job.TaskStatus == JobTaskStatus.Started)
                        {
                            //Queue the command for now, so we can control the user progress timeout within command processing, instead of the UMT tool's down-level command timeout (30s).
                            if (destinationDb.QueueSwitchService(job.User, 0, 0))
                            {
                                job.TaskStatus = JobTaskStatus.Pending;
                                job.TaskTimeout = SwitchServiceStatusTimeout;
                            }
                            else
                            {
                                job.TaskStatus = JobTaskStatus.Failed;
                                doneJobs.Add(job);
                                continue;
                            }
                        }
                        else if (job.TaskStatus == JobTaskStatus.Pending)
                        {
                            Log.ConsoleWarning("{{{0}}} SWITCH_SERVICE is still pending, device may be out of coverage", job.User.Email);

                            job.TaskStatus = JobTaskStatus.Pending;
                            doneJobs.Add(job);
                            continue;
                        }
                    }

                    // This check also runs on the pass that just queued the command.
                    int switchServiceId = destinationDb.CheckForSwitchService(job.User);
                    ITAdminCmdStatus switchServiceStatus = ITAdminCmdStatus.Unknown;

                    // 0 means no SWITCH_SERVICE entry, so the status stays Unknown and the job
                    // keeps waiting.
                    if (switchServiceId != 0)
                    {
                        if (job.TaskStatus == JobTaskStatus.Started)
                        {
                            // The first time a command is found, the job moves from the detect
                            // window to the status window.
                            job.TaskStatus = JobTaskStatus.Pending;
                            job.TaskTimeout = SwitchServiceStatusTimeout;
                        }

                        switchServiceStatus = destinationDb.MonitorITAdminCommand(switchServiceId, job.User.Email);

                        if (switchServiceStatus == ITAdminCmdStatus.RequestSuccess)
                        {
                            Log.ConsoleInfo("{{{0}}} SWITCH_SERVICE is successful", job.User.Email);

                            // After a successful switch, an existing UPDATE_SERVICE_DATA takes the
                            // place of the user's SET_IT_POLICY.
                            if (destinationDb.CheckForUpdateServiceData(job.User) > 0)
                            {
                                destinationDb.DeleteSetITPolicyForUser(job.User.DestUserConfigId, job.User.Email);
                                destinationDb.QueueUpdateServiceData(job.User);
                            }

                            job.TaskStatus = JobTaskStatus.Success;

                            doneJobs.Add(job);
                        }
                        else if (switchServiceStatus == ITAdminCmdStatus.RequestError)
                        {
                            Log.ConsoleError("{{{0}}} SWITCH_SERVICE failed", job.User.Email);

                            job.TaskStatus = JobTaskStatus.Failed;

                            doneJobs.Add(job);
                        }
                    }

                    // With the 5 s poll this logs on cycle 0 and then about every 30 s.
                    if (cycles % 6 == 0)
                    {
                        Log.ConsoleInfo("{{{0}}} Wait time remaining for current task: {1}s, SWITCH_SERVICE status: {2}",
                            job.User.Email, job.TaskTimeout, switchServiceStatus.ToString());
                    }
                }
                else if (job.Task == JobTask.SetITPolicy)
                {
                    // Same timeout rule as SWITCH_SERVICE: a Started job queues SET_IT_POLICY
                    // here, and a Pending job is finished as Pending.
                    if (job.TaskTimeout == 0)
                    {
                        if (job.TaskStatus == JobTaskStatus.Started)
                        {
                            //Queue the command for now, so we can control the user progress timeout within command processing, instead of the UMT tool's down-level command timeout (30s).
                            if (destinationDb.QueueSetITPolicy(job.User))
                            {
                                job.TaskStatus = JobTaskStatus.Pending;
                                job.TaskTimeout = PolicyStatusTimeout;
                            }
                            else
                            {
                                job.TaskStatus = JobTaskStatus.Failed;
                                doneJobs.Add(job);
                                continue;
                            }
                        }
                        else if (job.TaskStatus == JobTaskStatus.Pending)
                        {
                            Log.ConsoleWarning("{{{0}}} SET_IT_POLICY is still pending, device may be out of coverage", job.User.Email);

                            job.TaskStatus = JobTaskStatus.Pending;
                            doneJobs.Add(job);
                            continue;
                        }
                    }

                    ITAdminCmdStatus policyStatus = ITAdminCmdStatus.Unknown;
                    int policyId = destinationDb.CheckForSetITPolicy(job.User);

                    // 0 means no SET_IT_POLICY entry, so the status stays Unknown and the job
                    // keeps waiting.
                    if (policyId != 0)
                    {
                        if (job.TaskStatus == JobTaskStatus.Started)
                        {
                            job.TaskStatus = JobTaskStatus.Pending;
                            job.TaskTimeout = PolicyStatusTimeout;

                            // When SET_IT_POLICY is first found, the raw data of any
                            // UPDATE_SERVICE_DATA command is cleared.
                            int updateServiceDataId = destinationDb.CheckForUpdateServiceData(job.User);
                            if (updateServiceDataId != 0)
                            {
                                destinationDb.ClearRawDataFromITAdminCmd(updateServiceDataId, job.User.Email);
                            }
                        }

                        policyStatus = destinationDb.MonitorITAdminCommand(policyId, job.User.Email);

                        if (policyStatus == ITAdminCmdStatus.RequestSuccess)
                        {
                            Log.ConsoleInfo("{{{0}}} SET_IT_POLICY is successful", job.User.Email);

                            job.TaskStatus = JobTaskStatus.Success;

                            doneJobs.Add(job);
                        }
                        else if (policyStatus == ITAdminCmdStatus.RequestError)
                        {
                            // If this job's SWITCH_SERVICE task is still Pending, the commands are
                            // regrouped so the move can finish later instead of failing the job.
                            if ((job[JobTask.SwitchService] != null) && (job[JobTask.SwitchService].Status == JobTaskStatus.Pending))
                            {
                                Log.ConsoleError("{{{0}}} SET_IT_POLICY command failed and SWITCH_SERVICE pending, re-queuing ITAdmin commands", job.User.Email);

                                int updateServiceDataId = destinationDb.CheckForUpdateServiceData(job.User);
                                if (updateServiceDataId == 0)
                                {
                                    Log.Error("{{{0}}} No UPDATE_SERVICE_DATA command", job.User.Email);
                                }
                                else
                                {
                                    int switchMoveGroupingNumber = destinationDb.GetITAdminGroupingNumber(updateServiceDataId, job.User.Email);
                                    int switchServiceId = destinationDb.CheckForSwitchService(job.User);
                                    // The && order matters. SWITCH_SERVICE joins the
                                    // UPDATE_SERVICE_DATA grouping at sequence 1, and only then is
                                    // the raw data cleared. The failed policy is deleted only when
                                    // both steps succeed.
                                    if ((switchServiceId != 0) &&
                                        destinationDb.AddITAdminCmdToGroup(switchServiceId, switchMoveGroupingNumber, 1, job.User.Email) &&
                                        destinationDb.ClearRawDataFromITAdminCmd(updateServiceDataId, job.User.Email))
                                    {
                                        //Remove the failed SET_IT_POLICY so the re-queued commands can complete.
                                        destinationDb.DeleteSetITPolicyForUser(job.User.DestUserConfigId, job.User.Email);
                                        Log.ConsoleInfo("{{{0}}} ITAdmin commands re-queued so move should complete when device is in coverage", job.User.Email);
                                    }
                                    else
                                    {
                                        Log.ConsoleError("{{{0}}} Failed to re-queue ITAdmin commands", job.User.Email);
                                    }
                                }

                                // The job is left Pending rather than Failed, but it is still
                                // removed from the active list.
                                job.TaskStatus = JobTaskStatus.Pending;

                                doneJobs.Add(job);
                            }
                            else
                            {
                                Log.ConsoleError("{{{0}}} SET_IT_POLICY command failed", job.User.Email);

                                job.TaskStatus = JobTaskStatus.Failed;

                                doneJobs.Add(job);
                            }
                        }
                    }

                    if (cycles % 6 == 0)
                    {
                        Log.ConsoleInfo("{{{0}}} Wait time remaining for current task: {1}s, SET_IT_POLICY status: {2}",
                            job.User.Email, job.TaskTimeout, policyStatus.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Gets all of the jobs from the job queue if there are any.  Otherwise, the routine returns.
        /// The job queue is synchronized on WaitLock.
        /// This routine pops all elements on the queue, so no one else gets stuck waiting for a job!
        /// </summary>
        internal void GetAllJobs()
        {
            // The lock is held for the whole drain so two workers never dequeue the same job.
            lock (WaitLock)
            {
                while (JobQueue.Count > 0)
                {
                    Job job = JobQueue.Dequeue();

                    //If we've received a null job in the queue, we are being told to terminate. That means we need to
                    //  release the WaitLock asap, so we don't stall the source handler.
                    //JobQueue is cleared from the Tool.Stop method before we get here, so we're safe to return.
                    if (job == null)
                    {
                        // After the null stop signal, DoWork still finishes its active jobs;
                        // stopFlag only ends its outer loop.
                        stopFlag = true;
                        ShutdownEvent.Set();
                        return;
                    }

                    if (hardshutdown)
                    {
                        // During hard shutdown, queued jobs are handed back without being started
                        // and without a status change.
                        JobDone(job);
                        continue;
                    }

                    if (!TaskTypes.Contains(job.Task))
                    {
                        job.TaskStatus = JobTaskStatus.IncorrectHandler;
                        JobDone(job);
                        continue;
                    }

                    // When work is bypassed, the job is reported as Success without touching the
                    // database.
                    if (BypassWork())
                    {
                        job.TaskStatus = JobTaskStatus.Success;
                        JobDone(job);
                        continue;
                    }

                    if (job.Task == JobTask.SwitchService)
                    {
                        // Identical routing info means no switch is needed, so the job is reported
                        // as Success.
                        if (job.User.SrcRoutingInfo == job.User.DestRoutingInfo)
                        {
                            Log.Warning("{{{0}}} Source and Destination routing info same, skipping SWITCH_SRVICE", job.User.Email);

                            job.TaskStatus = JobTaskStatus.Success;
                            JobDone(job);
                            continue;
                        }

                        // The total wait is the detect window plus the status window: 90 + 120 =
                        // 210 s by default.
                        Log.ConsoleInfo("{{{0}}} Monitoring server for SWITCH_SERVICE, this may take up to {1} seconds",
                            job.User.Email, (SwitchServiceDetectTimeout + SwitchServiceStatusTimeout));

                        // The job starts in the detect window; HandleAllJobs moves it to the
                        // status window once the command is queued or found.
                        job.TaskTimeout = SwitchServiceDetectTimeout;
                    }
                    else if (job.Task == JobTask.SetITPolicy)
                    {
                        // By default this is 300 + 120 = 420 s.
                        Log.ConsoleInfo("{{{0}}} Monitoring server for SET_IT_POLICY, this may take up to {1} seconds",
                            job.User.Email, (PolicyDetectTimeout + PolicyStatusTimeout));

                        job.TaskTimeout = PolicyDetectTimeout;
                    }
                    else
                    {
                        Log.Error("{{{0}}} Unknown ITAdminHandler job task: {1}", job.User.Email, job.Task.ToString());

                        job.TaskTimeout = 0;
                    }

                    activeJobs.Add(job);
                    // Started marks a job that HandleAllJobs has not yet handled.
                    job.TaskStatus = JobTaskStatus.Started;
                }
            }
        }

        /// <summary>
        /// Called to gracefully stop monitoring activity
        /// for in progress user migrates.
        /// </summary>
        public void RequestToStop()
        {
            // Workers react on their next pass: no more 5 s sleeps, active jobs end as Timeout,
            // and queued jobs are returned without being started.
            hardshutdown = true;
        }

        /// <summary>
        /// Indicator of how long the software will wait for SWITCH_SERVICE to be delivered
        /// </summary>
        public int SwitchServiceDetectTimeout
        {
            get
            {
                return switchServiceDetectTimeout;
            }
            set
            {
                switchServiceDetectTimeout = value;
            }
        }

        /// <summary>
        /// Indicator of the amount of time the tool is willing to wait to complete SWITCH_SERVICE reactivation
        /// before declaring it a timeout
        /// </summary>
        public int SwitchServiceStatusTimeout
        {
            get
            {
                return switchServiceStatusTimeout;
            }
            set
            {
                switchServiceStatusTimeout = value;
            }
        }

        /// <summary>
        /// Indicator of how long the software will wait for SET_IT_POLICY to be delivered
        /// </summary>
        public int PolicyDetectTimeout
        {
            get
            {
                return policyDetectTimeout;
            }
            set
            {
                policyDetectTimeout = value;
            }
        }

        /// <summary>
        /// Indicator of the amount of time the tool is willing to wait to complete SET_IT_POLICY reactivation
        /// before declaring it a timeout.
        /// </summary>
        public int PolicyStatusTimeout
        {
            get
            {
                return policyStatusTimeout;
            }
            set
            {
                policyStatusTimeout = value;
            }
        }

        /// <summary>
        /// Indicator of the number of active jobs
        /// </summary>
        public int ActiveJobCount
        {
            get
            {
                return activeJobs.Count;
            }
        }

        #region fields

        private bool stopFlag = false;
        private bool hardshutdown = false;
        private int topITAdminQueueId = 0;
        private List<Job> activeJobs = new List<Job>();
        private List<Job> doneJobs = new List<Job>();
        /// <summary>
        /// All four timeouts are in seconds, as the Start log lines show.
        /// </summary>
        private int switchServiceDetectTimeout = 90;
        private int switchServiceStatusTimeout = 120;
        private int policyDetectTimeout = 300;
        private int policyStatusTimeout = 120;
        IDestinationDatabase destinationDb = null;

        #endregion
    }
}
