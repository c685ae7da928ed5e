/*
 * Tests manifest loading against the schema from Domains, and the round trip of a BlackBerryUser
 * through its own XML. It also runs EnterpriseTransporter.exe under mono in console mode. Run
 * copies the built program into a fresh folder and rewrites its config so the Source and
 * Destination connections point at a SqlServerStandIn's databases. It returns the exit code and
 * the combined stdout and stderr, which each test checks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Win32;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// The program as it starts: the manifests it writes and reads with the shipped schema, and the
    /// console mode of EnterpriseTransporter.exe.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void NewManifestLoadsWithTheShippedSchemaAndOtherFilesAreRefused()
        {
            string path = Domains.Manifest("alice@example.com");
            ManifestModel manifest = new ManifestModel();
            manifest.Load(path, Domains.Xsd);
            Assert.Equal("Destination", manifest.DestinationLabel);
            Assert.Single(manifest.GetUsers(null));

            // The file is well-formed XML but does not match the schema; ThrowsAny also accepts
            // derived types such as XmlSchemaValidationException.
            File.WriteAllText(path, "<configuration><appSettings /></configuration>");
            // A new ManifestModel is used so the refusal does not depend on the state left by the
            // first Load.
            Assert.ThrowsAny<XmlSchemaException>(() => new ManifestModel().Load(path, Domains.Xsd));
        }

        [Fact]
        public void UserReadsBackFromItsOwnXmlWithEverySectionAndIsAddedOnce()
        {
            BlackBerryUser user = BlackBerryUser.NewUser("sections@example.com");
            user.DestServiceName = "BES-DST-01";
            user.DisplayName = "Sections";
            user.SrcServiceName = "BES-SRC-01";
            user.SrcUserConfigId = 12;
            user.DestUserConfigId = 34;
            // MoveToContent moves the reader onto the root element before XmlDeserialize reads it.
            XmlReader reader = XmlReader.Create(new StringReader(user.XmlSerialize()));
            reader.MoveToContent();
            // A different address is used, so the values checked next can only have come from the
            // XML.
            BlackBerryUser read = BlackBerryUser.NewUser("sections-read@example.com");
            read.XmlDeserialize(reader);
            Assert.Equal("Sections", read.DisplayName);
            Assert.Equal(12, read.SrcUserConfigId);
            Assert.Equal("BES-SRC-01", read.SrcServiceName);
            Assert.Equal(34, read.DestUserConfigId);

            ManifestModel manifest = new ManifestModel();
            // Called with no users, so the single user found afterwards proves the duplicate
            // AddUser was ignored.
            manifest.Load(Domains.Manifest(), Domains.Xsd);
            manifest.AddUser("sections@example.com");
            manifest.AddUser("sections@example.com");
            Assert.Single(manifest.GetUsers(null));
        }

        /// <summary>
        /// Runs a copy of the program, with the stand-in's databases as its connections Source and Destination
        /// </summary>
        private static int Run(SqlServerStandIn sql, out string output, params string[] args)
        {
            // Working on a copy keeps the config rewrite below out of the build output.
            string folder = SqlServerStandIn.TempFolder();
            foreach (string file in Directory.GetFiles(SqlServerStandIn.RepoPath("EnterpriseTransporterGUI/bin/Debug/net48")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            Directory.CreateDirectory(Path.Combine(folder, "System"));
            // Placed under System in the working directory, next to the copied program.
            File.Copy(Domains.Xsd, Path.Combine(folder, "System", "manifest.xsd"));
            string config = Path.Combine(folder, "EnterpriseTransporter.exe.config");
            // Singleline lets .* span the line breaks inside the section; <clear /> drops
            // connection strings inherited from machine.config before Source and Destination are
            // added.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<connectionStrings>.*</connectionStrings>", "<connectionStrings><clear />" +
                "<add name=\"Source\" connectionString=\"" + sql.ConnectionString("BESSource") + "\" />" +
                "<add name=\"Destination\" connectionString=\"" + sql.ConnectionString("BESDest") + "\" /></connectionStrings>", RegexOptions.Singleline));

            // Arguments are joined by spaces without quoting, so each one must be free of spaces
            // to arrive as a single argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "EnterpriseTransporter.exe " + string.Join(" ", args));
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // MONO_IOMAP=all makes Mono resolve paths case-insensitively and accept backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["PROCESSOR_IDENTIFIER"] = "test";
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit so a full output pipe cannot block
                // the child.
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void ConsolePreviewRunsToTheUserSummary()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                string output;
                // Without a manifest path the program exits with 1 and prints usage that names
                // /manifestPath; output is passed as the failure message.
                Assert.True(Run(sql, out output, "/console") == 1, output);
                Assert.Contains("/manifestPath", output);

                string manifest = Domains.Manifest("bob@example.com", "nobody@example.com");
                // Preview still exits with 0 when one of the two users fails validation.
                Assert.True(Run(sql, out output, "/console", "/preview", "/manifestPath=" + manifest) == 0, output);
                Assert.Contains("START USER SUMMARY", output);
                Assert.Contains("{bob@example.com} \t\t\t ValidationCompleteSuccess", output);
                Assert.Contains("{nobody@example.com} \t\t\t ValidationFailed", output);
            }
        }

        [Fact]
        public void ConsoleNotesRunWithoutItsPasswordEndsWithExitCodeOne()
        {
            NotesTests.Install();
            // Mono writes a registry change out a few seconds later; the program runs at once
            using (RegistryKey notes = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Lotus\Notes", true))
            {
                notes.Flush();
            }
            try
            {
                // The same DominoTests.Notes script is added to both databases.
                using (SqlServerStandIn sql = new SqlServerStandIn("BESSource", DominoTests.Notes, "BESDest", DominoTests.Notes))
                {
                    string output;
                    // No password is supplied to the child process, so the expected result is a
                    // handled error and exit code 1, not a crash.
                    Assert.True(Run(sql, out output, "/console", "/preview", "/manifestPath=" + Domains.Manifest("alice@example.com")) == 1, output);
                    Assert.Contains("Notes Error: Password has not been provided!", output);
                    Assert.DoesNotContain("Unhandled Exception", output);
                }
            }
            finally
            {
                // Runs even if an assertion fails, so the registry value never stays set for later
                // tests.
                Registry.SetValue(NotesTests.NotesKey, "Path", "");
            }
        }
    }
}
