/*
 * Serves an HTTP POST that activates a configuration. The request is first run through
 * ControllerHelper's version handling, with the API version reader and writer and the supported
 * version list, and only then does PostV10Async map the body to the domain command. That command
 * goes to the activation service, and a successful reply is turned into the formatter's Accepted
 * response. All collaborators come in through the constructor and none may be null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService;
using Commands = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService.Commands;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.ConfigActivation.Facade;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.ConfigActivation
{
    public class ConfigActivationController : ApiController
    {
        private readonly IConfigActivationService service;
        private readonly ICredentialsProvider credentialsProvider;
        private readonly IHttpResponseFormatter responseFormatter;
        private readonly IApiVersionReader apiVersionReader;
        private readonly IApiVersionWriter apiVersionWriter;
        
        public ConfigActivationController(IConfigActivationService service,
            ICredentialsProvider credentialsProvider,
            IHttpResponseFormatter responseFormatter,
            IApiVersionReader apiVersionReader,
            IApiVersionWriter apiVersionWriter)
        {
            this.service = service ?? throw new ArgumentNullException(nameof(service));
            this.credentialsProvider = credentialsProvider ?? throw new ArgumentNullException(nameof(credentialsProvider));
            this.responseFormatter = responseFormatter ?? throw new ArgumentNullException(nameof(responseFormatter));
            this.apiVersionReader = apiVersionReader ?? throw new ArgumentNullException(nameof(apiVersionReader));
            this.apiVersionWriter = apiVersionWriter ?? throw new ArgumentNullException(nameof(apiVersionWriter));
        }

        /// <summary>
        /// Both the current version and the supported list hold only 1.0; a new version has to be
        /// added to the list and routed to its own handler in PostAsync.
        /// </summary>
        private static readonly Version ApiVersionCurrent = ControllerHelper.ApiVersion10;

        // Supported by range 1.0.0 - 1.0.0
        private static readonly IReadOnlyList<Version> ApiVersionsSupported = new List<Version>
        {
            ControllerHelper.ApiVersion10
        };

        /// <summary>
        /// Web API binds the JSON body to the facade type; a missing or unparsable body can leave
        /// the argument null, which the helper reports with the malformed-request message.
        /// </summary>
        [HttpPost]
        public Task<HttpResponseMessage> PostAsync([FromBody] ActivateConfiguration activateConfiguration)
        {
            return ControllerHelper.RunInVersionContextV10Async(
                           apiVersionReader, 
                           apiVersionWriter, 
                           responseFormatter, 
                           Request, 
                           ApiVersionsSupported, 
                           ApiVersionCurrent, 
                           () => PostV10Async(activateConfiguration));
        }

        /// <summary>
        /// Credentials are resolved from the request's User on every call and passed as a result,
        /// so ControllerHelper can reject the request before the command is built.
        /// </summary>
        private Task<HttpResponseMessage> PostV10Async(ActivateConfiguration activateConfiguration)
        {
            return ControllerHelper.ExecuteCommandAsync<ActivateConfiguration, Commands.ActivateConfiguration>(
                           responseFormatter, 
                           Request, 
                           credentialsProvider.GetCredentialsResult(User), 
                           "The 'activate configuration' request was malformed and could not be parsed", 
                           r => r.Accepted(), 
                           activateConfiguration, 
                           c => new Commands.ActivateConfiguration(c.ConfigLabel, c.ForceActivation), 
                           envelope => service.ExecuteCommandAsync(envelope));
        }
    }
}
