/*
 * JSON body of the activation POST, copied into the domain ActivateConfiguration command.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.ConfigActivation.Facade
{
    public sealed class ActivateConfiguration
    {
        public string ConfigLabel { get; set; }
        public bool ForceActivation { get; set; }
    }
}
