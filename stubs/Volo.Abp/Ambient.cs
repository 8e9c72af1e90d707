// Stand-in for the ambient services of Volo.Abp.MultiTenancy, Volo.Abp.Users, Volo.Abp.Timing and
// Volo.Abp.Guids (not served): current tenant and user (held per async flow), clock, Guid generator.
using System;
using System.Threading;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }

        string Name { get; }

        bool IsAvailable { get; }

        IDisposable Change(Guid? id, string name = null);
    }

    [Dependency(TryRegister = true)]
    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private static readonly AsyncLocal<Tuple<Guid?, string>> Current = new AsyncLocal<Tuple<Guid?, string>>();

        public Guid? Id => Current.Value?.Item1;

        public string Name => Current.Value?.Item2;

        public bool IsAvailable => Id.HasValue;

        public IDisposable Change(Guid? id, string name = null)
        {
            var parent = Current.Value;
            Current.Value = Tuple.Create(id, name);
            return new DisposeAction(() => Current.Value = parent);
        }
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        bool IsAuthenticated { get; }

        Guid? Id { get; }

        /// <summary>Signs the current async flow in as the given user (null signs out) until disposed.</summary>
        IDisposable Change(Guid? id);
    }

    [Dependency(TryRegister = true)]
    public class CurrentUser : ICurrentUser, ISingletonDependency
    {
        private static readonly AsyncLocal<Tuple<Guid?>> Current = new AsyncLocal<Tuple<Guid?>>();

        public bool IsAuthenticated => Id.HasValue;

        public Guid? Id => Current.Value?.Item1;

        /// <summary>
        /// ABP's own ICurrentUser has no Change. It reads the user from the current principal's
        /// claims, whereas this stub keeps only an id for each async flow.
        /// </summary>
        public IDisposable Change(Guid? id)
        {
            var parent = Current.Value;
            Current.Value = Tuple.Create(id);
            return new DisposeAction(() => Current.Value = parent);
        }
    }
}

namespace Volo.Abp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    [Dependency(TryRegister = true)]
    public class Clock : IClock, ISingletonDependency
    {
        /// <summary>
        /// Always returns local time, unlike ABP's Clock, which follows AbpClockOptions.Kind and
        /// can return UTC.
        /// </summary>
        public virtual DateTime Now => DateTime.Now;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    [Dependency(TryRegister = true)]
    public class GuidGenerator : IGuidGenerator, ISingletonDependency
    {
        public Guid Create()
        {
            return Guid.NewGuid();
        }
    }
}
