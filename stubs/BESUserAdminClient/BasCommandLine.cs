// Stand-in code for the BlackBerry Administration Service command set, shared by the
// BESUserAdminClient.exe stand-in and the AdminWsProxy stand-in: it checks the commands that the
// Enterprise Transporter sends (BuaBasCommand, WSBasCommand) and says what is wrong with one.
using System;
using System.Collections.Generic;

namespace Enterprise.Brk.AdminWsProxy
{
    public static class BasCommandLine
    {
        private static readonly string[] valued = { "-u", "-utype", "-group", "-it_policy", "-sw", "-b", "-username", "-password", "-domain" };
        private static readonly string[] flags = { "-list", "-groups", "-change", "-assign_swconfig", "-stats", "-service", "-ad_auth", "-mailbox_auth" };
        private static readonly string[] commands = { "-list", "-stats", "-change", "-assign_swconfig" };

        /// <summary>
        /// Reads the options of a command line; null for a well-formed BAS command, else what is wrong.
        /// </summary>
        public static string Check(IList<string> args, out Dictionary<string, string> options)
        {
            options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Count; i++)
            {
                string name = args[i].ToLowerInvariant();
                if (options.ContainsKey(name))
                {
                    return "Option " + name + " is given twice";
                }
                if (Array.IndexOf(flags, name) >= 0)
                {
                    options.Add(name, null);
                }
                else if (Array.IndexOf(valued, name) >= 0 && i + 1 < args.Count)
                {
                    options.Add(name, args[++i]);
                }
                else
                {
                    return "Unknown option or missing value: " + args[i];
                }
            }

            List<string> given = new List<string>();
            foreach (string command in commands)
            {
                if (options.ContainsKey(command))
                {
                    given.Add(command);
                }
            }
            if (given.Count != 1)
            {
                return "Exactly one of -list, -stats, -change, -assign_swconfig is required";
            }
            switch (given[0])
            {
                case "-list":
                    return options.ContainsKey("-groups") ? null : "-list needs -groups";
                case "-stats":
                    return options.ContainsKey("-service") && !string.IsNullOrEmpty(Value(options, "-b")) ? null : "-stats needs -service -b <service>";
            }
            if (!Value(options, "-u").Contains("@") || Value(options, "-utype") != "email_address")
            {
                return "A user is named by -u <email address> -utype email_address";
            }
            if (given[0] == "-change")
            {
                return Value(options, "-group").Length > 0 || Value(options, "-it_policy").Length > 0 ? null : "-change needs -group or -it_policy";
            }
            return Value(options, "-sw").Length > 0 ? null : "-assign_swconfig needs -sw <software configuration>";
        }

        public static string Value(Dictionary<string, string> options, string name)
        {
            string value;
            return options.TryGetValue(name, out value) && value != null ? value : "";
        }
    }
}
