using System.Data;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Source-side reads and user enable/disable; shared lookups and properties come from
    /// IBesDatabase.
    /// </summary>
    public interface ISourceDatabase : IBesDatabase
    {
        bool LoadUserSourceData(BlackBerryUser user);

        bool LoadSrcBulkData(BlackBerryUser user);

        /// <summary>
        /// Success is reported as a bool, so callers check the result instead of catching an
        /// exception.
        /// </summary>
        bool DisableUser(BlackBerryUser user);
        bool EnableUser(BlackBerryUser user);

        object[] GetSyncedPublicFolders(BlackBerryUser user);
        DataTable GetWlanUserConfigSets(BlackBerryUser user);

        /// <summary>
        /// Get the number of items in the work queue for a given user.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        int GetWorkQueueItemCount(BlackBerryUser user);

        /// <summary>
        /// Get the SubscribedAddressBooks for the given user.
        /// </summary>
        /// <param name="user"></param>
        /// <returns>Default will be null if not found for some reason</returns>
        string GetDefaultSubscribedAddressBook(BlackBerryUser user);
    }
}
