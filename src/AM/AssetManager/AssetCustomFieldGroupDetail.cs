/*
 * Join row between one AssetCustomField and one AssetCustomFieldGroup, keyed by an int. The
 * navigations are virtual so lazy-loading proxies can override them.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace AM.AssetManager
{
    /// <summary>
    /// 字段与分组的关联
    /// </summary>
    public class AssetCustomFieldGroupDetail : Entity<int>
    {
        public Guid FieldId { get; set; }

        public Guid GroupId { get; set; }

        public Guid? InstanceFieldGroupDetailId { get; set; }

        public virtual AssetCustomField Field { get; set; }

        public virtual AssetCustomFieldGroup Group { get; set; }
    }
}
