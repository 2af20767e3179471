/*
 * Empty ABP module that other modules can name in DependsOn.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Site;

public class SiteApplicationModule : AbpModule { }
