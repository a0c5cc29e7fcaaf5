using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Ixdalin.HostApplication.Api;
using Xunit;

namespace CameoSdk.Tests
{
    /// <summary>
    /// Per test run: the SDK's local files (offline password file, cached elements) go to a fresh folder, and an
    /// Xvfb display is started when there is none (the windows need one).
    /// </summary>
    public static class TestEnvironment
    {
        public const string Server = "localhost";
        private static int hostCount;
        private static Process xvfb;

        static TestEnvironment()
        {
            var data = Path.Combine(Path.GetTempPath(), "cameo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            // TERM lets Xvfb remove its lock file.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => { if (xvfb != null) Process.Start("kill", "-TERM " + xvfb.Id).WaitForExit(); };
        }

        public static string BinPath => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The SDK as the application creates it, with a host id of its own.</summary>
        public static Ixdalin.Vms.CameoSdk.ICameoSdk CreateSdk()
        {
            // A host without a message loop: the SDK's GUI dispatcher then runs on the thread pool.
            SynchronizationContext.SetSynchronizationContext(null);
            return Ixdalin.Vms.CameoSdk.CameoSdkFactory.CreateSdk(new Ixdalin.Vms.CameoSdk.CameoSdkParameters
            {
                BinPath = BinPath,
                HostId = "Test" + Interlocked.Increment(ref hostCount)
            });
        }

        public static AuthenticationResult Logon(Ixdalin.Vms.CameoSdk.ICameoSdk sdk, string user, string password,
            Ixdalin.Vms.CameoSdk.StartupMode mode = Ixdalin.Vms.CameoSdk.StartupMode.Authenticate, string server = Server)
        {
            return sdk.Startup(server, new NetworkCredential(user, password), mode);
        }

        public static void EnsureDisplay()
        {
            lock (typeof(TestEnvironment))
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                {
                    return;
                }

                var display = Enumerable.Range(90, 100).First(n => !File.Exists("/tmp/.X" + n + "-lock"));
                xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -screen 0 1024x768x24 -nolisten tcp") { UseShellExecute = false });
                for (var i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                {
                    Thread.Sleep(100);
                }

                Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
            }
        }
    }
}
