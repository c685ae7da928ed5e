-- Stand-in for Microsoft SQL Server: the BlackBerry Enterprise Server configuration database,
-- as far as the Enterprise Transporter reads and writes it. Column types are SQL Server type
-- names; the stand-in answers each column in the TDS type its name gives. Identity columns are
-- INTEGER PRIMARY KEY AUTOINCREMENT. MVS tables (SIPUser or SIPUsers) are left to data scripts.

CREATE TABLE ServerConfig (Id INTEGER PRIMARY KEY AUTOINCREMENT, ServiceName nvarchar(255) NOT NULL, MailStoreType int NOT NULL DEFAULT 0,
    BESVersion nvarchar(50) NOT NULL, SRPid nvarchar(50) NOT NULL DEFAULT '', MachineName nvarchar(255) NOT NULL DEFAULT '',
    EnabledEncryptionAlgs int NOT NULL DEFAULT 3);
CREATE TABLE ServerCapabilities (Id INTEGER PRIMARY KEY AUTOINCREMENT, ServerConfigId int NOT NULL, Capability nvarchar(255));

CREATE TABLE UserConfig (Id INTEGER PRIMARY KEY AUTOINCREMENT, DisplayName nvarchar(255) NOT NULL DEFAULT '', ServerConfigId int NOT NULL,
    MailboxSMTPAddr nvarchar(255), MailStoreDisplayName nvarchar(255), MailboxDN nvarchar(255) NOT NULL DEFAULT '', ServerDN nvarchar(255) NOT NULL DEFAULT '',
    PIN nvarchar(16), RoutingInfo nvarchar(50) NOT NULL DEFAULT '', PendingRoutingInfo nvarchar(50), DeviceType int, AgentId int NOT NULL DEFAULT 0,
    RedirectionState int NOT NULL DEFAULT 1, CurrentKey image, DeviceUserId int, BASUserId int, GroupConfigId int, ITPolicy2Id int NOT NULL DEFAULT 1,
    HandheldConfigId int NOT NULL DEFAULT 0, KeyGenPassword nvarchar(50), KeyGenExpiryTime datetime, KeyGenMaxAttempts int, KeyGenNumAttempts int,
    RefIdGenerator int, ActivationTime datetime);
CREATE TABLE UserStats (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, Status int NOT NULL DEFAULT 0);
CREATE VIEW vUserConfigStats AS SELECT uc.*, us.Status AS Status FROM UserConfig uc LEFT OUTER JOIN UserStats us ON us.UserConfigId = uc.Id;

-- Sync data sources (one per mail platform, MailStoreType as in ServerConfig) and database types
CREATE TABLE SyncDataSource (Id int PRIMARY KEY, Name nvarchar(50) NOT NULL, MailStoreType int NOT NULL);
INSERT INTO SyncDataSource VALUES (10827, 'Exchange', 0), (10828, 'Notes', 1), (10829, 'GroupWise', 2);
CREATE TABLE SyncDbType (Id int PRIMARY KEY, Name nvarchar(50) NOT NULL);
INSERT INTO SyncDbType VALUES (28675, 'Address Book'), (17008, 'Mail'), (17009, 'Calendar'), (17010, 'Tasks'), (17011, 'Memos'), (17012, 'PIM Folder List');

CREATE TABLE SyncConfig (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, SyncDataSourceId int NOT NULL, SyncDbTypeId int NOT NULL,
    SyncState int NOT NULL DEFAULT 0, DbVersion int NOT NULL DEFAULT 0, SyncFlags int NOT NULL DEFAULT 0, SyncType int NOT NULL DEFAULT 0,
    SyncGlobalMappingVersionId int, ConflictResolution int NOT NULL DEFAULT 0, FieldMapping image, Location nvarchar(255),
    ServerEnabled int NOT NULL DEFAULT 1, DeviceEnabled int NOT NULL DEFAULT 1);
CREATE VIEW SyncConfigV AS SELECT * FROM SyncConfig;
-- BES makes a user's SyncConfig rows when its UserConfig row is added, one per database type
CREATE TRIGGER UserConfigInsertSyncConfig AFTER INSERT ON UserConfig
BEGIN
    INSERT INTO SyncConfig (UserConfigId, SyncDataSourceId, SyncDbTypeId)
    SELECT NEW.Id, ds.Id, t.Id FROM SyncDbType t, SyncDataSource ds JOIN ServerConfig sc ON ds.MailStoreType = sc.MailStoreType
     WHERE sc.Id = NEW.ServerConfigId;
