// Stand-in for the WeChat Pay API v3 server (not reachable here): an HttpMessageHandler for one merchant, which a host plugs into its default HttpClient.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using SKIT.FlurlHttpClient.Wechat.TenpayV3;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Events;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Models;
using static SKIT.FlurlHttpClient.Wechat.TenpayV3.WechatTenpayUtility;

namespace WechatPayStandIn;

public class WechatPayServer : HttpMessageHandler
{
    private readonly RSA _key = RSA.Create(2048);
    private readonly X509Certificate2 _certificate;
    private readonly Dictionary<string, CreatePayTransactionJsapiRequest> _orders = new();
    private readonly HashSet<string> _paid = new();
    private readonly Dictionary<string, CreateRefundDomesticRefundResponse> _refunds = new();

    public WechatPayServer(string merchantId, string apiV3Key)
    {
        (MerchantId, ApiV3Key) = (merchantId, apiV3Key);
        _certificate = new CertificateRequest("CN=" + merchantId, _key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
    }

    public string MerchantId { get; }
    public string ApiV3Key { get; }

    /// <summary>
    /// This stub checks no Authorization header, while WeChat Pay rejects a request without a valid
    /// merchant signature with 401.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var path = request.RequestUri!.AbsolutePath.Split("/v3/")[1];
        var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        lock (_orders)
            return Answer(request.Method == HttpMethod.Post, path, body);
    }

    private HttpResponseMessage Answer(bool post, string path, string body)
    {
        if (post && path == "pay/transactions/jsapi")
        {
            var order = JsonSerializer.Deserialize<CreatePayTransactionJsapiRequest>(body, Json)!;
            if (string.IsNullOrEmpty(order.Description) || order.Amount.Total <= 0)
                return Error(HttpStatusCode.BadRequest, "PARAM_ERROR");
            // Here a reused order number overwrites the stored order, while WeChat Pay rejects a
            // reused number sent with different parameters.
            _orders[order.OutTradeNumber!] = order;
            return Reply(new CreatePayTransactionJsapiResponse { PrepayId = "wx" + NewNonce() });
        }
        if (path == "certificates")
            return Reply(new QueryCertificatesResponse
            {
                CertificateList =
                [
                    new()
                    {
                        SerialNumber = _certificate.SerialNumber, ExpireTime = _certificate.NotAfter,
                        EncryptCertificate = Seal<QueryCertificatesResponse.Types.EncryptCertificate>("certificate", _certificate.ExportCertificatePem())
                    }
                ]
            });
        if (post && path == "refund/domestic/refunds")
        {
            var refund = JsonSerializer.Deserialize<CreateRefundDomesticRefundRequest>(body, Json)!;
            if (!_paid.Contains(refund.OutTradeNumber ?? ""))
                return Error(HttpStatusCode.NotFound, "RESOURCE_NOT_EXISTS");
            var total = _orders[refund.OutTradeNumber!].Amount.Total;
            var refunded = _refunds.Values.Where(kept => kept.OutTradeNumber == refund.OutTradeNumber).Sum(kept => kept.Amount!.Refund);
            if (refund.Amount.Refund <= 0 || refunded + refund.Amount.Refund > total)
                return Error(HttpStatusCode.BadRequest, "INVALID_REQUEST");
            // The status is always SUCCESS here; WeChat Pay usually answers PROCESSING and settles
            // the refund later.
            return Reply(_refunds[refund.OutRefundNumber!] = new CreateRefundDomesticRefundResponse
            {
                RefundId = "50" + NewNonce(), OutRefundNumber = refund.OutRefundNumber, OutTradeNumber = refund.OutTradeNumber, Status = "SUCCESS",
                Amount = new() { Total = total, Refund = refund.Amount.Refund, Currency = "CNY" }
            });
        }
        return !post && path.StartsWith("refund/domestic/refunds/") && _refunds.TryGetValue(Uri.UnescapeDataString(path[24..]), out var found)
            ? Reply(found)
            : Error(HttpStatusCode.NotFound, "RESOURCE_NOT_EXISTS");
    }

    // Pays the order as its payer would, and returns the notification that WeChat Pay posts to the order's notify URL.
    public (string Timestamp, string Nonce, string Body, string Signature, string SerialNumber) Pay(string orderNo)
    {
        lock (_orders)
        {
            var order = _orders[orderNo];
            _paid.Add(orderNo);
            var transaction = new TransactionResource
            {
                AppId = order.AppId, OutTradeNumber = orderNo, TransactionId = "42" + NewNonce(), TradeType = "JSAPI", TradeState = "SUCCESS",
                SuccessTime = DateTimeOffset.Now, Amount = new() { Total = order.Amount.Total, Currency = "CNY" }, Payer = new() { OpenId = order.Payer.OpenId }
            };
            var body = JsonSerializer.Serialize(new WechatTenpayEvent
            {
                EventType = "TRANSACTION.SUCCESS", Resource = Seal<WechatTenpayEvent.Types.Resource>("transaction", JsonSerializer.Serialize(transaction, Json))
            }, Json);
            var (timestamp, nonce) = (DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), NewNonce());
            return (timestamp, nonce, body, Sign(_key, timestamp, nonce, body), _certificate.SerialNumber);
        }
    }

    // AEAD_AES_256_GCM with the APIv3 key.
    private T Seal<T>(string associatedData, string text) where T : WechatTenpayEvent.Types.Resource, new()
    {
        var nonce = NewNonce();
        return new T { Nonce = nonce, AssociatedData = associatedData, CipherText = AesGcm(ApiV3Key, nonce, associatedData, text, encrypt: true) };
    }

    /// <summary>
    /// This stub adds no Wechatpay-Signature, Wechatpay-Timestamp, Wechatpay-Nonce or
    /// Wechatpay-Serial headers, which WeChat Pay puts on its responses.
    /// </summary>
    private static HttpResponseMessage Reply(object answer, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(JsonSerializer.Serialize(answer, answer.GetType(), Json), Encoding.UTF8, "application/json") };

    private static HttpResponseMessage Error(HttpStatusCode status, string code) =>
        Reply(new WechatTenpayResponse { ErrorCode = code, ErrorMessage = code }, status);
}
