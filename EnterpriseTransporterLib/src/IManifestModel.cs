/*
 * Declares a manifest of users to migrate. Users are added by email, updated from BlackBerryUser
 * objects or from a grid DataTable, and read back for one source server as either a table or a
 * read-only list. It also exposes last-run metadata updates, default source and destination
 * assignments, connection labels and run options as settable properties.
 */
using System.Data;
using System.Collections.ObjectModel;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public interface IManifestModel
    {
        DataTable GetUserDataTable(string srcServer);
        void ClearUsers();
        void AddUser(string email);
        void UpdateUser(BlackBerryUser user);
        /// <summary>
        /// The collection is read-only, so callers change users through AddUser, UpdateUser,
        /// UpdateUsersFromDataGrid or ClearUsers.
        /// </summary>
        ReadOnlyCollection<BlackBerryUser> GetUsers(string srcServer);

        #region Metadata fields for Updates of Last Run Time/Duration
        void UpdateLastRunDuration();
        void UpdateLastRunMeta(bool execute);
        #endregion

        // Populate the datatable's internal Users node with the contents of the passed in datatable
        void UpdateUsersFromDataGrid(DataTable usersTable);

        #region Properties

        bool HasAssignments { get; }

        int TotalUsersCount { get; }

        string ManifestPath { get; }

        string DefaultDestinationGroup { get; set; }

        string DefaultDestinationITPolicy { get; set; }

        string DefaultDestinationServer { get; set; }

        string DefaultDestinationSWConfig { get; set; }

        string DefaultDestinationPbxGateway { get; set; }

        string DefaultDestinationClassOfService { get; set; }

        string DefaultSourceServer { get; set; }

        string DestinationLabel { get; set; }

        string SourceLabel { get; set; }

        bool OptionBulk { get; set; }

        bool OptionIgnoreWarnings { get; set; }

        bool OptionMigrateWlan { get; set; }

        bool OptionTriggerSlowSync { get; set; }

        bool OptionTurbo { get; set; }

        #endregion
    }
}
