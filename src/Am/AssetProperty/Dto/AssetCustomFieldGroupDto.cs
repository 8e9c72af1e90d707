using System;
using Volo.Abp.Application.Dtos;

namespace Am.AssetProperty.Dto
{
    /// <summary>
    /// A group of an asset's custom fields (also the create and update input).
    /// </summary>
    public class AssetCustomFieldGroupDto : EntityDto<Guid>
    {
        public Guid AssetId { get; set; }

        public string Name { get; set; }

        public int Sort { get; set; }

        public Guid? ParentId { get; set; }

        public Guid? InstanceCustomGroupId { get; set; }

        public Guid? RootestGroupId { get; set; }

        /// <summary>
        /// The group has fields.
        /// </summary>
        public bool IsLinkField { get; set; }
    }
}
