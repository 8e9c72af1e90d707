// Stand-in for the Jalrinix.WorkOrder order contracts (not available here): order DTOs, status and the order-changed event.
using System;
using System.Collections.Generic;

namespace Jalrinix.WorkOrder.Orders
{
    public enum OrderStatus
    {
        待处理,
        处理中,
        已处理,
        已回访,
        已完成,
        暂停中,
        已关闭
    }

    public class OrderDto
    {
        public string Code { get; set; }

        public string Title { get; set; }

        public OrderStatus Status { get; set; }

        /// <summary>False until the order has been published.</summary>
        public bool Started { get; set; }

        public DateTime? PlanStartTime { get; set; }
    }

    public class PublishOrderDto
    {
        public string Code { get; set; }

        public DateTime? PlanStartTime { get; set; }

        public string Remark { get; set; }
    }

    public class UpdateOrderPlanStartTimeDto
    {
        public string Code { get; set; }

        public DateTime? PlanStartTime { get; set; }

        public string Remark { get; set; }
    }

    /// <summary>Published by the work-order service whenever an order changes.</summary>
    public class OrderChangedEto
    {
        public Guid? TenantId { get; set; }

        public string Code { get; set; }

        public string Title { get; set; }

        public OrderStatus Status { get; set; }

        public List<Guid> CurrentHandlers { get; set; } = new List<Guid>();
    }
}
