// Stand-in for the FTDI driver wrapper and for the device behind it: the wrapper needs the Windows
// driver and a USB device, which are not here. Only what FTDIManager and LinkLayer call is kept.
//
// The devices: the setting FTD2XX_DEVICES names a folder; each file SERIAL.txt in it is one
// connected device with that serial number, in name order. The file holds the device's memory as
// Key=Value lines (ComPort, Protocol, FwVersion, FwTimestamp, FwLength, FwCrc, FactoryInfo,
// Configuration, Events, Counters, Led), read when the device is first opened in the process and
// kept in memory from then on; the file is never rewritten. Deleting the file unplugs the device.
// The device answers each request frame with an ACK frame, or with a NACK frame when the request
// is malformed or its FCS is wrong; the key Nack=N makes it refuse every request N times, as on a
// noisy line, before it answers the retry. While a file SERIAL.silent lies beside the device file,
// the device takes requests and answers none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR
        }

        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public string Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
        }

        public class FT232R_EEPROM_STRUCTURE
        {
        }

        /// <summary>
        /// The memory of every device opened in this process, by serial number.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> memories = new Dictionary<string, Dictionary<string, string>>();

        private const int MAX_EVENTS_PER_REPLY = 5;
        private const string TIMESTAMP = "yyyy-MM-dd HH:mm:ss.fff";

        private string deviceFile;
        private Dictionary<string, string> memory;
        private readonly StringBuilder rx = new StringBuilder();
        private int refused;

        private static string[] DeviceFiles()
        {
            string folder = Environment.GetEnvironmentVariable("FTD2XX_DEVICES");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new string[0];
            }
            string[] files = Directory.GetFiles(folder, "*.txt");
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)DeviceFiles().Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            string[] files = DeviceFiles();
            for (int i = 0; i < devicelist.Length && i < files.Length; i++)
            {
                devicelist[i] = new FT_DEVICE_INFO_NODE
                {
                    Type = "FT232R",
                    SerialNumber = Path.GetFileNameWithoutExtension(files[i]),
                    Description = "FT232R USB UART"
                };
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            string file = DeviceFiles().FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == serialnumber);
            if (file == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            lock (memories)
            {
                if (!memories.TryGetValue(serialnumber, out memory))
                {
                    memory = File.ReadAllLines(file).Where(l => l.Contains('='))
                        .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
                    memories[serialnumber] = memory;
                }
            }
            deviceFile = file;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(uint baudRate)
        {
            return deviceFile == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS GetCOMPort(out string comPortName)
        {
            if (deviceFile == null)
            {
                comPortName = string.Empty;
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            comPortName = Get("ComPort");
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The device reads the request and queues its whole reply for Read.
        /// </summary>
        public FT_STATUS Write(string dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            if (deviceFile == null || !File.Exists(deviceFile))
            {
                return FT_STATUS.FT_IO_ERROR;
            }
            numBytesWritten = (uint)numBytesToWrite;
            if (File.Exists(Path.ChangeExtension(deviceFile, "silent")))
            {
                return FT_STATUS.FT_OK;
            }
            string reply;
            lock (memory)
            {
                reply = Answer(dataBuffer.Substring(0, numBytesToWrite));
            }
            lock (rx)
            {
                rx.Append(reply);
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            lock (rx)
            {
                rxQueue = (uint)rx.Length;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(out string dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            lock (rx)
            {
                numBytesRead = Math.Min(numBytesToRead, (uint)rx.Length);
                dataBuffer = rx.ToString(0, (int)numBytesRead);
                rx.Remove(0, (int)numBytesRead);
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            deviceFile = null;
            lock (rx)
            {
                rx.Clear();
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// XOR of every character before the two FCS digits, as two lowercase hex digits.
        /// </summary>
        private static string Fcs(string frameStart)
        {
            return frameStart.Aggregate(0, (fcs, c) => fcs ^ c).ToString("x2");
        }

        private static string Frame(char funCode, string payload)
        {
            string start = string.Format(">{0}|{1}|", funCode, payload);
            return start + Fcs(start) + "\r";
        }

        private string Get(string key)
        {
            string value;
            return memory.TryGetValue(key, out value) ? value : string.Empty;
        }

        private List<string> Events()
        {
            return Get("Events").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private string Answer(string request)
        {
            Match frame = Regex.Match(request, @"^>[CR]\|([\x20-\x7E]*)\|([0-9a-f]{2})\r$");
            int nacks;
            int.TryParse(Get("Nack"), out nacks);
            refused = refused < nacks ? refused + 1 : 0;
            if (!frame.Success || Fcs(request.Substring(0, request.Length - 3)) != frame.Groups[2].Value || refused > 0)
            {
                return Frame('N', string.Empty);
            }
            string[] fields = frame.Groups[1].Value.Split('/');
            string id = fields[0];
            string payload;
            switch (id)
            {
                case "0":
                    payload = "0/0/" + Get("Protocol");
                    break;
                case "1":
                    payload = "1/0/" + Get("FactoryInfo");
                    break;
                case "2":
                    memory["FactoryInfo"] = string.Join("/", fields.Skip(1));
                    payload = "2/0";
                    break;
                case "3":
                    payload = string.Join("/", "3/0", Get("FwVersion"), Get("FwTimestamp"), Get("FwLength"), Get("FwCrc"));
                    break;
                case "4":
                    memory["FwTimestamp"] = DateTime.ParseExact(fields[1], "yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture).ToString(TIMESTAMP, CultureInfo.InvariantCulture);
                    memory["FwLength"] = fields[2];
                    memory["FwCrc"] = fields[3];
                    payload = "4/0";
                    break;
                case "5":
                    payload = "5/0";
                    break;
                case "6":
                    payload = "6/0/" + Get("Configuration");
                    break;
                case "7":
                    bool complete = fields.Length == 13;
                    if (complete)
                    {
                        memory["Configuration"] = string.Join("/", fields.Skip(1));
                    }
                    payload = complete ? "7/0" : "7/1";
                    break;
                case "8":
                    payload = "8/0/" + Events().Count;
                    break;
                case "9":
                    List<string> events = Events();
                    List<string> sent = events.Take(MAX_EVENTS_PER_REPLY).ToList();
                    memory["Events"] = string.Join("/", events.Skip(sent.Count));
                    payload = string.Join("/", new[] { "9/0", events.Count.ToString() }.Concat(sent));
                    break;
                case "10":
                case "11":
                    memory["Events"] = string.Empty;
                    payload = id + "/0";
                    break;
                case "12":
                    bool known = fields.Length == 2 && (fields[1] == "0" || fields[1] == "1");
                    if (known)
                    {
                        memory["Led"] = fields[1];
                    }
                    payload = known ? "12/0/" + fields[1] : "255/2";
                    break;
                case "13":
                    payload = "13/0/" + Get("Counters");
                    break;
                case "14":
                    memory["Counters"] = string.Join("/", Get("Counters").Split('/').Select(c => "0"));
                    payload = "14/0";
                    break;
                default:
                    payload = "255/1";
                    break;
            }
            return Frame('A', payload);
        }
    }
}
