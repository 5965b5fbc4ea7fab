/*
 * Time-stamp, length and CRC strings the device keeps for its firmware.
 */
namespace CommonData
{
    public class DataFwUpgrade : IData
    {
        public string UpTimestamp { get; set; }
        public string FwLength { get; set; }
        public string FwCrc { get; set; }
    }
}
