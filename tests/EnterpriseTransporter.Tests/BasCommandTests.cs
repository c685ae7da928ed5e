using System;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// WSBasCommand and BuaBasCommand against the BlackBerry Administration Service stand-ins.
    /// </summary>
    public class BasCommandTests
    {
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
            Assert.Equal(BasValidationState.CallFailed, command.ConfigureBasUser(Assigned("not-an-address", "Sales", "")));

            Credentials("");
            Assert.Equal(BasValidationState.Unauthorized, new WSBasCommand(DestinationDatabase.Instance).TestBasCommand());
        }

        [Fact]
        public void BuaClientAssignsAndReportsFailures()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(DestinationDatabase.Instance.Initialize(sql.ConnectionString("BESDest")));
                BasCommand.BuaPath = SqlServerStandIn.RepoPath("stubs/BESUserAdminClient/bin/Debug/net48") + "/";
                Type bua = typeof(BasCommand).Assembly.GetType("Torrora.Enterprise.Brk.EnterpriseTransporter.BuaBasCommand");

                Credentials("secret");
                BasCommand command = (BasCommand)Activator.CreateInstance(bua, DestinationDatabase.Instance);
                Assert.Equal(BasValidationState.Success, command.TestBasCommand());
                Assert.Equal(BasValidationState.Success, command.ConfigureBasUser(Assigned("bua@example.com", "Sales", "Standard")));
                Assert.Equal(BasValidationState.CallFailed, command.ConfigureBasUser(Assigned("not-an-address", "", "Standard")));

                Credentials("");
                Assert.Equal(BasValidationState.CallFailed, ((BasCommand)Activator.CreateInstance(bua, DestinationDatabase.Instance)).TestBasCommand());
            }
        }
    }
}
