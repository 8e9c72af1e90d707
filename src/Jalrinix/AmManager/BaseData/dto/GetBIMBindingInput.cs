/*
 * Paged-list input that only inherits ABP's skip count and max result count.
 */
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.BaseData.dto
{
    public class GetBIMBindingInput : PagedResultRequestDto
    {
    }
}
