// Stand-in for Microsoft SQL Server: the few rewrites that turn the T-SQL the Enterprise Transporter
// sends into SQLite, and the splitting of a batch into its statements. No general T-SQL engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSql
    {
        private static readonly string[] starters = { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "IF", "EXEC", "EXECUTE", "DBCC", "DECLARE", "CREATE", "DROP", "ALTER" };

        /// <summary>
        /// Calls visit for each character outside string literals, quoted names and comments,
        /// with the parenthesis depth there; returns the positions of the skipped spans' starts.
        /// </summary>
        private static void Scan(string sql, Action<int, int> visit)
        {
            int depth = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    for (i++; i < sql.Length; i++)
                    {
                        if (sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\''))
                        {
                            break;
                        }
                        if (sql[i] == '\'')
                        {
                            i++;
                        }
                    }
                    continue;
                }
                if (c == '[')
                {
                    i = sql.IndexOf(']', i);
                    if (i < 0)
                    {
                        return;
                    }
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    i = sql.IndexOf('\n', i);
                    if (i < 0)
                    {
                        return;
                    }
                    continue;
                }
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                visit(i, depth);
            }
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }

        private static string WordAt(string sql, int i)
        {
            if (i > 0 && (IsWordChar(sql[i - 1]) || sql[i - 1] == '.'))
            {
                return null;
            }
            int end = i;
            while (end < sql.Length && IsWordChar(sql[end]))
            {
                end++;
            }
            return end > i ? sql.Substring(i, end - i).ToUpperInvariant() : null;
        }

        /// <summary>
        /// Splits a batch into statements: at ';' and where a statement keyword starts a new
        /// statement at the top level.
        /// </summary>
        public static List<string> Split(string sql)
        {
            // SQL Server parses a batch by its grammar; here a statement ends only at a top-level
            // ';' or at a keyword from starters, except the continuations checked below.
            List<int> cuts = new List<int>();
            int start = 0;
            string first = null;
            string previous = null;
            bool seenSet = false;
            bool ifBody = false;
            Scan(sql, (i, depth) =>
            {
                if (depth != 0)
                {
                    return;
                }
                if (sql[i] == ';')
                {
                    cuts.Add(i);
                    start = i + 1;
                    first = null;
                    return;
                }
                string word = WordAt(sql, i);
                if (word == null)
                {
                    return;
                }
                bool starter = starters.Contains(word);
                if (first == null)
                {
                    if (starter)
                    {
                        first = word;
                        seenSet = false;
                        ifBody = false;
                    }
                }
                else if (starter)
                {
                    bool continues =
                        (word == "SELECT" && (first == "INSERT" || previous == "UNION" || previous == "ALL")) ||
                        (word == "SET" && first == "UPDATE" && !seenSet) ||
                        (first == "IF" && !ifBody);
                    if (first == "IF" && !ifBody)
                    {
                        ifBody = true;
                    }
                    if (word == "SET" && first == "UPDATE")
                    {
                        seenSet = true;
                    }
                    if (!continues)
                    {
                        cuts.Add(i);
                        first = word;
                        seenSet = false;
                        ifBody = false;
                    }
                }
                previous = word;
            });

            List<string> statements = new List<string>();
            int from = 0;
            foreach (int cut in cuts)
            {
                statements.Add(sql.Substring(from, cut - from));
                from = sql[cut] == ';' ? cut + 1 : cut;
            }
            statements.Add(sql.Substring(from));
            return statements.Where(s => s.Trim().Length > 0).ToList();
        }

        /// <summary>
        /// The @names a statement uses, as written
        /// </summary>
        public static List<string> ParameterNames(string sql)
        {
            List<string> names = new List<string>();
            Scan(sql, (i, depth) =>
            {
                if (sql[i] == '@' && (i == 0 || !IsWordChar(sql[i - 1])) && i + 1 < sql.Length && sql[i + 1] != '@')
                {
                    int end = i + 1;
                    while (end < sql.Length && IsWordChar(sql[end]))
                    {
                        end++;
                    }
                    string name = sql.Substring(i, end - i);
                    if (name.Length > 1 && !names.Contains(name))
                    {
                        names.Add(name);
                    }
                }
            });
            return names;
        }

        /// <summary>
        /// The comma-separated arguments of an EXEC
        /// </summary>
        public static string[] SplitArguments(string arguments)
        {
            List<string> parts = new List<string>();
            int from = 0;
            Scan(arguments, (i, depth) =>
            {
                if (depth == 0 && arguments[i] == ',')
                {
                    parts.Add(arguments.Substring(from, i - from));
                    from = i + 1;
                }
            });
            parts.Add(arguments.Substring(from));
            return parts.Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        }

        /// <summary>
        /// UPDATE t SET col = ..., @var = expr WHERE ...: T-SQL sets @var from the row before the
        /// update. The assignment is taken out and @var read first with SELECT expr FROM t WHERE ...
        /// </summary>
        public static string HoistVariableAssignments(string update, Dictionary<string, object> vars, Func<string, object> scalar)
        {
            Match m = Regex.Match(update, @"^UPDATE\s+(?<table>\S+)\s+SET\s+(?<set>.*?)(?<where>\s+WHERE\s+.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success || !m.Groups["set"].Value.Contains("@"))
            {
                return update;
            }
            string[] assignments = SplitArguments(m.Groups["set"].Value);
            List<string> kept = new List<string>();
            foreach (string assignment in assignments)
            {
                Match v = Regex.Match(assignment, @"^@(\w+)\s*=\s*(.+)$", RegexOptions.Singleline);
                if (v.Success)
                {
                    vars[v.Groups[1].Value] = scalar("SELECT " + v.Groups[2].Value + " FROM " + m.Groups["table"].Value + m.Groups["where"].Value);
                }
                else
                {
                    kept.Add(assignment);
                }
            }
            return "UPDATE " + m.Groups["table"].Value + " SET " + string.Join(", ", kept) + m.Groups["where"].Value;
        }

        /// <summary>
        /// T-SQL to SQLite: hints, owner prefixes, N'' literals, functions and TOP n
        /// </summary>
        public static string Rewrite(string sql)
        {
            string s = Regex.Replace(sql, @"\bWITH\s*\(\s*NOLOCK\s*\)", " ", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"(?<![\w'])N'", "'");
            // SQL Server returns a datetime value; this gives a text string in local time.
            s = Regex.Replace(s, @"\bgetdate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')", RegexOptions.IgnoreCase);
            // Both map to the same function, though in SQL Server SCOPE_IDENTITY is limited to the
            // current scope while @@IDENTITY also sees rows inserted by triggers.
            s = Regex.Replace(s, @"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bGetIdForDataSource\s*\(([^()]*)\)", "(SELECT Id FROM SyncDataSource WHERE Name = $1)", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bGetIdForDbType\s*\(([^()]*)\)", "(SELECT Id FROM SyncDbType WHERE Name = $1)", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            // SQL Server LEN ignores trailing spaces and SQLite length counts them, so 'ab  '
            // gives 2 there and 4 here.
            s = Regex.Replace(s, @"\bLEN\s*\(", "length(", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bSUBSTRING\s*\(", "substr(", RegexOptions.IgnoreCase);

            // Only a digit count becomes LIMIT; SQL Server also accepts a variable or expression
            // after TOP, which this loop leaves unchanged.
            for (Match top = Regex.Match(s, @"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase); top.Success;
                 top = Regex.Match(s, @"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase))
            {
                int startDepth = 0;
                int end = s.Length;
                string scanned = s;
                Scan(scanned, (i, depth) =>
                {
                    if (i == top.Index)
                    {
                        startDepth = depth;
                    }
                    else if (i > top.Index && end == scanned.Length && scanned[i] == ')' && depth < startDepth)
                    {
                        end = i;
                    }
                });
                s = s.Substring(0, end) + " LIMIT " + top.Groups[1].Value + " " + s.Substring(end);
                s = s.Substring(0, top.Index) + "SELECT " + s.Substring(top.Index + top.Length);
            }
            return s;
        }
    }
}
