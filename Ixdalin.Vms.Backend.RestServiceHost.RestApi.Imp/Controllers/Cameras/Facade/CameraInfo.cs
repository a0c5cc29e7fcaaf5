using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using System;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade
{
    /// <summary>
    /// Client-facing camera: ID plus description, filled by FacadeAssemblerV10.
    /// </summary>
    public class CameraInfo
    {
        public CameraDescription CameraDescription { get; set; }
        
        /// <summary>
        /// The unique ID of the camera/device.
        /// </summary>
        public Guid Id { get; set; }
    }
}
