/*
 * Raised at Connect and by GetProtocolVersion; protocol 1 reads "V1".
 */
namespace CommonData
{
    public class DataProtocolVersion : IData
    {
        public string VersionID { get; set; }
    }
}
