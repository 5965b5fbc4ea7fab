namespace CommonData
{
    /// <summary>
    /// One GET_EVENTS reply: NumOfEvents is the count the device reported, Events the time-stamps
    /// in this reply.
    /// </summary>
    public class DataEvent : IData
    {
        public int NumOfEvents { get; set; }
        public string[] Events { get; set; }
    }
}
