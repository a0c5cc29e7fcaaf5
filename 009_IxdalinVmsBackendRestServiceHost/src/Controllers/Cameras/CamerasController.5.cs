using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Linq;
using System.Net.Http.Formatting;
using Ixdalin.Utilities;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Mapping.CameraService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.PatchOperation;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Logging;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Security;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Annex;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Context;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Validation;
using GalnoTia.RestApi.Imp.Extensions;
using Mapster;
using ChecksumReply = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ChecksumReply<
    Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries.
        ListAllCamerasReply>;
using CameraData = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.CameraInfo;
using ChecksumData = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ChecksumReply<
    Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries.GetCameraByIdReply>;
using ChecksumCameraInfo =
    Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ChecksumReply<
        Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade.CameraInfo>;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras
{
    public sealed partial class CamerasController : ApiController
    {
        [Route("api/v6/Cameras/{id}"), HttpGet]
        [MapCorrelationId]
        public async Task<IHttpActionResult> GetCameraById(System.Guid id,
            CancellationToken cancellationToken = default)
        {
            // The user context stays undisposed until the whole awaited chain has finished,
            // because the service connector still uses it.
            using var userContext = this.Request.FromRequestGetUserContext();
            // The request is validated before anything else, and the validated request is what
            // credentials are taken from.
            var validRequest =
                await this.requestValidation.ValidateRequestAsync(Request, cancellationToken);
            // Only the checksum from the service reply is put in the result, never one from the
            // mapped envelope. A reply without a camera maps to 404, and any fault in the chain
            // maps to 500.
            return await validRequest.ToDefaultSuccessResult()
                .Bind(
                    validatedRequest =>
                        from credentials in this.authProvider.AuthenticatedCredentials(validatedRequest)
                        select new {validatedRequest, credentials})
                .Map(multiple => (multiple.validatedRequest, query: new GetCameraById {Id = id},
                    multiple.credentials))
                .Bind(multipleMapping =>
                    from reply in this.serviceConnector.ReadModelCameraAsync<ChecksumData>(
                        multipleMapping.Item2, multipleMapping.Item3, userContext, cancellationToken)
                    select new {Reply = reply, multipleMapping.validatedRequest})
                .Bind(response =>
                    from cameraInfo in response.Reply.ExtractTransportEnvelopData()
                        .Map(this.MapGetCameraToChecksumReply)
                        .Map(checksumReplyMapped => checksumReplyMapped
                            .ExtractTransportEnvelopData()
                            .ToResponseMessage()
                            .WithResultAsync()
                            .MapError(Faults.Cameras.FromFault)
                            .MapAsync(
                                cameraInfoMapped => new ChecksumCameraInfo(response.Reply.Checksum,
                                    (CameraInfo) cameraInfoMapped),
                                response.validatedRequest))
                    select cameraInfo)
                .Match(
                    response => response.Data.Value.Camera == null
                        ? this.NotFound()
                        : this.Ok(response),
                    _ => this.InternalServerError()
                );
        }

        [Route("api/v6/Cameras"), HttpGet]
        [MapCorrelationId]
        public async Task<IHttpActionResult> ListAllCameras(
            [FromUri] PagingParameters pagingParameters,
            CancellationToken cancellationToken = default)
        {
            // The user context stays undisposed until the whole awaited chain has finished,
            // because the service connector still uses it.
            using var userContext = this.Request.FromRequestGetUserContext();
            // The request is validated before anything else, and the validated request is what
            // credentials are taken from.
            var validRequest =
                await this.requestValidation.ValidateRequestAsync(Request, cancellationToken);
            // The full list is always requested, because the connector gets only the query and the
            // credentials. The wrapper is built from the reply checksum, the mapped cameras, the
            // request's API version and this controller's ApiVersion. Any fault maps to 500.
            return await validRequest.ToDefaultSuccessResult()
                .Bind(
                    validatedRequest =>
                        from credentials in this.authProvider.AuthenticatedCredentials(validatedRequest)
                        select new {validatedRequest, credentials})
                .Map(multiple =>
                (multiple.validatedRequest, query: new ListAllCameras(),
                    multiple.credentials, pagingParameters))
                .Bind(multipleMapping =>
                    from reply in this.serviceConnector.ReadModelCameraAsync<ChecksumReply>(
                        multipleMapping.Item2, multipleMapping.Item3, userContext, cancellationToken)
                    select new {Reply = reply, multipleMapping.validatedRequest})
                .Bind(response =>
                    from cameraInfo in response.Reply
                        .ExtractTransportEnvelopData()
                        .Map(this.MapListAllCamerasToChecksumReply)
                        .Map(checksumReplyMapped => checksumReplyMapped
                            .ExtractTransportEnvelopData()
                            .ToResponseMessage()
                            .WithResultAsync()
                            .MapError(Faults.Cameras.FromFault)
                            .MapAsync(
                                cameraInfos => cameraInfos
                                    .Select(cameraInfo => cameraInfo.MapCameraInfo())
                                    .Cast<CameraInfo>(), response.validatedRequest)
                        )
                        .Map(cameraInfosDto =>
                            (reply: response.Reply.Checksum, cameraInfos:
                                cameraInfosDto.Value.AsEnumerable(),
                                resourceVersion: response.validatedRequest.GetApiVersion(), ApiVersion))
                        .Map(this.annexGeneratorService.GenerateWrapperFromPaging)
                        .Select(cameraInfos => (response.Reply, CollectionWrappers: cameraInfos))
                    select cameraInfo)
                .Match(
                    response =>
                        this.Ok(new ChecksumCameraInfo(response.Reply.Checksum, response.CollectionWrappers)),
                    _ => this.InternalServerError()
                );
        }

        [Route("api/v6/Cameras"), HttpPatch]
        [MapCorrelationId]
        public async Task<IHttpActionResult> UpdateCameras(CancellationToken cancellationToken = default)
        {
            // The user context is disposed only when the method returns, after the awaited chain
            // is done. It is passed to every service call and to the SDK server request.
            using var userContext = this.Request.FromRequestGetUserContext();
            // The request is validated before anything else, and the validated request is what
            // credentials and the patch document are read from.
            var validRequest =
                await this.requestValidation.ValidateRequestAsync(Request, cancellationToken);
            // The patched cameras are found by splitting the command's CameraIds on the command's
            // Delimiter and parsing each part as a Guid. Each parsed id is looked up in a
            // dictionary keyed by CameraId, and a failed parse or lookup becomes a 500 response.
            // Because of the GroupBy on the parsed id, a camera id listed twice in the patch
            // yields only its first entry.
            return await validRequest.ToDefaultSuccessResult()
                .Bind(
                    validatedRequest =>
                        from credentials in this.authProvider.AuthenticatedCredentials(validatedRequest)
                        select new {validatedRequest, credentials})
                .Map(c =>
                    (validRequest: c.validatedRequest, credentials: c.credentials))
                .Bind(c => this.MapToPatchDocument(c.validRequest)
                    .MapError(Faults.Cameras.FromFault)
                    .Map(patchOperations => (c.validRequest, patchOperations, c.credentials)))
                .Bind(patchCameraData => this.requestValidation.ValidatePatchDocument(patchCameraData.patchOperations)
                    .MapError(Faults.Cameras.FromFault)
                    .MapAsync((parsedPatchDocument, validPathDocument) => validPathDocument,
                        patchCameraData.validRequest)
                    .Map(patchOperation =>
                        (patchCameraData.validRequest, patchOperations: patchOperation, patchCameraData.credentials)))
                .Bind(validParameters => MapListAllCamerasCommandAsync(validParameters, validParameters.patchOperations,
                    userContext, cancellationToken))
                .Bind(updateCamerasCommand => this.RequestPatchedCameras(userContext, updateCamerasCommand, cancellationToken)
                .MapError(Faults.Cameras.FromFault))
                .Bind(patchResponse => (updates: patchResponse.checkedPatchRequest.patchOperations, key: patchResponse.checkedPatchRequest.cameraGuid,
                        patchedCameraInfos:
                        from cameraGuidSplit in patchResponse.listCameraResponse.patchDocument.CameraIds
                                .Split(patchResponse.updateCamerasCommand.Delimiter)
                                .Select(s => s.TryCatch(Guid.Parse)).ToList()
                        from patchedCameraInfo in cameraGuidSplit.TryCatch(singleCameraIdByChecksum =>
                            (parsedId: singleCameraIdByChecksum, cameraInfo: patchResponse.listCameraResponse.camerasFound
                                .OrderBy(c => c.Name).ThenBy(c => c.CameraId)
                                .ToDictionary(cam => cam.CameraId)[
                                singleCameraIdByChecksum])).ToResponseMessage(
                            _ => StatusCodes.StatusInternalServerError)
                        select patchedCameraInfo)
                    .GroupBy(cameraIdByChecksum => cameraIdByChecksum.parsedId, cameraIdByChecksum => cameraIdByChecksum.cameraInfo).Select(cameraIdByChecksum => cameraIdByChecksum.First()).AsResult())
                .Bind(updates => (checkedPatchRequest: updates.key,
                        cameraPatch: updates.updates.Select(patch
                                            => patch.patch.Data.Select(cameraChange => (Id: updates.key, Data: cameraChange)).AsResult()
                                                        .MapError(Faults.Cameras.FromFault))
                                            .FirstOrDefault(),
                        patchedCameraInfos: updates.patchedCameraInfos.AsResult(), b: userContext,updates.updates)
                    .AsResult())
                .Bind(userContext => RequestCamerasFromSdkServerAsync(userContext.checkedPatchRequest,
                        userContext.cameraPatch, userContext.b, cancellationToken)
                    .MapError(Faults.Cameras.FromFault).Map(r =>
                        (reply: r, userContext.patchedCameraInfos, userContext.updates)))
                .Bind(stuff => stuff.reply.checksumReplyValidation.ToDefaultFailureResult().Bind(t =>
                t.MapError(Faults.Cameras.FromFault))
                .Bind(_ => stuff.reply.currentListAllCameraReply.Checksum.ToHexString().AsResult()
                .MapError(Faults.Cameras.FromFault).Map(checksum =>  (checksumReply:
                    CameraDescription.ToCameraInfo(stuff.reply.currentListAllCameraReply.Checksum, stuff.patchedCameraInfos, stuff.updates).ToResponseMessage(_ => StatusCodes.StatusInternalServerError),
                    returnHeader: (resourceUri: this.Url.Link(HttpRoute.RouteCameraGeneralInformation,
                        new { id = stuff.reply.checkedPatchRequest }), eTag: checksum
                    )))))
                .Bind(stuff => stuff.checksumReply
                .MapError(Faults.Cameras.FromFault)
                .MonoMap(Mapping.Map))
                .WhenFaulted(fault => this.Content((HttpStatusCode)fault.GetHttpStatusCode(), fault))
                .Match(
                        response => this.Content(HttpStatusCode.OK, response, new JsonMediaTypeFormatter())
                          .FillETagHeader(response.Checksum),
                        _ => this.InternalServerError()
                    );
        }
    }
}
