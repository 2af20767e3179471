/*
 * Issues domestic refunds and queries them by refund number for a stored payment configuration.
 * Each method loads the payment by PaymentId and throws a BusinessException if it is missing. It
 * then builds a client through the same factory used for ordering and returns the SDK response as
 * received. Neither method inspects that response for success, so callers have to check it.
 */
using Microsoft.Extensions.Logging;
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
using QuaviNia.XTime.Wechat.Tenpay.Tenpay.Admin.Dto;

namespace QuaviNia.XTime.Wechat.Tenpay.Tenpay;

public class PayAdminAppService : TenpayAppService, IPayAdminAppService
{
    private readonly IWechatTenpayHttpClientFactoryAppService _wechatTenpayHttpClientFactoryAppService;
    private readonly IApplicationClientsRepository _applicationClientsRepository;
    private readonly ILogger<PayAppService> _logger;
    private readonly IPaymentsPublicAppService _paymentsPublicAppService;
    private readonly IUserLoginProvidersRepository _userLoginProvidersRepository;
    private readonly IDataFilter _dataFilter;

    public PayAdminAppService(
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
    /// Total and Refund are passed through unchanged, with the currency fixed to CNY.
    /// OutRefundNumber is the key GetRefundByRefundNo later uses to find this refund. The notify
    /// URL comes from the input, not from the payment record as it does in ordering.
    /// </summary>
    public async Task<CreateRefundDomesticRefundResponse?> CreateRefunds(RefundOrderRequestDto input)
    {
        
        var payment = await _paymentsPublicAppService.GetCreateOrderPayments(input.PaymentId).ConfigureAwait(false);
        if (payment == null)
        {
            throw new BusinessException(message: "payment 配置信息不存在");
        }

        var client = this._wechatTenpayHttpClientFactoryAppService.Create(payment);

        var request = new CreateRefundDomesticRefundRequest
        {
            OutTradeNumber = input.OutTradeNumber,
            TransactionId = input.TransactionId,
            OutRefundNumber = input.OutRefundNumber,
            Reason = input.Reason,
            NotifyUrl = input.NotifyUrl,
            Amount = new CreateRefundDomesticRefundRequest.Types.Amount
            {
                Total = input.Total,
                Refund = input.Refund,
                Currency = "CNY"
            }
        };

        // Exceptions from the SDK call propagate here without being logged, unlike in the ordering
        // service.
        return await client.ExecuteCreateRefundDomesticRefundAsync(request).ConfigureAwait(false);
    }

    /// <summary>
    /// The query must use the same payment configuration the refund was created with, because the
    /// client's merchant id and keys come from it.
    /// </summary>
    public async Task<GetRefundDomesticRefundByOutRefundNumberResponse?> GetRefundByRefundNo(
        GetRefundOrderByRefundNoRequestDto input)
    {
        var payment =
            await _paymentsPublicAppService.GetCreateOrderPayments(input.PaymentId).ConfigureAwait(false);
      
        if (payment == null)
        {
            throw new BusinessException(message: "payment 配置信息不存在");
        }

        var client = this._wechatTenpayHttpClientFactoryAppService.Create(payment);
        var request = new GetRefundDomesticRefundByOutRefundNumberRequest
        {
            OutRefundNumber = input.OutRefundNumber,
        };

        return await client.ExecuteGetRefundDomesticRefundByOutRefundNumberAsync(request)
            .ConfigureAwait(false);
    }
}
