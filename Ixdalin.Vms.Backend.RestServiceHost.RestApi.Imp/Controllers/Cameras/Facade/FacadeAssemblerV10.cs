/*
 * Copies config-domain camera objects into the REST facade classes of the same names. The
 * CameraInfo overload copies the Id and hands the nested description to the CameraDescription
 * overload.
 */
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras;
using CameraServicePorts = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;
using CameraDescription = Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade.CameraDescription;
using CameraInfo = Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade.CameraInfo;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade
{
    internal static class FacadeAssemblerV10
    {
        /// <summary>
        /// Copies the three fields one to one; a null argument is not checked and throws when its
        /// first property is read.
        /// </summary>
        public static CameraDescription ToFacadeObject(Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras.CameraDescription cameraDescription)
        {
            return new CameraDescription
            {
                DisplayName = cameraDescription.DisplayName,
                NetworkAddress = cameraDescription.NetworkAddress,
                VideoInputNumber = cameraDescription.VideoInputNumber
            };
        }

        public static CameraInfo ToFacadeObject(CameraServicePorts.CameraInfo cameraInfo)
        {
            return new CameraInfo
            {
                Id = cameraInfo.Id,
                CameraDescription = ToFacadeObject(cameraInfo.CameraDescription)
            };
        }
    }
}
