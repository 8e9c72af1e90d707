// Stand-in for the modules of Volo.Abp.Ddd.Domain and Volo.Abp.Ddd.Application (not served): registers the
// stand-in services and, with no Autofac here, hands conventionally registered classes their property
// services (ServiceProvider, CurrentUser, Logger, ...) through a registration factory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace Volo.Abp.Domain
{
    public class AbpDddDomainModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddLogging();
            context.Services.AddLocalization();
            context.Services.AddDistributedMemoryCache();
            context.Services.AddTransient(typeof(IDistributedCache<>), typeof(DistributedCache<>));
        }

        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            var types = services.Where(d => !d.IsKeyedService && d.ImplementationType != null && !d.ImplementationType.IsGenericTypeDefinition)
                .Select(d => d.ImplementationType).Distinct().ToList();
            var handlers = types.Where(t => Implements(t, typeof(ILocalEventHandler<>)) || Implements(t, typeof(IDistributedEventHandler<>))).ToList();
            var jobs = types.Where(t => Implements(t, typeof(IBackgroundJob<>)) || Implements(t, typeof(IAsyncBackgroundJob<>))).ToList();
            Configure<AbpEventHandlerOptions>(options => options.Handlers.AddRange(handlers));
            Configure<AbpBackgroundJobOptions>(options => options.Jobs.AddRange(jobs));
            AbpServiceFactory.UseFactories(services);
        }

        private static bool Implements(Type type, Type genericInterface)
        {
            return !type.IsAbstract && type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface);
        }
    }
}

namespace Volo.Abp.Application
{
    [DependsOn(typeof(Volo.Abp.Domain.AbpDddDomainModule))]
    public class AbpDddApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.DependencyInjection
{
    /// <summary>Replaces the registrations of conventionally registered classes by factories that create the
    /// class and then set its public settable properties whose type the container serves.</summary>
    public static class AbpServiceFactory
    {
        public static void UseFactories(IServiceCollection services)
        {
            for (var i = 0; i < services.Count; i++)
            {
                var descriptor = services[i];
                var type = descriptor.IsKeyedService ? null : descriptor.ImplementationType;
                if (type == null || type.IsGenericTypeDefinition || !IsConventional(type) || !GetInjectableProperties(type).Any())
                {
                    continue;
                }
                services[i] = ServiceDescriptor.Describe(descriptor.ServiceType, sp => Create(sp, type), descriptor.Lifetime);
            }
        }

        public static object Create(IServiceProvider serviceProvider, Type type)
        {
            var instance = ActivatorUtilities.CreateInstance(serviceProvider, type);
            foreach (var property in GetInjectableProperties(type))
            {
                var value = serviceProvider.GetService(property.PropertyType);
                if (value != null)
                {
                    property.SetValue(instance, value);
                }
            }
            return instance;
        }

        private static bool IsConventional(Type type)
        {
            return typeof(ITransientDependency).IsAssignableFrom(type)
                || typeof(IScopedDependency).IsAssignableFrom(type)
                || typeof(ISingletonDependency).IsAssignableFrom(type);
        }

        /// <summary>
        /// Only public, settable, non-indexed properties of an interface type or IServiceProvider
        /// are filled here; ABP with Autofac also fills class-typed properties the container
        /// serves.
        /// </summary>
        private static IEnumerable<System.Reflection.PropertyInfo> GetInjectableProperties(Type type)
        {
            return type.GetProperties().Where(p => p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
                && (p.PropertyType.IsInterface || p.PropertyType == typeof(IServiceProvider)));
        }
    }
}
