/*
 * Prepares the process for one SDK instance per host id. It refuses a second instance with the
 * same host id, loads the native library from the binary path, and only then constructs the SDK.
 */
using System.IO;
using System.Reflection;
using Ixdalin.HostApplication.ApiHost;
using Ixdalin.Win32;

namespace Ixdalin.Vms.CameoSdk.Core
{
    /// <summary>
    /// Loads the static parts of the Video SDK
    /// </summary>
    internal static class CameoSdkLoader
    {
        private const string RcppLibrary = @"Ixdalin.Rcpp\rcpp4x64.dll";

        /// <summary>
        /// Creates the SDK instance <see cref="ICameoSdk"/>
        /// </summary>
        /// <param name="parameters">SDK parameters</param>
        internal static ICameoSdk CreateSdk(CameoSdkParameters parameters)
        {
            EnsureSingleInstance(parameters.HostId);
            EnsureLibrariesAreLoaded(parameters.BinPath);

            return new CameoSdk(parameters);
        }

        private static void EnsureSingleInstance(string hostId)
        {
            // The instance key joins the assembly name and the host id, so instances with
            // different host ids can run side by side.
            if (!Application.IsSingleInstance(Assembly.GetExecutingAssembly().GetName().Name + hostId))
            {
                throw new DuplicateInstanceCameoSdkException(hostId);
            }
        }

        private static void EnsureLibrariesAreLoaded(string path)
        {
            // The relative library path is resolved against the caller's binary path.
            Kernel.LoadLibrary(Path.Combine(path, RcppLibrary));
        }
    }
}
