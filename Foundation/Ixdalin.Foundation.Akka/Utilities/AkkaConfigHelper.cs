using System;
using System.IO;
using System.Linq;
using Akka.Configuration;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Core.Logging;
using Ixdalin.Foundation.Core.Security.Certificates;

namespace Ixdalin.Foundation.Akka.Utilities
{
    /// <summary>
    /// Builds the cluster configuration of a node: akka.hocon with this node's port, seeds, SSL certificate and logger.
    /// The application's own <c>akka</c> section (app.config on .NET Framework, read by <c>ConfigurationFactory.Load()</c>)
    /// takes precedence over akka.hocon, so a platform can e.g. turn SSL off; without one nothing changes.
    /// </summary>
    public static class AkkaConfigHelper
    {
        /// <summary>Set it before any actor system is created; every later load logs through it.</summary>
        public static DelegateLogger Logger { get; set; } = DelegateLogger.None;

        /// <param name="port">This node's TCP port (0 picks a free one).</param>
        /// <param name="seedNodeAddresses">Seed node addresses, e.g. <c>akka.ssl.tcp://CentralServer@localhost:5398</c>.</param>
        /// <param name="loggerType">The Akka logger type to use instead of the default one.</param>
        public static Result<Config, Fault> LoadConfig(int port = 0, string[]? seedNodeAddresses = null, string? loggerType = null)
        {
            try
            {
                var certificate = CertificateHelper.GetConfiguredServerCertificateDescriptor()
                                                   .OrElse(KnownCertificateDescriptors.DefaultServerCertificate);
                var seeds = string.Join(", ", (seedNodeAddresses ?? new string[0]).Select(Quote));
                var node = $"akka.remote.dot-netty.tcp.port = {port}\n" +
                           $"akka.remote.dot-netty.tcp.ssl.certificate.path = {Quote(certificate.FilePath)}\n" +
                           $"akka.remote.dot-netty.tcp.ssl.certificate.password = {Quote(certificate.Password ?? string.Empty)}\n" +
                           $"akka.cluster.seed-nodes = [{seeds}]\n" +
                           (loggerType is null ? string.Empty : $"akka.loggers = [{Quote(loggerType)}]\n");
                Logger.LogInfo($"Akka node on port {port} with seed nodes [{seeds}] and certificate '{certificate.FilePath}'");
                var config = ConfigurationFactory.ParseString(node)
                                                 .WithFallback(ConfigurationFactory.Load())
                                                 .WithFallback(ConfigurationFactory.ParseString(ReadBaseConfig()));
                return Result.FromValue<Config, Fault>(config);
            }
            catch (Exception exception) when (!exception.IsCritical())
            {
                Logger.LogError(exception, $"Akka configuration cannot be loaded: {exception.Message}");
                return Result.FromFailure<Config, Fault>(Fault.FromException(exception));
            }
        }

        private static string ReadBaseConfig()
        {
            using var stream = typeof(AkkaConfigHelper).Assembly.GetManifestResourceStream("Ixdalin.Foundation.Akka.akka.hocon")
                               ?? throw new InvalidOperationException("akka.hocon is missing.");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        private static string Quote(string value) => "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
