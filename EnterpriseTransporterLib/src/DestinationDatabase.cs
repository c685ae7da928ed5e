/*
 * Moves a user's configuration into the destination SQL Server database through one shared object.
 * It first resolves the user's destination server, policy, software configuration, group, gateway
 * and class-of-service ids by filtering DataTables in memory. Next it writes BAS, UserConfig, sync
 * and WLAN rows on the caller's DbTransaction, so they commit or roll back together. Sync-state
 * methods rewrite ids held in in-memory DataTables from source values to destination values by
 * matching rows on natural keys such as GUID, UNID or EntryId. ITAdminQueue commands are queued or
 * edited on separate short-lived connections, while the checks read a cached snapshot.
 * BuildCachedITAdminQueue must fill that snapshot before the checks and Queue methods run, and
 * LoadDestinationColumns must run before AddPimSyncTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Data.SqlClient;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Declares only static fields of its own. Everything else these methods read comes from
    /// inherited members such as SchemaVersion, CachedTables, CachedColumns, the timeouts and the
    /// schema flags, so every caller sharing Instance sees the same cached state.
    /// </summary>
    public class DestinationDatabase : BesDatabase, IDestinationDatabase, IBesDatabase
    {
        /// <summary>
        /// Private, so objects come only from the static initializer at the bottom of the class and
        /// from the Instance getter after ResetInstance has cleared the field.
        /// </summary>
        private DestinationDatabase()
        {
        }

        /// <summary>
        /// Reset the singleton instance.
        /// Used primarily for unit testing.
        /// </summary>
        public static void ResetInstance()
        {
            // Takes the same lock as the Instance getter, so a reset cannot interleave with a
            // getter that is deciding whether to build an object. The next Instance call after
            // this then constructs a fresh object.
            lock (locker)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Instance on this BesDatabase singleton.
        /// </summary>
        public static new DestinationDatabase Instance
        {
            // Because of the new modifier, this hides the base class's Instance property, so code
            // holding a BesDatabase-typed reference still reaches the base property, not this one.
            get
            {
                // The check and the assignment run under one lock, so two threads calling after a
                // reset cannot both construct an object.
                lock (locker)
                {
                    // The field is already set by its static initializer, so this branch runs only
                    // after ResetInstance has set it to null.
                    if (instance == null)
                    {
                        instance = new DestinationDatabase();
                    }

                    return instance;
                }
            }
        }

        //
        // This loads the server destination data for a user
        //
        // We need to do this here because we will be either:
        // 1) adding a new user to the database so we need a valid server id
        // 2) modifying ITAdminQueue items for an existing user so we need valid
        //    server id's referenced from the serverconfig table
        //
        // We only cache the serverconfig table to save a few round trips to the original
        // database
        //
        public bool LoadUserDestinationData(BlackBerryUser user)
        {
            // Returns the same value it stores in user.DestDataLoaded, so callers can read either.
            // Every exit path, including the early null check, writes that flag before returning.
            bool loaded = false;
            Log.Info("{{{0}}} Loading destination data for user", user.Email);

            //
            // Validate we received all the data we needed to retrieve
            //
            if (user.DestServiceName == null)
            {
                // Only null is rejected here. An empty name falls through to the server lookup,
                // matches nothing, and is reported by the empty-name branch further down.
                Log.Error("{{{0}}} Destination BES server is not specified for user", user.Email);
                loaded = false;
                user.DestDataLoaded = loaded;
                return loaded;
            }


            //
            // Cache target bes configuration
            //
            DataTable tbl = GetServers(false);


            //
            // server config lookup
            //
            string filter = "ServiceName = '" + user.DestServiceName.Replace("'", "''") + "'";
            // Single quotes in the service name are doubled because DataTable.Select parses the
            // filter as an expression with quoted string literals: a name Srv'1 becomes 'Srv''1'.
            // If several rows share the name, the first returned row supplies all the values
            // below.
            DataRow[] rows = tbl.Select(filter);
            if (rows.Length > 0)
            {
                // These casts require non-null values of exactly the types shown. A DBNull in any
                // column, a BESVersion string that Version cannot parse or a MailstoreType name
                // with no enum member throws, and the exception leaves DestDataLoaded as it was.
                user.DestServerConfigId = (int)rows[0]["Id"];
                user.DestRoutingInfo = (string)rows[0]["SRPid"];
                user.DestServerVersion = new Version((string)rows[0]["BESVersion"]);
                user.DestMailStoreType = (MailStoreType)Enum.Parse(typeof(MailStoreType), (string)rows[0]["MailstoreType"]);
                user.DestMachineName = (string)rows[0]["MachineName"];
                // The integer column is unboxed straight into EncryptionAlgorithm, so any bit
                // combination stored there is kept as is, including values with no named member.
                user.DestSupportedEncryption = (EncryptionAlgorithm)rows[0]["EnabledEncryptionAlgs"];
                // Zero in CapabilitiesCount marks the server as having no capabilities, and any
                // other count clears the flag, so the flag is always rewritten on each load.
                if ((int)rows[0]["CapabilitiesCount"] == 0)
                {
                    user.DestNoServerCaps = true;
                }
                else
                {
                    user.DestNoServerCaps = false;
                }

                //
                // IT admin policies
                //
                DataTable itPolicies = GetITPolicies(false);
                // A named policy that is not found gives DestITPolicyId 0, and so does a missing
                // row named Default. 0 is the value every lookup in this method uses for no match.
                if (!string.IsNullOrEmpty(user.DestITPolicy))
                {
                    DataRow[] policyrows = itPolicies.Select("PolicyName = '" + user.DestITPolicy.Replace("'", "''") + "'");
                    if (policyrows.Length > 0)
                    {
                        user.DestITPolicyId = (int)policyrows[0]["Id"];
                    }
                    else
                    {
                        user.DestITPolicyId = 0;
                    }
                }
                else //if policy not provided use default policy
                {
                    // With no policy named on the user, the row whose PolicyName is exactly
                    // Default is used. The filter is a fixed literal, so it needs no escaping.
                    DataRow[] policyrows = itPolicies.Select("PolicyName = 'Default'");
                    if (policyrows.Length > 0)
                    {
                        user.DestITPolicyId = (int)policyrows[0]["Id"];
                    }
                    else
                    {
                        user.DestITPolicyId = 0;
                    }
                }

                //
                // SW configurations
                //
                if (!string.IsNullOrEmpty(user.DestSWConfig))
                {
                    // The software configuration table is fetched only when a name is given. An
                    // empty or null name skips the fetch and sets the id to 0.
                    DataTable swConfigs = GetSWConfigurations(false);
                    DataRow[] configrows = swConfigs.Select("Name = '" + user.DestSWConfig.Replace("'", "''") + "'");
                    if (configrows.Length > 0)
                    {
                        user.DestSWConfigId = (int)configrows[0]["Id"];
                    }
                    else
                    {
                        user.DestSWConfigId = 0;
                    }
                }
                else
                {
                    user.DestSWConfigId = 0;
                }


                //
                // Groups
                //
                if (!string.IsNullOrEmpty(user.DestGroup) && SchemaVersion >= Constants.Version410)
                {
                    // Groups are resolved only when the destination schema is at least
                    // Constants.Version410. On older schemas the group name is ignored and
                    // DestGroupId is forced to 0.
                    DataTable groups = GetGroups(false);
                    DataRow[] grouprows = groups.Select("GroupName = '" + user.DestGroup.Replace("'", "''") + "'");
                    if (grouprows.Length > 0)
                    {
                        user.DestGroupId = (int)grouprows[0]["Id"];
                    }
                    else
                    {
                        user.DestGroupId = 0;
                    }
                }
                else
                {
                    user.DestGroupId = 0;
                }

                // PBXGateways
                if (!string.IsNullOrEmpty(user.DestPbxGateway))
                {
                    // Unlike the policy, software configuration and group lookups, an empty
                    // gateway name leaves DestPbxGatewayId as it was instead of resetting it to 0.
                    // The class-of-service block below behaves the same way.
                    DataTable pbxGateways = GetPbxGateways(false);
                    DataRow[] gateways = pbxGateways.Select("Name = '" + user.DestPbxGateway.Replace("'", "''") + "'");
                    if (gateways.Length > 0)
                    {
                        user.DestPbxGatewayId = (int)gateways[0]["Id"];
                    }
                    else
                    {
                        user.DestPbxGatewayId = 0;
                    }
                }

                // ClassOfService
                if (!string.IsNullOrEmpty(user.DestClassOfService))
                {
                    // Only a non-empty name writes DestClassOfServiceId: the matched Id on a hit,
                    // 0 on a miss.
                    DataTable cos = GetClassOfServices(false);
                    DataRow[] classOfServices = cos.Select("Name = '" + user.DestClassOfService.Replace("'", "''") + "'");
                    if (classOfServices.Length > 0)
                    {
                        user.DestClassOfServiceId = (int)classOfServices[0]["Id"];
                    }
                    else
                    {
                        user.DestClassOfServiceId = 0;
                    }
                }

                // Success depends only on finding the server row. Failed policy, configuration,
                // group, gateway or class-of-service lookups still count as loaded, with their ids
                // at 0.
                loaded = true;
            }
            else
            {
                // Reached when the server filter matched nothing. Null has already returned
                // earlier, so this test is true only for an empty string. Both branches append to
                // StateDetails with +=, so repeated failures accumulate text rather than replace
                // it.
                if (string.IsNullOrEmpty(user.DestServiceName))
                {
                    Log.ConsoleError("{{{0}}} Destination Server has not been provided. " +
                                     "Unable to load destination data for user.",
                                     user.Email);
                    user.StateDetails += "Destination Server has not been provided.";
                }
                else
                {
                    Log.ConsoleError("{{{0}}} Destination Service Name: \"{1}\" does not exist. " +
                                     "Unable to load destination data for user.",
                                     user.Email, user.DestServiceName);

                    user.StateDetails += "Destination Service Name: \"" +
                                         user.DestServiceName +
                                         "\" does not exist.";
                } 
                loaded = false;
            }

            user.DestDataLoaded = loaded;
            return loaded;
        }

        //
        // We need to cache the schema of columns from the SyncConfig and SyncGlobalMappingVersion
        // when migrating 4.0 or higher SyncConfig rows because we bulk-copy from destination source
        // data and need to make sure we account for the addition
        // of the 4.0 SyncGlobalMappingId column.
        //
        public void LoadDestinationColumns(DataSet srcDataSet)
        {
            // Adds to CachedColumns one table per source table, each holding the destination's
            // column schema for the table of the same name. AddPimSyncTable later looks those
            // tables up by name to build its bulk-copy mappings.
            DataTable dataTable = null;

            DataSet ds = CachedColumns;

            // Open destination database connection
            SqlConnection destConnection = CreateConnection();

            // The schema queries use a fresh connection of their own rather than any caller
            // transaction.
            OpenConnection(destConnection);

            foreach (DataTable dt in srcDataSet.Tables)
            {
                // GetSchema's Columns restrictions are ordered catalog, owner, table, column.
                // SchemaName goes in the catalog position, and the nulls for owner and column
                // return every column of the table named like dt.TableName.
                dataTable = destConnection.GetSchema("Columns", new string[] { SchemaName, null, dt.TableName, null });

                // GetSchema names its result Columns, so each result is renamed to the source
                // table name. Without the rename the second Add would throw, since a DataSet
                // cannot hold two tables with one name. The same rule means a table name already
                // in CachedColumns cannot be added again.
                dataTable.TableName = dt.TableName;
                ds.Tables.Add(dataTable);
            }

            destConnection.Close();
        }

        //
        // Some system like MVS require that we preserve the user configuration id
        //
        public bool CheckUserIdAvailable(BlackBerryUser user)
        {
            // Answers whether a source id can be reused as the destination UserConfig id, by
            // looking for a row with that Id in the users table.
            Log.Info("{{{0}}} Checking UserConfigId availability", user.Email);

            // If we have the deviceuserid column, just assume this is a PRM migration.
            // MVS can only do PRM and we can preserve the UserConfigId
            if (HasDeviceUserIdColumn)
            {
                Log.Info("{{{0}}} UserConfigId can be preserved with DeviceUserId column",
                           user.Email);

                return true;
            }

            bool available = false;
            // The users table is filtered in memory with DataTable.Select rather than queried with
            // SQL for this one id.
            DataTable tbl = GetUsers(false);

            int testId = 0;
            // A positive source DeviceUserId takes priority; otherwise the source UserConfigId is
            // tested. For example, DeviceUserId 0 with UserConfigId 57 builds the filter Id = 57.
            if (user.SrcDeviceUserId > 0)
            {
                testId = user.SrcDeviceUserId;
            }
            else
            {
                testId = user.SrcUserConfigId;
            }

            // The id is an int, so concatenating it into the filter needs no quoting or escaping.
            string filter = "Id = " + testId;
            DataRow[] testRows = tbl.Select(filter);

            // Any row with that Id makes the id unavailable, and an empty users table makes every
            // id available.
            if (testRows.Length > 0)
            {
                Log.Warning("{{{0}}} UserConfigId={1} is not available", user.Email, user.SrcUserConfigId);
                available = false;
            }
            else
            {
                Log.Info("{{{0}}} UserConfigId={1} is available", user.Email, testId);
                available = true;
            }

            return available;
        }

        //
        // add BAS user and assign the provided db pin
        //
        public bool AddBasUser(BlackBerryUser user, DbTransaction transaction)
        {
            // Every statement runs on the caller's transaction and its connection, so the BAS
            // user, authenticator, device configuration, device and attribute rows commit or roll
            // back with the rest of the user's data. A transaction that is not a SqlTransaction
            // casts to null, and the Connection access then throws.
            var destTransaction = transaction as SqlTransaction;

            bool added = false;
            Log.Debug("{{{0}}} Adding BASUser records", user.Email);

            //
            // Add BASUser
            //
            string cmd = null;

            // One SqlCommand carries all the statements. Its parameter collection is cleared
            // before each new insert so parameters from the previous statement are not bound to
            // the next one.
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Connection = destTransaction.Connection;
            sqlCommand.Transaction = destTransaction;

            sqlCommand.Parameters.Add(new SqlParameter("@displayName", user.DisplayName));
            sqlCommand.Parameters.Add(new SqlParameter("@email", user.Email));

            // Check if this user already exists on the destination server
            if (user.DestBasUserId > 0)
            {
                // A positive DestBasUserId means an existing BAS user is reused: only its display
                // name and email are refreshed. Zero rows affected counts as failure.
                cmd = " UPDATE BASUsers " +
                      "    SET DisplayName = @displayName, " +
                      "        EmailAddress = @email " +
                      "  WHERE UserId = @BASUserId ";

                sqlCommand.CommandText = cmd;
                sqlCommand.Parameters.Add(new SqlParameter("@BASUserId", user.DestBasUserId));

                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    added = true;
                    Log.Debug("{{{0}}} Updated existing BASUsers record BASUserId={1}",
                              user.Email, user.DestBasUserId);
                }
                else
                {
                    added = false;
                    Log.Error("{{{0}}} Failed to update existing BASUsers record for BASUserId={1}",
                              user.Email, user.DestBasUserId);
                }
            }
            else
            {
                // The insert's column list and VALUES list are extended under the same schema
                // test, so FailedLoginCount and its value 0 appear together only below
                // Constants.Version501. On a 5.0.1 or later schema the statement stops at
                // UserState with values ending 0, 0.
                cmd = " INSERT INTO BASUsers "+
                      "            (DisplayName, "+
                      "             EmailAddress, "+
                      "             LastLoginTime, "+
                      "             LoginPassword, "+
                      "             OrganizationId, "+
                      "             UserState ";

                if (SchemaVersion < Constants.Version501)
                {
                    cmd = cmd +
                      "      , FailedLoginCount";
                }
                cmd = cmd +
                      "  )  VALUES(@displayName, @email, getdate(), NULL, 0, 0 ";

                if (SchemaVersion < Constants.Version501)
                {
                    cmd = cmd +
                      "      , 0 ";
                }
                cmd = cmd +
                      "      ) SET @BASUserId = SCOPE_IDENTITY() ";

                sqlCommand.CommandText = cmd;

                // return the new pk
                SqlParameter userIdParam =
                    new SqlParameter("@BASUserId", SqlDbType.Int);

                // SCOPE_IDENTITY in the same batch returns the identity made by this insert in
                // this scope, not one created by a trigger on another table. The output parameter
                // carries that value back.
                userIdParam.Direction = ParameterDirection.Output;
                sqlCommand.Parameters.Add(userIdParam);

                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    //
                    // user added, get the assigned pk values and prepare to write out
                    // associated user records
                    //
                    added = true;
                    // The new id is stored on the user at once. The later inserts here, and
                    // UpdateBasUser afterwards, read DestBasUserId.
                    user.DestBasUserId = (int)userIdParam.Value;

                    Log.Debug("{{{0}}} BASUser record added to destination with BASUserId={1}",
                              user.Email, user.DestBasUserId);

                    //
                    // Add BASUserAuthenticators
                    //
                    cmd = "INSERT INTO BASUserAuthenticators " +
                          "           (UserId, " +
                          "            AuthenticatorTypeId, " +
                          "            AuthenticatorInstanceId) " +
                          "     VALUES(@UserId, 1, @authInstId) ";

                    sqlCommand.CommandText = cmd;
                    sqlCommand.Parameters.Clear();

                    sqlCommand.Parameters.Add(new SqlParameter("@UserId", user.DestBasUserId));

                    SqlParameter authInstId =
                                new SqlParameter("@authInstId", SqlDbType.Int);

                    // The authenticator instance id follows the user's MailStoreType:
                    // MailStoreType.Notes gets 101, MailStoreType.GroupWise 102, and every other
                    // value 111.
                    if (user.MailStoreType == MailStoreType.Notes)
                    {
                        authInstId.Value = 101;
                    }
                    else if (user.MailStoreType == MailStoreType.GroupWise)
                    {
                        authInstId.Value = 102;
                    }
                    else //exchange
                    {
                        authInstId.Value = 111;
                    }
                    sqlCommand.Parameters.Add(authInstId);

                    // A failed authenticator insert marks the whole operation failed, which ends
                    // in the UserException below. The BASUsers row already inserted stays in the
                    // transaction until the caller rolls back.
                    if (sqlCommand.ExecuteNonQuery() > 0)
                    {
                        Log.Debug("{{{0}}} BASUserAuthenticators record added to destination " +
                                  "for BASUserId={1}", user.Email, user.DestBasUserId);
                    }
                    else
                    {
                        added = false;
                        Log.Error("{{{0}}} Failed to add BASUserAuthenticators record for " +
                                  "BASUserId={1}", user.Email, user.DestBasUserId);
                    }
                }
                else
                {
                    added = false;
                    Log.Error("{{{0}}} Failed to add user to BASUsers table", user.Email);
                }
            }


            //
            // Add BASDevices, BASUserDeviceConfigurations and BASUserDeviceAttributes
            // when there is a valid BASUser record.
            //
            if (added && user.DestBasUserId > 0)
            {
                // This block runs for both new and updated BAS users, so a reused BAS user also
                // gets a new configuration, device and attribute row set.
                int userConfigId = 0;
                cmd = "INSERT INTO BASUserDeviceConfigurations " +
                      "           (UserId) " +
                      "     VALUES(@UserId) " +
                      "        SET @UserDeviceConfigId = SCOPE_IDENTITY() ";

                sqlCommand.CommandText = cmd;
                sqlCommand.Parameters.Clear();

                sqlCommand.Parameters.Add(new SqlParameter("@UserId", user.DestBasUserId));

                SqlParameter userDeviceConfigIdParam =
                            new SqlParameter("@UserDeviceConfigId", SqlDbType.Int);

                userDeviceConfigIdParam.Direction = ParameterDirection.Output;
                sqlCommand.Parameters.Add(userDeviceConfigIdParam);


                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    userConfigId = (int)userDeviceConfigIdParam.Value;
                    Log.Debug("{{{0}}} BASUserDeviceConfigurations record added to destination " +
                              "for BASUserId={1}", user.Email, user.DestBasUserId);

                    // The device row holds only fixed default values and no foreign key. Its new
                    // identity is linked to the user through BASUserDeviceAttributes below.
                    int basDeviceId = 0;
                    cmd = "INSERT INTO BASDevices " +
                          "           (ForceLoadDeferralsRemaining, " +
                          "            IsBackupRequiredNow, " +
                          "            AutoBackupFrequency, " +
                          "            IsAutoBackupExcludeMessage, " +
                          "            IsAutoBackupExcludePIMData, " +
                          "            IsAutoBackupEnabled, " +
                          "            IsAutoBackupConfigured) " +
                          "     VALUES(-1, 0, 7, 0, 0, 0, 0) " +
                          "        SET @BASDeviceId = SCOPE_IDENTITY() ";

                    sqlCommand.CommandText = cmd;
                    sqlCommand.Parameters.Clear();

                    SqlParameter basDeviceIdParam =
                                new SqlParameter("@BASDeviceId", SqlDbType.Int);

                    basDeviceIdParam.Direction = ParameterDirection.Output;
                    sqlCommand.Parameters.Add(basDeviceIdParam);

                    if (sqlCommand.ExecuteNonQuery() > 0)
                    {
                        basDeviceId = (int)basDeviceIdParam.Value;
                        Log.Debug("{{{0}}} BASDevices record added to destination " +
                                 "for BASUserId={1}", user.Email, user.DestBasUserId);
                    }
                    else
                    {
                        added = false;
                        Log.Error("{{{0}}} Failed to add BASDevices record for BASUserId={1}",
                                    user.Email, user.DestBasUserId);
                    }

                    // The attribute row joins user, device and configuration, so it is written
                    // only when both identities came back positive. A failed device insert leaves
                    // basDeviceId at 0 and lands in the warning branch.
                    if (basDeviceId > 0 && userConfigId > 0)
                    {
                        cmd = "INSERT INTO BASUserDeviceAttributes " +
                              "           (UserId, " +
                              "            DeviceId, " +
                              "            UserDeviceConfigurationId) " +
                              "     VALUES(@UserId, @BASDeviceId, @UserDeviceConfigId) ";

                        sqlCommand.CommandText = cmd;
                        sqlCommand.Parameters.Clear();

                        sqlCommand.Parameters.Add(new SqlParameter("@UserId", user.DestBasUserId));

                        // Clear detached the two output parameter objects, so they can be reused
                        // as inputs. Switching Direction to Input and loading the captured ids
                        // turns the earlier outputs into values for this insert.
                        basDeviceIdParam.Direction = ParameterDirection.Input;
                        basDeviceIdParam.Value = basDeviceId;
                        sqlCommand.Parameters.Add(basDeviceIdParam);

                        userDeviceConfigIdParam.Direction = ParameterDirection.Input;
                        userDeviceConfigIdParam.Value = userConfigId;
                        sqlCommand.Parameters.Add(userDeviceConfigIdParam);

                        if (sqlCommand.ExecuteNonQuery() > 0)
                        {
                            Log.Debug("{{{0}}} BASUserDeviceAttributes record added to destination " +
                                      "for BASUserId={1}", user.Email, user.DestBasUserId);
                        }
                        else
                        {
                            added = false;
                            Log.Error("{{{0}}} Failed to add BASUserDeviceAttributes record for " +
                                      "BASUserId={1}", user.Email, user.DestBasUserId);
                        }
                    }
                    else
                    {
                        added = false;
                        Log.Warning("{{{0}}} Invalid BASDeviceId or UserDeviceConfigurationId for " +
                                    "BASUserId={1}", user.Email, user.DestBasUserId);
                    }

                }
                else
                {
                    added = false;
                    Log.Error("{{{0}}} Failed to add BASUserDeviceConfigurations record for BASUserId={1}",
                                user.Email, user.DestBasUserId);
                }
            }
            else
            {
                // Reached only when added is false, so the UserException below always follows this
                // message.
                Log.Debug("{{{0}}} User does not have a valid PIN so skipping BAS device tables",
                            user.Email);
            }


            //
            // report the outcome for the records in the BASUser tables
            //
            if (added)
            {
                // Every failure in the chain throws UserException instead of returning false, so a
                // caller that gets a return value always gets true.
                Log.Debug("{{{0}}} BASUser created successfully", user.Email);
            }
            else
            {
                throw new UserException("Failed to create BASUser");
            }

            return added;
        }

        //
        // Updates the BasUser record that was created by the BES domain
        // account provisioning code to reference the new UserConfig record
        //
        public bool UpdateBasUser(BlackBerryUser user, DbTransaction transaction)
        {
            // Points an existing BAS user at its new UserConfig row and adds a BASReferences row
            // for it, all inside the caller's transaction. Both DestBasUserId and DestUserConfigId
            // must already be set.
            var destTransaction = transaction as SqlTransaction;

            bool added = false;
            Log.Debug("{{{0}}} Updating BASUsers record, BASUserId={1}, UserConfigId={2}",
                        user.Email, user.DestBasUserId, user.DestUserConfigId);


            //
            // Add BASUser
            //
            string cmd = null;

            // A non-positive id throws InvalidOperationException before any SQL runs. The later
            // failures throw UserException instead.
            if (user.DestBasUserId <= 0)
            {
                Log.Warning("{{{0}}} User does not have a valid BASUserId",
                            user.Email);

                throw new InvalidOperationException("User does not have a valid BASUserId");
            }

            cmd = " UPDATE BASUsers " +
                  "    SET UserConfigId = @UserConfigId " +
                  "  WHERE UserId = @BASUserId ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter userConfigIdParam =
                new SqlParameter("@UserConfigId", user.DestUserConfigId);

            sqlCommand.Parameters.Add(userConfigIdParam);

            SqlParameter userIdParam =
                new SqlParameter("@BASUserId", user.DestBasUserId);

            sqlCommand.Parameters.Add(userIdParam);

            // Zero rows updated means no BASUsers row has that UserId, and the method ends in the
            // UserException below.
            if (sqlCommand.ExecuteNonQuery() > 0)
            {
                Log.Info("{{{0}}} BASUsers record successfully updated",
                          user.Email);

                //
                // Update BASUserReferences
                //
                Log.Debug("{{{0}}} Updating BASReferences record, BASUserId={1}",
                          user.Email, user.DestBasUserId);

                // Reuses the same command, so @UserConfigId is still bound. It joins BASUsers to
                // UserConfig and returns the OwnerReferenceId of the BASReferences row whose
                // ReferenceId is that user's ServerConfigId under the fixed type and plug-in
                // values.
                cmd = " SELECT OwnerReferenceId " +
                      "   FROM BASUsers bu, UserConfig uc, BASReferences br " +
                      "  WITH (NOLOCK) " +
                      "  WHERE UserConfigId = @UserConfigId " +
                      "    AND bu.UserConfigId = uc.Id " +
                      "    AND br.OwnerReferenceTypeId = 1 " +
                      "    AND br.OwnerReferenceTypePlugInId = 0 " +
                      "    AND br.ReferenceTypeId = 2 " +
                      "    AND br.ReferenceTypePlugInId = 1 " +
                      "    AND br.ReferenceId = uc.ServerConfigId ";


                sqlCommand.CommandText = cmd;

                // Convert.ToInt32 turns a null scalar, meaning no row, into 0. That takes the
                // failure branch instead of throwing on a cast.
                int serverRefId = Convert.ToInt32(sqlCommand.ExecuteScalar(), CultureInfo.InvariantCulture);

                if (serverRefId > 0)
                {
                    // @BASUserId is still in the parameter collection from the first update, so
                    // only @serverRefId has to be added for this insert.
                    cmd = " INSERT INTO BASReferences " +
                          "            (OwnerReferenceId, " +
                          "			    OwnerReferenceTypeId,  " +
                          "			    OwnerReferenceTypePluginId, " +
                          "			    ReferenceTypeId, " +
                          "			    ReferenceTypePlugInId, " +
                          "			    Sequence, " +
                          "			    ReferenceId) " +
                          "	     VALUES(@BASUserId, 4, 0, 5, 0, 1, @serverRefId) ";

                    sqlCommand.CommandText = cmd;

                    SqlParameter serverRefIdParam =
                        new SqlParameter("@serverRefId", (Int32)serverRefId);

                    sqlCommand.Parameters.Add(serverRefIdParam);

                    // A zero row count here leaves added false without an else of its own, which
                    // also ends in the UserException.
                    if (sqlCommand.ExecuteNonQuery() > 0)
                    {
                        added = true;
                        Log.Info("{{{0}}} BASReferences record successfully created for BASUSserId={1}",
                                  user.Email, user.DestBasUserId);
                    }
                }
                else
                {
                    added = false;
                }
            }
            else
            {
                added = false;
            }


            //
            // report the outcome for the records in the BASUser tables
            //
            if (added)
            {
                Log.Debug("{{{0}}} BASUser successfully updated", user.Email);
            }
            else
            {
                throw new UserException("Failed to update BASUser");
            }

            // As in AddBasUser, this return is reached only with added true.
            return added;
        }

        //
        // This method will add the new UserConfig record based off the
        // provided DataRow.  This method will automatically identify from
        // the UserConfig when it needs to Enable IDENTITY_INSERT (4.1.4+)
        // and what columns are destination appropriate.
        //
        public void AddUserConfigRecord(DbTransaction transaction, DataTable userConfigRecord)
        {
            // Bulk-copies the UserConfig rows on the caller's transaction. Only columns present
            // both in the DataTable and in the live destination table are mapped, so extra source
            // columns are dropped and destination-only columns get their default or NULL.
            var destTransaction = transaction as SqlTransaction;

            // SqlBulkCopy skips constraint checks and triggers by default. These two flags make
            // the copy enforce constraints and fire triggers the way ordinary inserts do.
            SqlBulkCopyOptions sqlBulkOptions = SqlBulkCopyOptions.CheckConstraints
                                              | SqlBulkCopyOptions.FireTriggers;

            //
            // In DES 4.1.4 this flag was changed to DeviceUserId so we need to check for this
            //
            if (!HasDeviceUserIdColumn)
            {
                // KeepIdentity writes the source Id values into the identity column instead of
                // letting the server number the rows. It is left off when the DeviceUserId column
                // exists, so on those schemas the server assigns new ids.
                sqlBulkOptions = sqlBulkOptions | SqlBulkCopyOptions.KeepIdentity;
            }

            SqlBulkCopy sqlBulk = new SqlBulkCopy(destTransaction.Connection,
                                                  sqlBulkOptions,
                                                  destTransaction);

            sqlBulk.BulkCopyTimeout = SqlBulkCopyTimeout;

            sqlBulk.DestinationTableName = "UserConfig";

            // Always check to see if the reference column still 
            // exists in destination
            DataTable columns = null;
            // The column list is read fresh on a separate connection outside the transaction on
            // each call, not taken from CachedColumns.
            using (SqlConnection destConnection = CreateConnection())
            {
                OpenConnection(destConnection);
                columns = destConnection.GetSchema("Columns",
                                                   new string[] { SchemaName, null, "UserConfig", null });
            }

            {
                string columnName = null;
                foreach (DataRow dataRow in columns.Rows)
                {
                    columnName = dataRow["COLUMN_NAME"].ToString();
                    // Mappings pair source and destination by the same column name, so the column
                    // order in the DataTable does not matter.
                    if (userConfigRecord.Columns.Contains(columnName))
                    {
                        sqlBulk.ColumnMappings.Add(new
                            SqlBulkCopyColumnMapping(columnName, columnName));
                    }
                }

                try
                {
                    sqlBulk.WriteToServer(userConfigRecord);
                }
                catch (Exception ex)
                {
                    // We need to adjust the stack trace of the inner exception
                    // so we know where the actual problem occurred
                    if (ex.InnerException != null &&
                        ex.InnerException.GetType() == typeof(SqlException))
                    {
                        // The private _remoteStackTraceString field holds text that Exception puts
                        // in front of its own trace. Copying the inner exception's current trace
                        // there means that rethrowing the inner SqlException still shows where it
                        // was first raised.
                        FieldInfo fi =
                            typeof(System.Exception).GetField("_remoteStackTraceString",
                            System.Reflection.BindingFlags.NonPublic |
                            System.Reflection.BindingFlags.Instance);

                        fi.SetValue(ex.InnerException,
                                    ex.InnerException.StackTrace + Environment.NewLine);

                        throw ex.InnerException;
                    }
                    else
                    {
                        // Exceptions without an inner SqlException are rethrown with a bare throw,
                        // which keeps their trace intact.
                        throw;
                    }
                }
            }
        }

        //
        // We need to ensure that each user gets a record in the table when adding the user.
        // We need to ensure that when they have custom ITPolicies,
        // USER_GLOBAL_SETTINGS_ID=getdate() is invoked to update the Container column
        // to contain the current time. This indicates to the BES DTS that there is a new
        // custom ITPolicy for which it should search. When this mapping table isn't
        // updated, the ITPolicy is invalidated.
        //
        public bool AddPolicyKeyMappingEntry(int userConfigId,
                                             int globalSettingsId,
                                             DbTransaction transaction,
                                             string email)
        {
            var destTransaction = transaction as SqlTransaction;
            
            // Returns false without touching the database when the schema has no
            // ITPolicyKeyMapping table. A caller can tell this from a zero-row insert only by the
            // warning in the log.
            if (!HasPolicyKeyMappingTable)
            {
                Log.Warning("ITPolicyKeyMapping table does not exist in destination domain");
                return false;
            }

            bool added = false;

            string cmd = " INSERT INTO ITPolicyKeyMapping " +
                         "             (UserConfigId, GlobalSettingsId) "+
                         "      VALUES (@userId, @gsId) ";

            // Runs inside the caller's transaction, so the mapping row commits or rolls back with
            // the user's other rows.
            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter userIdParam = new SqlParameter("@userId", userConfigId);
            sqlCommand.Parameters.Add(userIdParam);

            SqlParameter gsIdParam = new SqlParameter("@gsId", globalSettingsId);
            sqlCommand.Parameters.Add(gsIdParam);

            // One inserted row sets the result to true. A SqlException, such as a key violation,
            // propagates to the caller rather than becoming false.
            if (sqlCommand.ExecuteNonQuery() > 0)
            {
                added = true;
                Log.Info("{{{0}}} Successfully added ITPolicyKeyMapping entry for UserConfigId={1}",
                          email, userConfigId);
            }

            return added;
        }

        /// <summary>
        /// Reserves a block of count folder ids from the single global counter row in
        /// SyncServerState and returns the first id of the block, or 0 when no counter row exists.
        /// </summary>
        public int GetUniqueSyncFolderId(DbTransaction transaction, int count)
        {
            var destTransaction = transaction as SqlTransaction;

            int uniqueFolderId = 0;

            // In a SQL Server UPDATE, @variable = column takes the column's value before the
            // update, so @nextFolderId gets the old State plus 1 while State grows by count. With
            // State 100 and count 5, State becomes 105 and the method returns 101, reserving 101
            // through 105.
            string cmd = " UPDATE SyncServerState " +
                         "    SET State = State + @count, " +
                         "        @nextFolderId = State + 1 " +
                         "  WHERE ServerConfigId IS NULL " +
                         "    AND Type = 'SyncServerLastFolderId' ";

            // The update joins the caller's transaction, so the counter row stays locked until
            // that transaction ends. Another transaction updating the same counter waits instead
            // of receiving an overlapping block.
            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter countParam = new SqlParameter("@count", count);
            sqlCommand.Parameters.Add(countParam);

            SqlParameter folderIdParam = new SqlParameter("@nextFolderId", SqlDbType.Int);
            folderIdParam.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(folderIdParam);

            if (sqlCommand.ExecuteNonQuery() > 0)
            {
                uniqueFolderId = (int)folderIdParam.Value;
                return uniqueFolderId;
            }

            return 0;
        }


        /// <summary>
        /// Looks up the destination FolderId of a folder identified by Location for
        /// MailStoreType.Notes and by GUID otherwise. identifier must be a string or a byte array
        /// to match the store type, or the cast throws.
        /// </summary>
        public int GetSyncFolderId(BlackBerryUser user, DbTransaction transaction, object identifier)
        {
            var destTransaction = transaction as SqlTransaction;

            string cmd =  " SELECT FolderId " +
                          "   FROM SyncFolderList " +
                          "  WITH (NOLOCK) ";

            SqlParameter param = new SqlParameter();

            if (user.MailStoreType == MailStoreType.Notes)
            {
                cmd = cmd + " WHERE Location = @location ";   
                param.ParameterName = "@location";
                param.SqlDbType = SqlDbType.NVarChar;
                param.Value = (string)identifier;
            }
            else
            {
                cmd = cmd + " WHERE GUID = @guid "; 
                param.ParameterName = "@guid";
                param.SqlDbType = SqlDbType.VarBinary;
                param.Value = (byte[])identifier;
            }

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;
            sqlCommand.Parameters.Add(param);

            // ExecuteScalar yields null when no row matches, which becomes 0. With several
            // matches, the first row returned wins.
            object folderId = sqlCommand.ExecuteScalar();

            if (folderId != null)
            {
                return (int)folderId;
            }

            return 0;
        }

        /// <summary>
        /// For each row of the user's table, finds its folder in the source SyncFolderList snapshot
        /// and then the destination folder with the same Location or GUID, and rewrites
        /// SyncFolderListId to that destination row's Id.
        /// </summary>
        public int[] UpdateSyncFolderUserList(BlackBerryUser user,
                                              DbTransaction transaction,
                                              DataTable table)
        {
            var destTransaction = transaction as SqlTransaction;

            int uniqueId;
            DataRow[] rows;
            List<DataRow> duplicates = new List<DataRow>();
            List<int> serverFolderIds = new List<int>();

            string cmd =  " SELECT Id " +
                          "   FROM SyncFolderList " +
                          "  WITH (NOLOCK) ";

            // The parameter's name and type are set once here. Only its Value changes inside the
            // loop, so the same command runs once per row.
            SqlParameter param = new SqlParameter();

            if (user.MailStoreType == MailStoreType.Notes)
            {
                cmd = cmd + " WHERE Location = @location ";   
                param.ParameterName = "@location";
                param.SqlDbType = SqlDbType.NVarChar;
            }
            else
            {
                cmd = cmd + " WHERE GUID = @guid "; 
                param.ParameterName = "@guid";
                param.SqlDbType = SqlDbType.VarBinary;
            }

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;
            sqlCommand.Parameters.Add(param);

            foreach (DataRow dataRow in table.Rows)
            {
                // The row's current SyncFolderListId still holds the source id and is the key into
                // the source snapshot. A row with no source match is neither rewritten nor
                // removed.
                rows = user.SrcPimSyncData.Tables["SyncFolderList"].
                                Select("Id = " + dataRow["SyncFolderListId"].ToString());

                if (rows.Length > 0)
                {
                    if (user.MailStoreType == MailStoreType.Notes)
                    {
                        param.Value = rows[0]["Location"];
                    }
                    else
                    {
                        param.Value = rows[0]["GUID"];
                    }

                    object folderId = sqlCommand.ExecuteScalar();

                    // A found destination folder rewrites the id in place. For example, a row
                    // pointing at source folder 12 whose GUID exists on the destination as Id 340
                    // is changed to 340.
                    if (folderId != null)
                    {
                        uniqueId = (int)folderId;
                        dataRow["SyncFolderListId"] = uniqueId;
                    }
                    else
                    {
                        // A folder that is not on the destination sends its row to the removal
                        // list.
                        duplicates.Add(dataRow);
                        // always grab the FolderId from the source data (sqlCommand
                        // will return the FolderId for a destination row)
                        serverFolderIds.Add((int)rows[0]["FolderId"]);
                    }
                }
            }

            // remove the duplicate rows from the table
            foreach (DataRow dataRow in duplicates)
            {
                // Rows are removed only after the loop, because removing them from table.Rows
                // while enumerating it would throw.
                table.Rows.Remove(dataRow);
            }

            // The returned FolderIds follow the order of the removed rows. An empty array means
            // every row either mapped or had no source match.
            return serverFolderIds.ToArray();
        }

        public void UpdateSyncRecordStateNotes(BlackBerryUser user,
                                               DbTransaction transaction,
                                               DataTable table)
        {
            // Rewrites the Guid column of the selected rows from a source SyncNotesDocumentState
            // Id to the destination row's Id, matching the two by UNID for the destination user.
            var destTransaction = transaction as SqlTransaction;

            int uniqueId;
            byte[] unid;
            DataRow[] rows;

            string cmd =  " SELECT Id " +
                          "   FROM SyncNotesDocumentState " +
                          "  WITH (NOLOCK) "+
                          "  WHERE UserConfigId = @userId " +
                          "    AND UNID = @unid ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter userIdParam = new SqlParameter("@userId", user.DestUserConfigId);
            sqlCommand.Parameters.Add(userIdParam);

            SqlParameter unidParam = new SqlParameter();
            unidParam.ParameterName = "@unid";
            unidParam.SqlDbType = SqlDbType.VarBinary;
            sqlCommand.Parameters.Add(unidParam);
            
            // Only rows with the fixed SyncDataSourceId value and a SyncDbTypeId other than the
            // excluded value are processed. Every other row in the table is left as is.
            DataRow[] stateTable = table.Select("SyncDataSourceId = 30327 AND " +
                                                "SyncDbTypeId <> 22265");

            foreach (DataRow dataRow in stateTable)
            {
                // Guid holds the source state row's Id at this point, so it is the key into the
                // source snapshot. Rows with no source match are skipped.
                rows = user.SrcPimSyncData.Tables["SyncNotesDocumentState"].
                                            Select("Id = " + dataRow["Guid"].ToString());

                if (rows.Length > 0)
                {
                    unid = (byte[])rows[0]["UNID"];
                    unidParam.Value = unid;
                    object stateId = sqlCommand.ExecuteScalar();
                    
                    // No destination match leaves the source id in place.
                    if (stateId != null)
                    {     
                        uniqueId = (int)stateId;

                        try
                        {
                            // The new value can clash with a unique constraint on the DataTable
                            // when another row already holds it. The clash is logged, the row
                            // keeps its old value, and the loop carries on.
                            dataRow["Guid"] = uniqueId;
                        }
                        catch (System.Data.ConstraintException ex)
                        {
                            Log.Error("{{{0}}} SyncNotesDocumentState data constraint issue: {1}", 
                                      user.Email, ex.Message);
                        }
                    }
                }
            }
        }

        public void UpdateSyncRecordStateExchange(BlackBerryUser user,
                                                  DbTransaction transaction,
                                                  DataTable table)
        {
            // Follows the same steps as UpdateSyncRecordStateNotes, keyed on EntryId in
            // SyncExchangeState. It uses a different fixed SyncDataSourceId and excludes the same
            // SyncDbTypeId value.
            var destTransaction = transaction as SqlTransaction;

            int uniqueId;
            byte[] entryId;
            DataRow[] rows;

            string cmd =  " SELECT Id " +
                          "   FROM SyncExchangeState " +
                          "  WITH (NOLOCK) "+
                          "  WHERE UserConfigId = @userId " +
                          "    AND EntryId = @entryId ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter userIdParam = new SqlParameter("@userId", user.DestUserConfigId);
            sqlCommand.Parameters.Add(userIdParam);

            SqlParameter entryIdParam = new SqlParameter();
            entryIdParam.ParameterName = "@entryId";
            entryIdParam.SqlDbType = SqlDbType.VarBinary;
            sqlCommand.Parameters.Add(entryIdParam);
            
            // The excluded SyncDbTypeId is the same value the Notes and GroupWise methods skip.
            DataRow[] stateTable = table.Select("SyncDataSourceId = 11728 AND " +
                                                "SyncDbTypeId <> 22265");

            foreach (DataRow dataRow in stateTable)
            {
                rows = user.SrcPimSyncData.Tables["SyncExchangeState"].
                                            Select("Id = " + dataRow["Guid"].ToString());

                if (rows.Length > 0)
                {
                    entryId = (byte[])rows[0]["EntryId"];
                    entryIdParam.Value = entryId;
                    object stateId = sqlCommand.ExecuteScalar();
  
                    if (stateId != null)
                    {     
                        uniqueId = (int)stateId;

                        try
                        {
                            // A ConstraintException here is logged and the row keeps its source
                            // value. Other exceptions stop the loop and propagate.
                            dataRow["Guid"] = uniqueId;
                        }
                        catch (System.Data.ConstraintException ex)
                        {
                            Log.Error("{{{0}}} SyncExchangeState data constraint issue: {1}", 
                                      user.Email, ex.Message);
                        }
                    }
                }
            }
        }

        public void UpdateSyncRecordStateGroupwise(BlackBerryUser user,
                                                   DbTransaction transaction,
                                                   DataTable table)
        {
            // Matches source and destination MbPimSync rows on both GUID and MessageUID for the
            // destination user, then rewrites the selected rows' GUID column to the destination
            // Id.
            var destTransaction = transaction as SqlTransaction;

            int uniqueId;
            DataRow[] rows;

            string cmd =  " SELECT Id " +
                          "   FROM MbPimSync " +
                          "  WITH (NOLOCK) "+
                          "  WHERE UserConfigId = @userId " +
                          "    AND GUID = @GWguid " +
                          "    AND MessageUID = @msgUid ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter userIdParam = new SqlParameter("@userId", user.DestUserConfigId);
            sqlCommand.Parameters.Add(userIdParam);

            // The GUID and MessageUID parameters get no explicit SqlDbType. SqlClient infers it
            // from each assigned Value, a string or DBNull, on every execution.
            SqlParameter guidParam = new SqlParameter();
            guidParam.ParameterName = "@GWguid";
            sqlCommand.Parameters.Add(guidParam);

            SqlParameter msgUidParam = new SqlParameter();
            msgUidParam.ParameterName = "@msgUid";
            sqlCommand.Parameters.Add(msgUidParam);

            DataRow[] stateTable = table.Select("SyncDataSourceId = 11157 AND " +
                                                "SyncDbTypeId <> 22265");

            foreach (DataRow dataRow in stateTable)
            {
                // The row's GUID column carries the source MbPimSync Id at this point and is the
                // key into the source snapshot.
                rows = user.SrcPimSyncData.Tables["MbPimSync"].
                                            Select("Id = " + dataRow["GUID"].ToString());

                if (rows.Length > 0)
                {
                    // Grabbing GUID from sourceDB
                    if (rows[0].IsNull("GUID"))
                    {
                        // A null source value is sent as DBNull. Under the default ANSI_NULLS ON,
                        // GUID = NULL matches no row, so such a row finds no destination match and
                        // keeps its source value.
                        guidParam.Value = System.DBNull.Value;
                    }
                    else
                    {
                        guidParam.Value = (string)rows[0]["GUID"];
                    }

                    // Grabbing MessageUID from sourceDB
                    if (rows[0].IsNull("MessageUID"))
                    {
                        msgUidParam.Value = System.DBNull.Value;
                    }
                    else
                    {
                        msgUidParam.Value = (string)rows[0]["MessageUID"];
                    }

                    object stateId = sqlCommand.ExecuteScalar();
                    
                    if (stateId != null)
                    {     
                        uniqueId = (int)stateId;

                        try
                        {
                            dataRow["GUID"] = uniqueId;
                        }
                        catch (System.Data.ConstraintException ex)
                        {
                            Log.Error("{{{0}}} MbPimSync data constraint issue: {1}", 
                                      user.Email, ex.Message);
                        }
                    }
                }
            }
        }

        //
        // Important!
        // This method is _not_ used to update all of the columns in the database.
        // It is only intended to update the columns on a Server with SchemaVersion >= 4.0
        // from a database that inserted 3.7 pim sync data for a given user in the table.
        //
        // This method is only called when the user is being migrated from
        // an BES 4.0 Source to a BES 4.0+ device
        //
        public void UpdateSyncRecordStateConfig(BlackBerryUser user,
                                                DbTransaction transaction,
                                                DataTable table)
        {
            // For each selected SyncConfig row, looks up the destination row with the same
            // SyncDbTypeId for the destination user. It copies that row's Id into UID, and into
            // Guid depending on the destination version; rows with no destination counterpart are
            // removed from the table.
            var destTransaction = transaction as SqlTransaction;

            short syncDBType;
            int uniqueId;

            string cmd =  " SELECT Id " +
                          "   FROM SyncConfig " +
                          "  WITH (NOLOCK) "+
                          "  WHERE UserConfigId = @userId " +
                          "    AND SyncDbTypeId = @syncDbType ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter userIdParam = new SqlParameter("@userId", user.DestUserConfigId);
            sqlCommand.Parameters.Add(userIdParam);

            // The parameter has no explicit type. Assigning the short read from SyncDbTypeId makes
            // SqlClient send it as SmallInt.
            SqlParameter syncDBTypeParam = new SqlParameter();
            syncDBTypeParam.ParameterName = "@syncDBType";
            sqlCommand.Parameters.Add(syncDBTypeParam);

                      
            // Query for rows with "Default" DbType.
            DataRow[] rows = table.Select("SyncDataSourceId = 10827 AND " +
                                          "SyncDbTypeId <> 17008");

            // The loop walks the array returned by Select, not table.Rows, which is why
            // table.Rows.Remove inside the loop does not break the enumeration.
            foreach (DataRow dataRow in rows)
            {
                // The unboxing cast requires the column to hold an Int16 exactly; an Int32 value
                // would throw InvalidCastException.
                syncDBType = (short)dataRow["SyncDbTypeId"];

                syncDBTypeParam.Value = syncDBType;
                
                object configId = sqlCommand.ExecuteScalar();

                if (configId != null)
                {
                    uniqueId = (int)configId;

                    try
                    {
                        // Destinations older than Constants.Version412 get Guid 0; all others,
                        // including a null DestServerVersion, get the destination Id. For example,
                        // with destination Id 77 on 4.1.2 or later, both Guid and UID become 77.
                        if (user.DestServerVersion != null &&
                            user.DestServerVersion < Constants.Version412)
                        {
                            // zero out the custom GUID on 4.0 since it is invalid, the BES will
                            // query the UID for the real data
                            dataRow["Guid"] = 0;
                        }
                        else
                        {
                            dataRow["Guid"] = uniqueId;
                        }

                        dataRow["UID"] = uniqueId;
                    }
                    catch (System.Data.ConstraintException ex)
                    {
                        Log.Error("{{{0}}} SyncConfig data constraint issue: {1}", 
                                  user.Email, ex.Message);
                    }
                }
                else // there was no entry, previously an issue, now remove.
                {
                    // Removing the row means the caller's table afterwards holds only rows that
                    // have a destination counterpart, or rows whose id write was rejected by a
                    // constraint.
                    table.Rows.Remove(dataRow);
                }
            }
        }


        //
        // This method is _not_ used to update all of the columns in the database.
        // It is only intended to update the columns on a Server with SchemaVersion >= 4.0
        // from a database that inserted 3.7 pim sync data for a given user in the table.
        //
        // This method is only called when the user is being migrated from
        // an BES 4.0 Source to a BES 4.0+ device
        //
        public void UpdateSyncConfigRecords(BlackBerryUser user,
                                            DbTransaction transaction,
                                            DataTable table)
        {
            // Copies each row's sync settings onto the destination SyncConfig row with the same
            // user, SyncDataSourceId and SyncDBTypeId. When both sides are at Constants.Version501
            // or later, it first fills SyncGlobalMappingVersionId.
            var destTransaction = transaction as SqlTransaction;
            
            bool hasSyncGlobalMappingTable = false;

            // System::2.8 and older will not have SyncGlobalMappingTable 
            // which started at System::3.0
            // We must check for the TABLE and cache the ID of the ROW to populate the column
            if (user.SrcServerVersion >= Constants.Version501 &&
                user.DestServerVersion >= Constants.Version501)
            {
                // The mapping lookup and the extra SET column are used only when both the source
                // and destination versions meet the threshold. Otherwise neither appears.
                hasSyncGlobalMappingTable = true;

                // Converts the destination server's BESVersion with dbo.BESVersionToBigInt, then
                // picks, for the row's data source, the mapping row with the highest BESVersion
                // not above that value. TOP 1 with ORDER BY DESC returns that single row.
                string cmd =  " SELECT top 1 Id " +
                              "   FROM SyncGlobalMappingVersion " +
                              "  WHERE SyncDataSourceId = @syncDataSourceId " +
                              "    AND BESVersion <= (SELECT dbo.BESVersionToBigInt(BESVersion) " +
                              "                         FROM ServerConfig " +
                              "                        WHERE Id = @destServerConfigId) " + 
                              "  ORDER by BESVersion DESC ";

                SqlCommand mappingCommand = new SqlCommand(cmd, destTransaction.Connection);
                mappingCommand.CommandTimeout = SqlCommandTimeout;
                mappingCommand.Transaction = destTransaction;

                SqlParameter syncDataSourceIdParam = new SqlParameter();
                syncDataSourceIdParam.ParameterName = "@syncDataSourceId";
                mappingCommand.Parameters.Add(syncDataSourceIdParam);

                SqlParameter destServerConfigIdParam = new SqlParameter("@destServerConfigId",
                                                                        user.DestServerConfigId);
                mappingCommand.Parameters.Add(destServerConfigIdParam);

                // When no mapping row qualifies, the DataRow keeps whatever
                // SyncGlobalMappingVersionId it already held, and the UPDATE below writes that
                // value.
                foreach (DataRow dataRow in table.Rows)
                {
                    syncDataSourceIdParam.Value = dataRow["SyncDataSourceId"];

                    object syncGlobalMappingVersionId = mappingCommand.ExecuteScalar();

                    if (syncGlobalMappingVersionId != null)
                    {
                        dataRow["SyncGlobalMappingVersionId"] = (int)syncGlobalMappingVersionId;
                    }
                }
            }


            string cmdText =
                      " UPDATE SyncConfig " +
                      "    SET SyncState = @syncState, " +
                      "        DbVersion = @dbVersion, " +
                      "        SyncFlags = @syncFlags, " +
                      "        SyncType = @syncType, " ;

            // The SET clause and the matching parameter further down are guarded by the same flag,
            // so the statement never names a parameter that is not supplied.
            if (hasSyncGlobalMappingTable)
            {
                cmdText = cmdText +
                      "        SyncGlobalMappingVersionId = @syncGlobalMappingVersionId, ";
            }

            cmdText = cmdText +
                      "        ConflictResolution = @conflictRes, " +
                      "        FieldMapping = @fieldMap, " +
                      "        Location = @location, " +
                      "        ServerEnabled = @serverEnabled, " +
                      "        DeviceEnabled = @deviceEnabled " +
                      "  WHERE UserConfigId = @userId " +
                      "    AND SyncDataSourceId = @syncDSId " +
                      "    AND SyncDBTypeId = @syncDBType ";

            SqlCommand sqlCommand = new SqlCommand(cmdText, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter userIdParam = new SqlParameter("@userId", user.DestUserConfigId);
            sqlCommand.Parameters.Add(userIdParam);

            SqlParameter syncStateParam = new SqlParameter();
            syncStateParam.ParameterName = "@syncState";
            sqlCommand.Parameters.Add(syncStateParam);

            SqlParameter dbVersionParam = new SqlParameter();
            dbVersionParam.ParameterName = "@dbVersion";
            sqlCommand.Parameters.Add(dbVersionParam);

            SqlParameter syncFlagsParam = new SqlParameter();
            syncFlagsParam.ParameterName = "@syncFlags";
            sqlCommand.Parameters.Add(syncFlagsParam);

            SqlParameter syncTypeParam = new SqlParameter();
            syncTypeParam.ParameterName = "@syncType";
            sqlCommand.Parameters.Add(syncTypeParam);

            SqlParameter syncconflictResParam = new SqlParameter();
            syncconflictResParam.ParameterName = "@conflictRes";
            sqlCommand.Parameters.Add(syncconflictResParam);

            SqlParameter fieldMapParam = new SqlParameter();
            fieldMapParam.ParameterName = "@fieldMap";
            sqlCommand.Parameters.Add(fieldMapParam);

            SqlParameter locationParam = new SqlParameter();
            locationParam.ParameterName = "@location";
            sqlCommand.Parameters.Add(locationParam);

            SqlParameter serverEnabledParam = new SqlParameter();
            serverEnabledParam.ParameterName = "@serverEnabled";
            sqlCommand.Parameters.Add(serverEnabledParam);

            SqlParameter deviceEnabledParam = new SqlParameter();
            deviceEnabledParam.ParameterName = "@deviceEnabled";
            sqlCommand.Parameters.Add(deviceEnabledParam);

            SqlParameter syncDSIdParam = new SqlParameter();
            syncDSIdParam.ParameterName = "@syncDSId";
            sqlCommand.Parameters.Add(syncDSIdParam);

            SqlParameter syncDBTypeParam = new SqlParameter();
            syncDBTypeParam.ParameterName = "@syncDBType";
            sqlCommand.Parameters.Add(syncDBTypeParam);

            // The parameter object is always created but added to the command only when the column
            // is in the SET clause.
            SqlParameter syncGlobalMappingVersionIdParam = new SqlParameter();
            if (hasSyncGlobalMappingTable)
            {
                syncGlobalMappingVersionIdParam.ParameterName = "@syncGlobalMappingVersionId";
                sqlCommand.Parameters.Add(syncGlobalMappingVersionIdParam);
            }

            int count = 0;
            // Each row runs one UPDATE with values taken straight from the DataRow, so DBNull
            // values become NULL in the database.
            foreach (DataRow dataRow in table.Rows)
            {
                syncStateParam.Value = dataRow["SyncState"];
                dbVersionParam.Value = dataRow["DbVersion"];
                syncFlagsParam.Value = dataRow["SyncFlags"];
                syncTypeParam.Value = dataRow["SyncType"];
                syncconflictResParam.Value = dataRow["ConflictResolution"];
                fieldMapParam.Value = dataRow["FieldMapping"];
                locationParam.Value = dataRow["Location"];
                serverEnabledParam.Value = dataRow["ServerEnabled"];
                deviceEnabledParam.Value = dataRow["DeviceEnabled"];
                syncDSIdParam.Value = dataRow["SyncDataSourceId"];
                syncDBTypeParam.Value = dataRow["SyncDBTypeId"];
                if (hasSyncGlobalMappingTable)
                {
                    syncGlobalMappingVersionIdParam.Value = dataRow["SyncGlobalMappingVersionId"];
                }

                // A row whose key matches nothing adds 0, so the logged count can be lower than
                // the row count without any error being raised.
                count = count + sqlCommand.ExecuteNonQuery();
            }

            Log.Debug("{{{0}}} {1} rows updated in SyncConfig", user.Email, count);
        }

        public void MigrateSyncConfigLocation(BlackBerryUser user,
                                              DbTransaction transaction)
        {
            // Reads the MailStoreType.Notes SyncConfig rows of the memo, folder list and address
            // book types for the destination user, then splits each non-empty Location into server
            // and path. Each pair is passed to the SyncConfigSetLocation stored procedure.
            var destTransaction = transaction as SqlTransaction;

            Dictionary<int, string> rows = new Dictionary<int, string>();

            // COALESCE turns a NULL Location into an empty string, so the reader never returns
            // DBNull for it and the string cast below is not handed DBNull.
            string cmd =  " SELECT Id, COALESCE(Location, '') AS Location " +
                          "   FROM SyncConfig " +
                          "  WHERE UserConfigId = @userConfigId " +
                          "    AND SyncDataSourceId = dbo.GetIdForDataSource('Notes') " +
                          "    AND SyncDbTypeId IN (dbo.GetIdForDbType('Memos'), " +
                          "        dbo.GetIdForDbType('PIM Folder List') ,dbo.GetIdForDbType('Address Book')) ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter userIdParam = new SqlParameter("@userConfigId", user.DestUserConfigId);
            sqlCommand.Parameters.Add(userIdParam);
            
            // All ids and locations are buffered in the dictionary, and the reader is closed
            // before any procedure runs. Without Multiple Active Result Sets, an open reader
            // blocks other commands on the same connection.
            SqlDataReader reader = sqlCommand.ExecuteReader();

            while (reader.Read())
            {
                if (!String.IsNullOrEmpty(reader["Location"].ToString()))
                {
                    rows.Add((int)reader["Id"], (string)reader["Location"]);
                }
            }

            reader.Close();

            string location;
            string server;
            string path;
            string[] splitlocation;
            SqlCommand cmd2;

            foreach (int syncConfigId in rows.Keys)
            {
                // split on DB delim
                location = rows[syncConfigId];
                if (location.Contains("!!"))
                {
                    // Splitting with a limit of 2 keeps any later !! inside the path: a Location
                    // of srv!!dir!!sub gives server srv and path dir!!sub.
                    splitlocation = location.Split(new string[] { "!!" }, 2,
                      StringSplitOptions.None);

                    server = splitlocation[0];
                    path = splitlocation[1];
                }
                else
                {
                    // No path delimiter, this is just the server name
                    server = location;
                    path = string.Empty;
                }


                // A new command is built for each row. The SyncConfig Id goes in as
                // @SyncConfigLocationId, and the procedure's row count and return value are
                // ignored.
                cmd2 = new SqlCommand("SyncConfigSetLocation", destTransaction.Connection);
                cmd2.CommandTimeout = SqlCommandTimeout;
                cmd2.Transaction = destTransaction;
                cmd2.CommandType = CommandType.StoredProcedure;

                cmd2.Parameters.Add(new SqlParameter("@SyncConfigLocationId", syncConfigId));
                cmd2.Parameters.Add(new SqlParameter("@Server", server));
                cmd2.Parameters.Add(new SqlParameter("@Path", path));

                cmd2.ExecuteNonQuery();
            }
        }

        //
        // When adding, the UserConfig will be the next Max ID
        // after all rows have been inserted
        //
        public int GetNewUserConfigId(BlackBerryUser user, DbTransaction transaction)
        {
            // Finds the destination UserConfig row by mailbox DN and SMTP address within the
            // transaction, so it sees rows inserted earlier in that transaction. With no match
            // ExecuteScalar returns null and the cast throws; with several, the first row returned
            // is used.
            var destTransaction = transaction as SqlTransaction;

            string cmd =  " SELECT Id FROM UserConfig WITH(NOLOCK) " +
                          "  WHERE MailboxDN = @mailDN " +
                          "    AND MailboxSMTPAddr = @email ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            SqlParameter mailDNParam = new SqlParameter("@mailDN", user.MailboxDN);
            sqlCommand.Parameters.Add(mailDNParam);

            SqlParameter emailParam = new SqlParameter("@email", user.Email);
            sqlCommand.Parameters.Add(emailParam);

            return (int)sqlCommand.ExecuteScalar();
        }

        //
        // Insert PIM Sync table rows from source table
        // destination ServerConfigId and UserConfigId will be used
        //
        public void AddPimSyncTable(BlackBerryUser user, DbTransaction transaction,
                                           DataTable table)
        {
            var destTransaction = transaction as SqlTransaction;

            // Bulk-copies the rows into the destination table of the same name on the caller's
            // transaction. KeepIdentity is not set, so the destination assigns identity values,
            // and triggers fire but constraints are not checked.
            int rowCount = table.Rows.Count;

            Log.Debug("{{{0}}} {1} has {2} rows to insert for user", 
                       user.Email, table.TableName, rowCount);

            SqlBulkCopy sqlBulk = new SqlBulkCopy(destTransaction.Connection,
                                                  SqlBulkCopyOptions.FireTriggers,
                                                  destTransaction);

            sqlBulk.BulkCopyTimeout = SqlBulkCopyTimeout;
            
            sqlBulk.DestinationTableName = table.TableName;

           // Always check to see if the reference column still 
           // exists in destination
            DataTable columns = CachedColumns.Tables[table.TableName];

            // The column list comes from CachedColumns, which LoadDestinationColumns fills. If
            // that never ran for this table name, the lookup returns null and this loop throws.
            string columnName = null;
            foreach (DataRow dataRow in columns.Rows)
            {
                columnName = dataRow["COLUMN_NAME"].ToString();
                if (table.Columns.Contains(columnName))
                {
                    sqlBulk.ColumnMappings.Add(new
                        SqlBulkCopyColumnMapping(columnName, columnName));
                }
            }

            // Tell SqlBulkCopy what columns we have from our source row
            // to map to our internal columns in the destination
            // We do this because 4.0 had a new column we need to build a mapping for
            try
            {
                Log.Debug("{{{0}}} Writing {1} records to destination for the user",
                            user.Email,
                            table.TableName);

                sqlBulk.WriteToServer(table);

                Log.Debug("{{{0}}} Completed writing {1} records to destination for the user",
                            user.Email,
                            table.TableName);

                sqlBulk.ColumnMappings.Clear();
            }
            catch (Exception ex)
            {
                // The log line names only the table. The error details travel with the exception
                // rethrown below.
                Log.Error("{{{0}}} Exception adding PIM Sync data: {1}", user.Email, table.TableName);

                // We need to adjust the stack trace of the inner exception
                // so we know where the actual problem occurred
                if (ex.InnerException != null &&
                    ex.InnerException.GetType() == typeof(SqlException))
                {
                    FieldInfo fi =
                        typeof(System.Exception).GetField("_remoteStackTraceString",
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance);

                    fi.SetValue(ex.InnerException,
                                ex.InnerException.StackTrace + Environment.NewLine);

                    throw ex.InnerException;
                }
                else
                {
                    throw;
                }
            }
        }





        //
        // Utility method to get the highest key in the ITAdminQueue table. Since ITAdminQueue is a
        // FIFO queue, the fact that we're not dealing with external processes should enforce
        // that only DTS can insert rows after this operation.
        //
        public int GetMaxITAdminQueueId()
        {
            // Returns the highest ITAdminQueue Id, or 0 for an empty table, read on its own
            // connection outside any transaction. BuildCachedITAdminQueue takes such an id and
            // loads only rows above it.
            int topQueueId = 0;

            using (SqlConnection sqlConnection = CreateConnection())
            {
                OpenConnection(sqlConnection);

                // NOLOCK lets the read proceed without waiting on other transactions' locks, at
                // the price of possibly seeing uncommitted rows.
                string selectCommand =  " SELECT TOP 1 Id " +
                                        "   FROM ITAdminQueue " + 
                                        "  WITH (NOLOCK) " +
                                        " ORDER BY Id DESC ";

                SqlCommand sqlCommand = new SqlCommand(selectCommand, sqlConnection);
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                object id = sqlCommand.ExecuteScalar();
                
                if (id != null)
                {
                    topQueueId = (int)id;
                }
            }

            return topQueueId;
        }

        //
        // Utility method to cache a subset of the ITAdminQueue rows based of the
        // highest queue id prior to adding data in the ServerConfig.  This items
        // are zero'd out before the command can be processed by upstream system
        // so this is necessary.
        //
        public void BuildCachedITAdminQueue(int topITAdminQueueId)
        {
            // Clearing, rather than dropping, the cached table keeps its columns and discards the
            // rows from an earlier build.
            if (CachedTables.Tables.Contains("ITAdminQueue"))
            {
                CachedTables.Tables["ITAdminQueue"].Clear();
            }

            // At most two attempts. After a success, tries is set to 1 and the loop's increment
            // ends it. A SqlException on the first attempt waits RetryWaitTime and retries once; a
            // second failure is only logged, leaving the cache empty or partly filled.
            for (int tries = 0; tries <= 1; tries++)
            {
                try
                {
                    using (SqlConnection sqlConnection = CreateConnection())
                    {
                        OpenConnection(sqlConnection);
                        
                        // The threshold is an int concatenated into the text. If 500 was the
                        // maximum Id passed in, only rows with Id 501 and up are loaded.
                        string query = "SELECT Id, " +
                                       "       UserConfigId, " +
                                       "       GroupingNumber, " +
                                       "       Command, " +
                                       "       Status " +
                                       "  FROM ITAdminQueue " + 
                                       "  WITH (NOLOCK) " +
                                       " WHERE Id > " + topITAdminQueueId;

                        SqlDataAdapter dataAdapter = new SqlDataAdapter(query, sqlConnection);
                     
                        // The rows land in CachedTables under ITAdminQueue, the table that
                        // CheckForITAdminCommand, MonitorITAdminCommand and
                        // GetITAdminGroupingNumber filter.
                        FillDataAdapter(dataAdapter, CachedTables, "ITAdminQueue");
                    }
                    tries = 1;
                }
                catch (SqlException ex)
                {
                    Log.Error("SQL exception occured while building a cached ITAdmin queue: {0}",
                              ex.ToString());

                    LogError(ex.Number);

                    if (tries < 1)
                    {
                        Log.Warning("Will retry in {0} milliseconds", RetryWaitTime);
                        Thread.Sleep(RetryWaitTime);
                    }
                }
            }
        }

        //
        // Check ITAdmin queue for a SET IT POLICY command for the user, returning either an
        // existing entry, or an indication that no entry is in the queue. Returns 0 if no entry
        // exists, or returns the Id of an existing row.
        //
        private int CheckForITAdminCommand(int userConfigId, ITAdminQueueCommand command, string email)
        {
            // Searches only the cached snapshot, so it finds commands present at the last
            // BuildCachedITAdminQueue. The cached table must exist, or Select is called on null
            // and throws.
            Log.Debug("{{{0}}} Checking ITAdminQueue for {1} command for userId={2}",
                      email, command.ToString(), userConfigId);

            int entryId = 0;
            int cmdType = 0;

            // Get destination ITAdmin queue cached data
            string filter = "UserConfigId = " + userConfigId;
            DataRow[] rows = CachedTables.Tables["ITAdminQueue"].Select(filter);

            // Returns the Id of the first cached row for the user whose Command equals the enum's
            // integer value. For example, given rows (Id 8, Command 3) and (Id 9, Command 11) for
            // one user, a command whose value is 11 returns 9.
            foreach (DataRow dataRow in rows)
            {
                entryId = (int)dataRow["Id"];
                cmdType = (int)dataRow["Command"];

                if (cmdType == (int)command)
                {
                    Log.Debug("{{{0}}} Found {1} command with entryId={2} for userId={3}",
                              email, command.ToString(), entryId, userConfigId);
                    return entryId;
                }
            }

            Log.Debug("{{{0}}} No {1} entry found for userId={2}", email, command.ToString(), userConfigId);
            return 0;
        }

        /// <summary>
        /// Checks the cache for a SetITPolicy command on the destination UserConfig id; 0 means
        /// none is cached.
        /// </summary>
        public int CheckForSetITPolicy(BlackBerryUser user)
        {
            return CheckForITAdminCommand(user.DestUserConfigId,
                                          ITAdminQueueCommand.SetITPolicy,
                                          user.Email);
        }

        /// <summary>
        /// Checks the cache for a SwitchService command on the destination UserConfig id; 0 means
        /// none is cached.
        /// </summary>
        public int CheckForSwitchService(BlackBerryUser user)
        {
            return CheckForITAdminCommand(user.DestUserConfigId,
                                          ITAdminQueueCommand.SwitchService,
                                          user.Email);
        }

        /// <summary>
        /// Checks the cache for an UpdateServiceData command on the destination UserConfig id; 0
        /// means none is cached.
        /// </summary>
        public int CheckForUpdateServiceData(BlackBerryUser user)
        {
            return CheckForITAdminCommand(user.DestUserConfigId,
                                          ITAdminQueueCommand.UpdateServiceData,
                                          user.Email);
        }

        public ITAdminCmdStatus MonitorITAdminCommand(int entryId, string email)
        {
            // Non-positive ids return before touching the cache, so this call is valid even before
            // any cache is built.
            if (entryId <= 0)
            {
                // can't monitor an invalid entry
                return ITAdminCmdStatus.Unknown;
            }

            ITAdminCmdStatus cmdStatus = ITAdminCmdStatus.Unknown;

            // Get destination ITAdmin queue cached data
            string filter = "Id = " + entryId;
            // Status comes from the snapshot, so repeated calls return the same value until
            // BuildCachedITAdminQueue reloads the table. An Id missing from the cache yields
            // Unknown.
            DataRow[] rows = CachedTables.Tables["ITAdminQueue"].Select(filter);

            foreach (DataRow dataRow in rows)
            {
                // The stored Status integer is cast straight to ITAdminCmdStatus. If several
                // cached rows share the Id, the last one read wins.
                cmdStatus = (ITAdminCmdStatus)dataRow["Status"];
                Log.Debug("{{{0}}} ITAdmin command status for entryId={1} is: {2}",
                          email, entryId, cmdStatus.ToString());
            }

            return cmdStatus;
        }

        //
        // This method will queue a ITAdmin command to the destination server only using the
        // data provided by the source users serverconfig.  This is only used when we move a user to
        // a new server without any version changes -- only plugins changes.  We needed a code path to do
        // this cleanly without inventing data on the destination BES.
        //
        // This will will force an entire reload of the ITPolicyKey and the SWConfig.
        // The returned value is a glue id to group similar operations based off distinct users on the BES
        //
        public bool QueueSwitchService(BlackBerryUser user, int groupingNumber, int sequenceNumber)
        {
            Log.Info("{{{0}}} Manually queuing SWITCH_SERVICE command", user.Email);

            // All three values are needed: both routing strings go into the payload, and the id
            // targets the queue row. If any is missing, the method returns false without opening a
            // connection.
            if (user.SrcRoutingInfo == null ||
                user.DestRoutingInfo == null ||
                user.DestUserConfigId <= 0)
            {
                Log.Error("{{{0}}} Incomplete SWITCH_SERVICE command data", user.Email);
                return false;
            }

            Log.Debug("{{{0}}} Switching services from [{1}] to [{2}]",
                      user.Email, user.SrcRoutingInfo, user.DestRoutingInfo);

            bool queued = false;

            // Create payload
            MemoryStream memoryStream = new MemoryStream();

            // The payload is three length-prefixed ASCII fields in order: a zero-length first
            // field, the source routing info, then the destination routing info. Each length uses
            // the 7-bit format written by PutLength.
            PutStringValue("", ref memoryStream); // Command part

            PutStringValue(user.SrcRoutingInfo, ref memoryStream);
            PutStringValue(user.DestRoutingInfo, ref memoryStream);


            // check for existing command, updating the data if it exists
            // this implies multiple user assignments; only the last one counts
            int existingID = CheckForITAdminCommand(user.DestUserConfigId,
                                                    ITAdminQueueCommand.SwitchService,
                                                    user.Email);
            // Queue writes use their own connection and take effect at once instead of joining any
            // migration transaction. The cache is not updated afterwards, so later checks see only
            // the rows loaded at the last build.
            SqlConnection sqlConnection = CreateConnection();
            try
            {
                OpenConnection(sqlConnection);
                
                string itAdminQueueInsertCommand;
                SqlCommand sqlCommand;
                if (existingID > 0)
                {
                    // An existing cached SWITCH_SERVICE row for the user is overwritten in place
                    // with a fresh state, the new grouping and sequence numbers and the new
                    // payload, rather than adding a second row.
                    itAdminQueueInsertCommand =
                        "UPDATE ITAdminQueue " +
                        "   SET GroupingNumber = @groupingNum, " +
                        "       SequenceNumber = @sequenceNum, " +
                        "       UserConfigId = @userConfigId, " +
                        "       DeviceType = @devtype, " +
                        "       PIN = @pin, " +
                        "       Command = 11, " + // SWITCH_SERVICE
                        "       CommandVersion = 0, " +
                        "       Status = 1, " + // COMMAND_PENDING
                        "       StatusMessage = '', " +
                        "       TimeSent = '1899-12-30T00:00:00', " + // DEF_DATE_STR
                        "       TimeReceived = '1899-12-30T00:00:00', " + // DEF_DATE_STR
                        "       SRPTag = 0, " +
                        "       ModifiedFlag = 1, " + // IT_ADMIN_QUEUE_MODIFIED_COMMAND_PENDING
                        "       Valid = 1, " + // IT_ADMIN_QUEUE_ENTRY_VALID
                        "       DeviceStatus = 0, " + // IT_ADMIN_DEVICE_UNKNOWN
                        "       GMETransactionId = 0, " +
                        "       TransactionId = 0, " +
                        "       PolicyData = null, " +
                        "       DeskTopData = null, " +
                        "       RawData = @rawData " +
                        " WHERE Id = @entryId ";

                    sqlCommand = new SqlCommand(itAdminQueueInsertCommand, sqlConnection);
                }
                else
                {
                    // A new row is inserted with Priority 2 and fixed starting values. Only the
                    // values bound by the parameters below vary.
                    itAdminQueueInsertCommand =
                        "INSERT INTO ITAdminQueue " +
                        "           (Priority, " +
                        "            GroupingNumber, " +
                        "            SequenceNumber, " +
                        "            UserConfigId, " +
                        "            DeviceType, " +
                        "            PIN, " +
                        "            Command, " +
                        "            CommandVersion, " +
                        "            Status, " +
                        "            StatusMessage, " +
                        "            TimeSent, " +
                        "            TimeReceived, " +
                        "            SRPTag, " +
                        "            ModifiedFlag, " +
                        "            Valid, " +
                        "            DeviceStatus, " +
                        "            GMETransactionId, " +
                        "            TransactionId, " +
                        "            PolicyData, " +
                        "            DeskTopData, " +
                        "            RawData) " +
                        "     VALUES(2, @groupingNum, @sequenceNum, @userConfigId, @devtype, @pin, 11, 0, " +
                                    " 0, " + // COMMAND_PENDING
                                    " '', " +
                                    " '1899-12-30T00:00:00', " + // DEF_DATE_STR
                                    " '1899-12-30T00:00:00', " + // DEF_DATE_STR
                                    " 0, 0, 1, " + // IT_ADMIN_QUEUE_ENTRY_VALID
                                    " 0, 0, 0, null, null, @rawData) ";
                    sqlCommand = new SqlCommand(itAdminQueueInsertCommand, sqlConnection);
                }
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                // One parameter set serves both statements. @entryId is added only for the update,
                // because only its WHERE clause uses it.
                SqlParameter userConfigParam = new SqlParameter("@userConfigId", user.DestUserConfigId);
                sqlCommand.Parameters.Add(userConfigParam);

                SqlParameter devtypeParam = new SqlParameter("@devtype", user.DeviceType);
                sqlCommand.Parameters.Add(devtypeParam);

                SqlParameter pinParam = new SqlParameter("@pin", user.Pin);
                sqlCommand.Parameters.Add(pinParam);

                SqlParameter rawDataParam = new SqlParameter("@rawData", memoryStream.ToArray());
                sqlCommand.Parameters.Add(rawDataParam);

                SqlParameter groupingNum = new SqlParameter("@groupingNum", groupingNumber);
                sqlCommand.Parameters.Add(groupingNum);

                SqlParameter sequenceNum = new SqlParameter("@sequenceNum", sequenceNumber);
                sqlCommand.Parameters.Add(sequenceNum);

                if (existingID > 0)
                {
                    SqlParameter entryIdParam = new SqlParameter("@entryId", existingID);
                    sqlCommand.Parameters.Add(entryIdParam);
                }

                // One row written counts as queued. An update that finds no row with the cached
                // Id, such as one deleted after caching, returns false.
                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    queued = true;
                    Log.Info("{{{0}}} SWITCH_SERVICE command successfully queued", user.Email);
                }
            }
            catch (SqlException ex)
            {
                // SQL errors are logged and reported as false. Other exception types propagate,
                // after the finally block closes the connection.
                queued = false;
                Log.Error("{{{0}}} ERROR: {1}", user.Email, ex.ToString());
                LogError(ex.Number);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }

            if (queued == false)
            {
                Log.Warning("{{{0}}} Failed to queue SWITCH_SERVICE command", user.Email);
            }

            return queued;
        }


        public bool DeleteSetITPolicyForUser(int userConfigId, string email)
        {
            // Deletes from the live table, not the cache, so CheckForSetITPolicy can still report
            // the deleted entry until the cache is rebuilt.
            bool deleted = false;

            Log.Debug("{{{0}}} Deleting SET_IT_POLICY command for UserId={1}", email, userConfigId);

            // Open destination
            SqlConnection sqlConnection = CreateConnection();

            try
            {
                OpenConnection(sqlConnection);

                string itAdminQueueDeleteCommand =
                    "DELETE FROM ITAdminQueue " +
                    "      WHERE UserConfigId = @userConfigId " + // equals the id of user to set the IT policy for
                    "        AND Command = 3 "; // SET_IT_POLICY

                SqlCommand sqlCommand = new SqlCommand(itAdminQueueDeleteCommand, sqlConnection);
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                SqlParameter userConfigParam = new SqlParameter("@userConfigId", userConfigId);
                sqlCommand.Parameters.Add(userConfigParam);

                int deleteCount = sqlCommand.ExecuteNonQuery();
                // ExecuteNonQuery returns 0 or more for a DELETE, so any run without a
                // SqlException counts as success, even one that deleted nothing.
                if (deleteCount >= 0)
                {
                    deleted = true;
                    Log.Debug("{{{0}}} {1} SET_IT_POLICY command(s) deleted for UserId={2}",
                              email, deleteCount, userConfigId);
                }
            }
            catch (SqlException ex)
            {
                deleted = false;
                Log.Error("{{{0}}} ERROR: {1}", email, ex.ToString());
                LogError(ex.Number);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }

            return deleted;
        }


        public bool QueueSetITPolicy(BlackBerryUser user)
        {
            Log.Info("{{{0}}} Queuing SET_IT_POLICY command", user.Email);

            if (user.DestUserConfigId <= 0)
            {
                Log.Error("{{{0}}} Incomplete SET_IT_POLICY command data", user.Email);
                return false;
            }

            // Reuses an existing cached SET_IT_POLICY row for the user if there is one. Otherwise
            // it inserts a new row with Priority 3, CommandVersion 32 and no payload.
            bool queued = false;

            // check for existing command, updating the data if it exists
            // this implies multiple user assignments; only the last one counts
            int existingID = CheckForSetITPolicy(user);

            // Open destination
            SqlConnection sqlConnection = CreateConnection();

            try
            {
                OpenConnection(sqlConnection);

                string itAdminQueueInsertCommand;
                SqlCommand sqlCommand;
                if (existingID > 0)
                {
                    // The update resets grouping and sequence to 0, which takes the entry out of
                    // any group AddITAdminCmdToGroup set earlier.
                    itAdminQueueInsertCommand =
                        "UPDATE ITAdminQueue " +
                        "   SET GroupingNumber = 0, " + // not adding to a grouping number
                        "       SequenceNumber = 0, " +
                        "       UserConfigId = @userConfigId, " +
                        "       DeviceType = @devtype, " +
                        "       PIN = @pin, " +
                        "       Command = 3, " + // SET_IT_POLICY
                        "       CommandVersion = 32, " +
                        "       Status = 1, " + // COMMAND_PENDING
                        "       StatusMessage = '', " +
                        "       TimeSent = '1899-12-30T00:00:00', " + // DEF_DATE_STR
                        "       TimeReceived = '1899-12-30T00:00:00', " + // DEF_DATE_STR
                        "       SRPTag = 0, " +
                        "       ModifiedFlag = 1, " + // IT_ADMIN_QUEUE_MODIFIED_COMMAND_PENDING
                        "       Valid = 1, " + // IT_ADMIN_QUEUE_ENTRY_VALID
                        "       DeviceStatus = 0, " + // IT_ADMIN_DEVICE_UNKNOWN
                        "       GMETransactionId = 0, " +
                        "       TransactionId = 0, " +
                        "       PolicyData = null, " +
                        "       DeskTopData = null, " +
                        "       RawData = null " +
                        " WHERE Id = @entryId ";

                    sqlCommand = new SqlCommand(itAdminQueueInsertCommand, sqlConnection);
                }
                else
                {
                    itAdminQueueInsertCommand =
                        "INSERT INTO ITAdminQueue " +
                        "           (Priority, " +
                        "            GroupingNumber, " +
                        "            SequenceNumber, " +
                        "            UserConfigId, " +
                        "            DeviceType, " +
                        "            PIN, " +
                        "            Command, " +
                        "            CommandVersion, " +
                        "            Status, " +
                        "            StatusMessage, " +
                        "            TimeSent, " +
                        "            TimeReceived, " +
                        "            SRPTag, " +
                        "            ModifiedFlag, " +
                        "            Valid, " +
                        "            DeviceStatus, " +
                        "            GMETransactionId, " +
                        "            TransactionId, " +
                        "            PolicyData, " +
                        "            DeskTopData, " +
                        "            RawData) " +
                        "     VALUES(3, 0, 0, @userConfigId, @devtype, @pin, 3, 32, " +
                                    " 0, " + // COMMAND_PENDING
                                    " '', " +
                                    " '1899-12-30T00:00:00', " + // DEF_DATE_STR
                                    " '1899-12-30T00:00:00', " + // DEF_DATE_STR
                                    " 0, 0, 1, " + // IT_ADMIN_QUEUE_ENTRY_VALID
                                    " 0, 0, 0, null, null, null) ";
                    sqlCommand = new SqlCommand(itAdminQueueInsertCommand, sqlConnection);
                }
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                SqlParameter userConfigParam = new SqlParameter("@userConfigId", user.DestUserConfigId);
                sqlCommand.Parameters.Add(userConfigParam);

                SqlParameter devtypeParam = new SqlParameter("@devtype", user.DeviceType);
                sqlCommand.Parameters.Add(devtypeParam);

                SqlParameter pinParam = new SqlParameter("@pin", user.Pin);
                sqlCommand.Parameters.Add(pinParam);

                if (existingID > 0)
                {
                    SqlParameter entryIdParam = new SqlParameter("@entryId", existingID);
                    sqlCommand.Parameters.Add(entryIdParam);
                }

                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    queued = true;
                    Log.Info("{{{0}}} SET_IT_POLICY command successfully queued", user.Email);
                }
            }
            catch (SqlException ex)
            {
                queued = false;
                Log.Error("{{{0}}} ERROR: {1}", user.Email, ex.ToString());
                LogError(ex.Number);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }

            if (queued == false)
            {
                Log.Warning("{{{0}}} Failed to queue SET_IT_POLICY command", user.Email);
            }

            return queued;
        }

        /// <summary>
        /// Follows the same steps as QueueSetITPolicy with command 10 and CommandVersion 0. The
        /// existing-entry check goes through CheckForUpdateServiceData on the cache.
        /// </summary>
        public bool QueueUpdateServiceData(BlackBerryUser user)
        {
            Log.Info("{{{0}}} Queuing UPDATE_SERVICE_DATA command", user.Email);

            if (user.DestUserConfigId <= 0)
            {
                Log.Error("{{{0}}} Incomplete UPDATE_SERVICE_DATA command data", user.Email);
                return false;
            }

            bool queued = false;

            // check for existing command, updating the data if it exists
            // this implies multiple user assignments; only the last one counts
            int existingID = CheckForUpdateServiceData(user);

            // Open destination
            SqlConnection sqlConnection = CreateConnection();

            try
            {
                OpenConnection(sqlConnection);

                string itAdminQueueInsertCommand;
                SqlCommand sqlCommand;
                if (existingID > 0)
                {
                    // Like the SET_IT_POLICY update, this overwrite clears RawData and resets
                    // GroupingNumber and SequenceNumber to 0.
                    itAdminQueueInsertCommand =
                        "UPDATE ITAdminQueue " +
                        "   SET GroupingNumber = 0, " + // not adding to a grouping number
                        "       SequenceNumber = 0, " +
                        "       UserConfigId = @userConfigId, " +
                        "       DeviceType = @devtype, " +
                        "       PIN = @pin, " +
                        "       Command = 10, " + // UPDATE_SERVICE_DATA
                        "       CommandVersion = 0, " +
                        "       Status = 1, " + // COMMAND_PENDING
                        "       StatusMessage = '', " +
                        "       TimeSent = '1899-12-30T00:00:00', " + // DEF_DATE_STR
                        "       TimeReceived = '1899-12-30T00:00:00', " + // DEF_DATE_STR
                        "       SRPTag = 0, " +
                        "       ModifiedFlag = 1, " + // IT_ADMIN_QUEUE_MODIFIED_COMMAND_PENDING
                        "       Valid = 1, " + // IT_ADMIN_QUEUE_ENTRY_VALID
                        "       DeviceStatus = 0, " + // IT_ADMIN_DEVICE_UNKNOWN
                        "       GMETransactionId = 0, " +
                        "       TransactionId = 0, " +
                        "       PolicyData = null, " +
                        "       DeskTopData = null, " +
                        "       RawData = null " +
                        " WHERE Id = @entryId ";

                    sqlCommand = new SqlCommand(itAdminQueueInsertCommand, sqlConnection);
                }
                else
                {
                    itAdminQueueInsertCommand =
                        "INSERT INTO ITAdminQueue " +
                        "           (Priority, " +
                        "            GroupingNumber, " +
                        "            SequenceNumber, " +
                        "            UserConfigId, " +
                        "            DeviceType, " +
                        "            PIN, " +
                        "            Command, " +
                        "            CommandVersion, " +
                        "            Status, " +
                        "            StatusMessage, " +
                        "            TimeSent, " +
                        "            TimeReceived, " +
                        "            SRPTag, " +
                        "            ModifiedFlag, " +
                        "            Valid, " +
                        "            DeviceStatus, " +
                        "            GMETransactionId, " +
                        "            TransactionId, " +
                        "            PolicyData, " +
                        "            DeskTopData, " +
                        "            RawData) " +
                        "     VALUES(3, 0, 0, @userConfigId, @devtype, @pin, 10, 0, " +
                                    " 0, " + // COMMAND_PENDING
                                    " '', " +
                                    " '1899-12-30T00:00:00', " + // DEF_DATE_STR
                                    " '1899-12-30T00:00:00', " + // DEF_DATE_STR
                                    " 0, 0, 1, " + // IT_ADMIN_QUEUE_ENTRY_VALID
                                    " 0, 0, 0, null, null, null) ";
                    sqlCommand = new SqlCommand(itAdminQueueInsertCommand, sqlConnection);
                }
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                SqlParameter userConfigParam = new SqlParameter("@userConfigId", user.DestUserConfigId);
                sqlCommand.Parameters.Add(userConfigParam);

                SqlParameter devtypeParam = new SqlParameter("@devtype", user.DeviceType);
                sqlCommand.Parameters.Add(devtypeParam);

                SqlParameter pinParam = new SqlParameter("@pin", user.Pin);
                sqlCommand.Parameters.Add(pinParam);

                if (existingID > 0)
                {
                    SqlParameter entryIdParam = new SqlParameter("@entryId", existingID);
                    sqlCommand.Parameters.Add(entryIdParam);
                }

                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    queued = true;
                    Log.Info("{{{0}}} UPDATE_SERVICE_DATA command successfully queued", user.Email);
                }
            }
            catch (SqlException ex)
            {
                queued = false;
                Log.Error("{{{0}}} ERROR: {1}", user.Email, ex.ToString());
                LogError(ex.Number);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }

            if (queued == false)
            {
                Log.Warning("{{{0}}} Failed to queue UPDATE_SERVICE_DATA command", user.Email);
            }

            return queued;
        }

        //
        // Get the Grouping # for a given entry, 0 if missing or invalid
        // We use this so we can determine if there are any commands in a particular set that need
        // to be serially processed. This is primarily used by the BESMonitor for the -br option.
        //
        public int GetITAdminGroupingNumber(int entryId, string email)
        {
            // Non-positive ids return 0 without touching the cache.
            if (entryId <= 0)
            {
                return 0;
            }

            Log.Debug("{{{0}}} Getting GroupingNumber for ITAdminQueue entry with Id={1}", 
                      email, entryId);

            // Get destination ITAdmin queue cached data
            string filter = "Id = " + entryId;
            // The empty array is replaced at once by the Select result. An Id missing from the
            // cache leaves groupingNum at 0, the same answer as an ungrouped entry.
            DataRow[] rows = new DataRow[0];
            rows = CachedTables.Tables["ITAdminQueue"].Select(filter);

            int groupingNum = 0;
            foreach (DataRow dataRow in rows)
            {
                groupingNum = (int)dataRow["GroupingNumber"];
            }

            return groupingNum;
        }

        public bool ClearRawDataFromITAdminCmd(int entryId, string email)
        {
            Log.Debug("{{{0}}} Clearing RawData field for ITAdminQueue entry Id={1}",
                      email, entryId);

            // Updates the live row on its own connection. It returns true only when a row with
            // that Id changed, and false when none exists or a SqlException occurs; the cached
            // snapshot keeps its old RawData.
            bool outcome = false;

            SqlConnection sqlConnection = CreateConnection();
            try
            {
                OpenConnection(sqlConnection);
                
                string itAdminQueueInsertCommand =
                    "UPDATE ITAdminQueue " +
                    "   SET RawData = null " +
                    " WHERE Id = @entryId ";

                SqlCommand sqlCommand = new SqlCommand(itAdminQueueInsertCommand, sqlConnection);
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                SqlParameter entryIdParam = new SqlParameter("@entryId", entryId);
                sqlCommand.Parameters.Add(entryIdParam);

                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    outcome = true;
                    Log.Debug("{{{0}}} RawData field successfully cleared for ITAdminQueue entry Id={1}",
                              email, entryId);
                }
            }
            catch (SqlException ex)
            {
                outcome = false;
                Log.Error("{{{0}}} ERROR: {1}", email, ex.ToString());
                LogError(ex.Number);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }

            return outcome;
        }

        public bool AddITAdminCmdToGroup(int entryId, int groupingNumber, int sequenceNumber,
                                         string email)
        {
            // Sets grouping and sequence on one live queue row. The cached copy keeps its old
            // GroupingNumber, so GetITAdminGroupingNumber does not see the change until the cache
            // is rebuilt.
            bool outcome = false;

            Log.Debug("{{{0}}} Updating ITAdminQueue entry Id={1} with GroupingNumber={2} and SequenceNumber={3}",
                       email, entryId, groupingNumber, sequenceNumber);

            SqlConnection sqlConnection = CreateConnection();
            try
            {
                OpenConnection(sqlConnection);
                
                string itAdminQueueInsertCommand =
                    "UPDATE ITAdminQueue " +
                    "   SET GroupingNumber = @groupingNum, " +
                    "       SequenceNumber = @sequenceNum " +
                    " WHERE Id = @entryId";

                SqlCommand sqlCommand = new SqlCommand(itAdminQueueInsertCommand, sqlConnection);
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                SqlParameter groupingNum = new SqlParameter("@groupingNum", groupingNumber);
                sqlCommand.Parameters.Add(groupingNum);

                SqlParameter sequenceNum = new SqlParameter("@sequenceNum", sequenceNumber);
                sqlCommand.Parameters.Add(sequenceNum);

                SqlParameter entryIdParam = new SqlParameter("@entryId", entryId);
                sqlCommand.Parameters.Add(entryIdParam);

                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    outcome = true;
                    Log.Debug("{{{0}}} ITAdminQueue entry Id={1} successfully updated",
                              email, entryId);
                }
            }
            catch (SqlException ex)
            {
                outcome = false;
                Log.Error("{{{0}}} ERROR: {1}", email, ex.ToString());
                LogError(ex.Number);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }

            return outcome;
        }

        /// <summary>
        /// Check destination server for duplicate BBSD users (same mail server display name),
        /// which is not supported.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool CheckDuplicateBbsdOnDestination(BlackBerryUser user)
        {
            // GetUsers(false) will cache database on the first call
            DataTable tbl = GetUsers(false);

            // The numeric server id is written inside quotes in the filter, and a null
            // MailStoreDisplayName is treated as empty with its quotes doubled. True means another
            // user on the same destination server already has that display name.
            string filter = "ServerConfigId = '" + user.DestServerConfigId +
                            "' AND MailStoreDisplayName = '" +
                            (user.MailStoreDisplayName ?? string.Empty).Replace("'", "''") + "'";

            DataRow[] rows = tbl.Select(filter);

            if (rows.Length > 0)
            {
                return true;
            }

            return false;
        }


        //
        // In 4.1.3 we moved hashed keys out of management code as it was deemed a security issue:
        // We now copy the keys as part of the UserConfig structure when selecting into
        // the GlobalSettingsId column. To ensure backwards compatibility, we need to ensure
        // there is a "common key" that has been created that we can switch custom ITPolicies
        // to if we migrate from a source with keys to a source without keys.  This will stop
        // BES DTS from re-assigning the keys on the device.  If Device is removed from the system
        // since we will switch these users to -1 in the UserConfig, a new common key will be created
        // by BES DTS.
        //
        // This method will add the source key keys to the destination mds DB
        // and report whether they were added.
        //
        public bool AddPolicyKeys(string srcName, byte[] srcPublic, byte[] srcPrivate,
                                  byte[] srcContentPub, byte[] srcContentPriv)
        {
            // Inserts one GlobalSettings row holding the keys under the given container name, on
            // its own connection outside any transaction. It returns true when the row is written;
            // a SqlException is logged and then rethrown.
            bool successfullyAddedKeys = false;

            // Open destination database connection
            SqlConnection destConnection = CreateConnection();

            try
            {
                OpenConnection(destConnection);

                Log.Info("Adding source policy keys \"{0}\" to destination domain", srcName);

                // The column list and the VALUES list are built with the same two flag checks in
                // the same order, so each optional column lines up with its value:
                // MDSPushMaxStoredMessages gets the literal 0 and the content protection columns
                // get their two parameters. The flags are read through Instance, the shared
                // singleton.
                string cmd = "INSERT INTO GlobalSettings " +
                             "            (Container, ";

                // Add column if its available on Destination
                if (Instance.HasMdsPushMaxStoredMessagesColumn)
                {
                    cmd = cmd +
                             "            MDSPushMaxStoredMessages, ";
                }

                // If MVS 3.1+ we need to copy the new columns
                if (Instance.HasContentProtectionKeyColumns)
                {
                    cmd = cmd +
                             "               ContentProtectionPublicKey, " +
                             "               ContentProtectionPrivateKey, ";
                }

                cmd = cmd +
                             "            PolicyPublicKey, " +
                             "            PolicyPrivateKey)" +
                             "     VALUES (@srcContainer, ";

                if (Instance.HasMdsPushMaxStoredMessagesColumn)
                {
                    cmd = cmd +
                             "            0, ";
                }

                // If MVS 3.1+ we need to copy the new columns
                if (Instance.HasContentProtectionKeyColumns)
                {
                    cmd = cmd +
                             "            @srcContentPubKey, " +
                             "            @srcContentPrivKey, ";
                }

                cmd = cmd +
                             "            @srcPubKey, " +
                             "            @srcPrivKey) ";

                SqlCommand sqlCommand = new SqlCommand(cmd, destConnection);
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                SqlParameter srcContainerParam = new SqlParameter("@srcContainer", srcName);
                sqlCommand.Parameters.Add(srcContainerParam);

                SqlParameter srcPubKeyParam = new SqlParameter("@srcPubKey", srcPublic);
                srcPubKeyParam.SqlDbType = SqlDbType.VarBinary;
                sqlCommand.Parameters.Add(srcPubKeyParam);

                SqlParameter srcPrivKeyParam = new SqlParameter("@srcPrivKey", srcPrivate);
                srcPrivKeyParam.SqlDbType = SqlDbType.VarBinary;
                sqlCommand.Parameters.Add(srcPrivKeyParam);

                SqlParameter srcContentPubKeyParam;
                SqlParameter srcContentPrivKeyParam;
                if (Instance.HasContentProtectionKeyColumns)
                {
                    // A null content key is sent as DBNull, so its column gets NULL.
                    if (srcContentPub != null)
                    {
                        srcContentPubKeyParam = new SqlParameter("@srcContentPubKey", srcContentPub);
                    }
                    else
                    {
                        srcContentPubKeyParam = new SqlParameter("@srcContentPubKey", System.DBNull.Value);
                    }
                    // SqlDbType is set after construction, so a DBNull value still goes out typed
                    // as VarBinary.
                    srcContentPubKeyParam.SqlDbType = SqlDbType.VarBinary;
                    sqlCommand.Parameters.Add(srcContentPubKeyParam);

                    if (srcContentPriv != null)
                    {
                        srcContentPrivKeyParam = new SqlParameter("@srcContentPrivKey", srcContentPriv);
                    }
                    else
                    {
                        srcContentPrivKeyParam = new SqlParameter("@srcContentPrivKey", System.DBNull.Value);
                    }
                    srcContentPrivKeyParam.SqlDbType = SqlDbType.VarBinary;
                    sqlCommand.Parameters.Add(srcContentPrivKeyParam);
                }

                if (sqlCommand.ExecuteNonQuery() > 0)
                {
                    Log.Info("Policy keys \"{0}\" sucessfully added to destination database", srcName);
                    successfullyAddedKeys = true;
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Exception adding policy keys: {0}",
                           ex.ToString());

                Instance.LogError(ex.Number);

                // Throw the exception to the caller
                throw;
            }
            finally
            {
                if (destConnection != null)
                {
                    destConnection.Close();
                }
            }

            return successfullyAddedKeys;
        }

        /// <summary>
        /// Gets the BAS Hostname, if it exists
        /// </summary>
        /// <returns>Hostname, otherwise empty string if not set</returns>
        public string GetBasHostName()
        {
            // Makes two lookups: the ServiceInstanceId of the instance row with PlugInId 0 and
            // Type 0, then the BASTraits Value for that object with TraitId 18. A missing step
            // returns an empty string, while SQL errors are rethrown.
            int primaryObjectId = 0;
            string dnsHostname = "";

            using (SqlConnection sqlConnection = CreateConnection())
            {
                try
                {
                    OpenConnection(sqlConnection);
                    // Get the primaryObjectId from BASServiceInstances
                    string cmd = " SELECT ServiceInstanceId FROM BASServiceInstances " +
                                 "  WHERE PlugInId = 0 " +
                                 "    AND Type = 0 ";

                    SqlCommand sqlCommand = new SqlCommand(cmd, sqlConnection);
                    sqlCommand.CommandTimeout = SqlCommandTimeout;

                    object obj = sqlCommand.ExecuteScalar();
                    if (obj != null)
                    {
                        primaryObjectId = (int)obj;
                        Log.Info("BAS ServiceInstanceId = {0}", primaryObjectId);
                    }
                    else
                    {
                        Log.Error("BAS ServiceInstanceId could not be found in BASServiceInstances table");
                        // Returning here skips the trait query. The using block disposes the
                        // connection on this path as well.
                        if (sqlConnection != null)
                        {
                            sqlConnection.Close();
                        }
                        return dnsHostname;
                    }

                    // Grab the DNS hostname
                    cmd = " SELECT Value FROM BASTraits " +
                          "  WHERE PluginId = 0 " +
                          "    AND TraitId = 18 " +
                          "    AND PrimaryObjectId = @primaryObjectId ";

                    sqlCommand = new SqlCommand(cmd, sqlConnection);
                    sqlCommand.CommandTimeout = SqlCommandTimeout;

                    SqlParameter primaryObjId = new SqlParameter("@primaryObjectId",
                                                            primaryObjectId);
                    sqlCommand.Parameters.Add(primaryObjId);

                    // Extract the DNS Hostname
                    obj = sqlCommand.ExecuteScalar();
                    if (obj != null)
                    {
                        // The cast expects Value to be a string. If several trait rows match, the
                        // first returned wins.
                        dnsHostname = (string)obj;
                        Log.Info("BAS DNS hostname: {0} found in BASTraits table", dnsHostname);
                    }
                    else
                    {
                        Log.Error("BAS DNS hostname could not be found in BASTraits table");
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Exception retrieving BAS DNS hostname: {0}", ex.ToString());
                    LogError(ex.Number);
                    throw;
                }
            }

            return dnsHostname;
        }

        //
        // Each wlan configuration set can contain a base configuration.
        // Per device overrides are in pairs of user+base configurations.
        //
        public int AddWlanBaseConfigSet(BlackBerryUser user, DbTransaction transaction, string name, int type, byte[] data)
        {
            // Throws before touching the transaction on schemas below Constants.Version412.
            // Otherwise it returns the new WLANBaseConfigSets id, or 0 on failure.
            if (SchemaVersion < Constants.Version412)
            {
                throw new InvalidOperationException("WLAN configurations were not supported prior to the 4.1.2 database schema");
            }

            var destTransaction = transaction as SqlTransaction;

            string cmd =  " INSERT INTO WLANBaseConfigSets " +
                          "            (Name, Type, DataBlob) " +
                          "      VALUES (@name, @type, @dataBlob) " +
                          "  SET @id = SCOPE_IDENTITY() ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.Transaction = destTransaction;
            sqlCommand.CommandTimeout = SqlCommandTimeout;

            sqlCommand.Parameters.Add(new SqlParameter("@name", name));
            sqlCommand.Parameters.Add(new SqlParameter("@type", type));

            SqlParameter dataParameter = new SqlParameter("@dataBlob", SqlDbType.VarBinary);
            dataParameter.Value = data;
            sqlCommand.Parameters.Add(dataParameter);

            SqlParameter wlanIdParam = new SqlParameter("@id", SqlDbType.Int);
            wlanIdParam.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(wlanIdParam);
   
            if (sqlCommand.ExecuteNonQuery() > 0)
            {
                int wlanConfigId = (int)wlanIdParam.Value;

                // From Constants.Version500 on, the base set also gets a BASWLANConfigurations row
                // pointing at it. If that insert writes nothing, the method returns 0 even though
                // the base row remains in the transaction.
                if (SchemaVersion >= Constants.Version500)
                {
                    sqlCommand.CommandText = " INSERT INTO BASWLANConfigurations " +
                                    "            (isActive, organizationId, WLANConfigurationId) " +
                                    "     VALUES (1, 0, @wlanId) ";
                    // Clearing drops the earlier parameters, including the output one, before the
                    // second insert binds @wlanId.
                    sqlCommand.Parameters.Clear();

                    sqlCommand.Parameters.Add(new SqlParameter("@wlanId", wlanConfigId));

                    if (sqlCommand.ExecuteNonQuery() <= 0)
                    {
                        Log.Warning("{{{0}}} Failed to insert BASWLANConfigurations record: {1}",
                                    user.Email, name);
                        return 0;
                    }
                }

                Log.Debug("{{{0}}} WLANBaseConfigSet successfully added: {1}",
                            user.Email, name);

                return wlanConfigId;
            }
            else
            {
                Log.Warning("{{{0}}} Failed to insert WLANBaseConfigSet: {1}",
                            user.Email, name);

                return 0;
            }
        }

        //
        // Overrides to the WLANBaseConfigSet for a user defined with per device overrides that
        // account for Type=3 "Overlaps" situations.
        //
        public bool AddWlanUserConfigSet(BlackBerryUser user, DbTransaction transaction, int baseId, string name, int type, byte[] data)
        {
            // Like AddWlanBaseConfigSet, rejects schemas below Constants.Version412 before any
            // SQL. It links the user set to baseId and the destination UserConfig id.
            if (SchemaVersion < Constants.Version412)
            {
                throw new InvalidOperationException("WLAN configurations were not supported prior to the 4.1.2 database schema");
            }

            var destTransaction = transaction as SqlTransaction;

            string cmd =  " INSERT INTO WLANUserConfigSets " +
                          "            (UserConfigId, WLANBaseConfigSetsId, Name, Type, UserDataBlob) " +
                          "     VALUES (@userId, @baseId, @name, @type, @dataBlob) ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.Transaction = destTransaction;
            sqlCommand.CommandTimeout = SqlCommandTimeout;

            SqlParameter userIdParam = new SqlParameter("@userId", user.DestUserConfigId);
            sqlCommand.Parameters.Add(userIdParam);
            SqlParameter baseParamId = new SqlParameter("@baseId", baseId);
            sqlCommand.Parameters.Add(baseParamId);
            SqlParameter nameParam = new SqlParameter("@name", name);
            sqlCommand.Parameters.Add(nameParam);
            SqlParameter typeParam = new SqlParameter("@type", type);
            sqlCommand.Parameters.Add(typeParam);

            SqlParameter dataParameter = new SqlParameter("@dataBlob", SqlDbType.VarBinary);
            // A null blob is sent as DBNull; AddWlanBaseConfigSet assigns its data without this
            // check.
            if (data == null)
            {
                dataParameter.Value = System.DBNull.Value;
            }
            else
            {
                dataParameter.Value = data;
            }
            sqlCommand.Parameters.Add(dataParameter);

            if (sqlCommand.ExecuteNonQuery() > 0)
            {
                Log.Debug("{{{0}}} WLANUserConfigSet successfully added: {1}",
                           user.Email, name);

                // From Constants.Version503 on, the user set also gets a BASAssignments row for
                // the destination BAS user. The command keeps its earlier parameters, so @baseId
                // is already bound and only @destBasUserId and @assignedObjectTypeId are added.
                if (SchemaVersion >= Constants.Version503)
                {
                    cmd =  "INSERT INTO BASAssignments " +
                           "            (AssignedToId, AssignedToTypeId, AssignedObjectTypePlugInId, AssignedObjectTypeId, AssignedObjectId) " +
                           "     VALUES (@destBasUserId, 0, 0, @assignedObjectTypeId, @baseId) ";

                    sqlCommand.CommandText = cmd;

                    SqlParameter destBasUserId = new SqlParameter("@destBasUserId",
                                                                  user.DestBasUserId);
                    sqlCommand.Parameters.Add(destBasUserId);

                    SqlParameter assignmentTypeId = new SqlParameter();
                    assignmentTypeId.ParameterName = "@assignedObjectTypeId";
                    // type 1 maps to assignment type 9, and type 2 maps to 10.
                    if (type == 1) //WIFI
                    {
                        assignmentTypeId.Value = 9;
                    }
                    if (type == 2) //HOTSPOT
                    {
                        assignmentTypeId.Value = 10;
                    }
                    sqlCommand.Parameters.Add(assignmentTypeId);

                    if (sqlCommand.ExecuteNonQuery() > 0)
                    {
                        Log.Debug("{{{0}}} BASAssingment for WLANUserConfigSet: {1} successfully added",
                                   user.Email, name);
                    }
                    else
                    {
                        // This failure is logged at debug level and returns false. The user set
                        // row already inserted stays in the transaction.
                        Log.Debug("{{{0}}} Failed to insert BASAssingment for WLANUserConfigSet: {1}",
                                  user.Email, name);
                        return false;
                    }
                }
                return true;
            }
            else
            {
                Log.Warning("{{{0}}} Failed to insert WLANUserConfigSet: {1}",
                            user.Email, name);

                return false;
            }
        }

        //
        // In V4.1.2+ we changed a back-end EJB method that would blindly set the Identity seed value
        // to the last INSERT [which could suffer a Constraint exception and leave the value alone].
        // We need to directly query this value and reset it and only seed the SP with a realistic
        // value for this destination.
        //
        public int GetCurrentIdentityColumnSeedValue(DbTransaction transaction)
        {
            var destTransaction = transaction as SqlTransaction;

            int resultingIdentityColumnSeedValue = 0;

            // IDENT_CURRENT returns the last identity value generated for the table in any
            // session, typed as numeric. ADO.NET hands that back as decimal, hence the decimal
            // cast followed by ToInt32.
            string cmd =  " SELECT IDENT_CURRENT('UserConfig') AS CurrentIdentity ";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.Transaction = destTransaction;
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            
            object id = sqlCommand.ExecuteScalar();
            
            // A null scalar leaves the result at 0 and logs a warning. Callers can tell that 0
            // from a real value only through the log.
            if (id != null)
            {
                resultingIdentityColumnSeedValue = decimal.ToInt32((decimal)id);
                Log.Info("Current identity column value for UserConfig table is: {0}",
                         resultingIdentityColumnSeedValue);
            }
            else
            {
                Log.Warning("Failed to retrieve current identity column value for UserConfig");
            }

            return resultingIdentityColumnSeedValue;
        }

        //
        // In V4.1.2+ we changed a back-end EJB method that would blindly set the Identity seed value
        // to the last INSERT [which could suffer a Constraint exception and leave the value alone].
        // We need to directly query this value and reset it and only seed the SP with a realistic
        // value for this destination.
        //
        public bool SetIdentityColumnSeedValue(int newIdentity, DbTransaction transaction)
        {
            var destTransaction = transaction as SqlTransaction;

            bool success = false;

            Log.Info("Setting identity column value for UserConfig to: {0}", newIdentity);

            try
            {
                // RESEED sets the current identity so that, on a table that already has rows, the
                // next insert receives newIdentity plus the increment. With an increment of 1,
                // reseeding to 500 makes the next UserConfig id 501.
                string cmd =  " DBCC CHECKIDENT ( 'UserConfig', RESEED, @id ) ";

                SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
                sqlCommand.Transaction = destTransaction;
                sqlCommand.CommandTimeout = SqlCommandTimeout;

                sqlCommand.Parameters.Add(new SqlParameter("@id", newIdentity));
                sqlCommand.ExecuteNonQuery();

                success = true;
            }
            catch (SqlException ex)
            {
                // SQL errors are turned into a false return here instead of propagating to the
                // caller.
                success = false;
                Log.Error("Exception setting identity column value for UserConfig: {0}", ex.ToString());
                LogError(ex.Number);
            }
            return success;
        }

        //
        // Add MbAddressLookup row
        // Only update PIN if new value is not \"0\" - as used in PRM for config.
        //
        public void UpdateMbAddressLookup(BlackBerryUser user,
                                                 DbTransaction transaction)
        {
            var destTransaction = transaction as SqlTransaction;

            Log.Debug("{{{0}}} Updating MbAddressLookup record, UserConfigId={1}, PIN={2}",
                        user.Email, user.DestUserConfigId, user.Pin);

            // The statement depends on the schema. UserConfigId is set from Constants.Version416
            // on, and the ServerConfigId filter applies only from Version416 up to, but not
            // including, Version500. On a schema in that range, rows must match both email and
            // server.
            string cmd = " UPDATE MbAddressLookup " +
                         "    SET PIN = @pin ";

            if (SchemaVersion >= Constants.Version416)
            {
                cmd = cmd +
                     "         ,UserConfigId = @UserConfigId ";
            }

            cmd = cmd +
                 "  WHERE WorkEmail = @email ";

            if (SchemaVersion >= Constants.Version416 && SchemaVersion < Constants.Version500)
            {
                cmd = cmd +
                     "    AND ServerConfigId = @serverConfigId ";
            }


            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.Transaction = destTransaction;
            sqlCommand.CommandTimeout = SqlCommandTimeout;

            // All four parameters are always added, and the statement text decides which ones it
            // uses. SQL Server accepts supplied parameters that a batch does not reference.
            SqlParameter userConfigIdParam = new SqlParameter("@UserConfigId", user.DestUserConfigId);
            sqlCommand.Parameters.Add(userConfigIdParam);

            SqlParameter pinParam = new SqlParameter("@pin", user.Pin);
            sqlCommand.Parameters.Add(pinParam);

            SqlParameter emailParam = new SqlParameter("@email", user.Email);
            sqlCommand.Parameters.Add(emailParam);

            SqlParameter serverConfigIdParam =
                                    new SqlParameter("@serverConfigId", user.DestServerConfigId);
            sqlCommand.Parameters.Add(serverConfigIdParam);

            // Zero matched rows is not treated as an error. The method only logs success and
            // returns nothing to the caller.
            if (sqlCommand.ExecuteNonQuery() > 0)
            {
                Log.Info("{{{0}}} MbAddressLookup record successfully updated",
                          user.Email);
            }
        }


        public int GetSipUserId(BlackBerryUser user,
                                DbTransaction transaction)
        {
            var destTransaction = transaction as SqlTransaction;

            string cmd = null;

            // The table name depends on MvsVersion, read from the static instance field:
            // VantageShasta uses SIPUser and Tahoe uses SIPUsers.
            if (instance.MvsVersion == MvsVersion.VantageShasta)
            {
                cmd = " SELECT Id " +
                      "   FROM SIPUser " +
                      "  WITH (NOLOCK) " +
                      "  WHERE UserConfigId = @UserConfigId ";
            }
            else if (instance.MvsVersion == MvsVersion.Tahoe)
            {
                cmd = " SELECT Id " +
                      "   FROM SIPUsers " +
                      "  WITH (NOLOCK) " +
                      "  WHERE UserConfigId = @UserConfigId ";
            }

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.Transaction = destTransaction;
            sqlCommand.CommandTimeout = SqlCommandTimeout;

            SqlParameter userConfigIdParam = new SqlParameter("@UserConfigId",
                                                              user.DestUserConfigId);
            sqlCommand.Parameters.Add(userConfigIdParam);

            object sipUserId = sqlCommand.ExecuteScalar();
            
            // No matching row returns 0.
            if (sipUserId != null)
            {
                return (int)sipUserId;
            }

            return 0;
        }

        //
        // Available from V4.1.3+ to ensure that the BASUser being added
        // to migrate the records on does not already exist.
        //
        // Remember: There is no constraint on BASUsers!
        //
        public int CheckForExistingBasUser(BlackBerryUser user)
        {
            int foundUserId = 0;
            DataTable tbl = GetBasUsers(false);

            // Both values are quote-escaped for DataTable.Select. A row matches when the display
            // name is equal and the email is either equal or NULL; the first such row's UserId is
            // returned, or 0 when none matches.
            string escapedDisplayName = user.DisplayName.Replace("'", "''");
            string escapedEmail = user.Email.Replace("'", "''");

            string filter = string.Format(CultureInfo.InvariantCulture, "DisplayName = '{0}' " +
                                          "AND (EmailAddress = '{1}' OR EmailAddress IS NULL)",
                                          escapedDisplayName, escapedEmail);

            DataRow[] rows = tbl.Select(filter);

            if (rows.Length > 0)
            {
                foundUserId = (int)rows[0]["UserId"];
                Log.Debug("{{{0}}} Found existing administrator user with UserId={1}",
                          user.Email, foundUserId);
            }

            return foundUserId;
        }


        public void FinalizeUserDataAdd(BlackBerryUser user, DbTransaction transaction)
        {
            var destTransaction = transaction as SqlTransaction;
            // The IF EXISTS guard makes the batch do nothing on destinations without the
            // FinalizeETUserConfigDataAdd procedure. The account guid argument is always NULL.
            string cmd =
                "IF EXISTS (SELECT * FROM sys.objects " +
                "WHERE type = 'P' AND name = 'FinalizeETUserConfigDataAdd') " +
                "EXECUTE FinalizeETUserConfigDataAdd @basUserId, @accountGuid";

            SqlCommand sqlCommand = new SqlCommand(cmd, destTransaction.Connection);
            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;

            sqlCommand.Parameters.Add(new SqlParameter("@basUserId", user.DestBasUserId));
            sqlCommand.Parameters.Add(new SqlParameter("@accountGuid", System.DBNull.Value));
            try
            {
                sqlCommand.ExecuteScalar();
            }
            catch (SqlException ex)
            {
                // A SQL error is logged at debug level and replaced by a UserException, so the
                // caller does not receive the original error number.
                Log.Debug("{{{0}}} Exception finalizing Config data for user: {1}",
                           user.Email, ex.ToString());

                throw new UserException("Unable to Finalize User Config Data Add");
            }
        }


        //
        // Update the calendar references for calendar items
        //
        public void UpdateMbCalendarSyncParentRefIds(BlackBerryUser user, 
                                                      DbTransaction transaction,
                                                      int oldParentRefId, 
                                                      string messageUid,
                                                      int besRefId)
        {
            var destTransaction = transaction as SqlTransaction;
            // Repoints child calendar rows from oldParentRefId to the destination Id of their
            // parent, found by MessageUID and BesRefId for the same user. If the subquery finds no
            // parent, the children's ParentRefID becomes NULL; if it finds several, SQL Server
            // rejects the UPDATE.
            SqlCommand sqlCommand = new SqlCommand(
                                    " UPDATE MbCalendarSync " +
                                    "    SET ParentRefID = " +
                                    "           (SELECT Id " +
                                    "             FROM MbCalendarSync " +
                                    "            WHERE UserConfigId = @destUserId " +
                                    "              AND MessageUID = @msgUid " +
                                    "              AND BesRefId = @besRefId) " +
                                    "	WHERE UserConfigId = @destUserId " +
                                    "	  AND ParentRefID = @oldParentRefId",
                                    destTransaction.Connection);

            sqlCommand.CommandTimeout = SqlCommandTimeout;
            sqlCommand.Transaction = destTransaction;
            sqlCommand.Parameters.Add(
                        new SqlParameter("@destUserId", user.DestUserConfigId));
            sqlCommand.Parameters.Add(
                        new SqlParameter("@msgUid", messageUid));
            sqlCommand.Parameters.Add(
                        new SqlParameter("@besRefId", besRefId));
            sqlCommand.Parameters.Add(
                        new SqlParameter("@oldParentRefId", oldParentRefId));

            int count = sqlCommand.ExecuteNonQuery();

            Log.Debug("{{{0}}} Updated {1} child records in MbCalendarSync for " +
                      "parent MessageUID={2}",
                       user.Email, count, messageUid);
        }

        //
        // This takes a string and properly writes it to the ITAdminQueue event operation
        //
        private static void PutStringValue(string dataString, ref MemoryStream stream)
        {
            // Writes the PutLength prefix and then the ASCII bytes. ASCIIEncoding gives one byte
            // per char, so the byte count always equals Length: for example, srp1 writes 0x04
            // followed by four bytes.
            int iLength = dataString.Length;
            PutLength(iLength, ref stream);

            stream.Write(StrToByteArray(dataString), 0, iLength);
        }

        // 
        // This takes an integer value and properly writes it with a prefix delimiter in "afp" format,
        // primarily used by ITAdminQueue events.
        //
        private static void PutLength(int length, ref MemoryStream stream)
        {
            // Ten bytes are more than needed, since a 32-bit value splits into at most five 7-bit
            // groups.
            byte[] bytes = new byte[10];
            // 7 bits at a time with a continuation bit set for each
            // extra byte.
            int index = bytes.Length;
            int nextID = 0;

            do
            {
                // Bytes fill from the end backwards, so the most significant group comes out
                // first, and every byte except the final one carries the 0x80 continuation bit.
                // For 300 the first pass stores 0x2C and the next stores 0x82, so the stream
                // receives 0x82 0x2C.
                bytes[--index] = (byte)((length & 0x7F) | nextID);
                nextID = 0x80;
                length >>= 7;
            } while (length != 0);

            // Only the used tail of the buffer is written. A length of 0 still emits the single
            // byte 0x00, because the loop body runs once.
            stream.Write(bytes, index, bytes.Length - index);
        }


        //
        // Converts a string to its ASCII bytes.
        // Used by the Queue switch service command for ITAdminQueue
        //
        private static byte[] StrToByteArray(string str)
        {
            // Builds a new ASCIIEncoding on each call. Characters above 0x7F become ? rather than
            // raising an error.
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        //
        // Members
        //
        static DestinationDatabase instance = new DestinationDatabase();
        /// <summary>
        /// Guards only the instance field in Instance and ResetInstance. The instance field is
        /// created eagerly by its own static initializer, so the getter's null branch runs only
        /// after a reset.
        /// </summary>
        static readonly object locker = new object();
    }

}
