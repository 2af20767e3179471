/*
 * Parses merchant certificate text into a private key and serial number once per app id, and
 * caches the result for the process lifetime.
 */
using System;
using System.Collections.Concurrent;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Wechat.Tenpay.Dto;
using QuaviNia.XTime.Common.Helper.Crypt;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Wechat.Tenpay;

public class WechatTenpayCertificateValueFactoryAppService : IWechatTenpayCertificateValueFactoryAppService,
    ISingletonDependency
{

    private readonly ConcurrentDictionary<string, Lazy<CertificatePrivateKeyAndSerialNumberDto>>
        _dictionary;
    public WechatTenpayCertificateValueFactoryAppService()
    {
        _dictionary = new ConcurrentDictionary<string, Lazy<CertificatePrivateKeyAndSerialNumberDto>>();

    }

    public CertificatePrivateKeyAndSerialNumberDto Create(string wxAppId,string pkcsCert, string platformPayId)
    {
      // Lazy makes the parse run once per key, even when concurrent calls race in GetOrAdd. Later
      // calls with the same wxAppId return the first result, whatever certificate they pass. Under
      // Lazy's default mode, a parse failure is also cached and rethrown for that key.
      return _dictionary.GetOrAdd(wxAppId, _ =>
      new Lazy<CertificatePrivateKeyAndSerialNumberDto>(() =>
      {
          var result = CertificateHelper.GetPrivateKeyAndSerialNumber(pkcsCert, platformPayId);
          if (result[0] == null)
          {
              throw new BusinessException(message: "商户证书解析失败", code: "商户证书解析失败");
          }

          return new CertificatePrivateKeyAndSerialNumberDto() { PrivateKey = result[0], SerialNumber = result[1] };
      })).Value;
    }
}
