/*
 * Builds the OWIN pipeline for the self-hosted API. Exception formatting comes first, then a limit
 * on request body length, then basic and bearer authentication, then Web API with its registered
 * configuration and routes. Middleware runs in the order it is added, so the exception handler
 * wraps every later stage. The listener's accept and request limits also come from settings, and a
 * non-critical failure is logged and rethrown so that WebApp.Start fails.
 */
using System;
using System.Web.Http;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.ExceptionHandling;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Properties;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;
using log4net;
using Ixdalin.Utilities;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication;
using Microsoft.Owin.Host.HttpListener;
using Owin;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp
{
    // This code configures Web API. The Startup class is specified as a type
    // parameter in the WebApp.Start method.
    internal class Startup
    {
        private const string Realm = "BVMS ConfigApi Authentication";
        
        public void Configuration(IAppBuilder appBuilder)
        {
            try
            {
                appBuilder.Use<ExceptionHandlerOwinMiddleware>(new HttpResponseFormatter(Settings.Default));
                appBuilder.Use<RestrictedContentLengthOwinMiddleware>(Settings.Default.MaxContentLength);

                // The HttpListener host stores its listener in the builder properties under its
                // type's full name; the cast relies on that host being the one in use.
                var httpListener = (OwinHttpListener)appBuilder.Properties[typeof(OwinHttpListener).FullName];
                httpListener.SetRequestProcessingLimits(Settings.Default.MaxAccepts, Settings.Default.MaxRequests);

                // Configure Web API for self-host. 
                var httpConfiguration = new HttpConfiguration();

                // Authentication is added before UseWebApi, so it runs before any controller sees
                // the request.
                appBuilder.UseBasicAuthentication(Realm);
                appBuilder.UseBearerTokenAuthentication();

                WebApiConfig.Register(httpConfiguration);

                RouteConfig.RegisterRoutes(httpConfiguration.Routes);

                appBuilder.UseWebApi(httpConfiguration);
            }
            catch (Exception e) when (!ExceptionHandler.IsCritical(e))
            {
                Log.Error("Service configuration failed", e);
                throw;
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));
    }
}
