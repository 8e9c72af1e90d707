/*
 * Attachment record that points at an asset by AssetId and at a stored file by FileId. Unlike
 * Asset, it has no tenant or audit fields.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace AM.AssetManager
{
    /// <summary>
    /// 资产附件
    /// </summary>
    public class AssetAccessory : AggregateRoot<Guid>
    {
        public Guid AssetId { get; set; }

        public string Name { get; set; }

        public string FileId { get; set; }

        public string FileType { get; set; }

        public AssetAccessory()
        {
        }

        public AssetAccessory(Guid id) : base(id)
        {
        }
    }
}
