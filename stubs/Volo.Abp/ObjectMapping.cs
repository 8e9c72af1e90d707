// Stand-in for Volo.Abp.ObjectMapping and Volo.Abp.AutoMapper (not served): IObjectMapper over one AutoMapper
// configuration built from the modules' profiles; AddMaps(validate: true) asserts those profiles' maps when
// the application initializes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);

        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }

    public interface IObjectMapper<TContext> : IObjectMapper
    {
    }
}

namespace Volo.Abp.AutoMapper
{
    [DependsOn(typeof(Volo.Abp.Domain.AbpDddDomainModule))]
    public class AbpAutoMapperModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IMapper>(sp =>
            {
                var options = sp.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value;
                var configuration = new MapperConfiguration(cfg =>
                {
                    foreach (var configurator in options.Configurators)
                    {
                        configurator(cfg);
                    }
                });
                foreach (var profileType in options.ValidatingProfiles)
                {
                    ((global::AutoMapper.Internal.IGlobalConfiguration)configuration).AssertConfigurationIsValid(profileType.FullName);
                }
                return configuration.CreateMapper();
            });
            context.Services.AddAutoMapperObjectMapper();
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            context.ServiceProvider.GetRequiredService<IMapper>();
        }
    }

    public class AbpAutoMapperOptions
    {
        /// <summary>
        /// Configurators here receive AutoMapper's expression itself, whereas ABP's receive a
        /// context that also carries the service provider.
        /// </summary>
        public List<Action<IMapperConfigurationExpression>> Configurators { get; } = new List<Action<IMapperConfigurationExpression>>();

        public HashSet<Type> ValidatingProfiles { get; } = new HashSet<Type>();

        public void AddMaps<TModule>(bool validate = false)
        {
            var assembly = typeof(TModule).Assembly;
            Configurators.Add(cfg => cfg.AddMaps(assembly));
            if (validate)
            {
                foreach (var profileType in assembly.GetTypes().Where(t => typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    ValidatingProfiles.Add(profileType);
                }
            }
        }
    }

    public class AutoMapperObjectMapper : IObjectMapper
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IMapper mapper)
        {
            _mapper = mapper;
        }

        public TDestination Map<TSource, TDestination>(TSource source)
        {
            // This goes straight to AutoMapper; ABP's object mapper first uses a registered
            // IObjectMapper<TSource, TDestination> for the type pair when there is one.
            return source == null ? default : _mapper.Map<TSource, TDestination>(source);
        }

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            // A null source is passed on to AutoMapper here, whereas ABP's object mapper returns
            // default for it before mapping.
            return _mapper.Map(source, destination);
        }
    }

    public class AutoMapperObjectMapper<TContext> : AutoMapperObjectMapper, IObjectMapper<TContext>
    {
        public AutoMapperObjectMapper(IMapper mapper) : base(mapper)
        {
        }
    }

    public static class AbpAutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper(this IServiceCollection services)
        {
            return services.AddTransient<IObjectMapper, AutoMapperObjectMapper>();
        }

        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        {
            return services.AddTransient<IObjectMapper<TContext>, AutoMapperObjectMapper<TContext>>();
        }
    }

    public static class AbpAutoMapperExpressionExtensions
    {
        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> mappingExpression, Expression<Func<TDestination, TMember>> destinationMember)
        {
            return mappingExpression.ForMember(destinationMember, options => options.Ignore());
        }
    }
}
