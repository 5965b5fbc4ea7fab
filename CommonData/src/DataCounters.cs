/*
 * Carries the values for Pal's OnDataCounters event, each kept as the text the device sent rather
 * than parsed to a number. The tests fill a device with 1 to 34 and expect each number in its own
 * property. After ResetCounters they expect all 34 to read 0.
 */
namespace CommonData
{
    /// <summary>
    /// The 34 operation counters, in the order of the READ_COUNTERS reply.
    /// </summary>
    public class DataCounters : IData
    {
        /// <summary>
        /// The nine properties from here to MaxDetectedTemperature are single values.
        /// </summary>
        public string NumOfOvercurrents { get; set; }
        public string NumOfInrushDetected { get; set; }
        public string NumOfDeadlines { get; set; }
        public string NumOfTripsSucceeded { get; set; }
        public string NumOfTripsFailedNoEnergy { get; set; }
        public string NumOfTripsFailedCoilBroken { get; set; }
        public string TotalOperatingTime { get; set; }
        public string MinDetectedTemperature { get; set; }
        public string MaxDetectedTemperature { get; set; }
        /// <summary>
        /// From here to OpTimeAtTemp_p80 run 25 properties whose names step by 5: m40 down to m05,
        /// then p00 up to p80. With the nine above, they make the 34 values.
        /// </summary>
        public string OpTimeAtTemp_m40 { get; set; }
        public string OpTimeAtTemp_m35 { get; set; }
        public string OpTimeAtTemp_m30 { get; set; }
        public string OpTimeAtTemp_m25 { get; set; }
        public string OpTimeAtTemp_m20 { get; set; }
        public string OpTimeAtTemp_m15 { get; set; }
        public string OpTimeAtTemp_m10 { get; set; }
        public string OpTimeAtTemp_m05 { get; set; }
        public string OpTimeAtTemp_p00 { get; set; }
        public string OpTimeAtTemp_p05 { get; set; }
        public string OpTimeAtTemp_p10 { get; set; }
        public string OpTimeAtTemp_p15 { get; set; }
        public string OpTimeAtTemp_p20 { get; set; }
        public string OpTimeAtTemp_p25 { get; set; }
        public string OpTimeAtTemp_p30 { get; set; }
        public string OpTimeAtTemp_p35 { get; set; }
        public string OpTimeAtTemp_p40 { get; set; }
        public string OpTimeAtTemp_p45 { get; set; }
        public string OpTimeAtTemp_p50 { get; set; }
        public string OpTimeAtTemp_p55 { get; set; }
        public string OpTimeAtTemp_p60 { get; set; }
        public string OpTimeAtTemp_p65 { get; set; }
        public string OpTimeAtTemp_p70 { get; set; }
        public string OpTimeAtTemp_p75 { get; set; }
        public string OpTimeAtTemp_p80 { get; set; }
    }
}
