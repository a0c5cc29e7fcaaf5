/*
 * Converts between the REST facade records and the config API's V10 virtual input types. Two of
 * the three conversions go through Mapster. The static constructor registers a mapping that
 * flattens the domain object's nested Description into the facade's State, DisplayName and
 * InputNumber, while Id is matched by name. Switching copies properties by matching names. The
 * data conversion builds the domain record by hand, because the facade body has no id and the
 * caller must supply it.
 */
using System;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.VirtualInputs;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService;
using Mapster;
using VirtualInputInfo_V10 = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService.VirtualInputInfo;
using SwitchVirtualInput_V10 = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService.SwitchVirtualInput;
using SendVirtualInputData_V10 = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService.SendVirtualInputData;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade;

internal static class VirtualInputsFacadeTransformationsV10
{
    /// <summary>
    /// Runs before the first use of any member of this class, so the mapping exists before ToFacade
    /// calls Adapt. It is written to Mapster's global config, so other adapts of the same type pair
    /// use it too.
    /// </summary>
    static VirtualInputsFacadeTransformationsV10()
    {
        TypeAdapterConfig<VirtualInputInfo_V10, VirtualInputInfo>
            .NewConfig()
            .Map(dest => dest.State, src => src.Description.State)
            .Map(dest => dest.DisplayName, src => src.Description.DisplayName)
            .Map(dest => dest.InputNumber, src => src.Description.InputNumber);
    }

    public static VirtualInputInfo ToFacade(this VirtualInputInfo_V10 domainObject) =>
        domainObject.Adapt<VirtualInputInfo>();

    public static SwitchVirtualInput_V10 ToDomain(this SwitchVirtualInput facadeObject) =>
        facadeObject.Adapt<SwitchVirtualInput_V10>();

    /// <summary>
    /// The caller's id goes first, ahead of the alarm id and data taken from the body.
    /// </summary>
    public static SendVirtualInputData_V10 ToDomain(this SendVirtualInputData facadeObject, Guid id) =>
        new SendVirtualInputData_V10(
            id,
            facadeObject.ExternalAlarmId,
            facadeObject.Data);
}
