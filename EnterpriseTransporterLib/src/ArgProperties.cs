/*
 * Turns a command-line string array into a case-insensitive switch/value map, then validates it.
 * The constructor reads the tokens once and pairs each '-', '--' or '/' switch with one of three
 * things: an '=' value, the following bare token, or "true" when another switch or the end comes
 * next. AddParameter stores each real value and points a bare manifest file name at a default
 * folder. ProcessArgs works on the map the constructor built: it prints the header, rejects
 * unknown or conflicting switches with usage text, and returns true only once preview or execute
 * mode is settled.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
        using System;
        using System.Collections.Generic;
        using System.Reflection;
        using System.Text.RegularExpressions;
        using System.Collections.Specialized;
        using System.Collections.ObjectModel;

        /// <summary>
        /// Wrapper class for managing the command line arguments submitted to EnterpriseTransporter
        /// </summary>
        public class ArgProperties
        {
            /// <summary>
            /// Internal data structure for tracking cmd args
            /// </summary>
            private StringDictionary Parameters;

            /// <summary>
            /// Constructor for the arg list: will build the dictionary of supplied arguments
            /// </summary>
            /// <param name="args">standard string array containing arguments</param>
            public ArgProperties(string[] args)
            {
                this.Parameters = new StringDictionary();
                // Splitting with a limit of 3 gives one piece for a bare token ("blah"), two for a
                // switch ("/help" gives "", "help") and three for a switch with a value
                // ("--source=a.xml" gives "", "source", "a.xml"). The lookbehind only matches the
                // first '=' after the prefix, so "/k=a=b" yields the value "a=b". A token that
                // itself starts with '-' or '/' is always read as a switch.
                var splitter = new Regex("^-{1,2}|^/|(?<=^(?:-{1,2}|/)[^=]*)=", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Strips at most one optional quote from each end, independently, so "'a.xml\""
                // and "a.xml'" both become a.xml; quotes inside the value stay.
                var remover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Holds a switch that has been seen but not yet given a value; it carries over
                // from one token to the next.
                string currentKey = null;
                string[] argRemainder;

                foreach (var arg in args)
                {
                    // going to leverage regex to first find '-',--','/'
                    argRemainder = splitter.Split(arg, 3);

                    // StringDictionary lowercases its keys, so "/ManifestPath" and "/manifestpath"
                    // are the same key. Every Add is guarded by ContainsKey because a duplicate
                    // Add throws, which means the first value given for a key wins.
                    switch (argRemainder.Length)
                    {
                            // Found no match in the first two chars: continue on with our loop
                        case 1:
                            // A bare token is only kept when a switch is pending; a stray token
                            // with nothing pending, such as a lone "blah" as the first argument,
                            // is dropped.
                            if (currentKey != null)
                            {
                                if (!this.Parameters.ContainsKey(currentKey))
                                {
                                    argRemainder[0] = remover.Replace(argRemainder[0], "$1");

                                    this.AddParameter(currentKey, argRemainder[0]);
                                }
                            }

                            // Clearing here means a second bare token in a row is dropped:
                            // "/source a b" stores source=a and discards b.
                            currentKey = null;
                            break;
                        case 2:

                            // Found a match in the first two chars (the special chars): what follows must be argument identifier:
                            // if there was a previous split, which was resolved, then enter true for that setting
                            if (currentKey != null && !this.Parameters.ContainsKey(currentKey))
                            {
                                // The previous switch got no value before this new one, so it
                                // becomes a flag: "/console /preview" stores console=true.
                                this.Parameters.Add(currentKey, "true");
                            }

                            currentKey = argRemainder[1];
                            break;
                        case 3:

                            // Found a match in the first two chars (the special chars) and the value: 
                            // if there was a previous split, which was resolved, then enter true for that setting
                            if (currentKey != null && !this.Parameters.ContainsKey(currentKey))
                            {
                                // Same flag rule as for a two-part token: "/console /source=x"
                                // stores console=true before source=x.
                                this.Parameters.Add(currentKey, "true");
                            }

                            currentKey = argRemainder[1];

                            // If we have a follow-up string to the first match, go ahead and add that to params
                            // Remember - '=' will would cause this to trigger: 
                            // "/source=blah", "/source blah", "-source blah" etc
                            if (!this.Parameters.ContainsKey(currentKey))
                            {
                                // chop off any " or ' that start and end the value
                                argRemainder[2] = remover.Replace(argRemainder[2], "$1");
                                // The value goes through AddParameter so manifestpath rewriting
                                // applies; the "true" entries stored for flags bypass it.
                                this.AddParameter(currentKey, argRemainder[2]);
                            }

                            // Nothing is pending after an '=' value, so a bare token right after
                            // "/source=x" is dropped.
                            currentKey = null;
                            break;
                    }
                }

                // we need to catch hanger-on arguments, like '/help'
                if (currentKey != null)
                {
                    // known hanger on arguments:
                    // /help
                    if (!this.Parameters.ContainsKey(currentKey))
                    {
                        // A switch that ends the array, such as a final "/execute", becomes
                        // execute=true here.
                        this.Parameters.Add(currentKey, "true");
                    }
                }
            }

            /// <summary>
            /// Adds an argument's value; the manifest file is looked for in the manifests folder when its path isn't included (no '\' or '/' in it)
            /// </summary>
            private void AddParameter(string key, string value)
            {
                // Added first so the key exists; the assignment below then replaces the stored
                // value in place.
                this.Parameters.Add(key, value);

                // Only a value with no '\' and no '/' counts as a bare file name; "C:\m\a.xml" or
                // "sub/a.xml" are kept as given.
                if (key.Equals("manifestpath", StringComparison.OrdinalIgnoreCase) && !value.Contains("\\") && !value.Contains("/"))
                {
                    // "a.xml" becomes the roaming application-data folder plus a fixed subfolder
                    // path ending in Manifests\a.xml; the name itself is appended unchanged.
                    this.Parameters["manifestpath"] = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\Example Vendor\\BlackBerry Enterprise Transporter\\Manifests\\" +
                    value;
                }
            }

            /// <summary>
            /// The accessor for retrieving storing arg values: a remix of java calls
            /// </summary>
            public string this[string param]
            {
                get
                {
                    // Returns null for a switch that was never given, which ProcessArgs relies on
                    // for every presence test; the lookup ignores case.
                    return this.Parameters[param];
                }
            }

            /// <summary>
            /// Easy access all parameters
            /// </summary>
            public Collection<string> AllKeys
            {
                get
                {
                    // Copies the keys into a new list on each call, so callers can change the
                    // returned collection without touching the map; keys come back lowercase.
                    List<string> arr = new List<string>();

                    foreach (string key in this.Parameters.Keys)
                    {
                        arr.Add(key);
                    }

                    return new Collection<string>(arr);
                }
            }

            /// <summary>
            /// Get the number of params
            /// </summary>
            public int Count
            {
                get
                {
                    // Counts distinct switches, including flags stored as "true".
                    return this.Parameters.Count;
                }
            }

            /// <summary>
            /// Displays the app name and version
            /// </summary>
            public static void ShowAppHeader()
            {
                // The version comes from the assembly containing this code.
                var assembly = Assembly.GetExecutingAssembly();
                var version = assembly.GetName().Version;
                string strVersion = version.ToString();
                Console.WriteLine("\nBlackBerry Enterprise Transporter version: " + strVersion + "\n");
                Console.WriteLine("Copyright (c) 2009-2012 Northwind Devices Limited. All rights reserved\n");
            }

            /// <summary>
            /// Serves two functions:
            /// validate we have the right types of arguments
            /// return a help screen if required
            /// </summary>
            public bool ProcessArgs()
            {
                // The header is printed on every call, even when the arguments then fail.
                ShowAppHeader();

                string help =
                "EnterpriseTransporter /console /<preview|execute> /manifestPath [drive:][path] filename \n" +
                "[/dominopassword][/dominoid][drive:][path][IDfilename]\n" +
                "[/basusername /baspassword /basauthtype <ad_auth|bas_auth|mailbox_auth> /basdomain]\n\n" +
                " /console \t\tConsole Mode\n" +
                " /<preview|execute>\tpreview - Preview mode only.  Will not move users.\n\t\t\texecute - Execute mode.  Will move users.\n" +
                " /manifestPath\t\tManifest XML data location. \n" +
                " /basusername\t\tBlackBerry Administration Service user for Group/Policy/Software assignments. [5.0 target only] \n" +
                " /baspassword\t\tPassword for BlackBerry Administration Service user. [5.0 target only] \n" +
                " /basauthtype\t\tad_auth - Use Active Directory authentication for the BlackBerry Administration Service.\n\t\t\tbas_auth - Use native BlackBerry Administration Service authentication. [Default if blank]\n\t\t\tmailbox_auth - Use Domino Mailbox authentication for the BlackBerry Administration Service.\n" +
                " /basdomain\t\tActive Directory domain for BlackBerry Administration Service user [Use with 'ad_auth' only] \n" +
                " /dominopassword\tPassword for user.id file. [Domino platform only (Required)] \n" +
                " /dominoID\t\tPath to the user.id file. [Domino platform only Defaults to notes.ini] \n";

                // only these args are acceptable
                List<string> accepted = new List<string>();
                // Entries are lowercase to match the lowercased StringDictionary keys, so
                // "/manifestPath" from the usage text matches "manifestpath". "bypass" is accepted
                // here, but no check below reads it.
                accepted.Add("h");
                accepted.Add("help");
                accepted.Add("?");
                accepted.Add("preview");
                accepted.Add("execute");
                accepted.Add("manifestpath");
                accepted.Add("bypass");
                accepted.Add("console");
                accepted.Add("dominopassword");
                accepted.Add("dominoid");
                accepted.Add("baspassword");
                accepted.Add("basusername");
                accepted.Add("basdomain");
                accepted.Add("basauthtype");

                // print usage if no args
                if (this.Parameters.Count <= 0)
                {
                    // An empty array lands here, and so does one holding only stray bare tokens,
                    // since the constructor drops those.
                    Console.WriteLine(help);
                    return false;
                }

                // check for unrecognized args
                foreach (string key in this.AllKeys)
                {
                    // One unknown key stops validation and returns false after the usage text.
                    if (!accepted.Contains(key))
                    {
                        Console.WriteLine("ERROR: Unknown argument \"" + key + "\"\n");
                        Console.WriteLine(help);
                        return false;
                    }
                }

                // Any help switch takes precedence over all other checks, even when the remaining
                // arguments are valid.
                if (this.Parameters["h"] != null || this.Parameters["help"] != null || this.Parameters["?"] != null)
                {
                    Console.WriteLine(help);
                    return false;
                }
                else
                {
                    // Checks run in order and return at the first failure, so only one error is
                    // reported per call.
                    if (this.Parameters["preview"] != null && this.Parameters["execute"] != null)
                    {
                        Console.WriteLine("ERROR: Can not use /preview and /execute simultaneously\n");
                        Console.WriteLine(help);
                        return false;
                    }
                    else if (this.Parameters["preview"] == null && this.Parameters["execute"] == null)
                    {
                        Console.WriteLine("ERROR: Must specify either /preview or /execute mode\n");
                        Console.WriteLine(help);
                        return false;
                    }
                    else if (this.Parameters["preview"] != null && this.Parameters["preview"] != "true")
                    {
                        // Mode switches must be bare flags: "/preview=yes" or "/preview now"
                        // stores a value other than "true" and is rejected here.
                        Console.WriteLine("ERROR: Invalid value for \"preview\": {0}\n", this.Parameters["preview"]);
                        Console.WriteLine(help);
                        return false;
                    }
                    else if (this.Parameters["execute"] != null && this.Parameters["execute"] != "true")
                    {
                        Console.WriteLine("ERROR: Invalid value for \"execute\": {0}\n", this.Parameters["execute"]);
                        Console.WriteLine(help);
                        return false;
                    }
                    else if (this.Parameters["manifestpath"] == null)
                    {
                        Console.WriteLine("ERROR: /manifestPath must be specified\n");
                        Console.WriteLine(help);
                        return false;
                    }
                    else if (!System.IO.File.Exists(this.Parameters["manifestpath"]))
                    {
                        // Unlike most errors, a missing manifest or Domino id file prints no usage
                        // text.
                        Console.WriteLine("ERROR: Manifest file: {0} cannot be found\n", this.Parameters["manifestpath"]);
                        return false;
                    }
                    else if (this.Parameters["dominoid"] != null && this.Parameters["dominopassword"] == null)
                    {
                        // /dominopassword alone is accepted; only /dominoid requires it.
                        Console.WriteLine("ERROR: /dominopassword must be specified with dominoID\n");
                        Console.WriteLine(help);
                        return false;
                    }
                    else if (this.Parameters["dominoid"] != null && !System.IO.File.Exists(this.Parameters["dominoid"]))
                    {
                        Console.WriteLine("ERROR: Domino id file: {0} cannot be found\n", this.Parameters["dominoid"]);
                        return false;
                    }
                    else if ((this.Parameters["basusername"] != null && this.Parameters["baspassword"] == null) || (this.Parameters["baspassword"] != null && this.Parameters["basusername"] == null))
                    {
                        // Rejects either credential without the other, so after this point both
                        // are present or both are absent.
                        Console.WriteLine("ERROR: Both /basusername and /baspassword must be specified\n");
                        Console.WriteLine(help);
                        return false;
                    }

                    if (this.Parameters["basauthtype"] != null)
                    {
                        // Values are compared case-sensitively, so "AD_AUTH" fails; only keys are
                        // lowercased, and values are stored as typed.
                        if (this.Parameters["basauthtype"] != "ad_auth" && this.Parameters["basauthtype"] != "bas_auth" && this.Parameters["basauthtype"] != "mailbox_auth")
                        {
                            Console.WriteLine("ERROR: Invalid value for /basauthtype. Allowed options are <ad_auth|bas_auth|mailbox_auth>\n");
                            Console.WriteLine(help);
                            return false;
                        }
                        else if (this.Parameters["basusername"] == null && this.Parameters["baspassword"] == null)
                        {
                            // Given the pairing check above, this only fires when neither
                            // credential was supplied.
                            Console.WriteLine("ERROR: /basusername and /baspassword must be specified with /basauthtype\n");
                            Console.WriteLine(help);
                            return false;
                        }
                        else if (this.Parameters["basauthtype"] == "ad_auth" && this.Parameters["basdomain"] == null)
                        {
                            Console.WriteLine("ERROR: Must specify /basdomain with /basauthtype=ad_auth\n");
                            Console.WriteLine(help);
                            return false;
                        }
                    }

                    if (this.Parameters["basdomain"] != null)
                    {
                        // Any /basdomain needs /basauthtype=ad_auth; it is rejected as well when
                        // no auth type is given at all.
                        if (this.Parameters["basauthtype"] == null || this.Parameters["basauthtype"] != "ad_auth")
                        {
                            Console.WriteLine("ERROR: /basdomain can only be used with /basauthtype=ad_auth\n");
                            Console.WriteLine(help);
                            return false;
                        }
                    }

                    // By now exactly one of preview and execute is set, and its value is "true",
                    // so one of these branches returns true.
                    if (this.Parameters["preview"] != null)
                    {
                        Console.WriteLine("\n************************\nRunning in Preview Mode\n************************\n");
                        return true;
                    }
                    else if (this.Parameters["execute"] != null)
                    {
                        Console.WriteLine("\n***********************\nRunning in Execute Mode\n***********************\n");
                        return true;
                    }
                }

                return false;
            }
        }
}
