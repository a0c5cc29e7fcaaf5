using System;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.ConfigActivation;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Properties;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers
{
    /// <summary>
    /// Builds the three known controllers for Web API on each request; the constructor arguments
    /// not given here come from the service provider.
    /// </summary>
    internal sealed class ControllerActivator : IHttpControllerActivator
    {
        private readonly IServiceProvider services;

        public ControllerActivator(IServiceProvider services)
        {
            this.services = services ?? throw new ArgumentNullException(nameof(services));
        }

        public IHttpController Create(HttpRequestMessage request, HttpControllerDescriptor controllerDescriptor, Type controllerType)
        {
            // Settings is read on every request but used only by the cameras branch, which passes
            // the patch operation limit as an explicit argument.
            var settings = services.GetService<Settings>();

            if (controllerType == typeof(CamerasController))
            {
                return CreateInstance<CamerasController>(new CamerasController.Settings(settings.MaximumNumberOfPatchOperations));
            }

            if (controllerType == typeof(ConfigActivationController))
            {
                return CreateInstance<ConfigActivationController>();
            }

            if (controllerType == typeof(VirtualInputsController))
            {
                return CreateInstance<VirtualInputsController>();
            }

            // Any other controller type is rejected, so a new controller must also get a branch
            // here.
            throw new ArgumentException($"Controller type unknown: '{controllerType.FullName}'", nameof(controllerType));
        }

        private IHttpController CreateInstance<TInstance>(params object[] parameters) 
            where TInstance : IHttpController
        {
            // ActivatorUtilities matches the explicit parameters to constructor parameters by type
            // and resolves the rest from the service provider.
            return ActivatorUtilities.CreateInstance<TInstance>(services, parameters);
        }
    }
}
