/*
 * Payment settings without the row Id, filled field by field by PaymentsPublicAppService.
 */
namespace QuaviNia.XTime.Site.Application.Public.Dtos;

public class PaymentDto
{
    public string? MerchantId { get; set; }
    public string? Secret { get; set; }
    public string? CertificateSerialNumber { get; set; }
    public string? CertificatePrivateKey { get; set; }
    public string? NotifyUrl { get; set; }
    public Guid ClientId { get; set; }
}
