using MelroBex;
using System.Runtime.InteropServices;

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

    // The strings are read in the character set that ProxyConfig's CharSet.Auto call answered in.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct InternetProxyInfo
    {
        public InternetOpenType AccessType;
        public string ProxyAddress;
        public string ProxyBypass;
    }
}
