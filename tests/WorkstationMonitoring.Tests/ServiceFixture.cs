/*
 * An xUnit async fixture that runs the real service in-process on fresh ports with certificates
 * made here, then joins a workstation node to its cluster. InitializeAsync writes a server
 * certificate and a token-signing certificate as PFX files and points the service at them through
 * environment variables. It then starts Program.RunAsync with port settings that override
 * configuration and waits for either the workstation join or an early service exit. Tests call
 * Client with tokens from Token and headers from Bearer, and can await SystemInitialized, which a
 * listener actor completes when the event arrives over distributed pub-sub. DisposeAsync stops the
 * workstation, cancels the service and deletes the certificates.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Akka.Actor;
using Akka.Cluster.Tools.PublishSubscribe;
using Grpc.Net.Client;
using Ixdalin.Foundation.Core.Security.Certificates;
using Ixdalin.Foundation.Messages.System.Event;
using GrpcService = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Services.WorkstationMonitoring;
using Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using WorkstationMonitoring.Example;
using Xunit;

namespace WorkstationMonitoring.Tests;

/// <summary>
/// Starts the service through Program.RunAsync on free ports (HTTPS gRPC; a one-node cluster whose first seed is
/// this node) with certificates made here, and joins one workstation node (the example's) to its cluster.
/// </summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    /// <summary>
    /// Cancelling this token is what ends RunAsync in DisposeAsync.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();
    private readonly string _certificates = Directory.CreateTempSubdirectory("wm-certificates").FullName;
    /// <summary>
    /// Two separate ports: one for gRPC and one for the Akka remoting endpoint.
    /// </summary>
    private readonly int _grpcPort = FreePort(), _akkaPort = FreePort();
    private Task? _service;

    public X509Certificate2 SigningCertificate { get; private set; } = null!;
    public Workstation Workstation { get; private set; } = null!;
    public TaskCompletionSource<SystemInitialized> SystemInitialized { get; } = new();
    /// <summary>
    /// Created on first use and then kept, so all clients share one channel. Certificate validation
    /// is turned off because the server certificate is self-signed.
    /// </summary>
    public GrpcChannel Channel => field ??= GrpcChannel.ForAddress($"https://localhost:{_grpcPort}", new GrpcChannelOptions
    {
        HttpHandler = new SocketsHttpHandler { SslOptions = { RemoteCertificateValidationCallback = (_, _, _, _) => true } },
    });

    /// <summary>
    /// Each access creates a new client over the shared channel.
    /// </summary>
    public GrpcService.WorkstationMonitoringClient Client => new(Channel);

    /// <summary>
    /// This port is also configured as the first node's address, which makes the service its own
    /// seed.
    /// </summary>
    public string SeedAddress => $"akka.ssl.tcp://CentralServer@localhost:{_akkaPort}";

    public async Task InitializeAsync()
    {
        // Both variables are set before the service starts so it can find the two files.
        Environment.SetEnvironmentVariable(CertificateHelper.ServerCertificateVariable, MakePfx("server.pfx", "CN=localhost", server: true));
        Environment.SetEnvironmentVariable(CertificateHelper.TokenSigningCertificateVariable, MakePfx("token-signing.pfx", "CN=token signing", server: false));
        // Loaded with its private key so Token can sign with it; the export has no password, hence
        // null.
        SigningCertificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(_certificates, "token-signing.pfx"), null);

        _service = Program.RunAsync([], builder => builder.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["GrpcSettings:TcpPortNumber"] = $"{_grpcPort}",
            ["ActorSystemSettings:FirstNodeAddress:TcpPortNumber"] = $"{_akkaPort}",
            ["ActorSystemSettings:ThisNodeAddress:TcpPortNumber"] = $"{_akkaPort}",
            // Leaves the workstation node time to join and subscribe before the event is published.
            ["ActorSystemSettings:SystemInitializedEventPublishTimeoutSeconds"] = "12",
        }), _stop.Token);

        // Starts joining at once; the join may take up to 60 seconds while the service comes up.
        var joining = Workstation.JoinAsync(SeedAddress, Guid.NewGuid(), TimeSpan.FromSeconds(60));
        // A service that fails to start ends RunAsync with its error: that error is the test's failure.
        await Task.WhenAny(joining, _service);
        // If the service has already ended, awaiting it rethrows its exception; otherwise this
        // line does nothing.
        await (_service.IsCompleted ? _service : Task.CompletedTask);
        Workstation = await joining;
        // Subscribes with the type's full name as the topic, so SystemInitialized completes when
        // the service publishes that event.
        var listener = Workstation.ActorSystem.ActorOf(Props.Create(() => new Listener(SystemInitialized)));
        DistributedPubSub.Get(Workstation.ActorSystem).Mediator.Tell(new Subscribe(typeof(SystemInitialized).FullName!, listener));
    }

    public async Task DisposeAsync()
    {
        // Null when initialization failed before the join finished.
        if (Workstation is not null)
        {
            await Workstation.DisposeAsync();
        }

        _stop.Cancel();
        // Waits for the service to finish shutting down before its certificate files are deleted.
        await _service!;
        Directory.Delete(_certificates, recursive: true);
    }

    /// <summary>A bearer token as the service's clients get it: signed by the token-signing certificate.</summary>
    public string Token(string audience = "BVMS-WM", params string[] grantedClaims) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Audience = audience,
        Expires = DateTime.UtcNow.AddMinutes(10),
        Claims = grantedClaims.ToDictionary(claim => claim, _ => (object)true),
        SigningCredentials = new X509SigningCredentials(SigningCertificate),
    });

    /// <summary>
    /// gRPC call metadata that carries the token in the Authorization bearer form.
    /// </summary>
    public static Grpc.Core.Metadata Bearer(string token) => new() { { "Authorization", "Bearer " + token } };

    private static int FreePort()
    {
        // Binding to port 0 lets the OS choose a free port, which is read back and then released.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private string MakePfx(string fileName, string subject, bool server)
    {
        // Self-signed 2048-bit RSA certificates, valid from one day in the past for 30 days.
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Only the server certificate gets subject alternative names for localhost and the
        // loopback address, plus an enhanced key usage extension.
        if (server)
        {
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        }

        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        var path = Path.Combine(_certificates, fileName);
        // Exported as PFX with its private key and no password.
        File.WriteAllBytes(path, certificate.Export(X509ContentType.Pfx));
        return path;
    }

    private sealed class Listener : ReceiveActor
    {
        /// <summary>
        /// TrySetResult ignores later deliveries once the first event has completed the task.
        /// </summary>
        public Listener(TaskCompletionSource<SystemInitialized> received) => Receive<SystemInitialized>(message => received.TrySetResult(message));
    }
}
