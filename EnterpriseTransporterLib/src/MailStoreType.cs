/*
 * Mail server kinds, with explicit values 0 to 4, Exchange through Generic.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public enum MailStoreType
    {
        Exchange = 0,
        Notes = 1,
        GroupWise = 2,
        Google = 3,
        Generic = 4,
    }
}
