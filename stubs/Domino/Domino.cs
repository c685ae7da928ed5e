// Stand-in for the Lotus Notes/Domino COM interop (assembly Interop.Domino, namespace Domino).
// Lotus Notes and Domino cannot run here. This library keeps only the members that the
// Enterprise Transporter calls and does their work on plain files:
//  - the Notes install is found as a Notes client finds it: registry value
//    HKLM\SOFTWARE\Lotus\Notes "Path" -> <Path>\notes.ini, whose KeyFileName= names the ID file
//    and whose Directory= names the data folder;
//  - an ID file holds the lines "UserName=<name>" and "Password=<password>";
//  - each Domino server is a folder under the data folder, named after the server;
//  - a database is a folder under its server folder (file name with \ or / as separators, ".nsf"
//    implied, names matched whatever their case);
//  - a document is a file <NoteID>.note in its database folder, one "Item=Value" line per item.
// A server folder that exists is one the user can reach, and reaching it grants the rights.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Domino
{
    [Flags]
    public enum ACCESS_PRIVILEGES
    {
        DBACL_CREATE_DOCS = 1,
        DBACL_DELETE_DOCS = 2,
        DBACL_CREATE_PRIV_AGENTS = 4,
        DBACL_CREATE_PRIV_FOLDERS_VIEWS = 8,
        DBACL_CREATE_SHARED_FOLDERS_VIEWS = 16,
        DBACL_CREATE_SCRIPT_AGENTS = 32,
        DBACL_READ_PUBLIC_DOCS = 64,
        DBACL_WRITE_PUBLIC_DOCS = 128,
        DBACL_REPLICATE_COPY_DOCS = 256
    }

    public enum ACLLEVEL
    {
        ACLLEVEL_NOACCESS = 0,
        ACLLEVEL_DEPOSITOR = 1,
        ACLLEVEL_READER = 2,
        ACLLEVEL_AUTHOR = 3,
        ACLLEVEL_EDITOR = 4,
        ACLLEVEL_DESIGNER = 5,
        ACLLEVEL_MANAGER = 6
    }

    public interface IDatabase
    {
        string FileName { get; }
        string Server { get; }
        ACLLEVEL QueryAccess(string name);
    }

    public class NotesSession
    {
        private const int NotesError = -2147217504;
        private string dataDirectory;
        private string userName;

        public string UserName
        {
            get { return userName; }
        }

        /// <summary>
        /// Unlocks the ID file that notes.ini names with the given password.
        /// </summary>
        public void Initialize(string password)
        {
            string notesPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Lotus\Notes", "Path", null);
            Dictionary<string, string> ini = notesPath == null ? null : ReadValues(Path.Combine(LocalPath(notesPath), "notes.ini"));
            if (ini == null || !ini.ContainsKey("KeyFileName") || !ini.ContainsKey("Directory"))
            {
                throw new COMException("Notes error: Could not open the ID file", NotesError);
            }

            dataDirectory = LocalPath(ini["Directory"]);
            Dictionary<string, string> id = ReadValues(Path.Combine(dataDirectory, LocalPath(ini["KeyFileName"])));
            if (id == null)
            {
                throw new COMException("Notes error: Could not open the ID file", NotesError);
            }
            if (!id.ContainsKey("Password") || id["Password"] != password)
            {
                throw new COMException("Notes error: Wrong Password. (Passwords are case sensitive - be sure to use correct upper and lower case.)", NotesError);
            }
            userName = id.ContainsKey("UserName") ? id["UserName"] : "";
        }

        /// <summary>
        /// Opens a database on a server; null when the server holds no such database.
        /// </summary>
        public NotesDatabase GetDatabase(string server, string file, bool createOnFail)
        {
            string serverFolder = ServerFolder(server);
            if (!Directory.Exists(serverFolder))
            {
                throw new COMException("Notes error: Unable to find path to server " + server, NotesError);
            }
            NotesDatabase database = new NotesDatabase(this, server, file);
            if (!Directory.Exists(database.Folder))
            {
                if (!createOnFail)
                {
                    return null;
                }
                Directory.CreateDirectory(database.Folder);
            }
            return database;
        }

        /// <summary>
        /// Evaluates @ServerAccess([...]; @UserName; 'server'): 1 where the server can be reached.
        /// </summary>
        public object Evaluate(string formula, NotesDocument doc)
        {
            Match m = Regex.Match(formula, @"@ServerAccess\s*\(\s*\[\w+\]\s*;\s*@UserName\s*;\s*'([^']*)'\s*\)", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new COMException("Notes error: Formula Error", NotesError);
            }
            return new object[] { Directory.Exists(ServerFolder(m.Groups[1].Value)) ? 1.0 : 0.0 };
        }

        internal string ServerFolder(string server)
        {
            if (dataDirectory == null)
            {
                throw new COMException("Notes error: The session has not been initialized", NotesError);
            }
            return Path.Combine(dataDirectory, server.Replace('/', '_').Replace('\\', '_'));
        }

        internal static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        internal static Dictionary<string, string> ReadValues(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !values.ContainsKey(line.Substring(0, eq).Trim()))
                {
                    values.Add(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                }
            }
            return values;
        }
    }

    public class NotesDatabase : IDatabase
    {
        private const int NotesError = -2147217504;
        private readonly NotesSession session;
        private readonly string server;
        private readonly string fileName;

        internal NotesDatabase(NotesSession session, string server, string fileName)
        {
            this.session = session;
            this.server = server;
            this.fileName = fileName;
        }

        /// <summary>
        /// The database's folder: as Domino does, names match whatever their case and ".nsf" is implied
        /// </summary>
        internal string Folder
        {
            get
            {
                string path = session.ServerFolder(server);
                string[] parts = fileName.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = i == parts.Length - 1 && Path.GetExtension(parts[i]).Length == 0 ? parts[i] + ".nsf" : parts[i];
                    string match = Directory.Exists(path)
                        ? Directory.GetFileSystemEntries(path).Select(Path.GetFileName).FirstOrDefault(n => string.Equals(n, part, StringComparison.OrdinalIgnoreCase))
                        : null;
                    path = Path.Combine(path, match ?? part);
                }
                return path;
            }
        }

        public string Server
        {
            get { return server; }
        }

        public string FileName
        {
            get { return fileName; }
        }

        public string Title
        {
            get { return Path.GetFileName(Folder); }
        }

        public string ReplicaID
        {
            get
            {
                uint hash = 2166136261;
                foreach (char c in fileName.ToLowerInvariant().Replace('/', '\\'))
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash.ToString("X8");
            }
        }

        public double Size
        {
            get { return Directory.GetFiles(Folder).Sum(f => (double)new FileInfo(f).Length); }
        }

        /// <summary>
        /// Copies this database to the same file name on another server.
        /// </summary>
        public NotesDatabase CreateReplica(string server, string file)
        {
            if (!Directory.Exists(session.ServerFolder(server)))
            {
                throw new COMException("Notes error: Remote system no longer responding", NotesError);
            }
            NotesDatabase replica = new NotesDatabase(session, server, file);
            if (Directory.Exists(replica.Folder))
            {
                throw new COMException("Notes error: This database cannot be opened because a database with the same name already exists", NotesError);
            }
            Directory.CreateDirectory(replica.Folder);
            foreach (string f in Directory.GetFiles(Folder))
            {
                File.Copy(f, Path.Combine(replica.Folder, Path.GetFileName(f)));
            }
            return replica;
        }

        /// <summary>
        /// Brings the documents that are new or newer on the other server's replica across.
        /// </summary>
        public bool Replicate(string server)
        {
            NotesDatabase other = new NotesDatabase(session, server, fileName);
            if (!Directory.Exists(other.Folder) || !Directory.Exists(Folder))
            {
                return false;
            }
            foreach (string f in Directory.GetFiles(other.Folder))
            {
                string target = Path.Combine(Folder, Path.GetFileName(f));
                if (!File.Exists(target) || File.GetLastWriteTimeUtc(f) > File.GetLastWriteTimeUtc(target))
                {
                    File.Copy(f, target, true);
                }
            }
            return true;
        }

        public void Remove()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Finds the documents matching a formula of the form Item = "Value".
        /// </summary>
        public NotesDocumentCollection Search(string formula, object cutoff, int maxDocs)
        {
            Match m = Regex.Match(formula, @"^\s*(\w+)\s*=\s*""(.*)""\s*$");
            if (!m.Success)
            {
                throw new COMException("Notes error: Formula Error", NotesError);
            }
            List<NotesDocument> found = new List<NotesDocument>();
            foreach (string f in Directory.GetFiles(Folder, "*.note").OrderBy(f => f, StringComparer.Ordinal))
            {
                NotesDocument doc = new NotesDocument(f);
                NotesItem item = doc.GetFirstItem(m.Groups[1].Value);
                if (item != null && string.Equals((string)item.Values[0], m.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(doc);
                }
            }
            return new NotesDocumentCollection(maxDocs > 0 ? found.Take(maxDocs).ToList() : found);
        }

        public NotesDocument CreateDocument()
        {
            return new NotesDocument(Path.Combine(Folder, Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant() + ".note"));
        }

        public ACCESS_PRIVILEGES QueryAccessPrivileges(string name)
        {
            return Directory.Exists(Folder) ? (ACCESS_PRIVILEGES)511 : 0;
        }

        public ACLLEVEL QueryAccess(string name)
        {
            return Directory.Exists(Folder) ? ACLLEVEL.ACLLEVEL_MANAGER : ACLLEVEL.ACLLEVEL_NOACCESS;
        }
    }

    public class NotesDocumentCollection
    {
        private readonly List<NotesDocument> documents;

        internal NotesDocumentCollection(List<NotesDocument> documents)
        {
            this.documents = documents;
        }

        public int Count
        {
            get { return documents.Count; }
        }

        /// <summary>
        /// The n-th document, counted from 1; null past the end.
        /// </summary>
        public NotesDocument GetNthDocument(int n)
        {
            return n >= 1 && n <= documents.Count ? documents[n - 1] : null;
        }
    }

    public class NotesDocument
    {
        private readonly string file;

        internal NotesDocument(string file)
        {
            this.file = file;
        }

        public string NoteID
        {
            get { return Path.GetFileNameWithoutExtension(file); }
        }

        public NotesItem GetFirstItem(string name)
        {
            Dictionary<string, string> items = NotesSession.ReadValues(file);
            return items != null && items.ContainsKey(name) ? new NotesItem(items[name]) : null;
        }

        public bool RemovePermanently(bool force)
        {
            if (!File.Exists(file))
            {
                return false;
            }
            File.Delete(file);
            return true;
        }
    }

    public class NotesItem
    {
        private readonly object[] values;

        internal NotesItem(string value)
        {
            values = new object[] { value };
        }

        public object[] Values
        {
            get { return values; }
        }
    }
}
