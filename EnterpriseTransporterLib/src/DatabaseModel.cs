using System;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// raises an event when a model entry is added or udpated
    /// </summary>
    public class DatabaseModel
    {
        /// <summary>
        /// raised when an entry has been added or updated in the model
        /// </summary>
        public event EventHandler<EventArgs> NotifyEvent;

        /// <summary>
        /// Both fields hold the shared DestinationDatabase.Instance and SourceDatabase.Instance, so
        /// the impersonation and token properties below change state seen by any other code using
        /// those instances.
        /// </summary>
        private DestinationDatabase destinationDatabase;
        private SourceDatabase sourceDatabase;

        /// <summary>
        /// simple constructor
        /// </summary>
        public DatabaseModel()
        {
            destinationDatabase = DestinationDatabase.Instance;
            sourceDatabase = SourceDatabase.Instance;
        }

        /// <summary>
        /// notify listeners of an update
        /// </summary>
        public void Notify()
        {
            if (NotifyEvent != null)
            {
                NotifyEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// obtain an access token for the destination database connection
        /// </summary>
        /// <param name="userName">the username for the access token</param>
        /// <param name="domain">the domain for the access token</param>
        /// <param name="password">the password for the access token</param>
        /// <param name="logOnType">the type of user logon</param>
        /// <param name="logOnProvider">the provider type</param>
        /// <returns>true if the operation is a success, false if not</returns>
        public bool GetDestinationImpersonationAccessToken(string userName, string domain, string password, int logOnType, int logOnProvider)
        {
            // Forwards to the destination instance. Whether the token is kept there for later use
            // depends on that instance, not on this model.
            return destinationDatabase.GetImpersonationAccessToken(userName, domain, password, logOnType, logOnProvider);
        }

        /// <summary>
        /// obtain an access token for the source database connection
        /// </summary>
        /// <param name="userName">the username for the access token</param>
        /// <param name="domain">the domain for the access token</param>
        /// <param name="password">the password for the access token</param>
        /// <param name="logOnType">the type of user logon</param>
        /// <param name="logOnProvider">the provider type</param>
        /// <returns>true if the operation is a success, false if not</returns>
        public bool GetSourceImpersonationAccessToken(string userName, string domain, string password, int logOnType, int logOnProvider)
        {
            return sourceDatabase.GetImpersonationAccessToken(userName, domain, password, logOnType, logOnProvider);
        }


        /// <summary>
        /// label for source database connection
        /// </summary>
        private string srcDBLabel;
        /// <summary>
        /// Plain stored value. Setting it raises no NotifyEvent.
        /// </summary>
        public string SrcDBLabel
        {
            get { return srcDBLabel; }
            set
            {
                srcDBLabel = value;
            }
        }

        /// <summary>
        /// label for destination database connection
        /// </summary>
        private string destDBLabel;
        public string DestDBLabel
        {
            get { return destDBLabel; }
            set
            {
                destDBLabel = value;
            }
        }

        /// <summary>
        /// Flag indicating whether source database connection is tested or not
        /// </summary>
        private bool srcDBConnTested;
        /// <summary>
        /// Only records the flag. Nothing here resets it when the server or impersonation settings
        /// change.
        /// </summary>
        public bool SrcDBConnTested
        {
            get { return srcDBConnTested; }
            set
            {                
                srcDBConnTested = value;
            }
        }


        
        private bool destDBConnTested;
        public bool DestDBConnTested
        {
            get { return destDBConnTested; }
            set
            {   
                destDBConnTested = value;
            }
        }

        /// <summary>
        /// Source database Server
        /// </summary>
        private string srcBulkServer;
        public string SrcBulkServer
        {
            get { return srcBulkServer; }
            set
            {
                srcBulkServer = value;
                
            }
        }

        /// <summary>
        /// destination database Server
        /// </summary>
        private string destBulkServer;
        public string DestBulkServer
        {
            get { return destBulkServer; }
            set
            {
                destBulkServer = value;                
            }
        }

        /// <summary>
        /// get/set the impersonation flag for the destination connection
        /// </summary>
        public bool ImpersonateDestinationConnection
        {
            // Reads and writes the destination instance directly. No copy is kept in this model.
            get { return destinationDatabase.ImpersonateDBConnection; }
            set { destinationDatabase.ImpersonateDBConnection = value; }
        }

        /// <summary>
        /// get/set the impersonation flag for the source connection
        /// </summary>
        public bool ImpersonateSourceConnection
        {
            get { return sourceDatabase.ImpersonateDBConnection; }
            set { sourceDatabase.ImpersonateDBConnection = value; }
        }

        /// <summary>
        /// get/set the impersonation access token to use for the destination connection
        /// </summary>
        public IntPtr DestinationAccessToken
        {
            // Holds a native handle. This model neither opens nor closes it, so ownership stays
            // with whoever supplies it.
            get { return destinationDatabase.AccessToken; }
            set { destinationDatabase.AccessToken = value; }
        }

        /// <summary>
        /// get/set the impersonation access token to use for the source connection
        /// </summary>
        public IntPtr SourceAccessToken
        {
            get { return sourceDatabase.AccessToken; }
            set { sourceDatabase.AccessToken = value; }
        }

        /// <summary>
        /// gets the mail server type for the destination (exchange, domino, ...)
        /// </summary>
        public MailStoreType DestMailPlatform
        {
            // Read-only here. The value comes from the destination instance.
            get { return destinationDatabase.MailPlatform; }
        }
    }
}
