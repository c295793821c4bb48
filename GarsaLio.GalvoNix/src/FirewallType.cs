/*
 * Firewall or proxy kinds; members after Socks number upward from 2.
 */
namespace GarsaLio.GalvoNix
{
    public enum FirewallType
    {
        None = 0,
        Socks = 1,
        SiteHostname,
        UserAfterLogon,
        UserWithNoLogon,
        OpenWithLogon,
        OpenWithNoLogon,
        User1,
        User2,
        User3,
        Transparent
    }
}
