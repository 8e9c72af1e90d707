/*
 * Contract for asset-to-BIM-code bindings: CRUD with separate create and update shapes, and lookup
 * by asset id. It also imports from a named Excel file and returns filled or blank Excel exports
 * as FileDto.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.AbpExtensions.EpPlus;
using Jalrinix.AmManager.BaseData.dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.BaseData
{
    public interface IBIMBindingService : IApplicationService
    {
        Task<BIMBindingAssetDto> GetAsync(Guid id);

        Task<PagedResultDto<BIMBindingAssetDto>> GetListAsync(GetBIMBindingInput input);

        Task<BIMBindingAssetDto> CreateAsync(BIMBindingCreateDto input);

        /// <summary>
        /// The update shape holds only BIMCode, so the bound asset is set at creation.
        /// </summary>
        Task<BIMBindingAssetDto> UpdateAsync(Guid id, BIMBindingUpdateDto input);

        Task DeleteAsync(Guid id);

        Task<BIMBindingAssetDto> GetBIMByAssetId(Guid assetId);

        Task ExcelToBIMPropertyByFileName(string fileName);

        FileDto BIMDataToExcel();

        FileDto BIMEmptyDataToExcel();
    }
}
