/*
 * Reads the system proxy settings through WinINet's InternetQueryOption in two calls. The first
 * call has no buffer and only fills in the size needed. The second copies the data into unmanaged
 * memory, which is marshalled into InternetProxyInfo and then freed in every case.
 */
namespace acad_bimtools.Common.Proxy
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    public class ProxyConfig
    {
        private const uint INTERNET_OPTION_PROXY = 38;

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetQueryOption(IntPtr hInternet, uint dwOption, IntPtr lpBuffer, ref int lpdwBufferLength);

        /// <summary>
        /// Gets the proxy information.
        /// </summary>
        /// <returns>Gets the proxy information.</returns>
        public static InternetProxyInfo GetProxyInformation()
        {
            int bufferLength = 0;

            InternetQueryOption(IntPtr.Zero, INTERNET_OPTION_PROXY, IntPtr.Zero, ref bufferLength);

            IntPtr buffer = IntPtr.Zero;
            try
            {
                buffer = Marshal.AllocHGlobal(bufferLength);

                if (!InternetQueryOption(IntPtr.Zero, INTERNET_OPTION_PROXY, buffer, ref bufferLength))
                {
                    // With SetLastError set on the import, the parameterless Win32Exception
                    // carries the error code of the failed call.
                    throw new Win32Exception();
                }

                return (InternetProxyInfo)Marshal.PtrToStructure(buffer, typeof(InternetProxyInfo));
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
    }
}
