using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoLinkProtocol.Exceptions;
using Xunit;

// Pal is a singleton and FTDIManager.isAlive is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProtocolAccessLayer.Tests
{
    /// <summary>
    /// A temporary folder of device files for the FTD2XX_NET stand-in, named by FTD2XX_DEVICES.
    /// Serial numbers are new in every test, since the stand-in keeps a device's memory for the
    /// whole process. Dispose shuts Pal down.
    /// </summary>
    public sealed class Devices : IDisposable
    {
        public const uint Baud = 115200;
        public static readonly string Counters = string.Join("/", Enumerable.Range(1, 34));

        private static int next;

        public static string Configuration(int deviceId)
        {
            return string.Format("Line A/2026-07-01 12:00:00.000/11/1234/{0}/100/2/60/0/50/20/1", deviceId);
        }
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid());
        public readonly List<string> Files = new List<string>();

        /// <summary>
        /// Plugs in count devices, each with the given Key=Value lines.
        /// </summary>
        public Devices(int count, params string[] lines)
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", Folder);
            for (int i = 0; i < count; i++)
            {
                Add(lines);
            }
        }

        /// <summary>
        /// Plugs in a device whose memory is the default one with the given Key=Value lines
        /// replacing their keys.
        /// </summary>
        public void Add(params string[] lines)
        {
            int n = ++next;
            var memory = new Dictionary<string, string>
            {
                { "ComPort", "COM3" }, { "Protocol", "1" }, { "FwVersion", "APPL 2.1" },
                { "FwTimestamp", "2026-07-01 12:00:00.000" }, { "FwLength", "20480" }, { "FwCrc", "41234" },
                { "FactoryInfo", "P100/S1" }, { "Configuration", Configuration(3) },
                { "Events", "" }, { "Counters", Counters }, { "Led", "0" }
            };
            foreach (string line in lines)
            {
                memory[line.Split('=')[0]] = line.Substring(line.IndexOf('=') + 1);
            }
            string file = Path.Combine(Folder, string.Format("T{0:D5}.txt", n));
            File.WriteAllLines(file, memory.Select(m => m.Key + "=" + m.Value));
            Files.Add(file);
        }

        public static Pal Connect()
        {
            Pal pal = Pal.Instance;
            pal.Connect(Baud);
            return pal;
        }

        public void Dispose()
        {
            try
            {
                Pal.Instance.ShutDown();
            }
            catch (LLFatalException)
            {
            }
            Directory.Delete(Folder, true);
        }
    }
}
