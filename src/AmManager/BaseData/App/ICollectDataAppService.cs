/*
 * Contract for collected data: CRUD over CollectDataDto, import from a named Excel file and lookup
 * by field code. It also returns filled and blank Excel exports as FileDto and provides the tag-id
 * lookups.
 */
using System;
using System.Threading.Tasks;
using AmManager.BaseData.Dto;
using Jalrinix.AbpExtensions.EpPlus;
using Jalrinix.AmManager.AmAsset;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace AmManager.BaseData.App
{
    /// <summary>
    /// Implemented by Derive.BaseData.App.CollectDataAppService.
    /// </summary>
    public interface ICollectDataAppService : IApplicationService
    {
        Task<CollectDataDto> GetAsync(Guid id);

        Task<PagedResultDto<CollectDataDto>> GetListAsync(PagedAndSortedResultRequestDto input);

        Task<CollectDataDto> CreateAsync(CollectDataDto input);

        Task<CollectDataDto> UpdateAsync(Guid id, CollectDataDto input);

        Task DeleteAsync(Guid id);

        Task ExcelToPropertyByFileName(string fileName);

        CollectDataDto CollectDataByFieldCode(CollectDataInput input);

        FileDto CollectDataToExcel();

        FileDto CollectEmptyDataToExcel();

        /// <summary>
        /// The string returned is the tagId that GetAssetByTagIdAsync takes, so a field code
        /// resolves to its asset in two calls.
        /// </summary>
        Task<string> GetTagIdByFieldCodeAsync(string fieldCode);

        Task<AssetDto> GetAssetByTagIdAsync(string tagId);
    }
}
