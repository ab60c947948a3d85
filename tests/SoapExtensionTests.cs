using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Services;
using System.Web.Services.Protocols;
using dormetro.tds.WS.Extension;
using Xunit;

namespace dormetro.tds.Tests
{
    /// <summary>Client proxy of WebService/Service.asmx.</summary>
    [WebServiceBinding(Name = "TestServiceSoap", Namespace = "http://tempuri.org/")]
    public class TestServiceProxy : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/Echo")]
        [CompressExtension]
        public string Echo(string text)
        {
            // Invoke returns the response's values as an array, with the method's return value
            // first.
            return (string)this.Invoke("Echo", new object[] { text })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/Dserp")]
        [DserpExtension]
        public string Dserp(string text)
        {
            return (string)this.Invoke("Dserp", new object[] { text })[0];
        }
    }

    /// <summary>The same service's Echo without the compression extension.</summary>
    [WebServiceBinding(Name = "TestServiceSoap", Namespace = "http://tempuri.org/")]
    public class PlainTestServiceProxy : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/Echo")]
        public string Echo(string text)
        {
            return (string)this.Invoke("Echo", new object[] { text })[0];
        }
    }

    /// <summary>Serves WebService/ through stubs/WebHost, with the library in its bin/.</summary>
    public sealed class WebHostFixture : IDisposable
    {
        private readonly Process _host;
        public readonly string Url;

        public WebHostFixture()
        {
            string site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebService");
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // Only DLLs whose file names begin with one of these prefixes are copied, overwriting
            // copies from earlier runs.
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Where(f => new[] { "dormetro.tds.", "ICSharpCode.", "System." }.Any(Path.GetFileName(f).StartsWith)))
            {
                File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)), true);
            }
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Binding to port 0 lets the system choose an unused port, which is read and released
            // for the host to take.
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _host = Process.Start(new ProcessStartInfo("mono", "WebHost.exe \"" + site + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the host prints its serving line, which it writes only after its
            // listener has started.
            _host.StandardOutput.ReadLine();
            Url = "http://127.0.0.1:" + port + "/Service.asmx";
        }

        public void Dispose()
        {
            _host.Kill();
        }
    }

    public class SoapExtensionTests : IClassFixture<WebHostFixture>
    {
        private readonly WebHostFixture _host;
        private readonly TestServiceProxy _proxy;

        public SoapExtensionTests(WebHostFixture host)
        {
            _host = host;
            _proxy = new TestServiceProxy { Url = host.Url };
        }

        [Fact]
        public void CompressedCallsReturnTheServicesAnswer()
        {
            Assert.Equal("回声:压缩 ünïcode", _proxy.Echo("压缩 ünïcode"));
        }

        [Fact]
        public void AnUncompressedCallToACompressedMethodFails()
        {
            // Without the extension the request goes out uncompressed, and the call is expected to
            // throw.
            Assert.ThrowsAny<Exception>(() => new PlainTestServiceProxy { Url = _host.Url }.Echo("plain"));
        }

        [Fact]
        public void DserpCallsReturnTheServicesAnswer()
        {
            Assert.Equal("DSERP:报文", _proxy.Dserp("报文"));
        }
    }
}
