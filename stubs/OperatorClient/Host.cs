// Stand-ins for parts of the operator client host that the SDK starts but that are not rebuilt here: the
// actor system's lifecycle, the video SDK's context (the renderer's bin path and main form), the object
// repository access, the configuration mode flag and the native library loader (Kernel.LoadLibrary gives a zero
// handle where a library cannot be loaded, as Win32 does).
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ixdalin.IoCServiceProvider;

namespace Ixdalin.Vms.Frontend.OpClient.ActorSystem.Access
{
    public interface IActorSystemProviderLifecycle : IDisposable
    {
        void StartActorSystem(int port);
    }

    /// <summary>Started by each Startup and disposed by each Shutdown; restartable.</summary>
    public class ActorSystemProvider : IActorSystemProviderLifecycle
    {
        public void StartActorSystem(int port)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Ixdalin.Vms.Client.Shared.ClientFoundation
{
    /// <summary>Holds where the video SDK's files are and which form hosts its controls.</summary>
    public class VideoSdkContextProvider
    {
        public string BinPath { get; private set; }
        public Form MainForm { get; private set; }

        public void InitPath(string path, Form form)
        {
            BinPath = path;
            MainForm = form;
        }

        /// <summary>Pushes the video SDK's context; disposing removes that context (by identity).</summary>
        public IDisposable GetContext()
        {
            var provider = ServiceProviderSetting<StackedApplicationContextProvider>.AppContextProvider;
            var context = provider.PushContext(new[] { new ObjectDefinition("VideoSdkContextProvider", this) });
            return new Scope(() => provider.RemoveContext(context));
        }

        private class Scope : IDisposable
        {
            private Action onDispose;
            public Scope(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() { onDispose?.Invoke(); onDispose = null; }
        }
    }

    /// <summary>Local: the configuration comes from this client's connection, not from a config server.</summary>
    public static class ConfigurationMode
    {
        public static bool Local { get; set; }

        public static void ResetConnection() => Local = false;
    }
}

namespace ObjectRepository.Vms
{
    public interface IObjectRepositoryAccess { }

    public static class ObjectRepositoryAccess
    {
        public static IObjectRepositoryAccess ObjectRepositoryAccessImpl { get; private set; } = new LocalObjectRepositoryAccess();

        public static void OverrideObjectRepositoryAccessImplementation(IObjectRepositoryAccess access) => ObjectRepositoryAccessImpl = access;

        private class LocalObjectRepositoryAccess : IObjectRepositoryAccess { }
    }

    /// <summary>Wraps another access with the message it logs when used.</summary>
    public class ObjectRepositoryAccessWrapperWithErrorLogging : IObjectRepositoryAccess
    {
        public ObjectRepositoryAccessWrapperWithErrorLogging(IObjectRepositoryAccess inner, string message)
        {
            Inner = inner;
            Message = message;
        }

        public IObjectRepositoryAccess Inner { get; }
        public string Message { get; }
    }
}

namespace Ixdalin.Win32
{
    public static class Kernel
    {
        [DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true)]
        private static extern IntPtr Win32LoadLibrary(string path);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string path, int flags);

        /// <summary>The library's handle, or zero where it cannot be loaded.</summary>
        public static IntPtr LoadLibrary(string path)
        {
            try
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT ? Win32LoadLibrary(path) : dlopen(path.Replace('\\', '/'), 2);
            }
            catch (DllNotFoundException)
            {
                return IntPtr.Zero;
            }
            catch (EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
        }
    }
}
