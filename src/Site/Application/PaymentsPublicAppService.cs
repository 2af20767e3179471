/*
 * Reads a Payments row by id and copies its settings into a PaymentDto, giving null when no row
 * has that id.
 */
using QuaviNia.XTime.Site.Application.Public.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Site.Application;

public interface IPaymentsPublicAppService : IApplicationService
{
    Task<PaymentDto?> GetCreateOrderPayments(Guid paymentId);
}

public class PaymentsPublicAppService : ApplicationService, IPaymentsPublicAppService
{
    private readonly IPaymentsRepository _paymentsRepository;

    public PaymentsPublicAppService(IPaymentsRepository paymentsRepository)
    {
        _paymentsRepository = paymentsRepository;
    }

    public async Task<PaymentDto?> GetCreateOrderPayments(Guid paymentId)
    {
        // The in-memory repository scans rows in insertion order, so a duplicated id returns the
        // first row inserted.
        var payment = await _paymentsRepository.FirstOrDefaultAsync(x => x.Id == paymentId).ConfigureAwait(false);
        // PaymentDto has no Id field, so callers must keep the paymentId they passed.
        return payment == null ? null : new PaymentDto
        {
            MerchantId = payment.MerchantId,
            Secret = payment.Secret,
            CertificateSerialNumber = payment.CertificateSerialNumber,
            CertificatePrivateKey = payment.CertificatePrivateKey,
            NotifyUrl = payment.NotifyUrl,
            ClientId = payment.ClientId
        };
    }
}
