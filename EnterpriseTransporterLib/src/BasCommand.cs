using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter {
    /// <summary>
    /// Base class for sending BAS command to the device
    /// </summary>
    public abstract class BasCommand {
        /// <summary>
        /// The BAS settings are static, so all commands in the process share one set of credentials
        /// and options.
        /// </summary>
        public static string BasUserName {
            get { return basUserName; }
            set { basUserName = value; }
        }

        public static string BasPassword {
            get { return basPassword; }
            set { basPassword = value; }
        }

        public static string BuaPath {
            get { return buaPath; }
            set { buaPath = value; }
        }
		
		public static string BasAuthType {
            get { return basAuthType; }
            set { basAuthType = value; }
        }

        public static string BasDomain {
            get { return basDomain; }
            set { basDomain = value; }
        }

        protected IDestinationDatabase DestinationDb {
            get { return destinationDb; }
            set { destinationDb = value; }
        }

        public static BasValidationState TestCallResult {
            get { return testCallResult; }
            set { testCallResult = value; }
        }

        /// <summary>
        /// Event handler for BAS error events
        /// </summary>
        public static event EventHandler<EventArgs> BasErrorEvent;

        public static int BasErrorCountThreshold {
            get { return basErrorCountThreshold; }
            set { basErrorCountThreshold = value; }
        }

        #region Private Member Variables
        // User name and Password variables for BAS authentication
        // The authentication user must have permission to assign users
        // and assign software configs.
        private static string basUserName;
        private static string basPassword;
        private static string basAuthType;
        private static string basDomain;

        // Directory that holds the BUA executable
        private static string buaPath;
        private static BasValidationState testCallResult = BasValidationState.Unknown;     // the test call result, Unknown if no test call is made
        private IDestinationDatabase destinationDb;

        /// <summary>
        /// Compared for equality in LogBasError; 0 turns the abort off.
        /// </summary>
        private static int basErrorCountThreshold;  // maximum number of BAS errors before abort, 0==unlimited

        /// <summary>
        /// Process-wide and never reset in this class; changed only through Interlocked.
        /// </summary>
        private static int basErrorCount;       // Number of times BAS command has failed
        #endregion

        public abstract BasValidationState TestBasCommand();

        public abstract BasValidationState ConfigureBasUser(BlackBerryUser user);

        protected BasCommand(IDestinationDatabase db) {
            DestinationDb = db;
        }

        /// <summary>
        /// Create the authentication options based on the auth
        /// type and set the values
        /// </summary>
        /// <returns>Authentication options</returns>
        protected static string CreateAuthOptions() {
            // Both values are always quoted, so null or empty credentials are sent as "". Example:
            // -username "admin" -password "p w".
            string authOptions = " -username " + QuoteArgument(BasUserName) + " -password " + QuoteArgument(BasPassword);

            if (!String.IsNullOrEmpty(BasAuthType)){
                // ad_auth without a domain adds no auth switch, the same as bas_auth, which never
                // adds one.
                if (BasAuthType == "ad_auth" && !String.IsNullOrEmpty(BasDomain)) {
                    authOptions += " -ad_auth -domain " + QuoteArgument(BasDomain);
                } else if(BasAuthType == "mailbox_auth") {
                    authOptions += " -mailbox_auth";
                }
            }
            return authOptions;
        }

        /// <summary>
        /// Encloses a value in quotes so that it is passed as a single
        /// command line argument
        /// </summary>
        /// <param name="value">Value to quote</param>
        /// <returns>Quoted and escaped value</returns>
        protected static string QuoteArgument(string value) {
            // Follows the Windows command line convention. Backslashes stay literal except before
            // a quote, where each one is doubled and the quote is escaped. Examples: a"b becomes
            // "a\"b", C:\dir\ becomes "C:\dir\\", and null becomes "".
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? String.Empty) {
                if (c == '\\') {
                    backslashes++;
                    continue;
                }
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(c);
            }
            // Trailing backslashes are doubled so that the closing quote is not escaped.
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        public void LogBasError() {
            int errorCount = Interlocked.Increment(ref basErrorCount);
            Log.Warning("A BAS error has been logged {0} times.", errorCount); 
            // Raised only when the count equals the threshold, so the event fires once however
            // many errors follow.
            if ((BasErrorCountThreshold > 0) && (errorCount == BasErrorCountThreshold)) {
                Log.Error("Aborting migration due to maximum number of BAS errors being reached. Assignments for active users will still be attempted.");
                OnBasErrorEvent(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises a BasErrorEvent event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBasErrorEvent(EventArgs e) {
            if (null != BasErrorEvent) {
                BasErrorEvent(this, e);
            }
        }

        
        private const int THRESHOLD_TIME = 30;
        private Stopwatch assignmentStopWatch;

        protected void StartAssignmentStopwatch() {
            assignmentStopWatch = Stopwatch.StartNew();
            assignmentStopWatch.Start();            
        }

        protected void EndAssignmentStopwatch() {
            assignmentStopWatch.Stop();
        }

        /// <summary>
        /// StartAssignmentStopwatch must have been called on this instance first. Seconds are
        /// rounded to 2 places before the 30-second test, so 30.004 does not warn.
        /// </summary>
        protected bool CheckAssignmentTime(string assignmentType, string userEmail) {
            bool warning = false;

            TimeSpan assignmentTime = assignmentStopWatch.Elapsed;
            double assignmentTimeSeconds = Math.Round((double)assignmentTime.TotalSeconds,2);
            Log.Debug("{{{0}}} {1} assignment took {2} second(s)", userEmail, assignmentType, assignmentTimeSeconds);
            if (assignmentTimeSeconds > 30) {
                Log.ConsoleWarning("{{{0}}} The amount of time taken for {1} assignment is above the threshold of {2} seconds", userEmail, assignmentType, THRESHOLD_TIME);
                warning = true;
            }

            return warning;
        }

    }
}
