namespace AmManager.BaseData.Dto
{
    /// <summary>
    /// One row of the collected data sheet.
    /// </summary>
    public class CollectDataDtoExcel
    {
        public string FieldCode { get; set; }

        public string CommonTag { get; set; }
    }
}
