namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// A handler that asynchronously assigns users to their new BAS
    /// </summary>
    internal class BasHandler : Handler
    {
        #region Constructors and Destructors
        /// <summary>
        /// Initializes an instance of BasHandler.
        /// </summary>
        /// <param name="workerCount">The number of worker threads to use.</param>
        /// <param name="destDb">Handle to the destination database</param>
        public BasHandler(int workerCount,IDestinationDatabase destDb)
            : this(workerCount, null, destDb)
        {
        }
        #endregion

        #region Data Member
        private IDestinationDatabase destinationDb;
        #endregion

        #region Constructor
        /// <summary>
        /// Keyed by worker index from 0 to WorkerCount - 1 and filled in Start.
        /// </summary>
        private Dictionary<int, BasCommand> basCommandDict = new Dictionary<int, BasCommand>();
        /// <summary>
        /// Initializes an instance of BasHandler.
        /// </summary>
        /// <param name="workerCount">The number of worker threads to use.</param>
        /// <param name="parentHandler">The handler's parent in the handler tree.</param>
        /// <param name="destDb">Handle to the destination database</param>        
        public BasHandler(int workerCount, Handler parentHandler, IDestinationDatabase destDb)
            : base(workerCount, parentHandler)
        {
            // u can overwrite the task types in the subsclasses (but currently they need to implement the same tasks)
            this.TaskTypes.Add(JobTask.BasAssignments);
            //this handle is kept so that we don't need to create db connection anymore from BAS command
            destinationDb = destDb;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts the handler and instantiates the BAS objects.
        /// </summary>
        public override void Start()
        {
            for (int i = 0; i < this.WorkerCount; i++)
            {
                //5.0.1 and later versions use WSBasCommand
                if (destinationDb.SchemaVersion >= Constants.Version501)
                {
                    basCommandDict.Add(i, new WSBasCommand(destinationDb));
                }
                else // earlier versions use BuaBasCommand (BUA for BAS Assignements)
                {
                    basCommandDict.Add(i, new BuaBasCommand(destinationDb));
                }

                this.Workers[i] = new Thread(this.DoWork);
                // The index travels as the thread's start parameter and is the key the command was
                // stored under above.
                object[] parameters = { i };
                this.Workers[i].Start(parameters);
                // Worker i uses event slot i + 1, not slot i.
                this.HandlerEvents[i + 1] = new AutoResetEvent(false);
            }

            // This is set only after every worker has been started.
            this.WorkerThreadsRunning = true;
        }

        /// <summary>
        /// Implements the entry point into the basCommand class, which forms the command pattern for BAS.
        /// </summary>
        /// <param name="job">The job to handle.</param>
        /// <param name="threadIndex">The thread index to same the BasCommand object under the same index.</param>
        internal override void HandleJob(Job job, int threadIndex)
        {
            // Pending is set first so the job never keeps an earlier status while the command
            // runs.
            job.TaskStatus = JobTaskStatus.Pending;

            BasCommand basCommand;
            // There is no entry before Start or after CleanupThread has removed this index; the
            // job then fails without any log line.
            if (basCommandDict.ContainsKey(threadIndex))
            {
                basCommand = basCommandDict[threadIndex];
            }
            else
            {
                job.TaskStatus = JobTaskStatus.Failed;
                return;
            }

            Log.ConsoleInfo("{{{0}}} Started BAS configuration, TransId={1}", job.User.Email, job.TransactionId);

            BasValidationState result = basCommand.ConfigureBasUser(job.User);

            if (result == BasValidationState.Success)
            {
                job.TaskStatus = JobTaskStatus.Success;
                Log.ConsoleInfo("{{{0}}} Completed BAS configuration successfully, TransId={1}", job.User.Email, job.TransactionId);
            }
            else if (result == BasValidationState.SuccessWithWarning)
            {
                job.TaskStatus = JobTaskStatus.SuccessWithWarning;
                Log.ConsoleInfo("{{{0}}} Completed BAS configuration successfully with warning(s), TransId={1}", job.User.Email, job.TransactionId);
            }
            else // Failed
            {
                job.TaskStatus = JobTaskStatus.Failed;                
                Log.ConsoleError("{{{0}}} Failed to complete BAS configuration.",job.User.Email);
                // Only schemas from 5.0.0 up to but not including 5.0.1 get the BUA hint, even
                // though older schemas also use BuaBasCommand.
                if (destinationDb.SchemaVersion >= Constants.Version500 && destinationDb.SchemaVersion < Constants.Version501)
                {
                    Log.ConsoleError("Check BUA logs, TransId={0}", job.TransactionId);
                }                
            }
        }

        /// <summary>
        /// Cleanup of thread resources.
        /// </summary>
        /// <param name="threadIndex">Thread for which cleanup required.</param>
        internal override void CleanupThread(int threadIndex)
        {
            if (basCommandDict.ContainsKey(threadIndex))
            {
                basCommandDict.Remove(threadIndex);
            }
        }
        #endregion
    }
}
