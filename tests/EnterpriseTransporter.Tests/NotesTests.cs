/*
 * Tests the Notes class against a Notes install and two servers built on disk. The constructor
 * calls Install to write the install folder and registry Path value, then writes note files for
 * server SRV1 and leaves SRV2 empty. It also configures one user and resets the shared
 * PropertiesModel settings. xUnit builds a new instance for each test, so every test gets its own
 * folders. Dispose blanks the registry value afterwards.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// The project's Notes class against the Lotus Domino stand-in: a Notes install found through
    /// the registry, an ID file, and two Domino servers in the data folder.
    /// </summary>
    public sealed class NotesTests : IDisposable
    {
        public const string NotesKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Lotus\Notes";
        /// <summary>
        /// Data folder returned by Install; Document resolves its paths against it, so it must be
        /// set before any Document call.
        /// </summary>
        private readonly string data;
        private readonly BlackBerryUser user;

        public NotesTests()
        {
            data = Install();
            // A StateDBsToDelete document whose del_StateDBName equals the MailStoreDisplayName
            // set below; StateDatabaseMarkedForDeletionIsFoundAndCleared finds this mark on SRV1.
            Document("SRV1/bes/BlackBerryProfiles.nsf/1A.note", "Form=StateDBsToDelete", @"del_StateDBName=BlackBerry\alice.nsf");
            Document("SRV1/BlackBerry/alice.nsf/2B.note", "Form=State");
            // SRV2 exists but holds nothing, so destination lookups report DBDoesNotExist while
            // CreateReplica still has a target folder.
            Directory.CreateDirectory(Path.Combine(data, "SRV2"));

            user = BlackBerryUser.NewUser("alice@example.com");
            user.SrcServiceName = "SRV1";
            user.DestServiceName = "SRV2";
            user.MailStoreDisplayName = @"BlackBerry\alice.nsf";
            // PropertiesModel.Instance is shared by every test, so each constructor removes
            // dominoId and restores the password written into the ID file; without this, the wrong
            // password set in SessionNeedsTheIdPassword would carry over.
            PropertiesModel.Instance.Remove("dominoId");
            PropertiesModel.Instance.Set("dominoPassword", "secret");
            // Fails setup at once if the install just registered is not found, rather than failing
            // inside each test.
            Assert.True(UmtController.CheckForNotes());
        }

        /// <summary>
        /// A Notes install with an ID file whose password is "secret"; returns its data folder
        /// </summary>
        public static string Install()
        {
            // The install folder gets an empty nnotes.dll, plus a notes.ini whose Directory and
            // KeyFileName lines point at the data folder and user.id.
            string install = SqlServerStandIn.TempFolder();
            string data = Path.Combine(install, "Data");
            File.WriteAllText(Path.Combine(install, "nnotes.dll"), "");
            File.WriteAllLines(Path.Combine(install, "notes.ini"), new[] { "[Notes]", "Directory=" + data, "KeyFileName=user.id" });
            Directory.CreateDirectory(data);
            File.WriteAllLines(Path.Combine(data, "user.id"), new[] { "UserName=BES Admin/Example", "Password=secret" });
            // The registry value outlives the process, so every caller must blank it again:
            // Dispose here, and a finally block in ProgramTests.
            Registry.SetValue(NotesKey, "Path", install);
            return data;
        }

        /// <summary>
        /// Writes each item as one line of a file under the data folder, creating the parent
        /// folders so a database path like SRV1/BlackBerry/alice.nsf becomes nested folders.
        /// </summary>
        private void Document(string path, params string[] items)
        {
            string file = Path.Combine(data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, items);
        }

        public void Dispose()
        {
            Registry.SetValue(NotesKey, "Path", "");
        }

        [Fact]
        public void SessionNeedsTheIdPassword()
        {
            // The same call returns a session, then null once the password changes, so it is
            // checked against the ID file on each call.
            Assert.NotNull(Notes.InitNotesSession());
            PropertiesModel.Instance.Set("dominoPassword", "wrong");
            Assert.Null(Notes.InitNotesSession());
        }

        [Fact]
        public void ChangeIdRewritesTheKeyFileNameLineAlone()
        {
            string ini = Notes.NotesIniPath + "notes.ini";
            // This line contains KeyFileName= inside a longer key, which tests that only the exact
            // KeyFileName line is rewritten.
            File.AppendAllText(ini, "ServerKeyFileName=server.id\r\n");

            Assert.Equal("user.id", Notes.ChangeId("other.id"));
            Assert.Contains("KeyFileName=other.id", File.ReadAllLines(ini));
            Assert.Contains("ServerKeyFileName=server.id", File.ReadAllLines(ini));
            // Switching back returns the previous name and leaves notes.ini as it began.
            Assert.Equal("other.id", Notes.ChangeId("user.id"));
        }

        [Fact]
        public void DestinationCheckedOnlyAsASourceDoesNotClearADeletionMark()
        {
            Notes notes = new Notes();
            notes.CreateNotesSession();
            // Empties the shared validation results so the only entry is the SRV1 check recorded
            // next.
            BlackBerryUser.ClearValidationResults();
            // With false, SRV1 is checked only as a source.
            Assert.Equal(NotesState.Valid, user.CheckNotesOnServer(notes, "SRV1", false));

            BlackBerryUser back = BlackBerryUser.NewUser("back@example.com");
            back.SrcServiceName = "SRV2";
            back.DestServiceName = "SRV1";
            back.MailStoreDisplayName = @"BlackBerry\back.nsf";
            back.BbsdMarkedDelete = true;
            back.DestServerVersion = new Version(5, 0, 1, 30);
            back.DeviceVersion = new Version(5, 0, 0, 100);
            // The second user targets SRV1 with a deletion mark, but SRV1 was checked only as a
            // source, so Validate must refuse to clear the mark.
            Assert.Equal(ValidationState.Invalid, back.Validate(true, notes));
            Assert.Contains("User not authorized to remove the mark", back.StateDetails);
        }

        [Fact]
        public void StateDatabaseIsOpenedReplicatedAndRemoved()
        {
            Notes notes = new Notes();
            notes.CreateNotesSession();
            Domino.NotesDatabase database = null;
            Assert.Equal(NotesState.Valid, notes.OpenDatabase(ref database, "SRV1", @"BlackBerry\alice.nsf", user.Email, true));
            // The same ref variable is reused, and SRV2 has no copy yet.
            Assert.Equal(NotesState.DBDoesNotExist, notes.OpenDatabase(ref database, "SRV2", @"BlackBerry\alice.nsf", user.Email, true));

            Assert.Equal(NotesState.Valid, notes.CreateReplica(user));
            // The replica copies the state database's note into the same path under SRV2.
            Assert.True(File.Exists(Path.Combine(data, "SRV2/BlackBerry/alice.nsf/2B.note")));
            BlackBerryUser withoutStateDatabase = BlackBerryUser.NewUser("nobody@example.com");
            withoutStateDatabase.SrcServiceName = "SRV1";
            withoutStateDatabase.DestServiceName = "SRV2";
            withoutStateDatabase.MailStoreDisplayName = @"BlackBerry\nobody.nsf";
            // No nobody.nsf exists on SRV1, so there is nothing to replicate.
            Assert.Equal(NotesState.Invalid, notes.CreateReplica(withoutStateDatabase));

            Assert.Equal(NotesState.Valid, notes.DeleteDestinationStateDatabase(user));
            Assert.False(Directory.Exists(Path.Combine(data, "SRV2/BlackBerry/alice.nsf")));
            // A second delete finds the folder gone and reports Invalid.
            Assert.Equal(NotesState.Invalid, notes.DeleteDestinationStateDatabase(user));
        }

        [Fact]
        public void StateDatabaseMarkedForDeletionIsFoundAndCleared()
        {
            Notes notes = new Notes();
            notes.CreateNotesSession();
            // With false the mark is only reported; with true it is cleared and Valid is returned,
            // and the next false check shows the clearing lasted.
            Assert.Equal(NotesState.DBMarkedForDeletion, notes.CheckBbsdMarkedForDeletion(user, "SRV1", false));
            Assert.Equal(NotesState.Valid, notes.CheckBbsdMarkedForDeletion(user, "SRV1", true));
            Assert.Equal(NotesState.Valid, notes.CheckBbsdMarkedForDeletion(user, "SRV1", false));
            // SRV2 has no profiles database at all.
            Assert.Equal(NotesState.DBDoesNotExist, notes.CheckBbsdMarkedForDeletion(user, "SRV2", false));
        }
    }
}
