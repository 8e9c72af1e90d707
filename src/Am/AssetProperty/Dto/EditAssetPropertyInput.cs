/*
 * Input for EditAssetPropertyAsync: Id picks the asset, and the remaining members carry its
 * editable values. It has no Code, Latitude, Longitude or Image1 to Image3.
 */
using System;
using System.Collections.Generic;

namespace Am.AssetProperty.Dto
{
    public class EditAssetPropertyInput
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Non-nullable, unlike the location ids, so omitting DeviceGroupId or DeviceStatuId sends
        /// Guid.Empty rather than null.
        /// </summary>
        public Guid DeviceGroupId { get; set; }

        public Guid DeviceStatuId { get; set; }

        public Guid? LbmId { get; set; }

        public Guid? PositionId { get; set; }

        public Guid? DepartmentId { get; set; }

        public Guid? GridId { get; set; }

        public string Image { get; set; }

        public string Description { get; set; }

        public string Specification { get; set; }

        public string Sequence { get; set; }

        public string ParentCode { get; set; }

        public int Level { get; set; }

        public bool Crucial { get; set; }

        /// <summary>
        /// With ValidOfMonth 6 and no ExpireDate, the expiry becomes six months from now; 0 makes
        /// it now.
        /// </summary>
        public int ValidOfMonth { get; set; }

        /// <summary>
        /// Now plus ValidOfMonth months when null.
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        public DateTime? EnableDate { get; set; }

        public string SystemType { get; set; }

        public string SystemTypeName { get; set; }

        /// <summary>
        /// The asset's tags after the edit.
        /// </summary>
        public List<string> Tags { get; set; }
    }
}
