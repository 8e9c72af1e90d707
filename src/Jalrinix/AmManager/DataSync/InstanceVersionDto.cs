/*
 * Wraps the version string read from a model instance.
 */
namespace Jalrinix.AmManager.DataSync
{
    public class InstanceVersionDto
    {
        public string Version { get; set; }
    }
}
