using System;
using System.Threading.Tasks;
using AmManager.BaseData.Dto;
using Volo.Abp.Application.Services;

namespace AmManager.BaseData.App
{
    /// <summary>
    /// Contract that saves a field's UnitDetailValue, returning its Guid, and reads one back for a
    /// given CustomField.
    /// </summary>
    public interface IDataAttrUnitAppService : IApplicationService
    {
        Task<Guid> CreateOrUpdateUnitDetailVale(UnitDetailValueDto input);

        Task<UnitDetailValueDto> GetUnitDetailValue(CustomField input);
    }
}
