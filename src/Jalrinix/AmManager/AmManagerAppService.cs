using Jalrinix.AmManager.Localization;
using Jalrinix.Utility;
using Volo.Abp.Application.Services;


namespace Jalrinix.AmManager
{
    /* Inherit your application services from this class.
     */
    public abstract class AmManagerAppService : ApplicationService
    {
        protected AmManagerAppService()
        {
            LocalizationResource = typeof(AmManagerResource);
            // Mapping uses this module's AutoMapper profiles, so the profile's maps apply to every
            // service derived from this class.
            ObjectMapperContext = typeof(AmManagerApplicationModule);
        }
    }
}
