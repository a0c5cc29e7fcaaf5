/*
 * Runs the real service under mono through ServiceProcess and probes it over HTTPS. One test
 * covers a start, the served certificate and the stop. Another starts twice on one home and port,
 * then alters the saved binding to prove a foreign binding stops the start. The guard tests share
 * one service, started by the fixture with nothing listening on its Central Server port, so each
 * answer must come from the service's own checks or from its ask timeout.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace RestService.Tests
{
    /// <summary>The service starts under Mono, serves HTTPS with the bound certificate and stops on ENTER.</summary>
    public class StartTests
    {
        [Fact]
        public void ConsoleStartServesHttpsWithTheBoundCertificateAndStopsOnEnter()
        {
            // The Central Server port is merely free; nothing listens on it. The unauthenticated
            // request is answered before any ask is made.
            using (var service = ServiceProcess.StartRestService(ServiceProcess.FreePort()))
            {
                var response = Https.Send(service.Port, HttpMethod.Get, "/configapi/cameras", authorization: null);

                // A 401 shows the request went through the TLS handshake. The recorded hash must
                // equal that of the certificate file the script generated, loaded with no
                // password.
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Equal(new X509Certificate2(service.CertificatePath, (string)null).GetCertHashString(), Https.LastServerCertificateHash);
                // A clean stop means the process ended on ENTER within 30 seconds and logged its
                // stop line.
                Assert.True(service.Stop());
                Assert.Contains("'RestApiService' has stopped listening", service.Output);
                // The home is only deleted when every assertion has passed.
                ServiceProcess.DeleteHome(service.Home);
            }
        }
    }

    /// <summary>The HTTP.sys binding rules the start rests on: the service's own binding is renewed, another's is respected.</summary>
    public class CertificateBindingTests
    {
        [Fact]
        public void OwnBindingTakesTheNewCertificateAndAForeignOneStopsTheStart()
        {
            // One home and one HTTPS port are shared by all three starts, so each later start
            // finds the binding the earlier one saved.
            var home = ServiceProcess.NewHome();
            var port = ServiceProcess.FreePort();
            using (var first = ServiceProcess.StartRestService(ServiceProcess.FreePort(), home: home, httpsPort: port))
                Assert.True(first.Stop());

            using (var renewed = ServiceProcess.StartRestService(ServiceProcess.FreePort(), home: home, httpsPort: port))
            {
                // Only the certificate hash matters here. It must be that of the renewed run's new
                // certificate, so the service's own binding was replaced.
                Https.Send(port, HttpMethod.Get, "/configapi/cameras", authorization: null);
                Assert.Equal(new X509Certificate2(renewed.CertificatePath, (string)null).GetCertHashString(), Https.LastServerCertificateHash);
                Assert.True(renewed.Stop());
            }

            // The first 16 bytes of the saved binding file are overwritten with a random GUID's
            // bytes. That is what makes the binding appear to belong to someone else.
            var binding = System.IO.Path.Combine(home, ".config", ".mono", "httpapi", port + ".binding");
            var bytes = System.IO.File.ReadAllBytes(binding);
            Guid.NewGuid().ToByteArray().CopyTo(bytes, 0);
            System.IO.File.WriteAllBytes(binding, bytes);
            // The start fails inside the ServiceProcess constructor. Its exception message
            // contains the service's own output, which is where "Failed to ensure certificate"
            // comes from.
            var failure = Assert.Throws<InvalidOperationException>(() => ServiceProcess.StartRestService(ServiceProcess.FreePort(), home: home, httpsPort: port));
            Assert.Contains("Failed to ensure certificate", failure.Message);
            ServiceProcess.DeleteHome(home);
        }
    }

    /// <summary>
    /// A single service is shared by every GuardTests test, with an ask timeout of 2 seconds. Its
    /// Central Server port is free but unused, so any ask times out.
    /// </summary>
    public sealed class NoCentralServer : IDisposable
    {
        public NoCentralServer()
        {
            Service = ServiceProcess.StartRestService(ServiceProcess.FreePort(), askTimeoutSeconds: 2);
        }

        public ServiceProcess Service { get; }

        public void Dispose()
        {
            Service.Dispose();
            ServiceProcess.DeleteHome(Service.Home);
        }
    }

    /// <summary>The guards answer without the Central Server.</summary>
    public class GuardTests : IClassFixture<NoCentralServer>
    {
        private readonly int port;

        public GuardTests(NoCentralServer fixture)
        {
            port = fixture.Service.Port;
        }

        [Fact]
        public void NoCredentialsGet401WithTheBasicChallenge()
        {
            var response = Https.Send(port, HttpMethod.Get, "/configapi/cameras", authorization: null);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // The challenge must match exactly, realm and charset included.
            Assert.Equal("Basic realm=\"BVMS ConfigApi Authentication\", charset=\"UTF-8\"", response.Header("WWW-Authenticate"));
        }

        [Fact]
        public void MalformedBasicValueGets401Fault()
        {
            // A Basic value that does not parse as credentials is answered with a 401 fault body,
            // not with the challenge.
            var response = Https.Send(port, HttpMethod.Get, "/configapi/cameras", authorization: "Basic bm9jb2xvbg==");

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // The match includes the space after the colon, so it depends on the body's JSON being
            // written in indented form.
            Assert.Contains("\"errorCode\": \"Unauthenticated\"", response.Body());
        }

        [Theory]
        [InlineData("2.0", "UnsupportedApiVersion")]
        [InlineData("two", "MalformedApiVersion")]
        public void OtherApiVersionsGet400(string version, string errorCode)
        {
            // Both an unsupported and a malformed Api-Version get 400. Each answer still lists
            // "1.0" as the only supported version.
            var response = Https.Send(port, HttpMethod.Get, "/serverapi/virtualinputs", headers: ("Api-Version", version));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains($"\"errorCode\": \"{errorCode}\"", response.Body());
            Assert.Equal("1.0", response.Header("Api-Versions-Supported"));
        }

        [Fact]
        public void BodyOverMaxContentLengthGets413()
        {
            // The test rests on a body of 100001 spaces exceeding the service's content limit. The
            // endpoint is never reached.
            var response = Https.Send(port, HttpMethod.Post, "/configapi/configactivation", body: new string(' ', 100001));

            Assert.Equal((HttpStatusCode)413, response.StatusCode);
            Assert.Contains("RequestEntityTooLarge", response.Body());
        }

        [Fact]
        public void CentralServerAwayGets503AfterAskTimeout()
        {
            // With nothing listening, the answer only comes after the 2-second ask timeout. The
            // 1.9-second bound leaves 0.1 s of tolerance.
            var watch = Stopwatch.StartNew();
            var response = Https.Send(port, HttpMethod.Get, "/configapi/cameras/5a1e3c51-0c7e-4a38-9d1b-8f3f0a6b2c11");

            Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
            Assert.Contains("\"errorCode\": \"Unavailable\"", response.Body());
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1.9), watch.Elapsed.ToString());
        }
    }
}
