// Stand-in for the Jalrinix.NotificationManagement notification service (not available here): logs each notification and keeps nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.NotificationManagement.Notifications
{
    public enum NotificationSeverity
    {
        Info,
        Warn,
        Error
    }

    public enum NotificationType
    {
        System,
        Other
    }

    public class CreateNotificationBodyDto
    {
        public string Content { get; set; }

        public string MessageType { get; set; }
    }

    public class CreateNotificationDto
    {
        public List<Guid> TargetUserIds { get; set; } = new List<Guid>();

        public NotificationSeverity Severity { get; set; }

        public string Sender { get; set; }

        public CreateNotificationBodyDto Body { get; set; }

        public NotificationType NotificationType { get; set; }
    }

    public interface INotificationAppService
    {
        Task CreateNotificationAsync(CreateNotificationDto input);
    }

    public class StandInNotificationAppService : INotificationAppService, ITransientDependency
    {
        private readonly ILogger<StandInNotificationAppService> _logger;

        public StandInNotificationAppService(ILogger<StandInNotificationAppService> logger)
        {
            _logger = logger;
        }

        public Task CreateNotificationAsync(CreateNotificationDto input)
        {
            _logger.LogInformation("Notification ({Severity}, {Type}) from {Sender} to {Users}: [{MessageType}] {Content}",
                input.Severity, input.NotificationType, input.Sender, string.Join(",", input.TargetUserIds),
                input.Body?.MessageType, input.Body?.Content);
            return Task.CompletedTask;
        }
    }
}
