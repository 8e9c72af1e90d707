/*
 * Repository for AssetCustomField keyed by Guid, adding nothing to the generic IRepository.
 */
using System;
using AM.AssetManager;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.AmManager.AmAsset
{
    public interface IAssetCustomFieldRepository : IRepository<AssetCustomField, Guid>
    {
    }
}
