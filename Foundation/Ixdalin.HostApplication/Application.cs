/*
 * Declares the host-side application contracts: logon outcomes and credentials, user-preference
 * access, lifecycle status and events, a local time-zone source and the GUI application types. It
 * also provides a per-name single-instance guard and a dispatcher for the GUI thread. The guard
 * keeps every mutex it creates in a static list, under a lock, so a name stays taken until the
 * process ends. The dispatcher needs Init to be called on the GUI thread before any BeginInvoke,
 * because it posts to the context captured there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace Ixdalin.HostApplication.Api
{
    /// <summary>Outcome of a logon.</summary>
    public enum AuthenticationResult
    {
        /// <summary>
        /// Undefined is 0, so an unset AuthenticationResult field reads as Undefined.
        /// </summary>
        Undefined,
        Succeeded,
        WrongCredentials,
        NoPermission,
        PasswordExpired,
        PasswordMustBeChanged,
        ConnectionError,
        ServerNotReachable,
        Timeout,
        SocketNotReachable,
        SocketError,
        NonexistingMainServer
    }

    /// <summary>Which kind of client logs on.</summary>
    public enum AuthApplicationType
    {
        Operator
    }

    /// <summary>The credentials of the logged-on users, in logon order.</summary>
    public class AuthenticationData
    {
        /// <summary>
        /// Order matters: index 0 is the first logged-on user and is the only entry
        /// UseWindowsSessionCredentials looks at, so an empty list reads as false.
        /// </summary>
        private readonly List<NetworkCredential> credentials = new List<NetworkCredential>();

        /// <summary>True when no user name is given: the Windows session logs on.</summary>
        public bool UseWindowsSessionCredentials => credentials.Count > 0 && string.IsNullOrEmpty(credentials[0].UserName);

        /// <summary>
        /// An index past the added credentials throws ArgumentOutOfRangeException, as List does.
        /// </summary>
        public NetworkCredential this[int index] => credentials[index];

        public void Add(NetworkCredential credential) => credentials.Add(credential);

        public void Clear() => credentials.Clear();
    }

    public interface ISettingsRegistrator
    {
        void RegisterSettings();
    }

    public class UserPreferences
    {
    }

    /// <summary>Typed access to user preferences.</summary>
    public class UserPreferencesAccessor<T> where T : UserPreferences
    {
        public UserPreferencesAccessor(T preferences)
        {
            Preferences = preferences;
        }

        public T Preferences { get; }
    }

    public interface IAllowedTypesForSerializationProvider
    {
        IEnumerable<Type> GetAllowedTypes();
    }

    public static class UserPreferencesTypeExtensions
    {
        /// <summary>The preference types that the static accessor methods of the given class hand out.</summary>
        public static IEnumerable<Type> GetUserPreferencesAccessedTypes(this Type extensionClass)
        {
            // Only static methods declared on this class itself are scanned, public or not, since
            // FlattenHierarchy is not requested.
            foreach (var method in extensionClass.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                var type = method.ReturnType;
                // For example, a method returning UserPreferencesAccessor<GridPreferences> yields
                // typeof(GridPreferences). Two such methods for the same type yield it twice. The
                // reflection runs lazily, each time the result is enumerated.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(UserPreferencesAccessor<>))
                {
                    yield return type.GetGenericArguments()[0];
                }
            }
        }
    }
}

namespace Ixdalin.HostApplication.Api.Application
{
    public enum ApplicationStatus
    {
        /// <summary>
        /// Preparing is 0, so it is the default status.
        /// </summary>
        Preparing,
        Starting,
        Running,
        Stopping,
        Stopped
    }

    public class ApplicationStopEventArgs : EventArgs
    {
    }

    public class ApplicationErrorEventArgs : EventArgs
    {
    }

}

namespace Ixdalin.HostApplication.Api.Time
{
    public interface ITimeZoneService
    {
        TimeZoneInfo TimeZone { get; }
    }

    public class LocalTimeZoneService : ITimeZoneService
    {
        /// <summary>
        /// Read on every access, so it follows whatever TimeZoneInfo.Local currently returns.
        /// </summary>
        public TimeZoneInfo TimeZone => TimeZoneInfo.Local;
    }
}

namespace Ixdalin.HostApplication.ApiHost
{
    using Ixdalin.HostApplication.Api;
    using Ixdalin.HostApplication.Api.Application;

    public abstract class UserCredentials
    {
        public abstract string UserName { get; }
    }

    public class PasswordUserCredentials : UserCredentials
    {
        private readonly string userName;

        public PasswordUserCredentials(NetworkCredential credential) : this(credential.UserName, credential.SecurePassword)
        {
        }

        public PasswordUserCredentials(string userName, SecureString password)
        {
            this.userName = userName;
            // NetworkCredential converts the SecureString into a plain string, which this object
            // keeps for its lifetime.
            Password = new NetworkCredential(string.Empty, password).Password;
        }

        public PasswordUserCredentials(string userName, string password)
        {
            this.userName = userName;
            Password = password;
        }

        public override string UserName => userName;

        public string Password { get; }
    }

    public class WindowsUserCredentials : UserCredentials
    {
        private readonly WindowsIdentity identity;

        public WindowsUserCredentials(WindowsIdentity identity)
        {
            this.identity = identity;
        }

        public override string UserName => identity.Name;
    }

    /// <summary>Names the application instance, e.g. for its durable queues.</summary>
    public interface IApplicationInstanceIdProvider
    {
        string InstanceId { get; }
    }

    public interface IApplication
    {
        string Name { get; }
        ApplicationStatus Status { get; }
        AuthenticationData AuthenticationData { get; }
        event EventHandler Starting;
        event EventHandler Started;
        event EventHandler<ApplicationStopEventArgs> Stopping;
        event EventHandler<ApplicationStopEventArgs> Stopped;
        event EventHandler<ApplicationErrorEventArgs> ApplicationErrorOccuring;
        void Shutdown();
    }

    public static class Application
    {
        // Held for the life of the process, so the name stays taken.
        private static readonly List<Mutex> Held = new List<Mutex>();

        /// <summary>True for the first caller with this name in this process; false for any later one.</summary>
        public static bool IsSingleInstance(string name)
        {
            // The lock serialises callers in this process, so creating the mutex and recording it
            // in Held happen together.
            lock (Held)
            {
                // With createdNew true, initiallyOwned makes this thread the owner. Backslashes
                // are replaced because in kernel object names a backslash separates a namespace
                // prefix such as Global\. Because the mutex is a named operating-system object,
                // another process in the same session that uses the same name also gets false.
                var mutex = new Mutex(true, "Ixdalin.SingleInstance." + name.Replace('\\', '_'), out bool createdNew);
                if (createdNew)
                {
                    Held.Add(mutex);
                }
                else
                {
                    // Only a handle to a mutex created earlier, which this call did not acquire;
                    // disposing it just closes the handle and leaves the name taken.
                    mutex.Dispose();
                }

                // Calling twice with the same name in one process returns true and then false,
                // because the first mutex stays alive in Held.
                return createdNew;
            }
        }
    }
}

namespace Ixdalin.HostApplication.Gui
{
    public enum WindowStyle
    {
        Undefined
    }

    public abstract class Appearance
    {
        protected Appearance(WindowStyle style)
        {
            Style = style;
        }

        public WindowStyle Style { get; }
    }

    public class StandardAppearance : Appearance
    {
        public StandardAppearance(WindowStyle style) : base(style)
        {
        }
    }

    public interface IGuiApplication : Ixdalin.HostApplication.ApiHost.IApplication
    {
        Form MainForm { get; }
        ReadOnlyCollection<Form> Forms();
        bool IsInGuiThread();
    }
}

namespace Ixdalin.Frontend.Framework.Common
{
    public interface IGuiThreadDispatcher
    {
        void BeginInvoke(Action action);
    }
}

namespace Ixdalin.HostApplication.GuiHost
{
    using Ixdalin.Frontend.Framework.Common;

    /// <summary>Runs actions on the thread that called Init (the GUI thread).</summary>
    public class GuiThreadDispatcherWinForms : IGuiThreadDispatcher
    {
        private SynchronizationContext context;

        public void Init()
        {
            // Must run on the GUI thread after WinForms has installed its context. With no current
            // context, the plain SynchronizationContext used instead posts to the thread pool, not
            // to the GUI thread.
            context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public void BeginInvoke(Action action)
        {
            // Requires Init first, since context is only set there. Post queues the action and
            // returns without waiting for it to run.
            context.Post(_ => action(), null);
        }
    }
}
