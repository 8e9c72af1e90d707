namespace Jalrinix.AmManager.BaseData.dto
{
    /// <summary>
    /// One row of the BIM binding sheet; AssetCode holds the asset id.
    /// </summary>
    public class BIMDatatoExcel
    {
        public string AssetCode { get; set; }

        public string BIMCode { get; set; }
    }
}
