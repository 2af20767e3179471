/*
 * Registers AutoMapper as this module's object mapper and loads the mapping profiles found in its
 * assembly, on top of the modules listed in DependsOn.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using QuaviNia.XTime.Site;

namespace QuaviNia.XTime.Wechat.Tenpay;

[DependsOn(
    typeof(TenpayDomainModule),
    typeof(TenpayApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(SiteApplicationModule)
    )]
public class TenpayApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<TenpayApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // validate: false skips AutoMapper's configuration validation for these profiles.
            options.AddMaps<TenpayApplicationModule>(validate: false);
        });
    }

}
