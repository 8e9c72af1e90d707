namespace AM.AssetManager
{
    /// <summary>
    /// A tag owned by its asset.
    /// </summary>
    public class AssetTag
    {
        public string Text { get; set; }

        public AssetTag()
        {
        }

        public AssetTag(string text)
        {
            Text = text;
        }
    }
}
