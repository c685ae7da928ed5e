using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Domino;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// This ConfigHandler handles Migration jobs
    /// </summary>
    internal class UserMigrationHandler : Handler
    {
        /// <summary>
        /// Type value of a VoIP WLAN config set. Such sets are skipped when the destination schema
        /// is at or above Constants.Version503.
        /// </summary>
        private const int WlanConfigSetTypeVoip = 3;
        private ISourceDatabase sourceDb;
        private IDestinationDatabase destinationDb;

        private bool optionTriggerSlowSync;

        private bool optionMigrateWlan;

        /// <summary>
        /// Off by default. Turning it on through the property also prints a console warning.
        /// </summary>
        private bool optionPreserveUserConfigIdSeed = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workerCount">Number of threads to run</param>
        /// <param name="srcDb"></param>
        /// <param name="dstDb"></param>
        public UserMigrationHandler(int workerCount, ISourceDatabase srcDb, IDestinationDatabase dstDb)
            : this(workerCount, null, srcDb, dstDb)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workerCount">Number of threads to run</param>
        /// <param name="parentHandler">Parent handler of this instance</param>
        /// <param name="srcDb"></param>
        /// <param name="dstDb"></param>
        public UserMigrationHandler(int workerCount, Handler parentHandler, ISourceDatabase srcDb, IDestinationDatabase dstDb)
            : base(workerCount, parentHandler)
        {
            // UserMigrationHandler will only work with jobs of type Migration
            TaskTypes.Add(JobTask.Migration);
            this.sourceDb = srcDb;
            this.destinationDb = dstDb;
        }

        /// <summary>
        /// Sets Started and MigrationStarted before any work. Success or Failed is set only when
        /// MigrateUser returns; an exception other than SqlException or UserException escapes from
        /// here and leaves TaskStatus at Started.
        /// </summary>
        internal override void HandleJob(Job job, int threadIndex)
        {
            // Migrate user's data from source tables to destination tables.
            Log.ConsoleInfo("{{{0}}} Migrating user data, TransId={1}", job.User.Email, job.TransactionId);
            job.TaskStatus = JobTaskStatus.Started;
            job.User.State = BlackBerryUserStatus.MigrationStarted;

            bool retval = MigrateUser(job.User);

            if (retval)
            {
                Log.ConsoleInfo("{{{0}}} Data migrated successfully, TransId={1}", job.User.Email, job.TransactionId);
                job.TaskStatus = JobTaskStatus.Success;
            }
            else
            {
                Log.ConsoleError("{{{0}}} Data migration failed, TransId={1}", job.User.Email, job.TransactionId);
                job.TaskStatus = JobTaskStatus.Failed;
            }
        }


        /// <summary>
        /// Transfer user data from the source to the destination.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        internal bool MigrateUser(BlackBerryUser user)
        {
            // Stays false unless a destination transaction commits. A failed source load returns
            // false before any destination work starts.
            bool result = false;

            Log.ConsoleInfo("{{{0}}} Starting migration from {1}[{2}] to {3}[{4}]", user.Email, user.SrcServiceName, user.SrcServerVersion, user.DestServiceName, user.DestServerVersion);

            // load bulk data for user
            if (!sourceDb.LoadSrcBulkData(user))
            {
                // If it fails, we should free the memory now.
                if (user.SrcPimSyncData != null)
                {
                    // Frees any partly loaded data right away, because the attempt loop below,
                    // which would otherwise free it, never runs.
                    user.SrcPimSyncData.Dispose();
                    user.SrcPimSyncData = null;
                }

                if (user.SrcUserConfigData != null)
                {
                    user.SrcUserConfigData.Dispose();
                    user.SrcUserConfigData = null;
                }

                return false;
            }

            // Runs at most two passes. Setting attempt to 1 inside the body makes the current pass
            // the last one; only a deadlock or timeout on the first pass leaves it at 0 and allows
            // a second pass.
            for (int attempt = 0; attempt <= 1; attempt++)
            {
                DbTransaction destinationTx = null;
                DbConnection destinationConnection = null;

                // Serializes the whole destination write, including the retry wait, across all
                // worker threads sharing this handler's destination. While one user's transaction
                // runs or sleeps, the others block here.
                lock (DestinationDatabase.Instance.UserTablesLocker)
                {
                    // The destination column cache is shared and is loaded only while it is empty.
                    // A failed load raises UserException, which ends the attempts without a retry.
                    try
                    {
                        // cache destination columns
                        if ((destinationDb.CachedColumns.Tables.Count <= 0) && (!CacheDestinationColumns(user)))
                        {
                            throw new UserException("Failed to load destination column cache");
                        }

                        // begin destination transaction
                        destinationTx = destinationDb.BeginTransaction();
                        destinationConnection = destinationTx.Connection;

                        // AddBasUser runs before AddBlackBerryUser because ModifyUserConfigRecord
                        // writes user.DestBasUserId into the BASUserId column only when that value
                        // is above zero.
                        if (destinationDb.HasBasInstalled)
                        {
                            destinationDb.AddBasUser(user, destinationTx);
                        }

                        AddBlackBerryUser(user, destinationTx);

                        if (destinationDb.HasBasInstalled)
                        {
                            // Runs after AddBlackBerryUser, inside the same transaction, so a
                            // later failure rolls back both the BAS rows and the user rows
                            // together.
                            destinationDb.UpdateBasUser(user, destinationTx);
                        }

                        // Needs user.DestUserConfigId, which AddBlackBerryUser assigns. It must
                        // therefore stay after that call.
                        MapPolicyKeys(user, destinationTx);

                        destinationDb.FinalizeUserDataAdd(user, destinationTx);

                        // commit destination transaction
                        destinationTx.Commit();

                        result = true;
                        // Setting attempt to 1 ends the loop after this pass and also lets the
                        // finally block dispose the source data.
                        attempt = 1; // we quit anyway.
                    }
                    catch (SqlException ex)
                    {
                        Log.Error("{{{0}}} SQL exception migrating user: {1}", user.Email, ex.ToString());
                        result = false;

                        try
                        {
                            Log.Error("{{{0}}} Rolling back destination transaction", user.Email);
                            // Rolls back everything written by this pass. A failing rollback is
                            // only logged, so the retry decision below still runs.
                            destinationTx.Rollback();
                        }
                        catch (Exception ex2)
                        {
                            Log.Error("{{{0}}} Failed to rollback destination transaction: {1}", user.Email, ex2.Message);
                        }

                        destinationDb.LogError(ex.Number);
                        // Only error 1205 and -2 may lead to a second pass. Every other SQL error
                        // number ends the loop immediately.
                        if (ex.Number == 1205 // deadlock-related error number
                            || ex.Number == -2) // timeout
                        {
                            if (attempt < 1)
                            {
                                // Clearing DestBasUserId makes the next pass insert a fresh BAS
                                // user id. The source DataTables are not reloaded, so the retry
                                // works on rows already changed in place by the first pass.
                                Log.Warning("{{{0}}} Will retry in {1} milliseconds", user.Email, DestinationDatabase.Instance.RetryWaitTime);

                                // need to regenerate influx id of the user.
                                user.DestBasUserId = 0;
                                // The wait happens while the destination lock is still held.
                                System.Threading.Thread.Sleep(DestinationDatabase.Instance.RetryWaitTime);
                            }
                        }
                        else
                        {
                            // Does not make sense to retry if the exception is not caused by a deadlock.
                            attempt = 1;
                        }
                    }
                    catch (UserException ex)
                    {
                        Log.Error("{{{0}}} Exception migrating user: {1}", user.Email, ex.ToString());
                        result = false;

                        try
                        {
                            Log.Error("{{{0}}} Rolling back destination transaction", user.Email);
                            destinationTx.Rollback();
                        }
                        catch (Exception ex2)
                        {
                            Log.Error("{{{0}}} Failed to rollback destination transaction: {1}", user.Email, ex2.Message);
                        }

                        // A UserException is never retried.
                        attempt = 1;
                    }
                    finally
                    {
                        if (destinationConnection != null)
                        {
                            // Closes the connection on every path, including the path where Commit
                            // succeeded.
                            destinationConnection.Close();
                        }

                        // We don't need the source data blobs anymore
                        if (attempt == 1)
                        {
                            // Source blobs are kept when a second pass will follow, because that
                            // pass needs them. They are freed once attempt is 1, whether the pass
                            // succeeded or failed.
                            if (user.SrcPimSyncData != null)
                            {
                                user.SrcPimSyncData.Dispose();
                                user.SrcPimSyncData = null;
                            }

                            if (user.SrcUserConfigData != null)
                            {
                                user.SrcUserConfigData.Dispose();
                                user.SrcUserConfigData = null;
                            }
                        }
                    } // end finally
                }
            } // end attempt loop

            return result;
        } // end migrateUser

        /// <summary>
        /// Adds the UserConfig record and then add the PIM-Sync data.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="transaction"></param>
        internal void AddBlackBerryUser(BlackBerryUser user, DbTransaction transaction)
        {
            // Throws UserException when there is no UserConfig row, which makes MigrateUser roll
            // back. The UserConfig row must go in first, because the PIM rows added afterwards
            // carry its new Id.
            bool insertResult = false;

            Log.Debug("{{{0}}} Adding BlackBerry user records", user.Email);

            if ((user.SrcUserConfigData != null) && (user.SrcUserConfigData.Rows.Count > 0))
            {
                ModifyUserConfigRecord(user);

                int idSeed = 0;

                // Reads the identity seed before the insert so it can be put back afterwards. This
                // happens only when the destination has no DeviceUserId column.
                if (OptionPreserveUserConfigIdSeed && !destinationDb.HasDeviceUserIdColumn)
                {
                    idSeed = destinationDb.GetCurrentIdentityColumnSeedValue(transaction);
                    Log.ConsoleInfo("Attempting to preserve UserConfig identity column seed value={0}", idSeed);
                }
           
                // insert the record into the destination
                Log.ConsoleInfo("{{{0}}} Adding UserConfig record", user.Email);
                destinationDb.AddUserConfigRecord(transaction, user.SrcUserConfigData);

                // A seed of 0 is never written back. A failure to reset is only logged and does
                // not stop the migration.
                if (OptionPreserveUserConfigIdSeed && !destinationDb.HasDeviceUserIdColumn && idSeed > 0)
                {
                    if (destinationDb.SetIdentityColumnSeedValue(idSeed, transaction))
                    {
                        Log.ConsoleInfo("Successfully reset UserCofig identity column seed value={0}", idSeed);
                    }
                    else
                    {
                        Log.ConsoleWarning("**************************************************************************", new object[] { });
                        Log.ConsoleWarning("*** WARNING: Failed to reset UserConfig identity column seed value={0} ***", new object[] { idSeed });
                        Log.ConsoleWarning("*** This must be manually corrected before adding users to this domain ***", new object[] { });
                        Log.ConsoleWarning("**************************************************************************", new object[] { });
                    }
                }

                // The destination UserConfig.Id field will not necessarily match the Source UserConfig.Id field in cases where:
                //1. There is a DeviceUserId column
                //2. OR the preserve UserConfig.Id seed option is specified and fails.
                //
                //SO We will query for the UserConfig.Id that still uniquely identifies the user
                user.DestUserConfigId = destinationDb.GetNewUserConfigId(user, transaction);

                Log.ConsoleInfo("{{{0}}} User added to database with UserConfig.Id={1}", user.Email, user.DestUserConfigId);

                insertResult = true;
            }

            if (insertResult)
            {
                // WLAN sets and the GroupWise address lookup are handled only after the UserConfig
                // and PIM rows exist in this transaction.
                this.AddPIMSyncData(user, transaction);
                if (OptionMigrateWlan)
                {
                    this.MigrateWlanConfigSets(user, transaction);
                }

                // the GW Address Lookup table can't exist without a BASUser row but may need to be updated based on command line args
                if (user.MailStoreType == MailStoreType.GroupWise)
                {
                    destinationDb.UpdateMbAddressLookup(user, transaction);
                }
            }
            else
            {
                // this is bad, we couldn't insert the destination record
                throw new UserException("Failed to add UserConfig record");
            }
        }

        /// <summary>
        /// Change the source UserConfig database row that needs to be inserted into the
        /// destination database.
        /// </summary>
        /// <param name="user"></param>
        internal void ModifyUserConfigRecord(BlackBerryUser user)
        {
            // Only the first row of the UserConfig table is edited, and the table is changed in
            // place. A retry therefore sees the values set here, and every column Add below is
            // guarded by Contains so that a second pass does not add a duplicate column.
            DataRow row = user.SrcUserConfigData.Rows[0];

            // Keeps the source identity only when the destination has no DeviceUserId column and
            // user.DestUserConfigIdIsAvailable is set. In every other case the destination assigns
            // the Id, and GetNewUserConfigId looks it up afterwards.
            if (!destinationDb.HasDeviceUserIdColumn && user.DestUserConfigIdIsAvailable)
            {
                // the destination's id column should match the source's.
                // this is typical usage of earlier versions of BAS.
                if (user.SrcDeviceUserId > 0)
                {
                    // A positive SrcDeviceUserId takes precedence over SrcUserConfigId.
                    row["Id"] = user.SrcDeviceUserId;
                }
                else
                {
                    row["Id"] = user.SrcUserConfigId;
                }

                Log.Debug("{{{0}}} Using UserConfigId={1}", user.Email, (int)row["Id"]);
            }
            else if (destinationDb.HasDeviceUserIdColumn)
            {
                // destination requires a device user id. It could be the case that we are migrating 
                // from an old version of BIS or 4.0 domain to a 4.1 domain
                if (!user.SrcUserConfigData.Columns.Contains("DeviceUserId"))
                {
                    // difference: insert a new device user id column, and set it to the source's id.
                    user.SrcUserConfigData.Columns.Add("DeviceUserId", typeof(int));
                    // The added column has no default, so the value must be set here.
                    // DestDeviceUserId is the key used later to find the row after the insert.
                    row["DeviceUserId"] = user.SrcUserConfigId;
                    Log.Debug("{{{0}}} Adding DeviceUserId={1}", user.Email, user.SrcUserConfigId);

                    // All destination devices will have a DeviceUserId column. Otherwise, there is no way
                    // to look up the user in the destination to obtain the real DestUserConfigId.
                    user.DestDeviceUserId = user.SrcUserConfigId;
                }
                else
                {
                    // destination requires a UserDeviceId and we've got one. 
                    Log.Debug("{{{0}}} Using existing DeviceUserId={1}", user.Email, (int)row["DeviceUserId"]);
                    user.DestDeviceUserId = (int)row["DeviceUserId"];
                }
            }

            // destination may require a Bas user id.
            if (destinationDb.HasBasUserIdColumn && user.DestBasUserId > 0)
            {
                // This relies on AddBasUser having set DestBasUserId earlier in the same pass.
                // When DestBasUserId is 0, the BASUserId column is left unchanged.
                if (!user.SrcUserConfigData.Columns.Contains("BASUserId"))
                {
                    user.SrcUserConfigData.Columns.Add("BASUserId", typeof(int));
                }

                // We already have the Id of the BASUser table row that we just inserted.
                row["BASUserId"] = user.DestBasUserId;
            }

            // the replicated destination database should have a different LDAP pool name
            if (user.SrcRoutingInfo != user.DestRoutingInfo)
            {
                // An empty string, not DBNull, is the value that marks "no pending change".
                row["PendingRoutingInfo"] = user.DestRoutingInfo;
            }
            else
            {
                // in the case that this is the same, we must always clear this.
                row["PendingRoutingInfo"] = "";
            }

            row["RedirectionState"] = user.SrcRedirectionState;

            // the replicated destination database may have a different server config
            row["ServerConfigId"] = user.DestServerConfigId;

            // the replicated destination database will have existing values to put here
            if (destinationDb.HasBasInstalled)
            {
                if (user.SrcUserConfigData.Columns.Contains("GroupConfigId"))
                {
                    // Cleared only when the source row already has the column. No column is added
                    // on this branch.
                    row["GroupConfigId"] = DBNull.Value;
                }

                // assign the user to the default ITPolicy
                row["ITPolicy2Id"] = 1;
                row["HandheldConfigId"] = 0;
            }
            else // destination domain doesn't have new tables for Bas, so simple copy over from source.
            {
                // Older sources may lack GroupConfigId. Each id set here falls back to a default
                // value when it is zero or below.
                if (!user.SrcUserConfigData.Columns.Contains("GroupConfigId"))
                {
                    user.SrcUserConfigData.Columns.Add("GroupConfigId", typeof(int));
                }

                if (user.DestGroupId > 0)
                {
                    row["GroupConfigId"] = user.DestGroupId;
                    Log.Debug("{{{0}}} Assigning user to GroupConfigId={1}", user.Email, user.DestGroupId);
                }
                else
                {
                    row["GroupConfigId"] = DBNull.Value;
                }

                if (user.DestITPolicyId > 0)
                {
                    row["ITPolicy2Id"] = user.DestITPolicyId;
                    Log.Debug("{{{0}}} Assigning user to ITPolicy2Id={1}", user.Email, user.DestITPolicyId);
                }
                else
                {
                    row["ITPolicy2Id"] = 1; // default ITPolicy2
                }

                if (user.DestSWConfigId > 0)
                {
                    row["HandheldConfigId"] = user.DestSWConfigId;
                    Log.Debug("{{{0}}} Assigning user to HandheldConfigId={1}", user.Email, user.DestSWConfigId);
                }
                else
                {
                    row["HandheldConfigId"] = 0; // no configuration set
                }
            } // end variation based domain version

            // not used on BES
            row["AgentId"] = 0;

            // This will only be needed through upgrade, but we should always clear it.
            row["KeyGenPassword"] = DBNull.Value;
            row["KeyGenExpiryTime"] = DBNull.Value;
            row["KeyGenMaxAttempts"] = DBNull.Value;
            row["KeyGenNumAttempts"] = DBNull.Value;

            // DRT does not exist in the PS/4.x datamodel
            row["RefIdGenerator"] = DBNull.Value;

            // When the user's IS::HOSTEDACCOUNT masks do not match the destination's mask,
            // the user must have their data refreshed.
            if (user.MailStoreType != MailStoreType.Notes)
            {
                // Notes users keep their ActivationTime. For every other mail store type it is
                // cleared.
                row["ActivationTime"] = DBNull.Value;
            }
        } // end modifyUserConfigRecord

        /// <summary>
        /// Insert the PIM-Sync data.
        /// 
        /// The data that is in the UserConfig has already been inserted.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="transaction"></param>
        internal void AddPIMSyncData(BlackBerryUser user, DbTransaction transaction)
        {
            // A user with no PIM data is not an error. The UserConfig row is still kept.
            if (user.SrcPimSyncData == null)
            {
                Log.Debug("{{{0}}} No PIM Sync data for user", user.Email);
                return;
            }

            Log.Debug("{{{0}}} Adding PIM Sync data for user", user.Email);

			// adding a unique constraint to the SyncRecordState table, this constraint will check
			// whether two guids in the same domain are identical or not
			// since we have to filter duplicate records from the result table of MS-Sql "Union" operation,
			// and any guids that are identical will be filtered by Union operation
			UniqueConstraint uniqueConstraint = new UniqueConstraint
                ("SyncRecordStateGuid", new DataColumn[4] 
                    {
                        user.SrcPimSyncData.Tables["SyncRecordState"].Columns["UserConfigID"],
                        user.SrcPimSyncData.Tables["SyncRecordState"].Columns["SyncDbTypeID"],
                        user.SrcPimSyncData.Tables["SyncRecordState"].Columns["SyncDataSourceID"],
                        user.SrcPimSyncData.Tables["SyncRecordState"].Columns["Guid"]
                    }
                );
            // a retry of the migration finds the constraint there already
            if (!user.SrcPimSyncData.Tables["SyncRecordState"].Constraints.Contains(uniqueConstraint.ConstraintName))
            {
                user.SrcPimSyncData.Tables["SyncRecordState"].Constraints.Add(uniqueConstraint);
            }

            // hold temporary results
            int[] unsupportedOrFilteredSyncFolders = new int[0];

            // iterate over rowsets
            foreach (DataTable table in user.SrcPimSyncData.Tables)
            {
                // Empty tables are skipped entirely and never sent to the destination.
                if (table.Rows.Count > 0)
                {
                    // change the user config id when appropriate
                    if (user.SrcUserConfigId != user.DestUserConfigId)
                    {
                        // Rewrites every table that has a UserConfigId column, so PIM rows point
                        // at the newly inserted UserConfig row.
                        if (table.Columns.Contains("UserConfigId"))
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                row["UserConfigId"] = user.DestUserConfigId;
                            }
                        }
                    }

                    if (table.TableName == "SyncConfig" || table.TableName == "SyncConfigV")
                    {
                        Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                        destinationDb.UpdateSyncConfigRecords(user, transaction, table);
                        
                        // Sync config locations are migrated only for Notes users going to a
                        // destination at or above Constants.Version501.
                        if (user.MailStoreType == MailStoreType.Notes && user.DestServerVersion >= Constants.Version501)
                        {
                            destinationDb.MigrateSyncConfigLocation(user, transaction);
                        }
                        
                        Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                    }
                    else if (table.TableName == "SyncFolderList")
                    {
                        Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);
                        
                        // filter out those folders that don't support sync.
                        DataTable filteredTable = table.Clone();
                        // Rows whose FolderClass is not 1 are dropped. The ascending order sets
                        // the order in which new ids are handed out.
                        DataRow[] folderRows = table.Select("FolderClass = 1", "FolderId ASC");
                        
                        foreach (DataRow row in folderRows)
                        {
                            filteredTable.ImportRow(row);
                        }

                        // two more modifications are necessary:
                        // 1. We must generate a new folder identity
                        // 2. We must update the parent for each of those folders.                        
                        int folderId = destinationDb.GetUniqueSyncFolderId(transaction, filteredTable.Rows.Count);
                        // Example: a start value of 500 with source folders 3 and 7, where 7 has
                        // ParentId 3, gives 3→500, 7→501, and folder 7's ParentId becomes 500.
                        foreach (DataRow row in filteredTable.Rows)
                        {
                            int oldFolderId = (int)row["FolderId"];
                            row["FolderId"] = folderId;

                            // Children are looked up inside filteredTable only. A child whose
                            // parent was filtered out keeps its old ParentId.
                            DataRow[] childFolders = filteredTable.Select("ParentId = " + oldFolderId);
                            foreach (DataRow childFolder in childFolders)
                            {
                                // update to the new parent id
                                childFolder["ParentId"] = folderId;
                            }

                            folderId++;
                        }

                        // Only filteredTable goes to the destination. The source SyncFolderList
                        // rows keep their original FolderIds and Locations, which the
                        // SyncNotesDocumentState step below relies on.
                        Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);

                        // add the modified list to the destination database
                        destinationDb.AddPimSyncTable(user, transaction, filteredTable);
                    }
                    else
                    {
                        if (table.TableName == "SyncFolderUserList")
                        {
                            // The returned folder ids are used by the SyncExchangeState step. That
                            // step sees them only if this table comes earlier in
                            // SrcPimSyncData.Tables; otherwise it sees an empty array.
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // update and keep track of any changes to folder rows we've filtered out,
                            // because they do not have children.
                            unsupportedOrFilteredSyncFolders = destinationDb.UpdateSyncFolderUserList(user, transaction, table);

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        // NOTE: The sync data table in the source may already have unsupported folders removed.
                        if (table.TableName == "SyncNotesDocumentState")
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // The added column starts with no values, so every row gets a FolderId
                            // here.
                            if (!table.Columns.Contains("FolderId"))
                            {
                                // In 4.0 source, we need to add this column and update it
                                // in 4.2 destination, this column is used to indicate the mesageinfo related to deleted folder
                                //  replace it with Outbox value "32767"
                                table.Columns.Add("FolderId", typeof(int));
                                foreach (DataRow row in table.Rows)
                                {
                                    row["FolderId"] = 32767;
                                }
                            }
                            else if (user.SrcPimSyncData.Tables.Contains("SyncFolderList"))
                            {
                                // compare the source folders to the destination
                                foreach (DataRow folderRow in user.SrcPimSyncData.Tables["SyncFolderList"].Rows)
                                {
                                    // Folders are matched between source and destination by
                                    // Location, not by id.
                                    string sourceLocation = (string)folderRow["Location"];
                                    int sourceFolderId = (int)folderRow["FolderId"];

                                    int destinationFolderId = destinationDb.GetSyncFolderId(user, transaction, sourceLocation);
                                    if (destinationFolderId > 0)
                                    {
                                        // Rows are updated through the array returned by Select,
                                        // so changing FolderId does not disturb the loop.
                                        DataRow[] rows = table.Select("FolderId = " + sourceFolderId);
                                        foreach (DataRow row in rows)
                                        {
                                            row["FolderId"] = destinationFolderId;
                                        }
                                    }
                                    else
                                    {
                                        // The destination doesn't have that unsupported or filtered folder, so remove the message too
                                        DataRow[] rows = table.Select("FolderId = " + sourceFolderId);
                                        // Rows are removed through the Select result rather than
                                        // while iterating table.Rows, which would throw.
                                        foreach (DataRow row in rows)
                                        {
                                            table.Rows.Remove(row);
                                        }
                                    }
                                }
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        if (table.TableName == "SyncExchangeState" && table.Columns.Contains("FolderId"))
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // An empty result from UpdateSyncFolderUserList counts the same as "no
                            // folders to move" and falls through to the version check below.
                            if (unsupportedOrFilteredSyncFolders != null && unsupportedOrFilteredSyncFolders.Length > 0)
                            {
                                foreach (int folderId in unsupportedOrFilteredSyncFolders)
                                {
                                    // set to root folder
                                    DataRow[] rows = table.Select("FolderId = " + folderId);
                                    foreach (DataRow row in rows)
                                    {
                                        row["FolderId"] = 0;
                                        // In 4.0M5, there is no location here.
                                        row["Folder"] = string.Empty;
                                    }
                                }
                            }
                            else if (user.DestServerVersion < Constants.Version501)
                            {
                                // 4.0 M5 only supports one folder, so any messages that are not in that folder are migrated to root.
                                // In 4.0 GA, this doesn't happen.
                                // BES 5.0 GA supports Hosted Notes to multiple folders - however EX agent does not store folder ID
                                DataRow[] rows = table.Select("FolderId <> 0");
                                // This branch is reached only when no folder ids were returned. It
                                // moves every non-root row to root for destinations below
                                // Constants.Version501.
                                foreach (DataRow row in rows)
                                {
                                    row["FolderId"] = 0;
                                    // In 4.0M5, there is no location here.
                                    row["Folder"] = string.Empty;
                                }
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        //
                        // MbParm has one row, when migrating to BES regardless of the previous agent setting, set AddressBookSubscribed to
                        // be the default global address book on the GW domain
                        // the AddressBookListData binary blob is still migrated but it will grayed out on the BES (grayed out through UI)
                        // This change will also enable GAB search. 
                        // DRT 181993's M5 data allowed you to specify the address book name so this change will replace whatever is 
                        // migrated with the default global address book name          
                        // Also we don't need this change for subsequent migration from BCS to BES, because BCS already store the default
                        // global address book for type:MbParm::ldap = 1
                        if (table.TableName == "MbParm" && user.MailStoreType == MailStoreType.GroupWise && user.DestServerVersion < Constants.Version500
                            && user.SrcServerVersion >= Constants.Version500)
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // Only the first row is changed. An empty or null address book name
                            // leaves the migrated value as it is.
                            if (table.Rows.Count > 0)
                            {
                                string adrBookName = sourceDb.GetDefaultSubscribedAddressBook(user);
                                if (!string.IsNullOrEmpty(adrBookName))
                                {
                                    table.Rows[0]["AddressBookSubscribed"] = adrBookName;
                                }
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        // Force GW redelivery of messages marked as pending from GW pims only from BCS to BES
                        if (table.TableName == "MbPimSync" && user.MailStoreType == MailStoreType.GroupWise && user.DestServerVersion < Constants.Version500
                           && user.SrcServerVersion >= Constants.Version500)
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // This applies only to GroupWise users going from a source at or above
                            // Constants.Version500 to a destination below it.
                            DataRow[] rows = table.Select("PimType = 1 OR PimType = 500");
                            foreach (DataRow row in rows)
                            {
                                row["DeliveryStatus"] = 16;
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        if (table.TableName == "SyncRecordState")
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // ID mapping from source Server/Agent type to destination Server/Agent type
                            destinationDb.UpdateSyncRecordStateConfig(user, transaction, table);
                            if (user.MailStoreType == MailStoreType.GroupWise)
                            {
                                destinationDb.UpdateSyncRecordStateGroupwise(user, transaction, table);
                            }
                            else if (user.MailStoreType == MailStoreType.Notes)
                            {
                                destinationDb.UpdateSyncRecordStateNotes(user, transaction, table);
                            }
                            else
                            {
                                destinationDb.UpdateSyncRecordStateExchange(user, transaction, table);
                            }

                            // Hosted Notes?
                            DataRow[] syncMailRecord = table.Select("SyncDbTypeId = 17008");
                            // The SyncDbTypeId value 17008 is checked here and the same value is
                            // used for the inserted row. The insert happens only when no such row
                            // exists and the destination is below Constants.Version500.
                            if (syncMailRecord.Length == 0 && user.DestServerVersion < Constants.Version500)
                            {
                                // Insert a SyncMail record if this is BES 4.x and the user did not have one.
                                // This row is required to continue tracking the SugarCookie in 5.0.             
                                DataRow row = table.NewRow();
                                row["UserConfigId"] = user.DestUserConfigId;
                                row["SyncDataSourceId"] = 10827;
                                row["SyncDbTypeId"] = 17008;
                                row["Guid"] = 0;
                                row["UID"] = user.DestUserConfigId;
                                row["FieldHashes"] = new byte[] { 5, 0, 134, 71, 7, 102 };
                                row["TableId"] = 0;

                                try
                                {
                                    // The unique constraint added above can reject this row when
                                    // another row already has the same four key values.
                                    table.Rows.Add(row);
                                }
                                catch (ConstraintException ce)
                                {
                                    // Constraint for checking guids has failed.
                                    // Skip updating the record state table
                                    Log.Error(ce.Message);
                                    // continue moves on to the next table. This table is then not
                                    // passed to AddPimSyncTable and its completion message is not
                                    // logged.
                                    continue;
                                }
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        if (table.TableName == "SyncUserState" && optionTriggerSlowSync)
                        {
                            Log.Info("{{{0}}} Setting SyncUserState values to trigger a SlowSync", user.Email);

                            DataRow[] rows = table.Select("SyncUserStateTypeId = 2 OR SyncUserStateTypeId = 3");
                            foreach (DataRow row in rows)
                            {
                                // Adds 100 to the existing State of type 2 and type 3 rows.
                                // Example: a State of 4 becomes 104.
                                row["State"] = 100 + (int)row["State"];
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        if (table.TableName == "SIPUser")
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // Set the SIPPBXGatewayId directly, but GetSipUserId will lookup
                            // the source gateway's e-mail address and translate that
                            foreach (DataRow row in table.Rows)
                            {
                                // Every row receives the same destination gateway and class of
                                // service, whatever the source values were.
                                row["SIPPBXGatewayId"] = user.DestPbxGatewayId;
                                row["SIPClassOfServiceId"] = user.DestClassOfServiceId;
                            }

                            if (DestinationDatabase.Instance.MvsVersion == MvsVersion.Tahoe)
                            {
                                // For a VantageShasta source this renames the table to SIPUsers.
                                // The SIPUsers block below then also runs on it and writes the
                                // same values again.
                                UpdateMvsUserTables(table);
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        // Uses the SIPPbxId column name. A table renamed by the block above
                        // already has that column.
                        if (table.TableName == "SIPUsers")
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // Destination SIP Users table does not need SIPUserId column
                            // Set the SIPPbxId directly, but GetSipUserId will lookup
                            // the source gateway's/classOfService's e-mail address and translate that

                            // There are two possible incoming combinations
                            //    SIP Users table has either 1) SIPPBXGatewayId, or 2) SIPPbxId
                            //    The appropriate value will be needed on the destination table.

                            foreach (DataRow row in table.Rows)
                            {
                                row["SIPPbxId"] = user.DestPbxGatewayId;
                                row["SIPClassOfServiceId"] = user.DestClassOfServiceId;
                            }

                            if (DestinationDatabase.Instance.MvsVersion == MvsVersion.VantageShasta)
                            {
                                UpdateMvsUserTables(table);
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        if (table.TableName == "SIPUserCallFilteringLists")
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // Only user-specific DNCL and certain/global spam lists should be migrated, but this
                            // is done via a query on the source data.

                            // Each row gets the SIPUserId of the user's destination SIPUser record
                            int sipUserId = destinationDb.GetSipUserId(user, transaction);

                            // All rows are linked to the single SIPUserId returned for this user.
                            foreach (DataRow row in table.Rows)
                            {
                                row["SIPUserId"] = sipUserId;
                                // SIPUserCallFilteringLists DisplayOrder column was added in 5.0 MP2
                                // When migrating List to MVS Tahoe MP2, it needs to set a default display order.
                                // This data will not be required when migrating List to MVS Ferrari
                                if (DestinationDatabase.Instance.MvsVersion == MvsVersion.Tahoe
                                    && SourceDatabase.Instance.MvsVersion == MvsVersion.VantageShasta)
                                {
                                    // Added on the first row that needs it. Columns.Add with only
                                    // a name creates a string column, so the 0 is stored as text.
                                    if (table.Columns["DisplayOrder"] == null)
                                    {
                                        table.Columns.Add("DisplayOrder");
                                    }
                                    row["DisplayOrder"] = 0;
                                }
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }

                        // The insert must happen before the MbCalendarSync fix-up below, because
                        // that fix-up updates rows that are already in the destination.
                        destinationDb.AddPimSyncTable(user, transaction, table);
                        if (table.TableName == "MbCalendarSync" && user.MailStoreType == MailStoreType.GroupWise)
                        {
                            Log.Debug("{{{0}}} Updating {1} records for the user", user.Email, table.TableName);

                            // Get unique per-meeting rows from the source table.  If the
                            // current meeting row has a parent reference, update it in the
                            // dest, counting on the current position in the source set mirroring
                            // it in the dest.
                            System.Data.DataView view = table.DefaultView;
                            bool distinct = true;
                            string[] columnNames = new string[1];
                            columnNames[0] = "ParentRefID";
                            // Produces one row per distinct ParentRefID. A ParentRefID of 0 means
                            // the meeting has no parent and is skipped.
                            DataTable distinctRows = view.ToTable(distinct, columnNames);
                            foreach (DataRow row in distinctRows.Rows)
                            {
                                int parentRefID = (int)row["ParentRefID"];
                                if (parentRefID != 0)
                                {
                                    // If no source row has the referenced Id, that parent
                                    // reference is left unchanged.
                                    DataRow[] sourceParentRow = table.Select("Id = " + parentRefID);
                                    if (sourceParentRow.Length > 0)
                                    {
                                        string msgUID = sourceParentRow[0]["MessageUID"].ToString();
                                        int besRefId = (int)sourceParentRow[0]["BesRefId"];

                                        destinationDb.UpdateMbCalendarSyncParentRefIds(user, transaction, parentRefID, msgUID, besRefId);
                                    }
                                }
                            }

                            Log.Debug("{{{0}}} Completed updating {1} records for the user", user.Email, table.TableName);
                        }
                    }
                }
            }   // end rowset loop

            Log.Debug("{{{0}}} PIM Sync data successfully added for user", user.Email);
        } // end addPIMDataSync

        /// <summary>
        /// Rewrites one SIP user table between the two MVS layouts. The direction depends on the
        /// source MVS version, and any other source version leaves the table unchanged. The column
        /// renames run inside the row loop, so they take effect on the first row; the caller only
        /// passes tables that have rows.
        /// </summary>
        internal void UpdateMvsUserTables(DataTable table)
        {
            Dictionary<string, int> cvPreferences = new Dictionary<string, int>();

            if (SourceDatabase.Instance.MvsVersion == MvsVersion.VantageShasta)
            {
                //
                // Migration Path:  MVS Shasta MP1 -->  MVS Tahoe MP2
                //
                table.TableName = "SIPUsers";
                // Added without a type, so it is a string column. Every row gets the same value.
                table.Columns.Add("TransportPreference");

                foreach (DataRow row in table.Rows)
                {
                    int toBeConvertedTime = 0;
                    cvPreferences.Clear();
                    row["TransportPreference"] = "VoWLANPREF";
                    //
                    //CV Wi-Fi user preferences
                    //
                    cvPreferences.Add("sundayStartTime", Convert.ToInt16(row["SundayStartTime"].ToString()));
                    cvPreferences.Add("sundayEndTime", Convert.ToInt16(row["SundayEndTime"].ToString()));
                    cvPreferences.Add("mondayStartTime", Convert.ToInt16(row["MondayStartTime"].ToString()));
                    cvPreferences.Add("mondayEndTime", Convert.ToInt16(row["MondayEndTime"].ToString()));
                    cvPreferences.Add("tuesdayStartTime", Convert.ToInt16(row["TuesdayStartTime"].ToString()));
                    cvPreferences.Add("tuesdayEndTime", Convert.ToInt16(row["TuesdayEndTime"].ToString()));
                    cvPreferences.Add("wednesdayStartTime", Convert.ToInt16(row["WednesdayStartTime"].ToString()));
                    cvPreferences.Add("wednesdayEndTime", Convert.ToInt16(row["WednesdayEndTime"].ToString()));
                    cvPreferences.Add("thursdayStartTime", Convert.ToInt16(row["ThursdayStartTime"].ToString()));
                    cvPreferences.Add("thursdayEndTime", Convert.ToInt16(row["ThursdayEndTime"].ToString()));
                    cvPreferences.Add("fridayStartTime", Convert.ToInt16(row["FridayStartTime"].ToString()));
                    cvPreferences.Add("fridayEndTime", Convert.ToInt16(row["FridayEndTime"].ToString()));
                    cvPreferences.Add("saturdayStartTime", Convert.ToInt16(row["SaturdayStartTime"].ToString()));
                    cvPreferences.Add("saturdayEndTime", Convert.ToInt16(row["SaturdayEndTime"].ToString()));
                    foreach (KeyValuePair<string, int> kvp in cvPreferences)
                    {
                        toBeConvertedTime = kvp.Value;
                        // Turns an hhmm value into minutes past midnight. Example: 1730 → 17*60+30
                        // = 1050.
                        toBeConvertedTime = ((toBeConvertedTime / 100) * 60) + (toBeConvertedTime % 100);
                        // The dictionary keys differ from the column names only in case. DataRow's
                        // name lookup falls back to a case-insensitive match, so the converted
                        // value goes back into the column it was read from.
                        row[kvp.Key] = toBeConvertedTime;
                    }
                    // Renaming a column does not change the collection, so it is allowed during
                    // the foreach.
                    foreach (DataColumn column in table.Columns)
                    {
                        if (column.ColumnName == "SIPPBXGatewayId")
                        {
                            column.ColumnName = "SIPPbxId";
                        }
                        else if (column.ColumnName == "SIPVoicemailServerId")
                        {
                            column.ColumnName = "SIPSolicitedVmServerId";
                        }
                        else if (column.ColumnName == "Lurnum")
                        {
                            column.ColumnName = "UpdateToken"; 
                        }
                        else if (column.ColumnName == "UnknownNumberBlockingEnabled")
                        {
                            column.ColumnName = "AllowCallsFromUnknownNumbers";
                        }
                        else if (column.ColumnName == "PbxUserId")
                        {
                            column.ColumnName = "PbxUsername";
                        }
                        else if (column.ColumnName == "UserEnabled")
                        {
                            column.ColumnName = "Enabled";
                        }
                        else if (column.ColumnName == "VmUserId")
                        {
                            column.ColumnName = "VmUsername";
                        }
                        else if (column.ColumnName == "CallMoveNumber")
                        {
                            column.ColumnName = "DeskNumber";
                        }
                    }
                }
            }
            else if (SourceDatabase.Instance.MvsVersion == MvsVersion.Tahoe)
            {
                //
                // Migration Path:  MVS Tahoe MP1  -->  MVS Ferrari MP0
                //
                table.TableName = "SIPUser";
                // Both new columns are string columns and are set to "True" for every row.
                table.Columns.Add("AllowCallsFromBlockedCallers");
                table.Columns.Add("AllowCallsFromBlockedCallersMod");

                foreach (DataRow row in table.Rows)
                {
                    int toBeConvertedTime = 0;
                    cvPreferences.Clear();
                    row["AllowCallsFromBlockedCallers"] = "True";
                    row["AllowCallsFromBlockedCallersMod"] = "True";
                    //
                    //CV Wi-Fi user preferences
                    //
                    cvPreferences.Add("sundayStartTime", Convert.ToInt16(row["SundayStartTime"].ToString()));
                    cvPreferences.Add("sundayEndTime", Convert.ToInt16(row["SundayEndTime"].ToString()));
                    cvPreferences.Add("mondayStartTime", Convert.ToInt16(row["MondayStartTime"].ToString()));
                    cvPreferences.Add("mondayEndTime", Convert.ToInt16(row["MondayEndTime"].ToString()));
                    cvPreferences.Add("tuesdayStartTime", Convert.ToInt16(row["TuesdayStartTime"].ToString()));
                    cvPreferences.Add("tuesdayEndTime", Convert.ToInt16(row["TuesdayEndTime"].ToString()));
                    cvPreferences.Add("wednesdayStartTime", Convert.ToInt16(row["WednesdayStartTime"].ToString()));
                    cvPreferences.Add("wednesdayEndTime", Convert.ToInt16(row["WednesdayEndTime"].ToString()));
                    cvPreferences.Add("thursdayStartTime", Convert.ToInt16(row["ThursdayStartTime"].ToString()));
                    cvPreferences.Add("thursdayEndTime", Convert.ToInt16(row["ThursdayEndTime"].ToString()));
                    cvPreferences.Add("fridayStartTime", Convert.ToInt16(row["FridayStartTime"].ToString()));
                    cvPreferences.Add("fridayEndTime", Convert.ToInt16(row["FridayEndTime"].ToString()));
                    cvPreferences.Add("saturdayStartTime", Convert.ToInt16(row["SaturdayStartTime"].ToString()));
                    cvPreferences.Add("saturdayEndTime", Convert.ToInt16(row["SaturdayEndTime"].ToString()));
                    foreach (KeyValuePair<string, int> kvp in cvPreferences)
                    {
                        toBeConvertedTime = kvp.Value;
                        // The reverse of the conversion above, from minutes past midnight to hhmm.
                        // Example: 1050 → 17*100+30 = 1730.
                        toBeConvertedTime = ((toBeConvertedTime / 60) * 100) + (toBeConvertedTime % 60);
                        row[kvp.Key] = toBeConvertedTime;
                    }
                    foreach (DataColumn column in table.Columns)
                    {
                        if (column.ColumnName == "SIPPbxId")
                        {
                            column.ColumnName = "SIPPBXGatewayId";
                        }
                        else if (column.ColumnName == "SIPSolicitedVmServerId")
                        {
                            column.ColumnName = "SIPVoicemailServerId";
                        }
                        else if (column.ColumnName == "UpdateToken")
                        {
                            column.ColumnName = "Lurnum";
                        }
                        else if (column.ColumnName == "AllowCallsFromUnknownNumbers")
                        {
                            column.ColumnName = "UnknownNumberBlockingEnabled";
                        }
                        else if (column.ColumnName == "PbxUsername")
                        {
                            column.ColumnName = "PbxUserId";
                        }
                        else if (column.ColumnName == "Enabled")
                        {
                            column.ColumnName = "UserEnabled";
                        }
                        else if (column.ColumnName == "VmUsername")
                        {
                            column.ColumnName = "VmUserId";
                        }
                        else if (column.ColumnName == "DeskNumber")
                        {
                            column.ColumnName = "CallMoveNumber";
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Map the policy keys to the destination domain.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="destTransaction"></param>
        /// <returns></returns>
        internal bool MapPolicyKeys(BlackBerryUser user, DbTransaction destTransaction)
        {
            // Newer versions of software (e4/BIS4.0.2/BES4.1.x) will not use the ITPolicyKeyMapping data
            // because the policies are signed by the service in 4.0.2.
            if (user.DeviceVersion == null || user.DeviceVersion < Constants.Version402)
            {
                // A null DeviceVersion is treated the same as a version below
                // Constants.Version402, so a mapping entry is written for it.
                Log.Info("{{{0}}} Creating ITPolicyKeyMapping entry for user", user.Email);

                // get the sites data.
                DataTable keyTable = sourceDb.GetPolicyKeys(false);

                byte[] pubKey = null;
                byte[] priKey = null;

                // the policies are still signed in 404 and below, because of this, we need to lookup keys in the
                // policy key mapping table.
                int globalSettingsId = sourceDb.GetPolicyKeyMappingEntry(user.SrcUserConfigId, user.Email);
                // A positive id means the user already has a mapping entry in the source. Its keys
                // are taken from the key table row with that Id.
                if (globalSettingsId > 0)
                {
                    Log.Debug("{{{0}}} User has exisitng ITPolicyKeyMapping entry", user.Email);

                    // This user must have had a key recorded when previously migrated to
                    // another domain.  Copy this value to the BDC.
                    DataRow[] rows = keyTable.Select("Id = " + globalSettingsId);
                    if (rows.Length > 0)
                    {
                        pubKey = (byte[])rows[0]["PolicyPublicKey"];
                        priKey = (byte[])rows[0]["PolicyPrivateKey"];
                    }
                }
                else
                {
                    Log.Debug("{{{0}}} User has no source ITPolicyKeyMapping entry, using 'Site' keys", user.Email);

                    // use the global keys for this user.
                    DataRow[] rows = keyTable.Select("Container = 'Site'");
                    // If no Site row exists, both keys stay null and are passed on unchanged.
                    if (rows.Length > 0)
                    {
                        pubKey = (byte[])rows[0]["PolicyPublicKey"];
                        priKey = (byte[])rows[0]["PolicyPrivateKey"];
                    }
                }

                // get the matching pub/pri global settings ID from the destination database.
                globalSettingsId = destinationDb.GetGlobalSettingsId(pubKey, priKey);
                // The return value is the result of adding the entry.
                return destinationDb.AddPolicyKeyMappingEntry(user.DestUserConfigId, globalSettingsId, destTransaction, user.Email);
            }

            // Newer devices need no mapping, so this counts as success.
            return true;
        }


        /// <summary>
        /// Migrate all user-specific WiFi configurations from the source to the target domain
        /// </summary>
        /// <param name="user"></param>
        /// <param name="transaction">Transaction object for the destination database</param>
        internal void MigrateWlanConfigSets(BlackBerryUser user, DbTransaction transaction)
        {
            // Skipped with a warning when either schema is below Constants.Version412. That is not
            // a failure.
            if ((sourceDb.SchemaVersion < Constants.Version412) || (destinationDb.SchemaVersion < Constants.Version412))
            {
                Log.ConsoleWarning(
                    "{{{0}}} WLAN configurations will not be migrated - source or destination domain is older than 4.1.2",
                    user.Email);
                return;
            }

            DataTable userConfigs = sourceDb.GetWlanUserConfigSets(user);
            Log.Info("{{{0}}} Migrating {1} WLANUserConfigSets for user", user.Email, userConfigs.Rows.Count);

            if (userConfigs.Rows.Count <= 0)
            {
                // It's likely these users don't use WLAN - simply exit
                return;
            }

            DataTable srcBaseSets = sourceDb.GetWlanBaseConfigSets(false);
            // The source and destination base sets are loaded once per user and reused for every
            // user set below.
            DataTable destBaseSets = destinationDb.GetWlanBaseConfigSets(true);

            foreach (DataRow userRow in userConfigs.Rows)
            {
                // Protect against migrating from 4.2+ sources to 5.0 destinations
                if (destinationDb.SchemaVersion >= Constants.Version503 && 
                    (Int32)userRow["Type"] == WlanConfigSetTypeVoip)
                {
                    Log.Debug("{{{0}}} Skipping WLAN configuration WLANUserConfigSet: {1}. VoIP is not supported in the destination.",
                        user.Email, userRow["Name"].ToString());
                    continue;
                }

                Log.Debug("{{{0}}} Migrating WLANUserConfigSet: {1}", user.Email, userRow["Name"].ToString());

                // A user set whose base set is missing, or whose base set has a null DataBlob, is
                // skipped with a warning.
                DataRow[] srcBaseRows = srcBaseSets.Select("Id = " + userRow["WLANBaseConfigSetsId"].ToString());
                if (srcBaseRows.Length <= 0)
                {
                    Log.Warning("{{{0}}} No WLANBaseConfigSet found for: {1}", user.Email, userRow["Name"].ToString());
                    continue;
                }
                DataRow srcBaseRow = srcBaseRows[0];

                // Possible that a user-set won't have an associated BaseConfigSet data blob.
                if (srcBaseRow.IsNull("DataBlob"))
                {
                    Log.Warning("{{{0}}} Skipping WLAN configuration due to empty WLANBaseConfigSet: {1}",
                         user.Email, userRow["Name"].ToString());
                    continue;
                }

                // Match BaseSets by Type and DataBlob to determine the destination Id to use
                Int32 id = 0; // serves as indicator if we've determined a match
                string name = (string)srcBaseRow["Name"];
                Int32 type = (Int32)srcBaseRow["Type"];
                Byte[] dataBlob = (Byte[])srcBaseRow["DataBlob"];
                bool exists = false;

                // A match needs the same Type and a byte-for-byte equal DataBlob. On a match, the
                // destination's own Id and Name are used for the user set.
                DataRow[] destBaseRows = destBaseSets.Select("Type = " + type);
                foreach (DataRow destBaseRow in destBaseRows)
                {
                    // Check with destinationDb here for DataBlob
                    if ((!destBaseRow.IsNull("DataBlob")) &&
                        (EqualByteArray(dataBlob, (Byte[])destBaseRow["DataBlob"])))
                    {
                        exists = true;
                        id = (Int32)destBaseRow["Id"];
                        name = (string)destBaseRow["Name"];
                        Log.Debug("{{{0}}} Found matching WLANBaseConfigSet in destination to use: {1}", user.Email, name);
                        break;
                    }
                }

                // Within the given set of destination type & name, we have to check uniqueness by name
                if (!exists)
                {
                    int originalExt = 1;
                    string originalName = name;
                    // Single quotes are doubled so the name stays a valid filter literal. Example:
                    // O'Hara becomes 'O''Hara'.
                    while (destBaseSets.Select("Type = " + type + " AND Name = '" + name.Replace("'", "''") + "'").Length > 0)
                    {
                        Log.Debug("{{{0}}} Existing different WLANBaseConfigSet found with same name and type: {1}", user.Email, name);
                        name = originalName + " (" + originalExt + ")";
                        originalExt++;
                        // Suffixes run from " (1)" up to " (99)". After " (99)" is assigned the
                        // loop stops without checking that name.
                        if (originalExt >= 100)
                        {
                            break;
                        }
                        Log.Debug("{{{0}}} Retrying with modified name: {1}", user.Email, name);
                    }

                    // now try to add
                    id = destinationDb.AddWlanBaseConfigSet(user, transaction, name, type, dataBlob);
                }

                // Now migrate the user-specific sets
                byte[] userBlob = null;
                if (!userRow.IsNull("UserDataBlob"))
                {
                    userBlob = (byte[])userRow["UserDataBlob"];
                }
                // A null user blob is passed through unchanged when UserDataBlob is DBNull.
                destinationDb.AddWlanUserConfigSet(user, transaction, id, name, type, userBlob);
            }
        }

        /// <summary>
        /// Both arrays must be non-null; callers check for DBNull before casting. Two empty arrays
        /// compare equal.
        /// </summary>
        internal static bool EqualByteArray(byte[] lefty, byte[] righty)
        {
            Boolean result = false;
            if (lefty.Length == righty.Length)
            {
                int i = 0;
                while (i < lefty.Length && lefty[i] == righty[i]) i++;
                if (i == lefty.Length)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// This will retrieve an up-to-date list of the columns in the destination PIM sync (or related) database tables.
        /// </summary>
        /// <returns></returns>
        private bool CacheDestinationColumns(BlackBerryUser user)
        {
            // Loads the cache only when the user has at least one PIM table. Success means the
            // cache ends up with the same number of tables as the user's PIM data.
            bool result = false;

            if (user.SrcPimSyncData.Tables.Count > 0)
            {
                destinationDb.LoadDestinationColumns(user.SrcPimSyncData);
            }

            // With zero source tables and an empty cache, the counts match and the result is true.
            if (user.SrcPimSyncData.Tables.Count == destinationDb.CachedColumns.Tables.Count)
            {
                result = true;
            }

            return result;
        }

        public bool OptionTriggerSlowSync
        {
            get { return optionTriggerSlowSync; }
            set { optionTriggerSlowSync = value; }
        }

        public bool OptionMigrateWlan
        {
            get { return optionMigrateWlan; }
            set { optionMigrateWlan = value; }
        }

        public bool OptionPreserveUserConfigIdSeed
        {
            get { return optionPreserveUserConfigIdSeed; }
            set
            {
                optionPreserveUserConfigIdSeed = value;
                if (value)
                {
                    Log.ConsoleWarning("**************************************************************************************************************", new object[] { });
                    Log.ConsoleWarning("*** Enabling the PreserveUserConfigIdSeed option. This should only be used if you know what you are doing! ***", new object[] { });
                    Log.ConsoleWarning("**************************************************************************************************************", new object[] { });
                }
            }
        }
    } // end UserMigrationHandler
}
