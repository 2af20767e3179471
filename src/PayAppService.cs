/*
 * Places WeChat Pay JSAPI orders, and verifies and decrypts payment-success callbacks. Both
 * methods load the payment configuration by PaymentId and build a WechatTenpayClient for it
 * through the client factory. That client's platform certificate manager is shared per merchant,
 * so certificates fetched while handling one callback are reused by later clients. Ordering also
 * needs the application client's stored JSON config for the app id and the current user's login
 * record for the payer OpenId. A rejected remote call is logged and yields null or the unset
 * response. Exceptions are logged and rethrown.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Events;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Models;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Settings;
using SKIT.FlurlHttpClient.Wechat.TenpayV3;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Application.App.Dtos;
using QuaviNia.XTime.Site.Application.Public.Dtos;
using QuaviNia.XTime.Site.User;
using QuaviNia.XTime.Wechat.Tenpay.Dto;
using QuaviNia.XTime.Wechat.Tenpay.Localization;
using System;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Wechat.Tenpay;

public class PayAppService : TenpayAppService, IPayAppService
{
    private readonly IWechatTenpayHttpClientFactoryAppService _wechatTenpayHttpClientFactoryAppService;
    private readonly IApplicationClientsRepository _applicationClientsRepository;
    private readonly ILogger<PayAppService> _logger;
    private readonly IPaymentsPublicAppService _paymentsPublicAppService;
    private readonly IUserLoginProvidersRepository _userLoginProvidersRepository;
    private readonly IDataFilter _dataFilter;

    public PayAppService(
        IWechatTenpayHttpClientFactoryAppService wechatTenpayHttpClientFactoryAppService,
        IApplicationClientsRepository applicationClientsRepository,
        ILogger<PayAppService> logger,
        IPaymentsPublicAppService paymentsPublicAppService,
        IUserLoginProvidersRepository userLoginProvidersRepository,
        IDataFilter dataFilter)
    {
        _wechatTenpayHttpClientFactoryAppService = wechatTenpayHttpClientFactoryAppService;
        _applicationClientsRepository = applicationClientsRepository;
        _logger = logger;
        _paymentsPublicAppService = paymentsPublicAppService;
        _userLoginProvidersRepository = userLoginProvidersRepository;
        _dataFilter = dataFilter;
    }




    /// <summary>
    /// RemoteService(isEnabled: false) keeps ABP from exposing this method as an HTTP endpoint, so
    /// only server code calls it. Returns the signed parameters the client-side JSAPI payment
    /// needs, or null when WeChat rejects the order.
    /// </summary>
    [RemoteService(isEnabled: false)]
    public virtual async Task<IDictionary<string, string>?> CreateOrderByJsapiAsync(CreateTenPayOrderRequestDto input)
    {
        IDictionary<string, string>? responseDto = null;
        try
        {
            _logger.LogInformation("--微信支付jsapi 下单开始--");

            var payment = await _paymentsPublicAppService.GetCreateOrderPayments(input.PaymentId).ConfigureAwait(false);
            if (payment == null)
            {
                throw new BusinessException(message: "payment 配置信息不存在");
            }

            // A new client is built on each call; the payment record supplies the merchant
            // credentials and the notify URL used below.
            var client = this._wechatTenpayHttpClientFactoryAppService.Create(payment);

            // The payment's ClientId links both the application client, whose config holds the app
            // id, and the user's login record.
            var applicationClientId = payment.ClientId;
            var applicationClient = await _applicationClientsRepository
                .FirstOrDefaultAsync(x => x.Id == applicationClientId)
                .ConfigureAwait(false);

            if (applicationClient == null)
            {
                throw new BusinessException(code: "ApplicationClient");
            }

            // Config is a JSON string; if it deserializes to null, the order is refused rather
            // than sent without an app id.
            var applicationClientConfig = JsonHelper.Deserialize<ApplicationClientConfigDto>(applicationClient.Config);

            if (applicationClientConfig == null)
            {
                throw new BusinessException(code: "ApplicationClientConfig");
            }

            // Both the current user and this application client must match. The record's OpenId
            // becomes the payer, and if no record is found the order is aborted.
            var loginProvider = await _userLoginProvidersRepository
                .FirstOrDefaultAsync(x => x.UserId == CurrentUser.Id && x.ApplicationClientId == applicationClientId)
                .ConfigureAwait(false);

            if (loginProvider == null)
            {
                throw new BusinessException(code: "LoginProvider");
            }

            // Total is passed through unchanged from input.Amount, with the currency fixed to CNY.
            // OutTradeNumber is the caller's order number, and it comes back as OutTradeNumber in
            // the decrypted callback handled below.
            var request = new CreatePayTransactionJsapiRequest
            {
                OutTradeNumber = input.OrderNo,
                AppId = applicationClientConfig.PlatformAppId,
                Description = input.Description,
                NotifyUrl = payment.NotifyUrl,
                Amount = new CreatePayTransactionJsapiRequest.Types.Amount
                {
                    Total = input.Amount,
                    Currency = "CNY"
                },
                Payer = new CreatePayTransactionJsapiRequest.Types.Payer
                {
                    OpenId = loginProvider.OpenId
                }
            };

            var response = await client.ExecuteCreatePayTransactionJsapiAsync(request).ConfigureAwait(false);
            // Only a successful reply yields a result: its prepay id is signed together with the
            // platform app id into the returned parameters. On failure the status and error are
            // logged and null is returned without throwing.
            if (response.IsSuccessful())
            {
                _logger.LogInformation("JSAPI 下单成功（状态码：{0}）。", response.GetRawStatus());
                responseDto = client.GenerateParametersForJsapiPayRequest(appId: applicationClientConfig.PlatformAppId,
                    prepayId: response.PrepayId);
            }
            else
            {
                _logger.LogError("JSAPI 下单失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。",
                    response.GetRawStatus(), response.ErrorCode, response.ErrorMessage);
            }

            return responseDto;
        }
        catch (Exception e)
        {
            // Every exception, including the BusinessExceptions thrown above, is logged here and
            // rethrown unchanged.
            _logger.LogError(e, "微信支付 jsapi 下单出现异常");
            throw;
        }
    }

    /// <summary>
    /// Also not exposed remotely. Result = true and the decrypted transaction fields are set only
    /// for a correctly signed TRANSACTION.SUCCESS event. Every other non-throwing outcome returns
    /// the response constructed at the start, so callers should rely on Result.
    /// </summary>
    [RemoteService(isEnabled: false)]
    public virtual async Task<WechatPayNotifyTransactionValidDecryptResponseDto>
        TransactionValidAndDecryptMessageAsync(WechatPayNotifyValidDecryptRequestDto input)
    {
        var response = new WechatPayNotifyTransactionValidDecryptResponseDto();
        try
        {
            _logger.LogInformation("--成功回调通知验签开始--");
            PaymentDto? payment;
            // The multi-tenant filter is disabled only around the payment lookup, so the record is
            // found whatever the current tenant is. The using block restores the filter before the
            // client is built.
            using (_dataFilter.Disable<IMultiTenant>())
            {
                _logger.LogInformation("_dataFilter.Disable<IMultiTenant>()");
                payment = await _paymentsPublicAppService.GetCreateOrderPayments(input.PaymentId).ConfigureAwait(false);
                if (payment == null)
                {
                    throw new BusinessException(message: "payment 配置信息不存在");
                }

                _logger.LogInformation("payment:" + payment.MerchantId);
            }


            var client = this._wechatTenpayHttpClientFactoryAppService.Create(payment);

            _logger.LogInformation("client:" + payment.MerchantId);

            // The callback names its signing certificate by serial number. Because the manager is
            // shared per merchant, an entry loaded by an earlier callback is found here.
            var certificateEntry = client.PlatformCertificateManager.GetEntry(input.SerialNumber);
            // Refreshes when the certificate is unknown or expires within a day. Example: if it
            // expires at noon tomorrow, minus one day gives noon today, so any call after noon
            // today refreshes.
            if (certificateEntry == null || certificateEntry.Value.ExpireTime.DateTime.AddDays(-1) < DateTime.Now)
            {
                _logger.LogInformation("--成功回调刷新商品平台证书开始--");
                var queryRequest = new QueryCertificatesRequest();
                var queryCertificatesResponse = await client
                    .ExecuteQueryCertificatesAsync(request: queryRequest)
                    .ConfigureAwait(false);
                if (queryCertificatesResponse.IsSuccessful())
                {
                    // The certificate contents in the reply are encrypted and must be decrypted
                    // before CertificateEntry.Parse can read them.
                    queryCertificatesResponse =
                        client.DecryptResponseSensitiveProperty(queryCertificatesResponse);

                    foreach (var certificate in queryCertificatesResponse.CertificateList)
                    {
                        _logger.LogInformation("expireTime:{ExpireTimeDateTime}", certificate.ExpireTime.DateTime);
                        // Every returned certificate is added, not only the one named in the
                        // callback, so later callbacks signed with any of them skip this refresh.
                        client.PlatformCertificateManager.AddEntry(entry: CertificateEntry.Parse(
                            algorithm: "RSA",
                            certificate: certificate
                        ));
                    }

                    _logger.LogInformation("--刷新微信商户平台证书成功--");
                }
                else
                {
                    _logger.LogWarning("刷新微信商户平台证书失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。",
                        queryCertificatesResponse.GetRawStatus(),
                        queryCertificatesResponse.ErrorCode,
                        queryCertificatesResponse.ErrorMessage);
                    // Signature verification is skipped and the unset response is returned without
                    // throwing.
                    return response;
                }
            }

            // Verification uses the body, timestamp, nonce and signature exactly as received, so
            // input.Content must not be altered before this call.
            var valid = client.VerifyEventSignature(input.Timestamp,
                input.Nonce,
                input.Content,
                input.Signature,
                input.SerialNumber);
            if (valid == true)
            {
                _logger.LogInformation("--成功回调验签成功--");
                var callbackModel = client.DeserializeEvent(input.Content);
                // Only success events are decrypted; any other event type is logged and leaves the
                // response unset.
                if ("TRANSACTION.SUCCESS".Equals(callbackModel.EventType))
                {
                    _logger.LogInformation("--成功回调解密成功--");
                    // Decryption relies on the merchant V3 secret that the factory set on the
                    // client from the payment record.
                    var callbackResource = client.DecryptEventResource<TransactionResource>(callbackModel);
                    _logger.LogInformation("解密参数:" + JsonHelper.SerializeObject(callbackResource));

                    response = new WechatPayNotifyTransactionValidDecryptResponseDto
                    {
                        Result = true,
                        AppId = callbackResource.AppId,
                        OutTradeNumber = callbackResource.OutTradeNumber,
                        TransactionId = callbackResource.TransactionId,
                        TradeType = callbackResource.TradeType,
                        TradeState = callbackResource.TradeState,
                        TradeStateDescription = callbackResource.TradeStateDescription,
                        BankType = callbackResource.BankType,
                        Attachment = callbackResource.Attachment,
                        Amount = callbackResource.Amount,
                        Payer = callbackResource.Payer,
                        SuccessTime = callbackResource.SuccessTime,
                    };
                }
                else
                {
                    _logger.LogError("回调类型错误" + callbackModel.EventType);
                }
            }
            else
            {
                _logger.LogError("验签失败");
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "验签和解密支付成功回调数据遇到异常。");
            throw;
        }

        return response;

    }
}
