/*
 * Contract for reminds: creating a work order from one, and two paged lists over the same input,
 * one of reminds and one of assets with their reminds.
 */
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.AssetReplacement
{
    public interface IAssetReplacementRemindAppService : IApplicationService
    {
        Task CreateOrderAsync(CreateAssetReplacementOrderDto input);

        Task<PagedResultDto<AssetReplacementRemindDto>> GetListAsync(GetAssetReplacementRemindInput input);

        Task<PagedResultDto<AssetWithReplacementRemindDto>> GetRemindsAsync(GetAssetReplacementRemindInput input);
    }
}
