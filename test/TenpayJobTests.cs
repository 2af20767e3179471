/*
 * Drives the example host's WeChat Pay flow: JSAPI ordering and the signed pay parameters it
 * returns, checking and decrypting a payment notification, refunding and refund lookup, and
 * reading a merchant PKCS#12 certificate. Orders go through OrderAsync, which sets a fixed amount
 * of 100. All tests share one host through the class fixture, and each uses its own order numbers,
 * J1 to J3.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using QuaviNia.XTime.Wechat.Tenpay.Dto;
using QuaviNia.XTime.Wechat.Tenpay.Example;
using QuaviNia.XTime.Wechat.Tenpay.Tenpay.Admin.Dto;
using Volo.Abp;
using Xunit;

namespace QuaviNia.XTime.Wechat.Tenpay.Tests;

// Every test runs on the example host: the module loaded by ABP, seeded, its HttpClient on the WeChat Pay server stand-in.
public class TenpayJobTests : IClassFixture<ExampleHost>
{
    private readonly ExampleHost _host;

    public TenpayJobTests(ExampleHost host)
    {
        _host = host;
        // xUnit builds a new instance for each test, so every test starts signed in as the host
        // user, even after the first test switches to a random user.
        ExampleHost.SignIn(host.UserId);
    }

    /// <summary>
    /// With no paymentId given, the host's own payment is used.
    /// </summary>
    private Task<IDictionary<string, string>?> OrderAsync(string orderNo, string description = "Coffee", Guid? paymentId = null) =>
        _host.Get<IPayAppService>().CreateOrderByJsapiAsync(new CreateTenPayOrderRequestDto
            { PaymentId = paymentId ?? _host.PaymentId, OrderNo = orderNo, Amount = 100, Description = description });

    [Fact]
    public async Task JsapiOrderGivesPayParametersSignedWithTheMerchantKey()
    {
        var pay = (await OrderAsync("J1"))!;
        Assert.Equal("wx8888888888888888", pay["appId"]);
        Assert.StartsWith("prepay_id=wx", pay["package"]);
        // The message is appId, timeStamp, nonceStr and package, each followed by a newline. A
        // check against the merchant key with SHA-256 and PKCS#1 v1.5 shows that paySign was made
        // with that key.
        var message = Encoding.UTF8.GetBytes($"{pay["appId"]}\n{pay["timeStamp"]}\n{pay["nonceStr"]}\n{pay["package"]}\n");
        Assert.True(_host.MerchantKey.VerifyData(message, Convert.FromBase64String(pay["paySign"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        // An empty description gives null rather than an exception. An unknown payment id, or a
        // user other than the host user, raises BusinessException.
        Assert.Null(await OrderAsync("J1-refused", description: ""));
        await Assert.ThrowsAsync<BusinessException>(() => OrderAsync("J1-unknown-payment", paymentId: Guid.NewGuid()));
        ExampleHost.SignIn(Guid.NewGuid());
        await Assert.ThrowsAsync<BusinessException>(() => OrderAsync("J1-no-login"));
    }

    [Fact]
    public async Task NotificationIsVerifiedAndDecryptedWithThePlatformCertificateKeptForTheMerchant()
    {
        await OrderAsync("J2");
        var notification = _host.Pay("J2");
        var paid = await _host.Get<IPayAppService>().TransactionValidAndDecryptMessageAsync(notification);
        Assert.True(paid.Result);
        Assert.Equal("J2", paid.OutTradeNumber);
        Assert.Equal(100, paid.Amount!.Total);
        Assert.Equal("o-openid-of-the-user", paid.Payer!.OpenId);
        var store = _host.Get<IWechatTenpayCertificateManagerFactoryAppService>().Create(_host.Server.MerchantId);
        // Once the notification is checked, the platform certificate is kept in the merchant's
        // store under the notification's serial number.
        Assert.NotNull(store.GetEntry(notification.SerialNumber));

        // One extra space in Content makes the signature check fail, and this shows as Result
        // false, not as an exception.
        notification.Content += " ";
        Assert.False((await _host.Get<IPayAppService>().TransactionValidAndDecryptMessageAsync(notification)).Result);
    }

    [Fact]
    public async Task RefundIsCreatedAndFoundByItsNumber()
    {
        await OrderAsync("J3");
        // The order is marked paid on the server alone. No notification is built.
        _host.Server.Pay("J3");
        var admin = _host.Get<IPayAdminAppService>();
        RefundOrderRequestDto Refund(string refundNo, int amount) =>
            new() { PaymentId = _host.PaymentId, OutTradeNumber = "J3", OutRefundNumber = refundNo, Total = 100, Refund = amount, Reason = "cold" };
        GetRefundOrderByRefundNoRequestDto Query(string refundNo) => new() { PaymentId = _host.PaymentId, OutRefundNumber = refundNo };

        var refund = (await admin.CreateRefunds(Refund("J3-R1", 60)))!;
        Assert.True(refund.IsSuccessful());
        var found = (await admin.GetRefundByRefundNo(Query("J3-R1")))!;
        Assert.Equal(refund.RefundId, found.RefundId);
        Assert.Equal(60, found.Amount!.Refund);

        // 60 is already refunded, so 50 more would make 110 against a total of 100. The refusal
        // leaves no record, so looking up J3-R2 gives RESOURCE_NOT_EXISTS.
        Assert.Equal("INVALID_REQUEST", (await admin.CreateRefunds(Refund("J3-R2", 50)))!.ErrorCode);
        Assert.Equal("RESOURCE_NOT_EXISTS", (await admin.GetRefundByRefundNo(Query("J3-R2")))!.ErrorCode);
    }

    [Fact]
    public void MerchantCertificateGivesItsPrivateKeyAndSerialNumber()
    {
        using var certificate = new CertificateRequest("CN=1900000109", _host.MerchantKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(1));
        // The export password is the same string that Create receives as its third argument.
        var pkcs12 = Convert.ToBase64String(certificate.Export(X509ContentType.Pkcs12, "1900000109"));
        var factory = _host.Get<IWechatTenpayCertificateValueFactoryAppService>();

        var value = factory.Create("wx-j5", pkcs12, "1900000109");
        Assert.Equal(certificate.SerialNumber, value.SerialNumber);
        Assert.Equal(_host.MerchantKey.ExportPkcs8PrivateKeyPem(), value.PrivateKey);

        // A wrong password makes Create throw BusinessException.
        Assert.Throws<BusinessException>(() => factory.Create("wx-j5-wrong", pkcs12, "wrong"));
    }
}
