/*
 * Holds the audience name and the claim types that the claims authorization service compares
 * against when it authorizes requests.
 */
namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Services
{
    public static class ClaimsConstants
    {
        public const string WorkstationMonitoringAudienceName = "BVMS-WM";

        public const string DisconnectWorkstations = "bvms_wm_disconnect_workstation";

        public const string ReadConnectedWorkstations = "bvms_wm_read_connected_workstations";
    }
}
