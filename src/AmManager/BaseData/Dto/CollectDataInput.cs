/*
 * Holds the field code handed to CollectDataByFieldCode.
 */
namespace AmManager.BaseData.Dto
{
    public class CollectDataInput
    {
        public string FieldCode { get; set; }
    }
}
