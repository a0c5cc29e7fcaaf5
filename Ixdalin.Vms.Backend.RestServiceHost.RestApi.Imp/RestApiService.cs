using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Core.Security.Certificates;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Properties;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;
using log4net;
using Microsoft.Owin.Hosting;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp
{
    /// <summary>
    ///     The REST API interface service that provides configuration from
    ///     3rd-party applications via a secure REST API.
    /// </summary>
    internal class RestApiService : ServiceBase
    {
        private IContainer components;

        /// <summary>
        /// Shared by the service and its nested certificate code; it is also passed to
        /// CertificateDescriptorHelper, so certificate verification messages go to the same logger.
        /// </summary>
        private static ILog Log { get; } = LogManager.GetLogger(typeof(RestApiService));

        // The default value of the property "RestServiceHttpsPortNumber" in the file app.config
        private static readonly int DefaultRestServiceHttpsPortNumber = int.Parse((string)Settings.Default.Properties["RestServiceHttpsPortNumber"].DefaultValue);
        
        /// <summary>
        /// Only sets the service name; nothing listens until OnStart runs.
        /// </summary>
        internal RestApiService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The running OWIN web app between OnStart and OnStop; it is null while stopped, so a
        /// second stop only disposes nothing and logs again.
        /// </summary>
        private IDisposable Host { get; set; }

        /// <summary>
        /// Passes the process's own command line to the same start path the service control manager
        /// uses; OnStart does not read its args.
        /// </summary>
        internal void StartAsConsoleApplication()
        {
            OnStart(Environment.GetCommandLineArgs());
        }

        internal void StopConsoleApplication()
        {
            OnStop();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                var startOptions = CreateStartOptions();
                // The binding has to be in place before WebApp.Start, because HTTP.sys serves the
                // https URL with whatever certificate is bound to that port.
                EnsureSslCertificateBinding(startOptions);

                Host = WebApp.Start<Startup>(startOptions);
                Log.Info($"'{nameof(RestApiService)}' has started listening");
            }
            catch (Exception e) when (!e.IsCritical())
            {
                // Logs and rethrows, so a failed start stops the service start or ends the console
                // run instead of leaving a service with no listener; exceptions for which
                // IsCritical is true skip this block.
                Log.ErrorFormat("Exception in OnStart: {0}", e);
                throw;
            }
        }

        protected override void OnStop()
        {
            // Disposing the host stops the HTTP listener; clearing the property keeps a later stop
            // from disposing it twice.
            Host?.Dispose();
            Host = null;
            Log.Info($"'{nameof(RestApiService)}' has stopped listening");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "BVMS API Integration interface";
        }

        /// <summary>
        /// Builds a verification context that logs through this class's logger and checks the
        /// configured certificate at the current UTC time, so validity is judged once, at each
        /// start.
        /// </summary>
        private X509Certificate2 GetServerCertificate()
        {
            var serverCertificateDescriptor = CertificateHelper.GetConfiguredServerCertificateDescriptor().OrElseThrow();
            var context = CertificateDescriptorHelper.CreateContext(Log);
            var options = new CertificateVerificationOptions { VerificationTime = DateTime.UtcNow };
            return serverCertificateDescriptor.GetValidCertificate(context, options).OrElseThrow();
        }

        private void EnsureSslCertificateBinding(StartOptions startOptions)
        {
            var certificate = GetServerCertificate();

            // CreateStartOptions always sets Port, so the zero fallback is not reached on this
            // path. A false result means another application id owns the port; it becomes an
            // exception that aborts OnStart.
            if (CertificateUtility.EnsureCertificateBinding(startOptions.Port ?? default, certificate))
                Log.Info($"Certificate '{certificate.ToLogString()}' is bound to port '{startOptions.Port}'.");
            else
                throw new InvalidOperationException(string.Format("Failed to ensure certificate '{0}' is bound to port '{1}'.", certificate.ToLogString(), startOptions.Port));
        }

        private static StartOptions CreateStartOptions()
        {
            StartOptions startOptions = new StartOptions();

            var httpsPortNumber = Settings.Default.RestServiceHttpsPortNumber;
            if (httpsPortNumber <= 0)
            {
                Log.Info($"Invalid HTTPS port number '{httpsPortNumber}', using default");
                httpsPortNumber = DefaultRestServiceHttpsPortNumber;
            }

            startOptions.Port = httpsPortNumber;
            // The + wildcard accepts requests for any host name on the port, which matches the
            // certificate binding made for all addresses.
            startOptions.Urls.Add($"https://+:{httpsPortNumber}");
            Log.Info($"Listening for HTTPS requests on TCP port number: {httpsPortNumber}");
            return startOptions;
        }
        
        /// <summary>
        /// Binds the certificate under an application id taken from the assembly's GuidAttribute,
        /// so a binding can be recognised as this program's on a later start.
        /// </summary>
        private static class CertificateUtility
        {
            static CertificateUtility()
            {
                // Requires the assembly to carry a GuidAttribute; without one, index 0 throws and
                // the type cannot be initialised.
                var attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), true)[0] as GuidAttribute;
                AppId = Guid.Parse(attribute.Value);
            }

            private static readonly Guid AppId;

            /// <summary>
            /// Checks if certificate is bound to given port. Tries to bind certificate when it is not already bound.
            /// </summary>
            /// <param name="port">Port to check</param>
            /// <param name="certificate">Certificate to bind</param>
            public static bool EnsureCertificateBinding(int port, X509Certificate2 certificate)
            {
                // Three cases follow. No binding (Guid.Empty) is bound directly. A binding with
                // this AppId is deleted and recreated, so a new certificate hash replaces the old
                // one. Any other AppId leaves the port untouched and returns false.
                var appId = CertificateUtility.HttpApiWrapper.GetPortBoundAppId(port);

                // fail if given port is occupied by some other application and report it
                if (appId != Guid.Empty && appId != AppId)
                    return false;

                // this application already occupies port, clean-up the binding
                if (appId == AppId)
                    CertificateUtility.HttpApiWrapper.DeleteCertificateBinding(port);

                // bind certificate:
                CertificateUtility.HttpApiWrapper.BindSslCertificate(port, certificate.GetCertHash(), AppId);

                // Reached only when the bind did not throw; failures inside the wrapper surface as
                // exceptions, not as false.
                return true;
            }

            private static class HttpApiWrapper
            {
                /// <summary>
                /// Value for Ip address for indicating all available instances.
                /// </summary>
                private const string AllIpsMask = "0.0.0.0";

                /// <summary>
                /// Initialize HTTP API value.
                /// </summary>
                private const uint HTTP_INITIALIZE_CONFIG = 0x00000002;

                /// <summary>
                /// Returns Guid.Empty when HTTP.sys has no SSL binding for the address and port,
                /// and otherwise the AppId recorded in that binding; any other status throws.
                /// </summary>
                public static Guid GetPortBoundAppId(int port)
                {
                    IntPtr pIpPort = default;
                    IntPtr ppOutputConfigInfo = default;
                    try
                    {
                        InitializeHttpApi();

                        // Configure IP Port structure. (to be queried)
                        pIpPort = GetSocketAddress(AllIpsMask, port);

                        // Get certificate.
                        var result = GetCertificateInstalled(pIpPort, out ppOutputConfigInfo);

                        // HTTP.sys reports an absent entry with this status, so the port counts as
                        // free rather than as an error.
                        if ((HTTPAPI_ERRORCODES)result == HTTPAPI_ERRORCODES.FileNotFound)
                            return Guid.Empty;

                        if (result != (uint)HTTPAPI_ERRORCODES.NoError)
                            throw new InvalidOperationException(string.Format("Failed to check certificate bound to a port {0}.", port));

                        // Parse the data into a managed object.
                        var ipSet = (HTTP_SERVICE_CONFIG_SSL_SET)Marshal.PtrToStructure(ppOutputConfigInfo, typeof(HTTP_SERVICE_CONFIG_SSL_SET));

                        // The output buffer starts with the SSL set structure, so the AppId can be
                        // read from its parameter block.
                        return ipSet.ParamDesc.AppId;
                    }
                    finally
                    {
                        // Both pointers start as zero, and FreeCoTaskMem does nothing for zero, so
                        // this also covers a failure before allocation.
                        Marshal.FreeCoTaskMem(pIpPort);
                        Marshal.FreeCoTaskMem(ppOutputConfigInfo);
                    }
                }

                /// <summary>
                /// Bind SSL (https) certificate to given IP and port for all available IP addresses.
                /// </summary>
                /// <param name="port">Port to bind to.</param>
                /// <param name="hash">Picks certificate by its hash.</param>
                /// <param name="appId">Guid of the application using the port.</param>
                public static void BindSslCertificate(int port, byte[] hash, Guid appId)
                {
                    IntPtr pIpPort = default;
                    IntPtr pConfigInfo = default;
                    try
                    {
                        InitializeHttpApi();

                        // Configure the structs
                        pIpPort = GetSocketAddress(AllIpsMask, port);

                        // Pinned so the garbage collector cannot move the hash while HTTP.sys
                        // reads it through pSslHash.
                        var pinnedHash = GCHandle.Alloc(hash, GCHandleType.Pinned);

                        HTTP_SERVICE_CONFIG_SSL_SET config;
                        config.KeyDesc = new HTTP_SERVICE_CONFIG_SSL_KEY { pIpPort = pIpPort };
                        // Only the hash, its length and the AppId carry values; every other field
                        // is left zero or null.
                        config.ParamDesc = new HTTP_SERVICE_CONFIG_SSL_PARAM
                        {
                            SslHashLength = hash.Length,
                            pSslHash = pinnedHash.AddrOfPinnedObject(),
                            AppId = appId,
                            pSslCertStoreName = null,
                            DefaultCertCheckMode = 0x00000000,
                            DefaultRevocationFreshnessTime = 0,
                            DefaultRevocationUrlRetrievalTimeout = 0,
                            pDefaultSslCtlIdentifier = null,
                            pDefaultSslCtlStoreName = null,
                            DefaultFlags = 0
                        };

                        // The marshalled size of the whole set structure is both allocated and
                        // passed to HTTP.sys; StructureToPtr is called with false because the new
                        // buffer holds no earlier structure to release.
                        var size = Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_SSL_SET));
                        pConfigInfo = Marshal.AllocCoTaskMem(size);
                        Marshal.StructureToPtr(config, pConfigInfo, false);

                        var result = HttpSetServiceConfiguration(
                            IntPtr.Zero,
                            HttpServiceConfigId.HttpServiceConfigSslCertInfo,
                            pConfigInfo,
                            size,
                            IntPtr.Zero);

                        // Unpinned right after the native call returns and before the status
                        // check.
                        pinnedHash.Free();

                        if (result != (uint)HTTPAPI_ERRORCODES.NoError)
                            throw new InvalidOperationException(string.Format("Failed to bind certificate to a port {0}.", port));
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(pIpPort);
                        Marshal.FreeCoTaskMem(pConfigInfo);
                    }
                }

                /// <summary>
                /// Reads the current binding first and passes that result buffer to the delete
                /// call, so the entry is named by its own key. A missing binding is an error here,
                /// unlike in GetPortBoundAppId; EnsureCertificateBinding only calls this after
                /// finding its own AppId.
                /// </summary>
                public static void DeleteCertificateBinding(int port)
                {
                    IntPtr pIpPort = default;
                    IntPtr ppOutputConfigInfo = default;
                    try
                    {
                        InitializeHttpApi();

                        // Configure IP Port structure. (to be queried)
                        pIpPort = GetSocketAddress(AllIpsMask, port);

                        // Get certificate.
                        var result = GetCertificateInstalled(pIpPort, out ppOutputConfigInfo);

                        if (result != (uint)HTTPAPI_ERRORCODES.NoError)
                            throw new InvalidOperationException(string.Format("Failed to get certificate info from a port {0}.", port));

                        result = HttpDeleteServiceConfiguration(
                            IntPtr.Zero,
                            HttpServiceConfigId.HttpServiceConfigSslCertInfo,
                            ppOutputConfigInfo,
                            Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_SSL_SET)),
                            IntPtr.Zero);

                        if (result != (uint)HTTPAPI_ERRORCODES.NoError)
                            throw new InvalidOperationException(string.Format("Failed to delete certificate binding for a port {0}.", port));
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(pIpPort);
                        Marshal.FreeCoTaskMem(ppOutputConfigInfo);
                    }

                }

                /// <summary>
                /// Queries the SSL entry for one address and port in two passes. The first call
                /// uses a zero-size buffer; on InsufficientBuffer, returnLength holds the needed
                /// size, the buffer is reallocated to that size and the query is repeated. Any
                /// other first status is returned as is. The caller owns pOutputConfigInfo and must
                /// free it; the input query buffer is freed here.
                /// </summary>
                private static uint GetCertificateInstalled(IntPtr pIpPort, out IntPtr pOutputConfigInfo)
                {
                    IntPtr pInputConfigInfo;
                    pOutputConfigInfo = IntPtr.Zero;

                    // Configure Query structures.
                    HTTP_SERVICE_CONFIG_SSL_QUERY inputConfigInfoQuery = new HTTP_SERVICE_CONFIG_SSL_QUERY();
                    // An exact query looks up the single entry whose key matches pIpPort; the
                    // token is not needed for this kind of query.
                    inputConfigInfoQuery.QueryDesc = HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryExact;
                    inputConfigInfoQuery.KeyDesc = new HTTP_SERVICE_CONFIG_SSL_KEY { pIpPort = pIpPort };
                    inputConfigInfoQuery.dwToken = 0;

                    var inputConfigInfoQuerySize = Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_SSL_QUERY));
                    pInputConfigInfo = Marshal.AllocCoTaskMem(inputConfigInfoQuerySize);
                    Marshal.StructureToPtr(inputConfigInfoQuery, pInputConfigInfo, false);

                    // allocate space for result. (0 now as we don't know the required size. If buffeer is not sufficient retry)
                    var outputConfigInfoSize = 0;
                    pOutputConfigInfo = Marshal.AllocCoTaskMem(outputConfigInfoSize);

                    uint result = HttpQueryServiceConfiguration(
                        IntPtr.Zero,
                        HttpServiceConfigId.HttpServiceConfigSslCertInfo,
                        pInputConfigInfo,
                        Marshal.SizeOf(inputConfigInfoQuery),
                        pOutputConfigInfo,
                        outputConfigInfoSize,        // 0
                        out var returnLength,
                        IntPtr.Zero);

                    if ((HTTPAPI_ERRORCODES)result == HTTPAPI_ERRORCODES.InsufficientBuffer)
                    {
                        // The size HTTP.sys reported, so the second call gets a buffer large
                        // enough for the whole result.
                        outputConfigInfoSize = returnLength;

                        Marshal.FreeCoTaskMem(pOutputConfigInfo);
                        pOutputConfigInfo = Marshal.AllocCoTaskMem(outputConfigInfoSize);

                        result = HttpQueryServiceConfiguration(
                            IntPtr.Zero,
                            HttpServiceConfigId.HttpServiceConfigSslCertInfo,
                            pInputConfigInfo,
                            Marshal.SizeOf(inputConfigInfoQuery),
                            pOutputConfigInfo,
                            outputConfigInfoSize,
                            out returnLength,
                            IntPtr.Zero);
                    }

                    Marshal.FreeCoTaskMem(pInputConfigInfo);

                    return result;
                }

                /// <summary>
                /// Builds an unmanaged sockaddr for ip and port; the caller must free the returned
                /// pointer. IPEndPoint.Serialize puts the family in bytes 0 and 1, then the port in
                /// network byte order, then the IPv4 address. Bytes 2 to 15 are copied into
                /// sa_data. For example, port 5399 gives 0x15 0x17 followed by four zero bytes for
                /// 0.0.0.0. The family field is set directly rather than copied.
                /// </summary>
                private static IntPtr GetSocketAddress(string ip, int port)
                {
                    var addr = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ip), port).Serialize();

                    var unmanagedAddress = new Sockaddr
                    {
                        sa_family = 2,
                        sa_data = new byte[14]
                    };

                    // We could probably use memcopy here but let's just do it the simple way.
                    for (int i = 0; i < unmanagedAddress.sa_data.Length; i++)
                        unmanagedAddress.sa_data[i] = addr[i + 2];

                    // Marshalled as 16 bytes: the 2-byte family plus the fixed 14-byte array.
                    var unmanagedAddressSize = Marshal.SizeOf(typeof(Sockaddr));
                    var unmanagedAddressPtr = Marshal.AllocCoTaskMem(unmanagedAddressSize);
                    Marshal.StructureToPtr(unmanagedAddress, unmanagedAddressPtr, false);

                    return unmanagedAddressPtr;
                }

                /// <summary>
                /// Called at the start of every wrapper operation, with version 1.0 and the
                /// configuration flag needed for the service configuration calls used here; any
                /// status other than success throws.
                /// </summary>
                private static void InitializeHttpApi()
                {
                    HTTPAPI_VERSION wrapperVersion = new HTTPAPI_VERSION(1, 0);

                    var result = HttpInitialize(wrapperVersion, HTTP_INITIALIZE_CONFIG, IntPtr.Zero);

                    if (result != (uint)HTTPAPI_ERRORCODES.NoError)
                        throw new InvalidOperationException("Failed to initialize HTTP API.");
                }

                // ReSharper disable InconsistentNaming
                [DllImport("httpapi.dll", SetLastError = true)]
                private static extern uint HttpQueryServiceConfiguration(
                    IntPtr serviceIntPtr,
                    HttpServiceConfigId configId,
                    IntPtr pInputConfigInfo, int inputConfigInfoLength,
                    IntPtr pOutputConfigInfo,
                    int outputConfigInfoLength,
                    out int pReturnLength,
                    IntPtr pOverlapped);

                /// <summary>
                /// Like the other imports, it returns its status code directly, and the callers
                /// compare that value rather than reading the last error.
                /// </summary>
                [DllImport("httpapi.dll", SetLastError = true)]
                private static extern uint HttpSetServiceConfiguration(
                    IntPtr serviceIntPtr,
                    HttpServiceConfigId configId,
                    IntPtr pConfigInformation, int configInformationLength,
                    IntPtr pOverlapped);

                [DllImport("httpapi.dll", SetLastError = true)]
                private static extern uint HttpDeleteServiceConfiguration(
                    IntPtr serviceIntPtr,
                    HttpServiceConfigId configId,
                    IntPtr pConfigInformation,
                    int configInformationLength,
                    IntPtr pOverlapped);

                [DllImport("httpapi.dll", SetLastError = true)]
                private static extern uint HttpInitialize(
                    HTTPAPI_VERSION version,
                    uint flags,
                    IntPtr pReserved);

                /// <summary>
                /// Two 16-bit fields passed by value, with a 2-byte packing that matches their
                /// size.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 2)]
                private struct HTTPAPI_VERSION
                {
                    public ushort MajorVersion;
                    public ushort MinorVersion;

                    public HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion)
                    {
                        MajorVersion = majorVersion;
                        MinorVersion = minorVersion;
                    }
                }

                /// <summary>
                /// Only the statuses the wrapper branches on; any other value goes to the generic
                /// failure paths.
                /// </summary>
                private enum HTTPAPI_ERRORCODES
                {
                    NoError = 0,
                    FileNotFound = 2,
                    InsufficientBuffer = 122,
                }

                private enum HTTP_SERVICE_CONFIG_QUERY_TYPE
                {
                    HttpServiceConfigQueryExact = 0,
                    HttpServiceConfigQueryNext = 1,
                    HttpServiceConfigQueryMax = 2,
                }

                /// <summary>
                /// Holds only a pointer to the sockaddr, so that memory must stay allocated for as
                /// long as a call uses this struct.
                /// </summary>
                private struct HTTP_SERVICE_CONFIG_SSL_KEY
                {
                    public IntPtr pIpPort;
                }

                /// <summary>
                /// Field order and widths have to match the native layout, because this struct is
                /// written into and read back from HTTP.sys buffers; string fields marshal as
                /// UTF-16 pointers.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
                private struct HTTP_SERVICE_CONFIG_SSL_PARAM
                {
                    public int SslHashLength;
                    public IntPtr pSslHash;
                    public Guid AppId;

                    [MarshalAs(UnmanagedType.LPWStr)]
                    public string pSslCertStoreName;

                    public uint DefaultCertCheckMode;
                    public int DefaultRevocationFreshnessTime;
                    public int DefaultRevocationUrlRetrievalTimeout;

                    [MarshalAs(UnmanagedType.LPWStr)]
                    public string pDefaultSslCtlIdentifier;

                    [MarshalAs(UnmanagedType.LPWStr)]
                    public string pDefaultSslCtlStoreName;

                    public uint DefaultFlags;
                }

                private struct HTTP_SERVICE_CONFIG_SSL_QUERY
                {
                    public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
                    public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
                    public uint dwToken;
                }

                /// <summary>
                /// The same layout serves the set call and the query result: key first, then the
                /// parameters.
                /// </summary>
                private struct HTTP_SERVICE_CONFIG_SSL_SET
                {
                    public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
                    public HTTP_SERVICE_CONFIG_SSL_PARAM ParamDesc;
                }

                /// <summary>
                /// Values count up from zero, and only HttpServiceConfigSslCertInfo, which is 1, is
                /// used here, so the order of its predecessors must not change.
                /// </summary>
                private enum HttpServiceConfigId
                {
                    HttpServiceConfigIpListenList = 0,
                    HttpServiceConfigSslCertInfo = (HttpServiceConfigIpListenList + 1),
                    HttpServiceConfigUrlAclInfo = (HttpServiceConfigSslCertInfo + 1),
                    HttpServiceConfigTimeout = (HttpServiceConfigUrlAclInfo + 1),
                    HttpServiceConfigCache = (HttpServiceConfigTimeout + 1),
                    HttpServiceConfigSslSniCertInfo = (HttpServiceConfigCache + 1),
                    HttpServiceConfigSslCcsCertInfo = (HttpServiceConfigSslSniCertInfo + 1),
                    HttpServiceConfigSetting = (HttpServiceConfigSslCcsCertInfo + 1),
                    HttpServiceConfigSslCertInfoEx = (HttpServiceConfigSetting + 1),
                    HttpServiceConfigSslSniCertInfoEx = (HttpServiceConfigSslCertInfoEx + 1),
                    HttpServiceConfigSslCcsCertInfoEx = (HttpServiceConfigSslSniCertInfoEx + 1),
                    HttpServiceConfigSslScopedCcsCertInfo = (HttpServiceConfigSslCcsCertInfoEx + 1),
                    HttpServiceConfigSslScopedCcsCertInfoEx = (HttpServiceConfigSslScopedCcsCertInfo + 1),
                    HttpServiceConfigMax = (HttpServiceConfigSslScopedCcsCertInfoEx + 1)
                }

                /// <summary>
                /// The fixed 14-byte array makes the marshalled size 16 bytes, the size of the
                /// block that GetSocketAddress fills.
                /// </summary>
                private struct Sockaddr
                {
                    public UInt16 sa_family;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public byte[] sa_data;
                }
            }
        }

        private static class AppSetting
        {
            public const string RestServiceHttpPortNumber = "RestServiceHttpPortNumber";
        }
    }
}
