/*
 * Passed with OnDataDelete; ResetCounter echoes the flag given to DeleteEvents.
 */
namespace CommonData
{
    public class DataDelete : IData
    {
        public bool ResetCounter { get; set; }
    }
}
