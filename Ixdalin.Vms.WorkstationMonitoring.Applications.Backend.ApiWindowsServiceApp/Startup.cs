using System;
using System.Security.Cryptography.X509Certificates;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Core.Logging;
using Ixdalin.Foundation.Core.Security.Certificates;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Utilities;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class Startup
    {
        // This method gets called by the runtime. Use this method to add services to the container.
        // ReSharper disable once UnusedMember.Global
        // For more information on how to configure your application, visit https://go.microsoft.com/fwlink/?LinkID=398940
        public static void ConfigureServices(IServiceCollection services)
        {
            // This temporary provider is separate from the application's, so any singleton
            // resolved from it is a different instance.
            var mLogger = services.BuildServiceProvider().GetRequiredService<ILogger<Startup>>();
            // Throws when no valid signing certificate is found, which aborts startup.
            var mTokenSigningCertificate = GetTokenSigningCertificate(mLogger);

            services.AddGrpc(options =>
            {
                // The interceptor applies to every gRPC service registered here.
                options.Interceptors.Add<ErrorHandlingInterceptor>();
            });

            // Add JWT bearer token based authentication
            services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
            {
                // A token is accepted only if its audience is BVMS-WM, it is within its lifetime
                // and it is signed by the certificate's key. Issuer and actor are not checked.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateAudience = true,
                    ValidAudiences = new[] { "BVMS-WM" },
                    ValidateIssuer = false,
                    ValidateActor = false,
                    ValidateLifetime = true,
                    IssuerSigningKey = new X509SecurityKey(mTokenSigningCertificate),
                };
            });
            // Add authorization capabilities and define some policies
            services.AddAuthorization(options =>
            {
                options.AddPolicy("Bearer", policy =>
                {
                    policy.AddAuthenticationSchemes(JwtBearerDefaults.AuthenticationScheme);
                    policy.RequireAuthenticatedUser();
                });
            });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        // ReSharper disable once UnusedMember.Global
        public static void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // The detailed exception page is shown only in the Development environment.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseRouting();
            app.UseGrpcWeb(); // Must be added between UseRouting and UseEndpoints

            // Must be added between UseRouting and UseEndpoints
            app.UseAuthentication();
            // Must follow UseAuthentication, so the user is already set when policies are
            // evaluated.
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                // At the moment gRPC service methods are not annotated with the security requirements. We apply
                // RequireAuthorization for all methods.
                endpoints.MapGrpcService<WorkstationMonitoringGrpcService>().EnableGrpcWeb().RequireAuthorization();
            });
        }

        /// <summary>
        /// Same lookup, fallback and failure handling as the server certificate, applied to the
        /// token-signing certificate.
        /// </summary>
        private static X509Certificate2 GetTokenSigningCertificate(ILogger logger)
        {
            var mCertificateContext = new CertificateDescriptor.Context(logger: DelegateLoggerHelper.CreateDelegateLogger(logger));

            mCertificateContext.Logger.LogInfo("Looking for configured token-signing certificate");
            var mDescriptor = CertificateHelper.GetConfiguredTokenSigningCertificateDescriptor();
            mDescriptor.OnFailure(mCertificateContext.Logger.LogError);

            var mCertificate = mDescriptor.OrElse(KnownCertificateDescriptors.DefaultTokenSigningCertificate)
                                          .GetValidCertificate(mCertificateContext, new CertificateVerificationOptions
                                          {
                                              VerificationTime = DateTime.UtcNow,
                                          });
            mCertificate.OnFailure(mCertificateContext.Logger.LogError);

            return mCertificate.OrElseThrow();
        }
    }
}
