/*
 * Update input; it carries only the replacement BIMCode, without an asset id.
 */
namespace Jalrinix.AmManager.BaseData.dto
{
    public class BIMBindingUpdateDto
    {
        public string BIMCode { get; set; }
    }
}
