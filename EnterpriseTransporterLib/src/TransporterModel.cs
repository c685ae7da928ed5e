// Standard headers
using System;
using System.Globalization;
using System.Collections.ObjectModel;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Model provides a level of indirection between UI and Transporter class
    /// </summary>
    public class TransporterModel : IDisposable
    {
        #region Data Members
        
        /// <summary>
        /// Tranporter object, responsible for all the activity.
        /// </summary>
        private Transporter transporter;

        /// <summary>
        /// The manifest model
        /// </summary>
        private IManifestModel manifestModel;

        /// <summary>
        /// Flag to indicate that Preview has completed
        /// </summary>
        private bool previewComplete;

        /// <summary>
        /// Flag to indicate that Preview has started
        /// </summary>
        private bool previewStarted;

        /// <summary>
        /// Flag to indicate the Execute has completed
        /// </summary>
        private bool executeComplete;

        /// <summary>
        /// Flag to indicate that Execute has started
        /// </summary>
        private bool executeStarted;

        /// <summary>
        /// Number of users already processed in Preview phase
        /// </summary>
        private int previewProcessed;

        /// <summary>
        /// Number of users that already passed Preview without warnings
        /// </summary>
        private int previewValid;

        /// <summary>
        /// Keeps track of number of users that already passed Preview with warnings
        /// </summary>
        private int previewWarnings;

        /// <summary>
        /// Number of users which were determined to be 'invalid'
        /// </summary>
        private int previewInvalid;

        /// <summary>
        /// Number of users determined to be skipped in Preview phase
        /// </summary>
        private int previewSkipped;

        /// <summary>
        /// Number of users already processed in Execute (migration) phase
        /// </summary>
        private int migrateProcessed;

        /// <summary>
        /// Number of users that were moved to the new server successfully
        /// </summary>
        private int migratedMoved;

        /// <summary>
        /// Number of users currently being transported
        /// </summary>
        private int migrateActive;

        /// <summary>
        /// Number of users that failed in transport
        /// </summary>
        private int migrateFailed;

        /// <summary>
        /// Number of users that migrated with warnings
        /// </summary>
        private int migrateWarnings;

        /// <summary>
        /// Number of users that were skipped in migration phase
        /// </summary>
        private int migrateSkipped;

        /// <summary>
        /// Flag that determines whether or not to terminate current Transporter run
        /// </summary>
        private bool abort;

        /// <summary>
        /// Hard shutdown indicator flag
        /// </summary>
        private bool hardshutdown;

        /// <summary>
        /// Flag to indicate whether or not completion of shutdown (was successful, graceful or no?)
        /// </summary>
        private bool shutdownDone;

        /// <summary>
        /// Lock object
        /// </summary>
        private readonly object propertiesLock = new object();

        /// <summary>
        /// Delegate for the NotifyEvent event 
        /// </summary>
        private event EventHandler<EventArgs> notifyEvent;

        #endregion        

        /// <summary>
        /// Initializes a new instance of the TransporterModel class.
        /// </summary>
        public TransporterModel()
        {
            // The model creates and owns the transporter, and releases it in Dispose.
            transporter = new Transporter();
        }

        /// <summary>
        /// Raises a NotifyEvent event
        /// </summary>
        public void Notify()
        {
            // Handlers run synchronously on the calling thread, which may be the transporter's
            // worker rather than the UI thread.
            if (notifyEvent!=null)
            {
                notifyEvent(this, EventArgs.Empty);                 
            }
        }

        /// <summary>
        /// Sets the manifest model
        /// </summary>
        /// <param name="manifestModel">The Manifest Model Object</param>
        public void SetManifestModel(IManifestModel manifestModel)
        {
            // Start and CheckUserCount dereference this model, so it must be set before any run.
            // The transporter receives the same instance.
            this.manifestModel = manifestModel;
            transporter.SetManifest(manifestModel);
        }

        /// <summary>
        /// Updates UI progress bar(s)
        /// </summary>
        /// <param name="user">The Blackberry User</param>
        public void UpdateJobStatus(BlackBerryUser user)
        {
            // Determine if status of user falls into one or more categories, and pass these statuses
            // to Presenter for further processing

            if (this.previewStarted && !this.previewComplete)
            {
                // Processed rises for every call in this phase, but a user matching none of the
                // states below adds to no category, so Processed can exceed the sum of the
                // categories. Each += reads and writes through separate locked accessors.
                this.PreviewProcessed += 1;
                if (user.State == BlackBerryUserStatus.ValidationCompleteSuccess)
                {
                    this.PreviewValid += 1;
                }
                else if (user.State == BlackBerryUserStatus.ValidationCompleteWarnings)
                {
                    this.PreviewWarnings += 1;
                }
                else if (user.State == BlackBerryUserStatus.ValidationFailed)
                {
                    this.PreviewInvalid += 1;
                }
                else if (user.Skipped)
                {
                    this.PreviewSkipped += 1;
                }

                Log.Debug(
                    "Transporter Preview Status: Processed={0}, Valid={1}, Warnings={2}, Invalid={3}, Skipped={4}",
                    this.PreviewProcessed,
                    this.PreviewValid,
                    this.PreviewWarnings,
                    this.PreviewInvalid,
                    this.PreviewSkipped);
            }

            if (this.executeStarted && !this.executeComplete)
            {
                this.MigrateProcessed += 1;
                // Active drops by one for every processed user and is reset to zero only in Start.
                // Its setter raises Notify, so an Execute update notifies twice: once here and
                // once at the end of this method.
                this.MigrateActive -= 1;
                // A skipped user never counts as moved, even in a success state. The branches are
                // tried in order, so a skipped user whose state is MigrationFailed counts as
                // failed, not skipped.
                if (!user.Skipped && (user.State == BlackBerryUserStatus.MigrationCompleteSuccess || user.State == BlackBerryUserStatus.MigrationCompletePending))
                {
                    this.MigratedMoved += 1;
                }
                else if (user.State == BlackBerryUserStatus.MigrationFailed || user.State == BlackBerryUserStatus.ValidationFailed 
                    || user.State == BlackBerryUserStatus.ValidationCompleteWarnings || user.State == BlackBerryUserStatus.ReplicationFailed)
                {
                    this.MigrateFailed += 1;
                }
                else if (user.State == BlackBerryUserStatus.MigrationCompleteWarnings)
                {
                    this.MigrateWarnings += 1;
                }
                else if (user.Skipped || user.State == BlackBerryUserStatus.MigrationSkippedDueToValidationFailure)
                {
                    this.MigrateSkipped += 1;
                }

                Log.Debug(
                    "Transporter Migrate Status: Processed={0}, Moved={1}, Failed={2}, Moved With Warnings={3}, Skipped={4}",
                    this.MigrateProcessed,
                    this.MigratedMoved,
                    this.MigrateFailed,
                    this.MigrateWarnings,
                    this.MigrateSkipped);
            }

            // Raised on every call, even when no phase is running.
            Notify();
        }

        #region Execution Control

        /// <summary>
        /// Distinguishes between runs
        /// </summary>
        /// <param name="execute">True to run in Execute mode, false in Preview mode</param>
        /// <returns>True if operation succeeded, else false</returns>
        public bool Start(bool execute)
        {
            // Fail if source and destination servers are the same
            if (PropertiesModel.Instance["destDBConnString"] != null && PropertiesModel.Instance["srcDBConnString"] != null)
            {
                // SqlConnectionStringBuilder throws ArgumentException on a malformed connection
                // string, and nothing here catches it.
                System.Data.SqlClient.SqlConnectionStringBuilder connectionStringDest = new System.Data.SqlClient.SqlConnectionStringBuilder(PropertiesModel.Instance["destDBConnString"]);
                System.Data.SqlClient.SqlConnectionStringBuilder connectionStringSource = new System.Data.SqlClient.SqlConnectionStringBuilder(PropertiesModel.Instance["srcDBConnString"]);
                
                // The catalog and data source names are compared with exact, case-sensitive string
                // equality. The check runs only when both connection strings are configured.
                if (connectionStringDest.InitialCatalog == connectionStringSource.InitialCatalog &&
                    connectionStringDest.DataSource == connectionStringSource.DataSource)
                {
                    Log.ConsoleError("Transporter.start failed becuase the Source and Destination point to the same database.");
                    return false;
                }                
            }

            //if user count limit is reached, return
            if (!this.CheckUserCount())
            {
                return false;
            }
            
            // The transporter gets its back-reference to this model before it is started, so it
            // can report progress from the first user on.
            transporter.SetTransporterModel(this);
            // Clearing these flags keeps an earlier aborted or hard-stopped run from sending the
            // next Stop call down the abort path.
            this.abort = false;
            this.hardshutdown = false;
            shutdownDone = false;
            // Console bulk mode overrides the manifest options the user chose. It then reloads the
            // users from the default source server before the run begins.
            if (PropertiesModel.Instance.Contains("console") && manifestModel.OptionBulk)
            {                
                Log.Debug("Running in console bulk mode");
                manifestModel.OptionIgnoreWarnings = true;
                manifestModel.OptionTriggerSlowSync = false;
                manifestModel.OptionTurbo = true;
                System.Data.DataTable dt1 = manifestModel.GetUserDataTable(manifestModel.DefaultSourceServer);                
                manifestModel.UpdateUsersFromDataGrid(dt1);
            }


            //reset migration counters and flag for migration phase
            if (execute)
            {
                // The phase flags are written to the fields directly, so no Notify is raised for
                // them and the lock is not taken.
                previewComplete = false;
                previewStarted = false;
                executeComplete = false;
                executeStarted = true;

                // Only the counters of the phase being started are reset; the other phase keeps
                // the values from its last run.
                this.migrateProcessed = 0;
                this.migratedMoved = 0;
                this.migrateActive = 0;
                this.migrateFailed = 0;                
                this.migrateWarnings = 0;
                this.migrateSkipped = 0;
                
                Log.ConsoleInfo("Migration Starting");
                Log.ConsoleInfo("Manifest: {0}", manifestModel.ManifestPath);
                Log.ConsoleInfo("Preparing to process {0} users", manifestModel.TotalUsersCount);
            }
            else    // reset preview counters and flag to preview phase
            {
                previewComplete = false;
                previewStarted = true;
                executeComplete = false;
                executeStarted = false;
                
                this.previewProcessed = 0;
                this.previewValid = 0;
                this.previewWarnings = 0;
                this.previewInvalid = 0;
                this.previewSkipped = 0;
                
                Log.ConsoleInfo("Preview Starting");
                Log.ConsoleInfo("Manifest: {0}", manifestModel.ManifestPath);
                Log.ConsoleInfo("Preparing to process {0} users", manifestModel.TotalUsersCount);        
            }


            // The result is whatever the transporter reports. Flags and counters have already been
            // reset even if it returns false.
            return transporter.Start(execute);
        }

        /// <summary>
        /// Stops Transporter
        /// </summary>
        /// <param name="shutdownType">Describes how Transporter should be shutdown (as a result of error,
        /// aborted by the user or successfully completed run)</param>
        public void Stop(ShutdownType shutdownType)
        {
            // The hard-shutdown flag is sticky: only Start clears it.
            if (shutdownType == ShutdownType.Hard)
            {
                this.hardshutdown = true;
            }

            // This path runs only after an earlier non-Finished Stop set abort. It stops the
            // transporter, closes whichever phase was running, logs it as aborted and skips the
            // user summary.
            if (this.abort)
            {
                transporter.Stop(shutdownType);

                if (this.previewStarted && !this.previewComplete)
                {
                    this.previewComplete = true;
                    // Setting the property rather than the field raises Notify here, and again at
                    // the end of this branch.
                    this.PreviewStarted = false;
                    Log.ConsoleWarning("Preview Aborted!");
                }
                else if (this.executeStarted && !this.executeComplete)
                {
                    this.executeComplete = true;
                    this.ExecuteStarted = false;
                    Log.ConsoleWarning("Migration Aborted!");
                }

                // ShutdownDone becomes true only when a Hard stop was requested earlier and this
                // call reports Finished. Start is the only place that clears it.
                if (this.hardshutdown && shutdownType == ShutdownType.Finished)
                {
                    this.shutdownDone = true;
                }

                manifestModel.UpdateLastRunDuration();

                this.Notify();

                return;
            }

            if (shutdownType == ShutdownType.Finished)
            {
                // Print out summary information, including batch processed users                
                ReadOnlyCollection<BlackBerryUser> users = manifestModel.GetUsers(null);
                Log.ConsoleInfo("**** START USER SUMMARY ****");
                foreach (BlackBerryUser u in users)
                {                    
                    // A skipped user is always reported as Skipped, whatever state it reached.
                    BlackBerryUserStatus state = (u.Skipped ? BlackBerryUserStatus.Skipped : u.State );
                    Log.ConsoleInfo("{{{0}}} \t\t\t {1}", u.Email, state.ToString());                    
                }    
                Log.ConsoleInfo("**** END USER SUMMARY ****");

                if (this.previewStarted && !this.previewComplete)
                {
                    this.previewComplete = true;
                    this.PreviewStarted = false;
                    Log.ConsoleInfo("Preview Complete!");
                }
                else if (this.executeStarted && !this.executeComplete)
                {
                    this.executeComplete = true;
                    this.ExecuteStarted = false;
                    Log.ConsoleInfo("Migration Complete!");
                }

                // The Finished path records the run duration and notifies before the transporter
                // is stopped below.
                this.manifestModel.UpdateLastRunDuration();
                this.Notify();
            }
            else
            {
                // Not finished - mark the run as aborted
                this.abort = true;           
            }

            transporter.Stop(shutdownType);            
        }

        /// <summary>
        /// Checks if the operator has reached user count limit.
        /// </summary>
        /// <returns>True if number of users in the manifest is withing the allowed limit.</returns>
        private bool CheckUserCount()
        {   
            // A default of 2000 is used when the setting is missing or cannot be parsed.
            int maxUserCount = 2000;
                               
            if (!PropertiesModel.Instance.Contains("maxNumberOfUsers"))
            {   
                Log.Debug("'maxNumberOfUsers' value is missing in the configuration file. Using the default value: {0}.", maxUserCount);
            }
            else
            {
                try
                {
                    // Only format and overflow errors fall back to the default. Any other
                    // exception from the conversion propagates out of Start.
                    maxUserCount = Convert.ToInt32(PropertiesModel.Instance["maxNumberOfUsers"], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    Log.Debug("Failed to parse value for the 'maxNumberOfUsers'. Using the default value: {0}.", maxUserCount);
                }
                catch (OverflowException)
                {
                    Log.Debug("Invalid value was found for the 'maxNumberOfUsers'. Using the default value: {0}.", maxUserCount);
                }
            }
            
            // The test is strictly greater, so with the default a manifest of exactly 2000 users
            // is accepted and 2001 is rejected.
            if (manifestModel.TotalUsersCount > maxUserCount)
            {
                Log.ConsoleError("Transporter.start failed becuase the manifest contains {0} users while only {1} is allowed.",
                 manifestModel.TotalUsersCount, maxUserCount);
                return false;
            }

            return true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// An event that fires when notify() is called. Do not call notify() from the event handler 
        /// to avoid infinite loop.
        /// </summary>
        public event EventHandler<EventArgs> NotifyEvent
        {
            add
            {
                this.notifyEvent += value;
            }

            remove
            {
                this.notifyEvent -= value;
            }
        }

        /// <summary>
        /// Boolean value that indicates whether or not to abort the current run
        /// </summary>
        public bool Abort
        {
            get
            {
                return this.abort;
            }
        }

        #region Preview properties

        /// <summary>
        /// Boolean flag that indicates whether or not the Preview phase has completed
        /// </summary>
        public bool PreviewComplete
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.previewComplete;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.previewComplete = value;
                }
                // Notify is raised outside the lock, so handlers run without holding
                // propertiesLock. Setting this, the other phase flags or MigrateActive from a
                // handler raises Notify again.
                Notify();
            }
        }

        /// <summary>
        /// Boolean flag that indicates whether or not the Preview phase has started
        /// </summary>
        public bool PreviewStarted
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.previewStarted;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.previewStarted = value;
                }
                Notify();
            }
        }

        /// <summary>
        /// Boolean flag that indicates whether or not the Execute phase has completed
        /// </summary>
        public bool ExecuteComplete
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.executeComplete;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.executeComplete = value;
                }
                Notify();
            }
        }

        /// <summary>
        /// Boolean flag that indicates whether or not execute phase has started
        /// </summary>
        public bool ExecuteStarted
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.executeStarted;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.executeStarted = value;
                }
                Notify();
            }
        }

        /// <summary>
        /// Gets total number of users in the manifest
        /// </summary>
        public int PreviewTotal
        {
            get
            {
                lock (this.propertiesLock)
                {
                    // The manifest model must be set before this is read; the count is live and
                    // not a snapshot taken at Start.
                    return this.manifestModel.TotalUsersCount;
                }
            }
        }

        /// <summary>
        /// Keeps track of number of users processed in Preview
        /// </summary>
        public int PreviewProcessed
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.previewProcessed;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    // Counter setters, except MigrateActive, do not raise Notify. UpdateJobStatus
                    // notifies once after all of its updates.
                    this.previewProcessed = value;
                }
            }
        }


        /// <summary>
        /// Keeps track of the number of users that will be successfully moved in Execute phase
        /// (on pass in Preview)
        /// </summary>
        public int PreviewValid
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.previewValid;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.previewValid = value;
                }
            }
        }


        /// <summary>
        /// Keeps track of the number of users that will be successfully moved with warnings
        /// in the Execute phase (on pass in Preview)
        /// </summary>
        public int PreviewWarnings
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.previewWarnings;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.previewWarnings = value;
                }
            }
        }

        /// <summary>
        /// Keeps track of the number of users that will fail in Execute phase
        /// </summary>
        public int PreviewInvalid
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.previewInvalid;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.previewInvalid = value;
                }
            }
        }

        /// <summary>
        /// Keeps track of the number of users that will be skipped in Execute phase
        /// </summary>
        public int PreviewSkipped
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.previewSkipped;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.previewSkipped = value;
                }
            }
        }

        #endregion                
        

        #region Execute Progress Properties

        /// <summary>
        /// Gets total number of users in the manifest
        /// </summary>
        public int MigrateTotal
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.manifestModel.TotalUsersCount;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of users processed in the execute phase
        /// </summary>
        public int MigrateProcessed
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.migrateProcessed;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.migrateProcessed = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of users successfully transported in execute phase
        /// </summary>
        public int MigratedMoved
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.migratedMoved;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.migratedMoved = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of users currently being transported
        /// </summary>
        public int MigrateActive
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.migrateActive;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.migrateActive = value;
                }
                // Unlike the other counters, this one notifies on every change.
                Notify();
            }
        }

        /// <summary>
        /// Gets or sets the number of users that failed in Execute phase
        /// </summary>
        public int MigrateFailed
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.migrateFailed;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.migrateFailed = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of users that were transported in Execute phase but
        /// errors were encountered
        /// </summary>
        public int MigrateWarnings
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.migrateWarnings;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.migrateWarnings = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of users skipped in the Execute (migration) phase
        /// </summary>
        public int MigrateSkipped
        {
            get
            {
                lock (this.propertiesLock)
                {
                    return this.migrateSkipped;
                }
            }

            set
            {
                lock (this.propertiesLock)
                {
                    this.migrateSkipped = value;
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Boolean flag that determines whether or not shutdown has completed
        /// </summary>
        public bool ShutdownDone
        {
            get
            {
                return this.shutdownDone;
            }
        }

        /// <summary>
        /// Boolean flag that indicates Hard Shutdown
        /// </summary>
        public bool HardShutdown
        {
            get
            {
                return this.hardshutdown;
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Public Dispose method.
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
                // The transporter is released only on an explicit Dispose, not from a finalizer
                // path.
                transporter.Dispose();
            }
        }
        #endregion
    }
}
