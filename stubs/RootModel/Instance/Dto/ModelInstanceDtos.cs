// Stand-in for the RootModel instance contracts (not available here): a model instance, its field groups and the groups' field links.
using System;

namespace RootModel.Instance.Dto
{
    public class ModelInstanceDto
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

        /// <summary>Changes whenever the instance's fields or groups change; null when never versioned.</summary>
        public string Version { get; set; }

        /// <summary>Null when the instance is not linked to a BIM element.</summary>
        public string BIMCode { get; set; }
    }

    public class ModelInstanceCustomFieldGroupDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int Sort { get; set; }

        public Guid? ParentId { get; set; }

        public Guid? RootestGroupId { get; set; }
    }

    /// <summary>Puts one instance field into one group.</summary>
    public class ModelInstanceCustomFieldGroupDetailDto
    {
        public Guid Id { get; set; }

        public Guid FieldId { get; set; }

        public Guid GroupId { get; set; }
    }
}
