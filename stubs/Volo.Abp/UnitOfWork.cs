// Stand-in for Volo.Abp.Uow (not served): units of work. A unit of work owns a DI scope and the DbContexts
// created in it; CompleteAsync saves them, then runs what was queued for after completion (distributed
// events, background jobs). [UnitOfWork] is a marker only: there are no interceptors here.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Uow
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public class UnitOfWorkAttribute : Attribute
    {
    }

    public interface IUnitOfWork : IDisposable
    {
        IServiceProvider ServiceProvider { get; }

        TDbContext GetOrCreateDbContext<TDbContext>() where TDbContext : DbContext;

        Task SaveChangesAsync(CancellationToken cancellationToken = default);

        Task CompleteAsync(CancellationToken cancellationToken = default);

        /// <summary>Runs the handler once this unit of work has completed (saved).</summary>
        void OnCompleted(Func<Task> handler);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Current { get; }

        /// <summary>Joins the current unit of work unless there is none or <paramref name="requiresNew"/> is true.</summary>
        IUnitOfWork Begin(bool requiresNew = false);
    }

    public class UnitOfWorkManager : IUnitOfWorkManager, ISingletonDependency
    {
        private static readonly AsyncLocal<UnitOfWork> CurrentUow = new AsyncLocal<UnitOfWork>();
        private readonly IServiceScopeFactory _scopeFactory;

        public UnitOfWorkManager(IServiceScopeFactory scopeFactory)
        {
            _scopeFactory = scopeFactory;
        }

        public IUnitOfWork Current => CurrentUow.Value;

        public IUnitOfWork Begin(bool requiresNew = false)
        {
            var outer = CurrentUow.Value;
            if (outer != null && !requiresNew)
            {
                return new ChildUnitOfWork(outer);
            }
            var uow = new UnitOfWork(_scopeFactory.CreateScope(), () => CurrentUow.Value = outer);
            CurrentUow.Value = uow;
            return uow;
        }
    }

    public class UnitOfWork : IUnitOfWork
    {
        private readonly IServiceScope _scope;
        private readonly Action _restoreOuter;
        private readonly Dictionary<Type, DbContext> _dbContexts = new Dictionary<Type, DbContext>();
        private readonly List<Func<Task>> _completedHandlers = new List<Func<Task>>();
        private bool _completed;
        private bool _disposed;

        public UnitOfWork(IServiceScope scope, Action restoreOuter)
        {
            _scope = scope;
            _restoreOuter = restoreOuter;
        }

        public IServiceProvider ServiceProvider => _scope.ServiceProvider;

        public TDbContext GetOrCreateDbContext<TDbContext>() where TDbContext : DbContext
        {
            if (_completed)
            {
                throw new AbpException("This unit of work has already completed.");
            }
            if (!_dbContexts.TryGetValue(typeof(TDbContext), out var dbContext))
            {
                dbContext = _scope.ServiceProvider.GetRequiredService<TDbContext>();
                _dbContexts[typeof(TDbContext)] = dbContext;
            }
            return (TDbContext)dbContext;
        }

        public async Task SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            foreach (var dbContext in _dbContexts.Values)
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }
        }

        public async Task CompleteAsync(CancellationToken cancellationToken = default)
        {
            if (_completed)
            {
                return;
            }
            await SaveChangesAsync(cancellationToken);
            _completed = true;
            // What was queued for after completion runs outside this unit of work, each in its own.
            _restoreOuter();
            for (var i = 0; i < _completedHandlers.Count; i++)
            {
                await _completedHandlers[i]();
            }
        }

        public void OnCompleted(Func<Task> handler)
        {
            _completedHandlers.Add(handler);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _restoreOuter();
            _scope.Dispose();
        }
    }

    /// <summary>A unit of work joined to an outer one: completing or disposing it leaves that to the outer one.</summary>
    public class ChildUnitOfWork : IUnitOfWork
    {
        private readonly IUnitOfWork _parent;

        public ChildUnitOfWork(IUnitOfWork parent)
        {
            _parent = parent;
        }

        public IServiceProvider ServiceProvider => _parent.ServiceProvider;

        public TDbContext GetOrCreateDbContext<TDbContext>() where TDbContext : DbContext => _parent.GetOrCreateDbContext<TDbContext>();

        public Task SaveChangesAsync(CancellationToken cancellationToken = default) => _parent.SaveChangesAsync(cancellationToken);

        public Task CompleteAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

        public void OnCompleted(Func<Task> handler) => _parent.OnCompleted(handler);

        public void Dispose()
        {
        }
    }
}
