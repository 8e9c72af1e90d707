namespace Jalrinix.AmManager.Localization
{
    /// <summary>
    /// The module's localization resource (a marker type).
    /// </summary>
    public class AmManagerResource
    {
    }
}
