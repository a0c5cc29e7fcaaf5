/*
 * Maps one Web API route per controller under the "configapi" prefix, and each route matches only
 * its own controller segment.
 */
using System.Web.Http;
using System.Web.Http.Routing;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp
{
    public static class RouteConfig
    {

        public static void RegisterRoutes(HttpRouteCollection routes)
        {
            MapHttpRoute(routes, prefix: "configapi", controllerName: "cameras");
            MapHttpRoute(routes, prefix: "configapi", controllerName: "configactivation");
        }

        private static IHttpRoute MapHttpRoute(this HttpRouteCollection routes, string prefix, string controllerName, string action = "")
        {
            // For "configapi" and "cameras" with no action, the name is "Routeconfigapicameras"
            // and the template is "configapi/{controller}/{id}", where id is optional; the
            // constraint keeps "configactivation" URLs off this route.
            return routes.MapHttpRoute(
                name: "Route" + prefix + controllerName + action,
                routeTemplate: prefix + "/{controller}/{id}" + action,
                defaults: new { controller = controllerName, id = RouteParameter.Optional }, 
                constraints: new { controller = controllerName });
        }
    }
}
