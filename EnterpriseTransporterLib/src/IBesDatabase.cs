using System;
using System.Data;
using System.Data.Common;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    #region interface IBesDatabase

    /// <summary>
    /// Interface to define BES data base regardless of source/destination
    /// </summary>
    public interface IBesDatabase {

        #region General

        /// <summary>
        /// Takes only a numeric error code, so any message text has to be derived from the number.
        /// </summary>
        void LogError(int errorNumber);
        bool DeleteBasEnabledUser(int basUserId, string email);
        bool DeleteLegacyUser(int userConfigId, string email);
        int GetUserThreadPoolCount(int serverConfigId, int agentId, string serverDN);

        #endregion

        #region Db Properties

        /// <summary>
        /// These read-only flags and names describe the database behind this object, so callers can
        /// check them before choosing what to read or write.
        /// </summary>
        bool NestedTriggersDisabled { get; }
        bool HasBasInstalled { get; }
        bool HasBasUserIdColumn { get; }
        bool HasDeviceUserIdColumn { get; }
        bool HasPolicyKeyMappingTable { get; }
        bool HasContentProtectionKeyColumns { get; }
        string SchemaName { get; }
        string ServerName { get; }
        Version SchemaVersion { get; }

        #endregion

        #region DB Platform

        bool IsDomino();

        #endregion

        #region Start Database methods

        /// <summary>
        /// Find out what columns are in specific databases tables
        /// </summary>
        DataSet CachedColumns { get; }

        /// <summary>
        /// The DbTransaction parameters of IDestinationDatabase take a transaction like this one,
        /// so writes for one user can commit or roll back together.
        /// </summary>
        DbTransaction BeginTransaction();

        bool AllServersSupportDeviceUserId();

        #endregion

        #region Cached Tables

        /// <summary>
        /// A reload of true asks for a fresh read instead of the cached table.
        /// </summary>
        DataTable GetUsers(bool reload);
        DataTable GetServers(bool reload);
        bool CheckForUser(BlackBerryUser user);

        /// <summary>
        /// General Function "Cache" the PolicyKeys Table (both)
        /// </summary>
        /// <returns></returns>
        DataTable GetPolicyKeys(bool reload);

        DataTable GetWlanBaseConfigSets(bool reload);

        int GetPolicyKeyMappingEntry(int userConfigId, string email);

        /// <summary>
        /// Looks the settings record up by its key pair, so both byte arrays must match the stored
        /// keys.
        /// </summary>
        int GetGlobalSettingsId(byte[] publicKey, byte[] privateKey);

        #endregion
    }
    #endregion

    #region interface IDestinationDatabase

    /// <summary>
    /// Destination-side operations; most writes run inside a transaction supplied by the caller
    /// rather than one opened here.
    /// </summary>
    public interface IDestinationDatabase : IBesDatabase
    {
        bool LoadUserDestinationData(BlackBerryUser user);

        void LoadDestinationColumns(DataSet srcDataSet);

        bool CheckUserIdAvailable(BlackBerryUser user);

        bool AddBasUser(BlackBerryUser user, DbTransaction transaction);
        bool UpdateBasUser(BlackBerryUser user, DbTransaction transaction);

        void AddUserConfigRecord(DbTransaction transaction, DataTable userConfigRecord);

        bool AddPolicyKeyMappingEntry(int userConfigId, int globalSettingsId, DbTransaction transaction, string email);

        /// <summary>
        /// Runs inside the caller's transaction, so the new id can disappear if that transaction
        /// rolls back.
        /// </summary>
        int GetNewUserConfigId(BlackBerryUser user, DbTransaction transaction);

        void UpdateSyncConfigRecords(BlackBerryUser user, DbTransaction transaction, DataTable table);
        void UpdateSyncRecordStateConfig(BlackBerryUser user, DbTransaction transaction, DataTable table);
        int[] UpdateSyncFolderUserList(BlackBerryUser user, DbTransaction transaction, DataTable table);
        /// <summary>
        /// Asks for count ids at once, so one call can reserve ids for a whole batch of folders.
        /// </summary>
        int GetUniqueSyncFolderId(DbTransaction transaction, int count);
        int GetSyncFolderId(BlackBerryUser user, DbTransaction transaction, object identifier);
        void UpdateSyncRecordStateExchange(BlackBerryUser user, DbTransaction transaction, DataTable table);
        void UpdateSyncRecordStateNotes(BlackBerryUser user, DbTransaction transaction, DataTable table);
        void UpdateSyncRecordStateGroupwise(BlackBerryUser user, DbTransaction transaction, DataTable table);

        void AddPimSyncTable(BlackBerryUser user, DbTransaction transaction, DataTable table);

        /// <summary>
        /// ITAdminHandler reads this once in Start and passes the value to every
        /// BuildCachedITAdminQueue call.
        /// </summary>
        int GetMaxITAdminQueueId();

        void BuildCachedITAdminQueue(int topITAdminQueueId);

        #region IT Admin Suite Connections

        /// <summary>
        /// ITAdminHandler treats 0 from these checks as no such command for the user; any other
        /// value is an entry id for the methods below.
        /// </summary>
        int CheckForSetITPolicy(BlackBerryUser user);
        int CheckForSwitchService(BlackBerryUser user);
        int CheckForUpdateServiceData(BlackBerryUser user);

        /// <summary>
        /// ITAdminHandler ends a job only on RequestSuccess or RequestError; every other status
        /// keeps it polling.
        /// </summary>
        ITAdminCmdStatus MonitorITAdminCommand(int entryId, string email);

        /// <summary>
        /// ITAdminHandler passes grouping 0 and sequence 0 when it queues SWITCH_SERVICE itself.
        /// </summary>
        bool QueueSwitchService(BlackBerryUser user, int groupingNumber, int sequenceNumber);

        bool DeleteSetITPolicyForUser(int userConfigId, string email);
        bool QueueSetITPolicy(BlackBerryUser user);
        bool QueueUpdateServiceData(BlackBerryUser user);
        int GetITAdminGroupingNumber(int entryId, string email);
        bool ClearRawDataFromITAdminCmd(int entryId, string email);

        /// <summary>
        /// ITAdminHandler uses sequence 1 when moving SWITCH_SERVICE into the grouping of the
        /// user's UPDATE_SERVICE_DATA command.
        /// </summary>
        bool AddITAdminCmdToGroup(int entryId, int groupingNumber, int sequenceNumber, string email);
        #endregion

        /// <summary>
        /// Check if the user's bbsid already exists on the destination server
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        bool CheckDuplicateBbsdOnDestination(BlackBerryUser user);

        /// <summary>
        /// Set destination policy keys to those of the source's
        /// </summary>
        bool AddPolicyKeys(string srcName, byte[] srcPublic, byte[] srcPrivate, byte[] srcContentPub, byte[] srcContentPriv);

        /// <summary>
        /// Pull the hostname from the "EnterpriseHostNames" field
        /// </summary>
        string GetBasHostName();

        void MigrateSyncConfigLocation(BlackBerryUser user, DbTransaction transaction);

        /// <summary>
        /// add a new wlansettings base record for this user
        /// </summary>
        /// <param name="user"></param>
        /// <param name="transaction"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        int AddWlanBaseConfigSet(BlackBerryUser user, DbTransaction transaction, string name, int type, byte[] data);

        /// <summary>
        /// add a wlan for the new module id and new wlan set 
        /// </summary>
        /// <param name="user"></param>
        /// <param name="transaction"></param>
        /// <param name="baseId"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        bool AddWlanUserConfigSet(BlackBerryUser user, DbTransaction transaction, int baseId, string name, int type, byte[] data);

        /// <summary>
        /// Get the current Identity Column's seed value
        /// </summary>
        /// <returns>value, of -1 if nosuc value exists</returns>
        int GetCurrentIdentityColumnSeedValue(DbTransaction transaction);

        /// <summary>
        /// set the table Identity Columns's seed value
        /// </summary>
        /// <returns>true if success</returns>
        bool SetIdentityColumnSeedValue(int newIdentity, DbTransaction transaction);

        /// <summary>
        /// Updates the mb2s Uri in the address look up table if it exists
        /// </summary>
        /// <returns>true if success</returns>
        void UpdateMbAddressLookup(BlackBerryUser user, DbTransaction transaction);

        int GetSipUserId(BlackBerryUser user, DbTransaction transaction);

        int CheckForExistingBasUser(BlackBerryUser user);

        void FinalizeUserDataAdd(BlackBerryUser user, DbTransaction transaction);

        /// <summary>
        /// Updates the calendar sync items for a given user.
        /// </summary>
        /// <param name="user">BlackBerryUser to update calendar parent refid for.</param>
        /// <param name="transaction">The transaction.</param>
        /// <param name="oldParentRefId">The calendar parent record refid being changed.</param>
        /// <param name="messageUid">The message uid of the parent calendar item.</param>
        /// <param name="besRefId">The new parent calendar item ref id.</param>
        void UpdateMbCalendarSyncParentRefIds(BlackBerryUser user, DbTransaction transaction, int oldParentRefId, string messageUid, int besRefId);
    }

    #endregion
}
