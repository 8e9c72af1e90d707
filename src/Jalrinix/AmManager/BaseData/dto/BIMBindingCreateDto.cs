/*
 * Create input that binds one asset, by AssetId, to a BIMCode.
 */
using System;

namespace Jalrinix.AmManager.BaseData.dto
{
    public class BIMBindingCreateDto
    {
        public Guid AssetId { get; set; }

        public string BIMCode { get; set; }
    }
}
