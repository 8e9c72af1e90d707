/*
 * Custom field repository that adds nothing to ABP's generic EF Core repository over
 * AmManagerDbContext, registered as transient.
 */
using System;
using AM.AssetManager;
using Jalrinix.AmManager.AmAsset;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    public class EfCoreAssetCustomFieldRepository : EfCoreRepository<AmManagerDbContext, AssetCustomField, Guid>, IAssetCustomFieldRepository, ITransientDependency
    {
        public EfCoreAssetCustomFieldRepository(IDbContextProvider<AmManagerDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }
    }
}
