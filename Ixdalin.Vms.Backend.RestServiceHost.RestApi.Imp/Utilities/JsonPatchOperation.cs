/*
 * The six operation names defined by JSON Patch (RFC 6902).
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

internal enum JsonPatchOperation
{
    Add,
    Remove,
    Replace,
    Move,
    Copy,
    Test
}
