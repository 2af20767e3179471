/*
 * Hands out one in-memory platform certificate manager per key for the process lifetime, so every
 * client built with the same key shares downloaded certificates.
 */
using System.Collections.Concurrent;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Settings;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Wechat.Tenpay.Tenpay;

public class WechatTenpayCertificateManagerFactoryAppService : IWechatTenpayCertificateManagerFactoryAppService,
    ISingletonDependency
{
    private readonly ConcurrentDictionary<string, ICertificateManager>
        _dictionary;

    public WechatTenpayCertificateManagerFactoryAppService()
    {
        _dictionary = new ConcurrentDictionary<string, ICertificateManager>();
    }

    public ICertificateManager Create(string appId)
    {
        // A new manager is constructed on every call, but only the first one stored for a key is
        // ever returned.
        return _dictionary.GetOrAdd(appId, new InMemoryCertificateManager());
    }
}
