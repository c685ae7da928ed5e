/*
 * Exercises the two BasCommand implementations and the certificate check used for the web service.
 * BasCommand keeps its credentials, BUA client path and last test result in static members, so
 * Credentials resets them before each command is built. The web-service and BUA tests each check a
 * test call, a successful assignment, an assignment refused for a malformed address and the result
 * with an empty password. Another test checks that a late BUA answer yields a warning and no
 * counted error, and the last that an untrusted root passes only for an excluded host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// WSBasCommand and BuaBasCommand against the BlackBerry Administration Service stand-ins.
    /// </summary>
    public class BasCommandTests
    {
        /// <summary>
        /// Only group and software configuration vary; the IT policy is always blank here.
        /// </summary>
        private static BlackBerryUser Assigned(string email, string group, string swConfig)
        {
            BlackBerryUser user = BlackBerryUser.NewUser(email);
            user.DestGroup = group;
            user.DestITPolicy = "";
            user.DestSWConfig = swConfig;
            return user;
        }

        private static void Credentials(string password)
        {
            BasCommand.BasUserName = "admin";
            BasCommand.BasPassword = password;
            BasCommand.BasAuthType = "bas_auth";
            // TestCallResult is reset to Unknown so that a result left by an earlier test does not
            // carry into this one.
            BasCommand.TestCallResult = BasValidationState.Unknown;
        }

        [Fact]
        public void WebServiceAssignsAndReportsFailures()
        {
            Credentials("secret");
            WSBasCommand.BasHostName = "localhost";
            WSBasCommand command = new WSBasCommand(DestinationDatabase.Instance);
            Assert.Equal(BasValidationState.Success, command.TestBasCommand());
            Assert.Equal(BasValidationState.Success, command.ConfigureBasUser(Assigned("ws@example.com", "Sales", "Standard")));
            // An address without '@' comes back as CallFailed, a returned state and not an
            // exception.
            Assert.Equal(BasValidationState.CallFailed, command.ConfigureBasUser(Assigned("not-an-address", "Sales", "")));

            Credentials("");
            // With an empty password the web service answers Unauthorized, while the BUA route
            // below reports CallFailed for the same credentials.
            Assert.Equal(BasValidationState.Unauthorized, new WSBasCommand(DestinationDatabase.Instance).TestBasCommand());
        }

        [Fact]
        public void SlowBuaAssignmentsSucceedWithAWarningAndCountNoBasError()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(DestinationDatabase.Instance.Initialize(sql.ConnectionString("BESDest")));
                // A BUA client whose BAS answers after the 30 seconds an assignment is expected to take
                string folder = SqlServerStandIn.TempFolder();
                // The script waits 31 seconds and then execs the stub client under mono with the
                // same arguments, so only the delay differs from a normal run.
                string client = Path.Combine(folder, "BESUserAdminClient.exe");
                File.WriteAllText(client, "#!/bin/sh\nsleep 31\nexec mono \"" +
                    SqlServerStandIn.RepoPath("stubs/BESUserAdminClient/bin/Debug/net48/BESUserAdminClient.exe") + "\" \"$@\"\n");
                // chmod +x makes the script runnable, since WriteAllText creates it without the
                // execute bit.
                Process.Start("chmod", "+x " + client).WaitForExit();
                // BuaPath ends with a slash and names the folder that holds the script under the
                // client's file name.
                BasCommand.BuaPath = folder + "/";
                // basErrorCount is private and static, so it is read by reflection to show that
                // the slow answer is not counted as an error.
                System.Reflection.FieldInfo errors = typeof(BasCommand).GetField("basErrorCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

                Credentials("secret");
                // Marked Success in place of a prior TestBasCommand call, which this test does not
                // make.
                BasCommand.TestCallResult = BasValidationState.Success;
                object errorsBefore = errors.GetValue(null);
                // BuaBasCommand is created by type name through Domains.NewInternal, with the
                // destination database as its argument.
                BasCommand command = (BasCommand)Domains.NewInternal("BuaBasCommand", DestinationDatabase.Instance);
                Assert.Equal(BasValidationState.SuccessWithWarning, command.ConfigureBasUser(Assigned("slow@example.com", "Sales", "Standard")));
                // Both values are boxed; Assert.Equal on objects uses Equals, so an unchanged
                // count passes.
                Assert.Equal(errorsBefore, errors.GetValue(null));
            }
        }

        /// <summary>
        /// A self-signed certificate of bas.example.com
        /// </summary>
        private const string SelfSigned = "MIICEjCCAXugAwIBAgIUaALmHhcw73FrzILKCMLzwqVy1zIwDQYJKoZIhvcNAQELBQAwGjEYMBYGA1UEAwwPYmFzLmV4YW1wbGUuY29tMCAXDTI2MTIxMTIyNTg1MFoYDzIxMjYxMTE3MjI1ODUwWjAaMRgwFgYDVQQDDA9iYXMuZXhhbXBsZS5jb20wgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAMmhFVjugnrQetq0aUUPe3IWBJYtF6qy+vEe8zSADws1Fmzk15tUh/W/khjuGZ90O5liY9nehl/ypedfrSPexrsLYvejigiujMnEBEr8IpzYNDpZZCC+oDurYDC9JcpUDFOxmlvt99RDh9PvPEjdnQgNrkf1PY2eLvkMNiAaUndVAgMBAAGjUzBRMB0GA1UdDgQWBBS4ireuK/F7Ho6pMg8zwKw1zc/EljAfBgNVHSMEGDAWgBS4ireuK/F7Ho6pMg8zwKw1zc/EljAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBACiL7r820GG0wZlvH1Q/Ga0zt5XseVEp6L9tQgm6pS9yAYR2dMafQQRlZf0gi7CH74gqPgbh0h4YAstLEaPSrbwlrXVoIAydYb0D2om0q9jwPYDeM76eyJcaYlRPv2bKlVpgOzlZBSdbzZEz8ddOP6QTt4mt41dAPSuZozm/rerz";

        [Fact]
        public void CertificateWithAnUntrustedRootIsRefusedUnlessItsHostIsExcluded()
        {
            X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(SelfSigned));
            X509Chain chain = new X509Chain();
            // Revocation checking is off so Build fails for the untrusted root alone, not for a
            // revocation lookup that cannot be made.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            Assert.False(chain.Build(certificate));
            // Only the request's host matters to the check; WebRequest.Create sends nothing.
            WebRequest request = WebRequest.Create("https://bas.example.com/baaws/admin/ws");

            X509Utilities.SetExcludedHosts("");
            Assert.False(X509Utilities.ValidateCertIgnoreUntrustedRoot(request, certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
            // The excluded hosts are separated by semicolons with spaces allowed, and
            // bas.example.com matches the second entry.
            X509Utilities.SetExcludedHosts("other.example.com; bas.example.com");
            Assert.True(X509Utilities.ValidateCertIgnoreUntrustedRoot(request, certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
            // Reset so the exclusion does not reach other tests.
            X509Utilities.SetExcludedHosts("");
        }

        [Fact]
        public void BuaClientAssignsAndReportsFailures()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(DestinationDatabase.Instance.Initialize(sql.ConnectionString("BESDest")));
                // The plain stub client folder this time, so the answer comes without a delay.
                BasCommand.BuaPath = SqlServerStandIn.RepoPath("stubs/BESUserAdminClient/bin/Debug/net48") + "/";
                // Looked up by full name and built with Activator.CreateInstance, which passes the
                // database to its constructor.
                Type bua = typeof(BasCommand).Assembly.GetType("Torrora.Enterprise.Brk.EnterpriseTransporter.BuaBasCommand");

                Credentials("secret");
                BasCommand command = (BasCommand)Activator.CreateInstance(bua, DestinationDatabase.Instance);
                Assert.Equal(BasValidationState.Success, command.TestBasCommand());
                Assert.Equal(BasValidationState.Success, command.ConfigureBasUser(Assigned("bua@example.com", "Sales", "Standard")));
                Assert.Equal(BasValidationState.CallFailed, command.ConfigureBasUser(Assigned("not-an-address", "", "Standard")));

                Credentials("");
                // A new instance after Credentials(""): the BUA route reports the empty password
                // as CallFailed, not Unauthorized.
                Assert.Equal(BasValidationState.CallFailed, ((BasCommand)Activator.CreateInstance(bua, DestinationDatabase.Instance)).TestBasCommand());
            }
        }
    }
}
