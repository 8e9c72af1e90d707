/*
 * Contract that lists replacement records by GetAssetReplacementRecordInput and sets an order's
 * execution time from SetOrderExecTimeDto.
 */
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.AssetReplacement
{
    public interface IAssetReplacementRecordAppService : IApplicationService
    {
        Task<PagedResultDto<AssetReplacementRecordDto>> GetListAsync(GetAssetReplacementRecordInput input);

        Task SetOrderExecTimeAsync(SetOrderExecTimeDto input);
    }
}
