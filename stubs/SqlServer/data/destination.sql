-- Example destination domain: one Exchange BES 5.0.1 server, its BAS, and what users are assigned
INSERT INTO ServerConfig (Id, ServiceName, MailStoreType, BESVersion, SRPid, MachineName) VALUES (1, 'BES-DST-01', 0, '5.0.1.30', 'S22222222', 'dstbes01');
INSERT INTO ServerCapabilities (ServerConfigId, Capability) VALUES (1, 'Base');
INSERT INTO GlobalSettings (Container, PolicyPublicKey, PolicyPrivateKey) VALUES ('Site', X'0506', X'0708');
INSERT INTO ITPolicy (PolicyName) VALUES ('Executives');
INSERT INTO SWConfigs (Name) VALUES ('Standard');
INSERT INTO UserGroups (GroupName) VALUES ('Sales');
INSERT INTO BASServiceInstances (ServiceInstanceId, PlugInId, Type) VALUES (1, 0, 0);
INSERT INTO BASTraits (PluginId, TraitId, PrimaryObjectId, Value) VALUES (0, 18, 1, 'localhost');
INSERT INTO BASReferences (OwnerReferenceId, OwnerReferenceTypeId, OwnerReferenceTypePlugInId, ReferenceTypeId, ReferenceTypePlugInId, Sequence, ReferenceId)
VALUES (900, 1, 0, 2, 1, 1, 1);
INSERT INTO sqlite_sequence (name, seq) VALUES ('UserConfig', 1000);
