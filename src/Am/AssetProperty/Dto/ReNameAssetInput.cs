/*
 * Input for ReNameAssetPropertyAsync: the asset's Id with its old and new names.
 */
using System;

namespace Am.AssetProperty.Dto
{
    public class ReNameAssetInput
    {
        public Guid Id { get; set; }

        public string OldName { get; set; }

        public string NewName { get; set; }
    }
}
