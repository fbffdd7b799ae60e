/*
 * Reads the current proxy settings from WinINet and converts them into an InternetProxyInfo
 * structure.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace acad_bimtools.Common.Proxy
{
    public class ProxyConfig
    {
        private const uint InternetOptionProxy = 38;

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetQueryOption(
                    IntPtr hInternet,
                    uint dwOption,
                    IntPtr lpBuffer,
                    ref int lpdwBufferLength);

        public static InternetProxyInfo GetProxyInformation()
        {
            int bufferLength = 0;
            // The first call passes no buffer and is used only to learn the required size in
            // bufferLength. Its return value is ignored.
            InternetQueryOption(IntPtr.Zero, InternetOptionProxy, IntPtr.Zero, ref bufferLength);

            IntPtr buffer = IntPtr.Zero;
            try
            {
                buffer = Marshal.AllocHGlobal(bufferLength);
                if (InternetQueryOption(IntPtr.Zero, InternetOptionProxy, buffer, ref bufferLength))
                {
                    return (InternetProxyInfo)Marshal.PtrToStructure(buffer, typeof(InternetProxyInfo));
                }
                // The call failed even with a buffer of the reported size. Win32Exception picks up
                // the last error, which SetLastError = true keeps.
                throw new Win32Exception();
            }
            finally
            {
                // Frees the unmanaged buffer on both the success and the throwing paths.
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
    }
}
