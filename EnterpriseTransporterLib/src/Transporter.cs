/*
 * Builds a migration pipeline of handlers that all feed through one FlowHandler, configures them
 * from PropertiesModel and the manifest, and starts and stops the flow. The constructor creates
 * every handler around the shared flowHandler and the SourceDatabase/DestinationDatabase
 * singletons, then subscribes OnJobNotify for progress. Start sets the mode, syncs policy keys in
 * execute mode, applies properties, and registers handlers according to the mode, Domino
 * involvement and the manifest's bulk and turbo options. SetManifest must come before Start,
 * because SetProperties and Start read manifestModel directly. SetTransporterModel must come
 * before the flow reports progress. Stop with Finished unregisters the same set of handlers that
 * Start registered.
 */
using System;
using System.Globalization;
using System.IO.Pipes;
using System.Diagnostics;
using System.Threading;
using Torrora.Enterprise.Brk;
using System.Security.Cryptography.X509Certificates;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Owns every handler it creates and disposes each of them in Dispose.
    /// </summary>
    internal class Transporter : IDisposable
    {
        /// <summary>
        /// The SQL minumum timeout value.
        /// </summary>
        const int MinSqlCommandTimeOut = 30;

        /// <summary>
        /// The max SQL timeout value.
        /// For ADO.NET - Gets or sets the wait time before terminating the attempt to execute a command and generating an error. The time (in seconds) to wait for the command to execute. The default is 30 seconds.
        /// Data Type 32-bit signed integer. It can't be larger than 2147483647.
        /// </summary>
        const int MaxSqlCommandTimeOut = 600;


        /// <summary>
        /// The SQL Bulk Timeout value in seconds for WaitTimeout property.
        /// The time in seconds to wait for the SqlBulkCopy operation to complete before timing out. The default value is 30.
        /// </summary>
        const int MinSqlBulkTimeout = 30;

        /// <summary>
        /// The max SQL Bulk Timeout value in seconds
        /// The maximum number of seconds for the operation to complete. A value of 0 indicates an infinite wait.
        /// Restricting to 4 hours (60 seconds * 60 minutes/hour * 4 hours)
        /// </summary>
        const int MaxSqlBulkTimeOut = 4 * 60 * 60; // 4 hours in seconds

        /// <summary>
        /// Seconds to hours
        /// </summary>
        const int SecondsToHours = 60 * 60; // seconds in an hour



        /// <summary>
        /// Central coordinator; every other handler is constructed with it, and its NotifyEvent
        /// drives OnJobNotify.
        /// </summary>
        private FlowHandler flowHandler;
        private UserValidationHandler userValidationHandler;
        /// <summary>
        /// Registered only in execute mode, when either side is Domino and
        /// skipDominoBBSDReplication is false.
        /// </summary>
        private SDBReplicationHandler sdbReplicationHandler;
        private UserDisableHandler userDisableHandler;
        private UserMigrationHandler userMigrationHandler;
        private UserDeletionHandler userDeletionHandler;
        private WaitHandler waitHandler;
        private ITAdminHandler itAdminHandler;
        private RollbackHandler rollbackHandler;
        /// <summary>
        /// Unlike the other handlers, its first constructor argument comes from the maxBuaThreads
        /// property rather than the constant 1.
        /// </summary>
        private BasHandler basHandler;
        /// <summary>
        /// Assigned only through SetTransporterModel; OnJobNotify dereferences it, so it must be
        /// set before any notification arrives.
        /// </summary>
        private TransporterModel transporterModel;
        /// <summary>
        /// Assigned through SetManifest; Start, Stop(Finished) and SetProperties all read its
        /// options without a null check.
        /// </summary>
        private IManifestModel manifestModel;

        /// <summary>
        /// Kept in step with flowHandler.ExecuteMode through the ExecuteMode property setter;
        /// assign it only through that property.
        /// </summary>
        private bool executeMode;
        /// <summary>
        /// Defaults to false and changes only when the property is present. Start and
        /// Stop(Finished) both test it, so registration and unregistration of the replication
        /// handler match.
        /// </summary>
        private bool skipDominoBBSDReplication;

        public Transporter()
        {
            // All handlers share this flowHandler. Each of them receives 1 as its first argument,
            // except basHandler, which receives providerCapacity.
            flowHandler = new FlowHandler(1);
            userValidationHandler = new UserValidationHandler(1, flowHandler, SourceDatabase.Instance, DestinationDatabase.Instance);
            sdbReplicationHandler = new SDBReplicationHandler(1, flowHandler);
            userDisableHandler = new UserDisableHandler(1, flowHandler, SourceDatabase.Instance);
            userMigrationHandler = new UserMigrationHandler(1, flowHandler, SourceDatabase.Instance, DestinationDatabase.Instance);
            userDeletionHandler = new UserDeletionHandler(1, flowHandler, SourceDatabase.Instance);
            waitHandler = new WaitHandler(1, flowHandler);
            itAdminHandler = new ITAdminHandler(1, flowHandler, DestinationDatabase.Instance);
            rollbackHandler = new RollbackHandler(1, flowHandler, SourceDatabase.Instance, DestinationDatabase.Instance);
            // Default used when maxBuaThreads is absent, unparsable or less than 1.
            int providerCapacity = 2;
            int maxBuaThreads;

            if (PropertiesModel.Instance.Contains("maxBuaThreads"))
            {
                try
                {
                    // For example, "4" gives a capacity of 4. "abc" raises FormatException, and
                    // "0" or "-3" are turned into an OverflowException so that one catch handles
                    // both an out-of-range value and a number too large for int.
                    maxBuaThreads = int.Parse(PropertiesModel.Instance["maxBuaThreads"], CultureInfo.InvariantCulture);
                    if (maxBuaThreads < 1)
                    {
                        throw new OverflowException("maxBuaThreads must be greater then 0");
                    }
                    // Assigned only after validation succeeds, so any failure leaves
                    // providerCapacity at 2.
                    providerCapacity = maxBuaThreads;
                }
                catch (FormatException)
                {
                    Log.Warning("Failed to parse value for \"maxBuaThreads\", using default value of {0}", providerCapacity);
                }
                catch (OverflowException)
                {
                    Log.Warning("Invalid value for \"maxBuaThreads\", using default value of {0}", providerCapacity);
                }
            }
            Log.Debug("Using \"maxBuaThreads\" value of {0}", providerCapacity);
            basHandler = new BasHandler(providerCapacity, flowHandler, DestinationDatabase.Instance);
            // OnJobNotify receives a null user for changes in the active-job count and a real user
            // for per-user status updates.
            flowHandler.NotifyEvent += new FlowHandler.NotifyDelegate(OnJobNotify);
        }

        /// <summary>
        /// Returns false without registering or starting anything when SetupDomains fails.
        /// </summary>
        public bool Start(bool execute)
        {

            // Must be set before SetupDomains, which only syncs policy keys when ExecuteMode is
            // true.
            ExecuteMode = execute;

            if (SetupDomains())
            {
                // Runs before registration so handlers already carry their timeouts and options
                // when the flow starts.
                SetProperties();

                // The validation handler is registered in both modes; in non-execute mode it is
                // the only one.
                flowHandler.RegisterHandler(userValidationHandler);

                if (execute)
                {
                    if (SourceDatabase.Instance.IsDomino() || DestinationDatabase.Instance.IsDomino())
                    {
                        if (!skipDominoBBSDReplication)
                        {
                            flowHandler.RegisterHandler(sdbReplicationHandler);
                        }
                    }
                    flowHandler.RegisterHandler(userDisableHandler);
                    flowHandler.RegisterHandler(userMigrationHandler);
                    flowHandler.RegisterHandler(basHandler);
                    flowHandler.RegisterHandler(rollbackHandler);

                    // Bulk mode skips the deletion and wait handlers and the email setup.
                    if (!manifestModel.OptionBulk)
                    {
                        flowHandler.RegisterHandler(userDeletionHandler);
                        flowHandler.RegisterHandler(waitHandler);
                        flowHandler.SetupEmail();
                    }

                    // Turbo mode leaves out the IT admin handler.
                    if (!manifestModel.OptionTurbo)
                    {
                        flowHandler.RegisterHandler(itAdminHandler);
                    }
                }

                BlackBerryUser.ClearValidationResults();
                flowHandler.Start();

                return true;
            }
            return false;
        }

        /// <summary>
        /// A null user means only the count of active jobs changed, so the model is refreshed from
        /// flowHandler.ActiveJobs without a per-user update.
        /// </summary>
        public void OnJobNotify(BlackBerryUser user)
        {
            if (user == null)
            {
                transporterModel.MigrateActive = flowHandler.ActiveJobs;
                return;
            }

            transporterModel.UpdateJobStatus(user);
        }

        public IManifestModel GetManifest()
        {
            return manifestModel;
        }

        /// <summary>
        /// The same instance is stored here and passed to flowHandler, so both see the same
        /// options.
        /// </summary>
        public void SetManifest(IManifestModel manifestModel)
        {
            this.manifestModel = manifestModel;
            flowHandler.SetManifest(manifestModel);
        }

        public void SetTransporterModel(TransporterModel transporterModel)
        {
            this.transporterModel = transporterModel;
        }

        /// <summary>
        /// Soft aborts the flow. Hard stops new work, empties every queue, then stops the wait and
        /// IT admin handlers. Finished unregisters handlers and stops the flow normally.
        /// </summary>
        public void Stop(ShutdownType shutdownType)
        {
            switch (shutdownType)
            {
                case ShutdownType.Soft:
                    flowHandler.Abort();
                    break;
                case ShutdownType.Hard:
                    // the order is important here, first stop the adding of handlers
                    flowHandler.RequestToStop();
                    // then clear the queues
                    Log.Info("Start clearing queues.");
                    // flowHandler's own queue is cleared first, then each handler's queue,
                    // including handlers that were never registered in the current mode.
                    flowHandler.ClearQueue();
                    userValidationHandler.ClearQueue();
                    sdbReplicationHandler.ClearQueue();
                    userDisableHandler.ClearQueue();
                    userMigrationHandler.ClearQueue();
                    userDeletionHandler.ClearQueue();
                    basHandler.ClearQueue();
                    waitHandler.ClearQueue();
                    itAdminHandler.ClearQueue();
                    rollbackHandler.ClearQueue();
                    Log.Info("Completed clearing queues.");
                    // then stop the other providers which should be stopped
                    itAdminHandler.RequestToStop();
                    waitHandler.RequestToStop();
                    break;
                case ShutdownType.Finished:
                    // These conditions mirror Start. They read ExecuteMode,
                    // skipDominoBBSDReplication and the manifest options again, so those values
                    // must not change between Start and Stop, or the set unregistered would differ
                    // from the set registered.
                    flowHandler.UnregisterHandler(userValidationHandler);
                    if (ExecuteMode)
                    {
                        if (SourceDatabase.Instance.IsDomino() || DestinationDatabase.Instance.IsDomino())
                        {
                            if (!skipDominoBBSDReplication)
                            {
                                flowHandler.UnregisterHandler(sdbReplicationHandler);
                            }
                        }
                        flowHandler.UnregisterHandler(userDisableHandler);
                        flowHandler.UnregisterHandler(userMigrationHandler);
                        flowHandler.UnregisterHandler(basHandler);
                        flowHandler.UnregisterHandler(rollbackHandler);

                        if (!manifestModel.OptionBulk)
                        {
                            flowHandler.UnregisterHandler(userDeletionHandler);
                            flowHandler.UnregisterHandler(waitHandler);
                        }

                        if (!manifestModel.OptionTurbo)
                        {
                            flowHandler.UnregisterHandler(itAdminHandler);
                        }
                    }
                    flowHandler.Stop();
                    break;
            }
        }

        /// <summary>
        /// In non-execute mode it returns true without touching either database. In execute mode,
        /// Start proceeds only when the policy key sync between destination and source succeeds.
        /// </summary>
        private bool SetupDomains()
        {
            bool result = true;

            if (ExecuteMode)
            {
                GlobalSettingsSync gsync = new GlobalSettingsSync(DestinationDatabase.Instance, SourceDatabase.Instance);
                result = gsync.SyncPolicyKeys();
            }

            return result;
        }

        /// <summary>
        /// Each property is optional; when a key is absent, the handler keeps whatever value it
        /// already holds. Integer properties go through Convert.ToInt32 and flags through
        /// Convert.ToBoolean, both with invariant culture.
        /// </summary>
        internal void SetProperties()
        {
            // Copies whether BAS is installed at the destination onto flowHandler before
            // registration.
            flowHandler.DestHasBASInstalled = DestinationDatabase.Instance.HasBasInstalled;

            if (PropertiesModel.Instance.Contains("skipDominoBBSDReplication"))
            {
                skipDominoBBSDReplication = Convert.ToBoolean(PropertiesModel.Instance["skipDominoBBSDReplication"], CultureInfo.InvariantCulture);
                flowHandler.SkipDominoBBSDReplication = skipDominoBBSDReplication;
            }

            if (PropertiesModel.Instance.Contains("maxMovesPerServer"))
            {
                flowHandler.MaxMovesPerServer = Convert.ToInt32(PropertiesModel.Instance["maxMovesPerServer"], CultureInfo.InvariantCulture);
            }

            if (PropertiesModel.Instance.Contains("waitForStartupUserTimeout"))
            {
                waitHandler.WaitForStartupUserTimeout = Convert.ToInt32(PropertiesModel.Instance["waitForStartupUserTimeout"], CultureInfo.InvariantCulture);
            }

            if (PropertiesModel.Instance.Contains("waitForDisableUserTimeout"))
            {
                waitHandler.WaitForDisableUserTimeout = Convert.ToInt32(PropertiesModel.Instance["waitForDisableUserTimeout"], CultureInfo.InvariantCulture);
            }

            if (PropertiesModel.Instance.Contains("switchServiceDetectTimeout"))
            {
                itAdminHandler.SwitchServiceDetectTimeout = Convert.ToInt32(PropertiesModel.Instance["switchServiceDetectTimeout"], CultureInfo.InvariantCulture);
            }

            if (PropertiesModel.Instance.Contains("switchServiceStatusTimeout"))
            {
                itAdminHandler.SwitchServiceStatusTimeout = Convert.ToInt32(PropertiesModel.Instance["switchServiceStatusTimeout"], CultureInfo.InvariantCulture);
            }

            if (PropertiesModel.Instance.Contains("policyDetectTimeout"))
            {
                itAdminHandler.PolicyDetectTimeout = Convert.ToInt32(PropertiesModel.Instance["policyDetectTimeout"], CultureInfo.InvariantCulture);
            }

            if (PropertiesModel.Instance.Contains("policyStatusTimeout"))
            {
                itAdminHandler.PolicyStatusTimeout = Convert.ToInt32(PropertiesModel.Instance["policyStatusTimeout"], CultureInfo.InvariantCulture);
            }

            if (PropertiesModel.Instance.Contains("preserveUserConfigIdSeed"))
            {
                userMigrationHandler.OptionPreserveUserConfigIdSeed = Convert.ToBoolean(PropertiesModel.Instance["preserveUserConfigIdSeed"], CultureInfo.InvariantCulture);
            }
            // Set on the WSBasCommand type itself, so it is reset to null when the key is absent.
            // A host name from an earlier call does not carry over.
            if (PropertiesModel.Instance.Contains("basUrl"))
            {
                WSBasCommand.BasHostName = PropertiesModel.Instance["basUrl"];
            }
            else
            {
                WSBasCommand.BasHostName = null;
            }

            int sqlConnectionTimeout;

            // Set SQL Timeout from properties.
            if (PropertiesModel.Instance.Contains("sqlCommandTimeout"))
            {
                // For example, 45 is within the range 30 to 600 and goes to both databases. 20 or
                // 900 only logs a warning, and nothing is assigned, so both databases keep their
                // current command timeout.
                sqlConnectionTimeout = 0;
                try
                {
                    Log.Debug("Setting custom SQL Command Timeout.");
                    sqlConnectionTimeout = int.Parse(PropertiesModel.Instance["sqlCommandTimeout"], CultureInfo.InvariantCulture);

                    if (sqlConnectionTimeout < MinSqlCommandTimeOut || sqlConnectionTimeout > MaxSqlCommandTimeOut)
                    {
                        Log.Warning("Invalid value \"{0}\" for sqlCommandTimeout. Value must be a minimum of {1} and maximum of {2}. Using default value of {3} seconds.", sqlConnectionTimeout, MinSqlCommandTimeOut,
                            MaxSqlCommandTimeOut, MinSqlCommandTimeOut);
                    }
                    else
                    {
                        // The source and destination databases receive the same command timeout.
                        SourceDatabase.Instance.SqlCommandTimeout = sqlConnectionTimeout;
                        DestinationDatabase.Instance.SqlCommandTimeout = sqlConnectionTimeout;
                        Log.Debug("SQL Command Timeout value set to {0} seconds", sqlConnectionTimeout);
                    }
                }
                catch (FormatException)
                {
                    string commandTimeout = PropertiesModel.Instance["sqlCommandTimeout"].ToString();
                    Log.Warning("Failed to parse value \"{0}\" for sqlCommandTimeout. Value must be a minimum of {1} and maximum of {2}. Using default value of {3} seconds", commandTimeout, MinSqlCommandTimeOut, MaxSqlCommandTimeOut, MinSqlCommandTimeOut);
                }
            }

            int sqlBulkCopyTimeout;

            // Set SQL Bulk Copy Timeout from properties.
            if (PropertiesModel.Instance.Contains("sqlBulkCopyTimeout"))
            {
                sqlBulkCopyTimeout = 0;
                try
                {
                    Log.Debug("Setting custom SQL Bulk Timeout.");
                    sqlBulkCopyTimeout = int.Parse(PropertiesModel.Instance["sqlBulkCopyTimeout"], CultureInfo.InvariantCulture);

                    // The valid range is 30 to 14400 seconds; for example, 7200 (two hours) is
                    // accepted. The warning shows the maximum as 14400 / 3600 = 4 hours.
                    if (sqlBulkCopyTimeout < MinSqlBulkTimeout || sqlBulkCopyTimeout > MaxSqlBulkTimeOut)
                    {
                        Log.Warning("Invalid value \"{0}\" for sqlBulkCopyTimeout. Value must be a minimum of {1} and maximum of {2} ({3} Hours). Using default value of {4} seconds.", sqlBulkCopyTimeout, MinSqlBulkTimeout,
                            MaxSqlBulkTimeOut, MaxSqlBulkTimeOut / SecondsToHours, MinSqlBulkTimeout);
                    }
                    else
                    {
                        // Only the destination database receives the bulk copy timeout.
                        DestinationDatabase.Instance.SqlBulkCopyTimeout = sqlBulkCopyTimeout;
                        Log.Debug("SQL Bulk Timeout value set to {0} seconds", sqlBulkCopyTimeout);
                    }
                }
                catch (FormatException)
                {
                    // Reached only when int.Parse rejects the text; the database's bulk timeout is
                    // left unchanged.
                    string commandTimeout = PropertiesModel.Instance["sqlBulkCopyTimeout"].ToString();
                    Log.Warning("Failed to parse value \"{0}\" for sqlBulkCopyTimeout. Value must be a minimum of {1} and maximum of {2} ({3} Hours). Using default value of {4} seconds", commandTimeout, MinSqlBulkTimeout, MaxSqlBulkTimeOut, MaxSqlBulkTimeOut / SecondsToHours, MinSqlBulkTimeout);
                }
            }

            int basErrorCountThreshold;
            
            // Set BAS error count threshold from properties.
            if (PropertiesModel.Instance.Contains("basErrorCountThreshold"))
            {
                basErrorCountThreshold = 0;
                try
                {
                    Log.Debug("Setting BAS error count threshold value");
                    // Parsed with InstalledUICulture rather than the invariant culture used
                    // elsewhere, and there is no range check: any integer, including 0 or a
                    // negative one, is stored on the BasCommand type.
                    basErrorCountThreshold = int.Parse(PropertiesModel.Instance["basErrorCountThreshold"], CultureInfo.InstalledUICulture);
                    BasCommand.BasErrorCountThreshold = basErrorCountThreshold;
                    Log.Debug("BAS error count threshold value set to {0}", basErrorCountThreshold);
                }
                catch (FormatException)
                {
                    string basErrorCountThresholdStr = PropertiesModel.Instance["basErrorCountThreshold"].ToString();
                    // On a parse failure, BasCommand.BasErrorCountThreshold is not assigned here;
                    // the message describes 0 as the disabling value.
                    Log.Warning("Failed to parse value \"{0}\" for basErrorCountThreshold. Disabling threshold with default value of 0", basErrorCountThresholdStr);
                }
            }

            if (PropertiesModel.Instance.Contains("certValidationExcludedHosts"))
            {
                // The raw property string goes to X509Utilities unchanged; it alone decides how
                // the host list is split and applied.
                X509Utilities.SetExcludedHosts(PropertiesModel.Instance["certValidationExcludedHosts"]);
            }
            
            // Manifest options are copied last and unconditionally, so manifestModel must be set
            // before Start calls this method.
            userMigrationHandler.OptionTriggerSlowSync = manifestModel.OptionTriggerSlowSync;
            userMigrationHandler.OptionMigrateWlan = manifestModel.OptionMigrateWlan;
            userDisableHandler.OptionBulk = manifestModel.OptionBulk;
            userValidationHandler.OptionBulk = manifestModel.OptionBulk;
            // A BAS test during validation is required exactly when the manifest has assignments.
            userValidationHandler.BasTestRequired = manifestModel.HasAssignments;
        }

        public bool ExecuteMode
        {
            get { return executeMode; }
            // Writes both fields so the Transporter and flowHandler never disagree on the mode.
            set {
                executeMode = value;
                flowHandler.ExecuteMode = value; 
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern; the actual work happens in Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is true, each of the ten handlers is disposed, with flowHandler first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                flowHandler.Dispose();
                userValidationHandler.Dispose();
                sdbReplicationHandler.Dispose();
                userDisableHandler.Dispose();
                userMigrationHandler.Dispose();
                userDeletionHandler.Dispose();
                waitHandler.Dispose();
                itAdminHandler.Dispose();
                rollbackHandler.Dispose();
                basHandler.Dispose();
            }
        }
        #endregion
    }
}
