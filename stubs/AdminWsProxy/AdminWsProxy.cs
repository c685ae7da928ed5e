// Stand-in for the web-service proxies generated from the BlackBerry Administration Service WSDL
// (namespace Enterprise.Brk.AdminWsProxy). The BAS commands other machines and cannot run here:
// these classes keep only the members WSBasCommand calls and answer in-process. executeCmd checks
// the command (BasCommandLine) and answers value1 for a well-formed one; a call without a user
// name and password fails as the web service does, with "(401) Unauthorized".
using System;
using System.Collections.Generic;
using System.Net;

namespace Enterprise.Brk.AdminWsProxy
{
    public enum ExternalAuthenticatorTypesEnumType
    {
        value1,
        value2
    }

    public enum ExecuteCmdReturnStatusEnumType
    {
        value1,
        value2
    }

    public class ExternalAuthenticatorTypesEnum
    {
        public ExternalAuthenticatorTypesEnumType @enum;
        public bool enumSpecified;
    }

    public class encodeUsername
    {
        public string username;
        public ExternalAuthenticatorTypesEnum type;
        public string domain;
        public int identifier;
    }

    public class encodeUsernameResponse
    {
        public string returnValue;
    }

    public class ExecuteCmdReturnStatus
    {
        public ExecuteCmdReturnStatusEnumType code;
        public string message;
    }

    public class ExecuteCmdResult
    {
        public ExecuteCmdReturnStatus executeCmdReturnStatus;
    }

    public class executeCmdResponse
    {
        public ExecuteCmdResult returnValue;
    }

    public class BAAServiceUtil : IDisposable
    {
        public string Url { get; set; }

        /// <summary>
        /// The login name: the user name alone for BAS authentication, else
        /// identifier, domain and user name of the external authenticator.
        /// </summary>
        public encodeUsernameResponse encodeUsername(encodeUsername request)
        {
            encodeUsernameResponse response = new encodeUsernameResponse();
            response.returnValue = request.username;
            if (request.type != null && request.type.enumSpecified)
            {
                response.returnValue = request.identifier + ":" + (request.domain ?? "") + "\\" + request.username;
            }
            return response;
        }

        public void Dispose()
        {
        }
    }

    public class BAAServiceAdmin : IDisposable
    {
        public string Url { get; set; }

        public ICredentials Credentials { get; set; }

        public bool PreAuthenticate { get; set; }

        public executeCmdResponse executeCmd(string[] args)
        {
            NetworkCredential credential = Credentials as NetworkCredential;
            if (credential == null || string.IsNullOrEmpty(credential.UserName) || string.IsNullOrEmpty(credential.Password))
            {
                throw new WebException("The request failed with HTTP status 401: The remote server returned an error: (401) Unauthorized.");
            }

            Dictionary<string, string> options;
            string error = BasCommandLine.Check(args, out options);
            executeCmdResponse response = new executeCmdResponse();
            response.returnValue = new ExecuteCmdResult();
            response.returnValue.executeCmdReturnStatus = new ExecuteCmdReturnStatus();
            response.returnValue.executeCmdReturnStatus.code = error == null ? ExecuteCmdReturnStatusEnumType.value1 : ExecuteCmdReturnStatusEnumType.value2;
            response.returnValue.executeCmdReturnStatus.message = error ?? "Success";
            return response;
        }

        public void Dispose()
        {
        }
    }
}
