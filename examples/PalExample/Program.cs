/*
 * Hooks a console printer to each of Pal's reply events and connects at 115200 baud. Then, device
 * by device, it runs every read in turn and downloads the events, waiting for the last reply. It
 * then sets the LED to 1 and finally shuts Pal down.
 */
using System;
using System.Threading;
using CommonData;
using ProtocolAccessLayer;

namespace PalExample
{
    /// <summary>
    /// Connects to every device, prints what each one holds, downloads its events and sets its
    /// status LED.
    /// </summary>
    class Program
    {
        static void Main()
        {
            Pal pal = Pal.Instance;
            ManualResetEvent eventsDone = new ManualResetEvent(false);

            // Handlers go on before Connect, since Connect itself raises OnConnect and
            // OnProtocolVersion.
            pal.OnConnect += count => Console.WriteLine("Connected devices: {0}", count);
            pal.OnProtocolVersion += (data, i) => Console.WriteLine("[{0}] Protocol version: {1}", i, data.VersionID);
            pal.OnReadConfiguration += (data, i) => Console.WriteLine("[{0}] Configuration: {1}, device ID {2}, written {3}", i, data.ConfNameAndRev, data.DeviceID, data.ConfTimestamp);
            pal.OnReadFactoryInfo += (data, i) => Console.WriteLine("[{0}] Factory info: product {1}, serial {2}", i, data.ProductNumber, data.SerialNumber);
            pal.OnReadFwVersion += (data, i) => Console.WriteLine("[{0}] Firmware: {1} {2}, length {3}, CRC {4}", i, data.FwType, data.FwVersion, data.FwLength, data.FwCrc);
            pal.OnNumberOfEvents += (data, i) => Console.WriteLine("[{0}] Events held: {1}", i, data.NumberOfEvents);
            pal.OnDataCounters += (data, i) => Console.WriteLine("[{0}] Counters: {1} overcurrents, {2} trips, operating time {3}", i, data.NumOfOvercurrents, data.NumOfTripsSucceeded, data.TotalOperatingTime);
            pal.OnStatusLed += (data, i) => Console.WriteLine("[{0}] Status LED: {1}", i, data.Status);
            pal.OnDataEvents += (data, i) =>
            {
                foreach (string ev in data.Events)
                {
                    Console.WriteLine("[{0}] Event: {1}", i, ev);
                }
                // The download spans several replies. With five time-stamps per reply, seven
                // events arrive with counts 7, 2 and 0, and only the last releases the wait.
                if (data.NumOfEvents == 0)
                {
                    eventsDone.Set();
                }
            };

            pal.Connect(115200);
            for (int i = 0; i < pal.NumberOfDevices; i++)
            {
                pal.GetProtocolVersion(i);
                pal.ReadConfiguration(i);
                pal.ReadFactoryInfo(i);
                pal.ReadFwVersion(i);
                pal.GetNumberOfEvents(i);
                pal.GetCounters(i);
                // Resetting first keeps the signal left by the previous device's download from
                // releasing this wait at once.
                eventsDone.Reset();
                pal.GetEvents(i);
                // After 5 s without the last reply, the loop moves on regardless.
                eventsDone.WaitOne(5000);
                pal.SetStatusLed(i, 1);
            }
            pal.ShutDown();
        }
    }
}
