// Stand-in for SKIT.FlurlHttpClient.Wechat.TenpayV3 (not served here): the client, its options, its base response and event.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Models;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Settings;
using static SKIT.FlurlHttpClient.Wechat.TenpayV3.WechatTenpayUtility;

namespace SKIT.FlurlHttpClient.Wechat.TenpayV3;

public class WechatTenpayClientOptions
{
    public string Endpoint { get; set; } = "https://api.mch.weixin.qq.com/v3/";
    public string? MerchantId { get; set; }
    public string? MerchantV3Secret { get; set; }
    public string? MerchantCertificateSerialNumber { get; set; }
    public string? MerchantCertificatePrivateKey { get; set; }
    public ICertificateManager PlatformCertificateManager { get; set; } = new InMemoryCertificateManager();
    /// <summary>
    /// This stub never reads the option; in SKIT, true makes the client encrypt sensitive request
    /// fields with a platform certificate before sending.
    /// </summary>
    public bool AutoEncryptRequestSensitiveProperty { get; set; }
}

public class WechatTenpayClientBuilder(WechatTenpayClientOptions options)
{
    private HttpClient _httpClient = new();

    public static WechatTenpayClientBuilder Create(WechatTenpayClientOptions options) => new(options);

    /// <summary>
    /// This stub ignores disposeClient and never disposes the HttpClient; SKIT's client disposes it
    /// along with itself when the flag is true.
    /// </summary>
    public WechatTenpayClientBuilder UseHttpClient(HttpClient httpClient, bool disposeClient = true)
    {
        _httpClient = httpClient;
        return this;
    }

    public WechatTenpayClient Build() => new(options, _httpClient);
}

public class WechatTenpayClient(WechatTenpayClientOptions options, HttpClient httpClient)
{
    public ICertificateManager PlatformCertificateManager => options.PlatformCertificateManager;

    public Task<CreatePayTransactionJsapiResponse> ExecuteCreatePayTransactionJsapiAsync(CreatePayTransactionJsapiRequest request)
    {
        request.MerchantId ??= options.MerchantId;
        return SendAsync<CreatePayTransactionJsapiResponse>(HttpMethod.Post, "pay/transactions/jsapi", request);
    }

    public Task<QueryCertificatesResponse> ExecuteQueryCertificatesAsync(QueryCertificatesRequest request) =>
        SendAsync<QueryCertificatesResponse>(HttpMethod.Get, "certificates", null);

    public Task<CreateRefundDomesticRefundResponse> ExecuteCreateRefundDomesticRefundAsync(CreateRefundDomesticRefundRequest request) =>
        SendAsync<CreateRefundDomesticRefundResponse>(HttpMethod.Post, "refund/domestic/refunds", request);