END;
CREATE TABLE SyncGlobalMappingVersion (Id INTEGER PRIMARY KEY AUTOINCREMENT, SyncDataSourceId int NOT NULL, BESVersion bigint NOT NULL);

CREATE TABLE SyncRecordState (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, SyncDataSourceId int NOT NULL, SyncDbTypeId smallint NOT NULL,
    Guid int NOT NULL DEFAULT 0, UID int NOT NULL DEFAULT 0, FieldHashes image, TableId int NOT NULL DEFAULT 0);
CREATE TABLE SyncFolderList (Id INTEGER PRIMARY KEY AUTOINCREMENT, FolderId int NOT NULL, ParentId int NOT NULL DEFAULT 0, FolderClass int NOT NULL DEFAULT 0,
    Attribute int NOT NULL DEFAULT 0, Name nvarchar(255), Location nvarchar(255), GUID image, DisplayOrder int NOT NULL DEFAULT 0);
CREATE TABLE SyncFolderUserList (Id INTEGER PRIMARY KEY AUTOINCREMENT, SyncFolderListId int NOT NULL, UserConfigId int NOT NULL, FolderId int NOT NULL DEFAULT 0);
CREATE TABLE SyncServerState (Id INTEGER PRIMARY KEY AUTOINCREMENT, ServerConfigId int, Type nvarchar(50) NOT NULL, State int NOT NULL DEFAULT 0);
INSERT INTO SyncServerState (ServerConfigId, Type, State) VALUES (NULL, 'SyncServerLastFolderId', 1000);
CREATE TABLE SyncDeviceMgmt (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, TableId int NOT NULL DEFAULT 0, Data image);
CREATE TABLE SyncDeviceMgmtSummary (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, AppsVer nvarchar(50));
CREATE TABLE SyncUserState (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, SyncUserStateTypeId int NOT NULL DEFAULT 0, State int NOT NULL DEFAULT 0);
CREATE TABLE SyncBackupRestore (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, Data image);
CREATE TABLE SyncLBS (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, Data image);
CREATE TABLE UserSync (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, Data image);
CREATE TABLE SyncExchangeState (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, EntryId image, FolderId int NOT NULL DEFAULT 0,
    Folder nvarchar(255) NOT NULL DEFAULT '', State image);
CREATE TABLE SyncNotesUserState (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, State image);
CREATE TABLE SyncNotesDocumentState (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, UNID nvarchar(64), FolderId int NOT NULL DEFAULT 32767);
CREATE TABLE MbPimSync (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, GUID nvarchar(64), MessageUID nvarchar(255), PimType int NOT NULL DEFAULT 0,
    DeliveryStatus int NOT NULL DEFAULT 0);
CREATE TABLE MbCalendarSync (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, MessageUID nvarchar(255), BesRefId int NOT NULL DEFAULT 0,
    ParentRefID int NOT NULL DEFAULT 0);
CREATE TABLE MbFolderSync (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, Data image);
CREATE TABLE MbMailSync (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, Data image);
CREATE TABLE MbParm (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, AddressBookSubscribed nvarchar(255));
CREATE TABLE MbAddressLookup (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int, WorkEmail nvarchar(255), PIN nvarchar(16));

CREATE TABLE ITAdminQueue (Id INTEGER PRIMARY KEY AUTOINCREMENT, Priority int NOT NULL DEFAULT 0, GroupingNumber int NOT NULL DEFAULT 0,
    SequenceNumber int NOT NULL DEFAULT 0, UserConfigId int NOT NULL, DeviceType int, PIN nvarchar(16), Command int NOT NULL, CommandVersion int NOT NULL DEFAULT 0,
    Status int NOT NULL DEFAULT 0, StatusMessage nvarchar(255), TimeSent datetime, TimeReceived datetime, SRPTag int NOT NULL DEFAULT 0,
    ModifiedFlag int NOT NULL DEFAULT 0, Valid int NOT NULL DEFAULT 1, DeviceStatus int NOT NULL DEFAULT 0, GMETransactionId int NOT NULL DEFAULT 0,
    TransactionId int NOT NULL DEFAULT 0, PolicyData image, DeskTopData image, RawData image);
CREATE TABLE WorkQueue (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, Data image);

CREATE TABLE GlobalSettings (Id INTEGER PRIMARY KEY AUTOINCREMENT, Container nvarchar(255) NOT NULL, PolicyPublicKey image, PolicyPrivateKey image,
    ContentProtectionPublicKey image, ContentProtectionPrivateKey image, MDSPushMaxStoredMessages int NOT NULL DEFAULT 0);
CREATE TABLE ITPolicyKeyMapping (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, GlobalSettingsId int NOT NULL);

