// Stand-in for Volo.Abp.EntityFrameworkCore (not served): the DbContext base (tenant filter, creation and
// modification times, entity-change local events after SaveChanges), the DbContext provider of the current
// unit of work, the generic EF Core repository and its registration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Timing;
using Volo.Abp.Uow;

namespace Volo.Abp.EntityFrameworkCore
{
    /// <summary>
    /// The module binds IDbContextProvider to UnitOfWorkDbContextProvider, which hands out the
    /// DbContext of the current unit of work and throws outside one. AddAbpDbContext builds each
    /// DbContext from the AbpDbContextOptions configurators and gives it the service provider from
    /// which it reads the tenant, clock and local event bus; it can also register EfCoreRepository
    /// for its DbSet entities. AbpDbContext filters IMultiTenant rows by the current tenant. On
    /// each save it stamps creation and modification times before writing and publishes change
    /// events after.
    /// </summary>
    [DependsOn(typeof(Volo.Abp.Domain.AbpDddDomainModule))]
    public class AbpEntityFrameworkCoreModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddTransient(typeof(IDbContextProvider<>), typeof(UnitOfWorkDbContextProvider<>));
        }
    }

    public class AbpDbContextOptions
    {
        internal List<Action<DbContextOptionsBuilder>> Configurators { get; } = new List<Action<DbContextOptionsBuilder>>();

        public void Configure(Action<DbContextOptionsBuilder> configure)
        {
            Configurators.Add(configure);
        }
    }

    public class AbpDbContextRegistrationOptions
    {
        public bool RegisterDefaultRepositories { get; private set; }

        public void AddDefaultRepositories(bool includeAllEntities = false)
        {
            // includeAllEntities is ignored: every DbSet entity with an IEntity<> key gets a
            // repository, whereas ABP registers only aggregate roots unless that flag is true.
            RegisterDefaultRepositories = true;
        }
    }

    public static class AbpEfCoreServiceCollectionExtensions
    {
        /// <summary>Registers the DbContext (options from <see cref="AbpDbContextOptions"/>) and an
        /// IRepository&lt;TEntity, TKey&gt; for each DbSet entity that no other registration took.</summary>
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, Action<AbpDbContextRegistrationOptions> optionsBuilder = null)
            where TDbContext : AbpDbContext<TDbContext>
        {
            var registration = new AbpDbContextRegistrationOptions();
            optionsBuilder?.Invoke(registration);
            services.AddTransient(sp =>
            {
                var builder = new DbContextOptionsBuilder<TDbContext>();
                foreach (var configure in sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<AbpDbContextOptions>>().Value.Configurators)
                {
                    configure(builder);
                }
                var dbContext = ActivatorUtilities.CreateInstance<TDbContext>(sp, builder.Options);
                dbContext.ServiceProvider = sp;
                return dbContext;
            });
            if (!registration.RegisterDefaultRepositories)
            {
                return services;
            }
            foreach (var property in typeof(TDbContext).GetProperties())
            {
                if (!property.PropertyType.IsGenericType || property.PropertyType.GetGenericTypeDefinition() != typeof(DbSet<>))
                {
                    continue;
                }
                var entityType = property.PropertyType.GetGenericArguments()[0];
                var keyType = entityType.GetInterfaces()
                    .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>))?.GetGenericArguments()[0];
                if (keyType == null)
                {
                    continue;
                }
                var repositoryType = typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType, keyType);
                services.TryAddTransient(typeof(IRepository<,>).MakeGenericType(entityType, keyType), repositoryType);
                services.TryAddTransient(typeof(IRepository<>).MakeGenericType(entityType), repositoryType);
            }
            return services;
        }
    }

    public interface IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        Task<TDbContext> GetDbContextAsync();
    }

    public class UnitOfWorkDbContextProvider<TDbContext> : IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public UnitOfWorkDbContextProvider(IUnitOfWorkManager unitOfWorkManager)
        {
            _unitOfWorkManager = unitOfWorkManager;
        }

        public Task<TDbContext> GetDbContextAsync()
        {
            var unitOfWork = _unitOfWorkManager.Current
                ?? throw new AbpException("A DbContext can only be created inside a unit of work!");
            return Task.FromResult(unitOfWork.GetOrCreateDbContext<TDbContext>());
        }
    }

    public abstract class AbpDbContext<TDbContext> : DbContext where TDbContext : DbContext
    {
        private static readonly MethodInfo ConfigureTenantFilterMethod = typeof(AbpDbContext<TDbContext>)
            .GetMethod(nameof(ConfigureTenantFilter), BindingFlags.Instance | BindingFlags.NonPublic);

        // Entities in the order they were added, so rows saved together get creation times in that order.
        private readonly Dictionary<object, int> _addedOrder = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

        protected AbpDbContext(DbContextOptions<TDbContext> options) : base(options)
        {
            ChangeTracker.Tracked += (_, e) =>
            {
                if (e.Entry.State == EntityState.Added)
                {
                    _addedOrder.TryAdd(e.Entry.Entity, _addedOrder.Count);
                }
            };
        }

        public IServiceProvider ServiceProvider { get; set; }

        protected Guid? CurrentTenantId => ServiceProvider?.GetService<ICurrentTenant>()?.Id;

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(t => t.BaseType == null).ToList())
            {
                if (typeof(IMultiTenant).IsAssignableFrom(entityType.ClrType))
                {
                    ConfigureTenantFilterMethod.MakeGenericMethod(entityType.ClrType).Invoke(this, new object[] { modelBuilder });
                }
            }
        }

        private void ConfigureTenantFilter<TEntity>(ModelBuilder modelBuilder) where TEntity : class, IMultiTenant
        {
            // This filter cannot be switched off and there is no soft-delete filter, unlike ABP,
            // where IDataFilter can disable the tenant filter.
            Expression<Func<TEntity, bool>> filter = e => e.TenantId == CurrentTenantId;
            modelBuilder.Entity<TEntity>().HasQueryFilter(filter);
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            var changes = ApplyAbpConcepts();
            var result = base.SaveChanges(acceptAllChangesOnSuccess);
            PublishEntityChangesAsync(changes).GetAwaiter().GetResult();
            return result;
        }

        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            var changes = ApplyAbpConcepts();
            var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            await PublishEntityChangesAsync(changes);
            return result;
        }

        private List<object> ApplyAbpConcepts()
        {
            var now = ServiceProvider?.GetService<IClock>()?.Now ?? DateTime.Now;
            var changed = new List<object>();
            foreach (var entry in ChangeTracker.Entries().OrderBy(e => _addedOrder.GetValueOrDefault(e.Entity, -1)).ToList())
            {
                // Rows added together get creation times one tick apart, in the order they were
                // tracked: three inserts at time T get T, T plus 1 tick and T plus 2 ticks, which
                // ABP does not do. CreatorId and LastModifierId are never set here, unlike ABP,
                // which takes them from the current user.
                if (entry.State == EntityState.Added && entry.Entity is IHasCreationTime && entry.Property(nameof(IHasCreationTime.CreationTime)).CurrentValue is DateTime time && time == default)
                {
                    entry.Property(nameof(IHasCreationTime.CreationTime)).CurrentValue = now;
                    now = now.AddTicks(1);
                }
                if (entry.State == EntityState.Modified && entry.Entity is IHasModificationTime modified)
                {
                    modified.LastModificationTime = now;
                }
                if (entry.State == EntityState.Added || entry.State == EntityState.Modified || entry.State == EntityState.Deleted)
                {
                    changed.Add(entry.Entity);
                }
            }
            _addedOrder.Clear();
            return changed;
        }

        private async Task PublishEntityChangesAsync(List<object> changedEntities)
        {
            var localEventBus = ServiceProvider?.GetService<ILocalEventBus>();
            if (localEventBus == null)
            {
                return;
            }
            foreach (var entity in changedEntities)
            {
                // Only EntityChangedEventData is published, for adds, updates and deletes alike,
                // unlike ABP, which also publishes EntityCreatedEventData, EntityUpdatedEventData
                // and EntityDeletedEventData.
                var eventType = typeof(EntityChangedEventData<>).MakeGenericType(entity.GetType());
                await localEventBus.PublishAsync(eventType, Activator.CreateInstance(eventType, entity));
            }
        }
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>
        where TDbContext : DbContext
        where TEntity : class, IEntity<TKey>
    {
        private readonly Volo.Abp.EntityFrameworkCore.IDbContextProvider<TDbContext> _dbContextProvider;

        public EfCoreRepository(Volo.Abp.EntityFrameworkCore.IDbContextProvider<TDbContext> dbContextProvider)
        {
            _dbContextProvider = dbContextProvider;
        }

        protected Task<TDbContext> GetDbContextAsync() => _dbContextProvider.GetDbContextAsync();

        protected async Task<DbSet<TEntity>> GetDbSetAsync() => (await GetDbContextAsync()).Set<TEntity>();

        public virtual async Task<IQueryable<TEntity>> GetQueryableAsync() => await GetDbSetAsync();

        protected virtual async Task SaveIfAsync(bool autoSave, CancellationToken cancellationToken)
        {
            if (autoSave)
            {
                await (await GetDbContextAsync()).SaveChangesAsync(cancellationToken);
            }
        }

        public virtual async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            await (await GetDbSetAsync()).AddAsync(entity, cancellationToken);
            await SaveIfAsync(autoSave, cancellationToken);
            return entity;
        }

        public virtual async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            if (dbContext.Entry(entity).State == EntityState.Detached)
            {
                dbContext.Update(entity);
            }
            await SaveIfAsync(autoSave, cancellationToken);
            return entity;
        }

        public virtual async Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var entity in entities)
            {
                await UpdateAsync(entity, false, cancellationToken);
            }
            await SaveIfAsync(autoSave, cancellationToken);
        }

        public virtual async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            (await GetDbSetAsync()).Remove(entity);
            await SaveIfAsync(autoSave, cancellationToken);
        }

        public virtual async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbSet = await GetDbSetAsync();
            dbSet.RemoveRange(await dbSet.Where(predicate).ToListAsync(cancellationToken));
            await SaveIfAsync(autoSave, cancellationToken);
        }

        public virtual async Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var entity = await FindAsync(id, cancellationToken: cancellationToken);
            if (entity != null)
            {
                await DeleteAsync(entity, autoSave, cancellationToken);
            }
        }

        public virtual async Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            return await (await GetQueryableAsync()).FirstOrDefaultAsync(predicate, cancellationToken);
        }

        public virtual async Task<long> GetCountAsync(CancellationToken cancellationToken = default)
        {
            return await (await GetQueryableAsync()).LongCountAsync(cancellationToken);
        }

        public virtual async Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            return await (await GetQueryableAsync()).CountAsync(predicate, cancellationToken);
        }

        /// <summary>
        /// includeDetails is ignored here and in FindAsync, unlike ABP, which loads the configured
        /// details when it is true.
        /// </summary>
        public virtual async Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            return await (await GetQueryableAsync()).ToListAsync(cancellationToken);
        }

        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            return await (await GetQueryableAsync()).Where(predicate).ToListAsync(cancellationToken);
        }

        public virtual async Task EnsureCollectionLoadedAsync<TProperty>(TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression, CancellationToken cancellationToken = default)
            where TProperty : class
        {
            await (await GetDbContextAsync()).Entry(entity).Collection(propertyExpression).LoadAsync(cancellationToken);
        }

        public virtual async Task<TEntity> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            var entity = Expression.Parameter(typeof(TEntity), "e");
            var key = Expression.Property(Expression.Constant(new { id }), "id");
            var predicate = Expression.Lambda<Func<TEntity, bool>>(Expression.Equal(Expression.Property(entity, nameof(IEntity<TKey>.Id)), key), entity);
            return await (await GetQueryableAsync()).FirstOrDefaultAsync(predicate, cancellationToken);
        }

        public virtual async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            return await FindAsync(id, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity), id);
        }
    }
}
