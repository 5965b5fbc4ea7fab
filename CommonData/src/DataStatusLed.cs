/*
 * Passed with OnStatusLed; Status is the LED value the device echoed.
 */
namespace CommonData
{
    public class DataStatusLed : IData
    {
        public string Status { get; set; }
    }
}