CREATE TABLE WLANBaseConfigSets (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name nvarchar(255) NOT NULL, Type int NOT NULL, DataBlob image);
CREATE TABLE WLANUserConfigSets (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, WLANBaseConfigSetsId int NOT NULL, Name nvarchar(255) NOT NULL,
    Type int NOT NULL, UserDataBlob image);

-- Lookups: IT policies, software configurations, groups, and the MVS PBX gateways and classes of service
CREATE TABLE ITPolicy (Id INTEGER PRIMARY KEY AUTOINCREMENT, PolicyName nvarchar(255) NOT NULL);
INSERT INTO ITPolicy (Id, PolicyName) VALUES (1, 'Default');
CREATE TABLE SWConfigs (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name nvarchar(255) NOT NULL);
CREATE TABLE UserGroups (Id INTEGER PRIMARY KEY AUTOINCREMENT, GroupName nvarchar(255) NOT NULL, GroupLocale nvarchar(10) NOT NULL DEFAULT 'en_US');
CREATE TABLE PBXGateways (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name nvarchar(255) NOT NULL);
CREATE TABLE ClassOfServices (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name nvarchar(255) NOT NULL);

-- BlackBerry Administration Service (5.0 and later)
CREATE TABLE BASUsers (UserId INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int, DisplayName nvarchar(255), EmailAddress nvarchar(255), LastLoginTime datetime,
    LoginPassword nvarchar(255), OrganizationId int NOT NULL DEFAULT 0, UserState int NOT NULL DEFAULT 0, FailedLoginCount int, ExternalDataSourceId int);
CREATE TABLE BASUserAuthenticators (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserId int NOT NULL, AuthenticatorTypeId int NOT NULL, AuthenticatorInstanceId int NOT NULL);
CREATE TABLE BASUserDeviceConfigurations (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserId int NOT NULL);
CREATE TABLE BASDevices (Id INTEGER PRIMARY KEY AUTOINCREMENT, ForceLoadDeferralsRemaining int, IsBackupRequiredNow int, AutoBackupFrequency int,
    IsAutoBackupExcludeMessage int, IsAutoBackupExcludePIMData int, IsAutoBackupEnabled int, IsAutoBackupConfigured int);
CREATE TABLE BASUserDeviceAttributes (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserId int NOT NULL, DeviceId int NOT NULL, UserDeviceConfigurationId int NOT NULL);
CREATE TABLE BASReferences (Id INTEGER PRIMARY KEY AUTOINCREMENT, OwnerReferenceId int NOT NULL, OwnerReferenceTypeId int NOT NULL, OwnerReferenceTypePlugInId int NOT NULL,
    ReferenceTypeId int NOT NULL, ReferenceTypePlugInId int NOT NULL, Sequence int NOT NULL DEFAULT 1, ReferenceId int NOT NULL);
CREATE TABLE BASServiceInstances (Id INTEGER PRIMARY KEY AUTOINCREMENT, ServiceInstanceId int NOT NULL, PlugInId int NOT NULL, Type int NOT NULL);
CREATE TABLE BASTraits (Id INTEGER PRIMARY KEY AUTOINCREMENT, PluginId int NOT NULL, TraitId int NOT NULL, PrimaryObjectId int NOT NULL, Value nvarchar(255));
CREATE TABLE BASWLANConfigurations (Id INTEGER PRIMARY KEY AUTOINCREMENT, isActive int NOT NULL, organizationId int NOT NULL, WLANConfigurationId int NOT NULL);
CREATE TABLE BASAssignments (Id INTEGER PRIMARY KEY AUTOINCREMENT, AssignedToId int NOT NULL, AssignedToTypeId int NOT NULL, AssignedObjectTypePlugInId int NOT NULL,
    AssignedObjectTypeId int NOT NULL, AssignedObjectId int NOT NULL);

-- What the stand-in serves as sys.configurations and as stored procedures (body: T-SQL with the @parameters)
CREATE TABLE sys_configurations (name nvarchar(35) PRIMARY KEY, value int NOT NULL);
INSERT INTO sys_configurations VALUES ('nested triggers', 1);
CREATE TABLE sys_procedures (name nvarchar(128) PRIMARY KEY, parameters nvarchar(4000) NOT NULL, body nvarchar(4000) NOT NULL);
INSERT INTO sys_procedures VALUES ('SyncConfigSetLocation', '@SyncConfigLocationId, @Server, @Path',
    'UPDATE SyncConfig SET Location = @Server || CASE WHEN @Path = '''' THEN '''' ELSE ''!!'' || @Path END WHERE Id = @SyncConfigLocationId');
