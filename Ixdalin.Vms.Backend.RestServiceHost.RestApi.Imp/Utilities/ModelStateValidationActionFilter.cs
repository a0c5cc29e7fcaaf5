namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    using System;
    using System.Linq;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using Ixdalin.Foundation.Core;
    using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
    using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.ExceptionHandling;

    /// <summary>
    /// Filter based on the <cref>IHttpActionFilter</cref> to make reusable model state validation logic for API actions.
    /// This will take over validation of the inputs of an API before the HTTP action is executed.
    /// </summary>
    public class ModelStateValidationActionFilter : ActionFilterAttribute
    {
        private readonly IHttpResponseFormatter responseFormatter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelStateValidationActionFilter"/> class.
        /// </summary>
        /// <param name="responseFormatter">Http response formatter.</param>
        public ModelStateValidationActionFilter(IHttpResponseFormatter responseFormatter)
        {
            this.responseFormatter = responseFormatter ?? throw new ArgumentNullException(nameof(responseFormatter));
        }

        /// <inheritdoc />
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Both a null context and null model state end in ArgumentNullException.
            var modelState = actionContext?.ModelState;
            if (modelState is null)
            {
                throw new ArgumentNullException(nameof(actionContext));
            }

            if (modelState.IsValid)
            {
                // A valid model runs the action normally.
                base.OnActionExecuting(actionContext);
                return;
            }

            // Only the first error of the first model state entry is inspected. If it wraps an
            // ApiFaultException, that specific fault is returned instead of a generic one.
            var exception = modelState.Values.FirstOrDefault()?.Errors.FirstOrDefault()?.Exception;
            Fault fault = exception is ApiFaultException apiFaultException
                              ? apiFaultException.Fault
                              : Fault.Create(WellKnownFaults.BadRequest, new HttpError(modelState, includeErrorDetail: false).Message);

            // Setting Response skips the action and returns this fault instead.
            actionContext.Response = responseFormatter.CreateFaultResponse(actionContext.Request, fault);
        }
    }
}
