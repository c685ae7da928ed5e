// Stand-in for Microsoft SQL Server: one client connection. It answers PRELOGIN and LOGIN7, runs
// SQL batches, RPCs (sp_executesql and stored procedures), transaction-manager requests and bulk
// loads against the SQLite file of the database named at login.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Session
    {
        private const string ServerName = "SQLSTANDIN";
        private readonly TcpClient client;
        private readonly Server server;
        private TdsStream tds;
        private SqliteConnection db;
        private string database;
        private bool inTransaction;
        private long transactionId;
        private bool formatOnly;
        private string bulkTable;

        public Session(TcpClient client, Server server)
        {
            this.client = client;
            this.server = server;
        }

        public void Run()
        {
            using (client)
            {
                tds = new TdsStream(client.GetStream());
                try
                {
                    for (TdsMessage m = tds.Read(); m != null; m = tds.Read())
                    {
                        if (m.ResetConnection)
                        {
                            ResetConnection();
                        }
                        Handle(m);
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    if (db != null)
                    {
                        db.Dispose();
                    }
                }
            }
        }

        private void Handle(TdsMessage m)
        {
            switch (m.Type)
            {
                case 0x12:
                    tds.Write(0x04, PreLoginResponse());
                    break;
                case 0x10:
                    Login(m.Data);
                    break;
                case 0x01:
                    Respond(t => RunBatch(t, Encoding.Unicode.GetString(m.Data, SkipHeaders(m.Data), m.Data.Length - SkipHeaders(m.Data)), null, false), 0xFD);
                    break;
                case 0x03:
                    Respond(t => Rpc(t, m.Data), 0xFE);
                    break;
                case 0x0E:
                    Respond(t => TransactionManager(t, m.Data), 0xFD);
                    break;
                case 0x07:
                    Respond(t => BulkLoad(t, m.Data), 0xFD);
                    break;
                case 0x06:
                    TokenWriter attention = new TokenWriter();
                    attention.Done(0xFD, TokenWriter.DoneAttention, 0, 0);
                    tds.Write(0x04, attention.ToArray());
                    break;
            }
        }

        private static int SkipHeaders(byte[] data)
        {
            return BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// Runs a request; a SQLite error becomes an ERROR token and the final DONE says so.
        /// </summary>
        private void Respond(Action<TokenWriter> request, byte doneToken)
        {
            TokenWriter t = new TokenWriter();
            ushort status = 0;
            try
            {
                request(t);
            }
            catch (Exception ex)
            {
                if (!(ex is SqliteException || ex is SqlError || ex is FormatException || ex is InvalidOperationException ||
                      ex is ArgumentException || ex is NotSupportedException || ex is InvalidCastException))
                {
                    throw;
                }
                // The message sent is SQLite's own wording, not SQL Server's text; only the number
                // is mapped, by ErrorNumber.
                t.Error(ErrorNumber(ex), ex.Message, ServerName);
                status = TokenWriter.DoneError;
            }
            t.Done(doneToken, status, 0, 0);
            tds.Write(0x04, t.ToArray());
        }

        /// <summary>
        /// The SQL Server error number that the program expects for a SQLite failure
        /// </summary>
        private static int ErrorNumber(Exception ex)
        {
            SqlError sqlError = ex as SqlError;
            if (sqlError != null)
            {
                return sqlError.Number;
            }
            SqliteException e = ex as SqliteException;
            if (e == null)
            {
                return 50000;
            }
            switch (e.SqliteErrorCode)
            {
                case 5:
                case 6:
                    return 1205;
                case 19:
                    return e.Message.Contains("UNIQUE") ? 2627 : e.Message.Contains("NOT NULL") ? 515 : 547;
                default:
                    return e.Message.Contains("no such table") ? 208 : e.Message.Contains("no such column") ? 207 : 50000;
            }
        }

        #region Login

        private static byte[] PreLoginResponse()
        {
            byte[][] options =
            {
                new byte[] { 9, 0, 0x0F, 0xA0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0x00 }
            };
            MemoryStream m = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                m.WriteByte((byte)i);
                m.WriteByte((byte)(offset >> 8));
                m.WriteByte((byte)offset);
                m.WriteByte(0);
                m.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            m.WriteByte(0xFF);
            foreach (byte[] option in options)
            {
                m.Write(option, 0, option.Length);
            }
            return m.ToArray();
        }

        private static string LoginString(byte[] data, int at)
        {
            int offset = BitConverter.ToUInt16(data, at);
            int length = BitConverter.ToUInt16(data, at + 2);
            return Encoding.Unicode.GetString(data, offset, length * 2);
        }

        private void Login(byte[] data)
        {
            int packetSize = BitConverter.ToInt32(data, 8);
            bool integrated = (data[25] & 0x80) != 0;
            string requested = LoginString(data, 68);
            TokenWriter t = new TokenWriter();
            // Windows authentication is always refused, and for a SQL login the name and password
            // are never checked, where SQL Server verifies them and fails a wrong password with
            // error 18456.
            if (integrated)
            {
                t.Error(18452, "Login failed. The login is from an untrusted domain and cannot be used with Windows authentication.", ServerName);
                t.Done(0xFD, TokenWriter.DoneError, 0, 0);
                tds.Write(0x04, t.ToArray());
                return;
            }
            db = server.Open(requested);
            if (db == null)
            {
                t.Error(4060, "Cannot open database \"" + requested + "\" requested by the login. The login failed.", ServerName);
                t.Done(0xFD, TokenWriter.DoneError, 0, 0);
                tds.Write(0x04, t.ToArray());
                return;
            }
            database = requested;
            t.EnvChange(1, database, "master");
            t.EnvChangeBytes(7, TypeInfo.Collation, new byte[0]);
            t.LoginAck();
            t.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            t.Done(0xFD, 0, 0, 0);
            tds.Write(0x04, t.ToArray());
            tds.PacketSize = packetSize;
        }

        private void ResetConnection()
        {
            // Only the open transaction, FMTONLY and a pending bulk table are reset, where SQL
            // Server's connection reset also restores the SET options.
            if (inTransaction)
            {
                Execute("ROLLBACK");
                inTransaction = false;
            }
            formatOnly = false;
            bulkTable = null;
        }

        #endregion

        #region Transactions

        private byte[] TransactionDescriptor()
        {
            return BitConverter.GetBytes(transactionId);
        }

        private void TransactionManager(TokenWriter t, byte[] data)
        {
            int request = BitConverter.ToUInt16(data, SkipHeaders(data));
            // Only begin, commit and rollback are served; isolation level and transaction name in
            // the request are ignored, and a begin inside an open transaction fails in SQLite
            // instead of nesting as in SQL Server.
            switch (request)
            {
                case 5:
                    Execute("BEGIN IMMEDIATE");
                    inTransaction = true;
                    transactionId = server.NextTransactionId();
                    t.EnvChangeBytes(8, TransactionDescriptor(), new byte[0]);
                    break;
                case 7:
                    Execute("COMMIT");
                    inTransaction = false;
                    t.EnvChangeBytes(9, new byte[0], TransactionDescriptor());
                    break;
                case 8:
                    if (inTransaction)
                    {
                        Execute("ROLLBACK");
                    }
                    inTransaction = false;
                    t.EnvChangeBytes(10, new byte[0], TransactionDescriptor());
                    break;
                default:
                    throw new SqlError(50000, "Transaction manager request " + request + " is not supported");
            }
        }

        #endregion

        #region RPC

        private class Parameter
        {
            public string Name;
            public bool Output;
            public TypeInfo Type;
            public object Value;
        }

        private void Rpc(TokenWriter t, byte[] data)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(data));
            r.BaseStream.Position = SkipHeaders(data);
            int nameLength = r.ReadUInt16();
            string procedure;
            if (nameLength == 0xFFFF)
            {
                int procId = r.ReadUInt16();
                procedure = procId == 10 ? "sp_executesql" : "#" + procId;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            }
            r.ReadUInt16();

            List<Parameter> parameters = new List<Parameter>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                Parameter p = new Parameter();
                p.Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                p.Output = (r.ReadByte() & 0x01) != 0;
                p.Type = TypeInfo.Read(r);
                p.Value = p.Type.ReadValue(r);
                parameters.Add(p);
            }

            Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            string sql;
            List<Parameter> named;
            if (procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                sql = (string)parameters[0].Value;
                named = parameters.Skip(2).ToList();
            }
            else
            {
                sql = "EXEC " + procedure;
                named = parameters;
            }
            foreach (Parameter p in named)
            {
                vars[p.Name.TrimStart('@')] = p.Value;
            }

            RunBatch(t, sql, vars, true);

            // The return status is always 0, where SQL Server sends the procedure's RETURN value.
            t.ReturnStatus(0);
            for (int i = 0; i < named.Count; i++)
            {
                if (named[i].Output)
                {
                    string name = named[i].Name.StartsWith("@", StringComparison.Ordinal) ? named[i].Name : "@" + named[i].Name;
                    t.ReturnValue(i, name, named[i].Type, vars[named[i].Name.TrimStart('@')]);
                }
            }
        }

        #endregion

        #region Batches

        /// <summary>
        /// Runs the statements of a T-SQL batch, with vars as its parameters and variables.
        /// </summary>
        private void RunBatch(TokenWriter t, string sql, Dictionary<string, object> vars, bool inProc)
        {
            if (vars == null)
            {
                vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }
            byte doneToken = (byte)(inProc ? 0xFF : 0xFD);
            foreach (string statement in TSql.Split(sql))
            {
                RunStatement(t, statement, vars, doneToken);
            }
        }

        private void RunStatement(TokenWriter t, string statement, Dictionary<string, object> vars, byte doneToken)
        {
            string s = statement.Trim();
            string upper = s.ToUpperInvariant();
            Match m;

            if ((m = Regex.Match(s, @"^SET\s+(FMTONLY|NO_BROWSETABLE|NOCOUNT|ANSI_\w+|QUOTED_IDENTIFIER|ARITHABORT|CONCAT_NULL_YIELDS_NULL|TEXTSIZE|IDENTITY_INSERT\s+\S+|XACT_ABORT|IMPLICIT_TRANSACTIONS|TRANSACTION\s+ISOLATION\s+LEVEL)\s+(\w+(\s+\w+)?)\s*$", RegexOptions.IgnoreCase)).Success)
            {
                // Every option but FMTONLY is accepted and ignored; NOCOUNT, for one, leaves the
                // row counts in the DONE tokens, which SQL Server would suppress.
                if (m.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase))
                {
                    formatOnly = m.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                }
                return;
            }
            if ((m = Regex.Match(s, @"^SET\s+@(\w+)\s*=\s*(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                vars[m.Groups[1].Value] = Scalar("SELECT " + m.Groups[2].Value, vars);
                return;
            }
            if ((m = Regex.Match(s, @"^SELECT\s+@@TRANCOUNT\s*$", RegexOptions.IgnoreCase)).Success)
            {
                // Only ever 0 or 1, as nested transactions are not counted.
                SendResult(t, new List<ResultColumn> { new ResultColumn { Name = "", Type = TypeInfo.Int(4) } },
                           new List<object[]> { new object[] { inTransaction ? 1L : 0L } }, doneToken);
                return;
            }
            if ((m = Regex.Match(s, @"^SELECT\s+IDENT_CURRENT\s*\(\s*N?'\[?(\w+)\]?'\s*\)(\s+AS\s+\[?(\w+)\]?)?\s*$", RegexOptions.IgnoreCase)).Success)
            {
                // A table with no sequence row yet, one never inserted into, gives 0, where SQL
                // Server gives its identity seed.
                object seq = Scalar("SELECT seq FROM sqlite_sequence WHERE name = '" + m.Groups[1].Value + "'", vars);
                SendResult(t, new List<ResultColumn> { new ResultColumn { Name = m.Groups[3].Value, Type = TypeInfo.Decimal(0) } },
                           new List<object[]> { new object[] { seq ?? 0L } }, doneToken);
                return;
            }
            if ((m = Regex.Match(s, @"^DBCC\s+CHECKIDENT\s*\(\s*N?'\[?(\w+)\]?'\s*,\s*RESEED\s*,\s*(\S+?)\s*\)\s*$", RegexOptions.IgnoreCase)).Success)
            {
                vars["_seed"] = Scalar("SELECT " + m.Groups[2].Value, vars);
                vars["_table"] = m.Groups[1].Value;
                Execute("DELETE FROM sqlite_sequence WHERE name = @_table", vars);
                Execute("INSERT INTO sqlite_sequence (name, seq) VALUES (@_table, @_seed)", vars);
                t.Done(doneToken, TokenWriter.DoneMore, 0, 0);
                return;
            }
            // Only IF [NOT] EXISTS (...) followed by one statement with no ELSE is understood
            // here; any other IF falls through to the general path below as written.
            if ((m = Regex.Match(s, @"^IF\s+((NOT\s+)?EXISTS\s*\(.*\))\s*((EXEC|EXECUTE|INSERT|UPDATE|DELETE|SELECT|SET)\b.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                if (Convert.ToInt64(Scalar("SELECT " + m.Groups[1].Value, vars), CultureInfo.InvariantCulture) != 0)
                {
                    RunStatement(t, m.Groups[3].Value, vars, doneToken);
                }
                return;
            }
            if ((m = Regex.Match(s, @"^EXEC(UTE)?\s+(\w*\.\.)?(sp_tablecollations\w*)\s+N?'(.*)'\s*$", RegexOptions.IgnoreCase)).Success)
            {
                TableCollations(t, m.Groups[4].Value, doneToken);
                return;
            }
            if ((m = Regex.Match(s, @"^EXEC(UTE)?\s+(\[?dbo\]?\.)?\[?(\w+)\]?\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                ExecuteProcedure(t, m.Groups[3].Value, m.Groups[4].Value, vars, doneToken);
                return;
            }
            if ((m = Regex.Match(s, @"^INSERT\s+BULK\s+(\S+)", RegexOptions.IgnoreCase)).Success)
            {
                bulkTable = m.Groups[1].Value.Trim('[', ']');
                t.Done(doneToken, TokenWriter.DoneMore, 0, 0);
                return;
            }
            if (upper.StartsWith("UPDATE", StringComparison.Ordinal))
            {
                s = TSql.HoistVariableAssignments(s, vars, (sql) => Scalar(sql, vars));
            }

            Query(t, TSql.Rewrite(s), vars, doneToken);
        }

        /// <summary>
        /// Runs one SQLite statement: a result set if it has columns, else its row count
        /// </summary>
        private void Query(TokenWriter t, string sql, Dictionary<string, object> vars, byte doneToken)
        {
            using (SqliteCommand command = Command(sql, vars))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    reader.Close();
                    t.Done(doneToken, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneCount), 0, Math.Max(reader.RecordsAffected, 0));
                    return;
                }

                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
                List<ResultColumn> columns = Columns(reader, rows);
                // With FMTONLY on, the statement has still run and only its rows are dropped,
                // whereas SQL Server returns the metadata without processing any rows.
                SendResult(t, columns, formatOnly ? new List<object[]>() : rows, doneToken);
            }
        }

        private void SendResult(TokenWriter t, List<ResultColumn> columns, List<object[]> rows, byte doneToken)
        {
            t.ColMetadata(columns);
            foreach (object[] row in rows)
            {
                t.Row(columns, row);
            }
            t.Done(doneToken, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneCount), 0xC1, rows.Count);
        }

        /// <summary>
        /// The TDS type of each column: its declared type, or for an expression the type of its values
        /// </summary>
        private static List<ResultColumn> Columns(SqliteDataReader reader, List<object[]> rows)
        {
            List<ResultColumn> columns = new List<ResultColumn>();
            var schema = reader.GetColumnSchema();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string declared = schema[i].DataTypeName;
                bool storageClass = declared == "INTEGER" || declared == "TEXT" || declared == "REAL" || declared == "BLOB";
                TypeInfo type = storageClass ? null : TypeInfo.FromDeclared(declared);
                // A column without a declared type takes its type from this result's values, so
                // the same query can report int once and bigint or nvarchar another time, unlike
                // SQL Server's fixed column types.
                object sample = rows.Select(r => r[i]).FirstOrDefault(v => v != null && !(v is DBNull));
                if (type == null)
                {
                    if (sample is long)
                    {
                        bool small = rows.All(r => !(r[i] is long) || ((long)r[i] >= int.MinValue && (long)r[i] <= int.MaxValue));
                        type = TypeInfo.Int(small ? 4 : 8);
                    }
                    else if (sample is double)
                    {
                        type = TypeInfo.FromDeclared("float");
                    }
                    else if (sample is byte[])
                    {
                        type = TypeInfo.VarBinary(false);
                    }
                    else
                    {
                        type = declared == "INTEGER" && sample == null ? TypeInfo.Int(4) : TypeInfo.NVarChar(false);
                    }
                }
                if (type.Type == TdsType.NVarChar && !type.IsPlp && rows.Any(r => r[i] is string && ((string)r[i]).Length > 4000))
                {
                    type = TypeInfo.NVarChar(true);
                }
                if (type.Type == TdsType.BigVarBinary && !type.IsPlp && rows.Any(r => r[i] is byte[] && ((byte[])r[i]).Length > 8000))
                {
                    type = TypeInfo.VarBinary(true);
                }
                bool identity = schema[i].IsAutoIncrement == true && type.Type == TdsType.IntN && type.Length == 4;
                columns.Add(new ResultColumn
                {
                    Name = reader.GetName(i),
                    Type = identity ? new TypeInfo { Type = TdsType.Int4, Length = 4 } : type,
                    Identity = identity
                });
            }
            return columns;
        }

        /// <summary>
        /// A command whose @names are bound, case-insensitively, from the variables
        /// </summary>
        private SqliteCommand Command(string sql, Dictionary<string, object> vars)
        {
            SqliteCommand command = db.CreateCommand();
            command.CommandText = sql;
            foreach (string name in TSql.ParameterNames(sql))
            {
                object value;
                if (vars == null || !vars.TryGetValue(name.Substring(1), out value))
                {
                    throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                }
                command.Parameters.AddWithValue(name, ToSqlite(value));
            }
            return command;
        }

        private static object ToSqlite(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                // Times go to SQLite as text with millisecond precision and fractional decimals as
                // double, so digits that SQL Server's decimal would keep can be lost.
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            if (value is decimal)
            {
                decimal d = (decimal)value;
                return d == Math.Truncate(d) ? (object)(long)d : (double)d;
            }
            return value;
        }

        private void Execute(string sql, Dictionary<string, object> vars = null)
        {
            using (SqliteCommand command = Command(sql, vars))
            {
                command.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql, Dictionary<string, object> vars)
        {
            using (SqliteCommand command = Command(TSql.Rewrite(sql), vars))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        #endregion

        #region Procedures

        /// <summary>
        /// Runs a procedure kept in the table sys_procedures: its body with its parameters,
        /// given by name (RPC) or in order (EXEC)
        /// </summary>
        private void ExecuteProcedure(TokenWriter t, string name, string arguments, Dictionary<string, object> vars, byte doneToken)
        {
            string parameters;
            string body;
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = "SELECT parameters, body FROM sys_procedures WHERE name = @name COLLATE NOCASE";
                command.Parameters.AddWithValue("@name", name);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                    }
                    parameters = reader.GetString(0);
                    body = reader.GetString(1);
                }
            }

            Dictionary<string, object> procVars = new Dictionary<string, object>(vars, StringComparer.OrdinalIgnoreCase);
            string[] names = parameters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim().TrimStart('@')).ToArray();
            string[] values = TSql.SplitArguments(arguments);
            // Arguments past the declared parameters are dropped and missing ones fall back to the
            // caller's variables of the same name, where SQL Server raises an error for too many
            // arguments or for a missing one without a default.
            for (int i = 0; i < values.Length && i < names.Length; i++)
            {
                procVars[names[i]] = Scalar("SELECT " + values[i], vars);
            }
            RunBatch(t, body, procVars, true);
        }

        /// <summary>
        /// What SqlBulkCopy asks before a load: one row per column of the table
        /// </summary>
        private void TableCollations(TokenWriter t, string qualifiedName, byte doneToken)
        {
            string table = qualifiedName.Split('.').Last().Trim('[', ']').Replace("]]", "]");
            List<object[]> rows = new List<object[]>();
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = "SELECT cid + 1, name FROM pragma_table_info(@table)";
                command.Parameters.AddWithValue("@table", table);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // tds_collation and collation are always NULL, where SQL Server returns
                        // each column's collation.
                        rows.Add(new object[] { reader.GetInt64(0), reader.GetString(1), null, null });
                    }
                }
            }
            SendResult(t, new List<ResultColumn>
                {
                    new ResultColumn { Name = "colid", Type = TypeInfo.Int(4) },
                    new ResultColumn { Name = "name", Type = TypeInfo.NVarChar(false) },
                    new ResultColumn { Name = "tds_collation", Type = TypeInfo.VarBinary(false) },
                    new ResultColumn { Name = "collation", Type = TypeInfo.NVarChar(false) }
                }, rows, doneToken);
        }

        /// <summary>
        /// The rows of a bulk load, inserted into the table that "insert bulk" named
        /// </summary>
        private void BulkLoad(TokenWriter t, byte[] data)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(data));
            List<string> names = new List<string>();
            List<TypeInfo> types = new List<TypeInfo>();
            int inserted = 0;
            SqliteCommand insert = null;
            try
            {
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    byte token = r.ReadByte();
                    if (token == 0x81)
                    {
                        int count = r.ReadUInt16();
                        for (int i = 0; i < count; i++)
                        {
                            r.ReadUInt32();
                            r.ReadUInt16();
                            types.Add(TypeInfo.Read(r));
                            if (types[i].Type == TdsType.NText || types[i].Type == TdsType.Text || types[i].Type == TdsType.Image)
                            {
                                int parts = r.ReadByte();
                                for (int p = 0; p < parts; p++)
                                {
                                    r.ReadBytes(r.ReadUInt16() * 2);
                                }
                            }
                            names.Add(Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)));
                        }
                        insert = db.CreateCommand();
                        insert.CommandText = "INSERT INTO [" + bulkTable + "] (" + string.Join(", ", names.Select(n => "[" + n + "]")) +
                                             ") VALUES (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
                    }
                    else if (token == 0xD1)
                    {
                        insert.Parameters.Clear();
                        for (int i = 0; i < types.Count; i++)
                        {
                            insert.Parameters.AddWithValue("@p" + i, ToSqlite(types[i].ReadValue(r)));
                        }
                        inserted += insert.ExecuteNonQuery();
                    }
                    else
                    {
                        break;
                    }
                }
            }
            finally
            {
                if (insert != null)
                {
                    insert.Dispose();
                }
                bulkTable = null;
            }
            t.Done(0xFD, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneCount), 0, inserted);
        }

        #endregion
    }

    /// <summary>
    /// An error to report with a SQL Server error number.
    /// </summary>
    public class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }
    }
}
