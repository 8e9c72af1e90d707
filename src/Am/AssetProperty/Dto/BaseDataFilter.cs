namespace Am.AssetProperty.Dto
{
    /// <summary>
    /// A list field's category and chosen value; an empty part matches any.
    /// </summary>
    public class BaseDataFilter
    {
        public string ListCategory { get; set; }

        public string ListValue { get; set; }
    }
}
