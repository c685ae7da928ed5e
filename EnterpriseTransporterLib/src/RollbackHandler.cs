/*
 * Runs the Rollback task. Each job's history decides which earlier steps are undone: the source
 * user is re-enabled when Disable succeeded, the destination user is deleted when Migration
 * succeeded, and the Notes state database is deleted when Replication succeeded. When either
 * database is Domino, Start gives each worker thread its own Notes object keyed by thread index.
 * RollbackUser uses that object and CleanupThread releases it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    class RollbackHandler : Handler
    {
        /// <summary>
        /// Keyed by worker index, so each thread uses its own Notes object.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<int, Notes> notesDict = new System.Collections.Concurrent.ConcurrentDictionary<int, Notes>();
        public RollbackHandler(int workerCount, ISourceDatabase srcDb, IDestinationDatabase dstDb)
            : this(workerCount, null, srcDb, dstDb)
        {
        }

        public RollbackHandler(int workerCount, Handler parentHandler, ISourceDatabase srcDb, IDestinationDatabase dstDb)
            : base(workerCount, parentHandler)
        {
            TaskTypes.Add(JobTask.Rollback);
            sourceDb = srcDb;
            destinationDb = dstDb;
        }

        private ISourceDatabase sourceDb;

        private IDestinationDatabase destinationDb;

        /// <summary>
        /// Replaces the base start. For each worker it prepares the Notes object, starts a thread
        /// whose parameter array carries its index at position 0, and creates its event at
        /// HandlerEvents[i + 1].
        /// </summary>
        public override void Start()
        {
            bool createdNotes = false;
            for (int i = 0; i < WorkerCount; i++)
            {
                if (sourceDb.IsDomino() || destinationDb.IsDomino())
                {
                    Notes notesTemp = new Notes();
                    if (!createdNotes)
                    {
                        notesTemp.CreateNotesSession();
                    }
                    notesDict.TryAdd(i, notesTemp);
                    if (notesTemp.Session == null)
                    {
                        createdNotes = true;  
                    }
                }

                Workers[i] = new Thread(new ParameterizedThreadStart(DoWork));

                Object[] paramArray = new Object[1];
                paramArray[0] = i;

                Workers[i].Start(paramArray);
                HandlerEvents[i + 1] = new AutoResetEvent(false);
            }
            WorkerThreadsRunning = true;
        }

        internal override void HandleJob(Job job, int threadIndex)
        {
            Log.ConsoleInfo("{{{0}}} Rolling back the user data, TransId={1}", job.User.Email, job.TransactionId.ToString(CultureInfo.InvariantCulture));

            job.TaskStatus = JobTaskStatus.Started;

            bool result = RollbackUser(job, threadIndex);
            if (result)
            {
                Log.ConsoleInfo("{{{0}}} User successfully rolledback, TransId={1}", job.User.Email, job.TransactionId);
                job.TaskStatus = JobTaskStatus.Success;
            }
            else
            {
                Log.ConsoleError("{{{0}}} Failed to rollback user from source, TransId={1}", job.User.Email, job.TransactionId);
                job.TaskStatus = JobTaskStatus.Failed;
            }
        }

        /// <summary>
        /// Release the notes session since it's stored in the thread local storage 
        /// </summary>
        /// <param name="threadIndex">Thread index</param>
        internal override void CleanupThread(int threadIndex)
        {
            // guard against inproper use of the UMT
            if (sourceDb.IsDomino() || destinationDb.IsDomino())
            {
                // Releases the COM session when one exists, drops this thread's entry and forces a
                // garbage collection.
                if (notesDict[threadIndex].Session != null && Marshal.IsComObject(notesDict[threadIndex].Session))
                {
                    Marshal.ReleaseComObject(notesDict[threadIndex].Session);
                }
                notesDict.TryRemove(threadIndex, out _);
                GC.Collect();
            }
        }


        /// <summary>
        /// Each undo runs only when that task's history shows Success, so a step that never ran or
        /// failed is left alone. The result is false if re-enabling or the destination delete
        /// fails. A failed state-database delete, or a missing Notes object, is only logged.
        /// </summary>
        internal bool RollbackUser(Job job, int threadIndex)
        {
            bool result = true;
            bool destMigResult = true;
            if (job[JobTask.Disable] != null && job[JobTask.Disable].Status == JobTaskStatus.Success)
            {
                result = sourceDb.EnableUser(job.User);
            }

            if (job[JobTask.Migration] != null && job[JobTask.Migration].Status == JobTaskStatus.Success)
            {
                destMigResult = DeleteUser(job.User);
            }

            if (job.User.MailStoreType == MailStoreType.Notes && job[JobTask.Replication] != null &&
                job[JobTask.Replication].Status == JobTaskStatus.Success)
            {
                Notes curNotesSessionTemp = null;
                if (notesDict.ContainsKey(threadIndex))
                {
                    curNotesSessionTemp = notesDict[threadIndex];
                }
                if (curNotesSessionTemp != null)
                {
                    DeleteStateDatabase(job.User, curNotesSessionTemp);
                }
                else
                {
                    Log.Error("{{{0}}} Notes object not instantiated", job.User.Email);
                }
                
            }

            if (destMigResult && result)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal bool DeleteUser(BlackBerryUser user)
        {
            // The BAS delete needs both a BAS destination and a positive DestBasUserId. For
            // example, a BAS destination with DestBasUserId 0 falls back to the legacy delete by
            // DestUserConfigId.
            if (destinationDb.HasBasInstalled && user.DestBasUserId > 0)
            {
                return destinationDb.DeleteBasEnabledUser(user.DestBasUserId, user.Email);
            }
            else
	        {
                return destinationDb.DeleteLegacyUser(user.DestUserConfigId, user.Email);
	        }
        }

        internal static void DeleteStateDatabase(BlackBerryUser user, Notes parameterObj)
        {
            // Any state other than NotesState.Valid is logged, not returned, so it never fails the
            // rollback.
            NotesState state = parameterObj.DeleteDestinationStateDatabase(user);

            if (NotesState.Valid != state)
            {
                Log.Error("{{{0}}} Unable to delete user's state database from the destination", user.Email);
            }
        }


    }
}
