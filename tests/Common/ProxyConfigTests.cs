/*
 * Sets http_proxy for the whole process and checks that ProxyConfig reports proxy access with only
 * host and port kept; the finally puts the old value back, and the ProcessState collection keeps
 * tests that share it from running in parallel.
 */
using System;
using acad_bimtools.Common.Proxy;
using Xunit;

namespace acad_bimtools.Tests.Common
{
    [Collection("ProcessState")]
    public class ProxyConfigTests
    {
        [Fact]
        public void ProxySetting()
        {
            string old = Environment.GetEnvironmentVariable("http_proxy");
            Environment.SetEnvironmentVariable("http_proxy", "http://proxy.local:3128/");
            try
            {
                InternetProxyInfo info = ProxyConfig.GetProxyInformation();
                Assert.Equal(InternetOpenType.Proxy, info.AccessType);
                Assert.Equal("proxy.local:3128", info.ProxyAddress);
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", old);
            }
        }
    }
}
