/*
 * Reads and changes one user's records in the source database during a migration. The class is a
 * locked, lazily created singleton; it inherits connection handling, schema version and
 * column-presence flags from its base class, and those flags decide which SQL is built.
 * LoadUserSourceData runs first: it finds the user by e-mail, fills identity, server and status
 * fields on the BlackBerryUser, and sets SrcUserConfigId, which every later query uses as its key.
 * LoadSrcBulkData then copies the UserConfig row and the PIM sync tables into the user object.
 * DisableUser overwrites agent and redirection values that EnableUser later restores from fields
 * captured in that first load.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter {
	/// <summary>
	/// Exposes source database access functionality common to most DB operations
	/// </summary>
	public class SourceDatabase : BesDatabase, ISourceDatabase
	{
        #region instance code
        /// <summary>
        /// Created on the first Instance read and cleared by ResetInstance, after which the next
        /// read builds a new object and runs the base constructor again.
        /// </summary>
        private static SourceDatabase instance;
        /// <summary>
        /// One lock shared by Instance and ResetInstance, so a reset cannot interleave with the
        /// null check and creation in the getter.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Resets the instance.
        /// </summary>
        public static void ResetInstance()
        {
            // Holding the same lock as the getter means a reset happens wholly before or after any
            // concurrent Instance read.
            lock (locker)
            {
                // References already handed out keep pointing to the old object; only later
                // Instance reads see a new one.
                instance = null;
            }
        }

        /// <summary>
        /// Private constructor (singleton class)
        /// </summary>
        private SourceDatabase() : base()
        {

        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static SourceDatabase Instance
        {
            get 
            {
                // The lock is taken on every read, not only on first creation, so each access pays
                // for one lock acquisition.
                lock (locker)
                {
                    if (instance == null)
                    {
                        // The constructor is private, so this is the only place an instance is
                        // built.
                        instance = new SourceDatabase();
                    }

                    return instance;
                }
            }
        }

		#endregion


        #region public methods

        /// <summary>
        /// Loads the source database attributes for the active user
        /// </summary>
        /// <param name="user">The user being migrated</param>
        /// <returns>True if the data loaded successfully</returns>
        public bool LoadUserSourceData(BlackBerryUser user)
        {
            // Stays false unless the stats query returns a row; the finally block copies it into
            // user.SrcDataLoaded on every path that reaches it.
            bool loaded = false;
            Log.Info("{{{0}}} Loading source data for user", user.Email);

            // Load user config record
            DataTable users = GetUsers(false);
            // DataTable filter expression built from text; single quotes are doubled, so an
            // address such as o'neil@host is matched as 'o''neil@host'.
            DataRow[] rows = users.Select("MailboxSMTPAddr = '" + user.Email.Replace("'", "''") + "'");
            // With no match, SrcUserConfigId and the other fields keep whatever values the user
            // object already held, and the stats query below still runs with that id.
            if (rows.Length > 0)
            {
                // Duplicate rows are only flagged; the first returned row supplies every value
                // below.
                if (rows.Length > 1)
                {
                    user.DuplicateUserConfigRecords = true;
                }
                else
                {
                    user.DuplicateUserConfigRecords = false;
                }
                // Direct casts, so a NULL Id, DisplayName or ServerConfigId raises
                // InvalidCastException, which the SqlException handler below does not catch.
                user.SrcUserConfigId = (int)rows[0]["Id"];
                user.DisplayName = (string)rows[0]["DisplayName"];
                user.SrcServerConfigId = (int)rows[0]["ServerConfigId"];

                // Optional column; when NULL the user's existing MailStoreDisplayName is left
                // unchanged.
                if (!rows[0].IsNull("MailStoreDisplayName"))
                {
                    user.MailStoreDisplayName = (string)rows[0]["MailStoreDisplayName"];
                }

                // Load server config for the user
                DataTable servers = GetServers(false);
                // The server id is numeric, so it is placed in the filter without quoting.
                DataRow[] serverRows = servers.Select("Id = " + user.SrcServerConfigId);
                if (serverRows.Length > 0)
                {
                    user.SrcServiceName = (string)serverRows[0]["ServiceName"];
                    // Enum.Parse needs the stored text to match a MailStoreType member name, and
                    // new Version needs at least major.minor, so "4.1.2" parses while "4" throws
                    // ArgumentException.
                    user.MailStoreType = (MailStoreType)Enum.Parse(typeof(MailStoreType), (string)serverRows[0]["MailStoreType"]);
                    user.SrcServerVersion = new Version((string)serverRows[0]["BESVersion"]);
                }
            }

            // Load user stats
            SqlConnection conn = CreateConnection();
            // Only the stats query below is inside this try; exceptions from the DataTable lookups
            // above leave the method before any connection is opened.
            try 
            {
                OpenConnection(conn);
                
                // KeyType takes a leading slice of currentkey; the reader below inspects only its
                // first byte.
                string cmd = "  SELECT uc.PIN," + 
                             "          uc.RoutingInfo," +
                             "          sc.ServerEnabled," +
                             "          sd.AppsVer," +
                             "          uc.ServerDN," +
                             "          uc.MailboxDN," +
                             "          uc.Status AS UserStatus," +
                             "          iq.Status AS PolicyStatus," +
                             "          uc.DeviceType," +
                             "          uc.AgentId," +
                             "          uc.RedirectionState," +
                             "          SUBSTRING(uc.currentkey, 0, 2) as KeyType ";
                
                // Optional columns are selected only when the base class reports they exist; the
                // reader must test the same flags, because asking a reader for a column that was
                // not selected throws IndexOutOfRangeException.
                if(HasDeviceUserIdColumn)
                {
                    cmd +=  "       , uc.DeviceUserId ";
                }
                
                // Uses the bu alias, which is defined only by the matching join added under the
                // same flag further down, so the two HasBasUserIdColumn blocks have to change
                // together.
                if (HasBasUserIdColumn)
                {
                    cmd += "       , uc.BASUserId" +
                           "        , bu.ExternalDataSourceId ";
                }

                // The inner join drops the user entirely when no matching SyncConfig row exists,
                // so the read below fails and loaded stays false; the outer joins keep the row but
                // may yield NULLs, hence the DBNull checks on AppsVer and PolicyStatus.
                cmd +=  "    FROM vUserConfigStats uc" +
                        " JOIN" +
                        "          SyncConfig sc ON uc.Id = sc.UserConfigId AND sc.SyncDbTypeId = 28675" +
                        " LEFT OUTER JOIN" +
                        "          SyncDeviceMgmtSummary sd ON uc.Id = sd.UserConfigId" +
                        " LEFT OUTER JOIN" +
                        "          ITAdminQueue iq ON uc.Id = iq.UserConfigId AND Command = 3 ";

                if (HasBasUserIdColumn)
                {
                    cmd += "           LEFT OUTER JOIN BASUsers bu ON uc.Id = bu.UserConfigId ";
                }
                
                cmd +=  "     WHERE uc.Id = @userConfigId ";

                // Each query gets the base class's command timeout.
                SqlCommand spCommand = new SqlCommand(cmd, conn);
                spCommand.CommandTimeout = SqlCommandTimeout;
                
                SqlParameter configParam = new SqlParameter("userConfigId", user.SrcUserConfigId);                      
                spCommand.Parameters.Add(configParam);           
                // Only the first result row is consumed, so extra rows produced by the outer joins
                // are ignored.
                SqlDataReader dataReader = spCommand.ExecuteReader();

                if (dataReader.Read())
                {
                    // These columns are cast without null checks, so a NULL in any of them raises
                    // InvalidCastException.
                    user.SrcRoutingInfo = (string)dataReader["RoutingInfo"];
                    user.ServerDN = (string)dataReader["ServerDN"];
                    user.MailboxDN = (string)dataReader["MailboxDN"];
                    user.SrcUserStatus = (int)dataReader["UserStatus"];
                    user.SrcAgentId = (int)dataReader["AgentId"];
                    user.SrcRedirectionState = (int)dataReader["RedirectionState"];
                    // The flag is tested first, so the DeviceUserId column is never looked up when
                    // it was not selected.
                    if (HasDeviceUserIdColumn && dataReader["DeviceUserId"] != DBNull.Value)
                    {
                        user.SrcDeviceUserId = (int)dataReader["DeviceUserId"];
                    }
                    // Both values are left unchanged when NULL, so a user object that is reused
                    // keeps any earlier value.
                    if (HasBasUserIdColumn)
                    {
                        if (dataReader["BASUserId"] != DBNull.Value)
                        {
                            user.SrcBasUserId = (int)dataReader["BASUserId"];
                        }
                        if (dataReader["ExternalDataSourceId"] != DBNull.Value)
                        {
                            user.SrcExternalDataSourceId = (int)dataReader["ExternalDataSourceId"];
                        }
                    }

                    if (dataReader["DeviceType"] != DBNull.Value)
                    {
                        user.DeviceType = (int)dataReader["DeviceType"];
                    }
                    if (dataReader["PIN"] != DBNull.Value)
                    {
                        user.Pin = (string)dataReader["PIN"];
                    }                        
                    if (dataReader["AppsVer"] != DBNull.Value)
                    {
                        try
                        {
                            // Goes through ToString so any column type can be parsed; "4" throws
                            // ArgumentException and is handled below, while other parse failures
                            // such as FormatException leave the method.
                            user.DeviceVersion = new Version(dataReader["AppsVer"].ToString());
                            Log.Info("{{{0}}} User device version: {1}", 
                                     user.Email, user.DeviceVersion.ToString());
                        }
                        catch (ArgumentException)
                        {
                            Log.Warning("{{{0}}} Unable to parse device version string: {1}", 
                                user.Email, dataReader["AppsVer"].ToString());
                            // Set to null rather than left holding a previous value, so callers
                            // can tell that the version is unknown.
                            user.DeviceVersion = null;
                        }

                    }
                    if (dataReader["PolicyStatus"] != DBNull.Value)
                    {
                        user.SrcITPolicyStatus = (int)dataReader["PolicyStatus"];
                    }
                    // Only the value 1 enables address book sync; 0 or any other value disables
                    // it.
                    if ((int)dataReader["ServerEnabled"] == 1)
                    {
                        user.AddressBookSyncEnabled = true;
                    }
                    else
                    {
                        user.AddressBookSyncEnabled = false;
                    }
                    // The first byte is compared with the numeric enum values; a NULL key, an
                    // empty slice or any other byte value all map to Both.
                    if (dataReader["KeyType"] != DBNull.Value)
                    {
                        byte[] keyTypeValue = new byte[0];
                        keyTypeValue = (byte[])dataReader["KeyType"];
                        if (keyTypeValue.Length > 0 && keyTypeValue[0] == (int)EncryptionAlgorithm.TripleDes)
                        {
                            user.CurrentEncryptionAlgorithm = EncryptionAlgorithm.TripleDes;
                        }
                        else if (keyTypeValue.Length > 0 && keyTypeValue[0] == (int)EncryptionAlgorithm.Aes)
                        {
                            user.CurrentEncryptionAlgorithm = EncryptionAlgorithm.Aes;
                        }
                        else
                        {
                            user.CurrentEncryptionAlgorithm = EncryptionAlgorithm.Both;
                        }
                    }
                    else
                    {
                        user.CurrentEncryptionAlgorithm = EncryptionAlgorithm.Both;
                    }

                    // Success means the stats row was found, whatever the earlier e-mail lookup
                    // returned.
                    loaded = true;
                }
                else
                {
                    // User data not found
                    loaded = false;
                    Log.Error("{{{0}}} User data not found in source", user.Email);
                }

                // The reader is closed before the finally block closes the connection.
                dataReader.Close();
            }
            catch (SqlException oex)
            {
                // A SqlException turns into a false result plus log entries instead of
                // propagating.
                loaded = false;
                Log.Error("{{{0}}} Exception loading source data: {1}", 
                          user.Email, oex.ToString());
                // Passes the SQL Server error number to the base class error handling.
                LogError(oex.Number);
            }
            finally
            {
                // Runs on success, on a handled SqlException, and also on unhandled exceptions,
                // which still propagate after the flag is written.
                user.SrcDataLoaded = loaded;
                if (conn != null) { conn.Close(); }
            }

            return loaded;
        }

        /// <summary>
        /// Loads all the user's data from the source database for a bulk migration
        /// </summary>
        /// <param name="user">The BlackBerry user being migrated</param>
        /// <returns>True if the function succeeds</returns>
        public bool LoadSrcBulkData(BlackBerryUser user)
        {
            // Stays false if a load step reports no data, since that returns normally without
            // entering the catch.
            bool success = false;

            // At most two attempts: for example, a deadlock at counter 0 sleeps, the loop moves to
            // 1 and retries; a second failure at counter 1 skips the sleep and the loop ends at 2
            // returning false. Forcing the counter to 1 ends the loop after any success or
            // non-retryable error.
            for (int retryCounter = 0; retryCounter <= 1; retryCounter++)
            {
                try
                {
                    // The using block disposes the connection on every attempt, including when an
                    // exception is thrown.
                    using (SqlConnection conn = CreateConnection())
                    {
                        OpenConnection(conn);
                        // Both loads share one open connection; && short-circuits, so PIM data is
                        // not read when the UserConfig row is missing.
                        success = (LoadSrcUserConfigData(user, conn) && LoadSrcPIMSyncData(user, conn));

                        // If we got here, everything worked
                        retryCounter = 1;
                    }
                }
                catch (SqlException oex)
                {
                    // Every SQL failure is logged, whether or not it will be retried.
                    Log.Error("{{{0}}} SQL exception migrating user: {1}", user.Email, oex.ToString());
                    success = false;
                    LogError(oex.Number);

                    // Retry the transaction if it was deadlocked or timed out
                    if (oex.Number == 1205 || oex.Number == -2)
                    {
                        if (retryCounter < 1)
                        {
                            Log.Warning("{{{0}}} Will retry in {1} milliseconds",
                                        user.Email, RetryWaitTime);
                            // Blocks the calling thread for RetryWaitTime milliseconds before the
                            // second attempt.
                            Thread.Sleep(RetryWaitTime);
                        }
                    }
                    else
                    {
                        retryCounter = 1; // Don't retry
                    }
                }
            }

            // False when either load step found nothing or the final attempt threw.
            return success;
        }

		/// <summary>
		/// Disables a legacy user account in the source database
		/// </summary>
		/// <param name="user">The user object representing the account to disable</param>
		/// <returns>True if the function succeeds</returns>
		public bool DisableUser(BlackBerryUser user)
		{
            // Requires SrcUserConfigId from LoadUserSourceData, since the update is keyed on it.
            Log.Debug("{{{0}}} Disabling user in source database", user.Email);
            
            bool success = false;
            
            SqlConnection conn = CreateConnection();
            try
            {
                OpenConnection(conn);

                // Overwrites AgentId and RedirectionState with fixed values; EnableUser restores
                // the originals from user.SrcAgentId and user.SrcRedirectionState, so those must
                // have been loaded before this call.
                string cmd = " UPDATE UserConfig " +
                             "    SET AgentId = 999," +
                             "         RedirectionState = 0" +
                             "   WHERE Id = @userConfigId ";
                SqlCommand spCommand = new SqlCommand(cmd, conn);
                spCommand.CommandTimeout = SqlCommandTimeout;

                // The command and this parameter are reused by the second update below, which
                // needs the same id.
                SqlParameter userParam = new SqlParameter("@userConfigId", user.SrcUserConfigId);
                spCommand.Parameters.Add(userParam);
                
                // ExecuteNonQuery returns the affected row count; 0 means no UserConfig row has
                // that id, and the UserStats update is then skipped.
                if (spCommand.ExecuteNonQuery() > 0)
                {
                    success = true;
                    Log.Info("{{{0}}} User successfully disabled", user.Email);
                    // Update user status for old clients
                    cmd = " UPDATE UserStats " +
                          "    SET Status = 9" +
                          "   WHERE UserConfigId = @userConfigId ";
                    spCommand.CommandText = cmd;
                    // Its row count is ignored, so success is true even with no UserStats row; a
                    // SqlException here makes the catch return false although the UserConfig
                    // update has already run.
                    spCommand.ExecuteNonQuery();
                }
                else
                {
                    Log.Warning("{{{0}}} User not found", user.Email);
                }

            }
            catch (SqlException oex)
            {
                // Any SQL failure is reported as false rather than rethrown.
                success = false;
                Log.Error("{{{0}}} Exception disabling user: {1}", 
                          user.Email, oex.ToString());
                LogError(oex.Number);
            }
            finally
            {
                // The connection is closed whether or not either update ran.
                if (conn != null) { conn.Close(); }
            }

            return success;
		}


		/// <summary>
		/// Reenables a disabled legacy user account
		/// </summary>
		/// <param name="user">The user object representing the account to disable</param>
		/// <returns>True if the function succeeds</returns>
		public bool EnableUser(BlackBerryUser user)
		{
            // Reverses DisableUser by writing back values read earlier by LoadUserSourceData.
            Log.Debug("{{{0}}} Reenabling user in database", user.Email);
            
            bool success = false;
            
            SqlConnection conn = CreateConnection();
            try
            {
                OpenConnection(conn);

                // Unlike DisableUser, UserStats is not touched here, so its status column keeps
                // the value DisableUser wrote.
                string cmd = "UPDATE UserConfig " +
                             "   SET AgentId = @agentId," +
                             "        RedirectionState = @redirState " +
                             " WHERE Id = @userConfigId ";
                SqlCommand spCommand = new SqlCommand(cmd, conn);
                spCommand.CommandTimeout = SqlCommandTimeout;

                // If LoadUserSourceData never ran for this user, these parameters carry whatever
                // defaults the user object holds.
                SqlParameter agentParam = new SqlParameter("@agentId", user.SrcAgentId);
                spCommand.Parameters.Add(agentParam);
                SqlParameter userParam = new SqlParameter("@userConfigId", user.SrcUserConfigId);
                spCommand.Parameters.Add(userParam);
                SqlParameter redirParam = new SqlParameter("@redirState", user.SrcRedirectionState);
                spCommand.Parameters.Add(redirParam);

                // Affected row count; 0 means no UserConfig row matches the id.
                if (spCommand.ExecuteNonQuery() > 0)
                {
                    success = true;
                    Log.Info("{{{0}}} User successfully re-enabled", user.Email);
                }

                else
                {
                    Log.Warning("{{{0}}} User not found", user.Email);
                }

            }
            catch (SqlException oex)
            {
                // As in DisableUser, SQL failures become a false result after logging.
                success = false;
                Log.Error("{{{0}}} Exception rolling back user: {1}",
                            user.Email, oex.ToString());
                LogError(oex.Number);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }

            return success;
		}

        /// <summary>
        /// Gets all the synced public folders (calendars and contacts) for the 
        /// user being migrated.
        /// </summary>
        /// <param name="user">The user object</param>
        /// <returns>An array of pub folder GUIDs</returns>
        public object[] GetSyncedPublicFolders(BlackBerryUser user)
        {
            // Items are kept as plain objects because the selected column differs by mail store
            // type.
            List<object> folders = new List<object>();
            // No catch here: SQL errors propagate to the caller, while the using block still
            // disposes the connection.
            using (SqlConnection conn = CreateConnection())
            {
                OpenConnection(conn);

                string cmd = "SELECT";
                // Notes folders are identified by Location, all other store types by GUID;
                // MailStoreType is set by LoadUserSourceData.
                if (user.MailStoreType == MailStoreType.Notes)
                {
                    cmd += " Location";
                }
                else
                {
                    cmd += " GUID";
                }
                // The subquery limits the result to folders linked to this user, and only rows
                // with FolderClass 0 are kept.
                cmd += "  FROM SyncFolderList" +
                       "  WHERE Id IN (SELECT SyncFolderListId FROM SyncFolderUserList WHERE UserConfigId = @UserConfigId)" +
                       "   AND FolderClass = 0 ";
                SqlCommand sCommand = new SqlCommand(cmd, conn);
                sCommand.CommandTimeout = SqlCommandTimeout;

                SqlParameter uidParam = new SqlParameter("@userConfigId", user.SrcUserConfigId);
                sCommand.Parameters.Add(uidParam);
                SqlDataReader dataReader = sCommand.ExecuteReader();
                while (dataReader.Read())
                {
                    // GetValue returns DBNull.Value for a NULL cell, and that value is added as it
                    // is.
                    folders.Add(dataReader.GetValue(0));
                }
                dataReader.Close();
            }

            // Returns an empty array when the user has no matching folders.
            return folders.ToArray();
        }

        /// <summary>
        /// Retrieves the WLAN and VPN configuration data for a user
        /// </summary>
        /// <param name="user">The active user under migration</param>
        /// <returns>A data table containing the config data</returns>
        public DataTable GetWlanUserConfigSets(BlackBerryUser user)
        {
            // Callers must check the schema version first; older schemas get an exception, not an
            // empty table.
            if (SchemaVersion < Constants.Version412)
            {
                throw new InvalidOperationException("WLAN configurations were not supported " +
                                                    "prior to the 4.1.2 database schema");
            }

            DataTable table = new DataTable("WLANUserConfigSets");
            // Invariant locale so later sorting and comparison in the table do not depend on the
            // machine's culture.
            table.Locale = CultureInfo.InvariantCulture;

            using (SqlConnection conn = CreateConnection())
            {
                string cmd = " SELECT WLANBaseConfigSetsId," +
                             "         Name," +
                             "         Type," +
                             "         UserDataBlob" +
                             "    FROM WLANUserConfigSets ";

                // From the 5.0.3 schema on, the join and the filter below restrict rows to config
                // sets assigned to the user's BAS user id as Wi-Fi or VPN sets; both schema checks
                // must agree.
                if (SchemaVersion >= Constants.Version503)
                {
                    cmd += "   JOIN BASAssignments " +
                           "     ON WLANUserConfigSets.WLANBaseConfigSetsId = BASAssignments.AssignedObjectId ";
                }

                cmd += "   WHERE UserConfigId = @userId ";

                if (SchemaVersion >= Constants.Version503)
                {
                    cmd += "       AND BASAssignments.AssignedToId = @srcBasUserId "+
                           "       AND (BASAssignments.AssignedObjectTypeId = @wifi OR BASAssignments.AssignedObjectTypeId = @vpn) ";
                }

                // All four parameters are added on every schema; on older ones the query simply
                // does not reference the last three.
                SqlDataAdapter da = new SqlDataAdapter(cmd, conn);
                da.SelectCommand.Parameters.Add(new SqlParameter("@userId", user.SrcUserConfigId));
                // SrcBasUserId is filled by LoadUserSourceData only when the BASUserId column
                // exists and is not NULL.
                da.SelectCommand.Parameters.Add(new SqlParameter("@srcBasUserId", user.SrcBasUserId));
                da.SelectCommand.Parameters.Add(new SqlParameter("@wifi", (int)WLANConfigSetType.WifiSet));
                da.SelectCommand.Parameters.Add(new SqlParameter("@vpn", (int)WLANConfigSetType.VpnSet));
                
                FillDataAdapter(da, table);
            }

            // May be empty when the user has no config sets.
            return table;
        }

        /// <summary>
        /// Gets a count of database items for a user for a WorkQueue table
        /// </summary>
        /// <param name="user">The subscriber with the work queue</param>
        /// <returns>The number of items in the work queue</returns>
        public int GetWorkQueueItemCount(BlackBerryUser user)
        {
            // Left at 0 only when the scalar comes back null.
            int result = 0;
            Log.Info("{{{0}}} Checking WorkQueue for pending items", user.Email);
            using (SqlConnection conn = CreateConnection())
            {
                OpenConnection(conn);

                // COUNT always returns one row, so a successful query yields a non-null value and
                // the warning below is logged even for a count of 0.
                string cmd = " SELECT COUNT(1) " +
                             "   FROM WorkQueue" +
                             "   WHERE UserConfigId = @userId ";

                SqlCommand spCommand = new SqlCommand(cmd, conn);
                spCommand.CommandTimeout = SqlCommandTimeout;

                spCommand.Parameters.Add(new SqlParameter("@userId", user.SrcUserConfigId));
                object res = spCommand.ExecuteScalar();
                if (res != null)
                {
                    // COUNT returns an int in SQL Server, so the cast matches the scalar's type.
                    result = (int)res;
                    Log.Warning("{{{0}}} Found {1} pending items in WorkQueue",
                                user.Email, result);
                }
            }
            return result;
        }


        /// <summary>
        /// Looks up the name of the GAL a user has subscribed to by default
        /// </summary>
        /// <param name="user">The user</param>
        /// <returns>The name of the GAL subscribed to</returns>
        public string GetDefaultSubscribedAddressBook(BlackBerryUser user)
        {
            // Schemas before 5.0.0 return an empty string without touching the database.
            if (SchemaVersion < Constants.Version500)
            {
                return string.Empty;
            }

            string result = String.Empty;
            Log.Info("{{{0}}} Looking up default address book", user.Email);
            using (SqlConnection conn = CreateConnection())
            {
                OpenConnection(conn);

                // Attribute 16 picks the default address book row; with several matches
                // ExecuteScalar returns the first row's Name, in no set order.
                string cmd = " SELECT Name " +
                             "   FROM SyncFolderList fl" +
                             "    JOIN SyncFolderUserList ul " + 
                             "     ON fl.Id = ul.SyncFolderListId " +
                             "  WHERE fl.Attribute = 16 " +
                             "    AND ul.UserConfigId = @userId ";
                
                SqlCommand spCommand = new SqlCommand(cmd, conn);
                spCommand.CommandTimeout = SqlCommandTimeout;

                spCommand.Parameters.Add(new SqlParameter("@userId", user.SrcUserConfigId));
                object res = spCommand.ExecuteScalar();
                // No match gives null and the method returns an empty string; a NULL Name arrives
                // as DBNull and the string cast throws InvalidCastException.
                if (res != null)
                {
                    result = (string)res;
                    Log.Info("{{{0}}} Found default address book: {1}", user.Email, result);
                }
            }
            return result;
        }

        #endregion


        #region private methods

        /// <summary>
        /// Loads the UserConfig row of the user from the source database
        /// </summary>
        /// <param name="user">The user being migrated</param>
        /// <param name="dbConn">An open connection to the source database</param>
        /// <returns>True if the row was found</returns>
        private bool LoadSrcUserConfigData(BlackBerryUser user, SqlConnection dbConn)
        {
            Log.Debug("{{{0}}} Getting UserConfig row from source database for user", user.Email);

            bool success = false;

            // Invariant locale so the copied row behaves the same whatever the host culture.
            DataTable userConfig = new DataTable();
            userConfig.Locale = CultureInfo.InvariantCulture;

            // The adapter runs on the caller's open connection and is never given ownership of it.
            SqlDataAdapter da = new SqlDataAdapter(new SqlCommand());
            da.SelectCommand.CommandTimeout = SqlCommandTimeout;
            da.SelectCommand.Connection = dbConn;

            SqlParameter userParam = new SqlParameter("@UserConfigId", user.SrcUserConfigId);
            da.SelectCommand.Parameters.Add(userParam);
            // Selects every column, so the table holds the whole UserConfig row in whatever shape
            // this schema version has.
            da.SelectCommand.CommandText = "SELECT * FROM UserConfig WHERE Id = @UserConfigId ";

            FillDataAdapter(da, userConfig);

            int rowCount = userConfig.Rows.Count;
            // The table is stored on the user only when a row was found; otherwise
            // SrcUserConfigData keeps its previous value.
            if (rowCount > 0)
            {
                success = true;
                user.SrcUserConfigData = userConfig;
            }
            else
            {
                Log.Warning("{{{0}}} Failed to load UserConfig row for user", user.Email);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Loads the PIM sync tables of the user from the source database
        /// </summary>
        /// <param name="user">The user being migrated</param>
        /// <param name="dbConn">An open connection to the source database</param>
        /// <returns>True if the data was loaded</returns>
        private bool LoadSrcPIMSyncData(BlackBerryUser user, SqlConnection dbConn)
        {
            Log.Debug("{{{0}}} Getting PIM Sync data from source database for user", user.Email);

            bool success = false;

            // Collects one DataTable per name in the list below, keyed by that name.
            DataSet pimData = new DataSet();
            pimData.Locale = CultureInfo.InvariantCulture;

            // Build the list of tables to load
            List<string> tableNames = new List<string>();
            // From the 5.0.1 schema on, data comes from SyncConfigV, and the resulting table is
            // named after it.
            if (SchemaVersion >= Constants.Version501)
            {
                tableNames.Add("SyncConfigV");
            }
            else
            {
                tableNames.Add("SyncConfig");
            }
            tableNames.Add("SyncUserState");
            tableNames.Add("SyncBackupRestore");
            tableNames.Add("SyncDeviceMgmt");
            tableNames.Add("SyncDeviceMgmtSummary");

            // Optional tables need both the source schema and user.DestServerVersion to reach the
            // threshold, so DestServerVersion must be set before this call.
            if (SchemaVersion >= Constants.Version413 && user.DestServerVersion >= Constants.Version413)
            {
                tableNames.Add("SyncLBS");
            }

            // UserSync needs 5.0.0 on both sides, while the folder list tables also need a 5.0.1
            // destination.
            if (SchemaVersion >= Constants.Version500 && user.DestServerVersion >= Constants.Version500)
            {
                if (user.DestServerVersion >= Constants.Version501)
                {
                    tableNames.Add("SyncFolderList");
                    tableNames.Add("SyncFolderUserList");
                }
                tableNames.Add("UserSync");
            }

            // Any store type other than GroupWise or Notes gets the Exchange state table.
            if (user.MailStoreType == MailStoreType.GroupWise)
            {
                tableNames.Add("MbPimSync");
                tableNames.Add("MbCalendarSync");
                tableNames.Add("MbFolderSync");
                tableNames.Add("MbMailSync");
                tableNames.Add("MbParm");
            }
            else if (user.MailStoreType == MailStoreType.Notes)
            {
                tableNames.Add("SyncNotesDocumentState");
                tableNames.Add("SyncNotesUserState");
            }
            else
            {
                tableNames.Add("SyncExchangeState");
            }

            // SIP tables are read only when both this database and the destination singleton
            // report Mvs installed; the call filtering list is added for either Mvs version and
            // has to follow the SIP user table.
            if (HasMvsInstalled && DestinationDatabase.Instance.HasMvsInstalled)
            {
                if (this.MvsVersion == Torrora.Enterprise.Brk.EnterpriseTransporter.MvsVersion.VantageShasta)
                {
                    tableNames.Add("SIPUser");
                }
                else if (this.MvsVersion == Torrora.Enterprise.Brk.EnterpriseTransporter.MvsVersion.Tahoe)
                {
                    tableNames.Add("SIPUsers");
                }
                tableNames.Add("SIPUserCallFilteringLists");
            }

            // Loaded last; the order of the list is the order of the queries below.
            tableNames.Add("SyncRecordState");

            SqlDataAdapter da = new SqlDataAdapter(new SqlCommand());
            // AddWithKey makes the fill also bring primary key information, so each table carries
            // its key columns.
            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            da.SelectCommand.CommandTimeout = SqlCommandTimeout;
            da.SelectCommand.Connection = dbConn;

            // One shared parameter serves every query; the generic query below filters on it.
            SqlParameter userParam = new SqlParameter("@UserConfigId", user.SrcUserConfigId);
            da.SelectCommand.Parameters.Add(userParam);

            foreach (string tableName in tableNames)
            {
                // SyncFolderList has no user id column to filter on, so rows are chosen through
                // the link table.
                if (tableName == "SyncFolderList")
                {
                    da.SelectCommand.CommandText = "SELECT * FROM SyncFolderList " +
                                                   "WHERE Id IN (SELECT SyncFolderListId FROM SyncFolderUserList WHERE UserConfigId = @UserConfigId)";
                }
                else if (tableName == "SyncDeviceMgmt")
                {
                    // Only the latest row of tables 3, 4, 5, 7 and 9, all rows of the others
                    da.SelectCommand.CommandText = " SELECT * FROM SyncDeviceMgmt" +
                                                   " WHERE Id IN (SELECT MAX(Id) FROM SyncDeviceMgmt WHERE UserConfigId = @UserConfigId AND TableId = 3) AND TableId = 3" +
                                                   "      OR (Id IN (SELECT MAX(Id) FROM SyncDeviceMgmt WHERE UserConfigId = @UserConfigId AND TableId = 4) AND TableId = 4)" +
                                                   "      OR (Id IN (SELECT MAX(Id) FROM SyncDeviceMgmt WHERE UserConfigId = @UserConfigId AND TableId = 5) AND TableId = 5)" +
                                                   "      OR (Id IN (SELECT MAX(Id) FROM SyncDeviceMgmt WHERE UserConfigId = @UserConfigId AND TableId = 7) AND TableId = 7)" +
                                                   "      OR (Id IN (SELECT MAX(Id) FROM SyncDeviceMgmt WHERE UserConfigId = @UserConfigId AND TableId = 9) AND TableId = 9)" +
                                                   "      OR (UserConfigId = @UserConfigId" +
                                                   "     AND TableId != 3" +
                                                   "     AND TableId != 4" +
                                                   "     AND TableId != 5" +
                                                   "     AND TableId != 7" +
                                                   "     AND TableId != 9)";
                }
                else if (tableName == "SIPUserCallFilteringLists")
                {
                    // Reads the SIP user table loaded earlier in this loop; with no row, or an Mvs
                    // version that is neither listed one, the id stays 0. The version check comes
                    // first, so a table that was never loaded is not looked up.
                    int sipUserId = 0;
                    if (this.MvsVersion == Torrora.Enterprise.Brk.EnterpriseTransporter.MvsVersion.VantageShasta && pimData.Tables["SIPUser"].Rows.Count > 0)
                    {
                        sipUserId = (int)pimData.Tables["SIPUser"].Rows[0]["Id"];
                    }
                    else if (this.MvsVersion == Torrora.Enterprise.Brk.EnterpriseTransporter.MvsVersion.Tahoe && pimData.Tables["SIPUsers"].Rows.Count > 0)
                    {
                        sipUserId = (int)pimData.Tables["SIPUsers"].Rows[0]["Id"];
                    }

                    // Added to the same command, so @UserConfigId is still attached but
                    // unreferenced by this query.
                    SqlParameter sipParam = new SqlParameter("@SIPUserId", sipUserId);
                    da.SelectCommand.Parameters.Add(sipParam);
                    da.SelectCommand.CommandText = "SELECT * FROM SIPUserCallFilteringLists WHERE SIPUserId = @SIPUserId";
                }
                else
                {
                    // The table name comes only from the fixed list built above.
                    da.SelectCommand.CommandText = "SELECT * FROM " + tableName + " WHERE UserConfigId = @UserConfigId ";
                }

                // The row count lookup below depends on this fill creating a table named tableName
                // in the data set.
                FillDataAdapter(da, pimData, tableName);

                int rowCount = pimData.Tables[tableName].Rows.Count;
                Log.Debug("{{{0}}} {1} loaded {2} rows for user", user.Email, tableName, rowCount);
            }

            // Row counts are not checked, so a user whose tables are all empty still counts as
            // loaded once the tables exist.
            if (pimData.Tables.Count > 0)
            {
                // Replaces any earlier PIM data on the user only on success.
                user.SrcPimSyncData = pimData;
                success = true;
            }
            else
            {
                Log.Warning("{{{0}}} Failed to load PIM Sync data for user", user.Email);
                success = false;
            }

            return success;
        }

        #endregion

	}
}
