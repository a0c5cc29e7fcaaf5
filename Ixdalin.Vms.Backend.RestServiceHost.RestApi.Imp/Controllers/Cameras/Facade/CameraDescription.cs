/*
 * Holds the camera name, network address and video input number sent by the REST facade.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade
{
    public class CameraDescription
    {
        public string DisplayName { get; set; }

        public string NetworkAddress { get; set; }

        public int VideoInputNumber { get; set; }
    }
}
