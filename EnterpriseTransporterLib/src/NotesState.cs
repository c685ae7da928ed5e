/*
 * States for a Notes database, numbered explicitly from SessionError at 0 to Valid at 9, the
 * highest value.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public enum NotesState
    {
        SessionError = 0,
        NoPermission = 1,
        NoPermissionToReplicate = 2,
        ConnectionError = 3,
        Unknown = 4,
        ReplicationSkipped = 5,
        DBDoesNotExist = 6,
        DBMarkedForDeletion = 7,
        Invalid = 8,
        Valid = 9
    }
}
