/*
 * Validates a camera PATCH request and applies it, with each step returning a Result that holds
 * either the value or a Fault named after an HTTP status. Header checks come first: If-Match must
 * be present and the body must be JSON. The JSON patch array is then parsed into (Id, Value) pairs
 * and capped at a configured count. A second If-Match check compares the tags against the checksum
 * of the current camera list. Finally the values are written as display names onto the matching
 * cameras.
 */
using Akka.Actor;

using Ixdalin.Foundation.Akka;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Imp;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

using Mapster;

using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

using log4net;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras
{
    public sealed partial class CamerasController : ApiController
    {
        /// <summary>
        /// Carries the configured cap that is passed to ParseValidatePatchDocument; its constructor
        /// is internal, so only this assembly can create it.
        /// </summary>
        public class Settings
        {
            internal Settings(int maximumNumberOfPatchOperations)
            {
                this.MaximumNumberOfPatchOperations = maximumNumberOfPatchOperations;
            }

            public int MaximumNumberOfPatchOperations { get; }
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(CamerasController));
        private static readonly Version ApiVersionCurrent = ControllerHelper.ApiVersion10;
        private static readonly IReadOnlyList<Version> ApiVersionsSupported = new List<Version> { ControllerHelper.ApiVersion10 };

        /// <summary>
        /// Runs the If-Match presence check before the media type check, so a request failing both
        /// reports PreconditionRequired; on success the result is the unchanged request.
        /// </summary>
        internal static Result<HttpRequestMessage, Fault> PreconditionWithJsonHeaders(HttpRequestMessage request) =>
            Fault_PreconditionCheck(request)
                .SelectMany(_ => Fault_UnsupportedMediaTypeCheck(_), (_, requestWithJsonContentType) => requestWithJsonContentType);

        /// <summary>
        /// Only checks that some If-Match header exists; its tags are compared against the current
        /// checksum later, in the overload that takes a ChecksumReply.
        /// </summary>
        internal static Result<HttpRequestMessage, Fault> Fault_PreconditionCheck(HttpRequestMessage request) =>
            request.Headers.IfMatch.Any()
                ? request
                : Fault.Create(nameof(AdditionalHttpStatusCode.PreconditionRequired), "This request is required to be conditional by the usage of \"If-Match\" request header");

        /// <summary>
        /// A missing body or Content-Type header makes the chain yield null, which differs from the
        /// constant, so it is rejected as UnsupportedMediaType.
        /// </summary>
        internal static Result<HttpRequestMessage, Fault> Fault_UnsupportedMediaTypeCheck(HttpRequestMessage request) =>
            request.Content?.Headers?.ContentType?.ToString() != HttpResponseConstants.MediaTypeNameApplicationJson
                ? Fault.Create(nameof(HttpStatusCode.UnsupportedMediaType), "Server supports patch document of media type 'application/json' only.")
                : request;

        /// <summary>
        /// Parses and validates the JSON array first, then applies the operation-count cap to the
        /// parsed pairs.
        /// </summary>
        internal static Result<IEnumerable<(Guid Id, string Value)>, Fault> ParseValidatePatchDocument(JArray patchDocument, int maximumNumberOfPatchOperations) =>
            CamerasJsonRequestValidator.ParseAndValidateJsonRequest(patchDocument)
                .SelectMany(parsedPatchDocument => Fault_MaximumNumberOfPatchOperationsCheck(parsedPatchDocument, maximumNumberOfPatchOperations), (_, validPatchDocument) => validPatchDocument);

        internal static Result<IEnumerable<(Guid Id, string Value)>, Fault> Fault_MaximumNumberOfPatchOperationsCheck(IEnumerable<(Guid Id, string Value)> patchOperations, int maximumNumberOfPatchOperations)
        {
            // Take(max + 1) stops enumerating once the cap is exceeded. For example, with max 100
            // and 150 operations, 101 items are counted, 101 > 100, and the result is
            // RequestEntityTooLarge.
            int patchOperationsCount = patchOperations.Take(maximumNumberOfPatchOperations + 1).Count();
            // On success the pairs are copied with ToArray, so later consumers do not re-run a
            // lazy parse sequence.
            return patchOperationsCount <= maximumNumberOfPatchOperations
                ? Result.FromValue<IEnumerable<(Guid Id, string Value)>>(patchOperations.ToArray())
                : Fault.Create(nameof(HttpStatusCode.RequestEntityTooLarge), $"Number of patch operations exceeds the maximum number ({maximumNumberOfPatchOperations}) of operations in a single PATCH request.");
        }

        internal static Result<ChecksumReply<ListAllCamerasReply>, Fault> Fault_PreconditionCheck(HttpRequestMessage request, ChecksumReply<ListAllCamerasReply> reply)
        {
            // The ETag is the checksum wrapped in double quotes, which is the form
            // EntityTagHeaderValue.Tag holds.
            var actualEtag = $"\"{reply.Checksum}\"";
            // A wildcard "*" tag matches any state; otherwise the match is an exact,
            // case-sensitive ordinal comparison, and no match yields Conflict.
            var matchesETag = request.Headers.IfMatch.Any(x => EntityTagHeaderValue.Any == x || actualEtag.Equals(x.Tag, StringComparison.Ordinal));

            return matchesETag
                ? reply
                : Fault.Create(nameof(HttpStatusCode.Conflict),
                    "Request could not be completed because it conflicts with changes to a resource that were made by an earlier request. Resolve the conflict and resubmit the request");
        }

        internal static Result<IEnumerable<CameraInfo>, Fault> OverwriteCameraInfo(IEnumerable<(Guid Id, string Value)> patchOperations, IEnumerable<CameraInfo> cameraInfosToPatch)
        {
            try
            {
                // Operations are grouped per camera and inner-joined on Id. Ids with no
                // matching camera are dropped, and cameras without operations are left out of the
                // result.
                var cameraDescriptions = from operations in patchOperations.GroupBy(p => p.Id)
                                         join cameraInfo in cameraInfosToPatch on operations.Key equals cameraInfo.Id
                                         select (operations, cameraInfo)
                                         into pair
                                         let newFields = Array.ConvertAll(pair.operations.ToArray(), x => (fieldName: "displayName", fieldValue: x.Value))
                                         let oldDescription = pair.cameraInfo.ToImmutableCameraDescription()
                                         select oldDescription.With(newFields);

                var updatedInfos = cameraDescriptions.Select(x => x.ToCameraInfo());
                // ToArray forces the lazy query inside the try, so an ArgumentException raised by
                // With or ToCameraInfo is caught here rather than by a later caller.
                return updatedInfos.ToArray();
            }
            catch (ArgumentException ex)
            {
                Log.Debug("Exception to create new camera description", ex);
                // The fault carries the exception message plus the full exception text as detail,
                // and is reported as UnprocessableEntity.
                return Fault.Create(nameof(AdditionalHttpStatusCode.UnprocessableEntity), ex.Message, ex.ToString());
            }
        }
    }
}
