// Stand-in for Volo.Abp.AspNetCore.Mvc and the sign-in service (not served): app services become MVC
// controllers resolved from DI (route api/app/{service}/{method}, verb from the method name), one unit of work
// per action, UserFriendlyException -> 403 and an unknown entity -> 404. Sign-in stand-in: the header
// X-User-Id signs the request in as that user, holding every permission; X-Tenant-Id sets the tenant.
// POST /api/distributed-events/{EventName} stands in for the message broker.
using System;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Application;
using Volo.Abp.Domain.Entities;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.AspNetCore.Mvc
{
    /// <summary>
    /// ConfigureServices adds every module assembly as an MVC part, lets IsRemoteService pick the
    /// controllers, and puts the route convention, the unit-of-work filter and the exception filter
    /// on them; controllers come from DI. UserIdHeaderAuthenticationHandler signs each request in.
    /// UseCurrentUserAndTenant then copies that sign-in and the tenant header into ICurrentUser and
    /// ICurrentTenant for the rest of the pipeline, so it must run after authentication. Each
    /// action runs in a new unit of work, which completes only when the action succeeded or its
    /// exception was handled.
    /// </summary>
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpAspNetCoreMvcModule : AbpModule
    {
        public const string AuthenticationScheme = "X-User-Id";

        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var assemblies = context.Services.GetSingletonInstance<IModuleContainer>().Modules.Select(m => m.Assembly).Distinct().ToList();
            context.Services.AddControllers(options =>
                {
                    options.Conventions.Add(new AbpRemoteServiceConvention());
                    options.Filters.Add<AbpUnitOfWorkActionFilter>();
                    options.Filters.Add<AbpExceptionFilter>();
                })
                .ConfigureApplicationPartManager(manager =>
                {
                    foreach (var assembly in assemblies.Where(a => manager.ApplicationParts.OfType<AssemblyPart>().All(p => p.Assembly != a)))
                    {
                        manager.ApplicationParts.Add(new AssemblyPart(assembly));
                    }
                    manager.FeatureProviders.Add(new AbpRemoteServiceControllerFeatureProvider());
                });
            context.Services.AddSingleton<IControllerActivator, ServiceBasedControllerActivator>();
            context.Services.AddAuthentication(AuthenticationScheme)
                .AddScheme<AuthenticationSchemeOptions, UserIdHeaderAuthenticationHandler>(AuthenticationScheme, null);
            context.Services.AddAuthorization();
            context.Services.AddSingleton<IAuthorizationPolicyProvider, EveryPermissionPolicyProvider>();
        }

        internal static bool IsRemoteService(Type type)
        {
            return type.IsClass && type.IsPublic && !type.IsAbstract && !type.IsGenericType
                && typeof(IRemoteService).IsAssignableFrom(type)
                && type.GetCustomAttribute<RemoteServiceAttribute>(true)?.IsEnabled != false;
        }
    }

    public class AbpRemoteServiceControllerFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo typeInfo)
        {
            return AbpAspNetCoreMvcModule.IsRemoteService(typeInfo);
        }
    }

    /// <summary>Routes app-service actions as api/app/{service}/{method} in kebab case: the service is the class
    /// name less AppService/ApplicationService/Service, the method its name less Async. GET for Get*, PUT for
    /// Update*/Put*, DELETE for Delete*/Remove*, else POST. Complex inputs come from the JSON body, except on
    /// GET and DELETE, where they come from the query string like simple ones.</summary>
    public class AbpRemoteServiceConvention : IApplicationModelConvention
    {
        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => AbpAspNetCoreMvcModule.IsRemoteService(c.ControllerType)))
            {
                var service = Regex.Replace(controller.ControllerType.Name, "(ApplicationService|AppService|Service)$", "");
                foreach (var action in controller.Actions.ToList())
                {
                    if (action.ActionMethod.GetCustomAttribute<RemoteServiceAttribute>(true)?.IsEnabled == false)
                    {
                        controller.Actions.Remove(action);
                        continue;
                    }
                    var name = Regex.Replace(action.ActionMethod.Name, "Async$", "");
                    // No method maps to PATCH here, unlike ABP, which sends Patch* methods as
                    // PATCH.
                    var verb = GetHttpVerb(name);
                    var selector = action.Selectors.First();
                    // The whole method name stays in the route and an id parameter is read from
                    // the query, unlike ABP, which drops the verb prefix and puts id in the path.
                    // GetListAsync on BookAppService is GET api/app/book/get-list here but GET
                    // api/app/book in ABP, and GetAsync(id) is GET api/app/book/get?id=… here but
                    // api/app/book/{id} there.
                    selector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute($"api/app/{ToKebabCase(service)}/{ToKebabCase(name)}"));
                    selector.ActionConstraints.Add(new HttpMethodActionConstraint(new[] { verb }));
                    selector.EndpointMetadata.Add(new HttpMethodMetadata(new[] { verb }));
                    foreach (var parameter in action.Parameters)
                    {
                        var fromBody = (verb == "POST" || verb == "PUT") && !IsSimple(parameter.ParameterType);
                        parameter.BindingInfo ??= new BindingInfo();
                        parameter.BindingInfo.BindingSource = fromBody ? BindingSource.Body : BindingSource.Query;
                    }
                }
            }
        }

        private static string GetHttpVerb(string name)
        {
            if (name.StartsWith("Get")) return "GET";
            if (name.StartsWith("Update") || name.StartsWith("Put")) return "PUT";
            if (name.StartsWith("Delete") || name.StartsWith("Remove")) return "DELETE";
            return "POST";
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static string ToKebabCase(string name)
        {
            return Regex.Replace(name, "(?<=[a-z0-9])([A-Z])|(?<=[A-Z])([A-Z][a-z])", "-$1$2").ToLowerInvariant();
        }
    }

    public class AbpUnitOfWorkActionFilter : IAsyncActionFilter
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public AbpUnitOfWorkActionFilter(IUnitOfWorkManager unitOfWorkManager)
        {
            _unitOfWorkManager = unitOfWorkManager;
        }

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
            {
                var result = await next();
                if (result.Exception == null || result.ExceptionHandled)
                {
                    await uow.CompleteAsync();
                }
            }
        }
    }

    public class AbpExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            var status = context.Exception switch
            {
                UserFriendlyException => StatusCodes.Status403Forbidden,
                EntityNotFoundException => StatusCodes.Status404NotFound,
                _ => 0
            };
            // Any other exception is left unhandled and reaches the host as it is, unlike ABP,
            // which turns every exception into its error JSON, with 500 for kinds it does not
            // know.
            if (status == 0)
            {
                return;
            }
            context.Result = new ObjectResult(new { error = new { message = context.Exception.Message } }) { StatusCode = status };
            context.ExceptionHandled = true;
        }
    }

    public class UserIdHeaderAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public UserIdHeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var header = Request.Headers["X-User-Id"].ToString();
            if (string.IsNullOrEmpty(header))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            if (!Guid.TryParse(header, out var userId))
            {
                return Task.FromResult(AuthenticateResult.Fail("X-User-Id is not a Guid."));
            }
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId.ToString()) }, Scheme.Name);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
        }
    }

    /// <summary>Every policy (permission) name is granted to any signed-in user.</summary>
    public class EveryPermissionPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        public EveryPermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
        }

        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            return await base.GetPolicyAsync(policyName) ?? new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();
        }
    }

    public static class AbpApplicationBuilderExtensions
    {
        /// <summary>Sets the current user and tenant of the request from the sign-in and the X-Tenant-Id header.</summary>
        public static IApplicationBuilder UseCurrentUserAndTenant(this IApplicationBuilder app)
        {
            return app.Use(async (httpContext, next) =>
            {
                var userId = Guid.TryParse(httpContext.User.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : (Guid?)null;
                var tenantId = Guid.TryParse(httpContext.Request.Headers["X-Tenant-Id"].ToString(), out var tid) ? tid : (Guid?)null;
                using (httpContext.RequestServices.GetRequiredService<ICurrentUser>().Change(userId))
                using (httpContext.RequestServices.GetRequiredService<ICurrentTenant>().Change(tenantId))
                {
                    await next();
                }
            });
        }

        /// <summary>POST /api/distributed-events/{eventName} with a JSON body publishes that event as another service would.</summary>
        public static IEndpointRouteBuilder MapDistributedEventBroker(this IEndpointRouteBuilder endpoints)
        {
            endpoints.MapPost("/api/distributed-events/{eventName}", async (string eventName, HttpRequest request, IDistributedEventBus eventBus) =>
            {
                var eventType = eventBus.FindEventType(eventName);
                if (eventType == null)
                {
                    return Results.NotFound(new { error = new { message = $"No handler here takes the event {eventName}." } });
                }
                var eventData = await JsonSerializer.DeserializeAsync(request.Body, eventType, new JsonSerializerOptions(JsonSerializerDefaults.Web));
                await eventBus.PublishAsync(eventType, eventData, onUnitOfWorkComplete: false);
                return Results.Accepted();
            });
            return endpoints;
        }
    }
}
