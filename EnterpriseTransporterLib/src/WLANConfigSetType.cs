/*
 * Two configuration set kinds with explicit numeric values, WifiSet 9 and VpnSet 10.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public enum WLANConfigSetType
    {
        WifiSet = 9,
        VpnSet = 10
    }
}
