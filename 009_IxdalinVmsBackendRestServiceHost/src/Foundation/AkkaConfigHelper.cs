// The part of Ixdalin.Foundation.Akka.Utilities.AkkaConfigHelper this service calls, kept here until the
// shared Foundation.Akka builds for net48; the service then references that project and this file goes.
using System;
using Akka.Configuration;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Core.Logging;

namespace Ixdalin.Foundation.Akka.Utilities
{
    internal static class AkkaConfigHelper
    {
        /// <summary>Where the helper reports the configuration it builds.</summary>
        public static DelegateLogger Logger { get; set; } = DelegateLogger.None;

        /// <summary>Remoting over plain TCP on localhost and <paramref name="port" /> (0: any free port).</summary>
        public static Result<Config, Fault> LoadConfig(string loggerType = null, int port = 0)
        {
            try
            {
                var hocon = $@"
akka {{
  loglevel = INFO
  {(loggerType != null ? $"loggers = [\"{loggerType}\"]" : string.Empty)}
  actor.provider = remote
  remote.dot-netty.tcp {{
    hostname = localhost
    port = {port}
  }}
}}";
                Logger.LogDebug($"Akka configuration: {hocon}");
                return ConfigurationFactory.ParseString(hocon);
            }
            catch (Exception exception) when (!exception.IsCritical())
            {
                Logger.LogError(exception, "Akka configuration failed");
                return Fault.FromException(exception);
            }
        }
    }
}
