/*
 * Service contracts. IPayAppService creates a JSAPI order and validates and decrypts a payment
 * notification. IPayAdminAppService creates refunds and queries them by refund number. Three
 * factories build a Tenpay client from payment settings, a platform certificate manager for an app
 * id, and a private key with serial number from certificate data.
 */
using QuaviNia.XTime.Site.Application.Public.Dtos;
using QuaviNia.XTime.Wechat.Tenpay.Dto;
using QuaviNia.XTime.Wechat.Tenpay.Tenpay.Admin.Dto;
using SKIT.FlurlHttpClient.Wechat.TenpayV3;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Models;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Settings;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.Tenpay;

public interface IPayAppService : IApplicationService
{
    Task<IDictionary<string, string>?> CreateOrderByJsapiAsync(CreateTenPayOrderRequestDto input);

    Task<WechatPayNotifyTransactionValidDecryptResponseDto> TransactionValidAndDecryptMessageAsync(WechatPayNotifyValidDecryptRequestDto input);
}

public interface IPayAdminAppService : IApplicationService
{
    Task<CreateRefundDomesticRefundResponse?> CreateRefunds(RefundOrderRequestDto input);

    Task<GetRefundDomesticRefundByOutRefundNumberResponse?> GetRefundByRefundNo(GetRefundOrderByRefundNoRequestDto input);
}

public interface IWechatTenpayHttpClientFactoryAppService
{
    WechatTenpayClient Create(PaymentDto payment);
}

public interface IWechatTenpayCertificateManagerFactoryAppService
{
    ICertificateManager Create(string appId);
}

public interface IWechatTenpayCertificateValueFactoryAppService
{
    /// <summary>
    /// The example passes pkcsCert as the base64 of a certificate file's bytes.
    /// </summary>
    CertificatePrivateKeyAndSerialNumberDto Create(string wxAppId, string pkcsCert, string platformPayId);
}
