/*
 * Builds source and destination databases from SQL scripts for each case and runs the controller
 * through Domains, with execute false for a preview and true for a move. It then reads rows back
 * with Domains.Scalar to check what moved, what stayed and what was rolled back. SourceUser gives
 * a full source user with BAS and Exchange sync rows, and Mvs adds the SIP tables to a domain.
 * Manifest options are set by loading the file from Domains.Manifest, changing it and saving it
 * before the controller reads it. Two tests build UserMigrationHandler or UserDisableHandler by
 * reflection and call a single internal method on data made by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// Preview and migration through UmtController and TransporterModel, as the program runs them.
    /// </summary>
    public class MigrationTests
    {
        /// <summary>
        /// A source user of BES-SRC-01 with a BAS user and two Exchange sync rows
        /// </summary>
        private static string SourceUser(int id, string email)
        {
            return string.Format(
                "INSERT INTO UserConfig (Id, DisplayName, ServerConfigId, MailboxSMTPAddr, MailStoreDisplayName, MailboxDN, ServerDN, PIN, RoutingInfo, DeviceType," +
                "                        AgentId, CurrentKey, DeviceUserId, BASUserId)" +
                " VALUES ({0}, 'User {0}', 1, '{1}', 'User {0}', '/o=Example/cn={0}', '/o=Example/cn=mail01', '21000{0}', 'S11111111', 1, 1, X'0201', {0}, {0});" +
                "INSERT INTO UserStats (UserConfigId, Status) VALUES ({0}, 0);" +
                "INSERT INTO BASUsers (UserId, UserConfigId, DisplayName, EmailAddress) VALUES ({0}, {0}, 'User {0}', '{1}');" +
                "INSERT INTO SyncExchangeState (UserConfigId, EntryId) VALUES ({0}, X'01'), ({0}, X'02');", id, email);
        }

        [Fact]
        public void PreviewValidatesEachUser()
        {
            // p2 already has a UserConfig row in the destination, and p3 has no source row at all.
            using (SqlServerStandIn sql = new SqlServerStandIn(
                "BESSource", SourceUser(201, "p1@example.com") + SourceUser(202, "p2@example.com"),
                "BESDest", "INSERT INTO UserConfig (DisplayName, ServerConfigId, MailboxSMTPAddr) VALUES ('Already', 1, 'p2@example.com');"))
            {
                Dictionary<string, BlackBerryUser> users = Domains.Run(
                    Domains.Controller(sql, Domains.Manifest("p1@example.com", "p2@example.com", "p3@example.com")), false);

                // Only p1 passes; each failing user gets its own reason in StateDetails.
                Assert.Equal(BlackBerryUserStatus.ValidationCompleteSuccess, users["p1@example.com"].State);
                Assert.Equal(BlackBerryUserStatus.ValidationFailed, users["p2@example.com"].State);
                Assert.Contains("already exists in destination", users["p2@example.com"].StateDetails);
                Assert.Equal(BlackBerryUserStatus.ValidationFailed, users["p3@example.com"].State);
                Assert.Contains("not found in source", users["p3@example.com"].StateDetails);
                // A preview leaves the source row of p1 in place.
                Assert.Equal(1, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM UserConfig WHERE Id = 201"));
            }
        }

        [Fact]
        public void MigrationMovesTheUserAndItsRows()
        {
            // Only the source gets a script here; the destination is left as SqlServerStandIn
            // builds it.
            using (SqlServerStandIn sql = new SqlServerStandIn("BESSource", SourceUser(301, "m1@example.com")))
            {
                Dictionary<string, BlackBerryUser> users = Domains.Run(Domains.Controller(sql, Domains.Manifest("m1@example.com")), true);

                Assert.True(users["m1@example.com"].Complete, users["m1@example.com"].StateDetails);
                // Both the source UserConfig row and its sync rows are removed after a completed
                // move.
                Assert.Equal(0, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM UserConfig WHERE Id = 301"));
                Assert.Equal(0, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM SyncExchangeState WHERE UserConfigId = 301"));
                // The destination gives the user a new Id, which the following queries use instead
                // of 301.
                object id = Domains.Scalar(sql, "BESDest", "SELECT Id FROM UserConfig WHERE MailboxSMTPAddr = 'm1@example.com'");
                Assert.NotNull(id);
                // Both Exchange sync rows are carried over. Six SyncConfig rows exist for the new
                // Id, although SourceUser inserts none.
                Assert.Equal(2, Domains.Scalar(sql, "BESDest", "SELECT COUNT(1) FROM SyncExchangeState WHERE UserConfigId = " + id));
                Assert.Equal(6, Domains.Scalar(sql, "BESDest", "SELECT COUNT(1) FROM SyncConfig WHERE UserConfigId = " + id));
                // The BASUsers row is pointed at the new destination Id.
                Assert.Equal(id, Domains.Scalar(sql, "BESDest", "SELECT UserConfigId FROM BASUsers WHERE EmailAddress = 'm1@example.com'"));
            }
        }

        [Fact]
        public void FailureInsideTheTransactionRollsBackAndEnablesTheSourceUser()
        {
            // The trigger aborts the first insert into SyncExchangeState in the destination, after
            // the UserConfig insert in the same move.
            using (SqlServerStandIn sql = new SqlServerStandIn(
                "BESSource", SourceUser(401, "r1@example.com"),
                "BESDest", "CREATE TRIGGER FailSync BEFORE INSERT ON SyncExchangeState BEGIN SELECT RAISE(ABORT, 'disk full'); END;"))
            {
                Dictionary<string, BlackBerryUser> users = Domains.Run(Domains.Controller(sql, Domains.Manifest("r1@example.com")), true);

                Assert.False(users["r1@example.com"].Complete);
                // The UserConfig and BASUsers rows written before the failing insert are gone, so
                // they were rolled back with it.
                Assert.Equal(0, Domains.Scalar(sql, "BESDest", "SELECT COUNT(1) FROM UserConfig WHERE MailboxSMTPAddr = 'r1@example.com'"));
                Assert.Equal(0, Domains.Scalar(sql, "BESDest", "SELECT COUNT(1) FROM BASUsers WHERE EmailAddress = 'r1@example.com'"));
                // AgentId is back to SourceUser's value of 1, and both source sync rows are still
                // there.
                Assert.Equal(1, Domains.Scalar(sql, "BESSource", "SELECT AgentId FROM UserConfig WHERE Id = 401"));
                Assert.Equal(2, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM SyncExchangeState WHERE UserConfigId = 401"));
            }
        }
    
        [Fact]
        public void BulkMigrationMovesEveryUserOfTheSourceServer()
        {
            // No source script is given and the manifest lists no users, so the bulk option alone
            // picks up the three users of BES-SRC-01 that the database already holds.
            using (SqlServerStandIn sql = new SqlServerStandIn(
                "BESDest", Domains.SecondDestinationServer))
            {
                string path = Domains.Manifest();
                ManifestModel manifest = new ManifestModel();
                manifest.Load(path, Domains.Xsd);
                manifest.SetBulkOption(true);
                // The destination default is changed to BES-DST-02, which
                // Domains.SecondDestinationServer creates with ServerConfig Id 2.
                manifest.SetDestDefaults("BES-DST-02", "", "", "", "", "");
                manifest.Save();

                Dictionary<string, BlackBerryUser> users = Domains.Run(Domains.Controller(sql, path), true);

                Assert.Equal(new[] { "alice@example.com", "bob@example.com", "carol@example.com" }, users.Keys.OrderBy(k => k));
                Assert.All(users.Values, user => Assert.True(user.Complete, user.StateDetails));
                // After a bulk move the three source rows are kept with AgentId 999, unlike the
                // single move above where the source row is deleted.
                Assert.Equal(3, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM UserConfig WHERE AgentId = 999"));
                // All three users land on ServerConfig Id 2, that is BES-DST-02.
                Assert.Equal(3, Domains.Scalar(sql, "BESDest", "SELECT COUNT(1) FROM UserConfig WHERE ServerConfigId = 2"));
            }
        }
    
        [Fact]
        public void AbortEndsTheRunBeforeEveryUserIsMoved()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn("BESSource", SourceUser(601, "a1@example.com") + SourceUser(602, "a2@example.com")))
            {
                UmtController controller = Domains.Controller(sql, Domains.Manifest("a1@example.com", "a2@example.com"));
                // With at most one move per server at a time, a stop requested right after Start
                // catches the run with one user still waiting.
                PropertiesModel.Instance.Set("maxMovesPerServer", "1");
                Assert.True(controller.Initialize());
                Assert.True(controller.Start(true));
                // A soft stop is asked for while the run is under way; Join then waits for the run
                // to end.
                controller.TransporterModel.Stop(ShutdownType.Soft);
                controller.Join();

                Assert.True(controller.TransporterModel.Abort);
                Assert.True(controller.TransporterModel.ExecuteComplete);
                // A count of 1 means exactly one of the two users left the source before the run
                // ended.
                Assert.Equal(1, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM UserConfig WHERE Id IN (601, 602)"));
            }
        }

        /// <summary>
        /// The MVS tables of a domain
        /// </summary>
        internal const string Mvs = "CREATE TABLE SIPUsers (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL, SIPPbxId int, SIPClassOfServiceId int);" +
                                    "CREATE TABLE SIPUserCallFilteringLists (Id INTEGER PRIMARY KEY AUTOINCREMENT, SIPUserId int NOT NULL, Number nvarchar(50), DisplayOrder int);";

        [Fact]
        public void MvsUserMovesWithItsPbxGatewayAndClassOfService()
        {
            // Both domains get the SIP tables. Only v1 has a SIP row, pointing at source PBX 1 and
            // class of service 1 with one call-filtering number. The destination holds PBX-East as
            // 7 and Standard Voice as 8.
            using (SqlServerStandIn sql = new SqlServerStandIn(
                "BESSource", Mvs + SourceUser(701, "v1@example.com") + SourceUser(702, "v2@example.com") +
                             "INSERT INTO SIPUsers (Id, UserConfigId, SIPPbxId, SIPClassOfServiceId) VALUES (5, 701, 1, 1);" +
                             "INSERT INTO SIPUserCallFilteringLists (SIPUserId, Number, DisplayOrder) VALUES (5, '5550100', 1);",
                "BESDest", Mvs + "INSERT INTO PBXGateways (Id, Name) VALUES (7, 'PBX-East'); INSERT INTO ClassOfServices (Id, Name) VALUES (8, 'Standard Voice');"))
            {
                string path = Domains.Manifest();
                ManifestModel manifest = new ManifestModel();
                manifest.Load(path, Domains.Xsd);
                manifest.SetMigrateMvsOption(true);
                System.Data.DataTable users = manifest.GetUserDataTable(null);
                // The last two columns name the destination PBX gateway and class of service by
                // name and not by Id.
                users.Rows.Add("v1@example.com", "", "BES-SRC-01", "BES-DST-01", "", "", "", "PBX-East", "Standard Voice");
                users.Rows.Add("v2@example.com", "", "BES-SRC-01", "BES-DST-01", "", "", "", "PBX-East", "Standard Voice");
                manifest.UpdateUsersFromDataGrid(users);
                manifest.Save();

                Dictionary<string, BlackBerryUser> moved = Domains.Run(Domains.Controller(sql, path), true);

                Assert.True(moved["v1@example.com"].Complete, moved["v1@example.com"].StateDetails);
                // v2 has no SIP row and still completes.
                Assert.True(moved["v2@example.com"].Complete, moved["v2@example.com"].StateDetails);
                object id = Domains.Scalar(sql, "BESDest", "SELECT Id FROM UserConfig WHERE MailboxSMTPAddr = 'v1@example.com'");
                // The moved SIP row takes the destination Ids 7 and 8, looked up by the names in
                // the manifest, and not the source's 1.
                Assert.Equal(7, Domains.Scalar(sql, "BESDest", "SELECT SIPPbxId FROM SIPUsers WHERE UserConfigId = " + id));
                Assert.Equal(8, Domains.Scalar(sql, "BESDest", "SELECT SIPClassOfServiceId FROM SIPUsers WHERE UserConfigId = " + id));
                // The call-filtering row follows the new SIPUsers Id, so the join through SIPUsers
                // still finds it.
                Assert.Equal("5550100", Domains.Scalar(sql, "BESDest",
                    "SELECT l.Number FROM SIPUserCallFilteringLists l JOIN SIPUsers u ON l.SIPUserId = u.Id WHERE u.UserConfigId = " + id));
            }
        }

        [Fact]
        public void MvsTimesOfEachSipRowAndRetriedSyncDataAreConvertedOnce()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn("BESSource", Mvs))
            {
                // The handler is built directly, so the source database singleton has to be
                // initialized by hand first.
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                object handler = Domains.NewInternal("UserMigrationHandler", 1, SourceDatabase.Instance, DestinationDatabase.Instance);
                System.Data.DataTable sip = new System.Data.DataTable("SIPUsers");
                // One start and one end column for each weekday, fourteen in total, in the order
                // the rows below fill them.
                foreach (string day in new[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" })
                {
                    sip.Columns.Add(day + "StartTime", typeof(int));
                    sip.Columns.Add(day + "EndTime", typeof(int));
                }
                sip.Rows.Add(480, 1020, 480, 1020, 480, 1020, 480, 1020, 480, 1020, 480, 1020, 480, 1020);
                sip.Rows.Add(540, 1080, 540, 1080, 540, 1080, 540, 1080, 540, 1080, 540, 1080, 540, 1080);

                // The table is changed in place: the first row's 480 becomes 800 and the second
                // row's 1080 becomes 1800, so every row is converted and not only the first.
                Domains.CallInternal(handler, "UpdateMvsUserTables", sip);
                Assert.Equal(800, sip.Rows[0]["SundayStartTime"]);
                Assert.Equal(1800, sip.Rows[1]["SaturdayEndTime"]);

                // A migration retried after a deadlock adds the user's sync data a second time
                BlackBerryUser user = BlackBerryUser.NewUser("retry@example.com");
                user.SrcPimSyncData = new System.Data.DataSet();
                // The SyncRecordState table has its four columns but no rows.
                user.SrcPimSyncData.Tables.Add("SyncRecordState").Columns.AddRange(new[] { new System.Data.DataColumn("UserConfigID"),
                    new System.Data.DataColumn("SyncDbTypeID"), new System.Data.DataColumn("SyncDataSourceID"), new System.Data.DataColumn("Guid") });
                Domains.CallInternal(handler, "AddPIMSyncData", user, null);
                // The test has no assert after the second call; it passes only if adding the same
                // user's sync data again does not throw.
                Domains.CallInternal(handler, "AddPIMSyncData", user, null);
            }
        }

        [Fact]
        public void DisablesOnOneNotesAgentAreSpacedByTheWaitTime()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                // The wait between disables is set straight on the private field, as 60 seconds.
                object handler = Domains.NewInternal("UserDisableHandler", 1, SourceDatabase.Instance);
                handler.GetType().GetField("disableUserWaitTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(handler, 60);
                List<object> waits = new List<object>();
                // Three Notes users of version 4.1.5 on the same source server ask for their wait
                // in turn.
                foreach (string email in new[] { "n1@example.com", "n2@example.com", "n3@example.com" })
                {
                    BlackBerryUser user = BlackBerryUser.NewUser(email);
                    user.MailStoreType = MailStoreType.Notes;
                    user.SrcServerVersion = new Version(4, 1, 5);
                    user.SrcServiceName = "BES-SRC-01";
                    waits.Add(Domains.CallInternal(handler, "GetThrottleWaitTime", user));
                }

                // the third user waits for the second one's disable, which itself waits a minute
                Assert.Equal(new object[] { 0, 60 }, waits.Take(2));
                // The range leaves a second for time passing between the calls while the third
                // user waits two steps of 60.
                Assert.InRange((int)waits[2], 119, 120);
            }
        }

        [Fact]
        public void WlanOptionMovesTheUsersWlanConfigurations()
        {
            // The source holds one base WLAN set named Office and a user set for 801 that refers
            // to it.
            using (SqlServerStandIn sql = new SqlServerStandIn(
                "BESSource", SourceUser(801, "w1@example.com") +
                             "INSERT INTO WLANBaseConfigSets (Id, Name, Type, DataBlob) VALUES (1, 'Office', 1, X'AA');" +
                             "INSERT INTO WLANUserConfigSets (UserConfigId, WLANBaseConfigSetsId, Name, Type, UserDataBlob) VALUES (801, 1, 'Office', 1, X'BB');"))
            {
                string path = Domains.Manifest("w1@example.com");
                ManifestModel manifest = new ManifestModel();
                manifest.Load(path, Domains.Xsd);
                manifest.SetMigrateWlanOption(true);
                manifest.Save();

                Dictionary<string, BlackBerryUser> moved = Domains.Run(Domains.Controller(sql, path), true);

                Assert.True(moved["w1@example.com"].Complete, moved["w1@example.com"].StateDetails);
                object id = Domains.Scalar(sql, "BESDest", "SELECT Id FROM UserConfig WHERE MailboxSMTPAddr = 'w1@example.com'");
                // The base set is recreated in the destination with the same name and data, and
                // gets its own Id there.
                object baseId = Domains.Scalar(sql, "BESDest", "SELECT Id FROM WLANBaseConfigSets WHERE Name = 'Office' AND DataBlob = X'AA'");
                Assert.NotNull(baseId);
                // The user set is repointed at the destination's base set Id.
                Assert.Equal(baseId, Domains.Scalar(sql, "BESDest", "SELECT WLANBaseConfigSetsId FROM WLANUserConfigSets WHERE UserConfigId = " + id));
                // Exactly one BAS WLAN configuration row refers to the new base set.
                Assert.Equal(1, Domains.Scalar(sql, "BESDest", "SELECT COUNT(1) FROM BASWLANConfigurations WHERE WLANConfigurationId = " + baseId));
            }
        }

        [Fact]
        public void OptionsMoveAUserWithWarningsInTurboModeAndTriggerASlowSync()
        {
            // Status 5 replaces SourceUser's 0, and two SyncUserState rows of types 2 and 1 both
            // hold state 7.
            using (SqlServerStandIn sql = new SqlServerStandIn(
                "BESSource", SourceUser(901, "o1@example.com") + "UPDATE UserStats SET Status = 5 WHERE UserConfigId = 901;" +
                             "INSERT INTO SyncUserState (UserConfigId, SyncUserStateTypeId, State) VALUES (901, 2, 7), (901, 1, 7);"))
            {
                string path = Domains.Manifest("o1@example.com");
                ManifestModel manifest = new ManifestModel();
                manifest.Load(path, Domains.Xsd);
                manifest.SetIgnoreWarningsOption(true);
                manifest.SetTurboOption(true);
                manifest.SetTriggerSlowSyncOption(true);
                manifest.Save();

                Dictionary<string, BlackBerryUser> moved = Domains.Run(Domains.Controller(sql, path), true);

                // The user is reported with warnings but still moved, because the ignore-warnings
                // option is on.
                Assert.Equal(ValidationState.Warnings, moved["o1@example.com"].ValidationState);
                Assert.True(moved["o1@example.com"].Complete, moved["o1@example.com"].StateDetails);
                object id = Domains.Scalar(sql, "BESDest", "SELECT Id FROM UserConfig WHERE MailboxSMTPAddr = 'o1@example.com'");
                // With the slow-sync option, the type 2 row arrives as 107 while the type 1 row
                // keeps 7.
                Assert.Equal(107, Domains.Scalar(sql, "BESDest", "SELECT State FROM SyncUserState WHERE SyncUserStateTypeId = 2 AND UserConfigId = " + id));
                Assert.Equal(7, Domains.Scalar(sql, "BESDest", "SELECT State FROM SyncUserState WHERE SyncUserStateTypeId = 1 AND UserConfigId = " + id));
                // No ITAdminQueue rows are written for the new user with these options.
                Assert.Equal(0, Domains.Scalar(sql, "BESDest", "SELECT COUNT(1) FROM ITAdminQueue WHERE UserConfigId = " + id));
            }
        }
    }
}
