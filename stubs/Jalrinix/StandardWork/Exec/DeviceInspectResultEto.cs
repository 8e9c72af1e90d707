// Stand-in for the Jalrinix.StandardWork contracts (not available here): the event sent when an inspection item gets a result.
using System;

namespace Jalrinix.StandardWork.Exec
{
    public class DeviceInspectResultEto
    {
        public Guid? TenantId { get; set; }

        public Guid InspectItemId { get; set; }

        public Guid DeviceId { get; set; }

        public string Result { get; set; }

        public DateTime InspectTime { get; set; }
    }
}
