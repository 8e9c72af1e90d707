// Stand-in for the Jalrinix.Common dictionary-category service (not available here): reads "dictionaryCategories" from stubs/services.json.
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.StandIns;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.Common.Dictionaries
{
    public class GetDictionaryCategoryInput : PagedResultRequestDto
    {
    }

    public class DictionaryCategoryDto
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }

    public interface IDictionaryCategoryAppService
    {
        Task<PagedResultDto<DictionaryCategoryDto>> GetListAsync(GetDictionaryCategoryInput input);
    }

    public class StandInDictionaryCategoryAppService : IDictionaryCategoryAppService, ITransientDependency
    {
        private readonly StandInData _data;

        public StandInDictionaryCategoryAppService(StandInData data)
        {
            _data = data;
        }

        public Task<PagedResultDto<DictionaryCategoryDto>> GetListAsync(GetDictionaryCategoryInput input)
        {
            var all = _data.GetList<DictionaryCategoryDto>("dictionaryCategories");
            var page = all.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            return Task.FromResult(new PagedResultDto<DictionaryCategoryDto>(all.Count, page));
        }
    }
}
