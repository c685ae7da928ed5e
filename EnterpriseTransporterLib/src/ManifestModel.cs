/*
 * Wraps a Manifest for a user interface. Edits to users, defaults and labels are passed on to the
 * manifest, and most edits that change what is shown raise NotifyEvent so listeners can refresh.
 * GetUsers builds the list of users to display; in bulk mode it adds the active server's
 * source-database users that are not in the manifest, filled in from the destination defaults.
 * GetUserDataTable turns that list into one cached DataTable. UpdateUsersFromDataGrid writes the
 * edited rows back into the manifest, so the table must have been built before null can be passed
 * there. Disposing the model releases that table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public class ManifestModel : IManifestModel, IDisposable
    {
        /// <summary>
        /// One handler list backs both the private notifyEvent and the public NotifyEvent, so
        /// Notify reaches subscribers added through either.
        /// </summary>
        private EventHandler<EventArgs> notifyHandler;

        private Manifest manifest;
        private DataTable table;
        /// <summary>
        /// Becomes true once Load finishes without throwing; the public ManifestInit setter can
        /// also change it.
        /// </summary>
        private bool manifestInit = false;

        public ManifestModel()
        {
            this.manifest = new Manifest();
        }

        private event EventHandler<EventArgs> notifyEvent
        {
            // MethodImplOptions.Synchronized makes each add or remove hold a lock on this instance
            // while it runs.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { notifyHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { notifyHandler -= value; }
        }

        /// <summary>
        /// Calls every subscriber on the caller's thread, with this model as sender and empty event
        /// data; with no subscribers it does nothing.
        /// </summary>
        public void Notify()
        {
            if (notifyHandler != null)
            {
                notifyHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When BlackBerryUser.NewUser returns null for the address, nothing is added and no
        /// notification is sent.
        /// </summary>
        public void AddUser(string email)
        {
            BlackBerryUser user = BlackBerryUser.NewUser(email);
            if (user != null)
            {
                this.manifest.AddUser(user);
                this.Notify();
            }
        }

        public void UpdateUser(BlackBerryUser user) {
            this.manifest.UpdateUser(user);
            this.Notify();
        }

        public void ClearUsers()
        {
            this.manifest.ClearUsers();
            this.Notify();
        }

        /// <summary>
        /// Rebuilds the manifest's user list from grid rows. A null table falls back to the one
        /// cached by GetUserDataTable; if that was never built, the method returns without touching
        /// the manifest. Rows are read by the column names GetUserDataTable creates, and the
        /// Status, Complete and Desc columns are not read back.
        /// </summary>
        public void UpdateUsersFromDataGrid(DataTable usersTable)
        {
            if (usersTable == null) 
            {
                usersTable = this.table;
            }

            if (usersTable == null)
            {
                return;
            }

            // All users are cleared first, so a row whose email NewUser rejects removes that user
            // from the manifest instead of keeping its earlier entry.
            this.manifest.ClearUsers();

            BlackBerryUser user;

            foreach (DataRow row in usersTable.Rows)
            {
                // A missing email value in the row reaches NewUser as an empty string through
                // ToString.
                user = BlackBerryUser.NewUser(row["Email"].ToString());
                if (user != null) 
                {
                    user.DestServiceName = row["DestinationServer"].ToString();
                    user.DisplayName = row["DisplayName"].ToString();
                    user.SrcServiceName = row["SourceServer"].ToString();
                    user.DestITPolicy = row["DestinationPolicy"].ToString();
                    user.DestGroup = row["DestinationGroup"].ToString();
                    user.DestSWConfig = row["DestinationSWConfig"].ToString();
                    user.DestPbxGateway = row["DestinationPBXGateway"].ToString();
                    user.DestClassOfService = row["DestinationClassOfService"].ToString();                    
                    this.manifest.AddUser(user);
                }
            }

            //SaveAllUsers call will promote all user assignment
            //defaults that were recently completed
            this.manifest.SaveAllUsers();
            this.Notify();
        }

        /// <summary>
        /// Outside bulk mode, returns only the manifest's users, and srcServer is ignored. In bulk
        /// mode, srcServer, or DefaultSourceServer when srcServer is empty, selects the server
        /// whose source-database users come first in the list. Manifest users follow them, and bulk
        /// users whose email is already a manifest key are left out, so a manifest user is not
        /// listed twice.
        /// </summary>
        public ReadOnlyCollection<BlackBerryUser> GetUsers(string srcServer)
        {
            Dictionary<string, BlackBerryUser> manifestDict = manifest.UserDictionary;
            List<BlackBerryUser> displayList = new List<BlackBerryUser>();
            string activeServerName = DefaultSourceServer;

            if (!String.IsNullOrEmpty(srcServer)) 
            {
                activeServerName = srcServer;
            }

            if (this.OptionBulk)
            {
                // True exactly when activeServerName is non-empty; when both names are empty, the
                // source database is not queried and only manifest users are returned.
                if (!String.IsNullOrEmpty(srcServer) || !String.IsNullOrEmpty(DefaultSourceServer))
                {
                    DataTable allSourceUsersTable = SourceDatabase.Instance.GetUsers(false);
                    // Single quotes are doubled to escape them in the DataTable.Select filter; a
                    // server named a'b gives the filter ServiceName = 'a''b'.
                    string queryFilter = "ServiceName = '" + activeServerName.Replace("'", "''") + "'";
                    DataRow[] currentServerUsersTable = allSourceUsersTable.Select(queryFilter);
                
                    BlackBerryUser user;

                    //For Bulk users not in the Manifest, populate defaults from the Manifest defaults.
                    foreach (DataRow row in currentServerUsersTable)
                    {
                        user = BlackBerryUser.NewUser((string)row["MailboxSMTPAddr"]);
                        if (user != null && !manifestDict.ContainsKey(user.Email))
                        {
                            // A user missing from the manifest takes every destination field from
                            // the manifest defaults, while its display name and source server come
                            // from the database row.
                            user.DestServiceName = DefaultDestinationServer;
                            user.DestITPolicy = DefaultDestinationITPolicy;
                            user.DestGroup = DefaultDestinationGroup;
                            user.DestSWConfig = DefaultDestinationSWConfig;
                            //Added for PBX Gateway and Class of Service fields.
                            user.DestPbxGateway = DefaultDestinationPbxGateway;
                            user.DestClassOfService = DefaultDestinationClassOfService;
                            user.DisplayName = row["DisplayName"].ToString();
                            user.SrcServiceName = row["ServiceName"].ToString();
                            displayList.Add(user);
                        }
                    }
                }
            }         

            //Add users in the Manifest, which take precedence even if the user already exists in the Bulk.
            displayList.AddRange(manifestDict.Values);
            return new ReadOnlyCollection<BlackBerryUser>(displayList);
        }

        /// <summary>
        /// manifestInit is set and listeners are notified only if manifest.Load returns without
        /// throwing.
        /// </summary>
        public void Load(string manifestPath, string xsdPath)
        {
            this.manifest.Load(manifestPath, xsdPath);
            this.manifestInit = true;
            this.Notify();
        }

        public static void CreateManifest(string fileName)
        {
            Manifest.Create(fileName);
        }

        /// <summary>
        /// Unlike the DefaultSourceServer setter, this does not raise NotifyEvent; the same holds
        /// for the save, option and last-run methods below.
        /// </summary>
        public void SetSrcDefaultServer(string serverName)
        {
            this.manifest.SetSrcDefaultServer(serverName);
        }

        public void SetDestDefaults(string serverName, string groupName, string policyName, string swConfigName, 
            string pbxGatewayName, string classOfServiceName) 
        {
            this.manifest.SetDestDefaults(serverName, groupName, policyName, swConfigName, pbxGatewayName, 
                classOfServiceName);
            this.Notify();
        }

        public void SetSrcDBLabel(string label)
        {
            this.manifest.SetSrcDBLabel(label);
            this.Notify();
        }

        public void SetDestDBLabel(string label)
        {
            this.manifest.SetDestDBLabel(label);
            this.Notify();
        }

        public void Save()
        {
            this.manifest.Save();
        }

        public void SaveAllUsers()
        {
            this.manifest.SaveAllUsers();
        }

        public void SetBulkOption(bool selected)
        {
            this.manifest.SetBulkOption(selected);
        }

        public void SetTurboOption(bool selected)
        {
            this.manifest.SetTurboOption(selected);
        }

        public void SetTriggerSlowSyncOption(bool selected)
        {
            this.manifest.SetTriggerSlowSyncOption(selected);
        }

        public void SetIgnoreWarningsOption(bool selected)
        {
            this.manifest.SetIgnoreWarningsOption(selected);
        }

        public void SetMigrateWlanOption(bool selected)
        {
            this.manifest.SetMigrateWlanOption(selected);
        }

        public void SetMigrateMvsOption(bool selected)
        {
            this.manifest.SetMigrateMvsOption(selected);
        }

        public void UpdateLastRunMeta(bool execute)
        {
            this.manifest.UpdateLastRunMeta(execute);
        }

        public void UpdateLastRunDuration()
        {
            this.manifest.UpdateLastRunDuration();
        }

        /// <summary>
        /// Builds the column schema on the first call and keeps the same DataTable afterwards, so
        /// every call clears and refills the object that earlier callers already hold, using the
        /// users from GetUsers.
        /// </summary>
        public DataTable GetUserDataTable(string srcServer)
        {
            if (this.table == null)
            {
                this.table = new DataTable();
                table.Locale = CultureInfo.InvariantCulture;
                this.table.Columns.Add("Email", typeof(string));                
                this.table.Columns.Add("DisplayName", typeof(string));
                this.table.Columns.Add("SourceServer", typeof(string));
                this.table.Columns.Add("DestinationServer", typeof(string));
                this.table.Columns.Add("DestinationPolicy", typeof(string));
                this.table.Columns.Add("DestinationGroup", typeof(string));
                this.table.Columns.Add("DestinationSWConfig", typeof(string));
                this.table.Columns.Add("DestinationPBXGateway", typeof(string));
                this.table.Columns.Add("DestinationClassOfService", typeof(string));
                this.table.Columns.Add("Status", typeof(string));
                this.table.Columns.Add("Complete", typeof(bool));
                this.table.Columns.Add("Desc", typeof(string));
                
            }

            //Clear existing users so that we can refresh the table from user info dictionary.
            this.table.Rows.Clear();

            ReadOnlyCollection<BlackBerryUser> users = GetUsers(srcServer);

            BlackBerryUserStatus s;
            foreach (BlackBerryUser user in users)
            {
                // Skipped takes priority over the user's state, so a skipped user shows Skipped
                // whatever its State holds.
                if (user.Skipped)
                {
                    s = BlackBerryUserStatus.Skipped;
                }
                else
                {
                    s = user.State;
                }

                //Do not display users with no email address if "unattributed" option chosen.
                if (user.Email != "" || !OptionBulk)
                {
                    // Values are given in column order, so adding, removing or reordering a column
                    // above requires changing this list to match.
                    this.table.Rows.Add(user.Email, user.DisplayName, user.SrcServiceName, user.DestServiceName, user.DestITPolicy, user.DestGroup, 
                        user.DestSWConfig, user.DestPbxGateway, user.DestClassOfService, s, user.Complete, user.StateDetails);
                }
            }

            // ReadOnly stops later edits to these columns, which UpdateUsersFromDataGrid does not
            // read back anyway; new rows added on later refreshes can still carry values for them.
            this.table.Columns["Status"].DefaultValue = BlackBerryUserStatus.NotStarted.ToString();
            this.table.Columns["Status"].ReadOnly = true;
            this.table.Columns["Complete"].ReadOnly = true;
            this.table.Columns["Desc"].ReadOnly = true;
            
            // Email becomes the primary key, so every row's email must be unique; once the key is
            // set, a later refresh that adds a duplicate email makes Rows.Add throw.
            table.PrimaryKey = new DataColumn[] { this.table.Columns["Email"] };
            return this.table;
        }

        public bool ManifestInit
        {
            get { return this.manifestInit; }
            set { this.manifestInit = value; }
        }

        public string ManifestPath
        {
            get { return this.manifest.ManifestPath; }
        }

        public event EventHandler<EventArgs> NotifyEvent
        {
            add { notifyHandler += value; }
            remove { notifyHandler -= value; }
        }


        public string DestinationLabel
        {
            get { return manifest.DestinationLabel; }
            set { manifest.DestinationLabel = value; }
        }

        /// <summary>
        /// Each Default* setter raises NotifyEvent after storing the value, while SourceLabel,
        /// DestinationLabel and the Option* setters do not.
        /// </summary>
        public string DefaultDestinationServer
        {
            get { return manifest.DefaultDestinationServer; }
            set
            {
                manifest.DefaultDestinationServer = value;
                this.Notify();
            }
        }

        public string DefaultSourceServer
        {
            get { return manifest.DefaultSourceServer; }
            set
            {
                manifest.DefaultSourceServer = value;
                this.Notify();
            }
        }

        public string DefaultDestinationGroup
        {
            get { return manifest.DefaultDestinationGroup; }
            set
            {
                manifest.DefaultDestinationGroup = value;
                this.Notify();
            }
        }

        public string DefaultDestinationITPolicy
        {
            get { return manifest.DefaultDestinationITPolicy; }
            set
            {
                manifest.DefaultDestinationITPolicy = value;
                this.Notify();
            }
        }

        public string DefaultDestinationSWConfig
        {
            get { return manifest.DefaultDestinationSWConfig; }
            set
            {
                manifest.DefaultDestinationSWConfig = value;
                this.Notify();
            }
        }

        /*
         * Added PBX Gateway and Class Of Service fields.
         */
        public string DefaultDestinationPbxGateway
        {
            get { return manifest.DefaultDestinationPbxGateway; }
            set
            {
                manifest.DefaultDestinationPbxGateway = value;
                this.Notify();
            }
        }

        public string DefaultDestinationClassOfService
        {
            get { return manifest.DefaultDestinationClassOfService; }
            set
            {
                manifest.DefaultDestinationClassOfService = value;
                this.Notify();
            }
        }

        public string SourceLabel
        {
            get { return manifest.SourceLabel; }
            set { manifest.SourceLabel = value; }
        }

        public int TotalUsersCount
        {
            get { return manifest.TotalUsersCount; }
        }

        public int TotalBesCount
        {
            get { return manifest.TotalBesCount; }
        }

        public int MostUsersPerServerCount
        {
            get { return manifest.MostUsersPerServerCount; }
        }

        /// <summary>
        /// Setting goes through the same manifest call as SetBulkOption. This flag decides whether
        /// GetUsers adds source-database users and whether users with an empty email are left out
        /// of the grid table.
        /// </summary>
        public bool OptionBulk
        {
            get { return manifest.OptionBulk; }
            set { this.manifest.SetBulkOption(value); }
        }

        public bool OptionTurbo
        {
            get { return manifest.OptionTurbo; }
            set { this.manifest.SetTurboOption(value); }
        }

        public bool OptionTriggerSlowSync
        {
            get { return manifest.OptionTriggerSlowSync; }
            set { this.manifest.SetTriggerSlowSyncOption(value); }
        }

        public bool OptionIgnoreWarnings
        {
            get { return manifest.OptionIgnoreWarnings; }
            set { this.manifest.SetIgnoreWarningsOption(value); }
        }

        public bool OptionMigrateWlan
        {
            get { return manifest.OptionMigrateWlan; }
            set { this.manifest.SetMigrateWlanOption(value); }
        }

        public bool OptionMigrateMvs
        {
            get { return manifest.OptionMigrateMvs; }
            set { this.manifest.SetMigrateMvsOption(value); }
        }

        public bool HasAssignments
        {
            get { return this.manifest.HasAssignments; }
        }

        #region IDisposable Members

        /// <summary>
        /// Only the cached grid table is released; the manifest is not disposed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released; the table is disposed only on an explicit
        /// Dispose call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.table != null)
            {
                this.table.Dispose();
            }
        }

        #endregion
    }
}
