/*
 * Carries one MechanicalInfo row between SqLiteManager and its callers; each property maps to the
 * same-named column, with ModelId as the SQLite-assigned key.
 */
namespace MISADEX.CR.CPL.Types.Dtos
{
    public class MechInfoDbDto
    {
        public int ModelId { get; set; }
        public string ModelName { get; set; }
        public string ModelType { get; set; }
        public string ModelDate { get; set; }
        public string ModelVersion { get; set; }
        public string ModelManufacturer { get; set; }
        public string MechPayload { get; set; }
        public string ResourceGroup { get; set; }
        public int DalFileTimestamp { get; set; }
    }
}
