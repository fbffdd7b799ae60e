using MelroBex;

namespace acad_bimtools.Common.Proxy
{
    public enum InternetOpenType
    {
        PreConfig = 0,
        Direct = 1,
        /// <summary>
        /// Only Proxy or ProxyBypass
        /// </summary>
        Proxy = 3,
        PreConfigWithNoAutoProxy = 4
    }

    public struct InternetProxyInfo
    {
        public InternetOpenType AccessType;
        public string ProxyAddress;
        public string ProxyBypass;
    }
}
