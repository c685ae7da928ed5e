/*
 * Disables users in the source domain as worker jobs, and for some Notes users spaces the disables
 * on the same service, agent and server so they happen at least disableUserWaitTime seconds apart.
 * Start reads that gap from the properties, defaulting to 60 seconds. HandleJob asks
 * GetThrottleWaitTime how long to wait, sleeps that long, then calls the source database and
 * records Success or Failed on the job. Worker threads share the schedule map, so it is read and
 * updated under a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    class UserDisableHandler : Handler
    {
        /// <summary>
        /// Minimum gap in seconds between disables on the same key, set in Start; a value of 0
        /// means no job ever waits.
        /// </summary>
        private int     disableUserWaitTime;
        private ISourceDatabase sourceDb;
        private bool    optionBulk = false;

        public UserDisableHandler(int workerCount, ISourceDatabase srcDb) :
            this(workerCount, null, srcDb)
        {}

        /// <summary>
        /// Maps each service_agent_serverDN key to the time its latest disable is scheduled to run,
        /// which may be in the future.
        /// </summary>
        private Dictionary<string, DateTime> agentTimeMap = new Dictionary<string,DateTime>();
        public UserDisableHandler(int workerCount, Handler parentHandler,
                                                   ISourceDatabase srcDb) :
            base(workerCount, parentHandler)
        {
            TaskTypes.Add(JobTask.Disable);
            sourceDb = srcDb;
        }

        public override void Start()
        {
            base.Start();
            // default wait 60 seconds
            disableUserWaitTime = 60;

            if (PropertiesModel.Instance.Contains( "disableUserWaitTime" ))
            {
                try
                {
                    int result = int.Parse(PropertiesModel.Instance["disableUserWaitTime"], CultureInfo.InvariantCulture);
                    // A negative value is thrown as OverflowException so the catch below logs it
                    // and keeps the default of 60.
                    if (result < 0)
                    { throw new OverflowException("disableUserWaitTime must be greater than 0"); }
                    else
                    { disableUserWaitTime = result; }
                }
                catch (FormatException)
                {
                    Log.Warning("Failed to parse value for \"disableUserWaitTime\". Using default value of {0}",
                                 disableUserWaitTime);
                }
                catch (OverflowException)
                {
                    Log.Warning("Invalid value for \"disableUserWaitTime\". Using default value of {0}",
                                 disableUserWaitTime);
                }
            }
            Log.Debug("UserDisableHandler using \"disableUserWaitTime\" value of {0}",
                       disableUserWaitTime);
        }
        internal override void HandleJob(Job job, int threadIndex)
        {
            Log.ConsoleInfo("{{{0}}} Disabling user in source domain, TransId={1}",
                              job.User.Email, job.TransactionId);
            job.TaskStatus = JobTaskStatus.Started;

            // determine whether we should wait before disabling due to throttle wait time
            int waitTime = GetThrottleWaitTime(job.User);
            if (waitTime > 0)
            {
                Log.ConsoleInfo("{{{0}}} Less then {1} seconds since last user disabled on {2} Agent={3} with ServerDN={4}, waiting {5} seconds",
                                        job.User.Email, disableUserWaitTime,
                                        job.User.SrcServiceName, job.User.SrcAgentId, job.User.ServerDN, waitTime);
                // The sleep happens outside the lock, so other workers keep computing their own
                // waits meanwhile.
                Thread.Sleep(waitTime * 1000);
            }

            bool success = sourceDb.DisableUser(job.User);
            if (success)
            {
                Log.ConsoleInfo("{{{0}}} User disabled successfully, TransId={1}",
                                  job.User.Email, job.TransactionId);
                job.TaskStatus = JobTaskStatus.Success;
            }
            else
            {
                Log.ConsoleError("{{{0}}} Disable user failed, TransId={1}",
                                      job.User.Email, job.TransactionId);
                // A failed disable only sets the job status and does not throw.
                job.TaskStatus = JobTaskStatus.Failed;
            }
        }

        /// <remarks>
        /// This will calculate a wait based on the user Domino services. We 
        /// employ this rule to certainly not-agent-enabled mailfiles. It's 
        /// possible that a domino service could have some mailfiles that are 
        /// agent enabled and some that are not. Those that are not enabled, 
        /// will always return a wait time of 0.
        /// </remarks>
        internal int GetThrottleWaitTime(BlackBerryUser user)
        {
            int waitTime = 0;
            // Throttling applies only to Notes users on servers below Version416MR5, and never
            // when OptionBulk is set.
            if (MailStoreType.Notes == user.MailStoreType &&
                 Constants.Version416MR5 > user.SrcServerVersion &&
                 !OptionBulk)
            {
                int numNmiRunners = sourceDb.GetUserThreadPoolCount(user.SrcServerConfigId,
                                                                        user.SrcAgentId,
                                                                        user.ServerDN);
                // Runner counts from 4 to 50 are not throttled and get a wait of 0.
                if (50 < numNmiRunners || 3 >= numNmiRunners)
                {
                    lock (agentTimeMap)
                    {
                        // create a unique key based on service name and agent id
                        string key = user.SrcServiceName + "_" + user.SrcAgentId + "_" + user.ServerDN;
                        if (agentTimeMap.ContainsKey(key))
                        {
                            // Example with a 60 second gap: the previous disable was stored 20
                            // seconds ago, so the wait is 40 and the stored time becomes now+40.
                            // If another job arrives 5 seconds later, elapsed is -35, so the wait
                            // is 95. Each disable therefore lands 60 seconds after the one before
                            // it.
                            TimeSpan diff = System.DateTime.Now - agentTimeMap[key];
                            int elapsedSeconds = (int)diff.TotalSeconds;
                            if (elapsedSeconds < disableUserWaitTime)
                            {
                                waitTime = disableUserWaitTime - elapsedSeconds;
                            }
                            // the time this user will be disabled, after its wait
                            agentTimeMap[key] = System.DateTime.Now.AddSeconds(waitTime);
                        }
                        else
                        {
                            // The first user seen on a key is not delayed, and its start time is
                            // recorded.
                            agentTimeMap.Add(key, System.DateTime.Now);
                        }
                    }
                }
            }
            return waitTime;
        }
        public bool OptionBulk
        {
            get { return optionBulk; }
            set { optionBulk = value; }
        }

        public int DisableUserWaitTime
        {
            get { return disableUserWaitTime; }
        }
    }
}
