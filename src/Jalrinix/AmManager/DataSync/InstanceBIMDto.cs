/*
 * Wraps the BIM code read from a model instance.
 */
namespace Jalrinix.AmManager.DataSync
{
    public class InstanceBIMDto
    {
        public string BIMCode { get; set; }
    }
}
