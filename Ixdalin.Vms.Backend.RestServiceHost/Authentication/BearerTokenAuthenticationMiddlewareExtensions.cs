/*
 * Registration helpers that add BearerTokenAuthenticationMiddleware to an OWIN pipeline. The
 * parameterless overload supplies default options. The options overload hands them to
 * IAppBuilder.Use, which passes them to the middleware constructor after the next middleware.
 */
using System;
using Owin;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public static class BearerTokenAuthenticationMiddlewareExtensions
    {
        public static IAppBuilder UseBearerTokenAuthentication(this IAppBuilder appBuilder)
        {
            if (appBuilder == null)
                throw new ArgumentNullException(nameof(appBuilder));

            return appBuilder.UseBearerTokenAuthentication(new BearerTokenAuthenticationOptions());
        }

        public static IAppBuilder UseBearerTokenAuthentication(this IAppBuilder appBuilder, BearerTokenAuthenticationOptions options)
        {
            if (appBuilder == null)
                throw new ArgumentNullException(nameof(appBuilder));

            if (options == null)
                throw new ArgumentNullException(nameof(options));

            return appBuilder.Use(typeof(BearerTokenAuthenticationMiddleware), options);
        }
    }
}
