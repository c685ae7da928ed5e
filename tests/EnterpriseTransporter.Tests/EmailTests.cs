/*
 * Moves two users to different destination servers with notification mail on, and checks what each
 * one receives. The mail goes to a netDumbster SMTP server on a random local port. Each received
 * mail is keyed by its first recipient and its body is compared with the template after
 * %DEST_BES_NAME% is filled in for that user. It then builds the internal EmailSender by
 * reflection to check that a user with an empty address gets no mail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using netDumbster.smtp;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// The notification e-mail that each user moved by a non-bulk run gets.
    /// </summary>
    public class EmailTests
    {
        [Fact]
        public void EachMovedUserIsToldItsOwnServer()
        {
            using (SimpleSmtpServer smtp = Configuration.Configure().WithRandomPort().Build())
            using (SqlServerStandIn sql = new SqlServerStandIn(
                "BESDest", Domains.SecondDestinationServer))
            {
                // The manifest starts with no users; the rows below give each user its own
                // destination server.
                string path = Domains.Manifest();
                ManifestModel manifest = new ManifestModel();
                manifest.Load(path, Domains.Xsd);
                manifest.SetTurboOption(true);
                DataTable users = manifest.GetUserDataTable(null);
                users.Rows.Add("alice@example.com", "", "BES-SRC-01", "BES-DST-01", "", "", "", "", "");
                users.Rows.Add("bob@example.com", "", "BES-SRC-01", "BES-DST-02", "", "", "", "", "");
                manifest.UpdateUsersFromDataGrid(users);
                manifest.Save();

                UmtController controller = Domains.Controller(sql, path);
                // These settings are made after Domains.Controller and before Domains.Run starts
                // the move.
                PropertiesModel.Instance.Set("noticeEmailEnabled", "true");
                PropertiesModel.Instance.Set("smtpServer", "127.0.0.1");
                PropertiesModel.Instance.Set("smtpPort", smtp.Configuration.Port.ToString());
                PropertiesModel.Instance.Set("noticeSmtpFrom", "admin@example.com");
                PropertiesModel.Instance.Set("noticeSmtpBody", "Your BlackBerry now uses %DEST_BES_NAME%.");
                Dictionary<string, BlackBerryUser> moved = Domains.Run(controller, true);

                Assert.All(moved.Values, user => Assert.True(user.Complete, user.StateDetails));
                // ToDictionary throws on a repeated key, so a second mail to the same address
                // would also fail the test.
                Dictionary<string, string> bodies = smtp.ReceivedEmail.ToDictionary(
                    mail => mail.ToAddresses[0].Address, mail => mail.MessageParts[0].BodyData.Trim());
                Assert.Equal("Your BlackBerry now uses BES-DST-01.", bodies["alice@example.com"]);
                Assert.Equal("Your BlackBerry now uses BES-DST-02.", bodies["bob@example.com"]);

                // A user without an address is not sent a mail, and the sender goes on
                using (IDisposable sender = (IDisposable)Domains.NewInternal("EmailSender"))
                {
                    // SetupEmail must succeed first, then SendEmail returns false for the empty
                    // address instead of throwing.
                    Assert.True((bool)Domains.CallInternal(sender, "SetupEmail"));
                    Assert.False((bool)Domains.CallInternal(sender, "SendEmail", BlackBerryUser.NewUser("")));
                }
            }
        }
    }
}
