// Stand-in for Volo.Abp.Ddd.Application.Contracts (not served): the DTO base classes and paging inputs.
using System;
using System.Collections.Generic;

namespace Volo.Abp.Application.Dtos
{
    /// <summary>
    /// ListResultDto.Items never reads as null: an unset list is replaced by an empty one on first
    /// read.
    /// </summary>
    public interface IEntityDto<TKey>
    {
        TKey Id { get; set; }
    }

    [Serializable]
    public abstract class EntityDto
    {
    }

    [Serializable]
    public abstract class EntityDto<TKey> : EntityDto, IEntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    [Serializable]
    public abstract class CreationAuditedEntityDto<TKey> : EntityDto<TKey>
    {
        public DateTime CreationTime { get; set; }

        public Guid? CreatorId { get; set; }
    }

    [Serializable]
    public abstract class AuditedEntityDto<TKey> : CreationAuditedEntityDto<TKey>
    {
        public DateTime? LastModificationTime { get; set; }

        public Guid? LastModifierId { get; set; }
    }

    public interface ILimitedResultRequest
    {
        int MaxResultCount { get; set; }
    }

    public interface IPagedResultRequest : ILimitedResultRequest
    {
        int SkipCount { get; set; }
    }

    public interface ISortedResultRequest
    {
        string Sorting { get; set; }
    }

    [Serializable]
    public class LimitedResultRequestDto : ILimitedResultRequest
    {
        /// <summary>
        /// Neither count is range-checked here, unlike ABP, which rejects a MaxResultCount below 1
        /// or above 1000.
        /// </summary>
        public virtual int MaxResultCount { get; set; } = 10;
    }

    [Serializable]
    public class PagedResultRequestDto : LimitedResultRequestDto, IPagedResultRequest
    {
        public virtual int SkipCount { get; set; }
    }

    [Serializable]
    public class PagedAndSortedResultRequestDto : PagedResultRequestDto, ISortedResultRequest
    {
        public virtual string Sorting { get; set; }
    }

    [Serializable]
    public class ListResultDto<T>
    {
        public IReadOnlyList<T> Items
        {
            get { return _items ?? (_items = new List<T>()); }
            set { _items = value; }
        }
        private IReadOnlyList<T> _items;

        public ListResultDto()
        {
        }

        public ListResultDto(IReadOnlyList<T> items)
        {
            Items = items;
        }
    }

    [Serializable]
    public class PagedResultDto<T> : ListResultDto<T>
    {
        public long TotalCount { get; set; }

        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items)
        {
            TotalCount = totalCount;
        }
    }
}
