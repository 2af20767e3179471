/*
 * Request and response shapes of the pay service: order creation, the parts of a signed payment
 * notification, the decrypted transaction it yields, and a private key with its certificate serial
 * number.
 */
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Events;

namespace QuaviNia.XTime.Wechat.Tenpay.Dto;

public class CreateTenPayOrderRequestDto
{
    public Guid PaymentId { get; set; }
    public string? OrderNo { get; set; }
    public string? Description { get; set; }
    public int Amount { get; set; }
}

public class WechatPayNotifyValidDecryptRequestDto
{
    public Guid PaymentId { get; set; }
    public string SerialNumber { get; set; } = "";
    public string Timestamp { get; set; } = "";
    public string Nonce { get; set; } = "";
    /// <summary>
    /// Must be the notification body exactly as it was signed, because the signature covers
    /// timestamp, nonce and body, each followed by a newline.
    /// </summary>
    public string Content { get; set; } = "";
    public string Signature { get; set; } = "";
}

public class WechatPayNotifyTransactionValidDecryptResponseDto
{
    public bool Result { get; set; }
    public string? AppId { get; set; }
    public string? OutTradeNumber { get; set; }
    public string? TransactionId { get; set; }
    public string? TradeType { get; set; }
    public string? TradeState { get; set; }
    public string? TradeStateDescription { get; set; }
    public string? BankType { get; set; }
    public string? Attachment { get; set; }
    public TransactionResource.Types.Amount? Amount { get; set; }
    public TransactionResource.Types.Payer? Payer { get; set; }
    public DateTimeOffset? SuccessTime { get; set; }
}

public class CertificatePrivateKeyAndSerialNumberDto
{
    public string? PrivateKey { get; set; }
    public string? SerialNumber { get; set; }
}
