using AutoMapper;

namespace QuaviNia.XTime.Wechat.Tenpay;

/// <summary>
/// Found by AddMaps in TenpayApplicationModule. It declares no mappings.
/// </summary>
public class TenpayApplicationAutoMapperProfile : Profile
{
    public TenpayApplicationAutoMapperProfile()
    {
        /* You can configure your AutoMapper mapping configuration here.
         * Alternatively, you can split your mapping configurations
         * into multiple profile classes for a better organization. */
    }
}
