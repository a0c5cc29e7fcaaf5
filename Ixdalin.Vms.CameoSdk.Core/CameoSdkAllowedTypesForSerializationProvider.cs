/*
 * Collects the types read through user preferences by two extension classes, the SDK's own and the
 * WCF clients', into one list that is returned as the types allowed for serialization.
 */
using System;
using System.Collections.Generic;
using Ixdalin.HostApplication.Api;
using Ixdalin.Vms.Frontend.OpClient.Wcf;

namespace Ixdalin.Vms.CameoSdk.Core
{
    public class CameoSdkAllowedTypesForSerializationProvider : IAllowedTypesForSerializationProvider
    {
        public IEnumerable<Type> GetAllowedTypes()
        {
            List<Type> allowedTypes = new List<Type>();
            allowedTypes.AddRange(typeof (CameoSdkUserPreferencesExtensions).GetUserPreferencesAccessedTypes());
            allowedTypes.AddRange(typeof (WcfClientsUserPreferencesExtensions).GetUserPreferencesAccessedTypes());
            return allowedTypes;
        }
    }
}
