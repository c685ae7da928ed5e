/*
 * Sets up Notes mail on both servers, then runs moves to check how each user's BlackBerry state
 * database follows the SQL move. The constructor gets a data folder from NotesTests.Install. Under
 * it, it creates a BlackBerryProfiles.nsf folder for each server and a state database on
 * BES-SRC-01 for alice alone. One test moves alice and bob and checks the replica and bob's
 * failure. The other makes the destination insert fail and checks that the replica is removed
 * while the source copy stays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// Users of Notes BES servers: their BlackBerry state database is checked in Domino before the
    /// move and replicated to the destination server with it.
    /// </summary>
    public sealed class DominoTests : IDisposable
    {
        internal const string Notes = "UPDATE ServerConfig SET MailStoreType = 1;" +
            "UPDATE UserConfig SET MailStoreDisplayName = 'BlackBerry\\' || substr(MailboxSMTPAddr, 1, instr(MailboxSMTPAddr, '@') - 1) || '.nsf';";
        private readonly string data;

        public DominoTests()
        {
            data = NotesTests.Install();
            foreach (string server in new[] { "BES-SRC-01", "BES-DST-01" })
            {
                // Every server gets a bes\BlackBerryProfiles.nsf folder, created as a folder and
                // not as a file.
                Directory.CreateDirectory(Path.Combine(data, server, "bes", "BlackBerryProfiles.nsf"));
            }
            // Only alice gets a state database, with a single note file, so bob has nothing to
            // verify on the source.
            Directory.CreateDirectory(Path.Combine(data, "BES-SRC-01", "BlackBerry", "alice.nsf"));
            File.WriteAllText(Path.Combine(data, "BES-SRC-01", "BlackBerry", "alice.nsf", "1A.note"), "Form=State");
            // Checking detection right after setup makes every test stop here if the program does
            // not find Notes.
            Assert.True(UmtController.CheckForNotes());
        }

        public void Dispose()
        {
            // Clears the Path value under NotesTests.NotesKey to an empty string after each test.
            Registry.SetValue(NotesTests.NotesKey, "Path", "");
        }

        [Fact]
        public void StateDatabaseIsReplicatedWithTheMove()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn("BESSource", Notes, "BESDest", Notes))
            {
                string path = Domains.Manifest("alice@example.com", "bob@example.com");
                ManifestModel manifest = new ManifestModel();
                manifest.Load(path, Domains.Xsd);
                // The turbo option is saved back into the file before the controller loads it.
                manifest.SetTurboOption(true);
                manifest.Save();

                Dictionary<string, BlackBerryUser> users = Domains.Run(Domains.Controller(sql, path, "/dominopassword=secret"), true);

                Assert.True(users["alice@example.com"].Complete, users["alice@example.com"].StateDetails);
                Assert.True(File.Exists(Path.Combine(data, "BES-DST-01", "BlackBerry", "alice.nsf", "1A.note")));
                Assert.False(users["bob@example.com"].Complete);
                // With no state database under BES-SRC-01 for bob, his move ends with this detail
                // while alice's completes.
                Assert.Contains("Unable to verify Source BBSD", users["bob@example.com"].StateDetails);
            }
        }

        [Fact]
        public void RollbackRemovesTheReplica()
        {
            // The destination trigger aborts every insert into UserConfig, so alice's move fails.
            using (SqlServerStandIn sql = new SqlServerStandIn("BESSource", Notes,
                "BESDest", Notes + "CREATE TRIGGER FailMove BEFORE INSERT ON UserConfig BEGIN SELECT RAISE(ABORT, 'disk full'); END;"))
            {
                Dictionary<string, BlackBerryUser> users = Domains.Run(Domains.Controller(sql, Domains.Manifest("alice@example.com"), "/dominopassword=secret"), true);

                Assert.False(users["alice@example.com"].Complete);
                // The replica folder is gone, while the source note is kept untouched.
                Assert.False(Directory.Exists(Path.Combine(data, "BES-DST-01", "BlackBerry", "alice.nsf")));
                Assert.True(File.Exists(Path.Combine(data, "BES-SRC-01", "BlackBerry", "alice.nsf", "1A.note")));
            }
        }
    }
}
