/*
 * Descriptive data of a model instance, filled field by field in GetInstanceRemoteAsync: name, LBM
 * id, description, specification, four image values and system type.
 */
using System;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// A model instance that assets are derived from.
    /// </summary>
    public class InstanceDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? LbmId { get; set; }

        public string Description { get; set; }

        public string Specification { get; set; }

        public string Image { get; set; }

        public string Image1 { get; set; }

        public string Image2 { get; set; }

        public string Image3 { get; set; }

        public string SystemType { get; set; }

        public string SystemTypeName { get; set; }
    }
}
