/*
 * Keeps in one place the JSON settings for the REST layer: output is always indented, with either
 * camelCase property names for payloads and request bodies, or names exactly as declared for fault
 * bodies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    internal static class JsonHelper
    {
        private const Formatting JsonFormatting = Formatting.Indented;

        // Default naming convention for the API
        private static readonly JsonSerializerSettings LowerCamelCaseJsonSerializerSettings =
            new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };

        internal static string SerializeToJsonUsingLowerCamelCaseNaming(object obj)
        {
            // CamelCaseNamingStrategy lowers the leading letter, so a property DisplayName is
            // written as displayName.
            return JsonConvert.SerializeObject(obj, JsonFormatting, LowerCamelCaseJsonSerializerSettings);
        }

        internal static string SerializeToJsonUsingUpperCamelCaseNaming(object obj)
        {
            // No naming strategy is set here, so Message stays Message and errorCode stays
            // errorCode.
            return JsonConvert.SerializeObject(obj, JsonFormatting);
        }

        internal static T DeserializeFromJsonWithLowerCamelCaseNaming<T>(string jsonStr)
        {
            return JsonConvert.DeserializeObject<T>(jsonStr, LowerCamelCaseJsonSerializerSettings);
        }
    }
}
