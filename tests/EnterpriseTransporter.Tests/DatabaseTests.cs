/*
 * Tests the database layer behind SourceDatabase and DestinationDatabase, whose Instance objects
 * Initialize points at a connection string. Each test opens a new SqlServerStandIn, which can
 * first run extra SQL on one domain, initializes the instance it needs and checks what it reports.
 * The checks cover schema facts, capability flags read from the schema, tables cached until a
 * reload is asked for, user deletes, and policy key lookups.
 */
using System;
using System.Data;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// BesDatabase: what UmtController.Initialize reads of the two domains, and the rules behind it.
    /// </summary>
    public class DatabaseTests
    {
        [Fact]
        public void InitializeReadsBothDomainsThroughTheController()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                UmtController controller = Domains.Controller(sql, Domains.Manifest("alice@example.com"));
                // Initialize on the controller initializes both database instances from the
                // manifest, and the asserts below read them directly.
                Assert.True(controller.Initialize());

                Assert.Equal(new Version(5, 0, 1), DestinationDatabase.Instance.SchemaVersion);
                Assert.Equal("BESDest", DestinationDatabase.Instance.SchemaName);
                Assert.True(SourceDatabase.Instance.HasBasInstalled);
                Assert.False(SourceDatabase.Instance.IsDomino());
                // Three users are in BESSource; false returns the table without asking for a
                // reload.
                Assert.Equal(3, SourceDatabase.Instance.GetUsers(false).Rows.Count);
                Assert.Equal("BES-DST-01", DestinationDatabase.Instance.GetServers(false).Rows[0]["ServiceName"]);
                Assert.Equal(1, DestinationDatabase.Instance.GetITPolicies(false).Select("PolicyName = 'Executives'").Length);
                Assert.Equal(1, DestinationDatabase.Instance.GetSWConfigurations(false).Rows.Count);
                Assert.Equal(1, DestinationDatabase.Instance.GetGroups(false).Rows.Count);
            }
        }

        [Fact]
        public void InitializeReportsADatabaseThatIsNotThere()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                // A missing catalog fails with an InitError that names it; a closed port fails
                // too, with a message whose text is not checked.
                Assert.False(DestinationDatabase.Instance.Initialize(sql.ConnectionString("NoSuchDomain")));
                Assert.Contains("NoSuchDomain", DestinationDatabase.Instance.InitError);
                // Connect Timeout=2 keeps the failed attempt on port 1 to about two seconds.
                Assert.False(DestinationDatabase.Instance.Initialize("Data Source=127.0.0.1,1;Initial Catalog=BESDest;User ID=sa;Password=sa;Connect Timeout=2"));
                Assert.NotNull(DestinationDatabase.Instance.InitError);
            }
        }

        [Fact]
        public void CapabilitiesFollowTheSchema()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn(
                "BESDest", "DROP TABLE BASUsers; ALTER TABLE UserConfig DROP COLUMN DeviceUserId; DROP TABLE ITPolicyKeyMapping;" +
                           "CREATE TABLE SIPUsers (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserConfigId int NOT NULL);" +
                           "INSERT INTO ServerConfig (ServiceName, BESVersion) VALUES ('BES-OLD', '4.1.6.17');" +
                           "UPDATE sys_configurations SET value = 0 WHERE name = 'nested triggers';"))
            {
                Assert.True(DestinationDatabase.Instance.Initialize(sql.ConnectionString("BESDest")));
                Assert.False(DestinationDatabase.Instance.HasBasInstalled);
                Assert.False(DestinationDatabase.Instance.HasDeviceUserIdColumn);
                Assert.False(DestinationDatabase.Instance.HasPolicyKeyMappingTable);
                // Dropping BASUsers leaves HasBasUserIdColumn true, so that flag does not depend
                // on the table.
                Assert.True(DestinationDatabase.Instance.HasBasUserIdColumn);
                Assert.Equal(MvsVersion.Tahoe, DestinationDatabase.Instance.MvsVersion);
                Assert.True(DestinationDatabase.Instance.NestedTriggersDisabled);
                Assert.False(DestinationDatabase.Instance.AllServersSupportDeviceUserId());
                Assert.Equal(new Version(5, 0, 1), DestinationDatabase.Instance.SchemaVersion);

                // The source domain is left unchanged, so it gives the opposite answers for
                // comparison.
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                Assert.True(SourceDatabase.Instance.AllServersSupportDeviceUserId());
                Assert.False(SourceDatabase.Instance.NestedTriggersDisabled);
                Assert.Equal(MvsVersion.NotInstalled, SourceDatabase.Instance.MvsVersion);
            }
        }

        [Fact]
        public void CachedTablesAreReadAgainOnlyOnReload()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                // The first call fills the cache; the insert below goes straight to the database
                // behind it.
                DataTable users = SourceDatabase.Instance.GetUsers(false);
                Domains.Scalar(sql, "BESSource", "INSERT INTO UserConfig (DisplayName, ServerConfigId, MailboxSMTPAddr) VALUES ('Dan', 1, 'dan@example.com')");
                // Still 3, because false hands back the cached rows; true on the next line reads
                // again and finds Dan as the fourth.
                Assert.Equal(3, SourceDatabase.Instance.GetUsers(false).Rows.Count);
                Assert.Equal(4, SourceDatabase.Instance.GetUsers(true).Rows.Count);
                // CheckForUser finds the address added after Initialize.
                Assert.True(SourceDatabase.Instance.CheckForUser(BlackBerryUser.NewUser("dan@example.com")));
            }
        }

        [Fact]
        public void DeletesRemoveTheUserAndItsRows()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));

                // DeleteBasEnabledUser takes the BAS user id 501 with the e-mail; the checks show
                // it removes UserConfig row 101 and its SyncConfig, SyncExchangeState and BASUsers
                // rows.
                Assert.True(SourceDatabase.Instance.DeleteBasEnabledUser(501, "alice@example.com"));
                Assert.Equal(0, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM UserConfig WHERE Id = 101"));
                Assert.Equal(0, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM SyncConfig WHERE UserConfigId = 101"));
                Assert.Equal(0, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM SyncExchangeState WHERE UserConfigId = 101"));
                Assert.Equal(0, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM BASUsers WHERE UserId = 501"));
                // Three users before, two after: only row 101 went.
                Assert.Equal(2, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM UserConfig"));

                Assert.True(SourceDatabase.Instance.DeleteLegacyUser(102, "bob@example.com"));
                Assert.Equal(0, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM UserStats WHERE UserConfigId = 102"));
                // A second delete of 102 returns false, and the count stays at one.
                Assert.False(SourceDatabase.Instance.DeleteLegacyUser(102, "bob@example.com"));
                Assert.Equal(1, Domains.Scalar(sql, "BESSource", "SELECT COUNT(1) FROM UserConfig"));
            }
        }

        [Fact]
        public void PolicyKeysAreFoundByTheirPair()
        {
            // Maps user 101 to global settings row 1, so the per-user lookup has an entry to find.
            using (SqlServerStandIn sql = new SqlServerStandIn("BESSource", "INSERT INTO ITPolicyKeyMapping (UserConfigId, GlobalSettingsId) VALUES (101, 1);"))
            {
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                // A matching pair gives settings id 1; changing one byte of the second key gives
                // 0, the answer for no match.
                Assert.Equal(1, SourceDatabase.Instance.GetGlobalSettingsId(new byte[] { 1, 2 }, new byte[] { 3, 4 }));
                Assert.Equal(0, SourceDatabase.Instance.GetGlobalSettingsId(new byte[] { 1, 2 }, new byte[] { 3, 5 }));
                Assert.Equal(1, SourceDatabase.Instance.GetPolicyKeyMappingEntry(101, "alice@example.com"));
                // User 102 has no mapping, which also comes back as 0 and not an error.
                Assert.Equal(0, SourceDatabase.Instance.GetPolicyKeyMappingEntry(102, "bob@example.com"));
            }
        }
    }
}
