namespace welnodor.Maintenance
{
    /// <summary>
    /// One network adapter of LicenseCheckNetInfo. Lists (gateways, DNS servers, subnets) are joined
    /// with ';'; a field the adapter does not report stays null.
    /// </summary>
    public class LicenseCheckNetInfoAdapter
    {
        public string MAC;
        public string DGW;
        public string DNS;
        public string SN;
        public string IPv4;
        public string IPv6;
        public string DHCP;
    }
}
