/*
 * Carries the field id and group id that LinkFieldToGroupAsync takes.
 */
using System;

namespace Am.AssetProperty.Dto
{
    public class LinkFieldToGroupInput
    {
        public Guid FieldId { get; set; }

        public Guid GroupId { get; set; }
    }
}
