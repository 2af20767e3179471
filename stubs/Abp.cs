// Stand-in for the ABP packages not served here: Volo.Abp.Ddd.Application, .Ddd.Domain, .AutoMapper, .Data, .MultiTenancy.
using System.Reflection;
using System.Security.Claims;
using AutoMapper;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule { }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService { }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        protected Type? LocalizationResource { get; set; }
        protected Type? ObjectMapperContext { get; set; }
        protected CurrentUser CurrentUser { get; } = new();
    }

    public class CurrentUser
    {
        public Guid? Id => Guid.TryParse((Thread.CurrentPrincipal as ClaimsPrincipal)?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperModule : AbpModule { }

    public class AbpAutoMapperOptions
    {
        public List<Assembly> Assemblies { get; } = new();

        /// <summary>
        /// This stub ignores validate; ABP's AddMaps also puts the assembly's profiles under
        /// configuration validation when it is true.
        /// </summary>
        public void AddMaps<TModule>(bool validate = false) => Assemblies.Add(typeof(TModule).Assembly);
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutoMapperServiceCollectionExtensions
    {
        /// <summary>
        /// Registers one IMapper built from AbpAutoMapperOptions.Assemblies, whereas ABP's method
        /// registers an IObjectMapper for TContext.
        /// </summary>
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
            services.AddSingleton<IMapper>(provider => new MapperConfiguration(configuration =>
                configuration.AddMaps(provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value.Assemblies)).CreateMapper());
    }
}

namespace Volo.Abp.Data
{
    public interface IDataFilter
    {
        IDisposable Disable<TFilter>() where TFilter : class;
    }

    // The in-memory repositories filter nothing, so there is nothing to disable.
    public class DataFilter : IDataFilter, ISingletonDependency
    {
        public IDisposable Disable<TFilter>() where TFilter : class => NullDisposable.Instance;
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant { }
}

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public TKey Id { get; set; } = default!;
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : Domain.Entities.Entity<TKey>
    {
        Task<TEntity> InsertAsync(TEntity entity);
        Task<TEntity?> FirstOrDefaultAsync(Func<TEntity, bool> predicate);
    }

    public abstract class InMemoryRepository<TEntity, TKey> : IRepository<TEntity, TKey> where TEntity : Domain.Entities.Entity<TKey>
    {
        private readonly List<TEntity> _entities = new();

        public Task<TEntity> InsertAsync(TEntity entity)
        {
            lock (_entities) _entities.Add(entity);
            return Task.FromResult(entity);
        }

        public Task<TEntity?> FirstOrDefaultAsync(Func<TEntity, bool> predicate)
        {
            lock (_entities) return Task.FromResult(_entities.FirstOrDefault(predicate));
        }
    }
}
