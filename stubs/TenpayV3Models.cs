// Stand-in for SKIT.FlurlHttpClient.Wechat.TenpayV3 (not served here): the request and response models that the module uses.

namespace SKIT.FlurlHttpClient.Wechat.TenpayV3.Models;

public class CreatePayTransactionJsapiRequest
{
    /// <summary>
    /// Holds only the fields this module sets; SKIT's request also has expire time, attach, goods
    /// tag, detail, scene and settle info.
    /// </summary>
    public string? MerchantId { get; set; }
    public string? AppId { get; set; }
    public string? OutTradeNumber { get; set; }
    public string? Description { get; set; }
    public string? NotifyUrl { get; set; }
    public Types.Amount Amount { get; set; } = new();
    public Types.Payer Payer { get; set; } = new();

    public static class Types
    {
        public class Amount
        {
            public int Total { get; set; }
            public string? Currency { get; set; }
        }

        public class Payer
        {
            public string? OpenId { get; set; }
        }
    }
}

public class CreatePayTransactionJsapiResponse : WechatTenpayResponse
{
    public string? PrepayId { get; set; }
}

public class QueryCertificatesRequest { }

public class QueryCertificatesResponse : WechatTenpayResponse
{
    public Types.Certificate[] CertificateList { get; set; } = [];

    public static class Types
    {
        public class Certificate
        {
            public string? SerialNumber { get; set; }
            public DateTimeOffset ExpireTime { get; set; }
            public EncryptCertificate? EncryptCertificate { get; set; }
        }

        public class EncryptCertificate : WechatTenpayEvent.Types.Resource { }
    }
}

public class CreateRefundDomesticRefundRequest
{
    public string? TransactionId { get; set; }
    public string? OutTradeNumber { get; set; }
    public string? OutRefundNumber { get; set; }
    public string? Reason { get; set; }
    public string? NotifyUrl { get; set; }
    public Types.Amount Amount { get; set; } = new();

    public static class Types
    {
        public class Amount
        {
            public int Total { get; set; }
            public int Refund { get; set; }
            public string? Currency { get; set; }
        }
    }
}

public class CreateRefundDomesticRefundResponse : WechatTenpayResponse
{
    public string? RefundId { get; set; }
    public string? OutRefundNumber { get; set; }
    public string? OutTradeNumber { get; set; }
    public string? Status { get; set; }
    public CreateRefundDomesticRefundRequest.Types.Amount? Amount { get; set; }
}

public class GetRefundDomesticRefundByOutRefundNumberRequest
{
    public string? OutRefundNumber { get; set; }
}

public class GetRefundDomesticRefundByOutRefundNumberResponse : CreateRefundDomesticRefundResponse { }
