namespace Jalrinix.AmManager.Settings
{
    /// <summary>
    /// The asset replacement settings, as the setting store keeps them (strings).
    /// </summary>
    public class AssetReplacementDto
    {
        /// <summary>
        /// Days before an asset's expiry at which a replacement remind is made.
        /// </summary>
        public string RemindDays { get; set; }

        /// <summary>
        /// How many outstanding property reminds in a row trigger a replacement.
        /// </summary>
        public string TriggerSerialTimes { get; set; }
    }
}
