/*
 * Hosts the Tenpay application module in ABP with outgoing HTTP answered in-process by
 * WechatPayServer. It seeds one payment configuration, one application client and one user login.
 * It then reads commands from standard input until end of input and prints each result as one JSON
 * line. The constructor must initialize the application before seeding, and Main signs the seeded
 * user in before the first command. Every command targets the same PaymentId.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Application.App.Dtos;
using QuaviNia.XTime.Site.User;
using QuaviNia.XTime.Wechat.Tenpay.Dto;
using QuaviNia.XTime.Wechat.Tenpay.Tenpay.Admin.Dto;
using Volo.Abp;
using Volo.Abp.Modularity;
using WechatPayStandIn;

namespace QuaviNia.XTime.Wechat.Tenpay.Example;

// The host: loads the module and sends the default HttpClient to the WeChat Pay server stand-in.
[DependsOn(typeof(TenpayApplicationModule))]
public class TenpayExampleModule : AbpModule
{
    /// <summary>
    /// The handler factory returns the container's singleton, so every client built under the
    /// default name reaches one server instance. Orders, payments and refunds recorded by one
    /// command are therefore visible to later commands and to ExampleHost.Server.
    /// </summary>
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // The key's UTF-8 bytes become an AES-GCM key, so its length must be 16, 24 or 32 bytes;
        // this one is 32. The server seals certificates and notifications with it, and the seeded
        // payment stores it as Secret.
        context.Services.AddSingleton(new WechatPayServer("1900000109", "ExampleApiV3Key0123456789abcdefg"));
        context.Services.AddHttpClient(Options.DefaultName)
            .ConfigurePrimaryHttpMessageHandler(provider => provider.GetRequiredService<WechatPayServer>());
    }
}

public sealed class ExampleHost : IDisposable
{
    public readonly IAbpApplicationWithInternalServiceProvider Application = AbpApplicationFactory.Create<TenpayExampleModule>();
    public readonly RSA MerchantKey = RSA.Create(2048);
    public readonly Guid PaymentId = Guid.NewGuid(), UserId = Guid.NewGuid();

    public ExampleHost()
    {
        // ServiceProvider, which Get reads, exists only after Initialize, so the seeding below
        // must follow this call.
        Application.Initialize();
        // One client id ties the three rows together: the payment's ClientId, the client row's Id
        // and the login's ApplicationClientId.
        var clientId = Guid.NewGuid();
        // Blocking here does not stall, because the in-memory InsertAsync returns tasks that are
        // already completed.
        Task.WaitAll(
            Get<IPaymentsRepository>().InsertAsync(new Payments
            {
                Id = PaymentId, MerchantId = Server.MerchantId, Secret = Server.ApiV3Key, ClientId = clientId,
                CertificateSerialNumber = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)),
                CertificatePrivateKey = MerchantKey.ExportPkcs8PrivateKeyPem(), NotifyUrl = "https://localhost/tenpay/notify"
            }),
            Get<IApplicationClientsRepository>().InsertAsync(new ApplicationClients
            {
                Id = clientId, Config = JsonHelper.SerializeObject(new ApplicationClientConfigDto { PlatformAppId = "wx8888888888888888" })
            }),
            Get<IUserLoginProvidersRepository>().InsertAsync(new UserLoginProviders
            {
                Id = Guid.NewGuid(), UserId = UserId, ApplicationClientId = clientId, OpenId = "o-openid-of-the-user"
            }));
    }

    public WechatPayServer Server => Get<WechatPayServer>();

    public T Get<T>() where T : notnull => Application.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// CurrentUser.Id reads this NameIdentifier claim back as a Guid. Main sets it once, before the
    /// first command.
    /// </summary>
    public static void SignIn(Guid userId) =>
        Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, userId.ToString())]));

    /// <summary>
    /// Throws KeyNotFoundException when the order number was never created on the server, and Main
    /// prints that message.
    /// </summary>
    public WechatPayNotifyValidDecryptRequestDto Pay(string orderNo)
    {
        var (timestamp, nonce, body, signature, serialNumber) = Server.Pay(orderNo);
        return new() { PaymentId = PaymentId, Timestamp = timestamp, Nonce = nonce, Content = body, Signature = signature, SerialNumber = serialNumber };
    }

    /// <summary>
    /// Words are split on single spaces, and the trailing words of order and refund are rejoined as
    /// text. For example, "order A1 100 two cups" gives OrderNo A1, Amount 100 and Description "two
    /// cups", while "order A1 100" gives an empty description. A missing word or a non-numeric
    /// amount throws.
    /// </summary>
    public async Task<object?> RunAsync(string line)
    {
        var words = line.Split(' ');
        return words[0] switch
        {
            "order" => await Get<IPayAppService>().CreateOrderByJsapiAsync(new CreateTenPayOrderRequestDto
                { PaymentId = PaymentId, OrderNo = words[1], Amount = int.Parse(words[2]), Description = string.Join(' ', words[3..]) }),
            "pay" => await Get<IPayAppService>().TransactionValidAndDecryptMessageAsync(Pay(words[1])),
            "refund" => await Get<IPayAdminAppService>().CreateRefunds(new RefundOrderRequestDto
            {
                PaymentId = PaymentId, OutTradeNumber = words[1], OutRefundNumber = words[2],
                Total = int.Parse(words[3]), Refund = int.Parse(words[4]), Reason = string.Join(' ', words[5..])
            }),
            "refund-query" => await Get<IPayAdminAppService>().GetRefundByRefundNo(new GetRefundOrderByRefundNoRequestDto
                { PaymentId = PaymentId, OutRefundNumber = words[1] }),
            "cert" => Get<IWechatTenpayCertificateValueFactoryAppService>().Create(words[1], Convert.ToBase64String(File.ReadAllBytes(words[2])), words[3]),
            _ => throw new ArgumentException("unknown command: " + words[0])
        };
    }

    public void Dispose() => Application.Dispose();

    public static async Task Main()
    {
        using var host = new ExampleHost();
        SignIn(host.UserId);
        while (Console.ReadLine() is { } line)
        {
            object? result;
            try
            {
                result = await host.RunAsync(line);
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            // Relaxed escaping leaves non-ASCII text such as Chinese descriptions unescaped.
            // Default options keep PascalCase names and write only public properties, so RawStatus
            // never appears.
            Console.WriteLine(JsonSerializer.Serialize(result, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }
}
