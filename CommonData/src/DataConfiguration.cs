/*
 * Values stay strings. Pal checks some of them, such as NetworkPin or ResetTime, and throws
 * ALWellFormedException naming the field. WriteConfiguration stamps ConfTimestamp on the caller's
 * object, and the DeviceID of a read updates Pal.DeviceIDs.
 */
namespace CommonData
{
    /// <summary>
    /// The 12 configuration fields, in the order of the READ_CONFIGURATION reply.
    /// </summary>
    public class DataConfiguration : IData
    {
        public string ConfNameAndRev { get; set; }
        public string ConfTimestamp { get; set; }
        public string RFChannel { get; set; }
        public string NetworkPin { get; set; }
        public string DeviceID { get; set; }
        public string PresetCurrent { get; set; }
        public string PresetCount { get; set; }
        public string ResetTime { get; set; }
        public string ZeroCurrent { get; set; }
        public string LineFrequency { get; set; }
        public string InRushDetectionLevel { get; set; }
        public string DeviceType { get; set; }
    }
}
