/*
 * Shutdown kinds, with explicit values Hard 0, Soft 1 and Finished 2.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public enum ShutdownType
    {
        Hard = 0,
        Soft = 1,
        Finished = 2,
    }
}
