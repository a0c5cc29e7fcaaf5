/*
 * Builds the camera update command for a PATCH-style request by reading the current state of every
 * camera named in the patch operations. It then passes that reply through a precondition check
 * against the request and applies the patches to the returned camera infos. The steps are chained
 * in LINQ query syntax over Result, so each step receives the success value of the one before. The
 * same credentials are used for both the query and the command envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

using Mapster;

using Newtonsoft.Json.Linq;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras
{
    public sealed partial class CamerasController : ApiController
    {
        /// <summary>
        ///     Updates the cameras asynchronously.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="patchOperations">The patch operations.</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns>The <see cref="Task{TResult}" /> which represents the action result.</returns>
        private async Task<Result<TransportEnvelope<UpdateCameras>, Fault>> CreateUpdateCamerasCommandAsync(
            HttpRequestMessage request, IEnumerable<(Guid, string)> patchOperations, Credentials credentials)
        {
            // Local function that captures patchOperations and credentials, so it needs no
            // parameters.
            async Task<Result<ChecksumReply<ListAllCamerasReply>, Fault>> ListCamerasAsync()
            {
                var ids = patchOperations.Select(patchOperation => patchOperation.Item1);
                // Distinct lists each camera once even if several patches target it: patches
                // (A,"x"), (A,"y"), (B,"z") query only A and B.
                var requestPayload = new ListAllCameras(ids.Distinct());

                var queryEnvelope = new TransportEnvelope<ListAllCameras>(requestPayload, credentials);
                return await cameraService.ExecuteQueryAsync(queryEnvelope).ConfigureAwait(false);
            }

            return from checksumReply in await ListCamerasAsync()
                from validChecksumReply in Fault_PreconditionCheck(request, checksumReply)
                from patchedCameraInfos in OverwriteCameraInfo(patchOperations, validChecksumReply.Payload.CameraInfos)
                let command = new UpdateCameras(patchedCameraInfos)
                select new TransportEnvelope<UpdateCameras>(command, credentials);
        }
    }
}
