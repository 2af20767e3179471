/*
 * Links a user to an OpenId under one application client. The example seeds one row joining the
 * signed-in user to the payment's client.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.User;

public class UserLoginProviders : Entity<Guid>
{
    public Guid UserId { get; set; }
    public Guid ApplicationClientId { get; set; }
    public string? OpenId { get; set; }
}

public interface IUserLoginProvidersRepository : IRepository<UserLoginProviders, Guid> { }

public class UserLoginProvidersRepository : InMemoryRepository<UserLoginProviders, Guid>, IUserLoginProvidersRepository, ISingletonDependency { }
