/*
 * Two empty ABP modules with no services of their own.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Wechat.Tenpay;

public class TenpayDomainModule : AbpModule { }

public class TenpayApplicationContractsModule : AbpModule { }
