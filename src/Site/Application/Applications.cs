/*
 * Entities for applications, their clients and merchant payment settings, each kept in an
 * in-memory repository. A Payments row points to its ApplicationClients row through ClientId.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Application;

public class Applications : Entity<Guid> { }

public class ApplicationClients : Entity<Guid>
{
    // JSON of ApplicationClientConfigDto
    public string Config { get; set; } = "";
}

public class Payments : Entity<Guid>
{
    public string? MerchantId { get; set; }
    /// <summary>
    /// In the example this holds the APIv3 key that the server uses to seal notifications.
    /// </summary>
    public string? Secret { get; set; }
    public string? CertificateSerialNumber { get; set; }
    public string? CertificatePrivateKey { get; set; }
    public string? NotifyUrl { get; set; }
    public Guid ClientId { get; set; }
}

public interface IApplicationsRepository : IRepository<Applications, Guid> { }

public interface IApplicationClientsRepository : IRepository<ApplicationClients, Guid> { }

public interface IPaymentsRepository : IRepository<Payments, Guid> { }

public class ApplicationsRepository : InMemoryRepository<Applications, Guid>, IApplicationsRepository, ISingletonDependency { }

public class ApplicationClientsRepository : InMemoryRepository<ApplicationClients, Guid>, IApplicationClientsRepository, ISingletonDependency { }

public class PaymentsRepository : InMemoryRepository<Payments, Guid>, IPaymentsRepository, ISingletonDependency { }
