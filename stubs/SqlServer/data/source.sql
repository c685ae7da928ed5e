-- Example source domain: one Exchange BES 5.0.1 server with three users
INSERT INTO ServerConfig (Id, ServiceName, MailStoreType, BESVersion, SRPid, MachineName) VALUES (1, 'BES-SRC-01', 0, '5.0.1.30', 'S11111111', 'srcbes01');
INSERT INTO ServerCapabilities (ServerConfigId, Capability) VALUES (1, 'Base');
INSERT INTO GlobalSettings (Container, PolicyPublicKey, PolicyPrivateKey) VALUES ('Site', X'0102', X'0304');
INSERT INTO SWConfigs (Name) VALUES ('Standard');
INSERT INTO UserGroups (GroupName) VALUES ('Sales');
INSERT INTO UserConfig (Id, DisplayName, ServerConfigId, MailboxSMTPAddr, MailStoreDisplayName, MailboxDN, ServerDN, PIN, RoutingInfo, DeviceType, AgentId, CurrentKey)
VALUES (101, 'Alice Able', 1, 'alice@example.com', 'Alice Able', '/o=Example/cn=alice', '/o=Example/cn=mail01', '2100000A', 'S11111111', 1, 1, X'0201'),
       (102, 'Bob Baker', 1, 'bob@example.com', 'Bob Baker', '/o=Example/cn=bob', '/o=Example/cn=mail01', '2100000B', 'S11111111', 1, 1, X'0201'),
       (103, 'Carol Cole', 1, 'carol@example.com', 'Carol Cole', '/o=Example/cn=carol', '/o=Example/cn=mail01', '2100000C', 'S11111111', 1, 1, X'0201');
INSERT INTO UserStats (UserConfigId, Status) VALUES (101, 0), (102, 0), (103, 0);
UPDATE UserConfig SET DeviceUserId = Id, BASUserId = Id + 400;
INSERT INTO BASUsers (UserId, UserConfigId, DisplayName, EmailAddress) VALUES (501, 101, 'Alice Able', 'alice@example.com'),
       (502, 102, 'Bob Baker', 'bob@example.com'), (503, 103, 'Carol Cole', 'carol@example.com');
INSERT INTO SyncDeviceMgmtSummary (UserConfigId, AppsVer) VALUES (101, '5.0.0.100'), (102, '5.0.0.100'), (103, '5.0.0.100');
INSERT INTO SyncDeviceMgmt (UserConfigId, TableId, Data) VALUES (101, 3, X'AA'), (101, 8, X'BB');
INSERT INTO SyncExchangeState (UserConfigId, EntryId, FolderId, Folder) VALUES (101, X'0001', 0, ''), (101, X'0002', 0, '');
INSERT INTO SyncRecordState (UserConfigId, SyncDataSourceId, SyncDbTypeId, Guid, UID, TableId) VALUES (101, 10827, 28675, 1, 1, 0);
