using System;
using System.Runtime.InteropServices;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    /// <summary>Process-wide COM security, so that servers can call back into this client.</summary>
    internal static class DComConnector
    {
        private const uint AuthenticationLevelNone = 1;
        private const uint ImpersonationLevelImpersonate = 3;

        [DllImport("ole32.dll")]
        private static extern int CoInitializeSecurity(IntPtr securityDescriptor, int authenticationServices, IntPtr authenticationServiceList,
            IntPtr reserved1, uint authenticationLevel, uint impersonationLevel, IntPtr authenticationList, uint capabilities, IntPtr reserved3);

        /// <summary>Only on Windows: elsewhere there is no DCOM to set up.</summary>
        public static void SetupComSecurity()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero, AuthenticationLevelNone, ImpersonationLevelImpersonate,
                    IntPtr.Zero, 0, IntPtr.Zero);
            }
        }
    }
}
