/*
 * Application-service contract for reading and saving the asset replacement settings as one
 * AssetReplacementDto.
 */
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.Settings
{
    public interface IAppSettingsAppService : IApplicationService
    {
        Task<AssetReplacementDto> GetAssetReplacementSettingsAsync();

        Task SetAssetReplacementSettingsAsync(AssetReplacementDto input);
    }
}
