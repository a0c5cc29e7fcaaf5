using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras
{
    public sealed partial class CamerasController : ApiController
    {
        /// <summary>
        /// The caller's credentials and reply paths are taken from the request itself, so this only
        /// checks the request and forwards the patch; it does not apply changes.
        /// </summary>
        public async Task<HttpResponseMessage> PatchCameras(JArray jsonPatchDocument)
        {
            // The null-conditional keeps a null body from throwing here; the count is then logged
            // as blank.
            Log.Debug(string.Format(" Total requested camera patch operations {0}", jsonPatchDocument?.Count));

            // Steps run in order and each uses the previous result; a fault from any step ends up
            // in the fault branch of Match below.
            var result = await (
                    from request in ValidateRequest(Request)
                    from credentials in GetCredentials(request)
                    from getReplyReceiverActorPaths in GetReplyReceiverActorPaths(request)
                    select (request, getReplyReceiverActorPaths, credentials))
                .MapAsync(requestData => CreateTransportEnvelopeUpdateCameras(jsonPatchDocument, requestData.credentials, requestData.getReplyReceiverActorPaths))
                .ConfigureAwait(false);

            // Sends only when an envelope was built. ConfigureAwait(false) avoids resuming on the
            // ASP.NET request context.
            var r = await result
                .MapAsync(async transportEnvelope => await AkkaSystemProvider.AkkaSystem.SendToConfigServiceAsync(transportEnvelope).ConfigureAwait(false))
                .ConfigureAwait(false);

            // A reply from the config service becomes a completed response.
            return r.Match(
                commandReplyMetadata => CreateResponseMessage(commandReplyMetadata, TaskStatus.RanToCompletion),
                fault => CreateErrorResponseMessage(fault));
        }

    }
}
