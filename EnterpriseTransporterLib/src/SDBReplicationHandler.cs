// Handler Classes
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Domino;

    /// <summary>
    /// This instance of Handler will execute a server-to-server replication - this is not meant for
    /// replication involving the on-prem client locally.
    /// </summary>
    internal class SDBReplicationHandler : Handler
    {
        /// <summary>
        /// One Notes object per worker, keyed by worker index. CleanupThread removes the entry, so
        /// a lookup by that index only works until the worker is cleaned up.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<int, Notes> notesDict = new System.Collections.Concurrent.ConcurrentDictionary<int, Notes>();

        public SDBReplicationHandler(int workerCount)
            : this(workerCount, null)
        {
        }
        public SDBReplicationHandler(int workerCount, Handler parentHandler)
            : base(workerCount, parentHandler)
        {
            this.TaskTypes.Add(JobTask.Replication); // Handler supports replication tasks
        }

        /// <summary>
        /// Launches the task-handler-specific worker threads
        /// </summary>
        public override void Start()
        {
            // CreateNotesSession is called for worker 0 and each later worker until one ends up
            // with a null Session. After that, later workers get a Notes object with no session
            // created.
            bool first = true;
            for (var i = 0; i < this.WorkerCount; i++) // launch worker threads, then block for requests
            {
                Notes notesObj = new Notes();
                if (first)
                {
                    notesObj.CreateNotesSession();
                }
                this.notesDict.TryAdd(i, notesObj);

                if (notesObj.Session == null)
                {
                    first = false;
                }

                // Each thread is stored in its thread array, and then a new anonymous thread is spun up
                // joining to that accompanied worker method work distribution method
                this.Workers[i] = new Thread(new ParameterizedThreadStart(this.DoWork));

                // the AutoReset event allows us to control the state of the event: nonzero is true, zero is false
                // it can only be reset by the thread that is waiting on the signal, not by the thread that kicks it off
                this.Workers[i].Start(new object[] { i });
                // Worker i uses slot i + 1 of HandlerEvents; slot 0 is not assigned here.
                this.HandlerEvents[i + 1] = new AutoResetEvent(false); // used to block threads as they become available for work
            }

            this.WorkerThreadsRunning = true;
        }

        /// <summary>
        /// Handle the specified replication jobb 
        /// </summary>
        /// <param name="job">Replication job assignment</param>
        /// <param name="threadIndex">Worker thread responsible for the job</param>
        internal override void HandleJob(Job job, int threadIndex)
        {
            // An existing destination database yields ReplicationSkipped. That still counts as
            // success for the user but marks the task Skipped. Every state other than Valid and
            // ReplicationSkipped fails the job.
            NotesState result = this.BBSDControl(job.User, threadIndex);

            if (result == NotesState.Valid)
            {
                Log.ConsoleInfo("{{{0}}} User's state database was replicated successfully, TransId={1}", job.User.Email, job.TransactionId);
                job.User.State = BlackBerryUserStatus.ReplicationCompleteSuccess;
                job.TaskStatus = JobTaskStatus.Success;
            }
            else if (result == NotesState.ReplicationSkipped)
            {
                Log.ConsoleInfo("{{{0}}} User's state database was successfully updated, TransId={1}", job.User.Email, job.TransactionId);
                job.User.State = BlackBerryUserStatus.ReplicationCompleteSuccess;
                job.TaskStatus = JobTaskStatus.Skipped; // Not actually failed, but since the replication was skipped, this is the correct status to denote that state
            }
            else
            {
                Log.ConsoleError("{{{0}}} Replication failed for user, TransId={1}", job.User.Email, job.TransactionId);
                job.User.State = BlackBerryUserStatus.ReplicationFailed;
                job.TaskStatus = JobTaskStatus.Failed;
            }
        }

        internal override void CleanupThread(int threadIndex)
        {
            // Releases this worker's COM session before dropping its entry. A second call for the
            // same index throws KeyNotFoundException, because the entry is gone by then.
            if (this.notesDict[threadIndex].Session != null && Marshal.IsComObject(this.notesDict[threadIndex].Session))
            {
                Marshal.ReleaseComObject(this.notesDict[threadIndex].Session);
            }
            this.notesDict.TryRemove(threadIndex, out _);
            // Forces a collection right after the release rather than waiting for the collector's
            // own schedule.
            GC.Collect();
        }

        /// <summary>
        /// Takes a user, and checks its status against the respective notes.ini file: try to open the replica, create if it can't be found
        /// </summary>
        /// <param name="user">User target to execute the operation on</param>
        /// <param name="threadIndex">Worker thread whose Notes session is used</param>
        private NotesState BBSDControl(BlackBerryUser user, int threadIndex)
        {
            NotesState ns = NotesState.Unknown;
            NotesDatabase bbsdb = null;

            Notes notesObj = null;
            if (this.notesDict.ContainsKey(threadIndex))
            {
                notesObj = this.notesDict[threadIndex];
            }

            if (notesObj == null)
            {
                Log.Error("{{{0}}} Notes object not instantiated", user.Email);
                return NotesState.Invalid;
            }

            // A destination database marked for deletion ends processing before any open or create
            // is tried.
            if (notesObj.CheckBbsdMarkedForDeletion(user, user.DestServiceName, true) != NotesState.Valid)
            {
                return NotesState.Invalid;
            }
            Log.Info("{{{0}}} Performing Destination BBSD verification on {1}", user.Email, user.DestServiceName);

            // Only Valid and DBDoesNotExist are acted on below. Any other state from OpenDatabase
            // is returned as is, and HandleJob reports it as a failure.
            ns = notesObj.OpenDatabase(ref bbsdb, user.DestServiceName, user.MailStoreDisplayName, user.Email, true);

            // try to open the destination, if we can, we will want to still update its state database. This will ensure the lagtime does not get
            // too stale. It will open the source replica on its machine, then update the destination's state db, if one is available
            if (ns == NotesState.Valid)
            {
                if (notesObj.UpdateDestinationStateDatabase(user) == NotesState.Valid)
                {
                    ns = NotesState.ReplicationSkipped; // This user's replica was updated separately
                }
                else
                {
                    ns = NotesState.Invalid;
                }
            }
            else if (ns == NotesState.DBDoesNotExist)
            {
                // Creating the missing replica is the only path that returns Valid.
                if (notesObj.CreateReplica(user) == NotesState.Valid)
                {
                    ns = NotesState.Valid;
                }
                else
                {
                    ns = NotesState.Invalid;
                }
            }

            return ns;
        }
    }
}
