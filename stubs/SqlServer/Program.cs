// Stand-in for Microsoft SQL Server, which cannot run here. It listens for TDS connections from
// System.Data.SqlClient on 127.0.0.1 and keeps each database (the connection string's Initial
// Catalog) in a SQLite file <data folder>/<database>.db, made from schema.sql beside this program.
//
//   dotnet SqlServer.dll --port 14330 --data <folder> [--load <database> <script.sql>]...
//
// --load creates the database from schema.sql if it is not there yet, runs the script in it, and
// the program goes on serving; with --exit it stops after loading. Logins use SQL authentication;
// any user name and password are taken. A database that was never loaded is refused (error 4060).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Server
    {
        private readonly string dataFolder;
        private long transactionId;

        public Server(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        public long NextTransactionId()
        {
            return Interlocked.Increment(ref transactionId);
        }

        private string FileOf(string database)
        {
            return Path.Combine(dataFolder, database + ".db");
        }

        /// <summary>
        /// Opens a connection to a database that exists; null if there is none
        /// </summary>
        public SqliteConnection Open(string database)
        {
            // An empty name is refused like an unknown one, so a login that names no database
            // fails with error 4060, where SQL Server would open the login's default database.
            if (string.IsNullOrEmpty(database) || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(FileOf(database)))
            {
                return null;
            }
            SqliteConnection db = new SqliteConnection("Data Source=" + FileOf(database) + ";Default Timeout=10;Pooling=False");
            db.Open();
            db.CreateFunction("BESVersionToBigInt", (string version) => VersionToBigInt(version));
            Catalog(db, database);
            return db;
        }

        /// <summary>
        /// a.b.c.d as one comparable number: ((a * 1000 + b) * 1000 + c) * 100000 + d
        /// </summary>
        public static long? VersionToBigInt(string version)
        {
            if (version == null)
            {
                return null;
            }
            long[] parts = version.Split('.').Select(p => long.Parse(p, CultureInfo.InvariantCulture)).Concat(new long[4]).Take(4).ToArray();
            return ((parts[0] * 1000 + parts[1]) * 1000 + parts[2]) * 100000 + parts[3];
        }

        private static void Run(SqliteConnection db, string sql)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The system views the program reads, as attached in-memory databases:
        /// INFORMATION_SCHEMA.TABLES and COLUMNS, sys.objects and sys.configurations
        /// </summary>
        private static void Catalog(SqliteConnection db, string database)
        {
            // value_in_use is copied from value, where SQL Server can hold the two apart until
            // RECONFIGURE; these views are snapshots made when the connection opens, so tables
            // created later on that connection do not show in them, unlike SQL Server's live
            // catalog.
            Run(db, "ATTACH DATABASE ':memory:' AS INFORMATION_SCHEMA; ATTACH DATABASE ':memory:' AS sys;" +
                    "CREATE TABLE INFORMATION_SCHEMA.TABLES (TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), TABLE_TYPE varchar(10));" +
                    "CREATE TABLE INFORMATION_SCHEMA.COLUMNS (TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), COLUMN_NAME nvarchar(128)," +
                    " ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE nvarchar(128), CHARACTER_MAXIMUM_LENGTH int," +
                    " CHARACTER_OCTET_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_PRECISION_RADIX smallint, NUMERIC_SCALE int, DATETIME_PRECISION smallint," +
                    " CHARACTER_SET_CATALOG nvarchar(128), CHARACTER_SET_SCHEMA nvarchar(128), CHARACTER_SET_NAME nvarchar(128), COLLATION_CATALOG nvarchar(128));" +
                    "CREATE TABLE sys.objects (object_id int, name nvarchar(128), type char(2));" +
                    "CREATE TABLE sys.configurations (name nvarchar(35), value int, value_in_use int);" +
                    "INSERT INTO sys.configurations SELECT name, value, value FROM main.sys_configurations;" +
                    "INSERT INTO sys.objects SELECT rowid, name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END FROM main.sqlite_master" +
                    " WHERE type IN ('table', 'view', 'trigger') AND name NOT LIKE 'sqlite_%' AND name NOT LIKE 'sys_%';" +
                    "INSERT INTO sys.objects SELECT 1000000 + rowid, name, 'P' FROM main.sys_procedures;");

            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = "SELECT name, type FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%' AND name NOT LIKE 'sys_%'";
                List<string[]> tables = new List<string[]>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(new[] { reader.GetString(0), reader.GetString(1) == "table" ? "BASE TABLE" : "VIEW" });
                    }
                }
                foreach (string[] table in tables)
                {
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@catalog", database);
                    command.Parameters.AddWithValue("@table", table[0]);
                    command.Parameters.AddWithValue("@type", table[1]);
                    command.CommandText = "INSERT INTO INFORMATION_SCHEMA.TABLES VALUES (@catalog, 'dbo', @table, @type)";
                    command.ExecuteNonQuery();
                    // Only the first eight columns are filled and the rest stay NULL, where SQL
                    // Server fills lengths and precisions by type; TABLE_SCHEMA is always dbo and
                    // DATA_TYPE is SQLite's declared type lowered, with any length such as (128)
                    // cut off.
                    command.CommandText =
                        "INSERT INTO INFORMATION_SCHEMA.COLUMNS (TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE, DATA_TYPE) " +
                        "SELECT @catalog, 'dbo', @table, name, cid + 1, dflt_value, CASE WHEN [notnull] THEN 'NO' ELSE 'YES' END, " +
                        "       lower(CASE WHEN instr(type, '(') > 0 THEN substr(type, 1, instr(type, '(') - 1) ELSE type END) " +
                        "  FROM pragma_table_info(@table)";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates a database from schema.sql if it is not there, then runs a script in it
        /// </summary>
        public void Load(string database, string script)
        {
            if (!File.Exists(FileOf(database)))
            {
                using (SqliteConnection create = new SqliteConnection("Data Source=" + FileOf(database) + ";Pooling=False"))
                {
                    create.Open();
                    Run(create, "PRAGMA journal_mode = WAL");
                    Run(create, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
                }
            }
            using (SqliteConnection db = Open(database))
            {
                Run(db, File.ReadAllText(script));
            }
            Console.WriteLine("Loaded {0} into {1}", script, database);
        }

        public void Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data in {1}", port, dataFolder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                Session session = new Session(client, this);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        public static int Main(string[] args)
        {
            int port = 14330;
            string data = Directory.GetCurrentDirectory();
            bool exit = false;
            List<string[]> loads = new List<string[]>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                        break;
                    case "--data":
                        data = args[++i];
                        break;
                    case "--load":
                        loads.Add(new[] { args[i + 1], args[i + 2] });
                        i += 2;
                        break;
                    case "--exit":
                        exit = true;
                        break;
                    default:
                        Console.Error.WriteLine("usage: SqlServer [--port N] [--data folder] [--load database script.sql]... [--exit]");
                        return 2;
                }
            }
            Directory.CreateDirectory(data);
            Server server = new Server(data);
            foreach (string[] load in loads)
            {
                server.Load(load[0], load[1]);
            }
            if (!exit)
            {
                server.Listen(port);
            }
            return 0;
        }
    }
}
