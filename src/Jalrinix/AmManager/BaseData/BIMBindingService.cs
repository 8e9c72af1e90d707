/*
 * Application service that stores, lists and edits links between an asset id and a BIM code, and
 * moves those links to and from Excel. Create and the Excel import both skip a pair that already
 * exists, and they insert without saving at once, so the surrounding unit of work commits the
 * rows. The Excel export and the upload template use the same header dictionary as the import, so
 * their columns match what the import reads. Every single-row result passes through MapResult.
 */
using AmManager.BaseData.Dto;
using Jalrinix.AbpExtensions.EpPlus;
using Jalrinix.AmManager.BaseData.dto;
using Jalrinix.AmManager.DataSync;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Threading;


namespace Jalrinix.AmManager.BaseData
{
    public class BIMBindingService : ApplicationService, IBIMBindingService
    {
        private readonly IRepository<BIMBindingAsset, Guid> _bIMBindingAssetsRepository;
        private readonly IFileExtensionService _fileExtensionService;
        private readonly IEpPlusExcelExporter _epPlusExcelExporter;
        public BIMBindingService(IRepository<BIMBindingAsset, Guid> bIMBindingAssetsRepository, IFileExtensionService fileExtensionService, IEpPlusExcelExporter epPlusExcelExporter
           )
        {
            _bIMBindingAssetsRepository = bIMBindingAssetsRepository;
            _fileExtensionService = fileExtensionService;
            _epPlusExcelExporter = epPlusExcelExporter;
        }

        public async Task<BIMBindingAssetDto> CreateAsync(BIMBindingCreateDto input)
        {
            var result = new BIMBindingAsset();
            // If a binding with this exact BIMCode and AssetId already exists, nothing is inserted
            // and the returned DTO is mapped from the freshly constructed blank entity, not from
            // the stored row.
            if (!((await _bIMBindingAssetsRepository.GetQueryableAsync()).Any(m => m.BIMCode == input.BIMCode && m.AssetId == input.AssetId)))
            {
                // The id comes from GuidGenerator and IsInherit always starts false. autoSave is
                // false, so the row is written when the unit of work saves.
                result = await _bIMBindingAssetsRepository.InsertAsync(new BIMBindingAsset(GuidGenerator.Create()) { AssetId = input.AssetId, BIMCode = input.BIMCode, IsInherit = false, TenantId = CurrentTenant.Id },false);
            }
            return MapResult(result);
        }

        public async Task DeleteAsync(Guid id)
        {
            await _bIMBindingAssetsRepository.DeleteAsync(id);
        }

        public async Task<BIMBindingAssetDto> GetAsync(Guid id)
        {
            var row = await _bIMBindingAssetsRepository.FindAsync(id);
            return MapResult(row);
        }

        public async Task<PagedResultDto<BIMBindingAssetDto>> GetListAsync(GetBIMBindingInput input)
        {
            var list = new PagedResultDto<BIMBindingAssetDto>();
            // PageBy applies SkipCount and MaxResultCount to the unordered queryable. For example,
            // skip 20 and max 10 returns rows 21 to 30 in whatever order the database yields.
            var data = await (await _bIMBindingAssetsRepository.GetQueryableAsync()).PageBy(input.SkipCount, input.MaxResultCount).ToListAsync();
            list.Items = data.Select(m =>
            {
                return MapResult(m);
            }).ToList();
            // TotalCount counts every row in the repository, independent of the page size, so a
            // client can compute the page count.
            list.TotalCount = await _bIMBindingAssetsRepository.GetCountAsync();
            return list;
        }

        public async Task<BIMBindingAssetDto> UpdateAsync(Guid id, BIMBindingUpdateDto input)
        {
            var result = new BIMBindingAssetDto();
            var row = await _bIMBindingAssetsRepository.FirstOrDefaultAsync(m => m.Id == id);

            // If the id is not found, the method returns an empty DTO instead of throwing.
            if (row != null)
            {
                row.BIMCode = input.BIMCode;
                // Only BIMCode is replaced and AssetId is kept. Every update also resets IsInherit
                // to false.
                row.IsInherit = false;
                var updatedRow = await _bIMBindingAssetsRepository.UpdateAsync(row);
                result = MapResult(updatedRow);
            }
            return result;
        }

        public async Task<BIMBindingAssetDto> GetBIMByAssetId(Guid assetId)
        {
            // If an asset has several bindings, only the first match is returned.
            var row =await _bIMBindingAssetsRepository.FirstOrDefaultAsync(m=>m.AssetId==assetId);
            return MapResult(row);
        }
        public async Task ExcelToBIMPropertyByFileName(string fileName)
        {
            // The dictionary maps the DTO property names AssetCode and BIMCode to the Excel column
            // headers that the loader looks for.
            var BIMDatatoExcels =await _fileExtensionService.LoadFromExcel<BIMDatatoExcel>(fileName, new Dictionary<string, string> { { "AssetCode", "资产id" }, { "BIMCode", "BIM编码" } });
            foreach (var item in BIMDatatoExcels)
            {
                // Guid.Parse throws on any AssetCode that is not a GUID, which stops the loop at
                // that row. Pairs already present in the repository are skipped.
                if ((await _bIMBindingAssetsRepository.FirstOrDefaultAsync(m => m.AssetId == Guid.Parse(item.AssetCode) && m.BIMCode == item.BIMCode)) == null)
                {
                    await _bIMBindingAssetsRepository.InsertAsync(new BIMBindingAsset() { AssetId = Guid.Parse(item.AssetCode), BIMCode = item.BIMCode, IsInherit = false, TenantId = CurrentTenant.Id },false);
                }

            }
        }
        public FileDto BIMDataToExcel()
        {
            // RunSync blocks on fetching the queryable, and ToList then loads the whole table into
            // memory before export.
            var list = AsyncHelper.RunSync(() => _bIMBindingAssetsRepository.GetQueryableAsync()).ToList();
            var dic = new Dictionary<string, string>();
            dic.Add("AssetCode", "资产id");
            dic.Add("BIMCode", "BIM编码");
            return _epPlusExcelExporter.ExportToFile("BIM数据记录.xlsx", "BIM绑定", list, dic);
        }
        public FileDto BIMEmptyDataToExcel()
        {
            // The template holds one sample row with placeholder text in both columns, so a user
            // sees the expected layout.
            var list = new List<BIMDatatoExcel>();
            list.Add(new BIMDatatoExcel { AssetCode = "测试（务必删除）", BIMCode = "测试（务必删除）" });
            var dic = new Dictionary<string, string>();
            dic.Add("AssetCode", "资产id");
            dic.Add("BIMCode", "BIM编码");
            return _epPlusExcelExporter.ExportToFile("BIM数据据记录上传模板.xlsx", "BIM数据", list, dic);
        }

        private BIMBindingAssetDto MapResult(BIMBindingAsset entity)
        {
            return ObjectMapper.Map<BIMBindingAsset, BIMBindingAssetDto>(entity);
        }
    }
}
