using System;
using System.Diagnostics;
using System.Management;
using System.ComponentModel;
using System.Security.Principal;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter {
    /// <summary>
    /// Class for executing BAS commands on a local BES using BUA assignments
    /// </summary>
    class BuaBasCommand : BasCommand {

        /// <summary>
        /// Constructor for BUA BAS Command
        /// </summary>
        public BuaBasCommand(IDestinationDatabase db)
            : base(db) {
        }

        /// <summary>
        /// Execute BAS Test call
        /// </summary>
        /// <returns></returns>
        public override BasValidationState TestBasCommand() {
            BasValidationState result = BasValidationState.Unknown;

            // Targets the first row of the cached server table; with no server rows the indexer
            // throws before any BUA call is made.
            string destinationServer = DestinationDb.GetServers(false).Rows[0]["ServiceName"].ToString();

            Log.ConsoleInfo("Performing test BUA call");
            string arguments = " -stats -service -b " + QuoteArgument(destinationServer);

            // login
            result = DoBasCall(arguments, "Test");

            // store test call results
            BasCommand.TestCallResult = result;
            // TestCallResult lives on the BasCommand type, so every instance sees this result;
            // ConfigureBasUser refuses to run unless it holds a success value.
            if (result == BasValidationState.Success) {
                Log.ConsoleInfo("Test BUA call succeeded");

            } else if (result == BasValidationState.SuccessWithWarning) {
                Log.ConsoleWarning("Test BUA call succeeded with warning(s)");

            } else {
                Log.ConsoleWarning("Test BUA call failed, BAS assignments unavailable");
            }

            return result;
        }

        /// <summary>
        /// Run the BUA for configuring a user's attributes
        /// </summary>
        /// <param name="user">User to configure for the destination blackberry server</param>
        /// <returns></returns>
        public override BasValidationState ConfigureBasUser(BlackBerryUser user) {
            // Unknown, meaning no test call has run yet, also lands here and is returned unchanged
            // without starting the BUA.
            if ((BasCommand.TestCallResult != BasValidationState.Success) &&
                (BasCommand.TestCallResult != BasValidationState.SuccessWithWarning)) {
                Log.Debug("{{{0}}} Skipping BUA assignments.  BUA is not installed or test call failed.", user.Email);
                return BasCommand.TestCallResult;
            }
            // Attempt the assignments, if either one fails,
            // then the user fails to migrate
            BasValidationState assignIppResult = BasValidationState.Unknown;
            BasValidationState assignSwcResult = BasValidationState.Unknown;

            // Enclose attributes where possible in quotes in cases of spaces
            string destinationGroup = QuoteArgument(user.DestGroup);
            string destinationItPolicy = QuoteArgument(user.DestITPolicy);
            string destinationSoftwareConfig = QuoteArgument(user.DestSWConfig);

            // NOTE: the order of the assignments matter specifically applying the IT Policy last
            // seems to fix sync issues for some Setup Applications.
            string args = " -u " + QuoteArgument(user.Email) + " -utype email_address -change";
            // Group and IT policy share one -change call; the software config goes in a second
            // call made afterwards.
            if (user.DestGroup != null && user.DestGroup.Length > 0) {
                args += " -group " + destinationGroup;
                Log.ConsoleInfo("{{{0}}} Assigning user to Group: {1}", user.Email, destinationGroup);
            }

            if (user.DestITPolicy != null && user.DestITPolicy.Length > 0) {
                args += " -it_policy " + destinationItPolicy;
                Log.ConsoleInfo("{{{0}}} Assigning user to IT Policy: {1}", user.Email, destinationItPolicy);
            }

            // With neither group nor policy set, no process is started and this half counts as
            // Success.
            if ((user.DestGroup != null && user.DestGroup.Length > 0) || (user.DestITPolicy != null && user.DestITPolicy.Length > 0)) {
                assignIppResult = DoBasCall(args, user.Email);
                if (assignIppResult == BasValidationState.Success || assignIppResult == BasValidationState.SuccessWithWarning) {
                    Log.ConsoleInfo("{{{0}}} Group/IT Policy assignment successful", user.Email);
                } else {
                    // an error has ocurred
                    LogBasError();
                    Log.ConsoleError("{{{0}}} Group/IT Policy assignment failed", user.Email);
                }
            } else {
                // if no attributes were assigned, then we are ok
                assignIppResult = BasValidationState.Success;
            }

            if (user.DestSWConfig != null && user.DestSWConfig.Length > 0) {
                // assign software config
                Log.ConsoleInfo("{{{0}}} Assigning user to Software Config: {1}", user.Email, destinationSoftwareConfig);
                string args2 = " -u " + QuoteArgument(user.Email) + " -utype email_address -assign_swconfig -sw " + destinationSoftwareConfig;
                assignSwcResult = DoBasCall(args2, user.Email);
                if (assignSwcResult == BasValidationState.Success || assignSwcResult == BasValidationState.SuccessWithWarning) {
                    Log.ConsoleInfo("{{{0}}} Software Config assignment successful", user.Email);
                } else {
                    // log error 
                    LogBasError();
                    Log.ConsoleError("{{{0}}} Software Config assignment failed", user.Email);
                }
            } else {
                // if no Sw config defined, then we are ok
                assignSwcResult = BasValidationState.Success;
            }

            // return results of both assignments
            BasValidationState result = BasValidationState.Unknown;
            // Success only when both halves succeed; otherwise the group/policy result wins over
            // the software config one. Example: CallFailed then Success gives CallFailed; Success
            // then SuccessWithWarning gives SuccessWithWarning.
            if ((assignIppResult == BasValidationState.Success) && (assignSwcResult == BasValidationState.Success)) {
                result = BasValidationState.Success;
            } else if (assignIppResult != BasValidationState.Success) {
                result = assignIppResult;
            } else {
                result = assignSwcResult;
            }

            return result;
        }


        /// <summary>
        /// Run the BUA and execute BAS commands
        /// </summary>
        /// <param name="arguments">Command line arguments to use for BUA</param>
        /// <returns>Validation state of the call</returns>
        private BasValidationState DoBasCall(string arguments,string userEmail) {

            BasValidationState state = BasValidationState.Unknown;
            int exitCode;
            
            
            // kick off the BUA and redirect standard error
            string filename = BasCommand.BuaPath + "BESUserAdminClient.exe";

            // determine Login authentication arguments based on props file
            string authOptions=CreateAuthOptions();
            
            Log.ConsoleInfo("Starting BAS call using BUA");
            ProcessStartInfo info = new ProcessStartInfo();
            // BuaPath must end in a backslash because the executable name is appended directly;
            // the working directory below strips it again.
            info.FileName = filename;
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.WorkingDirectory = BasCommand.BuaPath.TrimEnd('\\');
            info.Arguments = arguments + authOptions;
            // Standard error is read to the end before WaitForExit so the child cannot stall on a
            // full pipe while this thread waits.
            info.RedirectStandardError = true;

            try {
                // The timed span covers process start, reading all output and exit.
                StartAssignmentStopwatch();
                Process process = Process.Start(info);
                
                Log.Debug("{{{0}}} BUA console output: \n{1}", userEmail, process.StandardError.ReadToEnd());
                process.WaitForExit();
                EndAssignmentStopwatch();
                exitCode = process.ExitCode;
                process.Dispose();

                string assignmentType = "";
                // The kind is inferred from the argument text, so the test call is labelled
                // Group/IT Policy too.
                if (arguments.Contains("-assign_swconfig")) {
                    assignmentType = "Software Config";
                } else {
                    assignmentType = "Group/IT Policy";    
                }

                // A warning only turns exit code 0 into SuccessWithWarning; a nonzero exit is
                // CallFailed whatever the timing.
                bool warning = CheckAssignmentTime(assignmentType, userEmail);               

                if (exitCode == 0) {
                    if (warning) {
                        Log.ConsoleWarning("{{{0}}} BUA call completed successfully with warning(s).",userEmail);
                        state = BasValidationState.SuccessWithWarning;                    
                    }
                    else {
                        Log.ConsoleInfo("{{{0}}} BUA call completed successfully.", userEmail);
                        state = BasValidationState.Success;
                    }
                } else {
                    Log.ConsoleError("{{{0}}} BUA call failed.",userEmail);
                    state = BasValidationState.CallFailed;
                }
            } catch (Win32Exception ex) {
                // Process.Start raises Win32Exception when the executable cannot be found or
                // launched; other exceptions reach the caller.
                Log.Error("{{{0}}} Failed to launch BUA process: {1}", userEmail, ex.Message);
                state = BasValidationState.CallFailed;
            }

            return state;
        }

    }
}
