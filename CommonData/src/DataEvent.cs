namespace CommonData
{
    /// <summary>
    /// One GET_EVENTS reply: NumOfEvents is the count the device reported, Events the time-stamps
    /// of the latest reply.
    /// </summary>
    public class DataEvent : IData
    {
        public int NumOfEvents { get; set; }
        public static string[] Events { get; set; }
    }
}
