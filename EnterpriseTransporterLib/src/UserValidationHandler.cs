using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// UserValidationHandler validates user devices against data found in the destination database.
    /// </summary>
    class UserValidationHandler : Handler
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workerCount"></param>
        public UserValidationHandler(int workerCount, ISourceDatabase srcDb, IDestinationDatabase dstDb)
            : this(workerCount, null, srcDb, dstDb)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workerCount"></param>
        public UserValidationHandler(int workerCount, Handler parentHandler, ISourceDatabase srcDb, IDestinationDatabase dstDb)
            : base(workerCount, parentHandler)
        {
            // Jobs whose task type is Validation are the ones this handler takes.
            TaskTypes.Add(JobTask.Validation);
            sourceDb = srcDb;
            destinationDb = dstDb;
        }

        /// <summary>
        /// Starts the UserValidationHandler workers to handle jobs in the queue.
        /// </summary>
        public override void Start()
        {
            // Once one worker fails to open a Notes session, later workers skip CreateNotesSession
            // and get a Notes object without a session.
            Boolean notesFailed = false;
            globalValidationComplete = false;

            //create threads.
            for (int i = 0; i < WorkerCount; i++)
            {
                // Checked per worker, so either side being Domino gives every worker index its own
                // Notes object.
                if (sourceDb.IsDomino() || destinationDb.IsDomino())
                {
                    notesObj = new Notes();
                    if (!notesFailed)
                    {
                        notesObj.CreateNotesSession();
                    }

                    // An entry is added even when the session is null, so CleanupThread's
                    // notesDict[threadIndex] lookup finds one for every index it runs for.
                    notesDict.TryAdd(i, notesObj);

                    // A null Session here sets notesFailed, so no later worker tries
                    // CreateNotesSession again.
                    if (notesObj.Session == null)
                    {
                        notesFailed = true;
                    }
                }

                //instantiate thread wait handle-up the count if it doesn't already exist.
                HandlerEvents[i + 1] = new AutoResetEvent(false);

                Workers[i] = new Thread(DoWork);
                // The worker index is passed boxed in an object array; it is the key into
                // notesDict and the threadIndex later given to HandleJob and CleanupThread.
                Workers[i].Start(new object[] { i });
            }

            WorkerThreadsRunning = true;
        }

        /// <summary>
        /// Called by workers to work on a job.
        /// </summary>
        /// <param name="job">The job to work on.</param>
        /// <param name="threadIndex">Index of the worker thread.</param>
        internal override void HandleJob(Job job, int threadIndex)
        {
            // The first job on any worker runs the global tasks; other workers block here until
            // they finish. This way invalidDestMixedMode and BasState are set before any
            // ValidateUser reads them.
            lock (globalValidationLocker)
            {
                if (!globalValidationComplete)
                {
                    DoGlobalValidationTasks();
                    globalValidationComplete = true;
                }
            }

            Log.ConsoleInfo("{{{0}}} Validating user, TransId={1}", job.User.Email, job.TransactionId);

            // StateDetails is cleared before validation because ValidateUser only appends to it.
            job.TaskStatus = JobTaskStatus.Started;
            job.User.State = BlackBerryUserStatus.ValidationStarted;
            job.User.StateDetails = string.Empty;

            ValidationState state = ValidateUser(job.User, threadIndex);

            if (state == ValidationState.Valid)
            {
                Log.ConsoleInfo("{{{0}}} User validated successfully, TransId={1}", job.User.Email, job.TransactionId);

                job.User.State = BlackBerryUserStatus.ValidationCompleteSuccess;
                job.TaskStatus = JobTaskStatus.Success;
            }
            else if (state == ValidationState.Warnings)
            {
                Log.ConsoleWarning("{{{0}}} User validated with warnings, TransId={1}", job.User.Email, job.TransactionId);

                job.User.State = BlackBerryUserStatus.ValidationCompleteWarnings;
                // Warnings still counts as a successful task; only the user state differs from
                // Valid.
                job.TaskStatus = JobTaskStatus.Success;
            }
            else
            {
                Log.ConsoleError("{{{0}}} Validation failed for user, TransId={1}", job.User.Email, job.TransactionId);

                job.User.State = BlackBerryUserStatus.ValidationFailed;
                job.TaskStatus = JobTaskStatus.Failed;
            }
        }

        /// <summary>
        /// Closes the notes collection if it is a Domino collection
        /// </summary>
        /// <param name="threadIndex"></param>
        internal override void CleanupThread(int threadIndex)
        {
            if (sourceDb.IsDomino() || destinationDb.IsDomino())
            {
                // Only a live COM object is released; a worker whose session was never created has
                // a null Session.
                if (notesDict[threadIndex].Session != null && Marshal.IsComObject(notesDict[threadIndex].Session))
                {
#pragma warning disable 618
                    Marshal.ReleaseComObject(notesDict[threadIndex].Session);
#pragma warning restore 618
                }

                // The entry is removed after release so the index no longer maps to a released
                // session.
                notesDict.TryRemove(threadIndex, out _);
                GC.Collect();
            }
        }

        /// <summary>
        /// Validates a user using data found in the destination database.
        /// </summary>
        /// <param name="user">User to validate.</param>
        /// <param name="threadIndex">Index of the worker thread.</param>
        /// <returns>ValidationState</returns>
        internal ValidationState ValidateUser(BlackBerryUser user, int threadIndex)
        {
            // Starts as Invalid, and only user.Validate changes it. Every early return, and every
            // path that skips the load block, reports Invalid.
            ValidationState userValidationState = ValidationState.Invalid;

            user.State = BlackBerryUserStatus.ValidationStarted;

            //Check that nested triggers are enabled on the destination SQL server.
            if (destinationDb.NestedTriggersDisabled)
            {
                // A destination-wide condition, so every user fails here until the destination
                // setting changes.
                user.NestedTriggersDisabled = true;

                Log.ConsoleError("{{{0}}} Nested triggers is not enabled on destination SQL server", user.Email);
                user.StateDetails = user.StateDetails + "Nested triggers not enabled; ";

                return userValidationState;
            }

            // Set explicitly because the same user object may have been validated before with the
            // flag set.
            user.NestedTriggersDisabled = false;

            //Check that the user has a valid email address.
            if (user.IllegalEmail)
            {
                Log.ConsoleError("{{{0}}} User email address is invalid", user.Email);
                user.StateDetails = user.StateDetails + "Invalid email address; ";

                return userValidationState;
            }

            //Check for the existence of the user in possible sources.
            if (sourceDb.CheckForUser(user))
            {
                user.UserIsInSource = true;
            }
            else
            {
                // Not returning here lets the destination check also run, so both messages can
                // build up in StateDetails.
                user.UserIsInSource = false;

                Log.ConsoleError("{{{0}}} User not found in source", user.Email);
                user.StateDetails = user.StateDetails + "User not found in source; ";
            }

            //Check that the user does not already exist in the destination database.
            if (!destinationDb.CheckForUser(user))
            {
                user.UserIsNotInDestination = true;
            }
            else
            {
                user.UserIsNotInDestination = false;

                Log.ConsoleError("{{{0}}} User already exists in destination", user.Email);
                user.StateDetails = user.StateDetails + "User already exists in destination; ";
            }

            // Short-circuit order matters: data is loaded only when the user is in the source and
            // not in the destination, and destination data only after source data loaded.
            if (user.UserIsInSource && user.UserIsNotInDestination && sourceDb.LoadUserSourceData(user) && destinationDb.LoadUserDestinationData(user))
            {
                //Check the version of the source and destination servers is compatible with Enterprise Transporter.
                if (appVersion != Constants.VersionIgnore)
                {
                    Version userSrcServerVersion = new Version(user.SrcServerVersion.Major, user.SrcServerVersion.Minor, user.SrcServerVersion.Build);
                    Version userDestServerVersion = new Version(user.DestServerVersion.Major, user.DestServerVersion.Minor, user.DestServerVersion.Build);

                    // The incompatibility applies when the tool is older than either server.
                    if ((appVersion < userSrcServerVersion) || (appVersion < userDestServerVersion))
                    {
                        user.VersionIncompatibility = true;

                        if (appVersion < userSrcServerVersion)
                        {
                            Log.ConsoleError("{{{0}}} Enterprise Transporter Version [{1}] is less than Source BES Version [{2}]", user.Email, appVersion.ToString(), user.SrcServerVersion);
                        }

                        if (appVersion < userDestServerVersion)
                        {
                            Log.ConsoleError("{{{0}}} Enterprise Transporter Version [{1}] is less than Destination BES Version[{2}]", user.Email, appVersion.ToString(), user.DestServerVersion);
                        }
                    }
                    //Are the BES versions compatible with the current tool version?
                    else if ((user.SrcServerVersion.Major < appVersion.Major) && (user.DestServerVersion.Major < appVersion.Major))
                    {
                        // Flagged only when both servers have a lower major than the tool.
                        // Example: with tool major 5, source 4 and destination 4 are flagged,
                        // while source 4 and destination 5 pass.
                        user.VersionIncompatibility = true;

                        Log.ConsoleError("{{{0}}} Migration from BES[{1}] to BES[{2}] is not supported by this Enterprise Transporter Version.", user.Email, user.SrcServerVersion, user.DestServerVersion);
                    }
                }

                //Check if option bulk but users are not in the same SRP
                if (optionBulk && !string.IsNullOrEmpty(user.SrcRoutingInfo) && (user.SrcRoutingInfo != user.DestRoutingInfo))
                {
                    // An empty SrcRoutingInfo never sets the mismatch flag, whatever the
                    // destination value.
                    user.BulkSrpIdMismatch = true;
                }

                // The mixed-mode result from the global tasks is copied onto every user.
                user.DestUserConfigIdIsAvailable = destinationDb.CheckUserIdAvailable(user);
                user.InvalidDestMixedMode = invalidDestMixedMode;

                user.PublicFoldersPublished = ValidatePublicFolders(user);

                // Looked up only for destination schemas at Version500 or later; otherwise
                // DestBasUserId keeps its prior value.
                if (destinationDb.SchemaVersion >= Constants.Version500)
                {
                    user.DestBasUserId = destinationDb.CheckForExistingBasUser(user);
                }

                //Check that ITPolicy will be applied
                if ((user.DeviceVersion == null) || (user.DeviceVersion < Constants.Version402))
                {
                    // A null DeviceVersion takes this branch. A missing mapping table only matters
                    // when the user has a PIN.
                    if (!destinationDb.HasPolicyKeyMappingTable && !string.IsNullOrEmpty(user.Pin))
                    {
                        Log.Warning("{{{0}}} User requires the ITPolicyKeyMapping table which does not exist", user.Email);
                        user.PolicyCanBeApplied = false;
                    }
                    else
                    {
                        user.PolicyCanBeApplied = true;
                    }
                }
                    //Version 4.3 devices don't accept new ITPolicy info unless device is re-activated
                else if ((user.DeviceVersion > Constants.Version430) && (user.DeviceVersion < Constants.Version450))
                {
                    // Only a routing mismatch sets PolicyCanBeApplied false here; with equal
                    // routing the value is left as it was.
                    if (user.SrcRoutingInfo != user.DestRoutingInfo)
                    {
                        Log.Warning("{{{0}}} Device version will not accept new ITPolicy without re-activation", user.Email);
                        user.PolicyCanBeApplied = false;
                    }

                    //Version 4.3 devices don't complete the SYNCHAPPDATA_CHUNKED OTA message because the remote device will
                    //  have already and its waiting for the server to send something that it doesn't have.
                    //If memory isn't available on the BES it will just be sent it over a later SYNCHAPPDATA.
                    user.DeviceCanSlowSync = false;
                }
                else
                {
                    // Devices exactly at Version430 or Version450, and those above Version450,
                    // land here.
                    user.PolicyCanBeApplied = true;
                }

                //Should we warn the user about the potential to lose work queue items?
                if ((user.MailStoreType == MailStoreType.GroupWise) && user.SrcServerVersion < Constants.Version500)
                {
                    // Counted only for GroupWise stores on a source below Version500; otherwise
                    // PendingWorkQueueItems is not set here.
                    user.PendingWorkQueueItems = sourceDb.GetWorkQueueItemCount(user);
                }

                //Is there a pre-check on source and destination for the Data Replication Service?
                if (sourceDb.IsDomino() || destinationDb.IsDomino())
                {
                    Notes user_NotesObj = null;
                    // Checked before indexing because the indexer throws when the key is missing.
                    if (notesDict.ContainsKey(threadIndex))
                    {
                        user_NotesObj = notesDict[threadIndex];
                    }

                    if (user_NotesObj == null)
                    {
                        // Validation still continues to user.Validate with a null Notes object.
                        Log.Error("{{{0}}} Notes object not instantiated", user.Email);
                    }
                    else if (!string.IsNullOrEmpty(user.MailStoreDisplayName))
                    {
                        //Is the DRS running on the source?
                        if (!user_NotesObj.SkipDominoBbsdReplication)
                        {
                            user.CheckNotesOnServer(user_NotesObj, user.SrcServiceName, false);
                        }

                        //Is the DRS running on the destination?
                        if (!user_NotesObj.SkipDominoBbsdValidation || !user_NotesObj.SkipDominoBbsdReplication)
                        {
                            // The destination is checked if either skip flag is false, so
                            // replication checks alone also trigger it.
                            user.CheckNotesOnServer(user_NotesObj, user.DestServiceName, true);
                        }

                        //Is the state database okay on the source or destination?
                        if (!user_NotesObj.SkipDominoBbsdValidation)
                        {
                            if (user_NotesObj.SkipDominoBbsdReplication)
                            {
                                // With replication skipped, the destination state database is read
                                // only for a server in ServersPassed, or one whose only failure
                                // was NoPermissionToReplicate. Any other server is marked Unknown.
                                if (BlackBerryUser.ServersPassed.Contains(user.DestServiceName) ||
                                    (BlackBerryUser.ServersFailed.ContainsKey(user.DestServiceName) && BlackBerryUser.ServersFailed[user.DestServiceName] == NotesState.NoPermissionToReplicate))
                                {
                                    user.CheckStateDatabase(user_NotesObj, user.DestServiceName, true);
                                }
                                else
                                {
                                    user.DestBbsdState = NotesState.Unknown;
                                }
                            }
                            else if (BlackBerryUser.ServersPassed.Contains(user.SrcServiceName))
                            {
                                // The source state database is read only for a source already in
                                // ServersPassed; otherwise it is marked Unknown.
                                user.CheckStateDatabase(user_NotesObj, user.SrcServiceName, false);
                            }
                            else
                            {
                                user.SrcBbsdState = NotesState.Unknown;
                            }

                            //Check whether the state database is marked for deletion.
                            user.CheckBbsdMarkedForDeletion(user_NotesObj);
                        }
                    }

                    //Check if the user's state database already exists on the destination.
                    if (!string.IsNullOrEmpty(user.MailStoreDisplayName) && destinationDb.CheckDuplicateBbsdOnDestination(user))
                    {
                        // Substring(10) requires a display name of at least 10 characters; a
                        // shorter one throws ArgumentOutOfRangeException.
                        string bbsd = user.MailStoreDisplayName.Substring(10);
                        Log.Error("{{{0}}} Notes Error: BBSD:{1} alread exists on {2}", user.Email, bbsd, user.DestServiceName);
                        user.DuplicateUserBbsdExists = true;
                    }
                    else
                    {
                        user.DuplicateUserBbsdExists = false;
                    }

                    //Now perform the validation using the new variables we've collected.
                    userValidationState = user.Validate(true, user_NotesObj);
                }
                else
                {
                    // Non-Domino users are validated without a Notes object.
                    userValidationState = user.Validate(false, null);
                }
            }

            return userValidationState;
        }

        /// <summary>
        /// Does the global migration validation work
        /// </summary>
        internal void DoGlobalValidationTasks()
        {
            Log.ConsoleInfo("Starting global validation tasks");

            // Mixed mode is invalid when the destination schema has the column but at least one
            // server does not support it.
            if (destinationDb.HasDeviceUserIdColumn && !destinationDb.AllServersSupportDeviceUserId())
            {
                // Static, so the result is shared by every handler instance and copied onto each
                // user.
                invalidDestMixedMode = true;
            }
            else
            {
                invalidDestMixedMode = false;
            }

            if (destinationDb.HasBasInstalled && BasTestRequired)
            {
                BasCommand basCommand;
                // Schema Version501 and later use the web service command; older schemas use the
                // BUA client.
                if(DestinationDatabase.Instance.SchemaVersion >= Constants.Version501)
                {
                    basCommand = new WSBasCommand(destinationDb);
                }
                else
                {
                    basCommand = new BuaBasCommand(destinationDb);
                }

                // The BUA client check applies only to pre-Version501 schemas, so the web service
                // path never needs it.
                if (DestinationDatabase.Instance.SchemaVersion < Constants.Version501 && !UmtController.CheckForBuaClient())
                {
                    BasState = BasValidationState.BuaNotInstalled;

                    Log.Warning("BAS test call skipped - BUA client not found");
                }
                else if (string.IsNullOrEmpty(BasCommand.BasUserName) || string.IsNullOrEmpty(BasCommand.BasPassword))
                {
                    // Credentials are checked before any call, so a missing user name or password
                    // never reaches BAS.
                    BasState = BasValidationState.MissingCredentials;

                    Log.Warning("BAS test call skipped due to missing credentials");
                }
                else
                {
                    // Only this branch contacts BAS. If BAS is not installed or no test is
                    // required, BasState keeps its previous value.
                    BasState = basCommand.TestBasCommand();
                }
            }

            Log.ConsoleInfo("Global validation tasks completed");
        }

        /// <summary>
        /// Identify it the user has published any Public Folders AND whether or not all of them exist on the destination server.
        /// </summary>
        internal bool ValidatePublicFolders(BlackBerryUser user)
        {
            //Check if the source server is pre 5.0 which doesn't support Public Folders
            if (user.SrcServerVersion < Constants.Version500)
            {
                // Source servers below Version500 are treated as having no published folders.
                return true;
            }

            //If the source doesn't have any synced folders return immediately
            object[] syncedFolders = sourceDb.GetSyncedPublicFolders(user);

            // No synced folders means nothing needs to exist on the destination.
            if (syncedFolders.Length <= 0)
            {
                return true;
            }

            //If the destination server is pre 5.0 it'll need to be upgraded before migrating users with Public Folders
            if (user.DestServerVersion < Constants.Version500)
            {
                // Folders exist, but a destination below Version500 cannot hold them.
                return false;
            }

            using (DbTransaction transaction = destinationDb.BeginTransaction())
            {
                foreach (object syncFolder in syncedFolders)
                {
                    //If any of the comparisons fail, ensure that the transaction is closed before returning otherwise the
                    //  removal of the lock and satellite tables will fail.  The transaction will likely autorollback/timeout
                    //  even though this isn't a write transaction.
                    if (destinationDb.GetSyncFolderId(user, transaction, syncFolder) == 0)
                    {
                        // An id of 0 from GetSyncFolderId fails the check on the first missing
                        // folder.
                        transaction.Connection.Close();

                        return false;
                    }
                }

                // Reached only when every folder was found at the destination.
                transaction.Connection.Close();
            }

            //If every published folder exists at the destination return true
            return true;
        }

        /// <summary>
        /// Gets or sets the state(invalid/no source/valid) of the BAS services on the destination server
        /// </summary>
        public static BasValidationState BasState
        {
            get
            {
                // Static, so one value is shared by all handlers and set by the global tasks.
                return basState;
            }
            set
            {
                basState = value;
            }
        }

        /// <summary>
        /// Get or sets the value of the bulk option selected by the tool user
        /// This value is used in validation tasks.
        /// </summary>
        public bool OptionBulk
        {
            get
            {
                return optionBulk;
            }
            set
            {
                optionBulk = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not a BAS test is required
        /// </summary>
        public bool BasTestRequired
        {
            get
            {
                return basTestRequired;
            }
            set
            {
                basTestRequired = value;
            }
        }

        #region fields

        /// <summary>
        /// Taken from the executing assembly, so it has four parts including Revision.
        /// </summary>
        static Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
        private static BasValidationState basState = BasValidationState.Unknown;
        object globalValidationLocker = new Object();
        bool globalValidationComplete;
        static bool invalidDestMixedMode = false;
        ISourceDatabase sourceDb = null;
        IDestinationDatabase destinationDb = null;
        private bool optionBulk = false;
        private bool basTestRequired = false;
        /// <summary>
        /// One Notes entry per worker index; ConcurrentDictionary because workers read it while
        /// CleanupThread removes entries.
        /// </summary>
        internal System.Collections.Concurrent.ConcurrentDictionary<int, Notes> notesDict = new System.Collections.Concurrent.ConcurrentDictionary<int, Notes>();
        /// <summary>
        /// Reassigned on every Start loop pass, so it holds only the last worker's Notes object.
        /// </summary>
        private Notes notesObj = null;

        #endregion
    }
}
