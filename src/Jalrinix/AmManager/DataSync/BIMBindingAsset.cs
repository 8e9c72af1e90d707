using System;
using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// 资产与BIM编码的绑定
    /// </summary>
    public class BIMBindingAsset : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid AssetId { get; set; }

        public string BIMCode { get; set; }

        /// <summary>
        /// 随模型实例的BIM编码同步（手动设置编码前为true）
        /// </summary>
        public bool IsInherit { get; set; } = true;

        /// <summary>
        /// AssetId as text (the Excel column), so an exported file imports again; not stored.
        /// </summary>
        [NotMapped]
        public string AssetCode
        {
            get => AssetId.ToString();
            set => AssetId = Guid.Parse(value);
        }

        public BIMBindingAsset()
        {
        }

        public BIMBindingAsset(Guid id) : base(id)
        {
        }
    }
}
