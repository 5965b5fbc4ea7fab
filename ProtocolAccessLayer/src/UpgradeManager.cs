using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Reflection;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace ProtocolAccessLayer
{
	/// <summary>
	/// Base class for FW upgrade using BSLScripter
	/// </summary>
	public abstract class UpgradeManager
	{
		protected const int MIN_FW_LENGTH = 128;
		/// <summary>
		/// 128 data bytes plus the leading start address token and the trailing end delimiter: 130
		/// tokens.
		/// </summary>
		protected const int MIN_FW_FILE_TOKENS = MIN_FW_LENGTH + 2; // start address + data + end delimiter
		protected const int SEGMENT_SIZE = 512;
		protected const int MAX_APPL_SEGMENTS = 200;
		/// <summary>
		/// 512 x 200 = 102400, minus the 16-byte header.
		/// </summary>
		protected const uint MAX_FW_LENGTH = 102384; // 512 bytes x 200 - 16
		protected const string FW_END_DELIMITER = "q";
		protected const char FW_TYPE_BOOT = 'B';
		protected const char FW_TYPE_APPL = 'A';
		protected const int APPL_START_ADDRESS = 0x10000;
		protected const string PWD_FILE_NAME = "pwd.txt";
		protected const string BSL_SCRIPTER = "BSLScripter.exe";
		/// <summary>
		/// Array of bytes from the firmware upgrade (bin) file, without start address and end delimiter. The first 16 bytes are the header.
		/// </summary>
		protected byte[] bytes;
		protected readonly string BSL_PASSWORD = string.Format
			(@"@FFE0{0}80 5C C0 5C 00 5D 40 5D 80 5D C0 5D 00 5E 40 5E {1}80 5E C0 5E 00 5F 40 5F 80 5F C0 5F 00 60 40 60 {2}q{3}", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
		protected readonly byte[] SIGNATURE = { 0x57, 0x69, 0x41, 0x75, 0x74, 0x6f, 0x4c, 0x69, 0x6e, 0x6b };

		protected string bslScriptFileName = string.Empty;
		protected string batchScriptFileName = string.Empty;

		/// <summary>
		/// The working copy of the file selected by the user 
		/// </summary>
		public string FirmwareFileName { get; protected set; }
		/// <summary>
		/// The length in bytes of the firmware data, header included
		/// </summary>
		public int FirmwareLength { get { return bytes.Length; } }
		/// <summary>
		/// The CRC computed over the firmware, equal to the CRC field in the file 
		/// </summary>
		public ushort FirmwareCrc { get; protected set; }
		/// <summary>
		/// Byte 32 of the parsed data holds the firmware type character.
		/// </summary>
		public bool IsApplicationFirmware { get { return bytes[32] == (byte)FW_TYPE_APPL; } }
		public bool IsBootloaderFirmware { get { return bytes[32] == (byte)FW_TYPE_BOOT;  } }

		/// <summary>
		/// Splits on spaces and CRLF only; tabs or lone LF line ends stay inside tokens.
		/// </summary>
		protected static string[] GetFileSplitted(string filePath)
		{
			return File.ReadAllText(filePath).Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		}
		/// <summary>
		/// We open the file, check that it has the correct minimum size, that the last token is the end delimiter (to avoid truncated files)
		/// that the data following the start address are valid hex bytes and that they match
		/// the expected signature. The contained data are saved in the <see cref = "UpgradeManager.bytes">bytes</see> field.
		/// </summary>
		/// <param name="firmwareFile">Path to the FW file selected for upgrade</param>
		public UpgradeManager(string firmwareFile)
		{
			// The selected file is copied into the working directory so the script can refer to it
			// by short name.
			string newFile = string.Format("{0}\\FwFile.txt",  Environment.CurrentDirectory);
			File.Copy(firmwareFile, newFile, true);
			FirmwareFileName = newFile;

			string[] srcContent = GetFileSplitted(FirmwareFileName);
			if (srcContent.Length < MIN_FW_FILE_TOKENS)
			{
				throw new FwLengthException();
			}
			if (!Regex.IsMatch(srcContent[0], @"^@[0-9A-Fa-f]+$"))
			{
				throw new FwStartAddressException();
			}
			if (srcContent[srcContent.Length - 1] != FW_END_DELIMITER)
			{
				throw new FwEndDelimiterException();
			}

			List<byte> fileContent = new List<byte>();
			uint upLen = 0;
			ushort upCrc = 0;
			try
			{
				// Skips the first (address) and last (delimiter) tokens; each remaining token must
				// be one hex byte, and values above 0xFF are truncated by the byte cast.
				for (int i = 1; i < srcContent.Length - 1; i++)
				{
					fileContent.Add((byte)Int32.Parse(srcContent[i], NumberStyles.HexNumber));
				}
			}
			catch (Exception)
			{
				throw new FwBadDataException();
			}
			bytes = fileContent.ToArray();
			//Signature
			if (!bytes.Take(10).ToArray().SequenceEqual(SIGNATURE))
			{
				throw new FwSignatureException();
			}

			// Little-endian 32-bit length at bytes 10..13, which must equal the data after the
			// 16-byte header.
			upLen = (uint)(( bytes[13] << 24) | ( bytes[12] << 16) | ( bytes[11] << 8 ) | bytes[10]);
			if (upLen > MAX_FW_LENGTH || upLen != (bytes.Length - 16))
			{
				throw new FwLengthException();
			}
			//Checks
			upCrc = (ushort)(bytes[15] << 8 | bytes[14]);
			FirmwareCrc = CrcCcitt(bytes, 16, bytes.Length - 1);
			if (FirmwareCrc != upCrc)
			{
				throw new FwCrcException();
			}
		}

		public abstract string CreateScript(string comPort, string shortFileName);

		public void CreateScripts(string comPort)
		{
			logger.Info("CreateScripts");
			string cd = Environment.CurrentDirectory;
			// Names include the COM port, e.g. scriptCOM3.txt, so devices get separate scripts.
			bslScriptFileName = string.Format("script{0}.txt", comPort);
			batchScriptFileName = string.Format("script{0}.bat", comPort);
			string scriptPath = cd + "\\" + bslScriptFileName;
			string fileName = Path.GetFileName(FirmwareFileName);

			File.Delete(scriptPath);

			// The password file is written to the current directory under a fixed name, which the
			// application script reads as pwd.txt.
			using (StreamWriter sw = File.CreateText(PWD_FILE_NAME))
			{
				sw.Write(BSL_PASSWORD);
			}

			using (StreamWriter sw = File.CreateText(scriptPath))
			{
				string bslScript = CreateScript(comPort, fileName);
				sw.Write(bslScript);
			}
		}

		/// <summary>
		/// Runs the BSLScripter through a batch file and checks its output
		/// </summary>
		/// <returns>false if the output reports a failure</returns>
		public bool Upgrade()
		{
			string cd = Environment.CurrentDirectory;
			string batchScriptPath = cd + "\\" + batchScriptFileName;
			File.Delete(batchScriptPath);

			if (!File.Exists(BSL_SCRIPTER))
			{
				throw new FwBSLNotFoundException();
			}

			using (StreamWriter sw = File.CreateText(batchScriptPath))
			{
				StringBuilder bslCommand = new StringBuilder();
				bslCommand.AppendLine(BSL_SCRIPTER + " " + bslScriptFileName);
				bslCommand.AppendLine("pause");
				sw.Write(bslCommand.ToString());
			}

			Process p = new Process();
			p.StartInfo.FileName = batchScriptPath;
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.RedirectStandardOutput = true;
			p.Start();

			// Output is read to the end before WaitForExit so a full pipe cannot block the child
			// process.
			string result = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			p.Close();

			logger.Info("UpgradeFirmware Finished");
			// Success is judged only by the absence of "FAIL" in the tool output; the exit code is
			// not checked.
			if (result.Contains("FAIL"))
			{
				logger.Error(result);
				return false;
			}
			return true;
		}
		protected static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Calculates the CRC checksum
		/// </summary>
		/// <param name="data">Byte array to be analyzed</param>
		/// <param name="startIndex">From this byte</param>
		/// <param name="endIndex">to this (included) byte</param>
		/// <returns>the computed CRC</returns>
		protected ushort CrcCcitt(byte[] data, int startIndex, int endIndex)
		{
			ushort crcSum = 0;
			for (int idx = startIndex; idx <= endIndex; idx++)
			{
				// Table-free CRC-CCITT step with a zero initial value; endIndex is inclusive.
				short tmp = (short)((crcSum >> 8 ^ data[idx]) & 0xFF);
				tmp ^= (short)(tmp >> 4);
				crcSum = (ushort)((crcSum << 8) ^ (tmp << 12) ^ (tmp << 5) ^ tmp);
			}
			return crcSum;
		}
	}
}
