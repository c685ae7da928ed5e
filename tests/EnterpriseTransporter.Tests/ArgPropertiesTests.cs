/*
 * Checks ArgProperties, the parser of console switches. ProcessArgs returns false to refuse a run,
 * and the indexer returns a parsed value by switch name without its slash. The cases cover an
 * empty argument list, two mode switches given together, a bare manifest file name, a value that
 * holds '=', and a manifest path that does not exist.
 */
using System;
using System.IO;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// The console's argument check, as Program.Main runs it before anything else.
    /// </summary>
    public class ArgPropertiesTests
    {
        /// <summary>
        /// Builds a new parser for each call and returns only the verdict of ProcessArgs.
        /// </summary>
        private static bool Check(params string[] args)
        {
            return new ArgProperties(args).ProcessArgs();
        }

        [Fact]
        public void NoArgumentsPrintsUsageAndRefuses()
        {
            StringWriter output = new StringWriter();
            // Console.Out is swapped for a StringWriter so the usage text can be searched; the
            // finally block puts it back even when the assertion throws, so later tests still
            // write to the real console.
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.False(Check());
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("/manifestPath", output.ToString());
        }

        [Fact]
        public void PreviewAndExecuteTogetherAreRefused()
        {
            // GetTempFileName creates an empty file, so the manifest exists and only the mode
            // switches decide the result.
            string manifest = Path.GetTempFileName();
            Assert.False(Check("/console", "/preview", "/execute", "/manifestPath=" + manifest));
            Assert.True(Check("/console", "/preview", "/manifestPath=" + manifest));
        }

        [Fact]
        public void ManifestFileNameAloneIsLookedForInTheManifestsFolder()
        {
            string manifests = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                               "\\Example Vendor\\BlackBerry Enterprise Transporter\\Manifests\\";
            // A value may follow its switch as the next argument instead of after '='; the next
            // line shows that an '=' inside such a value is kept as part of it.
            Assert.Equal(manifests + "users.xml", new ArgProperties(new[] { "/console", "/manifestPath", "users.xml" })["manifestPath"]);
            Assert.Equal("pass=word", new ArgProperties(new[] { "/console", "/baspassword", "pass=word", "/preview" })["baspassword"]);
        }

        [Fact]
        public void MissingManifestFileIsRefused()
        {
            Assert.False(Check("/console", "/execute", "/manifestPath=" + Path.Combine(Path.GetTempPath(), "no-such-manifest.xml")));
        }
    }
}
