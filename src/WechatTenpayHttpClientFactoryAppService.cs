/*
 * Builds a WeChat Pay V3 client from a stored payment record each time it is asked. Credentials
 * come straight from the record. The platform certificate manager comes from a singleton factory
 * keyed by merchant id, so certificates loaded through one client are seen by all later clients
 * for that merchant.
 */
using System;
using System.Net.Http;
using Flurl.Http.Configuration;
using SKIT.FlurlHttpClient.Wechat.TenpayV3;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Application.Public.Dtos;
using Microsoft.Extensions.Logging;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace QuaviNia.XTime.Wechat.Tenpay;

public class WechatTenpayHttpClientFactoryAppService : IWechatTenpayHttpClientFactoryAppService, ITransientDependency
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IWechatTenpayCertificateManagerFactoryAppService _wechatTenpayCertificateManagerFactoryAppService;
    private readonly IWechatTenpayCertificateValueFactoryAppService _wechatTenpayCertificateValueFactoryAppService;
    private readonly IApplicationsRepository _applicationsRepository;
    private readonly IApplicationClientsRepository _applicationClientsRepository;

    private readonly ILogger<WechatTenpayHttpClientFactoryAppService> _logger;
    private readonly IDataFilter _dataFilter;

    public WechatTenpayHttpClientFactoryAppService(IHttpClientFactory httpClientFactory, IWechatTenpayCertificateManagerFactoryAppService wechatTenpayCertificateManagerFactoryAppService, IWechatTenpayCertificateValueFactoryAppService wechatTenpayCertificateValueFactoryAppService, IApplicationsRepository applicationsRepository, IApplicationClientsRepository applicationClientsRepository, ILogger<WechatTenpayHttpClientFactoryAppService> logger, IDataFilter dataFilter)
    {
        _httpClientFactory = httpClientFactory;
        _wechatTenpayCertificateManagerFactoryAppService = wechatTenpayCertificateManagerFactoryAppService;
        _wechatTenpayCertificateValueFactoryAppService = wechatTenpayCertificateValueFactoryAppService;
        _applicationsRepository = applicationsRepository;
        _applicationClientsRepository = applicationClientsRepository;
        _logger = logger;
        _dataFilter = dataFilter;
    }

    /// <summary>
    /// Any failure, including a null payment, is logged and rethrown.
    /// </summary>
    public WechatTenpayClient Create(PaymentDto payment)
    {
        try
        {
           
            if (payment == null)
                throw new Exception(message: "未在配置项中找到该 MerchantId 对应的微信商户号。");

            // The certificate manager is keyed by MerchantId, so the same merchant always gets the
            // same manager. With AutoEncryptRequestSensitiveProperty set, the SDK encrypts
            // sensitive request fields itself, using the platform certificates held by that
            // manager.
            var options = new WechatTenpayClientOptions()
            {
                MerchantId = payment.MerchantId,
                MerchantV3Secret = payment.Secret,
                MerchantCertificateSerialNumber = payment.CertificateSerialNumber,
                MerchantCertificatePrivateKey = payment.CertificatePrivateKey,
                PlatformCertificateManager = _wechatTenpayCertificateManagerFactoryAppService.Create(payment.MerchantId),
                AutoEncryptRequestSensitiveProperty = true,
            };

            // A new HttpClient is requested from IHttpClientFactory for every client built.
            return WechatTenpayClientBuilder
                .Create(options)
                .UseHttpClient(this._httpClientFactory.CreateClient(),false)
                .Build();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "wechatTenpayHttpClientFactory.Create方法异常");
            throw;
        }
    }

    /// <summary>
    /// A Flurl client factory that ignores the handler it is given and returns a client from
    /// IHttpClientFactory instead.
    /// </summary>
    public class DelegatingFlurlClientFactory : DefaultFlurlClientFactory
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public DelegatingFlurlClientFactory(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }

        public override HttpClient CreateHttpClient(HttpMessageHandler handler)
        {
            return _httpClientFactory.CreateClient();
        }
    }
}
