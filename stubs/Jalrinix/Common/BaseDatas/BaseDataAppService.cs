// Stand-in for the Jalrinix.Common base-data service (not available here): reads "baseData" from stubs/services.json.
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.StandIns;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.Common.BaseDatas
{
    public class BaseDataDto : EntityDto<Guid>
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public interface IBaseDataAppService
    {
        Task<BaseDataDto> FindAsync(Guid id);

        Task<BaseDataDto> GetAsync(Guid id);
    }

    /// <summary>Both lookups return null for an unknown id.</summary>
    public class StandInBaseDataAppService : IBaseDataAppService, ITransientDependency
    {
        private readonly StandInData _data;

        public StandInBaseDataAppService(StandInData data)
        {
            _data = data;
        }

        public Task<BaseDataDto> FindAsync(Guid id)
        {
            return Task.FromResult(_data.GetList<BaseDataDto>("baseData").FirstOrDefault(x => x.Id == id));
        }

        public Task<BaseDataDto> GetAsync(Guid id)
        {
            return FindAsync(id);
        }
    }
}
