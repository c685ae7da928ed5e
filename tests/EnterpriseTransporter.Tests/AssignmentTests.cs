/*
 * Moves one user with a destination group, IT policy and software configuration set, then checks
 * that both the move and the assignments succeeded. MoveWithAssignments writes the user into a new
 * manifest, saves it, builds a controller with BAS credentials, points buapath at the stub client
 * and runs the controller, returning that user by e-mail. The two tests differ only in the
 * destination's BESVersion, which picks the route the assignments take.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// Group, IT policy and software configuration assignments after a move: through the BAS web
    /// service for a 5.0.1 destination, through the BUA client below that.
    /// </summary>
    public class AssignmentTests
    {
        private static BlackBerryUser MoveWithAssignments(SqlServerStandIn sql, string email)
        {
            string path = Domains.Manifest();
            ManifestModel manifest = new ManifestModel();
            manifest.Load(path, Domains.Xsd);
            manifest.SetTurboOption(true);
            DataTable users = manifest.GetUserDataTable(null);
            users.Rows.Add(email, "", "BES-SRC-01", "BES-DST-01", "Executives", "Sales", "Standard", "", "");
            // The row goes through UpdateUsersFromDataGrid, the same path the grid uses, before
            // Save writes it to the file the controller reads.
            manifest.UpdateUsersFromDataGrid(users);
            manifest.Save();

            UmtController controller = Domains.Controller(sql, path, "/basusername=admin", "/baspassword=secret");
            // The BUA client is run from this folder when the destination is below 5.0.1; the
            // web-service test sets it too but does not use it.
            PropertiesModel.Instance.Set("buapath", SqlServerStandIn.RepoPath("stubs/BESUserAdminClient/bin/Debug/net48"));
            return Domains.Run(controller, true)[email];
        }

        [Fact]
        public void WebServiceAssignsAfterTheMove()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                BlackBerryUser user = MoveWithAssignments(sql, "carol@example.com");
                Assert.Equal(BasValidationState.Success, BasCommand.TestCallResult);
                Assert.True(user.Complete, user.StateDetails);
                // Complete alone is not enough: StateDetails must also carry nothing about
                // BasAssignments, and it is shown as the message when Complete fails.
                Assert.DoesNotContain("BasAssignments", user.StateDetails);
            }
        }

        [Fact]
        public void BuaClientAssignsBelowSchema501()
        {
            // The extra SQL lowers the destination's BESVersion below 5.0.1, so the BUA client and
            // not the web service does the assignments.
            using (SqlServerStandIn sql = new SqlServerStandIn("BESDest", "UPDATE ServerConfig SET BESVersion = '5.0.0.10';"))
            {
                BlackBerryUser user = MoveWithAssignments(sql, "bob@example.com");
                Assert.Equal(BasValidationState.Success, BasCommand.TestCallResult);
                Assert.True(user.Complete, user.StateDetails);
                Assert.DoesNotContain("BasAssignments", user.StateDetails);
            }
        }
    }
}
