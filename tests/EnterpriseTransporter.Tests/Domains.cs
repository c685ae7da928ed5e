using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// Sets the program up against the SQL Server stand-in the way its window does: named
    /// connections in the configuration file, a manifest naming them, users with their destinations.
    /// </summary>
    public static class Domains
    {
        public static readonly string Xsd = SqlServerStandIn.RepoPath("EnterpriseTransporterGUI/System/manifest.xsd");

        /// <summary>
        /// A second BES server of the destination domain, BES-DST-02, with its BAS server reference
        /// </summary>
        public const string SecondDestinationServer =
            "INSERT INTO ServerConfig (Id, ServiceName, BESVersion, SRPid) VALUES (2, 'BES-DST-02', '5.0.1.30', 'S11111111');" +
            "INSERT INTO ServerCapabilities (ServerConfigId, Capability) VALUES (2, 'Base');" +
            "INSERT INTO BASReferences (OwnerReferenceId, OwnerReferenceTypeId, OwnerReferenceTypePlugInId, ReferenceTypeId, ReferenceTypePlugInId, ReferenceId)" +
            " VALUES (902, 1, 0, 2, 1, 2);";

        /// <summary>
        /// A manifest for the example domains holding the given users, to be moved to BES-DST-01
        /// </summary>
        public static string Manifest(params string[] emails)
        {
            // CreateManifest writes an empty manifest file, which is then loaded against the
            // schema before it is filled in.
            string path = Path.Combine(SqlServerStandIn.TempFolder(), "manifest.xml");
            ManifestModel.CreateManifest(path);
            ManifestModel manifest = new ManifestModel();
            manifest.Load(path, Xsd);
            manifest.SetSrcDBLabel("Source");
            manifest.SetDestDBLabel("Destination");
            manifest.SetSrcDefaultServer("BES-SRC-01");
            // Only the destination server is set as a default; the other defaults stay empty.
            manifest.SetDestDefaults("BES-DST-01", "", "", "", "", "");
            DataTable users = manifest.GetUserDataTable(null);
            foreach (string email in emails)
            {
                // The values follow the table's column order, with the e-mail address first, then
                // the source and destination servers.
                users.Rows.Add(email, "", "BES-SRC-01", "BES-DST-01", "", "", "", "", "");
            }
            // Rows reach the manifest only through UpdateUsersFromDataGrid, and Save writes the
            // file that callers load.
            manifest.UpdateUsersFromDataGrid(users);
            manifest.Save();
            return path;
        }

        /// <summary>
        /// A controller for the manifest, with the connections Source and Destination pointing at the stand-in
        /// and waits for the BES servers (which do not run here) cut short
        /// </summary>
        public static UmtController Controller(SqlServerStandIn sql, string manifest, params string[] args)
        {
            // The labels match the ones the manifest names through SetSrcDBLabel and
            // SetDestDBLabel.
            Connection("Source", sql.ConnectionString("BESSource"));
            Connection("Destination", sql.ConnectionString("BESDest"));
            UmtController controller = new UmtController(args);
            foreach (string timeout in new[] { "waitForStartupUserTimeout", "waitForDisableUserTimeout", "disableUserWaitTime",
                                               "switchServiceDetectTimeout", "switchServiceStatusTimeout", "policyDetectTimeout", "policyStatusTimeout" })
            {
                // Each wait is set to "1", so a run does not stall on servers that are not
                // running.
                PropertiesModel.Instance.Set(timeout, "1");
            }
            controller.UseManifest(manifest, Xsd);
            return controller;
        }

        /// <summary>
        /// Adds or updates a named connection as the database dialog does
        /// </summary>
        public static void Connection(string label, string connectionString)
        {
            // A label that is already listed is updated rather than added a second time.
            if (PropertiesModel.GetDBList().ContainsKey(label))
            {
                PropertiesModel.UpdateDBConnection(label, connectionString);
            }
            else
            {
                PropertiesModel.AddDBConnection(label, connectionString);
            }
        }

        /// <summary>
        /// Runs a preview or a migration to its end
        /// </summary>
        public static Dictionary<string, BlackBerryUser> Run(UmtController controller, bool execute)
        {
            // Initialize must succeed before Start. Join waits for the run to end, so the users
            // read afterwards hold their final state.
            if (!controller.Initialize() || !controller.Start(execute))
            {
                throw new InvalidOperationException("The run did not start");
            }
            controller.Join();
            // ToDictionary throws if the manifest holds the same e-mail address twice.
            return controller.ManifestModel.GetUsers(null).ToDictionary(u => u.Email);
        }

        /// <summary>
        /// Calls a method of one of the library's internal classes, as the handlers call each other
        /// </summary>
        public static object CallInternal(object target, string method, params object[] args)
        {
            // Static methods are not found. GetMethod returns null for a missing name and throws
            // AmbiguousMatchException on overloads.
            return target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Invoke(target, args);
        }

        public static object NewInternal(string type, params object[] args)
        {
            // The type name is resolved inside the library assembly, under its root namespace.
            return Activator.CreateInstance(typeof(BasCommand).Assembly.GetType("Torrora.Enterprise.Brk.EnterpriseTransporter." + type), args);
        }

        public static object Scalar(SqlServerStandIn sql, string database, string query)
        {
            using (SqlConnection connection = new SqlConnection(sql.ConnectionString(database)))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, null when there are no
                // rows, and DBNull for a NULL value.
                return new SqlCommand(query, connection).ExecuteScalar();
            }
        }
    }
}
