/*
 * Base class for this module's application services; it sets localization to TenpayResource and
 * object mapping to this module's context.
 */
using QuaviNia.XTime.Wechat.Tenpay.Localization;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.Tenpay;

/* Inherit your application services from this class.
 */
public abstract class TenpayAppService : ApplicationService
{
    protected TenpayAppService()
    {
        LocalizationResource = typeof(TenpayResource);
        ObjectMapperContext = typeof(TenpayApplicationModule);
    }
}
