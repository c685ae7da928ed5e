/*
 * Runs the Deletion task: removes each user from the source database and sets the job's TaskStatus
 * to Started, then to Success or Failed according to the delete's result.
 */
using System.Globalization;
using Enterprise.Brk.AdminWsProxy;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    class UserDeletionHandler : Handler
    {
        public UserDeletionHandler(int workerCount, IBesDatabase srcDb)
            : this(workerCount, null, srcDb)
        {
        }

        public UserDeletionHandler(int workerCount, Handler parentHandler, IBesDatabase srcDb)
            : base(workerCount, parentHandler)
        {
            TaskTypes.Add(JobTask.Deletion);
            sourceDb = srcDb;
        }

        private IBesDatabase sourceDb;

        internal override void HandleJob(Job job, int threadIndex)
        {
            Log.ConsoleInfo("{{{0}}} Deleting user from source, TransId={1}", job.User.Email, job.TransactionId.ToString(CultureInfo.InvariantCulture));

            job.TaskStatus = JobTaskStatus.Started;

            bool result = DeleteUserFromSource(job.User);
            if (result)
            {
                Log.ConsoleInfo("{{{0}}} User successfully deleted, TransId={1}", job.User.Email, job.TransactionId);
                job.TaskStatus = JobTaskStatus.Success;
            }
            else
            {
                Log.ConsoleError("{{{0}}} Failed to delete user from source, TransId={1}", job.User.Email, job.TransactionId);
                job.TaskStatus = JobTaskStatus.Failed;
            }
        }

        /// <summary>
        /// HasBasInstalled on the source decides alone. If true, the BAS delete uses SrcBasUserId
        /// without checking its value; otherwise the legacy delete uses SrcUserConfigId.
        /// </summary>
        internal bool DeleteUserFromSource(BlackBerryUser user)
        {
            if (sourceDb.HasBasInstalled)
            {
                return sourceDb.DeleteBasEnabledUser(user.SrcBasUserId, user.Email);
            }
            else
            {
                return sourceDb.DeleteLegacyUser(user.SrcUserConfigId, user.Email);
            }
        }
    }
}
