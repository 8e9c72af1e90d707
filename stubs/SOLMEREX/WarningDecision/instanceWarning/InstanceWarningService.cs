// Stand-in for the SOLMEREX.WarningDecision instance-warning service (not available here): reads "warnings" from stubs/services.json.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.StandIns;
using SOLMEREX.WarningDecision.instanceWarning.Dto;
using Volo.Abp.DependencyInjection;

namespace SOLMEREX.WarningDecision.instanceWarning
{
    public interface IInstanceWarningService
    {
        Task<List<InstanceWarningDto>> GetInstanceWarningByFieldId(FieldIdInput input);
    }

    public class StandInInstanceWarningService : IInstanceWarningService, ITransientDependency
    {
        private readonly StandInData _data;

        public StandInInstanceWarningService(StandInData data)
        {
            _data = data;
        }

        public Task<List<InstanceWarningDto>> GetInstanceWarningByFieldId(FieldIdInput input)
        {
            return Task.FromResult(_data.GetList<InstanceWarningDto>("warnings")
                .Where(x => x.FieldId == input.FieldId && x.AssetModelType == input.AssetModelType)
                .ToList());
        }
    }
}
