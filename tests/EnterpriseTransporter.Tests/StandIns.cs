/*
 * Starts the SQL server program with dotnet, on a free loopback port and with its own data folder.
 * It loads the source and destination example scripts, plus any database-and-SQL pairs the caller
 * passes. The constructor returns only once the port accepts a TCP connection, and Dispose kills
 * the process. Parallel test runs are disabled for the whole assembly, since tests share the Notes
 * registry value and PropertiesModel.Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in on a free port of 127.0.0.1 with fresh copies of the example
    /// domains BESSource and BESDest, and whatever scripts a test adds to them.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        public readonly int Port;
        public readonly string DataFolder;
        private readonly Process process;

        public static string RepoPath(string relative)
        {
            // For an output folder such as tests/EnterpriseTransporter.Tests/bin/Debug/net48, five
            // levels up reaches the repository root.
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..", relative));
        }

        public static string TempFolder()
        {
            // Format "N" gives 32 hex digits without dashes, so each call makes a new folder.
            string folder = Path.Combine(Path.GetTempPath(), "et-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <param name="scripts">pairs of database name and SQL text run after the example data</param>
        public SqlServerStandIn(params string[] scripts)
        {
            DataFolder = TempFolder();
            // Binding to port 0 lets the OS choose a free port, which is read back and released so
            // the server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // Paths are quoted because all the arguments are joined with spaces.
            List<string> args = new List<string>
            {
                "\"" + RepoPath("stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll") + "\"", "--port", Port.ToString(), "--data", "\"" + DataFolder + "\"",
                "--load", "BESSource", "\"" + RepoPath("stubs/SqlServer/data/source.sql") + "\"",
                "--load", "BESDest", "\"" + RepoPath("stubs/SqlServer/data/destination.sql") + "\""
            };
            // Scripts come in pairs, so an odd count makes scripts[i + 1] throw
            // IndexOutOfRangeException.
            for (int i = 0; i < scripts.Length; i += 2)
            {
                string file = Path.Combine(DataFolder, "script" + i + ".sql");
                File.WriteAllText(file, scripts[i + 1]);
                args.AddRange(new[] { "--load", scripts[i], "\"" + file + "\"" });
            }

            ProcessStartInfo info = new ProcessStartInfo("dotnet", string.Join(" ", args));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            // 300 tries spaced 100 ms apart allow about 30 seconds for startup.
            for (int tries = 0; tries < 300; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The SQL Server stand-in did not start");
        }

        public string ConnectionString(string database)
        {
            return "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + database + ";User ID=sa;Password=sa";
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            // Waits even after Kill so the process is gone before the next test starts its own
            // server.
            process.WaitForExit();
        }
    }
}
