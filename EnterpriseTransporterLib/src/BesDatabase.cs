/*
 * Wraps one SQL Server BES configuration database. Initialize must run first: it stores the
 * connection string and records every base table and "Table.Column" pair in a set. The Has…
 * properties and DeleteUser query that set, and Initialize also reads the schema version and the
 * nested-triggers setting. Every query opens its own short-lived connection through
 * OpenConnection, which impersonates a Windows user once a token has been obtained. Lookup tables
 * are read once into a shared DataSet under its lock, and SQL errors are counted across threads,
 * raising SqlErrorEvent when the count reaches the threshold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Database access common to the source and destination BES configuration databases:
    /// connections, the capabilities of the schema and the cached lookup tables.
    /// </summary>
    public class BesDatabase : IBesDatabase
    {
        #region Private Member Variables
        /// <summary>
        /// Static and protected, so one lock object is shared by every instance and by derived
        /// classes.
        /// </summary>
        protected static readonly object locker = new object();

        // Number of SQL errors after which a running migration is aborted
        private const int SqlErrorCountThreshold = 10;

        private string connectionString;
        private string initError;
        private string schemaName;
        private string serverName;
        private Version schemaVersion = new Version(0, 0, 0);
        private bool nestedTriggersDisabled;
        /// <summary>
        /// Holds both bare table names ("UserConfig") and "Table.Column" pairs
        /// ("UserConfig.BASUserId"), compared case-insensitively, so one lookup answers whether a
        /// table or a column exists.
        /// </summary>
        private readonly HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Initialize replaces this with a new, empty DataSet rather than clearing the old one.
        /// </summary>
        private DataSet cachedColumns = new DataSet();
        /// <summary>
        /// Also the lock object for the cache; being readonly, the lock target never changes.
        /// </summary>
        private readonly DataSet cachedTables = new DataSet();
        /// <summary>
        /// Serializes the DeleteUser transactions; the UserTablesLocker property exposes it so
        /// other code can take the same lock.
        /// </summary>
        private readonly object userTablesLocker = new object();
        /// <summary>
        /// Timeouts are passed to SqlCommand.CommandTimeout, which counts seconds.
        /// </summary>
        private int sqlCommandTimeout = 30;
        private int sqlBulkCopyTimeout = 30;
        private int retryWaitTime = 2000;
        /// <summary>
        /// Only ever changed through Interlocked, and Initialize does not reset it, so it counts
        /// errors for the object's whole life.
        /// </summary>
        private int sqlErrorCount;
        private bool impersonateDBConnection;
        /// <summary>
        /// Zero means no token; OpenConnection then opens normally even when
        /// ImpersonateDBConnection is true.
        /// </summary>
        private IntPtr accessToken = IntPtr.Zero;
        #endregion

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a logon failed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password,
                                             int logOnType, int logOnProvider, out IntPtr token);

        /// <summary>
        /// Raised when the number of SQL errors reaches the threshold
        /// </summary>
        public event EventHandler<EventArgs> SqlErrorEvent;

        protected BesDatabase()
        {
        }

        #region Connections

        /// <summary>
        /// Keeps the connection string and reads the schema version and capabilities of the database.
        /// </summary>
        /// <param name="connString">Connection string of the BES configuration database</param>
        /// <returns>True if the database could be read, else InitError says why</returns>
        public bool Initialize(string connString)
        {
            connectionString = connString;
            initError = null;
            // Clearing the derived state first means a failed Initialize keeps no column data or
            // cached tables from a previously used database.
            columns.Clear();
            cachedColumns = new DataSet();
            // Locked because GetCachedTable may be filling the cache on another thread.
            lock (cachedTables)
            {
                cachedTables.Tables.Clear();
            }

            try
            {
                // A malformed connection string throws ArgumentException here, which the catch
                // below turns into InitError.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connString);
                schemaName = builder.InitialCatalog;
                serverName = builder.DataSource;

                using (SqlConnection conn = CreateConnection())
                {
                    OpenConnection(conn);

                    // The join on TABLE_TYPE leaves views out, so only real tables appear in the
                    // column set.
                    SqlCommand sqlCommand = new SqlCommand(" SELECT c.TABLE_NAME, c.COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS c " +
                                                           "   JOIN INFORMATION_SCHEMA.TABLES t ON c.TABLE_NAME = t.TABLE_NAME " +
                                                           "  WHERE t.TABLE_TYPE = 'BASE TABLE'", conn);
                    sqlCommand.CommandTimeout = SqlCommandTimeout;
                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            columns.Add((string)reader["TABLE_NAME"]);
                            // For example, the row (UserConfig, BASUserId) adds "UserConfig" and
                            // "UserConfig.BASUserId". The table name repeats once per column, but
                            // the set keeps only one copy.
                            columns.Add((string)reader["TABLE_NAME"] + "." + (string)reader["COLUMN_NAME"]);
                        }
                    }

                    // The schema is as new as the newest BES server it serves
                    sqlCommand.CommandText = "SELECT TOP 1 BESVersion FROM ServerConfig ORDER BY dbo.BESVersionToBigInt(BESVersion) DESC";
                    object version = sqlCommand.ExecuteScalar();
                    // Reset first so that an empty ServerConfig or a NULL version leaves 0.0.0.
                    schemaVersion = new Version(0, 0, 0);
                    if (version != null && version != DBNull.Value)
                    {
                        // Text that is not a version throws FormatException or ArgumentException,
                        // which the catch below turns into a false result.
                        Version besVersion = new Version((string)version);
                        schemaVersion = new Version(besVersion.Major, besVersion.Minor, Math.Max(besVersion.Build, 0));
                    }

                    sqlCommand.CommandText = "SELECT value_in_use FROM sys.configurations WHERE name = 'nested triggers'";
                    object nestedTriggers = sqlCommand.ExecuteScalar();
                    // A value_in_use of 0 means nested triggers are off. A missing row (null)
                    // counts as on.
                    nestedTriggersDisabled = nestedTriggers != null && Convert.ToInt32(nestedTriggers) == 0;
                }

                Log.Info("Database {0} on {1}: schema version {2}", schemaName, serverName, schemaVersion);
                return true;
            }
            catch (Exception ex)
            {
                // Only these expected failure types become a false result with InitError set; any
                // other exception reaches the caller.
                if (!(ex is SqlException || ex is ArgumentException || ex is InvalidOperationException || ex is FormatException))
                {
                    throw;
                }
                initError = ex.Message;
                Log.Error("Exception initializing database connection: {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Creates a new, unopened connection to the database
        /// </summary>
        public SqlConnection CreateConnection()
        {
            // Each call returns a separate connection that the caller must dispose.
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// Opens a connection, as the impersonated Windows user when one is set
        /// </summary>
        public void OpenConnection(SqlConnection connection)
        {
            if (impersonateDBConnection && accessToken != IntPtr.Zero)
            {
                // Only Open runs as the impersonated user. With Windows authentication the login
                // happens during Open, so the connection keeps that identity after Undo.
                using (WindowsImpersonationContext context = WindowsIdentity.Impersonate(accessToken))
                {
                    connection.Open();
                    // Reverts at once; disposing the context also reverts if Open throws.
                    context.Undo();
                }
            }
            else
            {
                connection.Open();
            }
        }

        /// <summary>
        /// Fills a table, opening the adapter's connection for the time it takes if it is closed
        /// </summary>
        public void FillDataAdapter(SqlDataAdapter dataAdapter, DataTable table)
        {
            // Both public overloads pass a delegate to the private helper, so the open and close
            // handling exists only once.
            FillDataAdapter(dataAdapter, delegate { dataAdapter.Fill(table); });
        }

        /// <summary>
        /// Fills the named table of a data set, opening the adapter's connection for the time it takes if it is closed
        /// </summary>
        public void FillDataAdapter(SqlDataAdapter dataAdapter, DataSet dataSet, string tableName)
        {
            FillDataAdapter(dataAdapter, delegate { dataAdapter.Fill(dataSet, tableName); });
        }

        private void FillDataAdapter(SqlDataAdapter dataAdapter, Action fill)
        {
            SqlConnection connection = dataAdapter.SelectCommand.Connection;
            // Only a closed connection is opened here and later closed. An already open one, such
            // as one running a transaction, is left as the caller had it.
            bool open = connection.State == ConnectionState.Closed;
            if (open)
            {
                OpenConnection(connection);
            }
            try
            {
                fill();
            }
            finally
            {
                if (open)
                {
                    // In finally so that a failed fill still releases the connection it opened.
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Opens a new connection and starts a transaction on it; the caller closes tx.Connection
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            // The caller owns the connection and must close tx.Connection after Commit or
            // Rollback; DeleteUser does this in its finally block.
            SqlConnection connection = CreateConnection();
            OpenConnection(connection);
            return connection.BeginTransaction();
        }

        /// <summary>
        /// Logs on a Windows user and keeps its access token for the connections
        /// </summary>
        /// <returns>true if the logon succeeded</returns>
        public bool GetImpersonationAccessToken(string userName, string domain, string password, int logOnType, int logOnProvider)
        {
            IntPtr token;
            try
            {
                // On success the token replaces accessToken, and OpenConnection uses it whenever
                // ImpersonateDBConnection is set.
                if (LogonUser(userName, domain, password, logOnType, logOnProvider, out token))
                {
                    accessToken = token;
                    return true;
                }
                // GetLastWin32Error is meaningful here because the import declares SetLastError =
                // true.
                Log.Error("Windows logon failed for {0}\\{1}: error {2}", domain, userName, Marshal.GetLastWin32Error());
            }
            catch (Exception ex)
            {
                // A missing advapi32 library or entry point becomes a false result; every other
                // exception propagates.
                if (!(ex is DllNotFoundException || ex is EntryPointNotFoundException))
                {
                    throw;
                }
                Log.Error("Windows logon is not available: {0}", ex.Message);
            }
            return false;
        }

        #endregion

        #region Errors

        /// <summary>
        /// Counts a SQL error; raises SqlErrorEvent when the threshold is reached
        /// </summary>
        public void LogError(int errorNumber)
        {
            // Interlocked makes concurrent handlers count each error exactly once, and count is
            // the total after this increment.
            int count = Interlocked.Increment(ref sqlErrorCount);
            Log.Warning("SQL error {0} has been logged, {1} SQL errors in all.", errorNumber, count);
            // Equality rather than >= makes the event fire once, on exactly the tenth error; later
            // errors are only logged.
            if (count == SqlErrorCountThreshold)
            {
                Log.Error("Aborting migration due to maximum number of SQL errors being reached.");
                if (SqlErrorEvent != null)
                {
                    SqlErrorEvent(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Db Properties

        private bool HasColumn(string tableColumn)
        {
            // Before Initialize the set is empty, so every Has… property is false. After it,
            // "BASUsers" tests for a table and "UserConfig.DeviceUserId" tests for a column.
            return columns.Contains(tableColumn);
        }

        public string InitError
        {
            get { return initError; }
        }

        public string SchemaName
        {
            get { return schemaName; }
        }

        public string ServerName
        {
            get { return serverName; }
        }

        public Version SchemaVersion
        {
            get { return schemaVersion; }
        }

        public bool NestedTriggersDisabled
        {
            get { return nestedTriggersDisabled; }
        }

        public bool HasBasInstalled
        {
            get { return HasColumn("BASUsers"); }
        }

        public bool HasBasUserIdColumn
        {
            get { return HasColumn("UserConfig.BASUserId"); }
        }

        public bool HasDeviceUserIdColumn
        {
            get { return HasColumn("UserConfig.DeviceUserId"); }
        }

        public bool HasPolicyKeyMappingTable
        {
            get { return HasColumn("ITPolicyKeyMapping"); }
        }

        public bool HasContentProtectionKeyColumns
        {
            // Both key columns must exist; GetPolicyKeys adds them to its query only when this is
            // true.
            get { return HasColumn("GlobalSettings.ContentProtectionPublicKey") && HasColumn("GlobalSettings.ContentProtectionPrivateKey"); }
        }

        public bool HasMdsPushMaxStoredMessagesColumn
        {
            get { return HasColumn("GlobalSettings.MDSPushMaxStoredMessages"); }
        }

        public bool HasMvsInstalled
        {
            get { return MvsVersion != MvsVersion.NotInstalled; }
        }

        /// <summary>
        /// The MVS layout: SIPUser in VantageShasta, SIPUsers in Tahoe
        /// </summary>
        public MvsVersion MvsVersion
        {
            // When both SIP tables exist, SIPUser wins and the result is VantageShasta.
            get
            {
                if (HasColumn("SIPUser"))
                {
                    return MvsVersion.VantageShasta;
                }
                return HasColumn("SIPUsers") ? MvsVersion.Tahoe : MvsVersion.NotInstalled;
            }
        }

        public DataSet CachedColumns
        {
            get { return cachedColumns; }
        }

        public DataSet CachedTables
        {
            get { return cachedTables; }
        }

        public object UserTablesLocker
        {
            get { return userTablesLocker; }
        }

        public int SqlCommandTimeout
        {
            get { return sqlCommandTimeout; }
            set { sqlCommandTimeout = value; }
        }

        public int SqlBulkCopyTimeout
        {
            get { return sqlBulkCopyTimeout; }
            set { sqlBulkCopyTimeout = value; }
        }

        public int RetryWaitTime
        {
            get { return retryWaitTime; }
            set { retryWaitTime = value; }
        }

        public bool ImpersonateDBConnection
        {
            get { return impersonateDBConnection; }
            set { impersonateDBConnection = value; }
        }

        public IntPtr AccessToken
        {
            get { return accessToken; }
            set { accessToken = value; }
        }

        #endregion

        #region DB Platform

        /// <summary>
        /// The mail platform of the domain's BES servers
        /// </summary>
        public MailStoreType MailPlatform
        {
            get
            {
                // Uses the cached server list, so servers added since the first load are not seen
                // unless GetServers(true) ran.
                DataTable servers = GetServers(false);
                if (servers.Rows.Count == 0)
                {
                    // A domain with no server rows defaults to Exchange.
                    return MailStoreType.Exchange;
                }
                // Only the first server row is read. Enum.Parse accepts either a member name or a
                // numeric string, so the text produced by the CAST in GetServers parses either
                // way, while an unknown value throws ArgumentException.
                return (MailStoreType)Enum.Parse(typeof(MailStoreType), (string)servers.Rows[0]["MailStoreType"]);
            }
        }

        /// <summary>
        /// True if one of the domain's BES servers is a Notes server
        /// </summary>
        public bool IsDomino()
        {
            foreach (DataRow row in GetServers(false).Rows)
            {
                // Returns at the first Notes server; with no rows the result is false.
                if ((MailStoreType)Enum.Parse(typeof(MailStoreType), (string)row["MailStoreType"]) == MailStoreType.Notes)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if every BES server of the domain is 5.0 or later, the servers that know DeviceUserId
        /// </summary>
        public bool AllServersSupportDeviceUserId()
        {
            foreach (DataRow row in GetServers(false).Rows)
            {
                // A BESVersion string that is not a version throws here. With no servers the loop
                // never runs and the result is true.
                if (new Version((string)row["BESVersion"]) < Constants.Version500)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Cached Tables

        /// <summary>
        /// Reads a table once and keeps it; reload reads it again
        /// </summary>
        private DataTable GetCachedTable(string tableName, string query, bool reload)
        {
            // One lock spans the check, the fill and the return, so two threads never load the
            // same table twice or see it half-filled.
            lock (cachedTables)
            {
                if (reload && cachedTables.Tables.Contains(tableName))
                {
                    // Removing the table forces the Contains check below to read it again from the
                    // database.
                    cachedTables.Tables.Remove(tableName);
                }
                if (!cachedTables.Tables.Contains(tableName))
                {
                    // The using block only disposes the connection; FillDataAdapter opens and
                    // closes it around Fill.
                    using (SqlConnection conn = CreateConnection())
                    {
                        SqlDataAdapter da = new SqlDataAdapter(query, conn);
                        da.SelectCommand.CommandTimeout = SqlCommandTimeout;
                        // The name given here becomes the key in cachedTables, for example
                        // "UserConfig" for GetUsers.
                        FillDataAdapter(da, cachedTables, tableName);
                    }
                }
                // Every caller gets the same DataTable object until a reload replaces it.
                return cachedTables.Tables[tableName];
            }
        }

        public DataTable GetUsers(bool reload)
        {
            // The LEFT OUTER JOIN keeps users whose ServerConfigId matches no server; their
            // ServiceName is DBNull.
            return GetCachedTable("UserConfig",
                " SELECT uc.Id, uc.DisplayName, uc.ServerConfigId, uc.MailboxSMTPAddr, uc.MailStoreDisplayName, sc.ServiceName " +
                "   FROM UserConfig uc WITH (NOLOCK) " +
                "   LEFT OUTER JOIN ServerConfig sc ON uc.ServerConfigId = sc.Id ", reload);
        }

        public DataTable GetServers(bool reload)
        {
            // CapabilitiesCount is the number of ServerCapabilities rows for each server, 0 when
            // it has none.
            return GetCachedTable("ServerConfig",
                " SELECT sc.Id, sc.ServiceName, CAST(sc.MailStoreType AS nvarchar(10)) AS MailStoreType, sc.BESVersion, sc.SRPid, " +
                "        sc.MachineName, sc.EnabledEncryptionAlgs, " +
                "        (SELECT COUNT(1) FROM ServerCapabilities cap WHERE cap.ServerConfigId = sc.Id) AS CapabilitiesCount " +
                "   FROM ServerConfig sc WITH (NOLOCK) ", reload);
        }

        public DataTable GetITPolicies(bool reload)
        {
            return GetCachedTable("ITPolicy", "SELECT Id, PolicyName FROM ITPolicy WITH (NOLOCK)", reload);
        }

        public DataTable GetSWConfigurations(bool reload)
        {
            return GetCachedTable("SWConfigs", "SELECT Id, Name FROM SWConfigs WITH (NOLOCK)", reload);
        }

        public DataTable GetGroups(bool reload)
        {
            return GetCachedTable("UserGroups", "SELECT Id, GroupName, GroupLocale FROM UserGroups WITH (NOLOCK)", reload);
        }

        public DataTable GetPbxGateways(bool reload)
        {
            return GetCachedTable("PBXGateways", "SELECT Id, Name FROM PBXGateways WITH (NOLOCK)", reload);
        }

        public DataTable GetClassOfServices(bool reload)
        {
            return GetCachedTable("ClassOfServices", "SELECT Id, Name FROM ClassOfServices WITH (NOLOCK)", reload);
        }

        public DataTable GetBasUsers(bool reload)
        {
            return GetCachedTable("BASUsers", "SELECT UserId, DisplayName, EmailAddress FROM BASUsers WITH (NOLOCK)", reload);
        }

        public DataTable GetPolicyKeys(bool reload)
        {
            string query = "SELECT Id, Container, PolicyPublicKey, PolicyPrivateKey";
            // The column list follows the schema, and the choice is fixed at the first load
            // because the result is cached under "GlobalSettings".
            if (HasContentProtectionKeyColumns)
            {
                query += ", ContentProtectionPublicKey, ContentProtectionPrivateKey";
            }
            return GetCachedTable("GlobalSettings", query + " FROM GlobalSettings WITH (NOLOCK)", reload);
        }

        public DataTable GetWlanBaseConfigSets(bool reload)
        {
            return GetCachedTable("WLANBaseConfigSets", "SELECT Id, Name, Type, DataBlob FROM WLANBaseConfigSets WITH (NOLOCK)", reload);
        }

        #endregion

        #region Users

        private object ExecuteScalar(string cmd, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = CreateConnection())
            {
                OpenConnection(conn);
                SqlCommand sqlCommand = new SqlCommand(cmd, conn);
                sqlCommand.CommandTimeout = SqlCommandTimeout;
                sqlCommand.Parameters.AddRange(parameters);
                // ExecuteScalar returns null when there is no row and DBNull when the first value
                // is NULL; callers test for both where it matters.
                return sqlCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// True if the database holds a UserConfig record for the user's address
        /// </summary>
        public bool CheckForUser(BlackBerryUser user)
        {
            try
            {
                // COUNT always yields exactly one int, so the cast never meets null. A SQL failure
                // is counted and reads as "not found".
                return (int)ExecuteScalar("SELECT COUNT(1) FROM UserConfig WITH (NOLOCK) WHERE MailboxSMTPAddr = @email",
                                          new SqlParameter("@email", user.Email)) > 0;
            }
            catch (SqlException ex)
            {
                Log.Error("{{{0}}} Exception looking up user: {1}", user.Email, ex.ToString());
                LogError(ex.Number);
                return false;
            }
        }

        /// <summary>
        /// The GlobalSettings Id of a policy key pair, 0 if there is none
        /// </summary>
        public int GetGlobalSettingsId(byte[] publicKey, byte[] privateKey)
        {
            // If either key is null, the result is 0 without touching the database.
            if (publicKey == null || privateKey == null)
            {
                return 0;
            }
            // Compares against the cached GlobalSettings rows; the first row whose two keys both
            // match byte for byte gives the result.
            DataRow[] rows = GetPolicyKeys(false).Select();
            foreach (DataRow row in rows)
            {
                if (!row.IsNull("PolicyPublicKey") && !row.IsNull("PolicyPrivateKey") &&
                    UserMigrationHandler.EqualByteArray((byte[])row["PolicyPublicKey"], publicKey) &&
                    UserMigrationHandler.EqualByteArray((byte[])row["PolicyPrivateKey"], privateKey))
                {
                    return (int)row["Id"];
                }
            }
            return 0;
        }

        /// <summary>
        /// The GlobalSettings Id that the user's ITPolicyKeyMapping entry names, 0 if there is none
        /// </summary>
        public int GetPolicyKeyMappingEntry(int userConfigId, string email)
        {
            // Schemas without ITPolicyKeyMapping report 0 instead of failing.
            if (!HasPolicyKeyMappingTable)
            {
                return 0;
            }
            try
            {
                object id = ExecuteScalar("SELECT TOP 1 GlobalSettingsId FROM ITPolicyKeyMapping WITH (NOLOCK) WHERE UserConfigId = @userConfigId",
                                          new SqlParameter("@userConfigId", userConfigId));
                // No mapping row (null) and a NULL GlobalSettingsId both give 0.
                return id == null || id == DBNull.Value ? 0 : (int)id;
            }
            catch (SqlException ex)
            {
                Log.Error("{{{0}}} Exception reading ITPolicyKeyMapping: {1}", email, ex.ToString());
                LogError(ex.Number);
                return 0;
            }
        }

        /// <summary>
        /// The number of users that share the user's server, agent and mail server
        /// </summary>
        public int GetUserThreadPoolCount(int serverConfigId, int agentId, string serverDN)
        {
            try
            {
                // A null serverDN is compared as an empty string.
                return (int)ExecuteScalar("SELECT COUNT(1) FROM UserConfig WITH (NOLOCK) WHERE ServerConfigId = @serverConfigId AND AgentId = @agentId AND ServerDN = @serverDN",
                                          new SqlParameter("@serverConfigId", serverConfigId),
                                          new SqlParameter("@agentId", agentId),
                                          new SqlParameter("@serverDN", serverDN ?? string.Empty));
            }
            catch (SqlException ex)
            {
                Log.Error("Exception counting users of agent {0}: {1}", agentId, ex.ToString());
                LogError(ex.Number);
                return 0;
            }
        }

        /// <summary>
        /// Removes a user and its BAS records: the BAS user, its authenticators, devices,
        /// device configurations, references and assignments, then its UserConfig rows
        /// </summary>
        public bool DeleteBasEnabledUser(int basUserId, string email)
        {
            Log.Info("{{{0}}} Deleting BAS user {1}", email, basUserId);
            // These statements run inside DeleteUser's transaction before the generic UserConfigId
            // deletes. Devices are removed through the attribute rows before those rows go, and
            // BASUsers goes last among them. The find query reads BASUsers.UserConfigId before
            // anything is deleted.
            return DeleteUser(email, "SELECT UserConfigId FROM BASUsers WHERE UserId = @basUserId", new string[]
                {
                    "DELETE FROM BASDevices WHERE Id IN (SELECT DeviceId FROM BASUserDeviceAttributes WHERE UserId = @basUserId)",
                    "DELETE FROM BASUserDeviceAttributes WHERE UserId = @basUserId",
                    "DELETE FROM BASUserDeviceConfigurations WHERE UserId = @basUserId",
                    "DELETE FROM BASUserAuthenticators WHERE UserId = @basUserId",
                    "DELETE FROM BASReferences WHERE OwnerReferenceId = @basUserId AND OwnerReferenceTypeId = 4",
                    "DELETE FROM BASAssignments WHERE AssignedToId = @basUserId AND AssignedToTypeId = 0",
                    "DELETE FROM BASUsers WHERE UserId = @basUserId"
                }, new SqlParameter("@basUserId", basUserId));
        }

        /// <summary>
        /// Removes a user's UserConfig record and the rows of every table that refers to it
        /// </summary>
        public bool DeleteLegacyUser(int userConfigId, string email)
        {
            Log.Info("{{{0}}} Deleting UserConfigId {1}", email, userConfigId);
            // With no extra statements, the find query only confirms that the Id exists, and then
            // the generic deletes run.
            return DeleteUser(email, "SELECT Id FROM UserConfig WHERE Id = @userConfigId", new string[0],
                              new SqlParameter("@userConfigId", userConfigId));
        }

        /// <summary>
        /// In one transaction: finds the UserConfigId, runs the given statements, then deletes the
        /// user's SIP call filtering lists, the rows of every table with a UserConfigId column and
        /// the UserConfig record.
        /// </summary>
        private bool DeleteUser(string email, string findUserConfigId, string[] statements, SqlParameter key)
        {
            // Order of execution: the caller's statements, then SIP call-filtering lists, then
            // every table with a UserConfigId column, and UserConfig last.
            List<string> commands = new List<string>(statements);
            foreach (string sipTable in new string[] { "SIPUser", "SIPUsers" })
            {
                // Each SIP table adds its statement only when it and SIPUserCallFilteringLists
                // both exist, so up to two statements are added.
                if (HasColumn("SIPUserCallFilteringLists") && HasColumn(sipTable))
                {
                    // Must precede the generic deletes, which remove the SIP rows this subquery
                    // selects from.
                    commands.Add("DELETE FROM SIPUserCallFilteringLists WHERE SIPUserId IN (SELECT Id FROM " + sipTable + " WHERE UserConfigId = @userConfigId)");
                }
            }
            foreach (string column in columns)
            {
                if (column.EndsWith(".UserConfigId", StringComparison.OrdinalIgnoreCase))
                {
                    // 13 is the length of ".UserConfigId": "BASUsers.UserConfigId" becomes "DELETE
                    // FROM BASUsers WHERE UserConfigId = @userConfigId". The set's enumeration
                    // order is unspecified, so these statements run in no fixed order.
                    commands.Add("DELETE FROM " + column.Substring(0, column.Length - 13) + " WHERE UserConfigId = @userConfigId");
                }
            }
            commands.Add("DELETE FROM UserConfig WHERE Id = @userConfigId");

            SqlTransaction transaction = null;
            SqlConnection connection = null;
            try
            {
                // Holds the lock for the whole transaction, so two deletions in this process never
                // run their transactions at the same time.
                lock (userTablesLocker)
                {
                    transaction = (SqlTransaction)BeginTransaction();
                    connection = transaction.Connection;
                    SqlCommand sqlCommand = new SqlCommand(findUserConfigId, transaction.Connection, transaction);
                    sqlCommand.CommandTimeout = SqlCommandTimeout;
                    sqlCommand.Parameters.Add(key);
                    object userConfigId = sqlCommand.ExecuteScalar();
                    // Null means the find query returned no row; the empty transaction is rolled
                    // back and nothing is deleted.
                    if (userConfigId == null)
                    {
                        Log.Warning("{{{0}}} User not found", email);
                        transaction.Rollback();
                        return false;
                    }
                    // A NULL UserConfigId becomes 0, so the caller's statements still run while
                    // the UserConfigId deletes use 0.
                    sqlCommand.Parameters.Add(new SqlParameter("@userConfigId", userConfigId == DBNull.Value ? 0 : userConfigId));
                    foreach (string command in commands)
                    {
                        sqlCommand.CommandText = command;
                        sqlCommand.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                Log.Info("{{{0}}} User deleted", email);
                return true;
            }
            catch (SqlException ex)
            {
                Log.Error("{{{0}}} Exception deleting user: {1}", email, ex.ToString());
                LogError(ex.Number);
                // A committed or rolled-back SqlTransaction has a null Connection, so this rolls
                // back only a transaction that is still pending.
                if (transaction != null && transaction.Connection != null)
                {
                    transaction.Rollback();
                }
                return false;
            }
            finally
            {
                if (connection != null)
                {
                    // Closing here covers every path, including the early return after the
                    // rollback for a missing user.
                    connection.Close();
                }
            }
        }

        #endregion
    }
}
