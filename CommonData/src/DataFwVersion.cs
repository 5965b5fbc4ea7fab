/*
 * From "APPL 2.1" the tests expect APPL and "2.1"; the untyped "V21" gives OLD and "OLD VERSION".
 */
namespace CommonData
{
    public class DataFwVersion : IData
    {
        public Global.EnFwType EnFwType { get; set; }
        public string FwType { get; set; }
        public string FwVersion { get; set; }
        public string FwUpTimeStamp { get; set; }
        public string FwLength { get; set; }
        public string FwCrc { get; set; }
    }
}
