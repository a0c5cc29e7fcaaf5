/*
 * Adds an extension that wraps a UserPreferences instance in a UserPreferencesAccessor typed to
 * UserPreferences itself.
 */
using Ixdalin.HostApplication.Api;

namespace Ixdalin.Vms.CameoSdk.Core
{
    internal static class CameoSdkUserPreferencesExtensions
    {
        public static UserPreferencesAccessor<UserPreferences> OfTypeUserPreferences(this UserPreferences p)
        {
            return new UserPreferencesAccessor<UserPreferences>(p);
        }
    }
}
