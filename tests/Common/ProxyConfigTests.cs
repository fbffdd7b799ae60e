using System;
using acad_bimtools.Common.Proxy;
using Xunit;

namespace acad_bimtools.Tests.Common
{
    [Collection("ProcessState")]
    public class ProxyConfigTests
    {
        private static readonly string[] Names = { "http_proxy", "HTTP_PROXY", "no_proxy", "NO_PROXY" };

        private static InternetProxyInfo With(string proxy, string bypass)
        {
            string[] old = Array.ConvertAll(Names, Environment.GetEnvironmentVariable);
            try
            {
                string[] values = { proxy, null, bypass, null };
                for (int i = 0; i < Names.Length; i++)
                    Environment.SetEnvironmentVariable(Names[i], values[i]);
                return ProxyConfig.GetProxyInformation();
            }
            finally
            {
                for (int i = 0; i < Names.Length; i++)
                    Environment.SetEnvironmentVariable(Names[i], old[i]);
            }
        }

        [Fact]
        public void ProxySettingAndNone()
        {
            InternetProxyInfo info = With("http://proxy.local:3128/", "localhost,127.0.0.1");
            Assert.Equal(InternetOpenType.Proxy, info.AccessType);
            Assert.Equal("proxy.local:3128", info.ProxyAddress);
            Assert.Equal("localhost;127.0.0.1", info.ProxyBypass);

            info = With(null, null);
            Assert.Equal(InternetOpenType.Direct, info.AccessType);
            Assert.Null(info.ProxyAddress);
            Assert.Null(info.ProxyBypass);
        }
    }
}
