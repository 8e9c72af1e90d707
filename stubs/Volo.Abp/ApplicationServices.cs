// Stand-in for Volo.Abp.Ddd.Application and Volo.Abp.Ddd.Domain (not served): the application and domain
// service bases. There is no Autofac here: the registration factory (AbpServiceFactory) hands these classes
// their ServiceProvider, and each service below is read from it when first used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Auditing;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Timing;
using Volo.Abp.Users;

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
    }

    public class AsyncQueryableExecuter : IAsyncQueryableExecuter, ISingletonDependency
    {
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default)
        {
            return queryable.Provider is Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider
                ? EntityFrameworkQueryableExtensions.ToListAsync(queryable, cancellationToken)
                : Task.FromResult(queryable.ToList());
        }

        public Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default)
        {
            return queryable.Provider is Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider
                ? EntityFrameworkQueryableExtensions.CountAsync(queryable, cancellationToken)
                : Task.FromResult(queryable.Count());
        }
    }
}

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService : ITransientDependency
    {
    }

    public abstract class DomainService : IDomainService
    {
        public IServiceProvider ServiceProvider { get; set; }

        protected IGuidGenerator GuidGenerator => ServiceProvider.GetRequiredService<IGuidGenerator>();

        protected ICurrentTenant CurrentTenant => ServiceProvider.GetRequiredService<ICurrentTenant>();

        protected IClock Clock => ServiceProvider.GetRequiredService<IClock>();

        protected ILogger Logger => ServiceProvider.GetService<ILoggerFactory>()?.CreateLogger(GetType().FullName) ?? NullLogger.Instance;
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService
    {
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IServiceProvider ServiceProvider { get; set; }

        protected Type LocalizationResource { get; set; }

        protected Type ObjectMapperContext { get; set; }

        protected IObjectMapper ObjectMapper => ObjectMapperContext == null
            ? ServiceProvider.GetRequiredService<IObjectMapper>()
            : (IObjectMapper)ServiceProvider.GetRequiredService(typeof(IObjectMapper<>).MakeGenericType(ObjectMapperContext));

        protected IGuidGenerator GuidGenerator => ServiceProvider.GetRequiredService<IGuidGenerator>();

        protected ICurrentTenant CurrentTenant => ServiceProvider.GetRequiredService<ICurrentTenant>();

        protected ICurrentUser CurrentUser => ServiceProvider.GetRequiredService<ICurrentUser>();

        protected IClock Clock => ServiceProvider.GetRequiredService<IClock>();

        protected IAsyncQueryableExecuter AsyncExecuter => ServiceProvider.GetRequiredService<IAsyncQueryableExecuter>();

        protected ILogger Logger => ServiceProvider.GetService<ILoggerFactory>()?.CreateLogger(GetType().FullName) ?? NullLogger.Instance;

        /// <summary>
        /// With no LocalizationResource set, this stub uses the service's own type as the resource;
        /// ABP does not fall back to the service's type.
        /// </summary>
        protected IStringLocalizer L => ServiceProvider.GetRequiredService<IStringLocalizerFactory>().Create(LocalizationResource ?? GetType());
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey>
        : CrudAppService<TEntity, TEntityDto, TKey, PagedAndSortedResultRequestDto, TEntityDto, TEntityDto>
        where TEntity : class, IEntity<TKey>
    {
        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository)
        {
        }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput>
        : CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TCreateInput>
        where TEntity : class, IEntity<TKey>
    {
        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository)
        {
        }
    }

    /// <summary>
    /// Unlike ABP's CrudAppService, none of these methods checks a permission policy before reading
    /// or writing.
    /// </summary>
    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput> : ApplicationService
        where TEntity : class, IEntity<TKey>
    {
        protected IRepository<TEntity, TKey> Repository { get; }

        protected CrudAppService(IRepository<TEntity, TKey> repository)
        {
            Repository = repository;
        }

        public virtual async Task<TEntityDto> GetAsync(TKey id)
        {
            return MapToGetOutputDto(await Repository.GetAsync(id));
        }

        public virtual async Task<PagedResultDto<TEntityDto>> GetListAsync(TGetListInput input)
        {
            var query = await CreateFilteredQueryAsync(input);
            var totalCount = await AsyncExecuter.CountAsync(query);
            query = ApplyPaging(ApplySorting(query, input), input);
            var entities = await AsyncExecuter.ToListAsync(query);
            return new PagedResultDto<TEntityDto>(totalCount, entities.Select(MapToGetOutputDto).ToList());
        }

        public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
        {
            var entity = ObjectMapper.Map<TCreateInput, TEntity>(input);
            if (typeof(TKey) == typeof(Guid) && Equals(entity.Id, default(TKey)))
            {
                EntityHelper.SetId(entity, GuidGenerator.Create());
            }
            if (entity is IMultiTenant)
            {
                // This sets TenantId to the current tenant even when there is none, which writes
                // null. ABP leaves the mapped value in place when no tenant is set.
                EntityHelper.SetProperty(entity, nameof(IMultiTenant.TenantId), CurrentTenant.Id);
            }
            await Repository.InsertAsync(entity, autoSave: true);
            return MapToGetOutputDto(entity);
        }

        public virtual async Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input)
        {
            var entity = await Repository.GetAsync(id);
            if (input is IEntityDto<TKey> entityDto)
            {
                entityDto.Id = entity.Id;
            }
            ObjectMapper.Map(input, entity);
            await Repository.UpdateAsync(entity, autoSave: true);
            return MapToGetOutputDto(entity);
        }

        public virtual async Task DeleteAsync(TKey id)
        {
            await Repository.DeleteAsync(id);
        }

        protected virtual async Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input)
        {
            return await Repository.GetQueryableAsync();
        }

        protected virtual IQueryable<TEntity> ApplySorting(IQueryable<TEntity> query, TGetListInput input)
        {
            if (input is ISortedResultRequest sorted && !string.IsNullOrWhiteSpace(sorted.Sorting))
            {
                return query.OrderBy(sorted.Sorting);
            }
            if (typeof(IHasCreationTime).IsAssignableFrom(typeof(TEntity)))
            {
                return query.OrderBy("CreationTime desc");
            }
            return query.OrderBy("Id");
        }

        protected virtual IQueryable<TEntity> ApplyPaging(IQueryable<TEntity> query, TGetListInput input)
        {
            if (input is IPagedResultRequest paged)
            {
                return query.PageBy(paged.SkipCount, paged.MaxResultCount);
            }
            if (input is ILimitedResultRequest limited)
            {
                return query.Take(limited.MaxResultCount);
            }
            return query;
        }

        protected virtual TEntityDto MapToGetOutputDto(TEntity entity)
        {
            return ObjectMapper.Map<TEntity, TEntityDto>(entity);
        }
    }
}

namespace Volo.Abp.Domain.Entities
{
    /// <summary>Sets members whose setters are not public (the key, the tenant) as ABP's EntityHelper does.</summary>
    public static class EntityHelper
    {
        public static void SetId<TKey>(IEntity<TKey> entity, object id)
        {
            SetProperty(entity, nameof(IEntity<TKey>.Id), id);
        }

        public static void SetProperty(object entity, string name, object value)
        {
            var property = entity.GetType().GetProperty(name);
            property?.GetSetMethod(true)?.Invoke(entity, new[] { value });
        }
    }
}
