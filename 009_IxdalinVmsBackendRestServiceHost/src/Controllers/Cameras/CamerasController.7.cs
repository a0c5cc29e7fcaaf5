using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Lib.Extensions;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Common;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.SwaggerExamples.Shared.Commands;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.SwaggerExamples.Shared.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.SwaggerExamples.Shared.Responses;
using Mapster;
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras;

public sealed partial class CamerasController : ApiController
{
    private async Task<Result<TransportEnvelope<UpdateCameras>, Fault>> PartialCameraUpdateAsync(HttpRequestMessage request, IEnumerable<(Guid cameraId, string jsonPatchPath)> patchOperations, Credentials credentials)
    {
        // The reply is wrapped in ChecksumReply, so validation and the update command work from
        // the checksummed list.
        async Task<Result<ChecksumReply<ListAllCamerasReply>, Fault>> ListAllCamerasAsync() =>
            await ProvideCredentialsFactory(credentials).Apply(Result.Success<IRequest>(new ListAllCamerasQuery(true))).SendRequestAsync<ChecksumReply<ListAllCamerasReply>>();

        // The current camera list is fetched on every call, before validation, so the patch is
        // applied to the cameras the server holds now.
        var listAllCamerasResult = await ListAllCamerasAsync();

        // Query syntax over Result runs each step only when the previous one succeeded. The first
        // fault becomes the method's result and no envelope is built. Each camera's ChecksumId
        // from the fetched list is copied into its UpdateCamera.
        return
            from reply in listAllCamerasResult
            from validatedReply in GetLastValidatedUpdateCameras(reply, patchOperations)
            from cameras in FoldCamerasAccordingToPatchOperations(validatedReply.Payload.Cameras, patchOperations)
            let updateCameras = new UpdateCameras(cameras.Select(c => new UpdateCameraWithCameraId(c.CameraId, new UpdateCamera(c.ChecksumId, c.Hostname, c.Username, c.Password, c.WebUiUrl, c.RecordingAudio))))
            select new TransportEnvelope<UpdateCameras>(TryProvideTraceIdFromHttpRequestMessage(request), updateCameras);
    }

    /// <summary>
    ///     PATCH operation: Captures changes into a JSON Patch document and transmits it to the server.
    ///     https://www.odata.org/documentation/odata-version-3-0/json-patch/
    ///     https://github.com/Microsoft/aspnet-api-versioning/wiki/JSON-Patch-with-Versioned-OData
    /// </summary>
    /// <param name="jsonPatchDocument">The JSON Patch document describing the camera changes.</param>
    /// <returns>A Task instance.</returns>
    /// <response code="200">The request was completed successfully and you received the partially modified resource.</response>
    /// <response code="204">The request was completed successfully and the server successfully processed the request, but did not return any data.</response>
    /// <response code="400">The request was not completed due to missing information or invalid data.</response>
    /// <response code="401">Unauthorized - No credentials provided. </response>
    [BasicAuthentication]
    [HttpPatch]
    [IdentifyControllerMethodMiddleware("Patch")]
    [SwaggerResponse(HttpStatusCode.OK, Result.Ok.Message, typeof(ApiTransportEnvelope<UpdateCameras>), Examples = typeof(PatchCamerasExamples))]
    [SwaggerResponse(HttpStatusCode.Conflict, Result.BadRequest.Message, typeof(ApiTransportEnvelope<Fault>), Examples = typeof(CampatchFault))]
    public async Task<HttpResponseMessage> Patch([FromBody] JArray jsonPatchDocument)
    {
        var jsonPatchHandler = new SimpleJsonPatchHandler();
        var patchOperations = jsonPatchHandler.HandleCommand(jsonPatchDocument);
        var credentials = ProvideCredentials();

        // Request is passed in before the first await. With ConfigureAwait(false), the code after
        // it may not run on the request context.
        var updateCamerasResult = await PartialCameraUpdateAsync(Request, patchOperations, credentials).ConfigureAwait(false);
        var commandReplyResult = await updateCamerasResult.SendRequestAsync<CommandReplyMetadata>().ConfigureAwait(false);

        // The patch document is handled a second time, with true, only when sending the command
        // succeeded. Otherwise the fault becomes the response.
        return HttpResponseMessageFactories.ProvideHttpResponseMessageForResult(commandReplyResult.Select(_ => jsonPatchHandler.HandleCommand(jsonPatchDocument, true)));
    }
}
