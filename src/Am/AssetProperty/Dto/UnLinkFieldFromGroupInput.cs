/*
 * Carries the field id and group id that UnLinkFieldFromGroupAsync takes.
 */
using System;

namespace Am.AssetProperty.Dto
{
    public class UnLinkFieldFromGroupInput
    {
        public Guid FieldId { get; set; }

        public Guid GroupId { get; set; }
    }
}
