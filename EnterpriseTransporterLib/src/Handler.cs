namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    // Standard headers
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Resources;
    using System.Threading;

    /// <summary>
    /// Base handler class that forms the infrastructure for all the other handlers.
    /// </summary>
    public abstract class Handler : IDisposable
    {
        #region Data Members

        private Dictionary<JobTask, Handler> handlers;

        private Dictionary<JobTask, int> jobCounts;

        private Queue<Job> jobQueue = new Queue<Job>();

        private Handler parentHandler;

        /// <summary>
        /// Set by each worker as it takes a stop job. It is also slot 0 of handlerEvents, which
        /// lets Join tell a shutdown apart from a worker exception.
        /// </summary>
        private AutoResetEvent shutdownEvent = new AutoResetEvent(false);

        private Thread[] workers;

        /// <summary>
        /// Starts signaled because the queue is empty at construction. AddJob resets it, and
        /// JobDone sets it again once the queue drains.
        /// </summary>
        private ManualResetEvent queuesClear = new ManualResetEvent(true);

        private List<JobTask> taskTypes;

        private int workerCount;

        private readonly object waitLock = new object();

        private bool workerThreadsRunning;

        private AutoResetEvent[] handlerEvents;

        private Exception[] handledExceptions;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Abstract constructor
        /// </summary>
        /// <param name="workerCount">The number of workers threads the handler should create and use.</param>
        protected Handler(int workerCount)
        {
            // handlerEvents needs workerCount + 1 slots, so int.MaxValue would overflow. A
            // negative count fails at the array allocations below.
            if (workerCount == int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("workerCount", "workerCount must be less then int.MaxValue");
            }

            this.taskTypes = new List<JobTask>();
            this.workerCount = workerCount;
            this.handlers = new Dictionary<JobTask, Handler>();
            this.jobCounts = new Dictionary<JobTask, int>();
            this.workers = new Thread[workerCount];
            // Slot 0 is the shutdown event. Slot i + 1 belongs to worker i and is created in
            // Start.
            this.handlerEvents = new AutoResetEvent[workerCount + 1];
            this.handlerEvents[0] = this.shutdownEvent;
            // Indexed by worker. An entry is written just before that worker's slot in
            // handlerEvents is set.
            this.handledExceptions = new Exception[workerCount];
        }

        /// <summary>
        /// Abstract constructor
        /// </summary>
        /// <param name="workerCount">The number of workers threads the handler should create and use.</param>
        /// <param name="parentHandler">The handler's parent in the handler tree</param>
        protected Handler(int workerCount, Handler parentHandler)
            : this(workerCount)
        {
            this.parentHandler = parentHandler;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The number of jobs in the handler's queue
        /// </summary>
        public int QueuedJobs
        {
            get
            {
                lock (this.waitLock)
                {
                    return this.jobQueue.Count;
                }
            }
        }

        /// <summary>
        /// An event that is raised when the job queue is empty.
        /// </summary>
        public ManualResetEvent QueuesClear
        {
            get { return this.queuesClear; }
        }

        #endregion

        #region "Protected Properties"
        /// <summary>
        /// Gets TaskTypes.
        /// </summary>
        protected Collection<JobTask> TaskTypes
        {
            // Collection wraps the list rather than copying it, so items added through this
            // property go into taskTypes, which DoWork and RegisterHandler read.
            get { return new Collection<JobTask>(this.taskTypes); }
        }

        /// <summary>
        /// Gets|Sets WorkerThreadsRunning
        /// </summary>
        protected bool WorkerThreadsRunning
        {
            get { return this.workerThreadsRunning; }
            set { this.workerThreadsRunning = value; }
        }

        /// <summary>
        /// Gets|Sets ShutdownEvent
        /// </summary>
        protected AutoResetEvent ShutdownEvent
        {
            get { return this.shutdownEvent; }
            set { this.shutdownEvent = value; }
        }

        /// <summary>
        /// Gets|Sets HandledExceptions
        /// </summary>
        protected Exception[] HandledExceptions
        {
            get { return this.handledExceptions; }
            set { this.handledExceptions = value; }
        }

        /// <summary>
        /// Gets|Sets HandlerEvents
        /// </summary>
        protected AutoResetEvent[] HandlerEvents
        {
            get { return this.handlerEvents; }
            set { this.handlerEvents = value; }
        }

        /// <summary>
        /// Gets ParentHandler
        /// </summary>
        protected Handler ParentHandler
        {
            get { return this.parentHandler; }
            set { this.parentHandler = value; }
        }

        /// <summary>
        /// Gets Handlers
        /// </summary>
        protected Dictionary<JobTask, Handler> Handlers
        {
            get { return this.handlers; }
        }

        /// <summary>
        /// Gets JobCounts
        /// </summary>
        protected Dictionary<JobTask, int> JobCounts
        {
            get { return this.jobCounts; }
        }

        /// <summary>
        /// Gets JobQueue
        /// </summary>
        protected Queue<Job> JobQueue
        {
            get { return this.jobQueue; }
        }

        /// <summary>
        /// Gets Workers
        /// </summary>
        protected Thread[] Workers
        {
            get { return this.workers; }
        }

        /// <summary>
        /// Gets|Sets WorkerCount
        /// </summary>
        protected int WorkerCount
        {
            get { return this.workerCount; }
            set { this.workerCount = value; }
        }

        /// <summary>
        /// Gets waitLock
        /// </summary>
        protected object WaitLock
        {
            get { return this.waitLock; }
        }

        /// <summary>
        /// _LOC_  Virtual Method:  DoWork.  This method contain logic for processing actual jobs in the queue.
        /// Every class that inherits handler must override this with specific logic applicable to them.
        /// </summary>
        /// <param name="parameters">Parameter required to process Job</param>        
        protected virtual void DoWork(object parameters)
        {
            // Start passes an object array whose first item is the worker index.
            int threadIndex = (int)(((object[])parameters)[0]);
            string classname = this.GetType().Name;
            while (true)
            {
                Job job;
                lock (this.waitLock)
                {
                    // The condition is rechecked after waking because AddJob pulses all waiting
                    // workers, and another worker may take the job first.
                    while (this.jobQueue.Count == 0)
                    {
                        Monitor.Wait(this.waitLock);
                    }

                    job = this.jobQueue.Dequeue();
                }

                // if it is null, we are shutting down.
                if (job == null)
                {
                    // A null job is the stop signal queued by Stop. Each worker takes exactly one
                    // and exits.
                    this.CleanupThread(threadIndex);
                    this.shutdownEvent.Set();
                    return;
                }

                try
                {
                    // Make sure the handler can handle this job type.
                    if (!this.taskTypes.Contains(job.Task))
                    {
                        // A task type this handler did not declare is marked and forwarded, but
                        // never handled.
                        job.TaskStatus = JobTaskStatus.IncorrectHandler;
                        this.JobDone(job);
                        continue;
                    }

                    // Bypass the actual work if a base is ran in preview mode
                    if (Handler.BypassWork())
                    {
                        job.TaskStatus = JobTaskStatus.Success;
                        this.JobDone(job);
                        continue;
                    }

                    // Do the work
                    this.HandleJob(job, threadIndex);

                    // transition job to next state 
                    this.JobDone(job);
                }
                catch (Exception e)
                {
                    // The failing job is not passed to JobDone. The exception is stored for this
                    // worker and its event is set so Join can rethrow it. This worker then exits
                    // while the others keep running.
                    Log.Error("{0} caught exception: {1}", classname, e.ToString());
                    this.handledExceptions[threadIndex] = e;
                    this.handlerEvents[threadIndex + 1].Set();

                    // Notify of all Exception occured in Handler classes only.
                    ExceptionHandler.NewException(this, e);
                    break;
                }
            }
        }
        #endregion

        #region Virtual DoWork function
        /// <summary>
        /// A virtual function that is implemented by the derrived classes.
        /// This function is the entry point into the derrived classes that form
        /// the command patterns for BAS, Replication and Migration.
        /// </summary>
        /// <param name="job">The job to handle.</param>
        /// <param name="threadIndex">The id of the worker thread the job is executing in.</param>
        internal virtual void HandleJob(Job job, int threadIndex)
        {
        }

        /// <summary>
        /// A virtual function that is implemented by the derrived classes.
        /// This function performs any thread-specific cleanup the derrived classes
        /// need to do.
        /// </summary>
        /// <param name="threadIndex">The id of the worker thread</param>
        internal virtual void CleanupThread(int threadIndex)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Blocks the calling thread until all worker threads are done.
        /// </summary>
        public virtual void Join()
        {
            // Returns at once if Start never ran, if it ran with zero workers, or after Stop has
            // finished.
            while (this.workerThreadsRunning)
            {
                int i = WaitHandle.WaitAny(this.handlerEvents);
                if (i == 0)
                {
                    // a worker took its stop job: the handler is stopping, there is no exception to throw
                    return;
                }

                // Index i maps to the exception stored by worker i - 1.
                throw this.handledExceptions[i - 1];
            }
        }

        /// <summary>
        /// Determines if the current job should bypass the 'work' section.
        /// This is mainly used for preview mode. Returns false by default.
        /// </summary>
        /// <returns>False</returns>
        protected static bool BypassWork()
        {
            return false;
        }

        /// <summary>
        /// Adds a job to the end of handler's job queue
        /// </summary>
        /// <param name="job">The job to add.</param>
        public virtual void AddJob(Job job)
        {
            lock (this.waitLock)
            {
                // A null job is accepted here and serves as the stop signal.
                this.jobQueue.Enqueue(job);
                // PulseAll wakes every waiting worker. Those that find the queue empty go back to
                // waiting.
                Monitor.PulseAll(this.waitLock);

                // Reset because the queue now holds at least one job.
                this.queuesClear.Reset();
            }
        }

        /// <summary>
        /// Empties the current job queue.
        /// </summary>
        public void ClearQueue()
        {
            lock (this.waitLock)
            {
                // Removed jobs are not dropped: each is marked Pending and forwarded through
                // JobDone. Monitor locks are reentrant, so the nested lock taken in QueuedJobs
                // does not block.
                while (this.jobQueue.Count > 0)
                {
                    Job job = this.jobQueue.Dequeue();
                    job.TaskStatus = JobTaskStatus.Pending;
                    this.JobDone(job);
                }
            }
        }

        /// <summary>
        /// Starts the handler's worker threads.
        /// </summary>
        public virtual void Start()
        {
            for (int i = 0; i < this.workerCount; i++)
            {
                // Event slots are created here, not in the constructor, which is why Dispose skips
                // null slots.
                this.handlerEvents[i + 1] = new AutoResetEvent(false);
                this.workers[i] = new Thread(this.DoWork);
                object[] parameters = { i };
                this.workers[i].Start(parameters);

                // Set only inside the loop, so with zero workers it stays false and Join returns
                // at once.
                this.workerThreadsRunning = true;
            }
        }

        /// <summary>
        /// Registers a handler for the task types it is capable of handling.
        /// </summary>
        /// <param name="handler">The handler to register.</param>
        public void RegisterHandler(Handler handler)
        {
            // register handler 
            foreach (JobTask t in handler.taskTypes)
            {
                Log.Debug("Registering handler for {0}", t);
                // Dictionary.Add throws if a task type is already registered. That leaves this
                // handler's earlier task types registered and the handler not started.
                this.handlers.Add(t, handler);
                // Counts start at zero. JobDone in the child decrements them.
                this.jobCounts.Add(t, 0);
            }

            handler.Start();
        }

        /// <summary>
        /// Unregisters a handler for the task types it is capable of handling.
        /// </summary>
        /// <param name="handler">The handler to unregister.</param>
        public void UnregisterHandler(Handler handler)
        {
            // unregister handler 
            foreach (JobTask t in handler.taskTypes)
            {
                this.handlers.Remove(t);
                this.jobCounts.Remove(t);
            }

            // Stop blocks until the child's workers have exited.
            handler.Stop();
        }

        /// <summary>
        /// IDisposable Implementation.  Disposes all Disposable members.
        /// </summary>                
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected Dispose method.   Which accepts an input parameter to denote when Dispose has been
        /// explicitly called.
        /// </summary>
        /// <param name="disposing">True to denote, this method was called from the Public Dispose method.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stop is skipped once it has run, because it clears workerThreadsRunning.
                if (this.workerThreadsRunning)
                {
                    this.Stop();
                }

                this.shutdownEvent.Close();
                this.queuesClear.Close();
                // Slot 0 is shutdownEvent, which is already closed above. The other slots are null
                // if Start never ran.
                for (int i = 1; i < this.handlerEvents.Length; i++)
                {
                    if (this.handlerEvents[i] != null)
                    {
                        this.handlerEvents[i].Close();
                    }
                }
            }
        }

        /// <summary>
        /// Stops the handler and stops the worker threads
        /// </summary>
        public void Stop()
        {
            Log.Debug("Trying to stop worker thread: {0}", this.ToString());

            /* Send null jobs to stop the worker threads */
            foreach (Thread t in this.workers)
            {
                // One null job is queued per worker slot. Each running worker consumes one and
                // exits.
                this.AddJob(null);
            }

            Log.Debug("Queued stop job");

            // wait for each thread to stop
            foreach (Thread t in this.workers)
            {
                // A null slot means Start was never called. A ThreadStateException is logged
                // rather than rethrown.
                if (t != null)
                {
                    if (t.IsAlive)
                    {
                        try
                        {
                            t.Join();
                        }
                        catch (ThreadStateException e)
                        {
                            Log.Error("Exception stopping {0}: {1}", this.ToString(), e.Message);
                        }
                    }
                }
            }

            // make sure we don't join again
            this.workerThreadsRunning = false;

            Log.Debug("Stopped worker thread");
        }

        /// <summary>
        /// Signals a job is done with the handler by passing the job to the
        /// next handler in the handler tree.
        /// </summary>
        /// <param name="job">The job that is done.</param>
        protected void JobDone(Job job)
        {
            /* If we have a parent, pass the job up the chain. */
            if (this.parentHandler != null)
            {
                // The parent's count for this task is decremented under a lock on the parent's
                // dictionary. Task types the parent never registered are left alone.
                lock (this.parentHandler.jobCounts)
                {
                    if (this.parentHandler.jobCounts.ContainsKey(job.Task))
                    {
                        this.parentHandler.jobCounts[job.Task] = this.parentHandler.jobCounts[job.Task] - 1;
                    }
                }

                /* The parent will be able to determind where to send the job next. */
                this.parentHandler.AddJob(job);
            }

            // Checked after forwarding. queuesClear reflects only this handler's own queue, not
            // its parent's.
            if (this.QueuedJobs == 0)
            {
                this.queuesClear.Set();
            }
        }
        #endregion
    }
}
