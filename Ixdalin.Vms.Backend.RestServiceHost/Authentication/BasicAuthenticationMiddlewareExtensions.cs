/*
 * Registration helpers that add BasicAuthenticationMiddleware to an OWIN pipeline. The
 * parameterless and realm overloads build BasicAuthenticationOptions and forward to the options
 * overload. That overload passes the options to IAppBuilder.Use, so they become the middleware
 * constructor's second argument.
 */
using System;
using Owin;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public static class BasicAuthenticationMiddlewareExtensions
    {
        public static IAppBuilder UseBasicAuthentication(this IAppBuilder appBuilder)
        {
            if (appBuilder == null)
                throw new ArgumentNullException(nameof(appBuilder));

            // No realm is given, so the handler sends no WWW-Authenticate challenge.
            return appBuilder.UseBasicAuthentication(new BasicAuthenticationOptions());
        }

        public static IAppBuilder UseBasicAuthentication(this IAppBuilder appBuilder, string realm)
        {
            if (appBuilder == null)
                throw new ArgumentNullException(nameof(appBuilder));

            // A null or whitespace realm becomes null in the options, which also disables the
            // challenge.
            return appBuilder.UseBasicAuthentication(new BasicAuthenticationOptions(realm));
        }

        public static IAppBuilder UseBasicAuthentication(this IAppBuilder appBuilder, BasicAuthenticationOptions options)
        {
            if (appBuilder == null)
                throw new ArgumentNullException(nameof(appBuilder));

            if (options == null)
                throw new ArgumentNullException(nameof(options));

            return appBuilder.Use(typeof(BasicAuthenticationMiddleware), options);
        }
    }
}
