/*
 * Event count from GetNumberOfEvents, kept as the device's text, such as "7".
 */
namespace CommonData
{
    public class DataNumberOfEvents : IData
    {
        public string NumberOfEvents { get; set; }
    }
}
