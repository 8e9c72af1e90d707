// Stand-in for the SOLMEREX.WarningDecision instance-warning contracts (not available here): the query input and the warning record.
using System;
using Jalrinix.WarningDecision.conf.instanceWarning.Dto;
using Jalrinix.WarningDecision.conf.WarningDes;
using Volo.Abp.Application.Dtos;

namespace SOLMEREX.WarningDecision.instanceWarning.Dto
{
    public class FieldIdInput
    {
        public Guid FieldId { get; set; }

        public AssetModelType AssetModelType { get; set; }
    }

    public class InstanceWarningDto : EntityDto<Guid>
    {
        public Guid FieldId { get; set; }

        public AssetModelType AssetModelType { get; set; }

        public BehaviorType BehaviorType { get; set; }

        /// <summary>A Dynamic LINQ condition over <c>value</c>, e.g. "value > 80".</summary>
        public string ConditionValue { get; set; }
    }
}
