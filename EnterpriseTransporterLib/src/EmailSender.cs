namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    using System;
    using System.Net;
    using System.Net.Mail;

    /// <summary>
    /// Sends email message.
    /// </summary>
    internal class EmailSender : IDisposable
    {
        #region Members
        /// <summary>
        /// Email message.
        /// </summary>
        private MailMessage mail;

        /// <summary>
        /// SMTP mail client.
        /// </summary>
        private SmtpClient smtpClient;

        /// <summary>
        /// Indicates if email setting was enabled.
        /// </summary>
        protected static bool sendEmailEnabled;

        /// <summary>
        /// Mail server to use.
        /// </summary>
        protected static string server;

        /// <summary>
        /// Port number on the mail server.
        /// </summary>
        protected static string port;

        /// <summary>
        /// Mail username.
        /// </summary>
        protected static string smtpAuthUser;

        /// <summary>
        /// Mail password.
        /// </summary>
        protected static string smtpAuthPassword;

        /// <summary>
        /// Subject of the email.
        /// </summary>
        protected static string subject;

        /// <summary>
        /// Body of the email message.
        /// </summary>
        protected static string body;

        /// <summary>
        /// "From" email address.
        /// </summary>
        protected static string fromAddress;

        /// <summary>
        /// "ReplyTo" email address.
        /// </summary>
        protected static string replyToAddress;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailSender" /> class.
        /// </summary>
        public EmailSender()
        {
            // One MailMessage is built here and reused for every recipient; SetupEmail fills its
            // shared fields and SendEmail changes only To and, when a placeholder is present,
            // Body. Dispose releases it.
            this.mail = new MailMessage();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether email setting was enabled.
        /// </summary>
        public static bool SendEmailEnabled
        {
            // All settings are static, so every EmailSender shares them. They must be assigned
            // before SetupEmail, which copies them into the message and client.
            get { return sendEmailEnabled; }
            set { sendEmailEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the mail server to use.
        /// </summary>
        public static string Server
        {
            get { return server; }
            set { server = value; }
        }

        /// <summary>
        /// Gets or sets the port number on the mail server.
        /// </summary>
        public static string Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Gets or sets the mail username.
        /// </summary>
        public static string SmtpAuthUser
        {
            get { return smtpAuthUser; }
            set { smtpAuthUser = value; }
        }

        /// <summary>
        /// Gets or sets the mail password.
        /// </summary>
        public static string SmtpAuthPassword
        {
            get { return smtpAuthPassword; }
            set { smtpAuthPassword = value; }
        }

        /// <summary>
        /// Gets or sets the "From" email address.
        /// </summary>
        public static string FromAddress
        {
            get { return fromAddress; }
            set { fromAddress = value; }
        }

        /// <summary>
        /// Gets or sets the "ReplyTo" email address.
        /// </summary>
        public static string ReplyToAddress
        {
            get { return replyToAddress; }
            set { replyToAddress = value; }
        }

        /// <summary>
        /// Gets or sets the subject of the email.
        /// </summary>
        public static string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        /// <summary>
        /// Gets or sets the body of the email message.
        /// </summary>
        public static string Body
        {
            get { return body; }
            set { body = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends out email message.
        /// </summary>
        /// <param name="user">user that a message will be sent to.</param>
        /// <returns>A value indicating if the email message has been sent out.</returns>
        public bool SendEmail(BlackBerryUser user)
        {
            bool messageSent = false;
            const string DestBesPlaceHolder = "%DEST_BES_NAME%";

            // Disabled sending reports success, so callers that treat false as a failure do not
            // flag one.
            if (!SendEmailEnabled)
            {
                return true;
            }

            try
            {
                // The client is null until SetupEmail succeeds, and again after SetupEmail fails.
                // In that case this returns false without logging.
                if (this.smtpClient == null)
                {
                    return messageSent;
                }

                Log.Info("Sending a notification email to {0}", user.Email);
                // The message is reused across users, so old recipients must be removed or each
                // send would also go to everyone before.
                mail.To.Clear();
                mail.To.Add(user.Email);
                // The substitution always starts from the static Body template, so the placeholder
                // is still there for the next user. A body without the placeholder keeps whatever
                // SetupEmail assigned.
                if (!string.IsNullOrEmpty(Body) && Body.Contains(DestBesPlaceHolder))
                {
                    // Replace place holder with destination BES name.
                    mail.Body = Body.Replace(DestBesPlaceHolder, user.DestServiceName);
                }

                this.smtpClient.Send(mail);
                messageSent = true;
            }
            catch (Exception e) when (e is SmtpException || e is FormatException || e is ArgumentException)
            {
                // also an e-mail address that is malformed or empty
                Log.Error("Notification email could not be sent to {0}: {1}", user.Email, e.Message);
            }

            // False means the client was missing or one of the caught exceptions was raised; other
            // exception types propagate to the caller.
            return messageSent;
        }

        /// <summary>
        /// Setup an email to be sent out.
        /// </summary>
        /// <returns>A value indicating if the email message was setup successfully.</returns>
        public bool SetupEmail()
        {
            // Any early return or caught exception leaves this false.
            bool emailSetuped = false;

            Log.Info("Setting up the notification email");

            try
            {
                // A server name is required. Without it, setup fails and the client is not
                // created.
                if (!string.IsNullOrEmpty(Server))
                {
                    this.smtpClient = new SmtpClient(server);
                }
                else
                {
                    return emailSetuped;
                }

                // Defaults to 25, the standard SMTP port. A non-numeric Port is logged and this
                // default is kept.
                int portNumber = 25;
                if (!string.IsNullOrEmpty(Port))
                {
                    try
                    {
                        portNumber = Convert.ToInt32(Port, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        Log.Debug("Invalid value was found for the 'emailPort'. Using the default port: 25.");
                    }
                }

                // Zero or a negative value is ignored, leaving the port the client was constructed
                // with.
                if (portNumber > 0)
                {
                    this.smtpClient.Port = portNumber;
                }

                NetworkCredential authentication;
                // Credentials are set only when both user and password are non-empty. Otherwise
                // the client keeps its default credential settings.
                if (!string.IsNullOrEmpty(SmtpAuthUser) && !string.IsNullOrEmpty(SmtpAuthPassword))
                {
                    authentication = new NetworkCredential(SmtpAuthUser, SmtpAuthPassword);
                    this.smtpClient.UseDefaultCredentials = false;
                    this.smtpClient.Credentials = authentication;
                }

                // A malformed address makes MailAddress throw FormatException, which is handled
                // below and cancels the whole setup.
                if (!string.IsNullOrEmpty(FromAddress))
                {
                    mail.From = new MailAddress(FromAddress);
                }
                else
                {
                    // Fallback sender in display-name form, used when FromAddress is empty.
                    mail.From = new MailAddress("No Reply <no-reply@example.foo>");
                }

                if (!string.IsNullOrEmpty(ReplyToAddress))
                {
                    this.mail.ReplyTo = new MailAddress(ReplyToAddress);
                }

                if (!string.IsNullOrEmpty(Subject))
                {
                    mail.Subject = Subject;
                }

                // The body may still contain the destination placeholder. SendEmail replaces it
                // per user.
                if (!string.IsNullOrEmpty(Body))
                {
                    mail.Body = Body;
                }

                this.smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;

                emailSetuped = true;
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException)
            {
                // Clearing the client makes every later SendEmail return false.
                this.smtpClient = null;

                Log.Error("Notification email could not be set up: {0}", e.Message);
            }

            return emailSetuped;
        }

        /// <summary>
        /// Dispose managed resources.
        /// </summary>
        /// <param name="disposing">Specify "true" to dispose resources or "false" not to.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                mail.Dispose();
                if (this.smtpClient != null)
                {
                    this.smtpClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Dispose resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose of resources held by this instance.
            this.Dispose(true);

            // Suppress finalization of this disposed instance.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
