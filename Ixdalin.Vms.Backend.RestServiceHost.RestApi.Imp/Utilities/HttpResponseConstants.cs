/*
 * Holds the JSON media type name as one shared constant.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

internal static class HttpResponseConstants
{
    internal const string MediaTypeNameApplicationJson = "application/json";
}
