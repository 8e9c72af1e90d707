// Stand-in for the Jalrinix.TerminalManagement Wi-Fi record service (not available here): reads "wifiRecords" from stubs/services.json.
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.StandIns;
using Jalrinix.TerminalManagement.App;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.TerminalManagement.AppRecord
{
    public class ImeiRecordSearchInput : PagedResultRequestDto
    {
        public string Imei { get; set; }
    }

    public interface IAppWifiRecordAppService
    {
        Task<PagedResultDto<AppWifiRecordDto>> GetListByImeiAsync(ImeiRecordSearchInput input);
    }

    /// <summary>A terminal's sightings, newest first, one page of them.</summary>
    public class StandInAppWifiRecordAppService : IAppWifiRecordAppService, ITransientDependency
    {
        private readonly StandInData _data;

        public StandInAppWifiRecordAppService(StandInData data)
        {
            _data = data;
        }

        public Task<PagedResultDto<AppWifiRecordDto>> GetListByImeiAsync(ImeiRecordSearchInput input)
        {
            var all = _data.GetList<AppWifiRecordDto>("wifiRecords")
                .Where(x => string.Equals(x.Imei, input.Imei, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.RecordTime)
                .ToList();
            var page = all.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            return Task.FromResult(new PagedResultDto<AppWifiRecordDto>(all.Count, page));
        }
    }
}
