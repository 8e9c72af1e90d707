// Stand-in for the DataPipeline user service (not available here): reads "users" from stubs/services.json.
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.StandIns;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;

namespace DataPipeline.Application.Contracts.Users
{
    public class HdUserDto : EntityDto<Guid>
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>Surname then given name, as Chinese names are written.</summary>
        public string GetFullName()
        {
            return $"{Surname}{Name}";
        }
    }

    public interface IHdUserAppService
    {
        Task<HdUserDto> FindByIdAsync(Guid id);

        Task<ListResultDto<HdUserDto>> GetListAllAsync();
    }

    public class StandInHdUserAppService : IHdUserAppService, ITransientDependency
    {
        private readonly StandInData _data;

        public StandInHdUserAppService(StandInData data)
        {
            _data = data;
        }

        /// <summary>Null for an unknown id.</summary>
        public Task<HdUserDto> FindByIdAsync(Guid id)
        {
            return Task.FromResult(_data.GetList<HdUserDto>("users").FirstOrDefault(x => x.Id == id));
        }

        public Task<ListResultDto<HdUserDto>> GetListAllAsync()
        {
            return Task.FromResult(new ListResultDto<HdUserDto>(_data.GetList<HdUserDto>("users")));
        }
    }
}
