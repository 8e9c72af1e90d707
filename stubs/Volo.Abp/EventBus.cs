// Stand-in for Volo.Abp.EventBus (not served): the local bus (entity-change events after SaveChanges) and the
// distributed bus. Each handler runs in its own DI scope and unit of work. Distributed events that no handler
// here takes are logged as sent to the other services; POST /api/distributed-events/{EventName} on the host
// stands in for the message broker that brings other services' events in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;

namespace Volo.Abp.Domain.Entities.Events
{
    /// <summary>Published after SaveChanges for an entity that was created, updated or deleted.</summary>
    public class EntityChangedEventData<TEntity>
    {
        public TEntity Entity { get; }

        public EntityChangedEventData(TEntity entity)
        {
            Entity = entity;
        }
    }
}

namespace Volo.Abp.EventBus
{
    public interface IEventHandler
    {
    }

    public interface ILocalEventHandler<in TEvent> : IEventHandler
    {
        Task HandleEventAsync(TEvent eventData);
    }

    /// <summary>The handler types found at registration, by the event type they take.</summary>
    public class AbpEventHandlerOptions
    {
        public List<Type> Handlers { get; } = new List<Type>();

        public IEnumerable<Type> GetHandlerTypes(Type handlerInterface, Type eventType)
        {
            var closed = handlerInterface.MakeGenericType(eventType);
            return Handlers.Where(closed.IsAssignableFrom);
        }

        public IEnumerable<Type> GetEventTypes(Type handlerInterface)
        {
            return Handlers.SelectMany(h => h.GetInterfaces())
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == handlerInterface)
                .Select(i => i.GetGenericArguments()[0])
                .Distinct();
        }
    }

    public static class EventHandlerInvoker
    {
        /// <summary>Calls each handler of <paramref name="handlerInterface"/>&lt;eventType&gt; in its own scope and unit of work.</summary>
        public static async Task<int> InvokeAsync(IServiceProvider serviceProvider, Type handlerInterface, Type eventType, object eventData)
        {
            var handlerTypes = serviceProvider.GetRequiredService<IOptions<AbpEventHandlerOptions>>().Value
                .GetHandlerTypes(handlerInterface, eventType).ToList();
            var method = handlerInterface.MakeGenericType(eventType).GetMethod("HandleEventAsync");
            foreach (var handlerType in handlerTypes)
            {
                using (var uow = serviceProvider.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true))
                {
                    var handler = uow.ServiceProvider.GetRequiredService(handlerType);
                    // Handlers run one after another, and the first exception ends the loop, so
                    // later handlers never run and this unit of work is not completed; ABP's bus
                    // runs the remaining handlers and rethrows afterwards.
                    await (Task)method.Invoke(handler, new[] { eventData });
                    await uow.CompleteAsync();
                }
            }
            return handlerTypes.Count;
        }
    }
}

namespace Volo.Abp.EventBus.Local
{
    public interface ILocalEventBus
    {
        Task PublishAsync(Type eventType, object eventData);
    }

    public class LocalEventBus : ILocalEventBus, ISingletonDependency
    {
        private readonly IServiceProvider _serviceProvider;

        public LocalEventBus(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// This dispatches at once, even inside a unit of work; ABP's local bus by default waits
        /// until the current unit of work completes, and it also offers a generic overload.
        /// </summary>
        public Task PublishAsync(Type eventType, object eventData)
        {
            return EventHandlerInvoker.InvokeAsync(_serviceProvider, typeof(ILocalEventHandler<>), eventType, eventData);
        }
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent> : IEventHandler
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true) where TEvent : class;

        Task PublishAsync(Type eventType, object eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true);

        /// <summary>The event type that a broker message of this name carries (full or short type name), or null.</summary>
        Type FindEventType(string eventName);
    }

    public class DistributedEventBus : IDistributedEventBus, ISingletonDependency
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly ILogger<DistributedEventBus> _logger;

        public DistributedEventBus(IServiceProvider serviceProvider, IUnitOfWorkManager unitOfWorkManager, ILogger<DistributedEventBus> logger)
        {
            _serviceProvider = serviceProvider;
            _unitOfWorkManager = unitOfWorkManager;
            _logger = logger;
        }

        public Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true) where TEvent : class
        {
            return PublishAsync(typeof(TEvent), eventData, onUnitOfWorkComplete, useOutbox);
        }

        /// <summary>
        /// useOutbox is ignored here, while ABP writes the event to an outbox when one is
        /// configured.
        /// </summary>
        public Task PublishAsync(Type eventType, object eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true)
        {
            if (onUnitOfWorkComplete && _unitOfWorkManager.Current != null)
            {
                _unitOfWorkManager.Current.OnCompleted(() => DispatchAsync(eventType, eventData));
                return Task.CompletedTask;
            }
            return DispatchAsync(eventType, eventData);
        }

        public Type FindEventType(string eventName)
        {
            return _serviceProvider.GetRequiredService<IOptions<EventBus.AbpEventHandlerOptions>>().Value
                .GetEventTypes(typeof(IDistributedEventHandler<>))
                .FirstOrDefault(t => t.FullName == eventName || t.Name == eventName);
        }

        private async Task DispatchAsync(Type eventType, object eventData)
        {
            var handled = await EventBus.EventHandlerInvoker.InvokeAsync(_serviceProvider, typeof(IDistributedEventHandler<>), eventType, eventData);
            // An event with no handler here is only logged; ABP's distributed bus with a broker
            // would send it to that broker.
            _logger.LogInformation(handled == 0 ? "Distributed event {EventName} sent to the other services: {EventData}" : "Distributed event {EventName} handled here: {EventData}",
                eventType.FullName, JsonSerializer.Serialize(eventData, eventType));
        }
    }
}
