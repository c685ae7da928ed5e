/*
 * Runs BAS administration commands through generated SOAP proxies: one for admin commands and one
 * for utility calls. Before first use, the static constructor changes certificate validation and
 * the Expect: 100-continue setting for all ServicePointManager connections.
 * SetAuthenticationCredentials resolves the BAS host once for all instances, points both proxies
 * at it, has the utility service encode the user name and stores that name as credentials on the
 * admin proxy. DoBasCall authenticates on first use and maps each command's outcome to a
 * BasValidationState. The static TestCallResult from TestBasCommand decides whether
 * ConfigureBasUser sends anything at all.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Enterprise.Brk.AdminWsProxy;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    //Uses web service code generated from the BAS WSDL.
    //Contains code to set destination policy and groups, and to set
    //destination software config settings (wireless lan, MVS)
    public class WSBasCommand : BasCommand, IDisposable
    {
        /// <summary>
        /// Both retry loops run at most this many passes and leave early by setting their index to
        /// 2, so that literal must stay equal to this value.
        /// </summary>
        public const int MaxRetryAttempts = 2;
        /// <summary>
        /// The admin proxy runs commands and carries the credentials; the utility proxy is only
        /// used to encode the user name.
        /// </summary>
        private BAAServiceAdmin adminWebService;
        private BAAServiceUtil utilWebService;
        /// <summary>
        /// Set per instance, so a new WSBasCommand authenticates again on its first DoBasCall, even
        /// after another instance has already done so.
        /// </summary>
        private bool credentialSet;
        /// <summary>
        /// Shared by all instances; it is read from the destination database on the first
        /// SetAuthenticationCredentials call while it is null, or assigned through BasHostName.
        /// </summary>
        private static string basHostName;

        static WSBasCommand()
        {
            // Accept certificates with an untrusted root only for the hosts listed in
            // certValidationExcludedHosts (certificates with unknown issuer trust chain).
            System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                X509Utilities.ValidateCertIgnoreUntrustedRoot;

            // Don't use the Expect: 100-continue header when calling BAS as it causes
            // openssl to drop activity when using special renegotiation mode.
            System.Net.ServicePointManager.Expect100Continue = false;
        }

        public WSBasCommand(IDestinationDatabase db)
            : base(db)
        {
            this.adminWebService = new BAAServiceAdmin();
            this.utilWebService = new BAAServiceUtil();
        }

        /// <summary>
        /// Returns Success only after the encoded user name has been obtained and stored.
        /// Recognised failures return BasUrlNotFound, BasNotRunning, OperationTimedOut or
        /// CallFailed, and Unknown is returned when AD authentication has no domain.
        /// </summary>
        public BasValidationState SetAuthenticationCredentials()
        {
            BasValidationState bvs = BasValidationState.Unknown;

            // Null means no lookup has happened yet. An empty host returned by the database is
            // cached too, so later calls skip the lookup and return BasUrlNotFound straight away.
            if (WSBasCommand.basHostName == null)
            {
                WSBasCommand.basHostName = DestinationDb.GetBasHostName();
            }
            else
            {
                Log.Debug("Found basUrl: {0}", WSBasCommand.basHostName);
            }

            if (string.IsNullOrEmpty(WSBasCommand.basHostName))
            {
                Log.Error("BAS DNS hostname could not be retrieved");
                return BasValidationState.BasUrlNotFound;
            }

            Log.ConsoleInfo("Connecting to BAS: {0}", WSBasCommand.BasHostName);

            // Set webservice endpoints to use BAS DNS name
            this.adminWebService.Url = "https://" + WSBasCommand.BasHostName + "/baaws/admin/ws?wsdl";
            this.utilWebService.Url = "https://" + WSBasCommand.BasHostName + "/baaws/core/wsutil?wsdl";

            // Use webservice for authentication
            encodeUsername encodeObj = new encodeUsername();
            encodeObj.username = BasCommand.BasUserName;
            
            // An empty auth type, or bas_auth, sends the plain user name. Any other type marks the
            // request as external: ad_auth also needs BasDomain, and mailbox_auth picks its
            // identifier from the destination mail platform. Other types, and mailbox_auth on any
            // other platform, send the external type with no domain or identifier.
            if (!string.IsNullOrEmpty(BasCommand.BasAuthType) &&
                BasCommand.BasAuthType != "bas_auth")
            {
                ExternalAuthenticatorTypesEnum e = new ExternalAuthenticatorTypesEnum();
                e.@enum = ExternalAuthenticatorTypesEnumType.value2;
                e.enumSpecified = true;
                encodeObj.type = e;

                if (BasCommand.BasAuthType == "ad_auth")
                {
                    if (string.IsNullOrEmpty(BasCommand.BasDomain))
                    {
                        Log.Error("Active Directory domain for BAS must be specified.");
                        // Returns Unknown without contacting BAS, so credentials stay unset and
                        // the next DoBasCall tries again.
                        return bvs;
                    }

                    encodeObj.domain = BasCommand.BasDomain;
                    encodeObj.identifier = 111;
                }
                else if (BasCommand.BasAuthType == "mailbox_auth" &&
                    DestinationDatabase.Instance.MailPlatform == MailStoreType.Notes)
                {
                    encodeObj.identifier = 101;
                }
                else if (BasCommand.BasAuthType == "mailbox_auth" &&
                    DestinationDatabase.Instance.MailPlatform == MailStoreType.GroupWise)
                {
                    encodeObj.identifier = 102;
                }
            }

            // Since this is the very beginning of the program, we retry if we get the
            // unusual NET error where the SSL negotiation exchange drops out. This is only
            // known one-off issue where we retry once and give up if it happens again.
            for (int i = 0; i < MaxRetryAttempts; i++)
            {
                try
                {
                    encodeUsernameResponse encodedUsernameResponse = null;
                    encodedUsernameResponse = this.utilWebService.encodeUsername(encodeObj);
                    // Setting i to 2 ends the loop after this pass.
                    i = 2;
                    string encodedUsername = encodedUsernameResponse.returnValue;

                    // Workaround websrvice object generator limitation:  have to
                    // assign the encoded username with password; you can't pass a 
                    // set of new Credentials to the webservice call.
                    Log.Debug("Encoded username for BAS calls is: {0}", encodedUsername);
                    // Only the admin proxy receives credentials, since every later command goes
                    // through it.
                    this.adminWebService.Credentials = 
                        new NetworkCredential(encodedUsername, BasCommand.BasPassword);
                    this.adminWebService.PreAuthenticate = true;
                    this.credentialSet = true;
                    bvs = BasValidationState.Success;
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("Could not create SSL/TLS secure channel"))
                    {
                        if (i == (MaxRetryAttempts - 1))
                        {
                            bvs = BasValidationState.CallFailed;
                        }

                        Log.Error("AdminWS: Exception setting up BAS user authentication credentials.  **Retrying call**: {0}", ex.Message);
                    }
                    else if (ex.Message.Contains("System.Net.Sockets.SocketException: No connection could be made because the target machine actively refused it"))
                    {
                        Log.ConsoleError("AdminWS: BAS is not running on the destination server, or it is blocking a remote access");
                        bvs = BasValidationState.BasNotRunning;
                        i = 2;
                    }
                    else if (ex.Message.Contains("The operation has timed out"))
                    {
                        Log.ConsoleError("AdminWS: Failed to connect: {0}", ex.Message);
                        Log.ConsoleError("Please verify that your network settings and/or IE proxy settings allow you to connect to the BAS");
                        bvs = BasValidationState.OperationTimedOut;
                        i = 2;
                    }
                    else
                    {
                        Log.ConsoleError("AdminWS: Exception setting up BAS user authentication credentials: {0}", ex.Message);
                        bvs = BasValidationState.CallFailed;
                        i = 2;
                    }
                }
            }

            return bvs;
        }

        /// <summary>
        /// Uses a group listing as the test command and stores its state in the static
        /// TestCallResult, which ConfigureBasUser checks for every user on every instance.
        /// </summary>
        override public BasValidationState TestBasCommand()
        {
            BasValidationState bvs = BasValidationState.Unknown;
            Log.ConsoleInfo("Performing test BAS call");

            //Test BAS auth and connection by quering BAS for groups
            List<string> arguments = new List<string>();
            arguments.Add("-list");
            arguments.Add("-groups");
            bvs = DoBasCall(arguments, null);
            BasCommand.TestCallResult = bvs;

            if (bvs == BasValidationState.Success)
            {
                Log.ConsoleInfo("Test BAS call succeeded");
            }
            else if (bvs == BasValidationState.SuccessWithWarning)
            {
                Log.ConsoleWarning("Test BAS call succeeded with warning(s)");
            }
            else
            {
                Log.ConsoleWarning("Test BAS call failed, BAS assignments unavailable");
            }

            return bvs;
        }

        // Contains code to set destination policy and groups,
        // and to set destination software config settings (wireless lan, MVS)
        override public BasValidationState ConfigureBasUser(BlackBerryUser user)
        {
            // When the test call did not succeed, the test result is returned unchanged for each
            // user and nothing is sent to BAS.
            if (BasCommand.TestCallResult != BasValidationState.Success &&
                BasCommand.TestCallResult != BasValidationState.SuccessWithWarning)
            {
                Log.Debug("{{{0}}} Skipping BAS assignments.  BAS test call failed.", user.Email);
                return BasCommand.TestCallResult;
            }

            BasValidationState bvsPolicyCall = BasValidationState.Unknown;
            BasValidationState bvsSwCall = BasValidationState.Unknown;
            List<string> arguments;

            //First Action:  Assign Policy and Group for user
            //
            arguments = new List<string>();
            arguments.Add("-u");
            arguments.Add(user.Email);
            arguments.Add("-utype");
            arguments.Add("email_address");
            arguments.Add("-change");

            // Group and IT policy share one -change command, and each is added only when
            // non-empty. With neither set, no call is made and this step counts as Success.
            if (user.DestGroup != null && user.DestGroup.Length > 0)
            {
                arguments.Add("-group");
                arguments.Add(user.DestGroup);
                Log.ConsoleInfo("{{{0}}} Assigning user to Group: {1}", user.Email, user.DestGroup);
            }

            if (user.DestITPolicy != null && user.DestITPolicy.Length > 0)
            {
                arguments.Add("-it_policy");
                arguments.Add(user.DestITPolicy);
                Log.ConsoleInfo("{{{0}}} Assigning user to IT Policy: {1}", user.Email, user.DestITPolicy);
            }

            if ((user.DestGroup != null && user.DestGroup.Length > 0) ||
                (user.DestITPolicy != null && user.DestITPolicy.Length > 0))
            {
                bvsPolicyCall = DoBasCall(arguments, user.Email);

                if (bvsPolicyCall == BasValidationState.Success || bvsPolicyCall == BasValidationState.SuccessWithWarning)
                {
                    Log.ConsoleInfo("{{{0}}} Group/IT Policy assignment successful", user.Email);
                }
                else
                {
                    LogBasError();
                    Log.ConsoleError("{{{0}}} Group/IT Policy assignment failed", user.Email);
                }
            }
            else
            {
                bvsPolicyCall = BasValidationState.Success;
            }

            //Second Action:  Assign Software for user
            //
            if (user.DestSWConfig != null && user.DestSWConfig.Length > 0)
            {
                // The software config command runs even if the group and policy command failed, so
                // a user can end up with only one of the two applied.
                Log.ConsoleInfo("{{{0}}} Assigning user to Software Config: {1}", user.Email, user.DestSWConfig);

                arguments = new List<string>();
                arguments.Add("-u");
                arguments.Add(user.Email);
                arguments.Add("-utype");
                arguments.Add("email_address");
                arguments.Add("-assign_swconfig");
                arguments.Add("-sw");
                arguments.Add(user.DestSWConfig);
                bvsSwCall = DoBasCall(arguments, user.Email);

                if (bvsSwCall == BasValidationState.Success || bvsSwCall == BasValidationState.SuccessWithWarning)
                {
                    Log.ConsoleInfo("{{{0}}} Software Config assignment successful", user.Email);
                }
                else
                {
                    LogBasError();
                    Log.ConsoleError("{{{0}}} Software Config assignment failed", user.Email);
                }
            }
            else
            {
                bvsSwCall = BasValidationState.Success;
            }

            // The policy result wins whenever it is not plain Success. For example, policy
            // SuccessWithWarning with software CallFailed returns SuccessWithWarning, and policy
            // Success with software SuccessWithWarning also returns SuccessWithWarning.
            BasValidationState finalState = BasValidationState.Unknown;

            if (bvsPolicyCall != BasValidationState.Success)
            {
                finalState = bvsPolicyCall;
            }
            else if (bvsSwCall != BasValidationState.Success)
            {
                finalState = bvsSwCall;
            }
            else
            {
                finalState = BasValidationState.Success;
            }

            return finalState;
        }

        /// <summary>
        /// Authenticates lazily, returning the SetAuthenticationCredentials state if that was not
        /// Success. Otherwise the result is Success, SuccessWithWarning when the assignment time
        /// check flagged the call, or CallFailed for a failed return status or an exception. It is
        /// Unauthorized when the exception message contains Unauthorized.
        /// </summary>
        BasValidationState DoBasCall(List<string> arguments, string userEmail)
        {
            BasValidationState retval = BasValidationState.Unknown;

            if (!this.CredentialSet)
            {
                if ((retval = SetAuthenticationCredentials()) != BasValidationState.Success)
                {
                    return retval;
                }
            }

            string[] args = arguments.ToArray();
            executeCmdResponse response = null;
            ExecuteCmdResult result = null;
            
            try
            {
                Log.ConsoleInfo("{{{0}}} Starting BAS call using AdminWS", userEmail);
                // Set by CheckAssignmentTime from the stopwatch around executeCmd; it can only
                // turn a successful call into SuccessWithWarning.
                bool assignmentTimeFlag = false;

                // Since this is the very beginning of the program, we retry if we get the
                // unusual NET error where the SSL negotiation exchange drops out. This is only
                // known one-off issue where we retry once and give up if it happens again.
                for (int i = 0; i < MaxRetryAttempts; i++)
                {
                    try
                    {
                        this.StartAssignmentStopwatch();
                        response = this.adminWebService.executeCmd(args);
                        this.EndAssignmentStopwatch();

                        // Any command containing -assign_swconfig is timed as Software Config;
                        // everything else, including the test listing, is timed as Group/IT
                        // Policy.
                        string origAssignment = arguments.Contains("-assign_swconfig") ? 
                            "Software Config" : "Group/IT Policy";

                        assignmentTimeFlag = this.CheckAssignmentTime(origAssignment, userEmail);

                        result = response.returnValue;
                        i = 2;
                    }
                    catch (System.Net.WebException ex)
                    {
                        if (ex.Message.Contains("Could not create SSL/TLS secure channel"))
                        {
                            if (i == (MaxRetryAttempts - 1))
                            {
                                throw;
                            }

                            Log.Error("{{{0}}} AdminWS: Error running BAS call. **Retrying call**: {1}", userEmail, ex.ToString());
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }

                // Only return code value1 is treated as success; any other code is logged with the
                // message BAS returned.
                if (result.executeCmdReturnStatus.code == ExecuteCmdReturnStatusEnumType.value1)
                {
                    if (assignmentTimeFlag)
                    {
                        Log.ConsoleWarning("{{{0}}} BAS call completed successfully with warning(s).", userEmail);
                        retval = BasValidationState.SuccessWithWarning;
                    }
                    else
                    {
                        Log.ConsoleInfo("{{{0}}} BAS call completed successfully.", userEmail);
                        retval = BasValidationState.Success;
                    }
                }
                else
                {
                    // Something failed
                    string message = result.executeCmdReturnStatus.message;
                    Log.ConsoleError("{{{0}}} BAS call failed: {1}", userEmail, message);
                    retval = BasValidationState.CallFailed;
                }
            }
            catch (Exception ex)
            {
                // Authorization failures are recognised by text in the exception message, not by
                // exception type or status code.
                if (ex.Message.Contains("Unauthorized"))
                {
                    Log.Error("{{{0}}} '{1}' is not authorized to connect the BAS '{2}'", userEmail, BasCommand.BasUserName, 
                        WSBasCommand.BasHostName);
                    retval = BasValidationState.Unauthorized;
                }
                else
                {
                    Log.Error("{{{0}}} Exception running BAS command: {1}", userEmail, ex.ToString());
                    retval = BasValidationState.CallFailed;
                }
            }

            return retval;
        }


        /// <summary>
        /// True once SetAuthenticationCredentials has stored credentials on this instance.
        /// </summary>
        public bool CredentialSet
        {
            get { return credentialSet; }
        }

        /// <summary>
        /// A new value only takes effect for an instance whose credentials are not yet set, because
        /// SetAuthenticationCredentials, which sets the proxy URLs, runs only until it succeeds.
        /// </summary>
        public static string BasHostName
        {
            get { return basHostName; }
            set { basHostName = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases both proxies on an explicit Dispose; with disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.adminWebService.Dispose();
                this.utilWebService.Dispose();
            }
        }
        #endregion
    }
}
