using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter {
    /// <summary>
    /// The wait handler handles all of the waiting tasks in the migration
    /// </summary>
    class WaitHandler : Handler {
        private List<Job> waitJobs = new List<Job>();
        private List<Job> doneJobs = new List<Job>();

        private const int POLL_TIME = 1;

        /// <summary>
        /// Both values are copied into job.TaskTimeout when a job is collected, so a change only
        /// affects jobs collected afterwards.
        /// </summary>
        private int waitForStartupUserTimeout = 60;          // default timeouts in seconds
        private int waitForDisableUserTimeout = 60;

        private bool stopFlag = false;

        private bool hardshutdown = false;

        /// <summary>
        /// Create a specialized Wait handler 
        /// </summary>
        /// <param name="workerCount"></param>	
        public WaitHandler(int workerCount) : this(workerCount, null) {
        }

        /// <summary>
        /// Create a specialized Wait handler 
        /// </summary>
        /// <param name="workerCount"></param>
        /// <param name="parentHandler"></param>
        public WaitHandler(int workerCount, Handler parentHandler) : base(workerCount, parentHandler) {
            // add the jobTasks we handler
            TaskTypes.Add(JobTask.WaitForDisableUser);
            TaskTypes.Add(JobTask.WaitForStartupUser);
        }

        /// <summary>
        /// Starts the wait handler. Logs the value of WaitForStartupUserTimeout and WaitForDisableUserTimeout
        /// </summary>
        public override void Start() {
            base.Start();
            Log.Debug("WaitHandler using waitForStartupUserTimeout value of {0} seconds", waitForStartupUserTimeout);
            Log.Debug("WaitHandler using waitForDisableUserTimeout value of {0} seconds", waitForDisableUserTimeout);
        }
        #region Properties
        /// <summary>
        /// Tells the handler to hard shutdown.
        /// Hard Shutdown means that this basically a real shutdown, 
        /// not a "let's finish off what we are doing first" and will
        /// bypass all pending Jobs.
        /// 
        /// NOTE: Call Shutdown() after this call to shut it down
        /// </summary>
        public bool Hardshutdown {
            get { return hardshutdown; }
            set { hardshutdown = value; }
        }

        public int WaitForStartupUserTimeout {
            get { return waitForStartupUserTimeout; }
            set { waitForStartupUserTimeout = value; }
        }

        public int WaitForDisableUserTimeout {
            get { return waitForDisableUserTimeout; }
            set { waitForDisableUserTimeout = value; }
        }
        #endregion

        #region Base Method Overrides
        /// <summary>
        /// Main method that performs the Wait handler task
        /// </summary>
        /// <param name="paramArray">single entry that contains the index of the thread this is running on</param>
        protected override void DoWork(Object paramArray) {
            // paramArray must be an object[] whose first element is a boxed int, or the cast
            // throws before any work starts.
            int threadIndex = (int)((object[])paramArray)[0];

            // Normal Case is not stop or hardstop
            while (!stopFlag) {
                // Wait for the WaitLock to open.
                lock (WaitLock) {
                    // A while, not an if, so the thread goes back to waiting whenever it wakes and
                    // the queue is still empty.
                    while (JobQueue.Count == 0) {
                        Monitor.Wait(WaitLock);
                    }
                }
                try {
                    // get work from queue, build list of wait jobs
                    GetAllJobs();

                    // decrement time on all jobs, sends jobs back to manager after timeout
                    int loopIterations=0;
                    while (waitJobs.Count > 0) {
                        // During hard shutdown the sleep is skipped, so pending jobs are flushed
                        // on this pass rather than a second later.
                        if (!hardshutdown) {
                            // Poll every second for the jobs that are ready to process
                            Thread.Sleep(1000);
                        }
                        // decrement wait time and move done jobs to done queue
                        foreach (Job j in waitJobs) {
                            // Hard shutdown is checked before the remaining time, so every waiting
                            // job goes back as Timeout, however much time it had left.
                            if (hardshutdown) {
                                j.TaskStatus = JobTaskStatus.Timeout;
                                doneJobs.Add(j);
                            } else if (j.TaskTimeout == 0) {
                                j.TaskStatus = JobTaskStatus.Success;
                                Log.ConsoleInfo("{{{0}}} WaitHandler done waiting, TransId={1}", j.User.Email, j.TransactionId);
                                doneJobs.Add(j);
                            }
                            // log a message for the console every X iterations with wait time 
                            if ((loopIterations % 20) == 0) {
                                Log.ConsoleInfo("{{{0}}} Wait time remaing for current task: {1}s", j.User.Email, j.TaskTimeout);
                            }
                        }

                        // list of job that need to be removed from wait jobs list
                        foreach (Job done in doneJobs) {
                            waitJobs.Remove(done);
                            // send done jobs up the queue
                            JobDone(done);
                        }
                        // Cleared so a job already returned is not passed to JobDone again on the
                        // next pass.
                        doneJobs.Clear();

                        // get newly added jobs
                        GetAllJobs();
                        loopIterations++;
                    }

                    
                } catch (Exception e) {
                    Log.Error("WaitHandler caught exception: {0}", e.ToString());
                    HandledExceptions[threadIndex] = e;
                    // The events are offset by one from the thread index, so HandlerEvents needs
                    // at least workerCount + 1 entries.
                    HandlerEvents[threadIndex + 1].Set();

                    // inform the exception handler about the new exception
                    ExceptionHandler.NewException(this, e);
                    // Returning ends this worker; the stop flags below are not reset on this path.
                    return;
                }
            } // Stop or Hardstop requested

            // reset waithandler for recycling
            stopFlag = false;
            hardshutdown = false;
        }

        /// <summary>
        /// Collect all queued jobs
        /// Note: Called within DoWork(), so no need to lock WaitLock.
        /// </summary>
        protected void GetAllJobs() {
            Job job;
            // queue should have at least something in it or we wouldn't have woken up
            // NOTE: queue count should not be used to determine if the lock should be released
            // or whether there is a job to get.  Queue count may not accurately reflect the number of
            // files based on the current event driven system. Always do a blind dequeue
            // and read the results to determine stop scenarios.
            lock (WaitLock) {
                while (JobQueue.Count > 0) {
                    job = JobQueue.Dequeue();

                    // fix for issue where job is requested, shutdown is called, and job is null
                    // causes handler to deadlock until hardshutdown is called
                    if (job == null) {
                        // A null job marks shutdown; returning here leaves any jobs queued behind
                        // it in JobQueue.
                        stopFlag = true;
                        // let handler know we are ready to shutdown
                        ShutdownEvent.Set();
                        return;
                    }

                    // Under hard shutdown the job is handed back with its status unchanged.
                    if (Hardshutdown) {
                        // toss the job back to the Manager and return
                        JobDone(job);
                    } else if (!TaskTypes.Contains(job.Task)) {
                        job.TaskStatus = JobTaskStatus.IncorrectHandler;
                        JobDone(job);
                    } else if (Handler.BypassWork()) {
                        job.TaskStatus = JobTaskStatus.Success;
                        JobDone(job);
                    } else {
                        // set the timeout period before handing back to Manager
                        if (job.Task == JobTask.WaitForDisableUser) {
                            Log.ConsoleInfo("{{{0}}} Waiting {1}s for source BES to shut down user", job.User.Email, WaitForDisableUserTimeout);
                            job.TaskTimeout = WaitForDisableUserTimeout;
                        } else if (job.Task == JobTask.WaitForStartupUser) {
                            Log.ConsoleInfo("{{{0}}} Waiting {1}s for destination BES to startup user", job.User.Email, WaitForStartupUserTimeout);
                            job.TaskTimeout = WaitForStartupUserTimeout;
                        } else {
                            Log.Error("{{{0}}} Unknown WaitHandler job task: {1}", job.User.Email, job.Task.ToString());
                            // A timeout of 0 makes the job complete as Success on the next poll.
                            job.TaskTimeout = 0;
                        }
                        waitJobs.Add(job);
                        job.TaskStatus = JobTaskStatus.Started;
                    }
                }
            }
        }

        public void RequestToStop() {
            // This only sets the flag; the wait loop and GetAllJobs act on it when they next run.
            Hardshutdown = true;
        }
        #endregion
    }
}
