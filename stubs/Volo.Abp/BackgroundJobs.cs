// Stand-in for Volo.Abp.BackgroundJobs (not served): an in-memory queue. A job enqueued inside a unit of work
// runs once that unit of work has completed; each job runs in its own DI scope and unit of work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;

namespace Volo.Abp.BackgroundJobs
{
    /// <summary>
    /// EnqueueAsync looks up the first registered job type that takes TArgs. It hands RunAsync to
    /// the current unit of work's OnCompleted, or runs and awaits it at once when there is none.
    /// RunAsync logs a failure instead of throwing.
    /// </summary>
    public enum BackgroundJobPriority
    {
        Low = 5,
        BelowNormal = 10,
        Normal = 15,
        AboveNormal = 20,
        High = 25
    }

    public interface IBackgroundJob<in TArgs>
    {
        void Execute(TArgs args);
    }

    public interface IAsyncBackgroundJob<in TArgs>
    {
        Task ExecuteAsync(TArgs args);
    }

    public abstract class BackgroundJob<TArgs> : IBackgroundJob<TArgs>
    {
        public ILogger<BackgroundJob<TArgs>> Logger { get; set; } = NullLogger<BackgroundJob<TArgs>>.Instance;

        public abstract void Execute(TArgs args);
    }

    public abstract class AsyncBackgroundJob<TArgs> : IAsyncBackgroundJob<TArgs>
    {
        public ILogger<AsyncBackgroundJob<TArgs>> Logger { get; set; } = NullLogger<AsyncBackgroundJob<TArgs>>.Instance;

        public abstract Task ExecuteAsync(TArgs args);
    }

    /// <summary>The job types found at registration.</summary>
    public class AbpBackgroundJobOptions
    {
        public List<Type> Jobs { get; } = new List<Type>();
    }

    public interface IBackgroundJobManager
    {
        Task<string> EnqueueAsync<TArgs>(TArgs args, BackgroundJobPriority priority = BackgroundJobPriority.Normal, TimeSpan? delay = null);
    }

    public class InMemoryBackgroundJobManager : IBackgroundJobManager, ISingletonDependency
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly ILogger<InMemoryBackgroundJobManager> _logger;

        public InMemoryBackgroundJobManager(IServiceProvider serviceProvider, IUnitOfWorkManager unitOfWorkManager, ILogger<InMemoryBackgroundJobManager> logger)
        {
            _serviceProvider = serviceProvider;
            _unitOfWorkManager = unitOfWorkManager;
            _logger = logger;
        }

        /// <summary>
        /// Priority and delay are ignored and a failed job is never retried, unlike ABP's default
        /// manager, which waits out the delay and retries failures.
        /// </summary>
        public async Task<string> EnqueueAsync<TArgs>(TArgs args, BackgroundJobPriority priority = BackgroundJobPriority.Normal, TimeSpan? delay = null)
        {
            var jobType = _serviceProvider.GetRequiredService<IOptions<AbpBackgroundJobOptions>>().Value.Jobs
                .FirstOrDefault(t => typeof(IBackgroundJob<TArgs>).IsAssignableFrom(t) || typeof(IAsyncBackgroundJob<TArgs>).IsAssignableFrom(t))
                ?? throw new AbpException($"No background job is registered for the args {typeof(TArgs).FullName}.");
            var jobId = Guid.NewGuid().ToString();
            if (_unitOfWorkManager.Current != null)
            {
                _unitOfWorkManager.Current.OnCompleted(() => RunAsync(jobType, jobId, args));
            }
            else
            {
                await RunAsync(jobType, jobId, args);
            }
            return jobId;
        }

        private async Task RunAsync<TArgs>(Type jobType, string jobId, TArgs args)
        {
            try
            {
                using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
                {
                    var job = uow.ServiceProvider.GetRequiredService(jobType);
                    if (job is IAsyncBackgroundJob<TArgs> asyncJob)
                    {
                        await asyncJob.ExecuteAsync(args);
                    }
                    else
                    {
                        ((IBackgroundJob<TArgs>)job).Execute(args);
                    }
                    await uow.CompleteAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Background job {JobId} ({JobType}) failed", jobId, jobType.FullName);
            }
        }
    }
}
