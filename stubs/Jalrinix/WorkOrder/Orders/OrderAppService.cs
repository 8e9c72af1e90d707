// Stand-in for the Jalrinix.WorkOrder order service (not available here): reads "orders" from stubs/services.json; publishing and rescheduling are only logged.
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.StandIns;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.WorkOrder.Orders
{
    public interface IOrderAppService
    {
        Task<OrderDto> GetByCodeAsync(string code);

        Task PublishAsync(PublishOrderDto input);

        Task UpdateOrderPlanStartTimeAsync(UpdateOrderPlanStartTimeDto input);
    }

    public class StandInOrderAppService : IOrderAppService, ITransientDependency
    {
        private readonly StandInData _data;
        private readonly ILogger<StandInOrderAppService> _logger;

        public StandInOrderAppService(StandInData data, ILogger<StandInOrderAppService> logger)
        {
            _data = data;
            _logger = logger;
        }

        /// <summary>An unknown code throws <see cref="EntityNotFoundException"/>.</summary>
        public Task<OrderDto> GetByCodeAsync(string code)
        {
            var order = _data.GetList<OrderDto>("orders").FirstOrDefault(x => x.Code == code);
            if (order == null)
            {
                throw new EntityNotFoundException(typeof(OrderDto), code);
            }
            return Task.FromResult(order);
        }

        public Task PublishAsync(PublishOrderDto input)
        {
            _logger.LogInformation("Work order {Code} published to the work-order service, plan start {PlanStartTime}, remark {Remark}", input.Code, input.PlanStartTime, input.Remark);
            return Task.CompletedTask;
        }

        public Task UpdateOrderPlanStartTimeAsync(UpdateOrderPlanStartTimeDto input)
        {
            _logger.LogInformation("Work order {Code} plan start moved to {PlanStartTime}, remark {Remark}", input.Code, input.PlanStartTime, input.Remark);
            return Task.CompletedTask;
        }
    }
}
