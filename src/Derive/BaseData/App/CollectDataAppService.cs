/*
 * Manages CollectData records that pair a field code with a tag, on top of the inherited CRUD
 * endpoints. Rows can be imported from an Excel file, exported to Excel, or exported as an upload
 * template, and all three use the same two-column header mapping. Lookups go by field code or by
 * tag, and the tag lookup continues through asset custom fields to the owning asset. Some methods
 * are synchronous and block on the async repository through AsyncHelper.RunSync.
 */
using AM.AssetManager;
using AmManager.BaseData;
using AmManager.BaseData.App;
using AmManager.BaseData.Dto;
using Jalrinix.AbpExtensions.EpPlus;
using Jalrinix.AmManager.AmAsset;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Threading;

namespace Derive.BaseData.App
{ 
    public class CollectDataAppService : CrudAppService<
      CollectData,
      CollectDataDto,
      Guid>, ICollectDataAppService
    {
        private readonly IRepository<CollectData, Guid> _collectDataRepository;
        private readonly IFileExtensionService _fileExtensionService;
        private readonly IEpPlusExcelExporter _epPlusExcelExporter;
        private readonly IAssetRepository _assetRepository;
        private readonly IAssetCustomFieldRepository _assetCustomFields;
        public CollectDataAppService(IRepository<CollectData, Guid> repository,
            IFileExtensionService fileExtensionService,
            IEpPlusExcelExporter epPlusExcelExporter,
            IAssetRepository assets,
            IAssetCustomFieldRepository assetCustomFields) : base(repository)
        {
            _collectDataRepository = repository;
            _fileExtensionService = fileExtensionService;
            _epPlusExcelExporter = epPlusExcelExporter;
            _assetRepository = assets;
            _assetCustomFields = assetCustomFields;
        }

        /// <summary>
        /// 将excel绑定到属性
        /// </summary>
        /// <returns></returns>
        public async Task ExcelToPropertyByFileName(string fileName)
        {
            // Maps entity property names to Excel column headers; the export methods use the same
            // pairs, so their files line up with this import.
            IDictionary<string, string> mappers = new Dictionary<string, string>();
            mappers.Add("FieldCode", "属性");
            mappers.Add("CommonTag", "标签");

            var list = await _fileExtensionService.LoadFromExcel<CollectDataDtoExcel>(fileName, mappers, 1, 1);
            foreach (var item in list)
            {
                var query = await _collectDataRepository.GetQueryableAsync();
                // A row is skipped when a record with the same FieldCode and CommonTag already
                // exists, so re-importing a file adds only new pairs and never changes or removes
                // existing records.
                var collect = query.FirstOrDefault(m => m.FieldCode == item.FieldCode && m.CommonTag == item.CommonTag);
                if (collect == null)
                {
                    var entity = new CollectData(GuidGenerator.Create())
                    {
                        FieldCode = item.FieldCode,
                        CommonTag = item.CommonTag
                    };
                    await _collectDataRepository.InsertAsync(entity);
                }                
            }
        }

        /// <summary>
        /// 根据点名获取输入数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public CollectDataDto CollectDataByFieldCode(CollectDataInput input)
        {
            // The async repository call is run synchronously because this method itself is not
            // async.
            var query = AsyncHelper.RunSync(() => _collectDataRepository.GetQueryableAsync());
            // Only FieldCode is matched, so when several tags share a code, the first record found
            // is returned.
            var collectData = query.FirstOrDefault(m => m.FieldCode == input.FieldCode);
            return ObjectMapper.Map<CollectData, CollectDataDto>(collectData);
            
        }

        /// <summary>
        /// 采集数据记录导出Excel
        /// </summary>
        /// <returns></returns>
        public FileDto CollectDataToExcel()
        {
            
            var query = AsyncHelper.RunSync(() => _collectDataRepository.GetQueryableAsync());
            // Loads every record, so the export is unfiltered.
            var infos = query.ToList();
            Dictionary<string, string> mappers = new Dictionary<string, string>();
            mappers.Add("FieldCode", "属性");
            mappers.Add("CommonTag", "标签");
            return _epPlusExcelExporter.ExportToFile<CollectData>("采集数据记录.xlsx", "数据采集", infos, mappers);
        }

        /// <summary>
        /// 空白采集数据记录导出Excel
        /// </summary>
        /// <returns></returns>
        public FileDto CollectEmptyDataToExcel()
        {
            List<CollectData> enList = new List<CollectData>();
            // The template carries one sample row whose text asks the user to delete it before
            // uploading.
            enList.Add(new CollectData() { FieldCode = "测试（务必删除）", CommonTag = "测试（务必删除）" });
            Dictionary<string, string> mappers = new Dictionary<string, string>();
            mappers.Add("FieldCode", "属性");
            mappers.Add("CommonTag", "标签");
            return _epPlusExcelExporter.ExportToFile<CollectData>("采集数据记录上传模板.xlsx", "数据采集", enList, mappers);
        }

        public async Task<string> GetTagIdByFieldCodeAsync(string fieldCode)
        {
            var collect = await _collectDataRepository.FirstOrDefaultAsync(x => x.FieldCode == fieldCode);
            // Returns null when no record has this field code.
            return collect?.CommonTag;
        }
        [Authorize]
        public async Task<AssetDto> GetAssetByTagIdAsync(string tagId)
        {
            var commonTag = await _collectDataRepository.FirstOrDefaultAsync(x => x.CommonTag == tagId);
            // Here FieldCode is treated as the Guid of an asset custom field; a missing tag, or a
            // code that does not parse as a Guid, ends the lookup with null.
            if (commonTag!=null&&Guid.TryParse(commonTag.FieldCode, out var fieldId))
            {
                var customField = await _assetCustomFields.FindAsync(fieldId);
                if (customField!=null)
                {
                    // The custom field's AssetId leads to the asset itself, which is then mapped
                    // to the DTO.
                    var asset = await _assetRepository.FindAsync(customField.AssetId);
                    return ObjectMapper.Map<Asset, AssetDto>(asset);
                }
            }
            return null;
        }

    }
}
