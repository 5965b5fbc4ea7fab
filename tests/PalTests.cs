/*
 * Runs each public Pal call against devices described by text files in a temporary folder. Each
 * test uses one Devices object in a using block, so Pal is shut down and the folder removed even
 * when an assertion fails. Handlers copy what each event delivers into locals. Most assertions
 * follow the call directly, so the tests expect Pal to raise its event before the call returns.
 * Event downloads and timeouts are awaited instead, with a ManualResetEvent or a
 * BlockingCollection and a time limit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AutoLinkProtocol.Commands;
using AutoLinkProtocol.Commands.List;
using AutoLinkProtocol.Exceptions;
using CommonData;
using Xunit;

namespace ProtocolAccessLayer.Tests
{
    /// <summary>
    /// What Pal offers, called as a desktop tool calls it, against the device stand-in.
    /// </summary>
    public class PalTests
    {
        /// <summary>
        /// The device sends at most five time-stamps per reply and drops what it sent. These seven
        /// therefore come as counts 7, 2 and 0, carrying five, two and no time-stamps.
        /// </summary>
        private const string SevenEvents = "2026-07-02 08:15:00.000/2026-07-02 09:15:00.000/2026-07-03 10:00:00.000/2026-07-04 11:00:00.000/2026-07-05 12:00:00.000/2026-07-06 13:00:00.000/2026-07-07 14:00:00.000";

        /// <summary>
        /// The DataCounters property names in reply order. The counters test reads them by
        /// reflection in this order, so a value parsed into the wrong property breaks the string
        /// comparison.
        /// </summary>
        private static readonly string[] CounterFields =
        {
            "NumOfOvercurrents", "NumOfInrushDetected", "NumOfDeadlines", "NumOfTripsSucceeded", "NumOfTripsFailedNoEnergy",
            "NumOfTripsFailedCoilBroken", "TotalOperatingTime", "MinDetectedTemperature", "MaxDetectedTemperature",
            "OpTimeAtTemp_m40", "OpTimeAtTemp_m35", "OpTimeAtTemp_m30", "OpTimeAtTemp_m25", "OpTimeAtTemp_m20", "OpTimeAtTemp_m15",
            "OpTimeAtTemp_m10", "OpTimeAtTemp_m05", "OpTimeAtTemp_p00", "OpTimeAtTemp_p05", "OpTimeAtTemp_p10", "OpTimeAtTemp_p15",
            "OpTimeAtTemp_p20", "OpTimeAtTemp_p25", "OpTimeAtTemp_p30", "OpTimeAtTemp_p35", "OpTimeAtTemp_p40", "OpTimeAtTemp_p45",
            "OpTimeAtTemp_p50", "OpTimeAtTemp_p55", "OpTimeAtTemp_p60", "OpTimeAtTemp_p65", "OpTimeAtTemp_p70", "OpTimeAtTemp_p75",
            "OpTimeAtTemp_p80"
        };

        /// <summary>
        /// Joins the twelve fields with '/' in reply order, the form of Devices.Configuration and
        /// of the device's stored configuration, so a parsed object compares as a single string.
        /// </summary>
        private static string Fields(DataConfiguration c)
        {
            return string.Join("/", c.ConfNameAndRev, c.ConfTimestamp, c.RFChannel, c.NetworkPin, c.DeviceID, c.PresetCurrent,
                c.PresetCount, c.ResetTime, c.ZeroCurrent, c.LineFrequency, c.InRushDetectionLevel, c.DeviceType);
        }

        [Fact]
        public void ConnectFindsEveryDeviceAndReadsTheirIds()
        {
            using (var devices = new Devices(1))
            {
                // The second device carries DeviceID 2 instead of the default 3, so the IDs read
                // back tell the two devices apart.
                devices.Add("Configuration=" + Devices.Configuration(2));
                Pal pal = Pal.Instance;
                int connected = 0;
                var versions = new List<string>();
                pal.OnConnect += count => connected = count;
                // Each entry is the index followed by the version, e.g. "0V1" for device 0 on
                // protocol 1, raised once per device by Connect.
                pal.OnProtocolVersion += (data, i) => versions.Add(i + data.VersionID);
                pal.Connect(Devices.Baud);
                Assert.Equal(2, connected);
                Assert.Equal(2, pal.NumberOfDevices);
                Assert.Equal(new[] { "0V1", "1V1" }, versions);
                // Before any configuration is read, the test expects 1 and 2. Each
                // ReadConfiguration then replaces its entry with the DeviceID field it read.
                Assert.Equal(new[] { 1, 2 }, pal.DeviceIDs);
                pal.ReadConfiguration(0);
                pal.ReadConfiguration(1);
                Assert.Equal(new[] { 3, 2 }, pal.DeviceIDs);

                // A third device file appears after Connect and Rescan is expected to count it.
                // After ShutDown, Pal.Instance must be a new object, and it connects all three.
                devices.Add();
                Assert.Equal(3, pal.Rescan());
                pal.ShutDown();
                Pal again = Devices.Connect();
                Assert.NotSame(pal, again);
                Assert.Equal(3, again.NumberOfDevices);
            }
        }

        [Fact]
        public void NoDeviceFilesThrowLLFatalException()
        {
            using (new Devices(0))
            {
                // With an empty folder, even taking Pal.Instance fails, before any Connect.
                Assert.Throws<LLFatalException>(() => Pal.Instance);
            }
        }

        [Fact]
        public void TheCommandListFollowsTheProtocolVersion()
        {
            using (var devices = new Devices(1))
            {
                // The second device reports protocol 2, which the test expects to cut its command
                // list down to two descriptions.
                devices.Add("Protocol=2");
                Pal pal = Devices.Connect();
                string version = null;
                pal.OnProtocolVersion += (data, i) => version = data.VersionID;
                pal.GetProtocolVersion(0);
                Assert.Equal("V1", version);
                // Device 0, on protocol 1, lists 15 distinct command descriptions,
                // ReadConfiguration among them.
                Assert.Equal(15, pal.GetCmdList(0).Distinct().Count());
                Assert.Equal(new[] { "GetProtocolVersion", "WriteConfiguration" }, pal.GetCmdList(1).OrderBy(d => d));
                Assert.Throws<ALCmdNotSupported>(() => pal.ReadConfiguration(1));
            }
        }

        [Fact]
        public void AnUnknownProtocolVersionFailsTheConnect()
        {
            using (new Devices(1, "Protocol=7"))
            {
                // Pal knows no protocol 7, so the whole Connect throws ALProtocolNotSupported.
                Assert.Throws<ALProtocolNotSupported>(() => Devices.Connect());
            }
        }

        [Fact]
        public void ReadConfigurationGivesEveryFieldAndTheDeviceId()
        {
            using (new Devices(1))
            {
                Pal pal = Devices.Connect();
                DataConfiguration read = null;
                pal.OnReadConfiguration += (data, i) => read = data;
                pal.ReadConfiguration(0);
                // The default configuration comes back field for field, and its fifth field, 3,
                // becomes DeviceIDs[0].
                Assert.Equal(Devices.Configuration(3), Fields(read));
                Assert.Equal(3, pal.DeviceIDs[0]);
            }
        }

        /// <summary>
        /// Each row changes one field of Devices.Configuration(3): NetworkPin 1234 to 123,
        /// PresetCurrent 100 to 5, ResetTime 60 to 301, InRushDetectionLevel 20 to 41. Reading must
        /// throw ALWellFormedException with a message starting with that field's name and " Error".
        /// </summary>
        [Theory]
        [InlineData("NetworkPin", "Line A/2026-07-01 12:00:00.000/11/123/3/100/2/60/0/50/20/1")]
        [InlineData("PresetCurrent", "Line A/2026-07-01 12:00:00.000/11/1234/3/5/2/60/0/50/20/1")]
        [InlineData("ResetTime", "Line A/2026-07-01 12:00:00.000/11/1234/3/100/2/301/0/50/20/1")]
        [InlineData("InRushDetectionLevel", "Line A/2026-07-01 12:00:00.000/11/1234/3/100/2/60/0/50/41/1")]
        public void ReadConfigurationRejectsAFieldOutOfItsRule(string field, string configuration)
        {
            using (new Devices(1, "Configuration=" + configuration))
            {
                Pal pal = Devices.Connect();
                var error = Assert.Throws<ALWellFormedException>(() => pal.ReadConfiguration(0));
                Assert.StartsWith(field + " Error", error.Message);
            }
        }

        [Fact]
        public void WrittenConfigurationIsTimeStampedAndReadBack()
        {
            using (new Devices(1))
            {
                Pal pal = Devices.Connect();
                DataConfiguration written = null, read = null;
                pal.OnWriteConfiguration += (data, i) => written = data;
                pal.OnReadConfiguration += (data, i) => read = data;
                var conf = new DataConfiguration
                {
                    ConfNameAndRev = "Line B rev 2", ConfTimestamp = "old", RFChannel = "12", NetworkPin = "4321",
                    DeviceID = "2", PresetCurrent = "150", PresetCount = "4", ResetTime = "200", ZeroCurrent = "1",
                    LineFrequency = "60", InRushDetectionLevel = "30", DeviceType = "2"
                };
                // WriteConfiguration replaces ConfTimestamp on the caller's own object with
                // today's time, and OnWriteConfiguration passes that same object back.
                pal.WriteConfiguration(conf, 0);
                Assert.Same(conf, written);
                Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), conf.ConfTimestamp);
                // The device stores a write only when it holds the id and all twelve fields.
                // Reading back the same twelve therefore shows nothing was lost.
                pal.ReadConfiguration(0);
                Assert.Equal(Fields(conf), Fields(read));
            }
        }

        [Fact]
        public void FactoryInfoIsReadAndWritten()
        {
            using (new Devices(1))
            {
                Pal pal = Devices.Connect();
                var read = new List<string>();
                DataFactoryInfo written = null;
                pal.OnReadFactoryInfo += (data, i) => read.Add(data.ProductNumber + "/" + data.SerialNumber);
                pal.OnWriteFactoryInfo += (data, i) => written = data;
                // WriteFactoryInfo takes no data. The test expects it to write product yyyy and
                // serial xxxx, which the second read returns in place of P100/S1.
                pal.ReadFactoryInfo(0);
                pal.WriteFactoryInfo(0);
                pal.ReadFactoryInfo(0);
                Assert.Equal("xxxx", written.SerialNumber);
                Assert.Equal(new[] { "P100/S1", "yyyy/xxxx" }, read);
            }
        }

        [Fact]
        public void FwVersionGivesTheFirmwareType()
        {
            using (var devices = new Devices(1))
            {
                // Three devices: the default "APPL 2.1", then "BOOT 1.0", then "V21" with no type
                // word.
                devices.Add("FwVersion=BOOT 1.0");
                devices.Add("FwVersion=V21");
                Pal pal = Devices.Connect();
                var versions = new List<DataFwVersion>();
                pal.OnReadFwVersion += (data, i) => versions.Add(data);
                for (int i = 0; i < 3; i++)
                {
                    pal.ReadFwVersion(i);
                }
                Assert.Equal(Global.EnFwType.APPL, versions[0].EnFwType);
                Assert.Equal(Global.EnFwType.BOOT, versions[1].EnFwType);
                Assert.Equal(Global.EnFwType.OLD, versions[2].EnFwType);
                Assert.Equal(new[] { "2.1", "1.0", "OLD VERSION" }, versions.Select(v => v.FwVersion));
            }
        }

        [Fact]
        public void EventsAreCountedAndDownloadedUntilNoneIsLeft()
        {
            using (new Devices(1, "Events=" + SevenEvents))
            {
                Pal pal = Devices.Connect();
                string count = null;
                var replies = new List<DataEvent>();
                var done = new ManualResetEvent(false);
                pal.OnNumberOfEvents += (data, i) => count = data.NumberOfEvents;
                pal.OnDataEvents += (data, i) =>
                {
                    replies.Add(data);
                    if (data.NumOfEvents == 0)
                    {
                        done.Set();
                    }
                };
                // The device counts seven before any download. The test does not rely on GetEvents
                // finishing the download before it returns, and waits up to 5 s for the reply
                // whose NumOfEvents is 0.
                pal.GetNumberOfEvents(0);
                pal.GetEvents(0);
                Assert.True(done.WaitOne(5000));
                Assert.Equal("7", count);
                // The time-stamps of all replies, joined in order, must be exactly the seven
                // stored, with none lost or repeated across the five-per-reply split.
                Assert.Equal(SevenEvents.Split('/'), replies.SelectMany(reply => reply.Events));
            }
        }

        [Fact]
        public void CancelEventsRequestStopsTheDownload()
        {
            using (new Devices(1, "Events=" + SevenEvents))
            {
                Pal pal = Devices.Connect();
                int replies = 0;
                pal.OnDataEvents += (data, i) =>
                {
                    replies++;
                    // Cancelling from inside the first reply's handler must stop the download. One
                    // second later only one reply has arrived, though two events were still left
                    // on the device.
                    pal.CancelEventsRequest(i);
                };
                pal.GetEvents(0);
                Thread.Sleep(1000);
                Assert.Equal(1, replies);
            }
        }

        [Fact]
        public void DeleteEventsReportsItsKindAndLeavesNoEvents()
        {
            using (new Devices(2, "Events=" + SevenEvents))
            {
                Pal pal = Devices.Connect();
                var deleted = new List<string>();
                var counts = new List<string>();
                // Both devices hold seven events. true and false come back as ResetCounter in call
                // order, and the device empties its list for either kind, so both counts read 0.
                pal.OnDataDelete += (data, i) => deleted.Add(i + ":" + data.ResetCounter);
                pal.OnNumberOfEvents += (data, i) => counts.Add(data.NumberOfEvents);
                pal.DeleteEvents(true, 0);
                pal.DeleteEvents(false, 1);
                pal.GetNumberOfEvents(0);
                pal.GetNumberOfEvents(1);
                Assert.Equal(new[] { "0:True", "1:False" }, deleted);
                Assert.Equal(new[] { "0", "0" }, counts);
            }
        }

        [Fact]
        public void StatusLedIsSetAndARefusedStatusRaisesNothing()
        {
            using (new Devices(1))
            {
                Pal pal = Devices.Connect();
                var statuses = new List<string>();
                pal.OnStatusLed += (data, i) => statuses.Add(data.Status);
                pal.SetStatusLed(0, 1);
                // The device takes only 0 or 1 and answers 2 with the error reply "255/2". The
                // test expects SetStatusLed to return without throwing and to raise no
                // OnStatusLed.
                pal.SetStatusLed(0, 2);
                Assert.Equal(new[] { "1" }, statuses);
            }
        }

        [Fact]
        public void CountersLandInTheirFieldsAndAreReset()
        {
            using (new Devices(1))
            {
                Pal pal = Devices.Connect();
                var counters = new List<DataCounters>();
                bool reset = false;
                pal.OnDataCounters += (data, i) => counters.Add(data);
                pal.OnResetCounters += (data, i) => reset = true;
                // The device starts with counters 1 to 34. ResetCounters sets each stored value to
                // 0, so the second read must show 34 zeros.
                pal.GetCounters(0);
                pal.ResetCounters(0);
                pal.GetCounters(0);
                // Reads each property named in CounterFields in turn and joins the values with
                // '/', so the first read must equal Devices.Counters exactly.
                Func<DataCounters, string> values = data => string.Join("/", CounterFields.Select(f => typeof(DataCounters).GetProperty(f).GetValue(data)));
                Assert.True(reset);
                Assert.Equal(Devices.Counters, values(counters[0]));
                Assert.Equal(string.Join("/", Enumerable.Repeat("0", 34)), values(counters[1]));
            }
        }

        [Fact]
        public void ALostDeviceFailsItsLifeCheckAndTheKeepAliveReportsIt()
        {
            using (var devices = new Devices(2))
            {
                Pal pal = Devices.Connect();
                int lostIndex = -1;
                var lost = new ManualResetEvent(false);
                // Pal.OnTimeOut is static and outlives this Pal, so the handler is removed in
                // finally to keep later tests from calling it.
                TimeOutHandler onTimeOut = (i, descr) =>
                {
                    lostIndex = i;
                    lost.Set();
                };
                Pal.OnTimeOut += onTimeOut;
                try
                {
                    // Device 1 answers at first. Once its file is deleted, every write to it fails
                    // with FT_IO_ERROR and LifeCheck throws LLFatalException.
                    pal.LifeCheck(1);
                    File.Delete(devices.Files[1]);
                    Assert.Throws<LLFatalException>(() => pal.LifeCheck(1));
                    // Apart from that call, the test expects Pal's own keep-alive to find device 1
                    // gone and report index 1 through OnTimeOut within 15 s.
                    Assert.True(lost.WaitOne(15000));
                    Assert.Equal(1, lostIndex);
                }
                finally
                {
                    Pal.OnTimeOut -= onTimeOut;
                }
            }
        }

        [Fact]
        public void ADeviceThatRefusesEveryRequestOnceAnswersEveryRetry()
        {
            using (new Devices(1, "Nack=1"))
            {
                Pal pal = Devices.Connect();
                // Nack=1 makes the device refuse each request once: its refused count goes from 0
                // to 1 with a NACK, then back to 0 on the retry, which is answered. Five checks in
                // a row must each get through with one retry.
                for (int i = 0; i < 5; i++)
                {
                    pal.LifeCheck(0);
                }
            }
        }

        [Fact]
        public void ADeviceUnpluggedBeforeTheConnectFailsIt()
        {
            using (var devices = new Devices(1))
            {
                Pal pal = Pal.Instance;
                // Pal.Instance has already counted the device when its file is deleted, so Connect
                // cannot open it and throws LLFatalException.
                File.Delete(devices.Files[0]);
                Assert.Throws<LLFatalException>(() => pal.Connect(Devices.Baud));
            }
        }

        [Fact]
        public void ARetryThatFindsTheDeviceUnpluggedReportsIt()
        {
            using (var devices = new Devices(1))
            {
                Pal pal = Devices.Connect();
                var reasons = new BlockingCollection<string>();
                TimeOutHandler onTimeOut = (i, descr) => reasons.Add(descr);
                Pal.OnTimeOut += onTimeOut;
                try
                {
                    // The silent file lets the device take requests but answer none. ReadFwVersion
                    // therefore runs on a pool thread, where it keeps retrying without blocking
                    // the test.
                    File.WriteAllText(Path.ChangeExtension(devices.Files[0], "silent"), "");
                    ThreadPool.QueueUserWorkItem(p => pal.ReadFwVersion(0));
                    Thread.Sleep(1000);
                    // With the device file gone, the next retry's write fails. The test expects
                    // that within 2 s, reported as "Connection Error" rather than as the command's
                    // timeout.
                    File.Delete(devices.Files[0]);
                    string reason;
                    Assert.True(reasons.TryTake(out reason, 2000));
                    Assert.Equal("Connection Error", reason);
                }
                finally
                {
                    Pal.OnTimeOut -= onTimeOut;
                }
            }
        }

        /// <summary>
        /// A command to a silent device times out after its retries; the next one is retried until
        /// the device answers again.
        /// </summary>
        [Fact]
        public void ATimedOutCommandIsReportedOnceAndTheNextIsAnswered()
        {
            using (var devices = new Devices(1))
            {
                Pal pal = Devices.Connect();
                var reasons = new BlockingCollection<string>();
                var read = new ManualResetEvent(false);
                TimeOutHandler onTimeOut = (i, descr) => reasons.Add(descr);
                pal.OnReadFwVersion += (data, i) => read.Set();
                Pal.OnTimeOut += onTimeOut;
                try
                {
                    string silent = Path.ChangeExtension(devices.Files[0], "silent"), reason;
                    // The device stays silent, so the first ReadFwVersion runs out of retries and
                    // is reported under its own description within 15 s.
                    File.WriteAllText(silent, "");
                    ThreadPool.QueueUserWorkItem(p => pal.ReadFwVersion(0));
                    Assert.True(reasons.TryTake(out reason, 15000));
                    Assert.Equal("ReadFwVersion", reason);
                    // No life check is sent while the command still waits for its reply.
                    Assert.False(reasons.TryTake(out reason, 7000));
                    // The second command starts while the device is still silent, and the silent
                    // file is removed 3 s later. A later retry must get the answer within 5 s,
                    // with no timeout reported.
                    ThreadPool.QueueUserWorkItem(p => pal.ReadFwVersion(0));
                    Thread.Sleep(3000);
                    File.Delete(silent);
                    Assert.True(read.WaitOne(5000));
                    Assert.Empty(reasons);
                }
                finally
                {
                    Pal.OnTimeOut -= onTimeOut;
                }
            }
        }

        [Fact]
        public void ExecCommandByDescrRunsAListedCommandButNoWrite()
        {
            using (new Devices(1))
            {
                Pal pal = Devices.Connect();
                int read = 0, written = 0;
                pal.OnReadConfiguration += (data, i) => read++;
                pal.OnWriteConfiguration += (data, i) => written++;
                // Both descriptions are in Pal's list, yet by description only the read runs. The
                // write raises no event, and no exception reaches the test.
                pal.ExecCommandByDescr("ReadConfiguration", 0);
                pal.ExecCommandByDescr("WriteConfiguration", 0);
                Assert.Equal(1, read);
                Assert.Equal(0, written);
            }
        }

        /// <summary>
        /// The reply rules of every command, through its own ParseResponse.
        /// </summary>
        [Theory]
        [InlineData(typeof(CmdLifeCheck), "255/2", typeof(ALProtocolException))]
        [InlineData(typeof(CmdWriteFactoryInfo), "2/1", typeof(ALResponseCodeException))]
        [InlineData(typeof(CmdLifeCheck), "5/0/1", typeof(ALWellFormedException))]
        public void ARejectedReplyThrows(Type command, string reply, Type exception)
        {
            // A fresh command is parsed with no device at all. 255 is the id the device uses for
            // errors ("255/1" unknown command, "255/2" refused LED value). "2/1" carries code 1
            // where the device answers a factory info write with "2/0". "5/0/1" adds a field to
            // the device's "5/0" answer.
            var cmd = (Command)Activator.CreateInstance(command);
            cmd.ResponsePayload = reply;
            Assert.Throws(exception, () => cmd.ParseResponse());
        }
    }
}
