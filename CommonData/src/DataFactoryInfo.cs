/*
 * Passed with both factory info events; WriteFactoryInfo writes product yyyy, serial xxxx.
 */
namespace CommonData
{
    public class DataFactoryInfo : IData
    {
        public string ProductNumber { get; set; }
        public string SerialNumber { get; set; }
    }
}