    public Task<GetRefundDomesticRefundByOutRefundNumberResponse> ExecuteGetRefundDomesticRefundByOutRefundNumberAsync(GetRefundDomesticRefundByOutRefundNumberRequest request) =>
        SendAsync<GetRefundDomesticRefundByOutRefundNumberResponse>(HttpMethod.Get, "refund/domestic/refunds/" + Uri.EscapeDataString(request.OutRefundNumber ?? ""), null);

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body) where T : WechatTenpayResponse, new()
    {
        // This stub sends no Authorization header, whereas SKIT signs every request with the
        // merchant private key in a WECHATPAY2-SHA256-RSA2048 header.
        using var request = new HttpRequestMessage(method, options.Endpoint.TrimEnd('/') + "/" + path);
        if (body != null)
            request.Content = new StringContent(JsonSerializer.Serialize(body, body.GetType(), Json), Encoding.UTF8, "application/json");
        using var response = await httpClient.SendAsync(request).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        var result = (text.Length > 0 ? JsonSerializer.Deserialize<T>(text, Json) : null) ?? new T();
        result.RawStatus = (int)response.StatusCode;
        return result;
    }

    public IDictionary<string, string> GenerateParametersForJsapiPayRequest(string appId, string prepayId)
    {
        using var key = RSA.Create();
        key.ImportFromPem(options.MerchantCertificatePrivateKey);
        var (timeStamp, nonceStr, package) = (DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), NewNonce(), "prepay_id=" + prepayId);
        return new Dictionary<string, string>
        {
            ["appId"] = appId,
            ["timeStamp"] = timeStamp,
            ["nonceStr"] = nonceStr,
            ["package"] = package,
            ["signType"] = "RSA",
            ["paySign"] = Sign(key, appId, timeStamp, nonceStr, package)
        };
    }

    public QueryCertificatesResponse DecryptResponseSensitiveProperty(QueryCertificatesResponse response)
    {
        foreach (var certificate in response.CertificateList)
            certificate.EncryptCertificate!.CipherText = Decrypt(certificate.EncryptCertificate);
        return response;
    }

    public bool VerifyEventSignature(string timestamp, string nonce, string body, string signature, string serialNumber)
    {
        if (PlatformCertificateManager.GetEntry(serialNumber) is not { } entry)
            return false;
        using var certificate = X509Certificate2.CreateFromPem(entry.Certificate);
        using var key = certificate.GetRSAPublicKey()!;
        return key.VerifyData(Message(timestamp, nonce, body), Convert.FromBase64String(signature),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    public WechatTenpayEvent DeserializeEvent(string body) => JsonSerializer.Deserialize<WechatTenpayEvent>(body, Json)!;

    public T DecryptEventResource<T>(WechatTenpayEvent webhookEvent) =>
        JsonSerializer.Deserialize<T>(Decrypt(webhookEvent.Resource!), Json)!;

    private string Decrypt(WechatTenpayEvent.Types.Resource resource) =>
        AesGcm(options.MerchantV3Secret!, resource.Nonce!, resource.AssociatedData!, resource.CipherText!, encrypt: false);
}

// JSON, AEAD_AES_256_GCM and RSA-SHA256 as WeChat Pay v3 uses them; the server stand-in shares them.
internal static class WechatTenpayUtility
{
    internal static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    internal static string NewNonce() => Guid.NewGuid().ToString("N")[..12];

    internal static byte[] Message(params string[] lines) => Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => line + "\n")));

    internal static string Sign(RSA key, params string[] lines) =>
        Convert.ToBase64String(key.SignData(Message(lines), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

    // Encrypts text to base64 (ciphertext followed by its 16-byte tag), or decrypts such base64 back to text.
    internal static string AesGcm(string key, string nonce, string associatedData, string text, bool encrypt)
    {
        using var aes = new System.Security.Cryptography.AesGcm(Encoding.UTF8.GetBytes(key), 16);
        var input = encrypt ? Encoding.UTF8.GetBytes(text) : Convert.FromBase64String(text);
        var length = encrypt ? input.Length : input.Length - 16;
        var output = new byte[encrypt ? length + 16 : length];
        var (nonceBytes, data) = (Encoding.UTF8.GetBytes(nonce), Encoding.UTF8.GetBytes(associatedData));
        if (encrypt)
            aes.Encrypt(nonceBytes, input, output.AsSpan(0, length), output.AsSpan(length), data);
        else
            aes.Decrypt(nonceBytes, input.AsSpan(0, length), input.AsSpan(length), output, data);
        return encrypt ? Convert.ToBase64String(output) : Encoding.UTF8.GetString(output);
    }
}

public class WechatTenpayResponse
{
    internal int RawStatus;

    [JsonPropertyName("code")]
    public string? ErrorCode { get; set; }

    [JsonPropertyName("message")]
    public string? ErrorMessage { get; set; }

    public int GetRawStatus() => RawStatus;

    public bool IsSuccessful() => RawStatus is >= 200 and < 300 && ErrorCode == null;
}

public class WechatTenpayEvent
{
    public string? EventType { get; set; }
    public Types.Resource? Resource { get; set; }

    public static class Types
    {
        public class Resource
        {
            public string? Nonce { get; set; }
            public string? AssociatedData { get; set; }
            public string? CipherText { get; set; }
        }
    }
}
