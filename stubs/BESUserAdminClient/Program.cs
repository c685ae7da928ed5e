// Stand-in for BESUserAdminClient.exe, the BlackBerry Enterprise Server User Administration client
// that BuaBasCommand runs for destinations below schema 5.0.1. The BlackBerry Administration Service
// commands other machines and cannot run here: this program only checks the command line
// (BasCommandLine and the authentication options of BasCommand.CreateAuthOptions) and exits 0 for a
// well-formed one, or 1 with the reason on standard error.
using System;
using System.Collections.Generic;

namespace Enterprise.Brk.AdminWsProxy
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> options;
            string error = BasCommandLine.Check(args, out options);
            if (error == null && (BasCommandLine.Value(options, "-username").Length == 0 || BasCommandLine.Value(options, "-password").Length == 0))
            {
                error = "Login failed: -username and -password are required";
            }
            if (error == null && options.ContainsKey("-ad_auth") && BasCommandLine.Value(options, "-domain").Length == 0)
            {
                error = "-ad_auth needs -domain";
            }
            if (error != null)
            {
                Console.Error.WriteLine("Error: " + error);
                return 1;
            }
            Console.Error.WriteLine("Command completed successfully");
            return 0;
        }
    }
}
