/*
 * These tests drive the firmware and bootloader upgrade from a generated TI-TXT file to the
 * scripts it writes and the version the device reports afterwards. Each test runs in its own
 * temporary folder, which is the current directory while it runs, so relatively named files such
 * as scriptCOM3.txt land there. Firmware builds a valid file that can carry one altered token, and
 * Crc recomputes the checksum the header and the device should show. ReconnectAndReadFwVersion
 * opens a fresh connection to read what the device stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonData;
using Xunit;

namespace ProtocolAccessLayer.Tests
{
    /// <summary>
    /// The firmware upgrade, in a temporary current folder; the flashing tool is not here,
    /// so an upgrade that passes every check ends on FwBSLNotFoundException.
    /// </summary>
    public class UpgradeTests : IDisposable
    {
        /// <summary>
        /// These are the header's first ten bytes; token 1 of the file is the first of them, so
        /// replacing it with "00" breaks the signature.
        /// </summary>
        private static readonly byte[] Signature = { 0x57, 0x69, 0x41, 0x75, 0x74, 0x6f, 0x4c, 0x69, 0x6e, 0x6b };

        private readonly string previous = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "upgrade-" + Guid.NewGuid());

        public UpgradeTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            // The old directory is restored before deleting, so the folder being removed is not
            // the current directory.
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021 and initial value 0, bit by bit.
        /// </summary>
        private static ushort Crc(IEnumerable<byte> data)
        {
            // Bits are taken high bit first, with no final XOR, so an empty input or a run of zero
            // bytes gives 0.
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// The firmware's data, after the header; byte 32 of the file, the firmware type, is its
        /// byte 16.
        /// </summary>
        private static byte[] Data(char type, int dataLength)
        {
            // Each value is i * 31 kept to its low byte; for i = 39 this is 1209, stored as 185.
            byte[] data = Enumerable.Range(16, dataLength).Select(i => (byte)(i * 31)).ToArray();
            data[16] = (byte)type;
            return data;
        }

        /// <summary>
        /// Writes a TI-TXT firmware file: the 16-byte header (signature, data length, data CRC,
        /// both little-endian) then the data. The token at the given index (0 the start address,
        /// -1 the end delimiter) may be replaced.
        /// </summary>
        private static string Firmware(char type, int dataLength = 128, int token = 0, string value = null)
        {
            byte[] data = Data(type, dataLength);
            IEnumerable<byte> bytes = Signature.Concat(BitConverter.GetBytes(dataLength)).Concat(BitConverter.GetBytes(Crc(data))).Concat(data);
            // Token 0 is the address, tokens 1 to 10 the signature, 11 to 14 the length, 15 and 16
            // the CRC, and data byte n is token 17 + n; a 128-byte file has 146 tokens.
            List<string> tokens = new[] { "@10000" }.Concat(bytes.Select(b => b.ToString("X2"))).Concat(new[] { "q" }).ToList();
            if (value != null)
            {
                // A negative index counts from the end, so -1 replaces the closing "q".
                tokens[token < 0 ? tokens.Count + token : token] = value;
            }
            string file = Path.Combine(Environment.CurrentDirectory, type + Guid.NewGuid().ToString() + ".txt");
            // Tokens are written 16 to a line, with (count + 15) / 16 lines; 1518 tokens give 95.
            File.WriteAllText(file, string.Join("\r\n", Enumerable.Range(0, (tokens.Count + 15) / 16)
                .Select(line => string.Join(" ", tokens.Skip(line * 16).Take(16)))) + "\r\n");
            return file;
        }

        private static DataFwVersion ReconnectAndReadFwVersion()
        {
            Pal.Instance.ShutDown();
            Pal pal = Devices.Connect();
            DataFwVersion version = null;
            // version is set only if the handler runs before ReadFwVersion returns; otherwise null
            // is returned.
            pal.OnReadFwVersion += (data, i) => version = data;
            pal.ReadFwVersion(0);
            return version;
        }

        [Fact]
        public void UpgradeChecksTheFileWritesTheScriptsAndTellsTheDevice()
        {
            using (new Devices(1))
            {
                string file = Firmware('A', 1500);
                Pal pal = Devices.Connect();
                Assert.False(pal.Upgrade(0, file, Global.EnFwType.Application));
                Assert.Equal(new FwBSLNotFoundException().Message, pal.InnerException);
                string script = File.ReadAllText("scriptCOM3.txt");
                Assert.Contains("MODE 5xx COM3", script);
                Assert.Contains("ERASE_SEGMENT 0x10000", script);
                Assert.Contains("ERASE_SEGMENT 0x28E00", script);
                Assert.Contains("RX_DATA_BLOCK FwFile.txt", script);
                Assert.True(File.Exists("pwd.txt"));

                DataFwVersion version = ReconnectAndReadFwVersion();
                // The stored length counts the 16-byte header as well: 1500 + 16 = 1516.
                Assert.Equal("1516", version.FwLength);
                // The stored CRC is that of the data alone, without the header.
                Assert.Equal(Crc(Data('A', 1500)).ToString(), version.FwCrc);
            }
        }

        [Fact]
        public void AFileOfTheWrongKindFailsTheUpgradeAndTellsTheDeviceNothing()
        {
            using (new Devices(1))
            {
                Pal pal = Devices.Connect();
                Assert.False(pal.Upgrade(0, Firmware('B'), Global.EnFwType.Application));
                Assert.Equal(new FwTypeException().Message, pal.InnerException);
                // The length read back is 20480, not the file's 144, so nothing from the refused
                // file reached the device.
                Assert.Equal("20480", ReconnectAndReadFwVersion().FwLength);
            }
        }

        [Fact]
        public void ABootloaderFileGetsTheBootloaderScript()
        {
            // No device is opened here; CreateScripts is called directly on a manager built from a
            // type 'B' file.
            new BootloaderUpgradeManager(Firmware('B')).CreateScripts("COM9");
            string script = File.ReadAllText("scriptCOM9.txt");
            Assert.Contains("MASS_ERASE", script);
            Assert.Contains("SET_PC 0x5C70", script);
        }

        /// <summary>
        /// Each rule of the file check, through the managers' constructors.
        /// </summary>
        [Theory]
        [InlineData('A', 100, 0, null, false, typeof(FwLengthException))]
        [InlineData('A', 128, 0, "10000", false, typeof(FwStartAddressException))]
        [InlineData('A', 128, -1, "Q", false, typeof(FwEndDelimiterException))]
        [InlineData('A', 128, 40, "G0", false, typeof(FwBadDataException))]
        [InlineData('A', 128, 1, "00", false, typeof(FwSignatureException))]
        [InlineData('A', 128, 11, "7F", false, typeof(FwLengthException))]
        [InlineData('A', 128, 40, "00", false, typeof(FwCrcException))]
        [InlineData('A', 128, 0, null, true, typeof(BLTypeException))]
        [InlineData('B', 128, 0, null, false, typeof(FwTypeException))]
        public void AFirmwareFileOutOfItsRulesIsRefused(char type, int dataLength, int token, string value, bool bootloader, Type exception)
        {
            string file = Firmware(type, dataLength, token, value);
            // The cast gives the conditional expression one type, UpgradeManager, that both
            // managers convert to.
            Assert.Throws(exception, () => bootloader ? new BootloaderUpgradeManager(file) : (UpgradeManager)new FirmwareUpgradeManager(file));
        }

        [Fact]
        public void ExpectedDurationsGrowWithTheFileSize()
        {
            using (new Devices(1))
            {
                string file = Firmware('A', 1500);
                // A 1500-byte file has 1518 tokens and 1518 / 740 is 2 in integer division, so the
                // expected values are 22 and 8.
                Assert.Equal(20 + 1518 / 740, Pal.Instance.ExpectedFwUpgradeDuration(file));
                Assert.Equal(6 + 1518 / 740, Pal.Instance.ExpectedBootUpgradeDuration(file));
            }
        }
    }
}
