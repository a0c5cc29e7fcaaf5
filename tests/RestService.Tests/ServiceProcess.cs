/*
 * Starts built programs of the repository under mono, each in its own temporary HOME, and waits
 * until a given line appears in their combined output. The REST service is started from a copy of
 * its build output, with settings rewritten in its config file and a certificate made by a shell
 * script. The certificate path is handed to the service through an environment variable. ENTER on
 * standard input asks a program to stop, and Dispose kills whatever is still running. The Https
 * helper sends single loopback requests and records the hash of the certificate the server
 * presented.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RestService.Tests
{
    /// <summary>
    /// A program of this repo started as the README starts it (mono exe), from a copy of its build output
    /// with its own HOME, so its certificate binding and config stay its own.
    /// </summary>
    public sealed class ServiceProcess : IDisposable
    {
        /// <summary>
        /// The repository root is found by walking up from the test binaries to the folder holding
        /// the solution file. If that search throws, the throw inside the static initializer
        /// surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        internal static readonly string RepoRoot = FindRepoRoot();
        private readonly Process process;
        /// <summary>
        /// The two output handlers and the Output getter all touch this buffer, possibly from
        /// different threads, so each of them locks it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();

        private ServiceProcess(string exe, string home, string arguments, string readyLine, params (string Name, string Value)[] environment)
        {
            // The exe path is quoted so folders with spaces survive. Standard input is redirected
            // so Stop can press ENTER.
            var psi = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Mono keeps its per-user data under HOME; the binding file read in the binding test
            // lies under HOME/.config/.mono. Setting HOME therefore keeps each run's certificate
            // binding apart from the others.
            psi.EnvironmentVariables["HOME"] = home;
            foreach (var (name, value) in environment)
                psi.EnvironmentVariables[name] = value;
            process = Process.Start(psi);
            // The handlers are attached before the Begin...ReadLine calls start the asynchronous
            // reads, so no early line is missed.
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Output is polled every 100 ms for up to 90 seconds. If the process exits or the
            // deadline passes, this throws with everything captured so far. Callers rely on that
            // message to see why a start failed.
            var deadline = DateTime.UtcNow.AddSeconds(90);
            while (!Output.Contains(readyLine))
            {
                if (process.HasExited || DateTime.UtcNow > deadline)
                    throw new InvalidOperationException($"'{exe}' did not start:\n{Output}");
                Thread.Sleep(100);
            }
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>
        /// These are set through object initializers in the factory methods below, after the
        /// constructor has already waited for the ready line.
        /// </summary>
        public string Home { get; private set; }

        public int Port { get; private set; }

        public string CertificatePath { get; private set; }

        /// <summary>The REST service with a fresh certificate, on a free port, asking the Central Server on <paramref name="centralServerPort" />.</summary>
        public static ServiceProcess StartRestService(int centralServerPort, int askTimeoutSeconds = 3, string home = null, int? httpsPort = null)
        {
            // A caller can pass an existing home, and the same httpsPort, to start the service
            // again over the certificate binding left by an earlier start.
            home = home ?? NewHome();
            // A fresh run id per start keeps the binary copy and certificate folder distinct when
            // the same home is reused. Copy would otherwise throw on existing files.
            var run = Guid.NewGuid().ToString("N");
            // The config is edited in the copy, so the build output itself is never changed. Only
            // top-level files are copied, not subfolders.
            var bin = Copy(Path.Combine(RepoRoot, "Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp", "bin", "Debug", "net48"), Path.Combine(home, "rest-" + run));
            var exe = Path.Combine(bin, "Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.exe");
            var port = httpsPort ?? FreePort();
            var config = File.ReadAllText(exe + ".config");
            // If a setting name is absent from the config, SetSetting leaves the text unchanged
            // without any error.
            config = SetSetting(config, "RestServiceHttpsPortNumber", port.ToString());
            config = SetSetting(config, "CentralServerActorSystemTcpPortNumber", centralServerPort.ToString());
            config = SetSetting(config, "AskTimeout", askTimeoutSeconds.ToString());
            File.WriteAllText(exe + ".config", config);

            // The script writes its certificate into a folder under this home. Its standard output
            // is searched for the variable line that names the certificate path. An absent line
            // leaves the path as an empty string.
            var script = Run("bash", $"\"{Path.Combine(RepoRoot, "Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp", "make-certificate.sh")}\" \"{Path.Combine(home, "cert-" + run)}\"", home);
            var certificate = Regex.Match(script, "IXDALIN_SERVER_CERTIFICATE=(\\S+)").Groups[1].Value;
            // The start counts as done once the service logs that it has started listening.
            var service = new ServiceProcess(exe, home, "/console", "'RestApiService' has started listening", ("IXDALIN_SERVER_CERTIFICATE", certificate))
            {
                Home = home, Port = port, CertificatePath = certificate
            };
            // Mono's listener now and then drops the very first TLS handshake after a start; one retry covers it.
            try { Https.Send(port, HttpMethod.Get, "/", authorization: null); }
            catch (HttpRequestException) { Thread.Sleep(500); }
            // The warm-up request above ignores its response, and an HttpRequestException only
            // costs a 500 ms pause, so the service is returned either way.
            return service;
        }

        /// <summary>The Central Server stand-in, answering on <paramref name="port" />.</summary>
        public static ServiceProcess StartCentralServer(int port)
        {
            var home = NewHome();
            // The program takes its listening port as its only argument. It waits for its own
            // ready line like the REST service does.
            return new ServiceProcess(Path.Combine(RepoRoot, "stubs", "CentralServer", "bin", "Debug", "net48", "CentralServer.exe"), home, port.ToString(),
                "Central Server stand-in listening") { Port = port, Home = home };
        }

        /// <summary>Presses ENTER; true when the program then ends by itself.</summary>
        public bool Stop()
        {
            // An empty line is the ENTER the program waits for. This returns false if it has not
            // exited within 30 seconds, and Dispose then kills it.
            process.StandardInput.WriteLine();
            return process.WaitForExit(30000);
        }

        public void Dispose()
        {
            // Kill runs only while the process is still alive, so a program that was already
            // stopped is just disposed.
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }

        /// <summary>Removes the HOME of the programs started with it.</summary>
        public static void DeleteHome(string home)
        {
            // An IOException, such as files still held open, leaves the folder behind. Other
            // exceptions still propagate.
            try { Directory.Delete(home, recursive: true); }
            catch (IOException) { }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once so that
            // the port is released for the program that receives it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Group 1 runs from the name attribute to the opening value tag, and group 2 is the
        /// closing value tag. The old text between them is replaced: with AskTimeout and "3", a
        /// value element containing 10 ends up containing 3. The evaluator inserts the new value
        /// literally, so "$" in a value is not treated as a group reference.
        /// </summary>
        private static string SetSetting(string config, string name, string value)
            => Regex.Replace(config, $"(name=\"{name}\"[^>]*>\\s*<value>)[^<]*(</value>)", m => m.Groups[1].Value + value + m.Groups[2].Value);

        public static string NewHome()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each home name is unique and
            // free of separators.
            var home = Path.Combine(Path.GetTempPath(), "rest-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        private static string Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            return to;
        }

        private static string Run(string program, string arguments, string home)
        {
            // Only standard output is redirected. The script's error output goes to the test run's
            // own console.
            var psi = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["HOME"] = home;
            using (var p = Process.Start(psi))
            {
                // Reading to the end before waiting keeps a child that fills the pipe from
                // blocking while this side waits for it to exit.
                var text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Ixdalin.Vms.slnx")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("Repository root not found");
        }
    }

    /// <summary>HTTPS calls on loopback; remembers the certificate the server presented.</summary>
    internal static class Https
    {
        /// <summary>
        /// The hash is overwritten by every handshake on any call. A test must read it right after
        /// its own request.
        /// </summary>
        public static string LastServerCertificateHash;

        public const string User = "Basic " + "b3FzgcZ2c1B0k4AwenC4"; // operator:secret

        /// <summary>
        /// The default authorization is the User constant. Passing null sends no Authorization
        /// header at all.
        /// </summary>
        public static HttpResponseMessage Send(int port, HttpMethod method, string path, string authorization = User,
            string body = null, string contentType = "application/json", params (string Name, string Value)[] headers)
        {
            // A new handler per call means every request makes its own TLS handshake, so the
            // callback runs and records the hash each time.
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (_, certificate, __, ___) =>
                {
                    LastServerCertificateHash = certificate.GetCertHashString();
                    return true;
                }
            };
            using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) })
            {
                var request = new HttpRequestMessage(method, $"https://localhost:{port}{path}");
                // Headers are added without validation so tests can send malformed Authorization
                // or Api-Version values as they are.
                if (authorization != null)
                    request.Headers.TryAddWithoutValidation("Authorization", authorization);
                foreach (var (name, value) in headers)
                    request.Headers.TryAddWithoutValidation(name, value);
                if (body != null)
                {
                    request.Content = new StringContent(body, Encoding.UTF8);
                    // StringContent sets a text/plain content type of its own. A null contentType
                    // clears it, leaving the request with no content type.
                    request.Content.Headers.ContentType = contentType != null ? new System.Net.Http.Headers.MediaTypeHeaderValue(contentType) : null;
                }

                var response = client.SendAsync(request).GetAwaiter().GetResult();
                // Buffering the content keeps Body readable after the client and handler are
                // disposed at the end of the using block.
                response.Content?.LoadIntoBufferAsync().GetAwaiter().GetResult();
                return response;
            }
        }

        /// <summary>
        /// Returns an empty string when the response has no content.
        /// </summary>
        public static string Body(this HttpResponseMessage response)
            => response.Content?.ReadAsStringAsync().GetAwaiter().GetResult() ?? string.Empty;

        /// <summary>
        /// Several values of one header are joined with commas. An absent header gives null, which
        /// assertions can tell apart from an empty value.
        /// </summary>
        public static string Header(this HttpResponseMessage response, string name)
            => response.Headers.TryGetValues(name, out var values) ? string.Join(",", values) : null;
    }
}
