/*
 * Holds the gRPC TCP port number, which stays 5411 unless a caller sets it.
 */
namespace Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp.Settings;

public class GrpcSettings
{
    private const int TcpPortNumberDefault = 5411;
    public static readonly GrpcSettings Default = new();

    public int TcpPortNumber { get; set; } = TcpPortNumberDefault;
}
